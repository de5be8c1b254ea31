using System;
using System.Data;
using System.Data.SQLite;
using DalnoRen.BLL.Model;

namespace DalnoRen.BLL
{
    public class Admin
    {
        /// <summary>
        /// 用户名和密码正确时返回管理员,否则返回null
        /// </summary>
        public AdminInfo Login(string userName, string userPwd)
        {
            string sql = "select * from admin where UserName=@UserName and UserPwd=@UserPwd";
            using (IDataReader dr = SQLiteHelper.ExecuteReader(sql, new SQLiteParameter("@UserName", userName), new SQLiteParameter("@UserPwd", userPwd)))
            {
                if (dr.Read())
                {
                    return new AdminInfo
                    {
                        AdminId = Convert.ToInt32(dr["AdminId"].ToString()),
                        UserName = dr["UserName"].ToString(),
                        UserPwd = dr["UserPwd"].ToString(),
                        AddTime = Convert.ToDateTime(dr["AddTime"].ToString()),
                        IsSys = Convert.ToInt32(dr["IsSys"].ToString())
                    };
                }
            }
            return null;
        }
    }
}
