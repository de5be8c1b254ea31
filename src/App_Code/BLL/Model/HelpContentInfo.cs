/*
 * Plain holder for one help topic row, which HelpContent fills through getModel.
 */
using System;
using System.Web;

namespace DalnoRen.BLL.Model
{
    /// <summary>
    /// HelpContentInfo:实体类
    /// </summary>
    public class HelpContentInfo
    {
        public int HelpId { set;get;}
        public int ParentId { set; get; }
        public string Title { set; get; }
        public string Content { set; get; }
        public DateTime AddTime { set; get; }
        public string Key { set; get; }
        /// <summary>
        /// GetChildID treats every row whose Layer begins with this value as part of this topic's
        /// subtree.
        /// </summary>
        public string Layer { set; get; }
        public int SortNumber { set; get; }

    }
}
