/*
 * Filter that sets up the WebSecurity membership database connection the first time a decorated
 * controller or action is hit. Both filter hooks lead into OnAuthorization. The three static
 * fields are shared by all requests, so once the setup has succeeded it is not repeated.
 */
using System;
using System.Threading;
using System.Web.Mvc;
using WebMatrix.WebData;

namespace CyteTor.VALROVAN.LORRILIA.Filters
{
    /// <summary>
    /// Initializes SimpleMembership (once per application start) before the authorization and the action run.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class InitializeSimpleMembershipAttribute : ActionFilterAttribute, IAuthorizationFilter
    {
        private static object initializer;
        private static object initializerLock = new object();
        private static bool isInitialized;

        public void OnAuthorization(AuthorizationContext filterContext)
        {
            // EnsureInitialized runs the lambda under the shared lock only while isInitialized is
            // false. If InitializeDatabaseConnection throws, the flag stays unset and the next
            // request tries again. Because autoCreateTables is false, the Users table with its ID
            // and Login columns must already exist.
            LazyInitializer.EnsureInitialized(ref initializer, ref isInitialized, ref initializerLock, () =>
            {
                WebSecurity.InitializeDatabaseConnection("DefaultConnection", "Users", "ID", "Login", autoCreateTables: false);
                return new object();
            });
        }

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // The context is never read, so null is passed; after the first successful setup this
            // call does nothing.
            OnAuthorization(null);
        }
    }
}
