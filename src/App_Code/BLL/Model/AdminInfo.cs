/*
 * Plain holder for one administrator account: id, user name, password value, creation time and the
 * IsSys value.
 */
using System;
using System.Web;

namespace DalnoRen.BLL.Model
{
    public class AdminInfo
    {
          
        public int AdminId { set; get; }
        public string UserName { set; get; }
        public string UserPwd { set; get; }
        public DateTime AddTime { set; get; }
        public int IsSys { set;get;} 

    }
}
