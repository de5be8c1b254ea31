/*
 * Deletes feedback rows and lists them a page at a time. GetPage builds a FROM/WHERE fragment and
 * a matching parameter list, then hands them to SQLiteHelper.ExecutePage with getModel as the row
 * mapper. recordCount comes back through ExecutePage's out parameter.
 */
using System;
using System.Collections.Generic;
using System.Web;
using DalnoRen.BLL.Model;
using System.Data;
using System.Data.SQLite;
using System.Text;

namespace DalnoRen.BLL
{
    public class FeedBack
    {
        public bool Del(int feedBackId)
        {
            SQLiteParameter feedBackIdParam = new SQLiteParameter("@FeedBackId", feedBackId);
            string sql = "delete from feedback where FeedBackId=@FeedBackId";
            // This is true only when a row was deleted, so an unknown id gives false.
            return SQLiteHelper.ExecuteNonQuery(sql, feedBackIdParam) > 0;
        }

        /// <summary>
        /// HelpTitle is read from the alias that GetPage's field list gives to the joined topic
        /// title.
        /// </summary>
        private FeedBackInfo getModel(IDataReader dr)
        {
            return new FeedBackInfo
            {
                FeedBackId = Convert.ToInt32(dr["FeedBackId"].ToString()),
                HelpId = Convert.ToInt32(dr["HelpId"].ToString()),
                HelpTitle = dr["HelpTitle"].ToString(),
                Content = dr["Content"].ToString(),
                AddTime = Convert.ToDateTime(dr["AddTime"].ToString()),
                Survey = Convert.ToInt32(dr["Survey"].ToString())
            };
        }
        /// <summary>
        /// 反馈列表,按关键字和帮助主题筛选
        /// </summary>
        public List<FeedBackInfo> GetPage(string key, int pageIndex, int pageSize, out int recordCount, int helpId)
        {
            int pageCount = 0;
            string allFields = "a.*,b.Title as HelpTitle";
            List<SQLiteParameter> sqlParams = new List<SQLiteParameter>();
            // The left join keeps feedback whose topic row is gone. "where 1=1" lets each filter
            // start with " and".
            StringBuilder sql = new StringBuilder("feedback as a left join helpcontent as b on a.HelpId=b.HelpId where 1=1");
            if (!string.IsNullOrEmpty(key))
            {
                sql.Append(" and a.Content like @key");
                // The key becomes %key%, so "said" matches content such as "said t1234".
                sqlParams.Add(new SQLiteParameter("@key", string.Format("%{0}%", key)));
            }
            // A helpId of zero or less turns the topic filter off.
            if (helpId > 0)
            {
                sql.Append(" and a.HelpId=@helpId");
                sqlParams.Add(new SQLiteParameter("@helpId", helpId));
            }
            string viewConditions = "order by a.AddTime desc";
            // The page count from ExecutePage is not used.
            return SQLiteHelper.ExecutePage<FeedBackInfo>(allFields, sql.ToString(), viewConditions, pageIndex, pageSize, out recordCount, out pageCount, getModel, sqlParams.ToArray());
        }
    }
}
