/*
 * Plain holder for one feedback entry, tied to a help topic by HelpId and carrying that topic's
 * title.
 */
using System;
using System.Web;

namespace DalnoRen.BLL.Model
{
    public class FeedBackInfo
    {

        public int FeedBackId { set; get; }
        public int HelpId { set; get; }
        public string HelpTitle { set; get; }
        public string Content { set; get; }
        public DateTime AddTime { set; get; }
        public int Survey { set; get; }

    }
}
