/*
 * Reads and writes customer accounts. Each method sends one parameterized SQL statement through
 * SqlHelper to the Users table or the vw_Users view, and some also touch OrderForm, OrderDetail,
 * Config, VIPCard, UserLevel or ProtectivePrice. Each returns a reader, DataSet, scalar, bool or
 * affected-row count. Registration, login and VIP activation are done by database functions, and
 * their integer result codes are passed straight back. User names are compared against
 * lower(@UserName): only the argument is lowered, so stored names must already be lower case to
 * match. The class holds only constants, so calls share no state; any SqlDataReader returned is
 * not closed here and belongs to the caller.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL.Customer
{
    public class Users
    {
        private const string Fields = "select * from vw_Users ";

        // 有效订单: 状态为有效及之后的状态
        private const string ValidOrder = "Status >= 1";

        public void AddCStoUser(string csID, string csName, int userID)
        {
            SqlHelper.ExecuteNonQuery("insert into CSToUser(CSID, CSName, UserID) values(@CSID, @CSName, @UserID)",
                SqlHelper.Param("@CSID", csID), SqlHelper.Param("@CSName", csName), SqlHelper.Param("@UserID", userID));
        }

        /// <summary>
        /// 增加用户: -1 用户名已注册, -2 Email 已注册, 否则返回用户编号
        /// </summary>
        public int Add(string userName, string userPwd, string trueName, string email, string phone, string mobile, string address, string postalcode,
            string question, string answer, string lastIP, byte source, int userType, string eduLevel, string vocation, string province, string city, string area,
            string sourceID, int sex, int sendOrderMsg, int sendPromotionMsg, int sendOrderEmail, int sendPromotionEmail, int siteType, string webSourceUserName)
        {
            // The duplicate checks behind -1 and -2 and the insert itself all run inside
            // Users_Add. Convert.ToInt32 turns a null object result into 0. The source byte is
            // bound as a short.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select Users_Add(@UserName, @UserPwd, @TrueName, @Email, @Phone, @Mobile, @Address, @Postalcode, @Question, @Answer, @LastIP, @Source, @UserType, "
                + "@EduLevel, @Vocation, @Province, @City, @Area, @SourceID, @Sex, @SendOrderMsg, @SendPromotionMsg, @SendOrderEmail, @SendPromotionEmail, @SiteType, @WebSourceUserName)",
                SqlHelper.Param("@UserName", userName), SqlHelper.Param("@UserPwd", userPwd), SqlHelper.Param("@TrueName", trueName), SqlHelper.Param("@Email", email),
                SqlHelper.Param("@Phone", phone), SqlHelper.Param("@Mobile", mobile), SqlHelper.Param("@Address", address), SqlHelper.Param("@Postalcode", postalcode),
                SqlHelper.Param("@Question", question), SqlHelper.Param("@Answer", answer), SqlHelper.Param("@LastIP", lastIP), SqlHelper.Param("@Source", (short)source),
                SqlHelper.Param("@UserType", userType), SqlHelper.Param("@EduLevel", eduLevel), SqlHelper.Param("@Vocation", vocation), SqlHelper.Param("@Province", province),
                SqlHelper.Param("@City", city), SqlHelper.Param("@Area", area), SqlHelper.Param("@SourceID", sourceID), SqlHelper.Param("@Sex", sex),
                SqlHelper.Param("@SendOrderMsg", sendOrderMsg), SqlHelper.Param("@SendPromotionMsg", sendPromotionMsg), SqlHelper.Param("@SendOrderEmail", sendOrderEmail),
                SqlHelper.Param("@SendPromotionEmail", sendPromotionEmail), SqlHelper.Param("@SiteType", siteType), SqlHelper.Param("@WebSourceUserName", webSourceUserName)));
        }

        public void Edit(int userID, string trueName, string email, string phone, string mobile, string address, string postalcode, string eduLevel, string vocation,
            string province, string city, string area, int sendOrderMsg, int sendPromotionMsg, int sendOrderEmail, int sendPromotionEmail)
        {
            // Only profile and notification columns change. Name, password, question and answer,
            // and blacklist flags each have their own methods. An unknown userID updates no rows
            // and raises nothing.
            SqlHelper.ExecuteNonQuery("update Users set TrueName = @TrueName, Email = @Email, Phone = @Phone, Mobile = @Mobile, Address = @Address, Postalcode = @Postalcode, "
                + "EduLevel = @EduLevel, Vocation = @Vocation, Province = @Province, City = @City, Area = @Area, SendOrderMsg = @SendOrderMsg, SendPromotionMsg = @SendPromotionMsg, "
                + "SendOrderEmail = @SendOrderEmail, SendPromotionEmail = @SendPromotionEmail where UserID = @UserID",
                SqlHelper.Param("@UserID", userID), SqlHelper.Param("@TrueName", trueName), SqlHelper.Param("@Email", email), SqlHelper.Param("@Phone", phone),
                SqlHelper.Param("@Mobile", mobile), SqlHelper.Param("@Address", address), SqlHelper.Param("@Postalcode", postalcode), SqlHelper.Param("@EduLevel", eduLevel),
                SqlHelper.Param("@Vocation", vocation), SqlHelper.Param("@Province", province), SqlHelper.Param("@City", city), SqlHelper.Param("@Area", area),
                SqlHelper.Param("@SendOrderMsg", sendOrderMsg), SqlHelper.Param("@SendPromotionMsg", sendPromotionMsg), SqlHelper.Param("@SendOrderEmail", sendOrderEmail),
                SqlHelper.Param("@SendPromotionEmail", sendPromotionEmail));
        }

        public SqlDataReader View(int userID)
        {
            // The returned reader is still open; the caller must dispose it.
            return SqlHelper.ExecuteReader(Fields + "where UserID = @UserID", SqlHelper.Param("@UserID", userID));
        }

        public SqlDataReader View(string userName)
        {
            // Only the parameter is lowered, so 'Alice' finds a row stored as 'alice' but not one
            // stored as 'Alice'.
            return SqlHelper.ExecuteReader(Fields + "where UserName = lower(@UserName)", SqlHelper.Param("@UserName", userName));
        }

        public SqlDataReader ViewByOrder(long orderNo)
        {
            // The order number is compared as text against FormCode::text, so 20123 is bound as
            // '20123'. The subquery must produce at most one UserID; if no order matches, the
            // reader is empty.
            return SqlHelper.ExecuteReader(Fields + "where UserID = (select UserID from OrderForm where FormCode::text = @FormCode)", SqlHelper.Param("@FormCode", orderNo.ToString()));
        }

        /// <summary>
        /// 登录: -1 无此用户, -2 密码错误, 否则返回用户编号
        /// </summary>
        public int Login(string userName, string userPwd, string userIP)
        {
            // The password check and the result codes live in Users_Login; userIP is only
            // forwarded to it.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select Users_Login(@UserName, @UserPwd, @UserIP)",
                SqlHelper.Param("@UserName", userName), SqlHelper.Param("@UserPwd", userPwd), SqlHelper.Param("@UserIP", userIP)));
        }

        public void ChangePwd(string userName, string userPwd)
        {
            // Overwrites the password by name without looking at the old one. ModifyPwd is the
            // variant that requires the current password.
            SqlHelper.ExecuteNonQuery("update Users set UserPwd = @UserPwd where UserName = lower(@UserName)",
                SqlHelper.Param("@UserName", userName), SqlHelper.Param("@UserPwd", userPwd));
        }

        public bool ModifyPwd(int userID, string oldPwd, string newPwd)
        {
            // The old password is part of the where clause. A wrong oldPwd or an unknown userID
            // updates zero rows and gives false rather than an error.
            return SqlHelper.ExecuteNonQuery("update Users set UserPwd = @NewPwd where UserID = @UserID and UserPwd = @OldPwd",
                SqlHelper.Param("@UserID", userID), SqlHelper.Param("@OldPwd", oldPwd), SqlHelper.Param("@NewPwd", newPwd)) > 0;
        }

        public bool ModifyQuestion(int userID, string userPwd, string answer, string question)
        {
            // Same pattern as ModifyPwd: the question and answer change only when userPwd matches,
            // and the row count becomes the bool.
            return SqlHelper.ExecuteNonQuery("update Users set Answer = @Answer, Question = @Question where UserID = @UserID and UserPwd = @UserPwd",
                SqlHelper.Param("@UserID", userID), SqlHelper.Param("@UserPwd", userPwd), SqlHelper.Param("@Answer", answer), SqlHelper.Param("@Question", question)) > 0;
        }

        public bool AnswerQuestion(string userName, string answer)
        {
            // True when at least one account with the lowered name stores exactly this answer.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from Users where UserName = lower(@UserName) and Answer = @Answer",
                SqlHelper.Param("@UserName", userName), SqlHelper.Param("@Answer", answer))) > 0;
        }

        public void RebuildPwd(int userID, string userPwd)
        {
            // Sets the password by ID with no other condition, so any check such as AnswerQuestion
            // has to happen before this call.
            SqlHelper.ExecuteNonQuery("update Users set UserPwd = @UserPwd where UserID = @UserID", SqlHelper.Param("@UserID", userID), SqlHelper.Param("@UserPwd", userPwd));
        }

        /// <summary>
        /// 用户名的 Email; 指定了用户编号时须为该用户
        /// </summary>
        public string GetEmailByUserName(int userID, string userName)
        {
            // A userID of zero or less makes '@UserID <= 0' true, so only the name counts. For
            // example, (0, 'bob') returns bob's Email, while (7, 'bob') returns it only if bob's
            // UserID is 7 and otherwise gives an empty string.
            return Convert.ToString(SqlHelper.ExecuteScalar("select Email from Users where UserName = lower(@UserName) and (@UserID <= 0 or UserID = @UserID)",
                SqlHelper.Param("@UserID", userID), SqlHelper.Param("@UserName", userName)));
        }

        public string GetEmailByUserID(int userID)
        {
            // Convert.ToString maps a null or DBNull result to an empty string, so an unknown ID
            // gives "".
            return Convert.ToString(SqlHelper.ExecuteScalar("select Email from Users where UserID = @UserID", SqlHelper.Param("@UserID", userID)));
        }

        /// <summary>
        /// 用户名是否已被注册
        /// </summary>
        public bool chackName(string userName)
        {
            // Delegates entirely to IsUsedUserName, so the two always agree.
            return IsUsedUserName(userName);
        }

        public string GetQuestionByUserName(string userName)
        {
            // Empty string when no user has that lowered name.
            return Convert.ToString(SqlHelper.ExecuteScalar("select Question from Users where UserName = lower(@UserName)", SqlHelper.Param("@UserName", userName)));
        }

        /// <summary>
        /// 按条件查询用户, 条件以 and 开头
        /// </summary>
        public DataSet Query(string condition)
        {
            // 'where 1 = 1' lets an empty condition return every user. The condition is appended
            // verbatim, without parameters, so it must be complete SQL that begins with ' and '.
            return SqlHelper.ExecuteDataSet(Fields + "where 1 = 1 " + condition + " order by UserID");
        }

        public bool IsFirstShop(int userID, long formCode)
        {
            // True when the user has no order with Status >= 1 other than formCode itself. If the
            // user's only valid order is 123, then formCode 123 gives count 0, so true; a second
            // valid order makes it false.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from OrderForm where UserID = @UserID and FormCode::text <> @FormCode and " + ValidOrder,
                SqlHelper.Param("@UserID", userID), SqlHelper.Param("@FormCode", formCode.ToString()))) == 0;
        }

        public bool IsUsedUserName(string userName)
        {
            // Only the argument is lowered, as in View(string).
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from Users where UserName = lower(@UserName)", SqlHelper.Param("@UserName", userName))) > 0;
        }

        public bool IsUsedEmail(string email)
        {
            // Unlike the name checks, both sides are lowered here, so two spellings of one address
            // that differ only in case count as used.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from Users where lower(Email) = lower(@Email)", SqlHelper.Param("@Email", email))) > 0;
        }

        public DataSet SelectByPhone(string phone)
        {
            // One parameter is compared with both columns, so a number matches whether it is
            // stored in Phone or in Mobile.
            return SqlHelper.ExecuteDataSet(Fields + "where Phone = @Phone or Mobile = @Phone order by UserID", SqlHelper.Param("@Phone", phone));
        }

        /// <summary>
        /// 原始用户, 或有效订单超过 2 个
        /// </summary>
        public bool IsOldUser(int userID)
        {
            // exists() gives false for an unknown user and count() gives 0, so the expression is
            // never null. For example, a user not flagged IsOld with three orders of Status >= 1
            // gives 3 > 2, true; two such orders give false.
            return Convert.ToBoolean(SqlHelper.ExecuteScalar("select exists(select 1 from Users where UserID = @UserID and IsOld) "
                + "or (select count(*) from OrderForm where UserID = @UserID and " + ValidOrder + ") > 2", SqlHelper.Param("@UserID", userID)));
        }

        /// <summary>
        /// 有过有效订单, 且还未买过老顾客裤子(配置 OldUserTrousers 中的商品)
        /// </summary>
        public bool CanBuyOldUserTrousers(int userID)
        {
            // The first test needs an order with Status >= 1, but the second scans every order
            // with Status >= 0, so an order that is not yet valid still blocks a purchase. The
            // product list is the ConfigValue split on commas without trimming. With no config row
            // the array is null, any() matches nothing, and only the first test decides.
            return Convert.ToBoolean(SqlHelper.ExecuteScalar("select exists(select 1 from OrderForm where UserID = @UserID and " + ValidOrder + ") "
                + "and not exists(select 1 from OrderForm o join OrderDetail d on d.FormCode = o.FormCode where o.UserID = @UserID and o.Status >= 0 "
                + "and d.ProductCode = any(string_to_array((select ConfigValue from Config where ConfigID = 'OldUserTrousers'), ',')))", SqlHelper.Param("@UserID", userID)));
        }

        /// <summary>
        /// 会员卡激活: 1 成功, 0 卡号错误, -1 已使用, -2 用户错误, -3 已是会员
        /// </summary>
        public int ActiveToVIP(string cardID, int userID, string csno)
        {
            // Every card check and every result code comes from Users_ActiveToVIP; csno is
            // forwarded unchanged.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select Users_ActiveToVIP(@CardID, @UserID, @CSNO)",
                SqlHelper.Param("@CardID", cardID), SqlHelper.Param("@UserID", userID), SqlHelper.Param("@CSNO", csno)));
        }

        /// <summary>
        /// 黑名单: blackType 为 1 时是退货黑名单, 否则是黑名单
        /// </summary>
        public int UpdateBlacklist(int blackType, int userID, bool isBlacklist, string reason)
        {
            // Only blackType 1 selects the return-blacklist columns; 0, 2 or any other value
            // writes the ordinary blacklist. The result is the affected row count, 0 for an
            // unknown user.
            string sql = blackType == 1
                ? "update Users set IsReturnBlack = @IsBlack, ReturnBlackReason = @Reason where UserID = @UserID"
                : "update Users set IsBlacklist = @IsBlack, BlackReason = @Reason where UserID = @UserID";
            return SqlHelper.ExecuteNonQuery(sql, SqlHelper.Param("@UserID", userID), SqlHelper.Param("@IsBlack", isBlacklist), SqlHelper.Param("@Reason", reason));
        }

        public DataSet GetValidCardsByUserID(int userID)
        {
            // Lists only cards whose ExpireTime is still later than the current local time,
            // soonest first. The inner join drops cards whose LevelID has no UserLevel row.
            return SqlHelper.ExecuteDataSet("select c.CardID, c.LevelID, l.LevelName, l.Discount, c.ActiveTime, c.ExpireTime from VIPCard c join UserLevel l on l.LevelID = c.LevelID "
                + "where c.UserID = @UserID and c.ExpireTime > localtimestamp order by c.ExpireTime", SqlHelper.Param("@UserID", userID));
        }

        public string GetUserLevelName(int userID)
        {
            // The left join keeps users with no level, and coalesce then supplies '普通用户'. An
            // unknown userID returns no row at all, which comes back as an empty string, not as
            // that default.
            return Convert.ToString(SqlHelper.ExecuteScalar("select coalesce(l.LevelName, '普通用户') from Users u left join UserLevel l on l.LevelID = u.LevelID where u.UserID = @UserID",
                SqlHelper.Param("@UserID", userID)));
        }

        public DataSet GetProtectivePrice(int userID, int status, int pageNo, int pageSize, out int records)
        {
            // SqlHelper.Paging needs a page-count out argument that this method does not expose,
            // so it is received here and dropped.
            int pages;
            return SqlHelper.Paging("ProtectivePriceID, FormCode, ProductCode, OldPrice, NewPrice, Status, CreateTime", "ProtectivePrice",
                "UserID = @UserID and Status = @Status", "order by ProtectivePriceID desc", pageSize, pageNo, out records, out pages,
                SqlHelper.Param("@UserID", userID), SqlHelper.Param("@Status", status));
        }

        public DataTable GetProtectivePriceLog(int protectivePriceID)
        {
            return SqlHelper.ExecuteDataTable("select LogID, Oper, Content, LogTime from ProtectivePriceLog where ProtectivePriceID = @ID order by LogID",
                SqlHelper.Param("@ID", protectivePriceID));
        }

        public SqlDataReader GetUserSourceType(int userID)
        {
            // Inner join: a user whose Source has no UserSourceType row gets an empty reader.
            return SqlHelper.ExecuteReader("select s.* from Users u join UserSourceType s on s.Source = u.Source where u.UserID = @UserID", SqlHelper.Param("@UserID", userID));
        }
    }
}
