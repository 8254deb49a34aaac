/*
 * Serves the navigation menu for the signed-in user. The parameterless Get loads that user's
 * NhomQuyen by email from NDContext, asks SecurityCache for the menu tree those groups allow,
 * renders it into an ApiMenu and then clears the cached menus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using QUADARIO.Security;

namespace QUADARIO.Security.Rest.v1
{
    [Authorize]
	public class MenusController : BaseApiController
	{
        [AllowAnonymous]
        [HttpGet]
        // GET api/Menus
        public ApiMenu Get(string expand = "", string filter = null, string sort = "CreatedOn DESC")
		{
            ApiMenu apimenu = null;
            try
            {
                List<NhomQuyen> nhomQuyens = NDContext.NhomQuyens.LayDanhSachNhomQuyenTheoNguoiDung(EmailNguoiDangNhap).ToList();
                // RenderList receives one selector for each menu field it copies: Id, Ten,
                // DuongDan, An, MenuChaId, ThuTu and TenIcon.
                apimenu = SecurityCache.MenuTreePermission(EmailNguoiDangNhap,nhomQuyens).RenderList(t => t.Id, t => t.Ten, t => t.DuongDan
                     , t => t.An, t => t.MenuChaId, t => t.ThuTu,t=>t.TenIcon);
                // Runs only after the tree has been rendered into apimenu, so clearing the cache
                // does not affect the value returned.
                SecurityCache.ClearMenus();
            }
            catch (Exception)
            {
            }
			// Stays null if any step above threw, because the empty catch discards the exception.
			return apimenu;
		}
        [HttpGet]
        [AllowAnonymous]
        [Route("api/v1/Menus/LoadMenuPhanQuyen")]
        public List<ApiMenuTree> LoadMenuPhanQuyen()
        {
            return new List<ApiMenuTree>();
        }

		// GET api/Menus/5
		[HttpGet]
		public ApiMenu Get(int? id, string expand = "")
		{
			return new ApiMenu(); 
		}

		// POST api/Menus
		[HttpPost]
		public object Post([FromBody] ApiMenu ApiMenu)
		{
            return ApiMenu;
		}

		// PUT api/Menus/5
		[HttpPut]
		public ApiMenu Put(int? id, [FromBody] ApiMenu ApiMenu)
		{
			return ApiMenu;
		}

		// DELETE api/Menus/5
		[HttpDelete]
		public void Delete(int? id)
		{
		}
	}
}
