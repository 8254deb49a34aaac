/*
 * Exposes Web API endpoints for ApiChucNang that use no storage: the list is always empty, lookup
 * and delete return a new default object, and post and put hand the request body back.
 */
using AutoMapper;
using QUADARIO.Base.Rest.v1;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;

namespace QUADARIO.Security.Rest.v1
{
    public class ChucNangsController : BaseApiController
    {
        // GET api/v1/<controller>
        [HttpGet]
        public IEnumerable<ApiChucNang> Get(string expand = "")
        {
            return new List<ApiChucNang>();
        }

        // GET api/v1/<controller>/5
        [HttpGet]
        public ApiChucNang Get(int? id, string expand = "")
        {
            return new ApiChucNang();
        }

        // POST api/v1/<controller>
        [HttpPost]
        public ApiChucNang Post([FromBody]ApiChucNang apichucnang)
        {
            // The bound body is returned as is, with nothing validated or saved, so the caller
            // gets back exactly what it sent.
            return apichucnang;
        }

        // PUT api/v1/<controller>/5
        [HttpPut]
        public ApiChucNang Put(int? id, [FromBody]ApiChucNang apichucnang)
        {
            return apichucnang;
        }

        // DELETE api/v1/<controller>/5
        [HttpDelete]
        public ApiChucNang Delete(int? id)
        {
            return new ApiChucNang();
        }
    }
}
