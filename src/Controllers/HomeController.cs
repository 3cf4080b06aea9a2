/*
 * Home controller whose only action renders the default Index view; the class attribute sets up
 * the membership database connection before that action runs.
 */
using System.Web.Mvc;
using CyteTor.VALROVAN.LORRILIA.Filters;

namespace CyteTor.VALROVAN.LORRILIA.Controllers
{
    [InitializeSimpleMembership]
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }
    }
}
