/*
 * Holds paging state and turns it into pager HTML. Callers set pageIndex, pageSize, recordCount
 * and url, then call Pagination. The number navigator writes the totals and one entry per page.
 */
using System;
using System.Text;

namespace DalnoRen.Common
{
    /// <summary>
    /// 分页导航
    /// </summary>
    public abstract class PageNavigator
    {
        public int pageIndex { set; get; }
        public int pageSize { set; get; }
        public int recordCount { set; get; }
        /// <summary>
        /// 页码链接的地址,页码接在其后
        /// </summary>
        public string url { set; get; }

        public int pageCount
        {
            // This is ceiling division. For example, 11 records with pageSize 10 give (11+9)/10 =
            // 2. A pageSize of 0 or less gives 0 instead of dividing by zero.
            get { return pageSize > 0 ? (recordCount + pageSize - 1) / pageSize : 0; }
        }

        /// <summary>
        /// 返回分页链接的HTML
        /// </summary>
        public abstract string Pagination();
    }

    /// <summary>
    /// 数字页码导航
    /// </summary>
    public class NumberPageNavigator : PageNavigator
    {
        public override string Pagination()
        {
            StringBuilder html = new StringBuilder();
            html.AppendFormat("<div class=\"pager\">共{0}条 {1}页 ", recordCount, pageCount);
            // Every page gets an entry. A pageIndex outside 1..pageCount gets no span.
            for (int i = 1; i <= pageCount; i++)
            {
                if (i == pageIndex)
                {
                    html.AppendFormat("<span class=\"current\">{0}</span> ", i);
                }
                else
                {
                    // The page number is appended to url as is, which fits the "pageParam=" ending
                    // built by WebHelper.GetQueryPage.
                    html.AppendFormat("<a href=\"{0}{1}\">{1}</a> ", url, i);
                }
            }
            html.Append("</div>");
            return html.ToString();
        }
    }
}
