/*
 * Runs the site once for every test class in the "site" collection. The constructor copies the web
 * project to a temp folder and starts it with the repository's start script on a free port. It
 * polls the login page until the site answers, then sets app-domain paths so in-process BLL calls
 * see the same root. Helpers build clients, post forms, read redirects, add topics, run SQL on the
 * copy's database and make tokens. Dispose stops the process and deletes the copy.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using Xunit;

namespace DalnoRen.Tests
{
    /// <summary>
    /// Classes marked [Collection("site")] share one Site instance, and xUnit runs them one after
    /// another.
    /// </summary>
    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<Site> { }

    /// <summary>
    /// The site started the README's way (./start PORT ROOT) on a copy of the web root with a database of its own.
    /// UseForBll points HttpContext.Current at the same root, so the BLL called from the tests uses that database too.
    /// </summary>
    public class Site : IDisposable
    {
        public readonly string Root;
        public readonly string Url;
        private readonly Process process;

        public Site()
        {
            string repo = AppDomain.CurrentDomain.BaseDirectory;
            // This walks up from the test binaries to the folder holding "start". TrimEnd lets
            // GetDirectoryName step up a level instead of only dropping a trailing slash.
            while (!File.Exists(Path.Combine(repo, "start")))
                repo = Path.GetDirectoryName(repo.TrimEnd('/'));
            string web = Path.Combine(repo, "src", "DalnoRen");
            Root = Path.Combine(Path.GetTempPath(), "dalnoren-test-" + Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(web, "*", SearchOption.AllDirectories))
            {
                string relative = file.Substring(web.Length + 1);
                // node_modules, obj, upload and any .db file are skipped, so the copy starts with
                // no uploads and no database file.
                if (relative.StartsWith("node_modules") || relative.StartsWith("obj") || relative.StartsWith("upload") || relative.EndsWith(".db"))
                    continue;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Root, relative)));
                File.Copy(file, Path.Combine(Root, relative));
            }
            int port = FreePort();
            Url = "http://127.0.0.1:" + port;
            // The start script is run through sh with the port and the copy's root as arguments.
            process = Process.Start(new ProcessStartInfo("sh", string.Format("\"{0}/start\" {1} \"{2}\"", repo, port, Root)) { UseShellExecute = false });
            using (HttpClient client = new HttpClient())
            {
                // It polls up to 240 times at 500 ms, about two minutes. Connection failures
                // arrive as AggregateException from .Result and are ignored until a 200 answer.
                for (int i = 0; i < 240; i++)
                {
                    try
                    {
                        if (client.GetAsync(Url + "/User/Login").Result.StatusCode == HttpStatusCode.OK)
                            break;
                    }
                    catch (AggregateException) { }
                    Thread.Sleep(500);
                }
            }
            // These values give the in-process HttpRuntime the copy as its physical path and "/"
            // as its virtual path, which the SimpleWorkerRequest in UseForBll relies on.
            AppDomain.CurrentDomain.SetData(".appPath", Root + "/");
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
        }

        /// <summary>HttpContext.Current is the thread's: a test that calls the BLL sets it first.</summary>
        public void UseForBll()
        {
            // The request is for default.aspx with an empty query, and its output goes to a
            // throwaway StringWriter.
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("default.aspx", "", new StringWriter()));
        }

        private static int FreePort()
        {
            while (true)
            {
                // Binding to port 0 lets the system pick a free port.
                TcpListener first = new TcpListener(IPAddress.Loopback, 0);
                first.Start();
                int port = ((IPEndPoint)first.LocalEndpoint).Port;
                try
                {
                    // The port is returned only if the next port number could also be bound.
                    // Otherwise a new port is tried.
                    TcpListener second = new TcpListener(IPAddress.Loopback, port + 1);
                    second.Start();
                    second.Stop();
                    return port;
                }
                catch (SocketException) { }
                finally { first.Stop(); }
            }
        }

        /// <summary>A client that sends a Referer (as a browser does from a link) and keeps its session.</summary>
        public HttpClient Client(bool signIn = true)
        {
            // Redirects are not followed, so tests can read Location. The cookie container keeps
            // the session cookie set at login.
            HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false });
            client.BaseAddress = new Uri(Url);
            client.DefaultRequestHeaders.Referrer = new Uri(Url + "/Help/Index");
            if (signIn)
                Post(client, "/User/Login", "UserName", "admin", "UserPwd", "admin888", "returnUrl", "/");
            return client;
        }

        public static HttpResponseMessage Post(HttpClient client, string path, params string[] fields)
        {
            List<KeyValuePair<string, string>> form = new List<KeyValuePair<string, string>>();
            // fields alternate name and value. For example, ("a","1","b","2") posts a=1&b=2.
            for (int i = 0; i < fields.Length; i += 2)
                form.Add(new KeyValuePair<string, string>(fields[i], fields[i + 1]));
            return client.PostAsync(path, new FormUrlEncodedContent(form)).Result;
        }

        public static string Body(HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Where a redirect goes, unescaped.</summary>
        public static string Location(HttpResponseMessage response)
        {
            // A response that is not a 302 fails the test here.
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            // Unescaping lets tests compare readable text such as Chinese messages.
            return Uri.UnescapeDataString(response.Headers.Location.OriginalString);
        }

        /// <summary>Adds a topic through Help/Add and returns its HelpId.</summary>
        public int AddTopic(HttpClient client, int parentId, string title, string key = "", string content = null)
        {
            // Every topic gets parentName "p" and SortNumber 1. Content defaults to the title
            // wrapped in <p>.
            HttpResponseMessage response = Post(client, "/Help/Add", "ParentId", parentId.ToString(), "parentName", "p", "Title", title,
                "Key", key, "SortNumber", "1", "Content", content ?? "<p>" + title + "</p>", "backurl", "/Help/Index");
            Assert.Contains("添加成功", Location(response));
            // Tests run serially, so the largest HelpId is the topic just added.
            return Convert.ToInt32(Scalar("select max(HelpId) from helpcontent"));
        }

        public object Scalar(string sql)
        {
            // Each call opens its own connection to the copy's App_Data/dalnoren.db and closes it
            // afterwards.
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + Path.Combine(Root, "App_Data", "dalnoren.db")))
            {
                conn.Open();
                return new SQLiteCommand(sql, conn).ExecuteScalar();
            }
        }

        public static string Token()
        {
            // A token is "t" followed by 8 hex digits from a new Guid, for tagging rows and file
            // names.
            return "t" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        public void Dispose()
        {
            // The process is sent kill and given up to 10 seconds to exit before the copy is
            // deleted.
            Process.Start("kill", process.Id.ToString()).WaitForExit();
            process.WaitForExit(10000);
            Directory.Delete(Root, true);
        }
    }
}
