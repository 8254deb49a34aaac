/*
 * Web API controller whose PUT maps an incoming ApiNhomQuyen to the NhomQuyen entity, saves it
 * through the entity's Update, then returns the same request object.
 */
using AutoMapper;
using System.Collections.Generic;
using System.Web.Http;
using NDTool = QUADARIO.Base.Rest.v1;

namespace QUADARIO.Security.Rest.v1
{
    public class QuyensController : BaseApiController
    {
        #region GET
        [HttpGet]
        public Dictionary<string, object> Get(string expand = "", string filter = null,
            string sort = "CreatedOn DESC", int page = 1, int pageSize = 10)
        {
            var returnDic = new Dictionary<string, object>();
            return returnDic;
        }
        #endregion

        #region PUT
        [HttpPut]
        public ApiNhomQuyen Put([FromBody] ApiNhomQuyen apinhomquyen)
        {
             
                var item = Mapper.Map<ApiNhomQuyen, NhomQuyen>(apinhomquyen);

                // The response is the input object, not data read back after saving, so values
                // Update may assign do not appear in it.
                item.Update();

                return apinhomquyen;
            
        }
        #endregion
    }
}
