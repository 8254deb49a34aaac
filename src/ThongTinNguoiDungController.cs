/*
 * Profile endpoints for the signed-in user: Info looks up the NguoiDung whose Email matches the
 * caller's and maps it, and Update saves a submitted profile only when its Id is the caller's own.
 */
using AutoMapper;
using PSC.UseFul;
using System;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using NDTool = QUADARIO.Base.Rest.v1;

namespace QUADARIO.Security.Rest.v1
{
    [Authorize]
    public class ThongTinNguoiDungController : BaseApiController
    {

        #region Get
        [AllowAnonymous]
        [HttpGet]
        [Route("api/v1/profile/info")]
        public ApiNguoiDung Info()
        {
            try
            {
                // If the lookup or the mapping throws, the catch below returns an empty
                // ApiNguoiDung rather than an error response.
                string email = EmailNguoiDangNhap;
                var item = NDContext.NguoiDungs.Single("Email = @0", email);
                return Mapper.Map<NguoiDung, ApiNguoiDung>(item); ;
            }
            catch (Exception)
            {
                return new ApiNguoiDung();
            }


        }
        #endregion

        #region UPPDATE
        [HttpPost]
        [Route("api/v1/profile/update/{idupdate}")]
        public void Update(int idupdate, ApiNguoiDung apiNguoiDung)
        {
            try
            {
                var item = Mapper.Map<ApiNguoiDung, NguoiDung>(apiNguoiDung);
                // The check uses the Id after mapping, so a request for any other user gets 403
                // Forbidden before anything is saved.
                if (item.Id != IdNguoiDangNhap)
                    throw new HttpResponseException(System.Net.HttpStatusCode.Forbidden);
                // Only idupdate 1 passes MatKhau through AsEncodeMD5; any other value saves the
                // mapped MatKhau as submitted.
                if (idupdate == 1)
                {
                    item.MatKhau = item.MatKhau.AsEncodeMD5();
                }
                item.Update();
            }
            catch (Exception)
            {
                throw;
            }


        }
        #endregion
    }
}
