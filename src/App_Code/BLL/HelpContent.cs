/*
 * Stores and reads help topics in a SQLite table arranged as a tree. ParentId links a topic to its
 * parent, and the Layer string acts as a prefix path that the subtree search relies on. Each
 * method builds parameterised SQL and hands it to SQLiteHelper, turning reader rows into
 * HelpContentInfo through getModel. Deletion first gathers a topic and its whole subtree by Layer
 * prefix, then removes their feedback and content rows in one transaction. getNotUsedLayer picks a
 * free Layer value under a parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using DalnoRen.BLL.Model;
using System.Data;
using System.Data.SQLite;
using System.Text;

namespace DalnoRen.BLL
{
    public class HelpContent
    {
        /// <summary>
        /// Inserts every column except HelpId from the shared parameter array, and returns true
        /// when at least one row was written.
        /// </summary>
        public bool Add(HelpContentInfo info)
        {
            SQLiteParameter[] sqlParams = getSQLiteParameter(info);
            string sql = "insert into helpcontent(ParentId,Title,Content,AddTime,Key,Layer,SortNumber) values(@ParentId,@Title,@Content,@AddTime,@Key,@Layer,@SortNumber)";
            return SQLiteHelper.ExecuteNonQuery(sql, sqlParams) > 0;
        }

        /// <summary>
        /// Changes only Title, Content, Key and SortNumber of the row matched by HelpId, so
        /// ParentId, AddTime and Layer keep their stored values. Returns false when no row has that
        /// HelpId.
        /// </summary>
        public bool Edit(HelpContentInfo info)
        {
            SQLiteParameter[] sqlParams = getSQLiteParameter(info);
            string sql = "update helpcontent set Title=@Title,Content=@Content,Key=@Key,SortNumber=@SortNumber where HelpId=@HelpId";
            return SQLiteHelper.ExecuteNonQuery(sql, sqlParams) > 0;
        }

        /// <summary>
        /// Collects the id of every row whose Layer starts with this topic's Layer, and that
        /// includes the topic itself. For Layer "01", the rows "01", "0103" and "010302" all
        /// qualify. The id must exist: otherwise GetModel returns an empty model whose Layer is
        /// null, and the Length read throws.
        /// </summary>
        private List<int> GetChildID(int helpId) {

            List<int> allId = new List<int>();
            HelpContentInfo info = GetModel(helpId);
            // Only the prefix length is formatted into the SQL text; the Layer value itself is
            // bound as a parameter.
            string sql = string.Format("select helpId from helpcontent where substr(Layer,1,{0})=@Layer", info.Layer.Length);
            using (IDataReader dr = SQLiteHelper.ExecuteReader(sql, new SQLiteParameter("@Layer", info.Layer))) {
                while (dr.Read()) {
                    allId.Add(Convert.ToInt32(dr["helpId"].ToString()));
                }
            }
            return allId;
        }

        /// <summary>
        /// Counts direct children by ParentId only, not deeper descendants.
        /// </summary>
        public int GetChildCount(int parentId) {
            SQLiteParameter parentIdParam = new SQLiteParameter("@parentId",parentId);
            string sql = "select count(*) from helpcontent where parentId=@parentId";
            return Convert.ToInt32(SQLiteHelper.ExecuteScalar(sql, parentIdParam));
        }

        /// <summary>
        /// Returns checkLayer when no row uses it. Otherwise it tries parentLayer followed by i,
        /// for i from 1 to maxCount, padded with zeros to the digit count of maxCount, and returns
        /// the first unused value. With parentLayer "01" and maxCount 99 the candidates run "0101",
        /// "0102" up to "0199". If all are taken, it throws an Exception whose message carries
        /// maxCount.
        /// </summary>
        public string getNotUsedLayer(string parentLayer, string checkLayer,int maxCount)
        {
            List<string> allLayers = new List<string>();
            // Every Layer in the table is loaded once, so the candidate checks below run against
            // this list rather than the database.
            string sql = "select Layer from helpcontent order by Layer";
            using (IDataReader dr = SQLiteHelper.ExecuteReader(sql, new SQLiteParameter()))
            {
                while (dr.Read())
                {
                    allLayers.Add(dr["Layer"].ToString());
                }
            }
            if (allLayers.Contains(checkLayer))
            {
                string addLayer = string.Empty;
                bool hasNotUse = false;
                for (int i = 1; i <= maxCount;i++ )
                {
                    addLayer = string.Format("{0}{1}{2}", parentLayer,"".PadLeft(maxCount.ToString().Length - i.ToString().Length,'0'),i);
                    if (!allLayers.Contains(addLayer))
                    {
                        hasNotUse = true;
                        break;
                    }
                }
                if (!hasNotUse)
                {
                    throw new Exception(string.Format("节点数不能超过{0}", maxCount));
                }
                return addLayer;
            }
            else {
                return checkLayer;
            }
        }

        /// <summary>
        /// The subtree ids are gathered on a separate connection before the transaction opens.
        /// Inside the transaction, the feedback rows for each id are deleted before its content
        /// row. Any exception rolls back every delete and returns false; a commit returns true even
        /// when some ids matched no rows.
        /// </summary>
        public bool Del(int helpId)
        {
            List<int> allId = GetChildID(helpId);
            using (SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.ConnectionString))
            {
                conn.Open();
                using (SQLiteTransaction tran = conn.BeginTransaction())
                {
                    try
                    {
                        string sql = string.Empty;
                        foreach (int id in allId) {
                            // The same parameter object is passed to both commands; SQLiteHelper
                            // clears it from each command after that command runs.
                            SQLiteParameter helpIdParam = new SQLiteParameter("@HelpId", id);
                            sql = "delete from feedback where helpId=@HelpId";
                            SQLiteHelper.ExecuteNonQuery(tran,sql,helpIdParam);
                            sql = "delete from helpcontent where helpId=@HelpId";
                            SQLiteHelper.ExecuteNonQuery(tran, sql, helpIdParam);
                        }
                        tran.Commit();
                        return true;
                    }
                    catch {
                        tran.Rollback();
                        return false;
                    }
                }
            }
        }
        /// <summary>
        /// Turns the reader's current row into a model. AddTime is read as text and parsed by
        /// Convert.ToDateTime under the current culture. GetModel and GetInterList use this method,
        /// and GetPage passes it as the row handler.
        /// </summary>
        private HelpContentInfo getModel(IDataReader dr) {
            return new HelpContentInfo
            {
                HelpId = Convert.ToInt32(dr["HelpId"].ToString()),
                ParentId = Convert.ToInt32(dr["ParentId"].ToString()),
                Title = dr["Title"].ToString(),
                Content = dr["Content"].ToString(),
                Key = dr["Key"].ToString(),
                AddTime = Convert.ToDateTime(dr["AddTime"].ToString()),
                Layer = dr["Layer"].ToString(),
                SortNumber = Convert.ToInt32(dr["SortNumber"].ToString())
            };
        }
        /// <summary>
        /// When no row matches, this returns a fresh HelpContentInfo with defaults (HelpId 0, null
        /// strings); if several rows were read, the last one would be kept.
        /// </summary>
        public HelpContentInfo GetModel(int helpId) {

            SQLiteParameter helpIdParam = new SQLiteParameter("@HelpId", helpId);
            string sql = "select * from helpcontent where HelpId=@HelpId";
            HelpContentInfo info = new HelpContentInfo();
            using (IDataReader dr = SQLiteHelper.ExecuteReader(sql, helpIdParam))
            {
                while (dr.Read())
                {
                    info = getModel(dr);
                }
            }
            return info;
        }
        /// <summary>
        /// 根据父Id获取所有子节点
        /// </summary>
        /// <param name="parentId"></param>
        /// <returns></returns>
        public List<TreeNodeInfo> GetChildList(int parentId) {

            List<TreeNodeInfo> allNode = new List<TreeNodeInfo>();
            // A correlated subquery counts each listed node's own children in the same query;
            // siblings come out with higher SortNumber first.
            string sql = "select a.HelpId,a.Title,(select Count(*) from helpcontent as b where b.ParentId=a.HelpId) as ChildCount from helpcontent as a where a.ParentId=@parentId order by SortNumber desc";
            SQLiteParameter parentIdParam = new SQLiteParameter("@parentId", parentId);
            using (IDataReader dr = SQLiteHelper.ExecuteReader(sql, parentIdParam))
            {
                while (dr.Read())
                {
                    TreeNodeInfo node = new TreeNodeInfo();
                    node.HelpId = Convert.ToInt32(dr["HelpId"].ToString());
                    node.Title = dr["Title"].ToString();
                    // isLeaf becomes 1 when that count is above zero and 0 when the node has no
                    // children.
                    node.isLeaf = Convert.ToInt32(Convert.ToInt32(dr["ChildCount"].ToString()) > 0 );
                    allNode.Add(node);
                }
            }
            return allNode;
        }
        /// <summary>
        /// 获取相关主题
        /// </summary>
        /// <param name="helpId"></param>
        /// <returns></returns>
        public List<HelpContentInfo> GetInterList(int helpId)
        {
            List<HelpContentInfo> allTheme = new List<HelpContentInfo>();
            HelpContentInfo info = GetModel(helpId);
            // A null, empty or whitespace Key returns an empty list without running a query.
            if (info.Key != null && !string.IsNullOrEmpty(info.Key.Trim())) {
                string[] allKeys = info.Key.Split('|');
                List<SQLiteParameter> sqlParams = new List<SQLiteParameter>();
                sqlParams.Add(new SQLiteParameter("@helpId", helpId));
                StringBuilder sql = new StringBuilder();
                sql.Append("select * from helpcontent where helpId!=@helpId and (");
                // Each '|'-separated term is trimmed, wrapped in % and ORed with the others, and
                // the topic itself is excluded by helpId. Key "a|b" gives "Key like @key_0 or Key
                // like @key_1" with the values "%a%" and "%b%". An empty term, as in "a||b",
                // becomes "%%", which matches any non-null Key.
                for (int i = 0; i < allKeys.Length;i++ )
                {
                    if (i == allKeys.Length - 1)
                    {
                        sql.AppendFormat(" Key like @key_{0} ", i);
                    }
                    else {
                        sql.AppendFormat(" Key like @key_{0} or ", i);
                    }
                    sqlParams.Add(new SQLiteParameter(string.Format("@key_{0}", i), string.Format("%{0}%", allKeys[i].Trim())));
                }
                sql.Append(") order by Addtime desc ");
                using (IDataReader dr = SQLiteHelper.ExecuteReader(sql.ToString(),sqlParams.ToArray()))
                {
                    while (dr.Read())
                    {
                        allTheme.Add(getModel(dr));
                    }
                }
            }
            return allTheme;
        }
        /// <summary>
        /// 搜索内容
        /// </summary>
        /// <param name="key"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public List<HelpContentInfo> GetPage(string key,int pageIndex,int pageSize,out int recordCount)
        {
            // ExecutePage fills pageCount, but the caller receives only recordCount.
            int pageCount = 0;
            string allFields = "*";
            List<SQLiteParameter> sqlParams = new List<SQLiteParameter>();
            // Starting with "1=1" lets the optional filter always be appended with "and".
            StringBuilder sql = new StringBuilder("helpcontent where 1=1");
            if (!string.IsNullOrEmpty(key))
            {
                // One @key parameter is used for both Title and Content, so the key can match
                // anywhere in either.
                sql.AppendFormat(" and (Title like @key or Content like @key)");
                sqlParams.Add(new SQLiteParameter("@key", string.Format("%{0}%", key)));
            }
            // Sorting by Layer places a prefix before the longer values that extend it, so "01"
            // comes before "0101", and "0101" before "02".
            string viewConditions = "order by Layer asc";
            return SQLiteHelper.ExecutePage<HelpContentInfo>(allFields, sql.ToString(), viewConditions, pageIndex, pageSize, out recordCount, out pageCount, getModel, sqlParams.ToArray());
        }
        /// <summary>
        /// Builds all eight parameters for one model; Add and Edit each reference only the names
        /// their SQL uses.
        /// </summary>
        public SQLiteParameter[] getSQLiteParameter(HelpContentInfo info)
        {
            SQLiteParameter[] parms = new SQLiteParameter[]{
                new SQLiteParameter("@HelpId",info.HelpId),
                new SQLiteParameter("@ParentId",info.ParentId),
                new SQLiteParameter("@Title",info.Title),
                new SQLiteParameter("@Content",info.Content),
                new SQLiteParameter("@AddTime",info.AddTime),
                new SQLiteParameter("@Key",info.Key),
                new SQLiteParameter("@Layer",info.Layer),
                new SQLiteParameter("@SortNumber",info.SortNumber)
            };

            return parms;
        }
    }
}
