/*
 * Turns an unhandled action exception into an HTTP error response after trying to record it. A
 * BusinessLayerException sends its ErrorDescription as body and reason phrase, with code 204
 * mapped to No Content and every other code to 500; any other exception gets a 500 with a fixed
 * message. Logging runs first, and its own failures are swallowed.
 */
using System;
using System.Net.Http;
using System.Security.Claims;
using System.Web;
using System.Web.Http;
using System.Web.Http.Filters;

namespace QUADARIO.Security.Rest.v1
{
    public class ExceptionHandlingAttribute : ExceptionFilterAttribute
    {
        public override void OnException(HttpActionExecutedContext context)
        {
            if (context.Exception is BusinessLayerException)
            {
                var exception = context.Exception as BusinessLayerException;
                if (exception != null)
                {
                    LogException(exception);
                    // Only 204 is special: a code of 404 or 400, say, still yields 500, because
                    // the default branch ignores the number.
                    switch (exception.ErrorCode)
                    {
                        case 204:
                            throw new HttpResponseException(new HttpResponseMessage(System.Net.HttpStatusCode.NoContent)
                            {
                                Content = new StringContent(exception.ErrorDescription),
                                ReasonPhrase = exception.ErrorDescription
                            });
                        default:
                            throw new HttpResponseException(new HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError)
                            {
                                Content = new StringContent(exception.ErrorDescription),
                                ReasonPhrase = exception.ErrorDescription
                            });
                    }
                }
            }
            else
            {
                LogException(context.Exception);
                // A fixed text replaces the real message, so exception details reach the log but
                // not the client.
                throw new HttpResponseException(new HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError)
                {
                    Content = new StringContent("Không kết nối được máy chủ"),
                    ReasonPhrase = "Không kết nối được máy chủ"
                });
            }
        }

        private static void LogException(Exception ex)
        {
            try
            {
                string uId = "";
                // Unauthenticated requests are logged with the fixed label "Chưa đăng nhập"
                // instead of a name.
                if (!ClaimsPrincipal.Current.Identity.IsAuthenticated)
                    uId = "Chưa đăng nhập";
                else
                    uId = ClaimsPrincipal.Current.Identity.Name;
                BusinessLayerException exception = ex as BusinessLayerException;
                string innerError = string.Empty;
                // Only a BusinessLayerException appends its description to the logged message; for
                // other exceptions innerError stays empty.
                if (exception != null)
                    innerError = exception.ErrorDescription;
                var error = new Error(true)
                {
                    UserId = uId,
                    Exception = ex.GetType().FullName,
                    Message = ex.Message + innerError,
                    Everything = ex.ToString(),
                    IpAddress = HttpContext.Current.Request.UserHostAddress,
                    UserAgent = HttpContext.Current.Request.UserAgent,
                    PathAndQuery = HttpContext.Current.Request.Url == null ? "" : HttpContext.Current.Request.Url.PathAndQuery,
                    HttpReferer = HttpContext.Current.Request.UrlReferrer == null ? "" : HttpContext.Current.Request.UrlReferrer.PathAndQuery
                };
                // If building or inserting the record throws, the empty catch below swallows it,
                // so logging never replaces the response OnException throws.
                error.Insert();
            }
            catch
            { }
        }
    }
}
