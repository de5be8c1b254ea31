/*
 * Drives the feedback list, feedback deletion and the Tip/Err pages over HTTP with a signed-in
 * client from Site. The tests check page HTML and unescaped redirect targets. Topics are made
 * through Help/Add, while feedback rows are inserted straight into the database.
 */
using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace DalnoRen.Tests
{
    /// <summary>The feedback and the message pages, over HTTP.</summary>
    [Collection("site")]
    public class FeedBackPagesTests
    {
        private readonly Site site;
        private readonly HttpClient client;

        public FeedBackPagesTests(Site site)
        {
            this.site = site;
            client = site.Client();
        }

        private void AddFeedBack(int helpId, string content)
        {
            // Every row gets Survey 2 and SQLite's current time.
            site.Scalar("insert into feedback(HelpId,Content,AddTime,Survey) values(" + helpId + ",'" + content + "',datetime('now'),2)");
        }

        [Fact]
        public void Index_FiltersByKeyAndTopic_ShowsTopicTitle_PageLinksKeepBoth()
        {
            string token = Site.Token();
            int topic = site.AddTopic(client, 0, "topic " + token);
            int otherTopic = site.AddTopic(client, 0, "other topic");
            // Eleven matches fill page one with 10 rows and page two with 1, giving "共11条 2页".
            for (int i = 0; i < 11; i++)
                AddFeedBack(topic, "said " + token + i);
            AddFeedBack(topic, "unrelated");
            AddFeedBack(otherTopic, "other " + token);

            string page1 = client.GetStringAsync("/FeedBack/Index?key=said&helpId=" + topic).Result;
            Assert.Contains("共11条 2页", page1);
            Assert.Contains("href=\"/FeedBack/Index?key=said&helpId=" + topic + "&pageIndex=2\"", page1);
            Assert.Equal(10, Regex.Matches(page1, "<td>topic " + token + "</td>").Count);
            // "unrelated" fails the key filter, and the other topic's row fails the helpId filter.
            Assert.DoesNotContain("unrelated", page1);
            string page2 = client.GetStringAsync("/FeedBack/Index?key=said&helpId=" + topic + "&pageIndex=2").Result;
            Assert.Equal(1, Regex.Matches(page2, "/FeedBack/Del\\?feedBackId=").Count);

            // Without helpId, the token matches the 11 "said" rows plus the other topic's row,
            // giving 12.
            Assert.Contains("共12条", client.GetStringAsync("/FeedBack/Index?key=" + token).Result);
        }

        [Fact]
        public void Del_RemovesFeedBack_ThenReportsFailure()
        {
            int topic = site.AddTopic(client, 0, "topic");
            AddFeedBack(topic, "to delete");
            // Tests in the "site" collection run one at a time, so the largest id is the row just
            // inserted.
            long feedBackId = (long)site.Scalar("select max(FeedBackId) from feedback");

            string tip = Site.Location(client.GetAsync("/FeedBack/Del?feedBackId=" + feedBackId).Result);
            // The expected backurl equals the Referer that Site.Client sends.
            Assert.Equal("/User/Tip?msg=删除成功&backurl=" + site.Url + "/Help/Index", tip);
            Assert.Equal(0L, site.Scalar("select count(*) from feedback where FeedBackId=" + feedBackId));
            // A second delete of the same id finds no row and goes to Err.
            Assert.StartsWith("/User/Err?msg=删除失败", Site.Location(client.GetAsync("/FeedBack/Del?feedBackId=" + feedBackId).Result));
        }

        [Fact]
        public void TipAndErr_ShowMessageAndLinkBack()
        {
            // msg and backurl are sent percent-encoded in UTF-8. The pages must show them decoded.
            string tip = client.GetStringAsync("/User/Tip?msg=%E6%B7%BB%E5%8A%A0%E6%88%90%E5%8A%9F&backurl=%2FHelp%2FIndex%3Fkey%3Da").Result;
            Assert.Contains("<p>添加成功</p>", tip);
            Assert.Contains("<a href=\"/Help/Index?key=a\">", tip);
            string err = client.GetStringAsync("/User/Err?msg=%E5%88%A0%E9%99%A4%E5%A4%B1%E8%B4%A5&backurl=%2FFeedBack%2FIndex").Result;
            Assert.Contains("<p>删除失败</p>", err);
            Assert.Contains("<a href=\"/FeedBack/Index\">", err);
        }
    }
}
