/*
 * Placeholder endpoints for work-group memberships: no action touches data. The GETs and DELETE
 * return new empty objects, and POST and PUT hand the request body straight back.
 */
using AutoMapper;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using QUADARIO.Base;



namespace QUADARIO.Security.Rest.v1
{
    public class NhanVienThamGiaNhomsController : BaseApiController
    {
        // GET api/NhanVienThamGiaNhom
        [HttpGet]
        public IEnumerable<ApiNguoiDungThamGiaNhom> Get(string expand = "")
        {
            // Always an empty list, whatever expand holds.
            return new List<ApiNguoiDungThamGiaNhom>();
        }

        // GET api/NhanVienThamGiaNhom/5
        [HttpGet]
        public ApiNguoiDungThamGiaNhom Get(int? id, string expand = "")
        {
            return new ApiNguoiDungThamGiaNhom();
        }

        // POST api/NhanVienThamGiaNhom
        [HttpPost]
        public ApiNguoiDungThamGiaNhom Post([FromBody]ApiNguoiDungThamGiaNhom apinhanvienthamgianhom)
        {
            // Nothing is stored; the response is the same object the request carried.
            return apinhanvienthamgianhom;
        }

        // PUT api/NhanVienThamGiaNhom/5
        [HttpPut]
        public ApiNguoiDungThamGiaNhom Put(int? id, [FromBody]ApiNguoiDungThamGiaNhom apinhanvienthamgianhom)
        {
            return apinhanvienthamgianhom;
        }

        // DELETE api/NhanVienThamGiaNhom/5
        [HttpDelete]
        public ApiNguoiDungThamGiaNhom Delete(int? id)
        {
            return new ApiNguoiDungThamGiaNhom();
        }
    }
}
