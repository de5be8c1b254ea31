/*
 * Builds the base address for pager links from the current request, so it needs
 * HttpContext.Current. For example, path /Help/Index with query key=a&pageIndex=3 and pageParam
 * pageIndex gives "/Help/Index?key=a&pageIndex=".
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace DalnoRen.Common
{
    public class WebHelper
    {
        /// <summary>
        /// 返回分页链接的地址:保留当前的查询参数(分页参数除外),以分页参数结尾,页码接在其后
        /// </summary>
        public static string GetQueryPage(string path, string pageParam)
        {
            List<string> query = new List<string>();
            var queryString = HttpContext.Current.Request.QueryString;
            foreach (string name in queryString.AllKeys)
            {
                // Nameless entries (null keys) are dropped. The page parameter is matched without
                // regard to case, so PageIndex is dropped too.
                if (name != null && !name.Equals(pageParam, StringComparison.OrdinalIgnoreCase))
                {
                    query.Add(string.Format("{0}={1}", HttpUtility.UrlEncode(name), HttpUtility.UrlEncode(queryString[name])));
                }
            }
            query.Add(pageParam + "=");
            return string.Format("{0}?{1}", path, string.Join("&", query.ToArray()));
        }
    }
}
