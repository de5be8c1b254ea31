/*
 * Runs the help-centre admin: a paged list of help entries, adding, editing and deleting them, a
 * CKEditor file upload and a paged browser over the /upload folder. Adding an entry first computes
 * a hierarchical Layer string in GetLayer from the parent's Layer and its child count, then hands
 * the filled model to BLL.HelpContent. Add and Edit keep the referring URL on GET so the POST can
 * redirect back to it through the User controller's Tip or Err page. Upload and FileList both read
 * the UploadAllowExtension setting and the CKEditorFuncNum request value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace DalnoRen.Controllers
{
    /// <summary>
    /// 帮助中心
    /// </summary>
    public class HelpController : Controller
    {
        /// <summary>
        /// Ten rows per page, used by Index and FileList for both the data slice and the pager.
        /// </summary>
        private static int pageSize = 10;
        /// <summary>
        /// 帮助中心列表
        /// </summary>
        /// <returns></returns>
        [Authorize.HelpAuthorize]
        [ValidateInput(false)]
        public ActionResult Index(string key = "", int pageIndex = 1)
        {
            int count = 0;
            BLL.HelpContent bll = new BLL.HelpContent();
            List<BLL.Model.HelpContentInfo> list = bll.GetPage(key, pageIndex, pageSize, out count);

            Common.PageNavigator pn = Common.PageNavigatorFactory.createFactory(Common.PageNavigatorFactory.PageNavigatorType.NumberPage);
            pn.pageIndex = pageIndex;
            pn.pageSize = pageSize;
            pn.recordCount = count;
            pn.url = DalnoRen.Common.WebHelper.GetQueryPage(this.Request.FilePath, "pageIndex");
            string pagestr = pn.Pagination();
            ViewBag.pagestr = pagestr;
            ViewBag.list = list;
            ViewBag.key = key;
            return View();
        }
        /// <summary>
        /// 添加帮助中心
        /// </summary>
        /// <param name="ParentId">放松添加的父节点ID 0标示顶级</param>
        /// <returns></returns>
        [Authorize.HelpAuthorize]
        public ActionResult Add(int ParentId, string parentName)
        {
            // The referrer is kept so the POST form can send the user back there after saving.
            ViewBag.backurl = Request.UrlReferrer.ToString();
            ViewBag.ParentId = ParentId;
            // Parent 0 means a top-level entry, so the passed parentName is ignored and the root
            // label is shown instead.
            ViewBag.parentName = ParentId == 0 ? "根节点" : parentName;
            return View();
        }
        /// <summary>
        /// 获取节点标识
        /// </summary>
        /// <param name="ParentId">所属节点ID</param>
        /// <returns></returns>
        private static string GetLayer(int ParentId)
        {
            //系统允许的最大节点数
            int maxNodeNum = 9999;
            // Layer is the parent's Layer followed by a zero-padded child number as wide as
            // maxNodeNum's four digits; e.g. a parent with Layer 0001 and two children gives the
            // candidate 00010003, and a top-level entry with five siblings gives 0006.
            string Layer = string.Empty;
            BLL.HelpContent bll = new BLL.HelpContent();
            // The next child number is the current child count plus one, so the first child is
            // numbered 1.
            int NodeNum = bll.GetChildCount(ParentId) + 1;
            string NodeStartStr = string.Empty;
            // Past 9999 the number would need a fifth digit and the pad width below would go
            // negative, so adding stops here with an exception that Add does not catch.
            if (NodeNum > maxNodeNum)
                throw new Exception(string.Format("节点数不能超过{0}", maxNodeNum));
            // Top-level entries have no parent prefix, so the candidate is only the padded number
            // and an empty parent Layer is passed.
            if (ParentId == 0)
                Layer = bll.getNotUsedLayer(string.Empty, string.Format("{0}{1}", NodeStartStr.PadLeft(maxNodeNum.ToString().Length - NodeNum.ToString().Length, '0'), NodeNum), maxNodeNum);
            else
            {
                // The parent's Layer becomes the prefix, so the candidate starts with its parent's
                // Layer.
                BLL.Model.HelpContentInfo info = bll.GetModel(ParentId);
                Layer = string.Format("{0}{1}{2}", info.Layer, NodeStartStr.PadLeft(maxNodeNum.ToString().Length - NodeNum.ToString().Length, '0'), NodeNum);
                //自动替换不符合的节点
                Layer = bll.getNotUsedLayer(info.Layer, Layer, maxNodeNum);
            }
            // Whatever getNotUsedLayer returns is stored as the new entry's Layer.
            return Layer;
        }
        [Authorize.HelpAuthorize]
        [ValidateInput(false)]
        [HttpPost]
        public ActionResult Add(int ParentId, string parentName, string Title, string Key, int SortNumber, string Content, string backurl)
        {
            // Null or whitespace-only titles are rejected before anything is written; the title is
            // checked first, so only its error shows when both fields are empty.
            if (string.IsNullOrEmpty((Title ?? string.Empty).Trim()))
            {
                ModelState.AddModelError("error", "请输入标题");
                return View();
            }
            if (string.IsNullOrEmpty((Content ?? string.Empty).Trim()))
            {
                ModelState.AddModelError("error", "请输入内容");
                return View();
            }

            BLL.HelpContent bll = new BLL.HelpContent();
            BLL.Model.HelpContentInfo info = new BLL.Model.HelpContentInfo();
            info.ParentId = ParentId;
            info.Title = Title;
            info.Content = Content;
            info.AddTime = DateTime.Now;
            info.Key = Key;
            info.SortNumber = SortNumber;
            // Layer is computed only after both checks pass, so a rejected form never queries
            // child counts.
            info.Layer = GetLayer(ParentId);
            if (bll.Add(info))
            {
                // Both outcomes leave through the User controller's message pages, carrying the
                // backurl posted from the GET form.
                return RedirectToAction("Tip", "User", new { msg = "添加成功", backurl = backurl });
            }
            return RedirectToAction("Err", "User", new { msg = "添加失败", backurl = backurl });
        }

        [Authorize.HelpAuthorize]
        public ActionResult Del(int helpId)
        {
            BLL.HelpContent bll = new BLL.HelpContent();
            if (bll.Del(helpId))
            {
                return RedirectToAction("Tip", "User", new { msg = "删除成功", backurl = Request.UrlReferrer.ToString() });
            }
            return RedirectToAction("Err", "User", new { msg = "删除失败", backurl = Request.UrlReferrer.ToString() });
        }
        [Authorize.HelpAuthorize]
        public ActionResult Edit(int helpId)
        {
            BLL.HelpContent bll = new BLL.HelpContent();
            BLL.Model.HelpContentInfo info = bll.GetModel(helpId);
            ViewBag.info = info;
            // As in Add, the referrer is kept for the POST to return to.
            ViewBag.backurl = Request.UrlReferrer.ToString();
            return View();
        }
        [HttpPost]
        [Authorize.HelpAuthorize]
        [ValidateInput(false)]
        public ActionResult Edit(int helpId, string Title,string Key, int SortNumber, string Content, string backurl)
        {
            if (string.IsNullOrEmpty((Title ?? string.Empty).Trim()))
            {
                ModelState.AddModelError("error", "请输入标题");
                return View();
            }
            if (string.IsNullOrEmpty((Content ?? string.Empty).Trim()))
            {
                ModelState.AddModelError("error", "请输入内容");
                return View();
            }
            BLL.HelpContent bll = new BLL.HelpContent();
            // Only HelpId, Title, Content, Key and SortNumber are filled; ParentId, Layer and
            // AddTime stay at their defaults, and how they are treated is up to
            // BLL.HelpContent.Edit.
            BLL.Model.HelpContentInfo info = new BLL.Model.HelpContentInfo();
            info.HelpId = helpId;
            info.Title = Title;
            info.Content = Content;
            info.Key = Key;
            info.SortNumber = SortNumber;
            if (bll.Edit(info))
            {
                return RedirectToAction("Tip", "User", new { msg = "修改成功", backurl = backurl });
            }
            return RedirectToAction("Err", "User", new { msg = "修改失败", backurl = backurl });
        }

        [HttpPost]
        [Authorize.HelpAuthorize]
        public ActionResult Upload(HttpPostedFileBase upload)
        {
            // GetFileName keeps only the name part of the client's file path, and the file is
            // stored under /upload under that name.
            string fileName = Path.GetFileName(upload.FileName);  //原始文件名称
            string saveUrl = string.Format("/upload/{0}", fileName);
            //上传文件的路径
            string SavePath = Server.MapPath(saveUrl);
            // The lower-cased extension keeps its leading dot, so the '|'-separated
            // UploadAllowExtension entries must match it exactly, dot and lower case included,
            // e.g. .jpg|.png.
            string fileType = Path.GetExtension(upload.FileName).ToLower();
            string AllowExtension =System.Configuration.ConfigurationManager.AppSettings["UploadAllowExtension"];
            string[] AllowExtensionArray = AllowExtension.Split('|');

            if (AllowExtensionArray.Contains(fileType))
            {
                upload.SaveAs(SavePath);
                // CKEditor passes CKEditorFuncNum in the request; the script returns it with the
                // saved URL, both JavaScript-encoded and quoted, so the editor's dialog receives
                // the file's address.
                string CKEditorFuncNum = System.Web.HttpContext.Current.Request["CKEditorFuncNum"];
                //返回“图像”选项卡并显示图片，第二个参数是要显示的文件的url
                return Content("<script>window.parent.CKEDITOR.tools.callFunction(" + HttpUtility.JavaScriptStringEncode(CKEditorFuncNum, true) + ", " + HttpUtility.JavaScriptStringEncode(saveUrl, true) + ");</script>");
            }
            else
            {
                // Rejected files get an alert listing the allowed extensions, and nothing is
                // saved.
                return Content("<script>alert('只能上传" + string.Join(",", AllowExtensionArray) + "格式的文件');</script>");
            }
        }

        [Authorize.HelpAuthorize]
        public ActionResult FileList(int pageIndex = 1)
        {
            // Passed on to the view so the file browser can call back into the same editor
            // instance.
            string CKEditorFuncNum = System.Web.HttpContext.Current.Request["CKEditorFuncNum"];
            int count = 0;
            string AllowExtension = System.Configuration.ConfigurationManager.AppSettings["UploadAllowExtension"];
            string[] AllowExtensionArray = AllowExtension.Split('|');

            // Every file in /upload is listed by name, sorted with the default string comparison
            // and then cut to one page.
            DirectoryInfo directory = new DirectoryInfo(Server.MapPath("/upload"));
            List<string> fileNames = new List<string>();
            var files = directory.GetFiles();
            foreach (var file in files)
            {
                fileNames.Add(file.Name);
            }
            fileNames = fileNames.OrderBy(m => m).ToList();
            // PageForList returns the slice for pageIndex and fills count through ref with the
            // total, which the pager needs.
            fileNames = Common.utils.PageForList<string>(fileNames, pageIndex, pageSize, ref count);
            DalnoRen.Common.PageNavigator pn = DalnoRen.Common.PageNavigatorFactory.createFactory(DalnoRen.Common.PageNavigatorFactory.PageNavigatorType.NumberPage);
            pn.pageIndex = pageIndex;
            pn.pageSize = pageSize;
            pn.recordCount = count;
            pn.url = DalnoRen.Common.WebHelper.GetQueryPage(this.Request.FilePath, "pageIndex");
            string pagestr = pn.Pagination();
            ViewBag.pagestr = pagestr;
            ViewBag.list = fileNames;
            ViewBag.CKEditorFuncNum = CKEditorFuncNum;
            return View();
        }

    }
}
