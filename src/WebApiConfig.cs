/*
 * Registers the version 1 routes, three global filters and the JWT message handler on the Web API
 * configuration.
 */
using QUADARIO.Security.Jwt;
using System.Web.Http;

namespace QUADARIO.Security.Rest.v1
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.MapHttpAttributeRoutes();

            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/v1/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );

            config.Filters.Add(new ExceptionHandlingAttribute());
            config.Filters.Add(new ExceptionFilter());
            config.Filters.Add(new ValidateModelAttribute());

            // Message handlers run before routing, so JwtHandler sees every request, even one that
            // matches no route.
            config.MessageHandlers.Add(new JwtHandler());
        }
    }
}
