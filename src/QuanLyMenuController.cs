/*
 * Serves Menu rows and a cached menu tree held in SecurityCache. Get renders the cached tree into
 * a flat list, while GetAllMenus and Get(id) read the table directly. Every write (Post, Put,
 * Delete, UpdatePositionObjects) calls SecurityCache.ClearMenus after saving so that a later tree
 * read reflects the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using AutoMapper;
using HRM.Domain;
using QUADARIO.Base.Rest.v1;
namespace QUADARIO.Security.Rest.v1
{
    [Authorize]
    public class QuanLyMenuController : BaseApiController
    {

        [HttpGet]
        public DataQuanLyMenu Get(
          string expand = ""
          , string filter = null
          , string sort = "CreatedOn DESC"
          , int page = 1
          , int pageSize = 10
      )
        {
            var result = new DataQuanLyMenu();

            // RenderList takes one selector per projected field: id, name, path, An, parent id,
            // order and icon.
            result.ApiMenu = SecurityCache.MenuTree.RenderList(
                t => t.Id,
                t => t.Ten,
                t => t.DuongDan, 
                t=>t.An,
                t => t.MenuChaId, 
                t => t.ThuTu,
                t => t.TenIcon
            );

            return result;
        }
        [HttpGet]
        [Route("api/v1/QuanLyMenu/GetAllMenus")]
        public IEnumerable<ApiMenu> GetAllMenus(string expand = null, string filter = "")
        {
            IEnumerable<ApiMenu> apiMenus = new List<ApiMenu>();

                // Ordering by MenuChaId and then ThuTu groups siblings together in display order.
                var menus = NDContext.Menus.All(orderBy: "[MenuChaId], [ThuTu]");
            apiMenus = Mapper.Map<IEnumerable<Menu>, IEnumerable<ApiMenu>>(menus);
            return apiMenus;
        }

        [HttpGet]
        public ApiMenu Get(int? id)
        {
            return Mapper.Map<Menu, ApiMenu>(NDContext.Menus.Single(id));
        }

        [HttpPost]
        public void Post([FromBody]ApiMenu apiMenu)
        {
            var menu = Mapper.Map<ApiMenu, Menu>(apiMenu);
            // An is forced to false on create, whatever the client sent.
            menu.An = false;
            menu.Insert();
            // The cache is cleared after the insert so the tree will include the new menu.
            SecurityCache.ClearMenus();
        }

        [HttpPut]
        public void Put(int? id, [FromBody]ApiMenu apiMenu)
        {
            var menu = Mapper.Map<ApiMenu, Menu>(apiMenu);
            menu.Update();
            SecurityCache.ClearMenus();
        }

       
        [HttpDelete]
        public void Delete(int? id)
        {
            var menu = NDContext.Menus.Single(id);
            // Direct children of the menu being deleted are re-parented to MenuChaId 60 before the
            // delete, so none is left pointing at the removed row.
            var lstMenuCha = NDContext.Menus.All("MenuChaId = " + menu.Id);
            foreach (var item in lstMenuCha)
            {
                item.MenuChaId = 60;
                item.Update();
            }
            menu.Delete();
            SecurityCache.ClearMenus();
        }
        [HttpPost]
        [Route("api/v1/QuanLyMenu/UpdatePositionObjects")]
        public void UpdatePositionObjects([FromBody]List<ApiMenu> apiMenus)
        {
            var listMenu = Mapper.Map<List<ApiMenu>, List<Menu>>(apiMenus);
            // ThuTu is rewritten from list position rather than taken from the body, so the list
            // [A, B, C] gets 1, 2 and 3. Each item is saved with all of its mapped fields.
            for (int i = 0; i < listMenu.Count; i++)
            {
                var obj = listMenu[i];
                obj.ThuTu = i + 1;
                obj.Update();
            }
            //Xoa caches
            SecurityCache.ClearMenus();
        }
    }
}
