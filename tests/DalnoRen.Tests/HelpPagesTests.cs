/*
 * Exercises sign-in, the help topic list, adding, editing and deleting topics, and the editor's
 * upload and file-list pages over HTTP. Most tests use a signed-in client, and one uses a fresh
 * visitor. Results are checked in the returned HTML and redirect targets, and by reading the
 * copy's database through Site.Scalar. Layer reads a topic's stored Layer code, whose numbering
 * the add and layer tests check.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace DalnoRen.Tests
{
    /// <summary>Sign-in and the help topics, over HTTP.</summary>
    [Collection("site")]
    public class HelpPagesTests
    {
        private readonly Site site;
        private readonly HttpClient client;

        public HelpPagesTests(Site site)
        {
            this.site = site;
            client = site.Client();
        }

        private string Layer(int helpId)
        {
            return (string)site.Scalar("select Layer from helpcontent where HelpId=" + helpId);
        }

        [Fact]
        public void SignIn_SendsVisitorToForm_RefusesWrongPassword_ReturnsAdminToPageAsked()
        {
            // This client has no session, and it does not follow redirects, so Location can be
            // read.
            HttpClient visitor = site.Client(false);
            // The guarded page sends the visitor to the login form with the original path and
            // query.
            Assert.Equal("/User/Login?returnUrl=/FeedBack/Index?helpId=1", Site.Location(visitor.GetAsync("/FeedBack/Index?helpId=1").Result));
            Assert.Contains("name=\"UserPwd\"", visitor.GetStringAsync("/User/Login?returnUrl=%2f").Result);

            // A wrong password re-renders the form with the message.
            string refused = Site.Body(Site.Post(visitor, "/User/Login", "UserName", "admin", "UserPwd", "wrong", "returnUrl", "/Help/Index"));
            Assert.Contains("用户名或密码错误", refused);
            // The failed sign-in left no session, so Help/Index still answers 302.
            Assert.Equal(HttpStatusCode.Found, visitor.GetAsync("/Help/Index").Result.StatusCode);

            HttpResponseMessage signIn = Site.Post(visitor, "/User/Login", "UserName", "admin", "UserPwd", "admin888", "returnUrl", "/FeedBack/Index?helpId=1");
            // After sign-in the client is sent to the local returnUrl.
            Assert.Equal("/FeedBack/Index?helpId=1", Site.Location(signIn));
            Assert.Equal(HttpStatusCode.OK, visitor.GetAsync("/FeedBack/Index?helpId=1").Result.StatusCode);
            // The stored UserPwd is the salt:hash text checked by Admin.CheckPwd, so the typed
            // password does not appear in it.
            Assert.DoesNotContain("admin888", (string)site.Scalar("select UserPwd from admin where UserName='admin'"));
        }

        [Fact]
        public void Index_SearchesTitleAndContent_InLayerOrder_TenAPage_PageLinksKeepKey()
        {
            string token = Site.Token();
            // Eleven titles carry the token. One more topic carries it only in its content, giving
            // 12 matches and 2 pages.
            for (int i = 0; i < 11; i++)
                site.AddTopic(client, 0, token + i);
            int byContent = site.AddTopic(client, 0, "by content", content: "<p>" + token + "</p>");
            site.AddTopic(client, 0, "not found");

            string page1 = client.GetStringAsync("/Help/Index?key=" + token).Result;
            Assert.Contains("共12条 2页 <span class=\"current\">1</span>", page1);
            Assert.Contains("href=\"/Help/Index?key=" + token + "&pageIndex=2\"", page1);
            string firstTen = string.Join(",", Regex.Matches(page1, @"/Help/Edit\?helpId=(\d+)").Cast<Match>().Select(m => m.Groups[1].Value));
            // The first ten edit links must match the database's matching rows ordered by Layer.
            Assert.Equal(site.Scalar("select group_concat(HelpId) from (select HelpId from helpcontent where Title like '%" + token + "%' or Content like '%" + token + "%' order by Layer limit 10)"), firstTen);
            // The child-add link URL-encodes parentName ("by+content") and HTML-encodes &. The
            // topic may fall on either page, so both pages are searched.
            Assert.Contains("/Help/Add?ParentId=" + byContent + "&amp;parentName=by+content", page1 + client.GetStringAsync("/Help/Index?key=" + token + "&pageIndex=2").Result);
            Assert.Contains("/FeedBack/Index?helpId=", page1);
            Assert.Contains("/Help/Del?helpId=", page1);
            Assert.DoesNotContain("not found", page1);
        }

        [Fact]
        public void Add_AtRootAndUnderTopic_ShowsParent_StoresLayer()
        {
            // ParentId 0 shows 根节点. Otherwise the parentName from the query is shown.
            Assert.Contains("根节点", client.GetStringAsync("/Help/Add?ParentId=0").Result);
            Assert.Contains("父节点: 上级", client.GetStringAsync("/Help/Add?ParentId=5&parentName=%E4%B8%8A%E7%BA%A7").Result);

            HttpResponseMessage added = Site.Post(client, "/Help/Add", "ParentId", "0", "parentName", "根节点", "Title", "root", "Key", "a|b",
                "SortNumber", "7", "Content", "<p>x</p>", "backurl", "/Help/Index?key=root");
            // The Tip redirect carries the backurl posted with the form.
            Assert.Equal("/User/Tip?msg=添加成功&backurl=/Help/Index?key=root", Site.Location(added));
            int root = Convert.ToInt32(site.Scalar("select max(HelpId) from helpcontent"));
            // The stored row has ParentId, Key and SortNumber as posted.
            Assert.Equal("0|a|b|7", site.Scalar("select ParentId||'|'||Key||'|'||SortNumber from helpcontent where HelpId=" + root));
            // A root topic's Layer is four digits.
            Assert.Matches("^[0-9]{4}$", Layer(root));
            // A first child's Layer is its parent's Layer plus "0001". For example, root "0003"
            // gives child "00030001".
            Assert.Equal(Layer(root) + "0001", Layer(site.AddTopic(client, root, "child")));
        }

        [Fact]
        public void Layer_UsedNumberIsReplacedByFirstFree_UnderTopicAndAtRoot()
        {
            int parent = site.AddTopic(client, 0, "parent");
            int first = site.AddTopic(client, parent, "first");
            int second = site.AddTopic(client, parent, "second");
            // The second child of a parent takes 0002.
            Assert.Equal(Layer(parent) + "0002", Layer(second));
            client.GetAsync("/Help/Del?helpId=" + first).Wait();
            // After 0001 is deleted, the next child takes the freed 0001 rather than 0003.
            Assert.Equal(Layer(parent) + "0001", Layer(site.AddTopic(client, parent, "third")));

            int rootA = site.AddTopic(client, 0, "root a");
            int rootB = site.AddTopic(client, 0, "root b");
            client.GetAsync("/Help/Del?helpId=" + rootA).Wait();
            // A new root topic must not reuse rootB's live number.
            Assert.NotEqual(Layer(rootB), Layer(site.AddTopic(client, 0, "root c")));
            // No two topics share a Layer.
            Assert.Equal(0L, site.Scalar("select count(*) - count(distinct Layer) from helpcontent"));
        }

        [Fact]
        public void AddAndEdit_RefuseEmptyTitleOrContent_KeepingWhatWasTyped()
        {
            string token = Site.Token();
            // A title of one space counts as empty.
            string noTitle = Site.Body(Site.Post(client, "/Help/Add", "ParentId", "0", "parentName", "根节点", "Title", " ", "Key", token,
                "SortNumber", "4", "Content", "<p>typed</p>", "backurl", "/Help/Index"));
            Assert.Contains("请输入标题", noTitle);
            // The re-shown form keeps the typed key, the HTML-encoded content and the parent name.
            Assert.Contains("value=\"" + token + "\"", noTitle);
            Assert.Contains("&lt;p&gt;typed&lt;/p&gt;", noTitle);
            Assert.Contains("根节点", noTitle);
            string noContent = Site.Body(Site.Post(client, "/Help/Add", "ParentId", "0", "parentName", "根节点", "Title", token,
                "Key", "", "SortNumber", "4", "Content", "", "backurl", "/Help/Index"));
            Assert.Contains("请输入内容", noContent);
            // Neither refused add stored a row.
            Assert.Equal(0L, site.Scalar("select count(*) from helpcontent where Title='" + token + "' or Key='" + token + "'"));

            int helpId = site.AddTopic(client, 0, "kept");
            string editNoTitle = Site.Body(Site.Post(client, "/Help/Edit", "helpId", helpId.ToString(), "Title", "", "Key", "",
                "SortNumber", "1", "Content", "<p>new</p>", "backurl", "/Help/Index"));
            Assert.Contains("请输入标题", editNoTitle);
            Assert.Contains("请输入内容", Site.Body(Site.Post(client, "/Help/Edit", "helpId", helpId.ToString(), "Title", "new", "Key", "",
                "SortNumber", "1", "Content", " ", "backurl", "/Help/Index")));
            // The refused edits left the title unchanged.
            Assert.Equal("kept", site.Scalar("select Title from helpcontent where HelpId=" + helpId));
        }

        [Fact]
        public void Edit_ShowsTopic_SavesChanges()
        {
            int helpId = site.AddTopic(client, 0, "before", "k");
            string form = client.GetStringAsync("/Help/Edit?helpId=" + helpId).Result;
            Assert.Contains("value=\"before\"", form);
            // The edit form's hidden backurl comes from the Referer that Site.Client sends.
            Assert.Contains("name=\"backurl\" type=\"hidden\" value=\"" + site.Url + "/Help/Index\"", form);

            HttpResponseMessage saved = Site.Post(client, "/Help/Edit", "helpId", helpId.ToString(), "Title", "after", "Key", "k2",
                "SortNumber", "9", "Content", "<p>changed</p>", "backurl", "/Help/Index");
            Assert.Equal("/User/Tip?msg=修改成功&backurl=/Help/Index", Site.Location(saved));
            // The edit saves all four fields, and Content is stored with its HTML.
            Assert.Equal("after|k2|9|<p>changed</p>", site.Scalar("select Title||'|'||Key||'|'||SortNumber||'|'||Content from helpcontent where HelpId=" + helpId));
        }

        [Fact]
        public void Del_RemovesTopicSubtreeAndTheirFeedback_NothingElse()
        {
            int parent = site.AddTopic(client, 0, "parent");
            int child = site.AddTopic(client, parent, "child");
            int grandchild = site.AddTopic(client, child, "grandchild");
            int other = site.AddTopic(client, 0, "other");
            int otherChild = site.AddTopic(client, other, "other child");
            foreach (int id in new[] { parent, child, grandchild, other, otherChild })
                site.Scalar("insert into feedback(HelpId,Content,AddTime,Survey) values(" + id + ",'fb',datetime('now'),1)");

            // Deleting the parent should remove the parent, child and grandchild along with their
            // feedback.
            Assert.StartsWith("/User/Tip?msg=删除成功&backurl=", Site.Location(client.GetAsync("/Help/Del?helpId=" + parent).Result));
            string ids = string.Join(",", parent, child, grandchild, other, otherChild);
            // group_concat over the ordered subquery gives "other,otherChild", because other was
            // created first.
            Assert.Equal(other + "," + otherChild, site.Scalar("select group_concat(HelpId) from (select HelpId from helpcontent where HelpId in (" + ids + ") order by HelpId)"));
            // Only the untouched branch's feedback remains.
            Assert.Equal(other + "," + otherChild, site.Scalar("select group_concat(HelpId) from (select HelpId from feedback where HelpId in (" + ids + ") order by HelpId)"));
        }

        private HttpResponseMessage Upload(string fileName)
        {
            MultipartFormDataContent form = new MultipartFormDataContent();
            // A six-byte body is posted in the "upload" field under the given file name.
            form.Add(new ByteArrayContent(new byte[] { 71, 73, 70, 56, 57, 97 }), "upload", fileName);
            // The query carries CKEditor's parameters, and the function number 5 is echoed in the
            // reply.
            return client.PostAsync("/Help/Upload?CKEditor=Content&CKEditorFuncNum=5&langCode=en", form).Result;
        }

        [Fact]
        public void Upload_SavesAllowedExtension_HandsUrlToEditor_RefusesOthers()
        {
            string name = Site.Token() + ".GIF";
            // ".GIF" is accepted in upper case. The reply script hands /upload/name to CKEditor's
            // callback.
            Assert.Equal("<script>window.parent.CKEDITOR.tools.callFunction(\"5\", \"/upload/" + name + "\");</script>", Site.Body(Upload(name)));
            // The file is saved under the copy's upload folder.
            Assert.True(File.Exists(Path.Combine(site.Root, "upload", name)));

            string refused = Site.Token() + ".txt";
            Assert.Equal("<script>alert('只能上传.jpg,.jpeg,.png,.gif,.bmp格式的文件');</script>", Site.Body(Upload(refused)));
            // A refused file is not written.
            Assert.False(File.Exists(Path.Combine(site.Root, "upload", refused)));
        }

        [Fact]
        public void FileList_ListsUploadsSorted_TenAPage_PicksUrlForEditor()
        {
            for (int i = 0; i < 11; i++)
                Upload(Site.Token() + ".png");
            string page = client.GetStringAsync("/Help/FileList?CKEditor=Content&CKEditorFuncNum=3&langCode=en").Result;
            string[] names = Regex.Matches(page, "<a href=\"/upload/([^\"]+)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
            // The page lists the first ten file names in sorted order.
            Assert.Equal(Directory.GetFiles(Path.Combine(site.Root, "upload")).Select(Path.GetFileName).OrderBy(n => n).Take(10), names);
            Assert.Contains("window.opener.CKEDITOR.tools.callFunction(\"3\", a.getAttribute('href'))", page);
            // The pager keeps the CKEditor parameters and appends pageIndex.
            Assert.Contains("href=\"/Help/FileList?CKEditor=Content&CKEditorFuncNum=3&langCode=en&pageIndex=2\"", page);
        }
    }
}
