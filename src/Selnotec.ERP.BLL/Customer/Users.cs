/*
 * Represents one customer account: property setters and DrToObj fill private fields, and each
 * operation forwards them to a per-instance DAL.Customer.Users object. Registration in Add checks
 * name, password, answer and email against static length limits and regexes before storing, then
 * turns the data-layer codes -1 and -2 into messages. Loading goes through View, View(string) or
 * ViewByOrder, which share DrToObj and clear ID and name when no row is found. Many instance
 * operations act on the UserID already held, so Add, Login, a View call or the setter must set it
 * first. SourceType loads and caches the source settings for the current UserID on demand.
 */
using System;

using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Selnotec.ERP.Common.Security;
using Security = Selnotec.ERP.Common.Security;
using DataProvider = Selnotec.ERP.DAL.Customer;
using Selnotec.ERP.Common;
using Selnotec.ERP.BLL.Customer;

namespace Selnotec.ERP.BLL.Customer
{
    /// <summary>
    /// 管理登录由员的属性与操作
    /// </summary>
    public class Users
    {
        /// <summary>
        /// Key for most instance operations. It is set by Add, Login, DrToObj or the UserID setter,
        /// and reset to 0 by the View methods when no row is found.
        /// </summary>
        private int mUserID;
        private string mUserName;
        /// <summary>
        /// Holds whatever the caller set, or the stored value read by DrToObj. Add, Login and the
        /// password methods pass plain input through Security.MD5.Encrypt before sending it.
        /// </summary>
        private string mUserPwd;
        private string mTrueName;
        private string mEmail;
        private string mPhone;
        private string mMobile;
        private string mAddress;
        private string mPostalcode;
        private string mQuestion;
        private string mAnswer;
        private DateTime mRegTime;
        private DateTime mLastLogin;
        private string mLastIP;

        /// <summary>
        /// Sent with Add and read back by DrToObj; Edit does not send it, so an existing account's
        /// type does not change through Edit.
        /// </summary>
        private int mUserType;
        #region 用户的操作
        /// <summary>
        /// 增加一个Cs=>User关系
        /// </summary>
        /// <param name="pCSID">cs的id</param>
        /// <param name="pCSName">cs的名称</param>
        /// <param name="pUserID">用户id</param>
        public void AddCStoUser(string pCSID,string pCSName,int pUserID)
        {
            // Forwards the three values unchanged. pUserID is passed explicitly, so this neither
            // uses nor needs the ID held on the object.
            mUsersData.AddCStoUser(pCSID, pCSName, pUserID);
        }
        /// <summary>
        /// 增加一个用户
        /// </summary>
        /// <returns>成功返回空字符串,否则返回错误信息</returns>
        public string Add()
        {
            // Checks run in a fixed order and the first failure returns its message, so nothing
            // reaches the data layer until all of them pass. UserName, UserPwd and Email must be
            // non-null, because their Length is read directly.
            int nameLen = mUserName.Length;
            // The 4 and 50 bounds match the regex, which needs one leading character, 2 to 48
            // middle ones and one trailing one. For example, "abc" stops here with the
            // minimum-length message before the pattern is ever tried.
            if (nameLen < userNameMinLength)
                return string.Format("用户名不能小于{0}个字符", userNameMinLength);

            if (nameLen > userNameMaxLength)
                return string.Format("用户名不能大于{0}个字符", userNameMaxLength);

            if (mUserPwd.Length < passwordMinLength)
                return string.Format("密码不能小于{0}位", passwordMinLength);

            // A null or empty answer skips this rule; a non-empty one such as "ab" fails because
            // its length 2 is below 3.
            if (!string.IsNullOrEmpty(mAnswer) && mAnswer.Length < answerMinLength)
                return string.Format("机密问题答案不能小于{0}个字符", answerMinLength);


            // The pattern accepts only lowercase letters, so a name set through the UserName
            // setter, which lowercases it, passes where the same raw mixed-case text would not.
            // "_abc" fails because the first character must be a letter or digit.
            if (!UserNameRegx.IsMatch(mUserName))
                return "用户名只能包括英文字母,数字,下划线,点号,连接号,且开头只能为字母或数字";
            if (mEmail.Length > 0 && !EmailRegx.IsMatch(mEmail))
                return "填入的Email格式错误，请重新输入";

            // The password is encoded before it is sent. The source is read from the sourceType
            // field directly, so the lookup in the SourceType getter does not run; a new user gets
            // either the value assigned through SourceType or a default UserSourceType. Sex is
            // sent as its integer value.
            mUserID = mUsersData.Add(mUserName,
                Security.MD5.Encrypt(mUserPwd),
                mTrueName,
                mEmail,
                mPhone,
                mMobile,
                mAddress,
                mPostalcode,
                mQuestion,
                mAnswer,
                mLastIP,
                sourceType.Source,
                mUserType,
                mEduLevel,
                mVocation,
                mProvince,
                mCity,
                mArea,
                mSourceID,
                (int)mSex,
                mSendOrderMsg,
                mSendPromotionMsg,
                mSendOrderEmail,
                SendPromotionEmail,
                SiteType,
                WebSourceUserName
                );

            // The data layer's return value serves as both the new ID and a status. -1 and -2
            // become messages, while any other value, including 0, is kept as UserID and reported
            // as success by the empty string.
            if (mUserID == -1)
                return "用户名已被注册,请换一个";
            if (mUserID == -2)
                return "Email已被注册,请换一个";
            return "";
        }
        /// <summary>
        /// 姓名验证规则
        /// </summary>
        public static Regex UserNameRegx
        {
            get
            {
                // Returns the same Regex instance Add uses, so callers checking a name beforehand
                // apply exactly the same pattern.
                return userNameRegx;
            }
        }
        /// <summary>
        /// Email验证规则
        /// </summary>
        public static Regex EmailRegx
        {
            get
            {
                return emailRegx;
            }
        }
        /// <summary>
        /// 姓名最小长度
        /// </summary>
        public static int UserNameMinLength
        {
            get
            {
                return userNameMinLength;
            }
        }

        /// <summary>
        /// 姓名最大长度
        /// </summary>
        public static int UserNameMaxLength
        {
            get
            {
                return userNameMaxLength;
            }
        }

        /// <summary>问题答案最小长度
        /// 
        /// </summary>
        public static int AnswerMinLength
        {
            get
            {
                return answerMinLength;
            }
        }

        /// <summary>
        /// 密码最小长度
        /// </summary>
        public static int PasswordMinLength
        {
            get
            {
                return passwordMinLength;
            }
        }

        public void Edit()
        {
            // Only these fields are sent, with UserID as the key. User name, password, question,
            // answer, user type and sex are not part of an edit; they change through other methods
            // or not at all.
            mUsersData.Edit(mUserID, mTrueName,mEmail,mPhone,mMobile,mAddress,mPostalcode,mEduLevel
            ,mVocation,mProvince,mCity,mArea,mSendOrderMsg,mSendPromotionMsg,mSendOrderEmail,SendPromotionEmail);
        }

        /// <summary>
        /// Copies one reader row into every field. RegTime, UserType, NewID, UserMoney,
        /// UserTypeLevel and the four Send columns are converted without a DBNull check, so a null
        /// in any of them throws InvalidCastException. String columns read as "" when null.
        /// </summary>
        private void DrToObj(SqlDataReader dr)
        {
            mUserID = Convert.ToInt32(dr["UserID"]);
            mUserName = dr["UserName"].ToString();
            mUserPwd = dr["UserPwd"].ToString();
            mTrueName = dr["TrueName"].ToString();
            mEmail = dr["Email"].ToString();
            mPhone = dr["Phone"].ToString();
            mMobile = dr["Mobile"].ToString();
            mAddress = dr["Address"].ToString();
            mPostalcode = dr["Postalcode"].ToString();
            mQuestion = dr["Question"].ToString();
            mAnswer = dr["Answer"].ToString();
            mRegTime = Convert.ToDateTime(dr["RegTime"]);
            // A null LastLogin becomes DateTime.MinValue, whereas a null FirstShopping below
            // becomes DateTime.MaxValue, so a missing date lands at opposite ends of the range for
            // the two fields.
            mLastLogin = (dr["LastLogin"]) != DBNull.Value ? Convert.ToDateTime(dr["LastLogin"]) : DateTime.MinValue;
            mLastIP = dr["LastIP"].ToString();
            mUserType = Convert.ToInt32(dr["UserType"]);
            mTypeName = dr["TypeName"].ToString();
            mEduLevel = dr["EduLevel"].ToString();
            mVocation = dr["Vocation"].ToString();
            mCountryID = dr["CountryID"].ToString();
            mCountry = dr["Country"].ToString();
            mProvince = dr["Province"].ToString();
            mCity = dr["City"].ToString();
            mArea = dr["Area"].ToString();
            mSourceID = dr["SourceID"].ToString();
            mMediaSourceName = dr["MediaSourceName"].ToString();
            mNewID = Convert.ToInt32(dr["NewID"]);
            mNewUserName = dr["NewUserName"].ToString();
            mFirstShopping = dr["FirstShopping"] != DBNull.Value ? Convert.ToDateTime(dr["FirstShopping"]) : DateTime.MaxValue;
            mUserMoney = Convert.ToDecimal(dr["UserMoney"]);
            // The Sex text is parsed by name or by number against UnKnow=0, Girl=1, Boy=2; for
            // example, "2" gives Boy. A null column reads as "", which makes Enum.Parse throw.
            mSex = (EnumSex)Enum.Parse(typeof(EnumSex), dr["Sex"].ToString());
            // Null flags read as false and null Points or LevelID as 0, so a row without points or
            // level data still loads.
            mIsOld = dr["IsOld"] != DBNull.Value ? Convert.ToBoolean(dr["IsOld"]) : false;
            mPoints = dr["Points"] == DBNull.Value ? 0 : Convert.ToInt32(dr["Points"]);
            mLevel = dr["LevelID"] == DBNull.Value ? 0 : Convert.ToInt32(dr["LevelID"]);
            mLevelName = dr["LevelName"] == DBNull.Value ? "普通用户" : dr["LevelName"].ToString();
            // A null Discount gives 1; otherwise the value is rounded to 4 places, so 0.123456
            // becomes 0.1235.
            mDiscount = dr["Discount"] == DBNull.Value ? 1 : Math.Round( Convert.ToDecimal(dr["Discount"]),4);
            mIsBlacklist = dr["IsBlacklist"] != DBNull.Value ? Convert.ToBoolean(dr["IsBlacklist"]) : false;
            mIsReturnBlack = dr["IsReturnBlack"] != DBNull.Value ? Convert.ToBoolean(dr["IsReturnBlack"]) : false;
            mBlackReason = dr["BlackReason"].ToString();
            mReturnBlackReason = dr["ReturnBlackReason"] != DBNull.Value ? dr["ReturnBlackReason"].ToString() : "";

            // UserTypeLevel and the four Send columns must be non-null. The Send values go through
            // their property setters, which only store them.
            userTypeLevel = Convert.ToInt32(dr["UserTypeLevel"]);
            userTypeLevelName = dr["UserTypeLevelName"].ToString();
            SendOrderMsg = Convert.ToInt32(dr["SendOrderMsg"]);
            SendPromotionMsg = Convert.ToInt32(dr["SendPromotionMsg"]);
            SendOrderEmail = Convert.ToInt32(dr["SendOrderEmail"]);
            SendPromotionEmail = Convert.ToInt32(dr["SendPromotionEmail"]);
        }

        /// <summary>
        /// 查看一个用户的详细信息
        /// </summary>
        public void View()
        {
            // A non-positive ID returns at once and leaves every field, including the ID, as it
            // was.
            if (mUserID <= 0)
            {
                return;
            }

            using SqlDataReader dr = mUsersData.View(mUserID);
            // Only the first row is used. When there is none, only ID and name are cleared, and
            // the other fields keep any earlier values.
            if (dr.Read())
            {
                DrToObj(dr);
            }
            else
            {
                mUserID = 0;
                mUserName = string.Empty;
            }
            dr.Close();
            dr.Dispose();
        }

        /// <summary>
        /// 查看一个用户的详细信息
        /// </summary>
        public void View(string pUserName)
        {
            // A null or empty name returns without a lookup. The name is passed as given and is
            // not lowercased here the way the UserName setter lowercases it.
            if (string.IsNullOrEmpty(pUserName))
            {
                return;
            }

            using SqlDataReader dr = mUsersData.View(pUserName);
            if (dr.Read())
            {
                DrToObj(dr);
            }
            else
            {
                mUserID = 0;
                mUserName = string.Empty;
            }
            dr.Close();
            dr.Dispose();
        }

        /// <summary>
        /// 通过订单查看一个用户的详细信息
        /// </summary>
        /// <param name="orderNo">订单编号-订单编号；orig_form-原始订单编号</param>
        public void ViewByOrder(long orderNo)
        {
            using SqlDataReader dr = mUsersData.ViewByOrder(orderNo);
            // Unlike the other View methods, there is no guard on orderNo, so every call queries.
            // A missing order clears ID and name just as the others do.
            if (dr.Read())
            {
                DrToObj(dr);
            }
            else
            {
                mUserID = 0;
                mUserName = string.Empty;
            }

            dr.Close();
            dr.Dispose();
        }


        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="pUserName">用户名</param>
        /// <param name="pUserPwd">用户密码</param>
        /// <param name="pUserIP">用户登录IP</param>
        /// <returns>-1.no user -2.password no passed -3 user is stop</returns>
        public LoginMsg Login(string pUserName, string pUserPwd, string pUserIP)
        {
            int i;
            // The password is encoded before it is sent. A positive result is the user's ID and is
            // the only field set, so the other details stay as they were until a View call loads
            // them.
            i = mUsersData.Login(pUserName, Security.MD5.Encrypt(pUserPwd), pUserIP);
            if (i > 0)
            {
                mUserID = i;

                return LoginMsg.success;
            }
            else
                return (LoginMsg)Enum.Parse(typeof(LoginMsg), i.ToString());

        }

        /// <summary>
        /// 重置密码
        /// </summary>
        /// <param name="pUserName">用户登录名</param>
        /// <param name="pUserPassword">用户的新登录密码</param>
        public void ChangePwd(string pUserName, string pUserPassword)
        {
            // Replaces the password by user name with no check of the old one, unlike ModifyPwd,
            // which sends the old password as well.
            mUsersData.ChangePwd(pUserName, Security.MD5.Encrypt(pUserPassword));
        }

        /// <summary>
        /// 使用原密码修改密码
        /// </summary>
        /// <param name="pOldPass">旧密码</param>
        /// <param name="pNewPass">新密码</param>
        /// <returns>成功则操作为True,else False</returns>
        public bool ModifyPwd(string pOldPass, string pNewPass)
        {
            // Both passwords are encoded with the same call Add uses before storing, and the
            // account changed is the one held in UserID.
            string oldPass, newPass;
            oldPass = Security.MD5.Encrypt(pOldPass);
            newPass = Security.MD5.Encrypt(pNewPass);
            return mUsersData.ModifyPwd(mUserID, oldPass, newPass);
        }

        /// <summary>
        /// 修改密码问题
        /// </summary>
        /// <param name="pAnswer">提示答案</param>
        /// <param name="pQuestion">提示问题</param>
        /// <param name="pUserPwd">用户密码</param>
        /// <returns>成功则操作为True,else False</returns>
        public bool ModifyQuestion(string pAnswer, string pQuestion, string pUserPwd)
        {
            // Only the password is encoded; the question and answer are sent as given, for the
            // account held in UserID.
            string userPwd = Security.MD5.Encrypt(pUserPwd);
            return mUsersData.ModifyQuestion(UserID, userPwd, pAnswer, pQuestion);
        }

        /// <summary>
        /// 回答机密问题
        /// </summary>
        /// <param name="pAnswer">机密问题答案</param>
        /// <returns>成功则操作为True,else False</returns>
        public bool AnswerQuestion(string pAnswer)
        {
            // Looks up by the held UserName rather than UserID, and sends the answer as given
            // without encoding it.
            return mUsersData.AnswerQuestion(UserName, pAnswer);
        }

        /// <summary>
        /// Generate the right password
        /// </summary>
        /// <returns>返回生成的密码</returns>
        public string RebuildPwd()
        {
            string passWord;
            string md5PassWord;
            // The value from NumberHelper.RndNum(10) is stored encoded for the held UserID and
            // returned to the caller in plain form.
            passWord = NumberHelper.RndNum(10);
            md5PassWord = Selnotec.ERP.Common.Security.MD5.Encrypt(passWord);
            mUsersData.RebuildPwd(UserID, md5PassWord);
            return passWord;
        }

        /// <summary>
        /// 用户名称获取email
        /// </summary>
        /// <param name="pUserName">用户名称</param>
        /// <returns>返回email</returns>
        public string GetEmailByUserName(string pUserName)
        {
            // Sends both the held UserID and the given name to the data layer.
            return mUsersData.GetEmailByUserName(UserID,pUserName);
        }

        /// <summary>
        /// 用户ID获取email
        /// </summary>
        /// <returns>返回email</returns>
        public string GetEmailByUserID()
        {
            return mUsersData.GetEmailByUserID(UserID);
        }

        /// <summary>
        /// 检验用户名是否已被注册
        /// </summary>
        /// <param name="pUserName"></param>
        /// <returns></returns>
        public bool chackName(string pUserName)
        {
            return mUsersData.chackName(pUserName);
        }

        /// <summary>
        /// 根据用户名返回密码问题
        /// </summary>
        /// <param name="pUserName">用户名</param>
        /// <returns></returns>
        public string GetQuestionByName(string pUserName)
        {
            return mUsersData.GetQuestionByUserName(pUserName);
        }

        /// <summary>
        /// Passes the given SQL text straight to the data layer's Query and returns its DataSet.
        /// </summary>
        public DataSet UserSelect(string psql)
        {
            return mUsersData.Query(psql);
        }

        /// <summary>
        /// 检查在当前用户的订单中是否有包含的订单
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public bool IsFirstShop(long formCode)
        {
            // With no held ID the answer is true without a query, so an object with no loaded user
            // is treated as a first purchase.
            if (this.mUserID <= 0)
            {
                return true;
            }
           return this.mUsersData.IsFirstShop(mUserID, formCode);
        }

        /// <summary>
        /// 判断用户名是否被使用
        /// </summary>
        public bool IsUsedUserName(string userName)
        {
            // Lets callers check a name before Add, whose insert reports the same conflict as -1.
            return mUsersData.IsUsedUserName(userName);
        }

        /// <summary>
        /// 判断Email是否被使用
        /// </summary>   
        public bool IsUsedEmail(string email)
        {
            // Lets callers check an email before Add, whose insert reports the same conflict as
            // -2.
            return mUsersData.IsUsedEmail(email);
        }

        /// <summary>
        ///  根据电话查询用户
        /// </summary>
        public DataSet SelectByPhone(string fromPhone)
        {
            return mUsersData.SelectByPhone(fromPhone);
        }

        /// <summary>
        ///  获取已购买正装超过2次的用户
        /// </summary>
        public bool IsOldUser(int userID)
        {
            // Takes the ID as an argument and ignores the one held on the object, as do
            // CanBuyOldUserTrousers and GetUserLevelName.
            return mUsersData.IsOldUser(userID);
        }

        /// <summary>
        /// 是否能购买裤子
        /// </summary>    
        public bool CanBuyOldUserTrousers(int userID)
        {
            return mUsersData.CanBuyOldUserTrousers(userID);
        }

        /// <summary>
        /// 激活为会员用户
        /// </summary>
        public ActiveRsEnum ActiveToVIP(string cardID, string csno)
        {
            // The data-layer code maps by number onto ActiveRsEnum, so 1 gives Succ and -1 gives
            // UsedCard. A code with no named member still parses, as an unnamed value.
            int i = mUsersData.ActiveToVIP(cardID, mUserID, csno);
            return (ActiveRsEnum)Enum.Parse(typeof(ActiveRsEnum), i.ToString());
        }

        /// <summary>
        /// 标识用户为黑名单
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="isBlacklist"></param>
        public int UpdateBlacklist(int blackType,int userID, bool isBlacklist, string reason)
        {
            // Acts on the given userID and does not refresh IsBlacklist or the reasons on this
            // object; a View call reloads them.
            return mUsersData.UpdateBlacklist(blackType,userID, isBlacklist, reason);

        }

        /// <summary>
        /// 得到当前用户可用的会员卡
        /// </summary>
        /// <returns></returns>
        public DataSet GetValidCardsByUserID()
        {
            // Returns null rather than an empty DataSet when no user ID is held, so callers must
            // check for null.
            if (mUserID <= 0)
            {
                return null;
            }

            return this.mUsersData.GetValidCardsByUserID(mUserID);
        }

        /// <summary>
        /// 获取用户等级名称
        /// </summary>
        /// <returns></returns>
        public string GetUserLevelName(int userID)
        {
            return mUsersData.GetUserLevelName(userID);
        }

        /// <summary>
        /// 获取会员保价信息
        /// </summary>
        /// <returns></returns>
        public DataSet GetProtectivePrice(int status, int pageNo, int pageSize, out int records, out int pages)
        {
            // Both out values start at 0, so they are defined when the method returns early with
            // null.
            pages = records = 0;
            if (this.mUserID <= 0)
            {
                return null;
            }
            DataSet ds = mUsersData.GetProtectivePrice(mUserID, status, pageNo, pageSize, out records);
            // Page count rounds up: 25 records with pageSize 10 give 25/10 = 2, plus 1 for the
            // remainder 5, so 3. pageSize must be positive, because 0 throws
            // DivideByZeroException.
            pages = records / pageSize;
            if (records % pageSize > 0)
            {
                pages += 1;
            }
            return ds;
        }

        /// <summary>
        /// 获取会员保价操作日志
        /// </summary>
        /// <returns></returns>
        public DataTable GetProtectivePriceLog(int protectivePriceID)
        {
            return mUsersData.GetProtectivePriceLog(protectivePriceID);
        }
        #endregion
        #region

        public UserSourceType SourceType
        {
            get
            {
                // Each read may refresh the cached source settings before returning them. A value
                // assigned through the setter is therefore replaced on the next read whenever its
                // UserId differs from UserID.
                GetUserSourceType();
                return sourceType;
            }
            set
            {
                sourceType = value;
            }
        }

        /// <summary>
        /// 读取当前用户的来源类型
        /// </summary>
        private void GetUserSourceType()
        {
            // With no held ID, a fresh default is created on every call and any earlier value is
            // discarded.
            if (mUserID <= 0)
            {
                sourceType = new UserSourceType();
            }
            else if (mUserID != sourceType.UserId)
            {
                // Reloads only when the cache belongs to another user: once UserID 5 has been
                // read, later reads reuse it until UserID changes to, say, 6. If no row is found,
                // the default object is still tagged with the ID, so that user is not queried
                // again.
                sourceType = new UserSourceType();
                sourceType.UserId = mUserID;
                using (SqlDataReader dr = mUsersData.GetUserSourceType(mUserID))
                {
                    if (dr.Read())
                    {
                        // Every listed column is converted directly, so a null in any of them
                        // throws.
                        sourceType.Source = Convert.ToByte(dr["Source"]);
                        sourceType.SourceText = dr["SourceText"].ToString();
                        sourceType.IsNet = Convert.ToBoolean(dr["IsNet"]);
                        sourceType.AllowCsOrder = Convert.ToBoolean(dr["AllowCsOrder"]);
                        sourceType.AllowChange = Convert.ToBoolean(dr["AllowChange"]);
                        sourceType.AllowReturn = Convert.ToBoolean(dr["AllowReturn"]);
                        sourceType.AllowGiftPoint = Convert.ToBoolean(dr["AllowGiftPoint"]);
                        sourceType.AllowVip = Convert.ToBoolean(dr["AllowVIP"]);
                        sourceType.AllowProtectivePrice = Convert.ToBoolean(dr["AllowProtectivePrice"]);
                        sourceType.AllowRefund = Convert.ToBoolean(dr["AllowRefund"]);
                        sourceType.ValidAfterCheck = Convert.ToBoolean(dr["ValidAfterCheck"]);
                        sourceType.AllowSendMsg = Convert.ToBoolean(dr["AllowSendMsg"]);
                        sourceType.AllowChangePassword = Convert.ToBoolean(dr["AllowChangePassword"]);
                        sourceType.AllowPrintPrice = Convert.ToBoolean(dr["AllowPrintPrice"]);
                    }
                }
            }
        }

        /// <summary>
        /// One data-access object per Users instance, shared by every operation on it.
        /// </summary>
        private Selnotec.ERP.DAL.Customer.Users mUsersData = new Selnotec.ERP.DAL.Customer.Users();
        /// <summary>
        /// Cache behind the SourceType getter; Add also reads it directly.
        /// </summary>
        private UserSourceType sourceType = new UserSourceType();
        #endregion
        public Users()
        {
        }

        //Regex checkName
        private static Regex userNameRegx = new Regex(@"^[a-z0-9][a-z0-9_\.\-@]{2,48}[a-z0-9_]$");
        private static Regex emailRegx = new Regex(@"^\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$");

        private static int userNameMinLength = 4;
        private static int userNameMaxLength = 50;
        private static int answerMinLength = 3;
        private static int passwordMinLength = 6;


        /// <summary>
        /// 会员激活错误号
        /// </summary>
        public enum ActiveRsEnum
        {
            /// <summary>
            /// 成功
            /// </summary>
            Succ = 1,
            /// <summary>
            /// 卡号错误
            /// </summary>
            ErrorCrad = 0,
            /// <summary>
            /// 已使用过
            /// </summary>
            UsedCard = -1,
            /// <summary>
            /// 用户错误
            /// </summary>
            ErrorUser = -2,
            /// <summary>
            /// 已激活
            /// </summary>
            VIPUser = -3
        }
        //编辑数据
        private bool mIsOld = false;  //是否原始用户
        /// <summary>
        /// Defaults to 1, the same value DrToObj uses for a null Discount column.
        /// </summary>
        private decimal mDiscount = 1; //折扣等级

        //管理数据
        private string mReturnBlackReason;//解除黑名单原因
        private string mBlackReason;     //黑名单原因
        private bool mIsBlacklist = false;    //是否黑名单
        private bool mIsReturnBlack = false;  //是否解除黑名单
        /// <summary>
        /// 源数据
        /// </summary>
        public enum UserSource : int
        {
            /// <summary>
            /// 网站
            /// </summary>
            website = 0,
            /// <summary>
            /// 呼叫中心
            /// </summary>
            callcenter = 1,
            /// <summary>
            /// 淘宝B2C
            /// </summary>
            taobaoB2C = 2,
            /// <summary>
            /// 淘宝个人
            /// </summary>
            taobaoPersonal = 3,
            UNIONAGENT = 5
        }
        /// <summary>
        /// 性别
        /// </summary>
        public enum EnumSex : int
        {
            /// <summary>
            /// 未知
            /// </summary>
            UnKnow,
            /// <summary>
            /// 女性
            /// </summary>
            Girl,
            /// <summary>
            /// 男性
            /// </summary>
            Boy
        }

        #region 用户属性
        /// <summary>
        /// 用户Id
        /// </summary>
        public int UserID
        {
            get
            {
                return mUserID;
            }
            set
            {
                mUserID = value;
            }
        }
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName
        {
            get
            {
                return mUserName;
            }
            set
            {
                mUserName = value;
                // A null value throws here because ToLower is called on it. The lowercase form is
                // what Add's name pattern expects.
                mUserName = mUserName.ToLower();//这里用小写来标识用户名
            }
        }
        /// <summary>
        /// 用户密码
        /// </summary>
        public string UserPwd
        {
            get
            {
                return mUserPwd;
            }
            set
            {
                mUserPwd = value;
            }
        }
        /// <summary>
        /// 真实姓名
        /// </summary>
        public string TrueName
        {
            get
            {
                return mTrueName;
            }
            set
            {
                mTrueName = value;
            }
        }
        /// <summary>
        /// 电子邮箱
        /// </summary>
        public string Email
        {
            get
            {
                return mEmail;
            }
            set
            {
                mEmail = value;
            }
        }
        /// <summary>
        /// 电话
        /// </summary>
        public string Phone
        {
            get
            {
                return mPhone;
            }
            set
            {
                mPhone = value;
            }
        }
        /// <summary>
        /// 手机
        /// </summary>
        public string Mobile
        {
            get
            {
                return mMobile;
            }
            set
            {
                mMobile = value;
            }
        }
        /// <summary>
        /// 地址
        /// </summary>
        public string Address
        {
            get
            {
                return mAddress;
            }
            set
            {
                mAddress = value;
            }
        }
        /// <summary>
        /// 邮编
        /// </summary>
        public string Postalcode
        {
            get
            {
                return mPostalcode;
            }
            set
            {
                mPostalcode = value;
            }
        }
        /// <summary>
        /// 提示问题
        /// </summary>
        public string Question
        {
            get
            {
                return mQuestion;
            }
            set
            {
                mQuestion = value;
            }
        }
        /// <summary>
        /// 答案
        /// </summary>
        public string Answer
        {
            get
            {
                return mAnswer;
            }
            set
            {
                mAnswer = value;
            }
        }
        /// <summary>
        /// 注册日期
        /// </summary>
        public DateTime RegTime
        {
            get
            {
                return mRegTime;
            }
            set
            {
                mRegTime = value;
            }
        }
        /// <summary>
        /// 最后登录时间
        /// </summary>
        public DateTime LastLogin
        {
            get
            {
                return mLastLogin;
            }
            set
            {
                mLastLogin = value;
            }
        }
        /// <summary>
        /// 最后登录IP
        /// </summary>
        public string LastIP
        {
            get
            {
                return mLastIP;
            }
            set
            {
                mLastIP = value;
            }
        }
        /// <summary>
        /// 用户类型
        /// </summary>
        public int UserType
        {
            get { return mUserType; }
            set { mUserType = value; }
        }
        /// <summary>
        /// 类型名
        /// </summary>
        public string TypeName
        {
            get { return mTypeName; }
            set { mTypeName = value; }
        }
        /// <summary>
        /// 文化层度
        /// </summary>
        public string EduLevel
        {
            get { return mEduLevel; }
            set { mEduLevel = value; }
        }
        /// <summary>
        /// 职业
        /// </summary>
        public string Vocation
        {
            get { return mVocation; }
            set { mVocation = value; }
        }
        /// <summary>
        /// 省
        /// </summary>
        public string Province
        {
            get { return mProvince; }
            set { mProvince = value; }
        }
        /// <summary>
        /// 市
        /// </summary>
        public string City
        {
            get { return mCity; }
            set { mCity = value; }
        }
        /// <summary>
        /// 区
        /// </summary>
        public string Area
        {
            get { return mArea; }
            set { mArea = value; }
        }
        private string mTypeName;   //类型名
        private string mEduLevel;   //文化层度
        private string mVocation;   //职业
        private string mProvince;   //省
        private string mCity;       //城市
        private string mArea;       //区
        private string mSourceID;
        private string mMediaSourceName;
        private int mNewID;
        private string mNewUserName;
        private System.DateTime mFirstShopping;
        private string mCountryID;
        private string mCountry;
        private decimal mUserMoney;
        private int mPoints;
        private EnumSex mSex;
        private int mLevel;
        private string mLevelName;
        private int mSendOrderMsg;
        private int mSendPromotionMsg;
        private int mSendOrderEmail;
        private int mSendPromotionEmail;
        #region
        /// <summary>
        /// 订单来源
        /// </summary>
        public string SourceID
        {
            get { return this.mSourceID; }
            set { this.mSourceID = value; }
        }
        public string MediaSourceName
        {
            get { return this.mMediaSourceName; }
            set { this.mMediaSourceName = value; }
        }
        /// <summary>
        /// 是否原始顾客
        /// </summary>
        public int NewID
        {
            get { return this.mNewID; }
            set { this.mNewID = value; }
        }
        public string NewUserName
        {
            get { return this.mNewUserName; }
            set { this.mNewUserName = value; }
        }
        /// <summary>
        /// DateTime.MaxValue when the column was null, so no first-purchase date is known.
        /// </summary>
        public DateTime FirstShopping
        {
            get { return this.mFirstShopping; }
            set { this.mFirstShopping = value; }
        }
        public string CountryID
        {
            get { return this.mCountryID; }
            set { this.mCountryID = value; }
        }
        public string Country
        {
            get { return this.mCountry; }
            set { this.mCountry = value; }
        }
        /// <summary>
        /// 用户金额
        /// </summary>
        public decimal UserMoney
        {
            get { return this.mUserMoney; }
            set { this.mUserMoney = value; }
        }
        public int Points
        {
            get { return this.mPoints; }
            set { this.mPoints = value; }
        }
        public EnumSex Sex
        {
            get { return this.mSex; }
            set { this.mSex = value; }
        }
        /// <summary>
        /// 是否原始用户
        /// </summary>
        public bool IsOld
        {
            // Read-only; set only by DrToObj from the IsOld column, and false when that column is
            // null.
            get { return this.mIsOld; }
        }
        /// <summary>
        /// 用户等级
        /// </summary>
        public int Level
        {
            get { return mLevel; }
            set { mLevel = value; }
        }
        /// <summary>
        /// 用户等级名
        /// </summary>
        public string LevelName
        {
            get { return mLevelName; }
            set { mLevelName = value; }
        }
        /// <summary>
        /// 折扣等级
        /// </summary>
        public decimal Discount
        {
            get { return this.mDiscount; }
            set { this.mDiscount = value; }
        }
        /// <summary>
        /// 是否接收订单信息
        /// </summary>
        public int SendOrderMsg
        {
            get { return this.mSendOrderMsg; }
            set { this.mSendOrderMsg = value; }
        }
        /// <summary>
        /// 是否接收促销信息
        /// </summary>
        public int SendPromotionMsg
        {
            get { return this.mSendPromotionMsg; }
            set { this.mSendPromotionMsg = value; }
        }
        /// <summary>
        /// 是否接收订单邮件
        /// </summary>
        public int SendOrderEmail
        {
            get { return this.mSendOrderEmail; }
            set { this.mSendOrderEmail = value; }
        }
        /// <summary>
        /// 是否接收促销邮件
        /// </summary>
        public int SendPromotionEmail
        {
            get { return this.mSendPromotionEmail; }
            set { this.mSendPromotionEmail = value; }
        }
        /// <summary>
        /// 是否黑名单
        /// </summary>
        public bool IsBlacklist
        {
            // Read-only and set only by DrToObj; UpdateBlacklist does not change it.
            get { return this.mIsBlacklist; }
        }
        /// <summary>
        /// 是否解除黑名单
        /// </summary>
        public bool IsReturnBlack
        {
            get { return this.mIsReturnBlack; }
            set { this.mIsReturnBlack = value; }
        }
        /// <summary>
        /// 解除黑名单原因
        /// </summary>
        public string ReturnBlackReason
        {
            get { return mReturnBlackReason; }
            set { mReturnBlackReason = value; }
        }
        /// <summary>
        /// 黑名单原因
        /// </summary>
        public string BlackReason
        {
            get
            {
                return this.mBlackReason;
            }
        }

        /// <summary>
        /// 用户组等级
        /// </summary>
        public int UserTypeLevel
        {
            get
            {
                return userTypeLevel;
            }
        }

        /// <summary>
        /// 用户组等级名
        /// </summary>
        public string UserTypeLevelName
        {
            get
            {
                return userTypeLevelName;
            }
        }

        /// <summary>
        /// Filled only by DrToObj and exposed read-only through UserTypeLevel.
        /// </summary>
        private int userTypeLevel;
        private string userTypeLevelName;

        #endregion
        /// <summary>
        /// 所在站点
        /// </summary>
        public int SiteType { get; set; }

        /// <summary>
        /// 网站名
        /// </summary>
        public string WebSourceUserName { get; set; }
        #endregion
    }
}
