/*
 * Calls the HelpContent BLL and JsonHelper in-process against the test site's database. The
 * constructor runs UseForBll so HttpContext.Current is set on the test's thread. Rows are tagged
 * with a fresh token, so other tests' rows do not affect the results.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using DalnoRen.BLL;
using DalnoRen.BLL.Model;
using DalnoRen.Common;
using Xunit;

namespace DalnoRen.Tests
{
    /// <summary>Public calls of the BLL, on the test site's database.</summary>
    [Collection("site")]
    public class BllCallsTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own token.
        /// </summary>
        private readonly HelpContent bll = new HelpContent();
        private readonly string token = Site.Token();

        public BllCallsTests(Site site)
        {
            site.UseForBll();
        }

        private int Add(int parentId, string title, string key, int sortNumber, DateTime addTime)
        {
            // Layer is set to token plus title. The lookup below finds the row by that Layer,
            // since Add returns only a bool. This relies on Layer being stored as given.
            HelpContentInfo info = new HelpContentInfo { ParentId = parentId, Title = title, Content = title, Key = key, SortNumber = sortNumber, AddTime = addTime, Layer = token + title };
            Assert.True(bll.Add(info));
            return Convert.ToInt32(SQLiteHelper.ExecuteScalar("select HelpId from helpcontent where Layer=@Layer", new SQLiteParameter("@Layer", info.Layer)));
        }

        [Fact]
        public void GetChildList_OrdersBySortNumberDescending_FlagsChildrenWithChildren()
        {
            int parent = Add(0, "parent", "", 0, DateTime.Now);
            // Children are added out of SortNumber order to show that the sort comes from
            // SortNumber.
            Add(parent, "one", "", 1, DateTime.Now);
            int three = Add(parent, "three", "", 3, DateTime.Now);
            Add(parent, "two", "", 2, DateTime.Now);
            Add(three, "under three", "", 0, DateTime.Now);

            List<TreeNodeInfo> children = bll.GetChildList(parent);
            Assert.Equal(new[] { "three", "two", "one" }, children.Select(m => m.Title));
            // Only "three" has a child, so it alone is flagged 1.
            Assert.Equal(new[] { 1, 0, 0 }, children.Select(m => m.isLeaf));
        }

        [Fact]
        public void GetInterList_OtherTopicsSharingAKey_NewestFirst_NoneWithoutKey()
        {
            DateTime now = DateTime.Now;
            // Keys are split on "|". "topic" has a and b, "older" shares b, "newer" shares a and
            // "unrelated" shares nothing. The expected order follows AddTime, newest first, and
            // leaves out the topic itself.
            int topic = Add(0, "topic", token + "a|" + token + "b", 0, now);
            int older = Add(0, "older", token + "b", 0, now.AddMinutes(1));
            Add(0, "unrelated", token + "c", 0, now.AddMinutes(2));
            int newer = Add(0, "newer", token + "x|" + token + "a", 0, now.AddMinutes(3));

            Assert.Equal(new[] { newer, older }, bll.GetInterList(topic).Select(m => m.HelpId));
            // A topic with an empty Key gets an empty list.
            Assert.Empty(bll.GetInterList(Add(0, "no key", "", 0, now)));
        }

        [Fact]
        public void JsonHelper_TurnsModelToJsonAndBack()
        {
            List<TreeNodeInfo> nodes = new List<TreeNodeInfo> { new TreeNodeInfo { HelpId = 3, Title = "帮助", isLeaf = 1 }, new TreeNodeInfo { HelpId = 4, Title = "b\"c" } };
            string json = JsonHelper.ToJsonData(nodes);
            // The unset isLeaf is written as 0. The quote is escaped, while the Chinese title
            // stays unescaped.
            Assert.Equal("[{\"HelpId\":3,\"Title\":\"帮助\",\"isLeaf\":1},{\"HelpId\":4,\"Title\":\"b\\\"c\",\"isLeaf\":0}]", json);
            List<TreeNodeInfo> back = JsonHelper.JsonToObj<List<TreeNodeInfo>>(json);
            // Each node is reduced to one string so the round trip is compared field by field.
            Assert.Equal(nodes.Select(m => m.HelpId + m.Title + m.isLeaf), back.Select(m => m.HelpId + m.Title + m.isLeaf));
        }
    }
}
