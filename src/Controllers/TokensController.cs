using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Net.Http;
using System.Web.Http;
using System.Net.Http.Headers;
using System.Net;

namespace QUADARIO.Security.Rest.v1.Controllers
{
    /// <summary>
    /// Open to anonymous callers, because GetAccessCode must work before sign-in.
    /// </summary>
    [AllowAnonymous]
    public class TokensController : BaseApiController
    {

        /// <summary>
        /// Mã code  dùng để chuyển hướng trình duyệt khi đăng nhập bằng tk Office 365 trả về
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("api/v1/Tokens/GetAccessCode")]
        public string GetAccessCode()
        {
            string access_tokenGuid = string.Empty;
            // The "n" format gives 32 hex digits with no hyphens.
            access_tokenGuid = Guid.NewGuid().ToString("n");
            // ClientId, Subject and SessionId are left empty, so the code is bound to no user or
            // session.
            var token = new RefreshToken
            {
                KeyId = access_tokenGuid,
                ClientId = string.Empty,
                Subject = String.Empty,
                IssuedUtc = DateTime.Now,
                ExpiresUtc = DateTime.Now.AddMinutes(2),
                SessionId = string.Empty
            };
            // The insert result is not checked. The code is returned whether or not a row was
            // stored.
            NDContext.RefreshTokens.Insert(token);
            return access_tokenGuid;
        }

        /// <summary>
        /// Lấy userId Từ token trong header
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("api/v1/Tokens/Validate")]
        public Dictionary<string,object> Validate()
        {
            Dictionary<string, object> returnVlues = new Dictionary<string, object>();
            // Even under AllowAnonymous, this endpoint rejects unauthenticated callers with 401.
            if (!ClaimsPrincipal.Current.Identity.IsAuthenticated)
                throw new HttpResponseException(HttpStatusCode.Unauthorized);
            returnVlues.Add("userLogin", ClaimsPrincipal.Current.Identity.Name);
            // userId is added only when exactly one such claim exists. With zero or duplicate
            // claims it is left out.
            if (ClaimsPrincipal.Current.FindAll("userId").Count() == 1)
                returnVlues.Add("userId", ClaimsPrincipal.Current.FindAll("userId").FirstOrDefault().Value);

            return returnVlues;
        }

        /// <summary>
        /// Hàm Logout khỏi hệ thống
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("api/Tokens/Logout")]
        public bool Logout()
        {
            try
            {
                string strSessionID = string.Empty;
                // Without a cookie there is no session to end: the tokens whose SessionId is
                // empty (access codes not used yet) are left as they are.
                CookieHeaderValue cookie = Request.Headers.GetCookies("SessionId").FirstOrDefault();
                if (cookie != null)
                {
                    strSessionID = cookie["SessionId"].Value;
                }
                if (string.IsNullOrEmpty(strSessionID))
                    return true;
                // Removes every refresh token tied to the session, so every sign-in that shares it
                // ends.
                var refeshTokens = NDContext.RefreshTokens.All("SessionId = @0", null, 0, strSessionID);
                foreach (var token in refeshTokens)
                {
                    token.Delete();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }


    }
}
