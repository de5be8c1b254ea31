/*
 * Handles administrator sign-in and the message pages. A successful POST stores the AdminInfo
 * under the session key HelpAuthorize checks, then redirects. Tip and Err require sign-in and both
 * render the Tip view with msg and backurl in ViewBag.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace DalnoRen.Controllers
{
    /// <summary>
    /// 管理员登录和提示信息
    /// </summary>
    public class UserController : Controller
    {
        public ActionResult Login(string returnUrl)
        {
            return View();
        }

        [HttpPost]
        public ActionResult Login(string UserName, string UserPwd, string returnUrl)
        {
            BLL.Admin bll = new BLL.Admin();
            BLL.Model.AdminInfo info = bll.Login(UserName, UserPwd);
            if (info == null)
            {
                // On failure the form is shown again with the error stored under the key "error".
                ModelState.AddModelError("error", "用户名或密码错误");
                return View();
            }
            Session["admin"] = info;
            // Only paths on this site pass IsLocalUrl. Absolute, null or empty values fall back to
            // Help/Index.
            if (Url.IsLocalUrl(returnUrl))
            {
                return Redirect(returnUrl);
            }
            return RedirectToAction("Index", "Help");
        }

        [Authorize.HelpAuthorize]
        public ActionResult Tip(string msg, string backurl)
        {
            ViewBag.msg = msg;
            ViewBag.backurl = backurl;
            return View();
        }

        [Authorize.HelpAuthorize]
        public ActionResult Err(string msg, string backurl)
        {
            ViewBag.msg = msg;
            ViewBag.backurl = backurl;
            // Err differs from Tip only by its action name.
            return View("Tip");
        }
    }
}
