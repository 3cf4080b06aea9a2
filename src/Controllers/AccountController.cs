/*
 * Handles sign-in and sign-out through WebMatrix WebSecurity. The GET Login keeps the return
 * address in ViewBag for the form, and the POST Login checks the model and the credentials. A
 * successful login and a logoff both end in a redirect.
 */
using System.Web.Mvc;
using WebMatrix.WebData;
using CyteTor.VALROVAN.LORRILIA.Filters;
using CyteTor.VALROVAN.LORRILIA.Localizations;
using CyteTor.VALROVAN.LORRILIA.Models;

namespace CyteTor.VALROVAN.LORRILIA.Controllers
{
    [Authorize]
    [InitializeSimpleMembership]
    public class AccountController : Controller
    {
        [AllowAnonymous]
        public ActionResult Login(string returnUrl)
        {
            ViewBag.ReturnUrl = returnUrl;
            return View();
        }

        [HttpPost]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        public ActionResult Login(LoginModel model, string returnUrl)
        {
            if (ModelState.IsValid && WebSecurity.Login(model.UserName, model.Password, persistCookie: model.RememberMe))
            {
                return RedirectToLocal(returnUrl);
            }

            ModelState.AddModelError("", LocStrRes.AccountLoginError);
            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult LogOff()
        {
            WebSecurity.Logout();

            return RedirectToAction("Index", "Home");
        }

        private ActionResult RedirectToLocal(string returnUrl)
        {
            // Only a local URL is followed, so a returnUrl that points to another site, or an
            // empty one, falls back to the home page.
            if (Url.IsLocalUrl(returnUrl))
            {
                return Redirect(returnUrl);
            }
            return RedirectToAction("Index", "Home");
        }
    }
}
