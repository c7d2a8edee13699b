using System.Data;
using Selnotec.ERP.DAL.DMS;
using Selnotec.ERP.Model;

namespace Selnotec.ERP.BLL.DMS
{
    /// <summary>
    /// 登陆模块业务逻辑层
    /// </summary>
    public class login
    {
        //数据访问层
        private readonly Selnotec.ERP.DAL.DMS.login dalLogin = new Selnotec.ERP.DAL.DMS.login();

        /// <summary>
        /// DMS登录
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <param name="password">密码</param>
        /// <param name="loginIp">登录IP</param>
        /// <param name="operation">操作员</param>
        /// <returns>DataTable</returns>
        public DataTable UserCheckOut(string userName, string password, string loginIp, string operation, int type)
        {
            // Each login and password call forwards its arguments unchanged, including type, to
            // the DAL. It expects the result to contain at least one table; with none, Tables[0]
            // throws.
            return dalLogin.UserCheckOut(userName, password, loginIp, operation, type).Tables[0];
        }
        /// <summary>
        /// 修改密码
        /// </summary>
        /// <param name="userID">用户名</param>
        /// <param name="expressCompanyID">快递公司ID</param>
        /// <param name="oldPassword">旧密码</param>
        /// <param name="newPassowrd">新密码</param>       
        /// <param name="oper">操作员</param>
        /// <param name="ip">访问IP</param>
        /// <returns></returns>
        public bool UserChangePassword(string userID, int expressCompanyID, string oldPassword, string newPassowrd, string oper, string ip, int type)
        {
            // The result is exactly the bool the DAL returns. No check on the old or new password
            // is made here.
            return dalLogin.UserChangePassword(userID, expressCompanyID, oldPassword, newPassowrd, oper, ip, type);
        }
        /// <summary>
        /// 子账号登陆
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <param name="password">密码</param>
        /// <param name="loginIp">登陆IP</param>
        /// <param name="operation">操作</param>
        /// <returns></returns>
        public DataTable SubUserCheckOut(string userName, string password, string loginIp, string operation)
        {
            // Has no type argument, unlike UserCheckOut. Expects at least one table in the result.
            return dalLogin.SubUserCheckOut(userName,password,loginIp,operation).Tables[0];
        }
    }
}
