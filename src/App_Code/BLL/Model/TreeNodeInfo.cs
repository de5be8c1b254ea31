/*
 * One node of the help topic tree, filled by GetChildList; isLeaf is 1 when the node has children.
 */
namespace DalnoRen.BLL.Model
{
    /// <summary>
    /// 帮助主题树型节点
    /// </summary>
    public class TreeNodeInfo
    {
        public int HelpId { set; get; }
        public string Title { set; get; }
        public int isLeaf { set; get; }
    }
}
