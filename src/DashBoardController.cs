/*
 * Serves placeholder ApiMenu endpoints. Both GET actions return a new empty ApiMenu, POST and PUT
 * echo the posted body, and DELETE does nothing, so no data is read or stored.
 */
using AutoMapper;
using QUADARIO.Base.Rest.v1;
using log4net;

using System.Net.Http;
using System.Web.Http;

namespace QUADARIO.Security.Rest.v1
{
    [Authorize]
    public class DashBoardController : BaseApiController
    {
        public DashBoardController()
        {

        }
        [HttpGet]
        public ApiMenu Get(string expand = "", string filter = null, string sort = "CreatedOn DESC")
        {

            return new ApiMenu();
        }
        [HttpGet]
        public ApiMenu Get(int? id, string expand = "")
        {
            return new ApiMenu();

        }
        /// <summary>
        /// Returns the same instance it received.
        /// </summary>
        [HttpPost]
        public object Post([FromBody] ApiMenu ApiMenu)
        {

            return ApiMenu;
        }
        [HttpPut]
        public ApiMenu Put(int? id, [FromBody] ApiMenu ApiMenu)
        {

            return ApiMenu;
        }
        [HttpDelete]
        public void Delete(int? id)
        {
        }
    }
}
