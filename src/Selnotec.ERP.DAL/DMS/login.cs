/*
 * Checks station logins, sub-account logins and password changes against ExpressCompany, and
 * writes a DMSLoginLog row for every attempt, failed ones included. Each method is one PostgreSQL
 * statement: the WITH step c finds or updates the matching rows, and l inserts the log row with
 * Success set to whether c produced anything. PostgreSQL runs the data-modifying l even though the
 * final select never reads it. Passwords are compared as md5 of the given text, and soft-deleted
 * companies never match.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL.DMS
{
    /// <summary>
    /// 配送站登录: type 0 为一级站点, 1 为二级分站; 密码以 md5 保存; 每次登录记入 DMSLoginLog
    /// </summary>
    public class login
    {
        private const string StationType = " and case when @Type = 0 then ParentID = 0 else ParentID > 0 end";

        public DataSet UserCheckOut(string userName, string password, string loginIp, string operation, int type)
        {
            // An empty table means the name, password, deletion flag or station type did not
            // match; the log row is written either way.
            return SqlHelper.ExecuteDataSet("with c as (select ExpressCompanyID, ParentID, CompanyName, CompanyAllName, UserID, Province, City from ExpressCompany where UserID = @UserID and PassWord = md5(@PassWord) and not IsDeleted" + StationType + "), " +
                "l as (insert into DMSLoginLog(UserID, LoginIp, Operation, Success) values(@UserID, @LoginIp, @Operation, exists (select 1 from c))) select * from c",
                SqlHelper.Param("@UserID", userName), SqlHelper.Param("@PassWord", password), SqlHelper.Param("@LoginIp", loginIp), SqlHelper.Param("@Operation", operation), SqlHelper.Param("@Type", type));
        }

        public bool UserChangePassword(string userID, int expressCompanyID, string oldPassword, string newPassowrd, string oper, string ip, int type)
        {
            // c returns one row per updated company, so the result is true only when UserID,
            // ExpressCompanyID, old password and station type all matched; the prefixed Operation
            // separates password changes from logins in the log.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("with c as (update ExpressCompany set PassWord = md5(@NewPassWord) where UserID = @UserID and ExpressCompanyID = @ExpressCompanyID and PassWord = md5(@PassWord) and not IsDeleted" + StationType + " returning 1), " +
                "l as (insert into DMSLoginLog(UserID, LoginIp, Operation, Success) values(@UserID, @LoginIp, @Operation, exists (select 1 from c))) select count(*) from c",
                SqlHelper.Param("@UserID", userID), SqlHelper.Param("@ExpressCompanyID", expressCompanyID), SqlHelper.Param("@PassWord", oldPassword), SqlHelper.Param("@NewPassWord", newPassowrd),
                SqlHelper.Param("@LoginIp", ip), SqlHelper.Param("@Operation", "修改密码:" + oper), SqlHelper.Param("@Type", type))) > 0;
        }

        /// <summary>
        /// 子账号登录: 返回子账号及其站点
        /// </summary>
        public DataSet SubUserCheckOut(string userName, string password, string loginIp, string operation)
        {
            // No station-type filter applies here, only the parent company's IsDeleted, and the
            // log stores the sub-account UserName in its UserID column.
            return SqlHelper.ExecuteDataSet("with c as (select u.SubUserID, u.UserName, u.RealName, e.ExpressCompanyID, e.ParentID, e.CompanyName from ExpressCompanySubUser u join ExpressCompany e on e.ExpressCompanyID = u.ExpressCompanyID " +
                "where u.UserName = @UserName and u.PassWord = md5(@PassWord) and not e.IsDeleted), " +
                "l as (insert into DMSLoginLog(UserID, LoginIp, Operation, Success) values(@UserName, @LoginIp, @Operation, exists (select 1 from c))) select * from c",
                SqlHelper.Param("@UserName", userName), SqlHelper.Param("@PassWord", password), SqlHelper.Param("@LoginIp", loginIp), SqlHelper.Param("@Operation", operation));
        }
    }
}
