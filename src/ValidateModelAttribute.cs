/*
 * Overrides OnActionExecuting with an empty body, so actions run with their arguments as bound.
 */
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace QUADARIO.Security.Rest.v1
{
    public class ValidateModelAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
        }
    }
}
