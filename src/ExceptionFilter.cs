/*
 * Turns a NotImplementedException thrown by a Web API action into a 501 Not Implemented response,
 * while other exceptions keep the default handling.
 */
using System;
using System.Net.Http;
using System.Web.Http.Filters;

namespace QUADARIO.Security.Rest.v1
{
    public class ExceptionFilter : ExceptionFilterAttribute
    {
        /// <summary>
        /// What to do on exception
        /// </summary>
        public override void OnException(HttpActionExecutedContext context)
        {
            // Exception types derived from it also match.
            if (context.Exception is NotImplementedException)
                context.Response = new HttpResponseMessage(System.Net.HttpStatusCode.NotImplemented);
        }
    }
}
