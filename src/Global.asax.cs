/*
 * Registers the application's routes in the global route table when the application starts.
 */
using System.Web;
using System.Web.Routing;

namespace CyteTor.VALROVAN.LORRILIA
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            RouteConfig.RegisterRoutes(RouteTable.Routes);
        }
    }
}
