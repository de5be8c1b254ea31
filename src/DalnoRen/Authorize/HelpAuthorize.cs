/*
 * An MVC filter that lets a request through only when the session holds "admin", the key
 * UserController.Login sets. Other requests are redirected to the login form.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace DalnoRen.Authorize
{
    /// <summary>
    /// 后台权限验证:未登录的用户转到登录页,登录后回到所请求的页面
    /// </summary>
    public class HelpAuthorize : AuthorizeAttribute
    {
        protected override bool AuthorizeCore(HttpContextBase httpContext)
        {
            return httpContext.Session["admin"] != null;
        }

        protected override void HandleUnauthorizedRequest(AuthorizationContext filterContext)
        {
            string returnUrl = filterContext.HttpContext.Request.RawUrl;
            // RawUrl includes the query string. Encoding it keeps its ? and & inside the single
            // returnUrl value.
            filterContext.Result = new RedirectResult("/User/Login?returnUrl=" + HttpUtility.UrlEncode(returnUrl));
        }
    }
}
