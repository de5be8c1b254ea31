/*
 * Checks an administrator's sign-in against the admin table. Login reads the row for the user name
 * and passes the stored password to CheckPwd, which recomputes the hash with the stored salt.
 * Login returns null when the name is unknown or the hash differs.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Security.Cryptography;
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
            string sql = "select * from admin where UserName=@UserName";
            // Only the first row the reader returns is looked at.
            using (IDataReader dr = SQLiteHelper.ExecuteReader(sql, new SQLiteParameter("@UserName", userName)))
            {
                // The && means CheckPwd runs only when a row exists.
                if (dr.Read() && CheckPwd(userPwd, dr["UserPwd"].ToString()))
                {
                    // UserPwd carries the stored salt:hash text, not the typed password.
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

        /// <summary>
        /// 密码保存为 Base64(盐):Base64(PBKDF2-SHA256,10万次,32字节),用保存的盐重算后比较
        /// </summary>
        private static bool CheckPwd(string userPwd, string savedPwd)
        {
            string[] parts = savedPwd.Split(':');
            // A stored value without exactly one colon fails the check instead of throwing.
            if (parts.Length != 2) return false;
            // A null password is hashed as an empty string.
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(userPwd ?? "", Convert.FromBase64String(parts[0]), 100000, HashAlgorithmName.SHA256))
            {
                return Convert.ToBase64String(pbkdf2.GetBytes(32)) == parts[1];
            }
        }
    }
}
