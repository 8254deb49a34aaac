/*
 * Exposes Web API GET, POST, PUT and DELETE actions for ApiDoiTuongDuocPhanQuyen that store
 * nothing: reads return empty results and writes echo the request body.
 */
using System.Collections.Generic;

using System.Net.Http;
using System.Web.Http;
using AutoMapper;
using log4net;


namespace QUADARIO.Security.Rest.v1
{
	public class DoiTuongDuocPhanQuyensController : BaseApiController
	{
		[HttpGet]
		public IEnumerable<ApiDoiTuongDuocPhanQuyen> Get(string expand = "")
		{
			// Ignores expand and returns an empty list, so clients see no records.
			return new List<ApiDoiTuongDuocPhanQuyen>();
		}

		[HttpGet]
		public ApiDoiTuongDuocPhanQuyen Get(int? id, string expand = "")
		{
			return new ApiDoiTuongDuocPhanQuyen();
		}

		[HttpPost]
		public ApiDoiTuongDuocPhanQuyen Post([FromBody] ApiDoiTuongDuocPhanQuyen apidoituongduocphanquyen)
		{
			// Returns the posted object unchanged, and nothing is saved.
			return apidoituongduocphanquyen;
		}

		[HttpPut]
		public ApiDoiTuongDuocPhanQuyen Put(int? id, [FromBody] ApiDoiTuongDuocPhanQuyen apidoituongduocphanquyen)
		{
			return apidoituongduocphanquyen;
		}

		[HttpDelete]
		public ApiDoiTuongDuocPhanQuyen Delete(int? id)
		{
			return new ApiDoiTuongDuocPhanQuyen();
		}
	}
}
