/*
 * Serves the feedback admin pages behind the help authorization filter. Index asks BLL.FeedBack
 * for one page of entries filtered by key and help id, builds numbered page links and hands both
 * to the view through ViewBag. Del removes one entry, then redirects to the User controller's tip
 * or error page with a link back to the referring page.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace DalnoRen.Controllers
{
    /// <summary>
    /// 反馈
    /// </summary>
    public class FeedBackController : Controller
    {
        /// <summary>
        /// One page size for every request to this controller; Index gives it to both the query and
        /// the pager so they agree on how rows are split.
        /// </summary>
        private static int pageSize = 10;
        /// <summary>
        /// 反馈列表
        /// </summary>
        /// <returns></returns>
        [ValidateInput(false)]
        [Authorize.HelpAuthorize]
        public ActionResult Index(string key = "", int helpId = 0, int pageIndex = 1)
        {
            int count = 0;
            BLL.FeedBack bll = new BLL.FeedBack();
            // GetPage fills count through out with the total number of matches, which becomes the
            // pager's recordCount and sets how many page links are drawn.
            List<BLL.Model.FeedBackInfo> list = bll.GetPage(key, pageIndex, pageSize, out count, helpId);
            Common.PageNavigator pn = Common.PageNavigatorFactory.createFactory(Common.PageNavigatorFactory.PageNavigatorType.NumberPage);
            pn.pageIndex = pageIndex;
            pn.pageSize = pageSize;
            pn.recordCount = count;
            pn.url = DalnoRen.Common.WebHelper.GetQueryPage(this.Request.FilePath, "pageIndex");
            string pagestr = pn.Pagination();
            ViewBag.pagestr = pagestr;
            ViewBag.list = list;
            ViewBag.key = key;
            // key and helpId go back to the view so the current filter can be shown again next to
            // the list.
            ViewBag.helpId = helpId;

            return View();
        }

        [Authorize.HelpAuthorize]
        public ActionResult Del(int feedBackId)
        {
            BLL.FeedBack bll = new BLL.FeedBack();
            // The message page's back link is the referrer, so the user lands on the list they
            // deleted from.
            if (bll.Del(feedBackId))
            {
                return RedirectToAction("Tip", "User", new { msg = "删除成功", backurl = Request.UrlReferrer.ToString() });
            }
            return RedirectToAction("Err", "User", new { msg = "删除失败", backurl = Request.UrlReferrer.ToString() });
        }
    }
}
