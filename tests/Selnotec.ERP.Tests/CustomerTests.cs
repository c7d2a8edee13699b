/*
 * Integration tests for the customer-side business classes (Users, Bank, BankIO, Addressee,
 * Vocation, EduLevel, UserMarketingBLL, Transfer) and the area, warehouse and delivery classes,
 * run against a live database. Most tests make their own rows through helpers and then read them
 * back through the class under test or through DatabaseFixture.Scalar. NewUser registers through
 * Users.Add, NewOrder inserts bare OrderForm rows with rising form codes, and NewAddressee saves a
 * delivery address. The area tests rely on seeded provinces, cities, districts and transfer types,
 * and several of them change shared seeded rows such as 440106, 440305, 110101 and 310101. Rows
 * turns a DataSet or DataTable into an array so that LINQ assertions can run over it.
 */
using System;
using System.Data;
using System.Linq;
using Selnotec.ERP.BLL.Customer;
using Xunit;
using static Selnotec.ERP.Tests.DatabaseFixture;

namespace Selnotec.ERP.Tests
{
    /// <summary>
    /// xUnit runs every class in the "db" collection one after another rather than in parallel, and
    /// they share that collection's fixture. That matters because these tests write to tables that
    /// other tests also read.
    /// </summary>
    [Collection("db")]
    public class CustomerTests
    {

        /// <summary>
        /// Fills every registration field so that Add passes all of its checks. Phone and Mobile
        /// come from Unique so that SelectByPhone finds just this user. Later tests depend on the
        /// default password "secret1" and on the security answer set here, for example the rejected
        /// answer in the security-question test.
        /// </summary>
        private static Users NewUser(string password = "secret1")
        {
            Users user = new Users { UserName = Unique("u"), UserPwd = password, TrueName = "张三", Phone = Unique("0"), Mobile = Unique("1"),
                Address = "朝阳路1号", Postalcode = "100000", Question = "宠物", Answer = "旺财狗", LastIP = "10.0.0.1", Province = "北京市", City = "北京市", Area = "朝阳区",
                EduLevel = "本科", Vocation = "IT", SourceID = "101", Sex = Users.EnumSex.Boy, SendOrderEmail = 1 };
            // Set after the initializer because it is built from the UserName that the initializer
            // has only just generated.
            user.Email = user.UserName + "@test.cn";
            // Add returns an empty string on success and a message on failure (see the refusal
            // test). Asserting on it here makes a failed registration show its reason instead of
            // surfacing as a later UserID of 0.
            Assert.Equal("", user.Add());
            return user;
        }

        /// <summary>
        /// Builds a fresh object that holds only the id and calls View. Assertions therefore check
        /// what was stored, not what is still in the caller's object.
        /// </summary>
        private static Users Load(int userID)
        {
            Users user = new Users { UserID = userID };
            user.View();
            return user;
        }

        /// <summary>
        /// Shared by every test. The first code handed out is 8800000000001.
        /// </summary>
        private static long mNextForm = 8800000000000;

        private static long NewOrder(int userID, int status)
        {
            // Interlocked.Increment returns the new value atomically, so each call gets a distinct
            // code even if calls overlap.
            long formCode = System.Threading.Interlocked.Increment(ref mNextForm);
            // Writes only FormCode, UserID and Status and skips any order logic. Each test can
            // therefore choose exactly which statuses the order checks will see.
            DatabaseFixture.Scalar("insert into OrderForm(FormCode, UserID, Status) values('" + formCode + "', " + userID + ", " + status + ")");
            return formCode;
        }

        [Fact]
        public void UserRegistersWithHashedPasswordAndIsViewed()
        {
            Users user = NewUser();
            Assert.True(user.UserID > 0);
            Users read = Load(user.UserID);
            Assert.Equal(user.UserName, read.UserName);
            // The stored password is the MD5.Encrypt form of the plain text, not the plain text
            // itself.
            Assert.Equal(Common.Security.MD5.Encrypt("secret1"), read.UserPwd);
            Assert.Equal("张三", read.TrueName);
            Assert.Equal(Users.EnumSex.Boy, read.Sex);
            // For a brand-new user, View fills in the default media source, type and level names,
            // a discount of 1, and DateTime.MaxValue as the first shopping time, because the user
            // has no orders yet.
            Assert.Equal("搜索引擎", read.MediaSourceName);
            Assert.Equal("个人用户", read.TypeName);
            Assert.Equal("普通用户", read.LevelName);
            Assert.Equal(1m, read.Discount);
            Assert.Equal(DateTime.MaxValue, read.FirstShopping);
        }

        [Fact]
        public void AddRefusesBadInputAndTakenNameOrEmail()
        {
            Users user = NewUser();
            // Each case breaks one rule and satisfies the rules checked before it. Email is "" in
            // most cases, which shows that an empty email passes the format check.
            Assert.Equal("用户名不能小于4个字符", new Users { UserName = "abc", UserPwd = "secret1", Email = "" }.Add());
            Assert.Equal("密码不能小于6位", new Users { UserName = Unique("u"), UserPwd = "123", Email = "" }.Add());
            Assert.Equal("机密问题答案不能小于3个字符", new Users { UserName = Unique("u"), UserPwd = "secret1", Answer = "a", Email = "" }.Add());
            // A name that starts with an underscore fails the character rule. Only the start of
            // the message is compared.
            Assert.StartsWith("用户名只能包括", new Users { UserName = "_" + Unique("u"), UserPwd = "secret1", Email = "" }.Add());
            Assert.Equal("填入的Email格式错误，请重新输入", new Users { UserName = Unique("u"), UserPwd = "secret1", Email = "wrong" }.Add());
            // The upper-cased copy of an existing name is still refused, so the taken-name check
            // ignores case.
            Assert.Equal("用户名已被注册,请换一个", new Users { UserName = user.UserName.ToUpper(), UserPwd = "secret1", Email = "" }.Add());
            Assert.Equal("Email已被注册,请换一个", new Users { UserName = Unique("u"), UserPwd = "secret1", Email = user.Email }.Add());
        }

        [Fact]
        public void UserIsEdited()
        {
            Users user = NewUser();
            user.TrueName = "李四";
            user.City = "上海市";
            user.SendPromotionEmail = 0;
            // Edit writes back the changed fields, including the promotion-email flag set to 0.
            user.Edit();
            Users read = Load(user.UserID);
            Assert.Equal("李四", read.TrueName);
            Assert.Equal("上海市", read.City);
            Assert.Equal(0, read.SendPromotionEmail);
        }

        [Fact]
        public void UserIsViewedByName()
        {
            Users user = NewUser();
            Users read = new Users();
            // The name lookup ignores case, just like the taken-name check.
            read.View(user.UserName.ToUpper());
            Assert.Equal(user.UserID, read.UserID);
            // The same object already holds a loaded user. An unknown name resets UserID to 0 and
            // UserName to "", so View clears old values instead of keeping them.
            read.View("nosuchuser" + Guid.NewGuid().ToString("N"));
            Assert.Equal(0, read.UserID);
            Assert.Equal("", read.UserName);
        }

        [Fact]
        public void UserIsViewedByOrder()
        {
            Users user = NewUser();
            long formCode = NewOrder(user.UserID, 1);
            Users read = new Users();
            // Finds the owner of the order inserted by NewOrder. The lookup with -1 then clears
            // UserID back to 0.
            read.ViewByOrder(formCode);
            Assert.Equal(user.UserName, read.UserName);
            read.ViewByOrder(-1);
            Assert.Equal(0, read.UserID);
        }

        [Fact]
        public void LoginGivesEachOutcome()
        {
            Users user = NewUser();
            Users login = new Users();
            // Each LoginMsg outcome is reached in turn. A failed login leaves UserID at 0, and
            // only the successful one sets it.
            Assert.Equal(LoginMsg.pwdFail, login.Login(user.UserName, "wrongpwd", "10.0.0.2"));
            Assert.Equal(LoginMsg.idFail, login.Login("nosuch" + user.UserName, "secret1", "10.0.0.2"));
            Assert.Equal(0, login.UserID);
            Assert.Equal(LoginMsg.success, login.Login(user.UserName, "secret1", "10.0.0.3"));
            Assert.Equal(user.UserID, login.UserID);
            // A successful login also stores the client address and the login time, which the
            // reloaded user shows.
            Users read = Load(user.UserID);
            Assert.Equal("10.0.0.3", read.LastIP);
            Assert.NotEqual(DateTime.MinValue, read.LastLogin);
        }

        [Fact]
        public void PasswordIsResetByName()
        {
            Users user = NewUser();
            // ChangePwd sets the password by user name without asking for the old one.
            new Users().ChangePwd(user.UserName, "newpass1");
            Assert.Equal(LoginMsg.success, new Users().Login(user.UserName, "newpass1", "ip"));
        }

        [Fact]
        public void PasswordIsModifiedOnlyWithTheOldOne()
        {
            Users user = NewUser();
            // ModifyPwd returns false and changes nothing when the old password is wrong. After
            // the true call, only the new password logs in.
            Assert.False(user.ModifyPwd("wrongold", "newpass2"));
            Assert.True(user.ModifyPwd("secret1", "newpass2"));
            Assert.Equal(LoginMsg.success, new Users().Login(user.UserName, "newpass2", "ip"));
            Assert.Equal(LoginMsg.pwdFail, new Users().Login(user.UserName, "secret1", "ip"));
        }

        [Fact]
        public void PasswordIsRebuilt()
        {
            Users user = NewUser();
            string password = user.RebuildPwd();
            // RebuildPwd returns a new ten-digit numeric password and also stores it, so that
            // password can log in straight away.
            Assert.Matches("^[0-9]{10}$", password);
            Assert.Equal(LoginMsg.success, new Users().Login(user.UserName, password, "ip"));
        }

        [Fact]
        public void SecurityQuestionIsModifiedAndAnswered()
        {
            Users user = NewUser();
            // The arguments are answer, question, password. The call with the wrong password is
            // refused. After the change, GetQuestionByName returns the new question, and only the
            // new answer is accepted; the registration answer no longer works.
            Assert.False(user.ModifyQuestion("上海", "出生地", "wrongpwd"));
            Assert.True(user.ModifyQuestion("上海", "出生地", "secret1"));
            Assert.Equal("出生地", new Users().GetQuestionByName(user.UserName));
            Assert.True(new Users { UserName = user.UserName }.AnswerQuestion("上海"));
            Assert.False(new Users { UserName = user.UserName }.AnswerQuestion("旺财狗"));
        }

        [Fact]
        public void EmailIsFoundByNameOrID()
        {
            Users user = NewUser();
            // Without a UserID, the email is found by name alone. With a UserID set, name and id
            // must belong to the same user; another user's id gives "".
            Assert.Equal(user.Email, new Users().GetEmailByUserName(user.UserName));
            Assert.Equal(user.Email, new Users { UserID = user.UserID }.GetEmailByUserName(user.UserName));
            Assert.Equal("", new Users { UserID = NewUser().UserID }.GetEmailByUserName(user.UserName));
            Assert.Equal(user.Email, new Users { UserID = user.UserID }.GetEmailByUserID());
        }

        [Fact]
        public void NameAndEmailInUseAreFound()
        {
            Users user = NewUser();
            Users check = new Users();
            // Both "is used" checks ignore case. A prefixed variant of a taken name or email
            // counts as free.
            Assert.True(check.chackName(user.UserName));
            Assert.True(check.IsUsedUserName(user.UserName.ToUpper()));
            Assert.False(check.IsUsedUserName("free" + user.UserName));
            Assert.True(check.IsUsedEmail(user.Email.ToUpper()));
            Assert.False(check.IsUsedEmail("free" + user.Email));
        }

        [Fact]
        public void UsersAreSelectedByConditionAndPhone()
        {
            Users user = NewUser();
            // UserSelect appends a condition that starts with " AND ". The area fragment (" AND
            // Area='...'") is narrowed further by UserName, so other users in the same district
            // cannot turn up.
            DataSet byArea = new Users().UserSelect(BLL.Area.GetSqlForArea("朝阳区", "北京市", "北京市") + " AND UserName = '" + user.UserName + "'");
            Assert.Equal(user.UserID, Convert.ToInt32(Rows(byArea).Single()["UserID"]));
            // A different district matches no rows for this user, and an empty table comes back
            // rather than null.
            Assert.Empty(new Users().UserSelect(BLL.Area.GetSqlForArea("黄浦区", "", "") + " AND UserName = '" + user.UserName + "'").Tables[0].Rows);
            // SelectByPhone matches the Mobile value, which is unique per user.
            DataSet byPhone = new Users().SelectByPhone(user.Mobile);
            Assert.Equal(user.UserName, byPhone.Tables[0].Rows[0]["UserName"]);
        }

        [Fact]
        public void FirstPurchaseLooksAtOtherValidOrders()
        {
            Users user = NewUser();
            // A Users object with no id and an arbitrary form code reports a first purchase.
            Assert.True(new Users().IsFirstShop(1));
            long first = NewOrder(user.UserID, 1);
            // The method checks for other counted orders besides the given one. The status -1
            // order is ignored. Once the status 5 order exists, each of the two counted orders
            // sees the other, so both calls return false.
            Assert.True(user.IsFirstShop(first));
            NewOrder(user.UserID, -1);
            Assert.True(user.IsFirstShop(first));
            long second = NewOrder(user.UserID, 5);
            Assert.False(user.IsFirstShop(first));
            Assert.False(user.IsFirstShop(second));
        }

        [Fact]
        public void OldCustomerHasMoreThanTwoValidOrders()
        {
            Users user = NewUser();
            // Statuses 1 and 2 give two counted orders, and -5 is not counted, so the user is not
            // yet old. The status 6 order makes three counted orders, which flips the result.
            NewOrder(user.UserID, 1);
            NewOrder(user.UserID, 2);
            NewOrder(user.UserID, -5);
            Assert.False(user.IsOldUser(user.UserID));
            NewOrder(user.UserID, 6);
            Assert.True(user.IsOldUser(user.UserID));
            Users original = NewUser();
            // A user whose IsOld flag is set counts as old with no orders at all, and Load exposes
            // the flag.
            DatabaseFixture.Scalar("update Users set IsOld = true where UserID = " + original.UserID);
            Assert.True(original.IsOldUser(original.UserID));
            Assert.True(Load(original.UserID).IsOld);
        }

        [Fact]
        public void OldCustomerTrousersOnlyOnceAfterAValidOrder()
        {
            Users user = NewUser();
            // Refused with no orders, allowed after one status 1 order. An order (status 0) that
            // holds product code TR1002 uses up the allowance.
            Assert.False(user.CanBuyOldUserTrousers(user.UserID));
            NewOrder(user.UserID, 1);
            Assert.True(user.CanBuyOldUserTrousers(user.UserID));
            long withTrousers = NewOrder(user.UserID, 0);
            DatabaseFixture.Scalar("insert into OrderDetail(FormCode, ProductCode) values('" + withTrousers + "', 'TR1002')");
            Assert.False(user.CanBuyOldUserTrousers(user.UserID));
        }

        [Fact]
        public void VipIsActivatedByCard()
        {
            Users user = NewUser();
            string card = Unique("C");
            // A card of level 2 that expires one year from now, using PostgreSQL interval
            // arithmetic. After activation, the user's level name and a 0.9 discount come from
            // that level.
            DatabaseFixture.Scalar("insert into VIPCard(CardID, LevelID, ExpireTime) values('" + card + "', 2, localtimestamp + interval '1 year')");
            Assert.Equal(Users.ActiveRsEnum.Succ, user.ActiveToVIP(card, "cs01"));
            Users read = Load(user.UserID);
            Assert.Equal("金卡会员", read.LevelName);
            Assert.Equal(0.9m, read.Discount);
            Assert.Equal(card, user.GetValidCardsByUserID().Tables[0].Rows[0]["CardID"]);
            Assert.Equal("金卡会员", user.GetUserLevelName(user.UserID));
        }

        [Fact]
        public void VipActivationRefusesEachWrongCase()
        {
            Users user = NewUser();
            string card = Unique("C"), other = Unique("C");
            DatabaseFixture.Scalar("insert into VIPCard(CardID, LevelID, ExpireTime) values('" + card + "', 1, localtimestamp + interval '1 year'), ('" + other + "', 1, localtimestamp + interval '1 year')");
            // The cases run in order: unknown card gives ErrorCrad, and a nonexistent user id
            // gives ErrorUser. Success must come before the last two cases, because UsedCard needs
            // a card already taken and VIPUser needs a user who is already VIP trying a second
            // card.
            Assert.Equal(Users.ActiveRsEnum.ErrorCrad, user.ActiveToVIP("nosuchcard", "cs01"));
            Assert.Equal(Users.ActiveRsEnum.ErrorUser, new Users { UserID = -5 }.ActiveToVIP(card, "cs01"));
            Assert.Equal(Users.ActiveRsEnum.Succ, user.ActiveToVIP(card, "cs01"));
            Assert.Equal(Users.ActiveRsEnum.UsedCard, NewUser().ActiveToVIP(card, "cs01"));
            Assert.Equal(Users.ActiveRsEnum.VIPUser, user.ActiveToVIP(other, "cs01"));
            // With no UserID, GetValidCardsByUserID returns null rather than an empty DataSet.
            Assert.Null(new Users().GetValidCardsByUserID());
            // GetUserLevelName reads the level of the id passed in, not the object's own user, so
            // a fresh user gives the ordinary level.
            Assert.Equal("普通用户", user.GetUserLevelName(NewUser().UserID));
        }

        [Fact]
        public void BlacklistIsSetAndLifted()
        {
            Users user = NewUser();
            // The first argument picks the list: 0 sets the order blacklist flag and reason, and 1
            // sets the return blacklist. The return value is the number of rows changed: 1 here,
            // and 0 for an unknown id.
            Assert.Equal(1, user.UpdateBlacklist(0, user.UserID, true, "恶意下单"));
            Assert.Equal(1, user.UpdateBlacklist(1, user.UserID, true, "频繁退货"));
            Users read = Load(user.UserID);
            Assert.True(read.IsBlacklist);
            Assert.Equal("恶意下单", read.BlackReason);
            Assert.True(read.IsReturnBlack);
            Assert.Equal("频繁退货", read.ReturnBlackReason);
            // Lifting the order blacklist clears its flag. The reason text passed along does not
            // affect the assertion.
            user.UpdateBlacklist(0, user.UserID, false, "已核实");
            Assert.False(Load(user.UserID).IsBlacklist);
            Assert.Equal(0, user.UpdateBlacklist(0, -1, true, "无此用户"));
        }

        [Fact]
        public void ProtectivePriceIsPagedAndItsLogRead()
        {
            Users user = NewUser();
            for (int i = 0; i < 3; i++)
            {
                // Three status 1 rows with form codes 9000 to 9002 and products P0 to P2, plus one
                // status 0 row that the call below leaves out.
                DatabaseFixture.Scalar("insert into ProtectivePrice(UserID, FormCode, ProductCode, OldPrice, NewPrice, Status) values(" + user.UserID + ", 900" + i + ", 'P" + i + "', 100, 80, 1)");
            }
            DatabaseFixture.Scalar("insert into ProtectivePrice(UserID, FormCode, ProductCode, OldPrice, NewPrice, Status) values(" + user.UserID + ", 9009, 'P9', 100, 80, 0)");
            int records, pages;
            // The status 0 row is not counted, so there are 3 records. With a page size of 2 that
            // makes 2 pages, and page 2 holds one row, P0, because rows come back newest first.
            DataSet page = user.GetProtectivePrice(1, 2, 2, out records, out pages);
            Assert.Equal(3, records);
            Assert.Equal(2, pages);
            Assert.Equal("P0", Rows(page).Single()["ProductCode"]);
            // With no UserID, GetProtectivePrice returns null.
            Assert.Null(new Users().GetProtectivePrice(1, 1, 2, out records, out pages));

            int id = Convert.ToInt32(page.Tables[0].Rows[0]["ProtectivePriceID"]);
            // The log is keyed by the ProtectivePriceID of the row just read, and
            // GetProtectivePriceLog returns its rows as a DataTable.
            DatabaseFixture.Scalar("insert into ProtectivePriceLog(ProtectivePriceID, Oper, Content) values(" + id + ", 'cs01', '已返还差价')");
            Assert.Equal("已返还差价", user.GetProtectivePriceLog(id).Rows[0]["Content"]);
        }

        [Fact]
        public void SourceTypeIsReadForTheUser()
        {
            Users user = NewUser();
            // Source 2 maps to a source type that refuses customer-service orders but allows
            // refunds. A Users object with no source gets a type that allows customer-service
            // orders.
            DatabaseFixture.Scalar("update Users set Source = 2 where UserID = " + user.UserID);
            UserSourceType source = Load(user.UserID).SourceType;
            Assert.Equal(2, source.Source);
            Assert.Equal("淘宝B2C", source.SourceText);
            Assert.False(source.AllowCsOrder);
            Assert.True(source.AllowRefund);
            Assert.True(new Users().SourceType.AllowCsOrder);
        }

        [Fact]
        public void CustomerServiceIsAssigned()
        {
            Users user = NewUser();
            // Writes a CSToUser row holding the service person's code and name for this user.
            user.AddCStoUser("cs07", "小王", user.UserID);
            Assert.Equal("小王", DatabaseFixture.Scalar("select CSName from CSToUser where UserID = " + user.UserID));
        }

        [Fact]
        public void BankIsViewed()
        {
            Users user = NewUser();
            Bank bank = new Bank { UserID = user.UserID };
            // 50.456 is stored as 50.46, so amounts are rounded to two places. View and
            // GetUserMoney both return the rounded balance.
            bank.SetUserMoney(50.456m, "张三", "ip", "充值");
            bank.View();
            Assert.Equal(50.46m, bank.UserMoney);
            Assert.Equal(0, bank.Points);
            Assert.Equal(50.46m, bank.GetUserMoney());
        }

        [Fact]
        public void UserMoneyIsSetWithItsLedger()
        {
            Users user = NewUser();
            Bank bank = new Bank { UserID = user.UserID };
            // 100 in followed by 30 out leaves 70 in Bank and in the Users record. The longer
            // overload also records the form code, payment type, gift amount and operator in the
            // ledger.
            bank.SetUserMoney(100m, 8001, "张三", "ip", "订单充值", "31", 5m, "cs01");
            bank.SetUserMoney(-30m, "张三", "ip", "退款", "");
            Assert.Equal(70m, bank.GetUserMoney());
            Assert.Equal(70m, Load(user.UserID).UserMoney);
            DataTable ledger = new BankIO { UserID = user.UserID }.ListByUserID().Tables[0];
            Assert.Equal(2, ledger.Rows.Count);
            // The newest entry comes first. The ledger stores the amount as a positive 30 with
            // Direction false for money out. The older row keeps form code 8001 and payment type
            // "31".
            Assert.Equal(30m, ledger.Rows[0]["MoneySum"]);
            Assert.Equal(false, ledger.Rows[0]["Direction"]);
            Assert.Equal(8001L, ledger.Rows[1]["FormCode"]);
            Assert.Equal("31", ledger.Rows[1]["PaymentTypeID"]);

            // A zero amount, or a Bank with no UserID, throws a plain Exception before anything is
            // written.
            Assert.Equal("金额不可为0", Assert.Throws<Exception>(() => bank.SetUserMoney(0m, "张三", "ip", "")).Message);
            Assert.Equal("用户编号错误", Assert.Throws<Exception>(() => new Bank().SetUserMoney(1m, 1, "张三", "ip", "")).Message);
        }

        [Fact]
        public void PointsAreSetAndUpdated()
        {
            Users user = NewUser();
            Bank bank = new Bank { UserID = user.UserID };
            // 100 set, then -30, leaves 70. The update for user 0 does not touch this user, and
            // asking for user 0 returns 0.
            bank.SetUserPoint(100, "cs01", "ip", "赠送");
            bank.UpdateUserPoints(user.UserID, -30, "R1", "cs01", "兑换", "ip", 3m);
            bank.UpdateUserPoints(0, 999, "R2", "cs01", "无用户", "ip", 0m);
            Assert.Equal(70, bank.GetUserPoints(user.UserID));
            Assert.Equal(0, bank.GetUserPoints(0));
            Assert.Equal(70, Load(user.UserID).Points);
            DataTable points = new BankIO { UserID = user.UserID }.ListPointsByUserID().Tables[0];
            // Unlike the money ledger, point entries keep their sign.
            Assert.Equal(-30, points.Rows[0]["Points"]);
            Assert.Equal("R1", points.Rows[0]["RelateCode"]);
        }

        [Fact]
        public void PointsOfAnOrderAreReset()
        {
            Users user = NewUser();
            Bank bank = new Bank { UserID = user.UserID };
            // Two order entries give 50 + 10 = 60. SetPointsByFormCode rewrites the 7001 entry
            // from 50 to 20 and takes the difference off the balance: 20 + 10 = 30. The entry is
            // changed in place, so there is still one 7001 row, now with the new remark.
            bank.UpdateUserPoints(user.UserID, 50, "7001", "sys", "订单积分", "ip", 50m);
            bank.UpdateUserPoints(user.UserID, 10, "7002", "sys", "订单积分", "ip", 10m);
            bank.SetPointsByFormCode(7001, 20, "部分退货");
            Assert.Equal(30, bank.GetUserPoints(user.UserID));
            DataRow entry = Rows(new BankIO { UserID = user.UserID }.ListPointsByUserID()).Single(r => (string)r["RelateCode"] == "7001");
            Assert.Equal(20, entry["Points"]);
            Assert.Equal("部分退货", entry["Remark"]);
        }

        [Fact]
        public void LedgerEntryIsAddedAndListed()
        {
            Users user = NewUser();
            // BankIO.Add only writes a ledger row; the user's balance stays 0.
            new BankIO { UserID = user.UserID, FormCode = 6001, MoneySum = 12.5m, Direction = true, PaymentTypeID = "2", GiftSum = 1m, InputMan = "cs01", ByPeople = "张三", Remark = "补录", IP = "ip" }.Add();
            DataRow row = Rows(new BankIO { UserID = user.UserID }.ListByUserID()).Single();
            Assert.Equal(12.5m, row["MoneySum"]);
            Assert.Equal("补录", row["Remark"]);
            Assert.Equal(0m, new Bank { UserID = user.UserID }.GetUserMoney());
        }
        private static Addressee NewAddressee(int userID)
        {
            Addressee a = new Addressee { UserID = userID, Addresser = "王五", Province = "北京市", City = "北京市", Area = "东城区", Address = "东四1号",
                Postalcode = "100010", Phone = "010-1", MobilePhone = "139", Email = "w@test.cn", IM = "qq1" };
            // Add returns the new id. It is stored on the object so that View, Edit and Delete
            // later target this row.
            a.AddresseeID = a.Add();
            return a;
        }

        [Fact]
        public void AddresseeIsAddedAndViewed()
        {
            Addressee a = NewAddressee(NewUser().UserID);
            Assert.True(a.AddresseeID > 0);
            Addressee read = new Addressee { AddresseeID = a.AddresseeID };
            read.View();
            Assert.Equal(a.UserID, read.UserID);
            Assert.Equal("王五", read.Addresser);
            Assert.Equal("东城区", read.Area);
            Assert.Equal("qq1", read.IM);
        }

        [Fact]
        public void AddresseeIsEdited()
        {
            Addressee a = NewAddressee(NewUser().UserID);
            a.Addresser = "赵六";
            a.Address = "东四2号";
            a.Edit();
            Addressee read = new Addressee { AddresseeID = a.AddresseeID };
            read.View();
            Assert.Equal("赵六", read.Addresser);
            Assert.Equal("东四2号", read.Address);
        }

        [Fact]
        public void AddresseesAreListedByUserAndDeleted()
        {
            int userID = NewUser().UserID;
            Addressee first = NewAddressee(userID);
            NewAddressee(userID);
            // ListByUserID returns a typed collection. Delete removes only the row with this
            // object's AddresseeID.
            Assert.Equal(2, new Addressee { UserID = userID }.ListByUserID().Count);
            first.Delete();
            AddresseeCollection left = new Addressee { UserID = userID }.ListByUserID();
            Assert.Single(left);
            Assert.NotEqual(first.AddresseeID, left[0].AddresseeID);
            Assert.Equal("王五", left[0].Addresser);
        }

        [Fact]
        public void DeliverInfoChangeIsLogged()
        {
            Addressee a = NewAddressee(NewUser().UserID);
            // InsertDeliverInfoLog returns 1 for an existing address and 3 when the id is 0.
            // Afterwards only one log row exists for this address; count(*) comes back as a long.
            Assert.Equal(1, a.InsertDeliverInfoLog(a.AddresseeID, "Addressee"));
            Assert.Equal(3, a.InsertDeliverInfoLog(0, "Addressee"));
            Assert.Equal(1L, DatabaseFixture.Scalar("select count(*) from DeliverInfoLog where InfoType = 'Addressee' and InfoID = " + a.AddresseeID));
        }

        [Fact]
        public void VocationIsAddedAndEdited()
        {
            string name = Unique("职业");
            // The new vocation is found again through ListAll by its unique name, which provides
            // the VocationID that Edit uses.
            new Vocation { VocationName = name }.Add();
            Vocation added = new Vocation().ListAll().Cast<Vocation>().Single(v => v.VocationName == name);
            added.VocationName = name + "改";
            added.Edit();
            // GetAll returns the renamed row under the same id.
            Assert.Contains(Rows(new Vocation().GetAll()), r => (int)r["VocationID"] == added.VocationID && (string)r["VocationName"] == name + "改");
        }

        [Fact]
        public void VocationsAreListed()
        {
            VocationCollection all = new Vocation().ListAll();
            // Depends on seeded vocations, with "IT" first.
            Assert.Equal("IT", all[0].VocationName);
            Assert.Contains(Rows(Vocation.GetStaticData()), r => (string)r["VocationName"] == "教师");
        }

        [Fact]
        public void EduLevelsAreListed()
        {
            EduLevelCollection all = new EduLevel().ListAll();
            // Depends on exactly four seeded education levels in a fixed order. The typed list and
            // GetStaticData agree on that order.
            Assert.Equal(4, all.Count);
            Assert.Equal("本科", all[2].EduLevelName);
            Assert.Equal("硕士及以上", EduLevel.GetStaticData().Rows[3]["EduLevelName"]);
        }

        /// <summary>
        /// Drives the two update paths with the same label and memo values. The manual path sends a
        /// full address and status. The import path sends blanks for almost every field, which is
        /// the case that the import test checks is preserved. The second argument ends up in the
        /// EmailValidName column.
        /// </summary>
        private static void Marketing(bool fromExcel, int userID, string email, string addresseeID, string label1, string label2, string memo)
        {
            UserMarketingBLL bll = new UserMarketingBLL();
            if (fromExcel)
            {
                bll.UpdateUserMarketingFromExcel(userID.ToString(), email, "", addresseeID, "", "", "", "", "", "", "", label1, label2, "", "", "", "", "", "", "", "", "", memo);
            }
            else
            {
                bll.UpdateUserMarketing(userID.ToString(), email, "允许", addresseeID, "张三", "北京市", "北京市", "朝阳区", "朝阳路1号", "100000", "有效", label1, label2, "", "", "", "", "", "", "", "", "", memo);
            }
        }

        private static object MarketingValue(int userID, string column)
        {
            // Reads one column for one user. A NULL column comes back as DBNull.Value.
            return DatabaseFixture.Scalar("select " + column + " from UserMarketing where UserID = " + userID);
        }

        [Fact]
        public void UserMarketingIsUpdated()
        {
            Users user = NewUser();
            Addressee a = NewAddressee(user.UserID);
            Marketing(false, user.UserID, "允许", a.AddresseeID.ToString(), "高价值", "男装", "首次");
            // The manual path overwrites every field. A blank label is stored as "", while a blank
            // addressee id is stored as NULL.
            Marketing(false, user.UserID, "拒绝", "", "", "男装", "");
            Assert.Equal("拒绝", MarketingValue(user.UserID, "EmailValidName"));
            Assert.Equal("", MarketingValue(user.UserID, "Label1"));
            Assert.Equal(DBNull.Value, MarketingValue(user.UserID, "AddresseeID"));
        }

        [Fact]
        public void UserMarketingFromImportKeepsValuesLeftBlank()
        {
            Users user = NewUser();
            Addressee a = NewAddressee(user.UserID);
            Marketing(false, user.UserID, "允许", a.AddresseeID.ToString(), "高价值", "男装", "首次");
            // On the import path, blank arguments keep the stored values (email flag, Label1,
            // addressee, area). Non-blank ones overwrite them (Label2, Memo).
            Marketing(true, user.UserID, "", "", "", "女装", "导入");
            Assert.Equal("允许", MarketingValue(user.UserID, "EmailValidName"));
            Assert.Equal("高价值", MarketingValue(user.UserID, "Label1"));
            Assert.Equal("女装", MarketingValue(user.UserID, "Label2"));
            Assert.Equal(a.AddresseeID, MarketingValue(user.UserID, "AddresseeID"));
            Assert.Equal("朝阳区", MarketingValue(user.UserID, "Area"));
            Assert.Equal("导入", MarketingValue(user.UserID, "Memo"));

            Users imported = NewUser();
            // An import for a user with no marketing row yet still stores the given label.
            Marketing(true, imported.UserID, "允许", "", "", "童装", "");
            Assert.Equal("童装", MarketingValue(imported.UserID, "Label2"));
        }

        [Fact]
        public void UserLabelIsClearedForEveryone()
        {
            Users user = NewUser();
            Marketing(false, user.UserID, "允许", "", "老客户", "男装", "");
            // UpdateUserLabel sets the named column to NULL for every user and leaves the other
            // label alone.
            new UserMarketingBLL().UpdateUserLabel("Label2");
            Assert.Equal(DBNull.Value, MarketingValue(user.UserID, "Label2"));
            Assert.Equal("老客户", MarketingValue(user.UserID, "Label1"));
            // Text that is not a plain label column name is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => new UserMarketingBLL().UpdateUserLabel("Memo = null; --"));
        }

        [Fact]
        public void PhoneClearingIsRecorded()
        {
            string formCode = Unique("F");
            // Saving a transfer with this way writes a PhoneClearLog row keyed by TransferID as
            // the form code. The SQL || concatenation shows the price formatted with two decimals.
            Assert.True(new BLL.Transfer { TransferID = formCode, TransferWay = "清空电话", TransferPrice = 12.5m }.Add());
            Assert.Equal("清空电话/12.50", DatabaseFixture.Scalar("select ChangeType || '/' || RefundPrice from PhoneClearLog where FormCode = '" + formCode + "'"));
        }

        [Fact]
        public void AreaStorehouseIsEditedAndRead()
        {
            BLL.AreaStorehouse house = new BLL.AreaStorehouse();
            // A second Edit for the same area replaces the house code, so one code is kept per
            // area. An unknown area gives "".
            house.Edit("110105", "BJ01");
            house.Edit("110105", "BJ02");
            Assert.Equal("BJ02", house.GetHousecode("110105"));
            Assert.Equal("", house.GetHousecode("999999"));
        }
        /// <summary>
        /// Only the first table of the DataSet is used.
        /// </summary>
        private static DataRow[] Rows(DataSet ds)
        {
            return Rows(ds.Tables[0]);
        }

        private static DataRow[] Rows(DataTable dt)
        {
            return dt.Rows.Cast<DataRow>().ToArray();
        }

        [Fact]
        public void ProvincesCitiesAndDistrictsAreListed()
        {
            // Depends on seeded regions. Cities come back in a fixed order, with Guangzhou before
            // Shenzhen. Districts are looked up by city id, not by the object's ProvinceID.
            BLL.Area area = new BLL.Area { ProvinceID = "440000" };
            Assert.Contains(Rows(area.GetProvinces()), r => (string)r["Province"] == "广东省" && (string)r["ProvinceID"] == "440000");
            Assert.Equal(new[] { "广州市", "深圳市" }, Rows(area.GetCitiesByProvince()).Take(2).Select(r => (string)r["City"]));
            Assert.Equal("天河区", Rows(area.GetAreasByCity("440100"))[0]["AreaName"]);
            Assert.Contains(Rows(area.GetAllProvinceAndCity()), r => (string)r["Province"] == "上海市" && (string)r["CityID"] == "310100");
            Assert.Contains(Rows(area.GetDistrict()), r => (string)r["DistrictName"] == "华南" && (string)r["Province"] == "广东省");
        }

        [Fact]
        public void AreasAreFoundByNameAndAddress()
        {
            BLL.Area area = new BLL.Area { ProvinceID = "310000" };
            // GetProvinceID looks up the city name and ignores the object's ProvinceID (310000).
            // GetAreaID needs all three names to match, so a district under the wrong city gives
            // "". FindAddr matches the leading province, city and district in free text.
            Assert.Equal("440000", area.GetProvinceID("深圳市"));
            Assert.Equal("440305", BLL.Area.GetAreaID("广东省", "深圳市", "南山区"));
            Assert.Equal("", BLL.Area.GetAreaID("广东省", "广州市", "南山区"));
            DataRow found = Rows(area.FindAddr("广东省深圳市南山区科技园"))[0];
            Assert.Equal("440305", found["AreaID"]);
            Assert.Equal("深圳市", found["City"]);
            // GetMaxAreaIDByProvince does use the object's ProvinceID and returns the largest
            // seeded id under it as an int.
            Assert.Equal(310101, area.GetMaxAreaIDByProvince());
        }

        [Fact]
        public void CityIsAddedAndHidden()
        {
            string name = Unique("市");
            BLL.Area area = new BLL.Area { ProvinceID = "310000", City = name };
            // AddCity gives the new city an id that starts with the province's first three digits.
            // A second city with the same name in that province is refused.
            Assert.True(area.AddCity());
            Assert.StartsWith("310", area.CityID);
            Assert.False(new BLL.Area { ProvinceID = "310000", City = name }.AddCity());
            Assert.Contains(Rows(area.GetCitiesByProvince()), r => (string)r["City"] == name);
            // A hidden city drops out of GetCitiesByProvince, but GetAllCitiesByProvinceID still
            // lists it with IsShow false.
            area.SetCityShow(false);
            Assert.DoesNotContain(Rows(area.GetCitiesByProvince()), r => (string)r["City"] == name);
            Assert.Contains(Rows(area.GetAllCitiesByProvinceID()), r => (string)r["CityID"] == area.CityID && !(bool)r["IsShow"]);
        }

        [Fact]
        public void AreaTableIsSaved()
        {
            BLL.Area city = new BLL.Area { ProvinceID = "440000", City = Unique("市") };
            Assert.True(city.AddCity());
            // The empty table returned for a new city keeps its columns, so new rows can be added
            // in the order id, name, city id, shown flag, and saved back.
            DataSet areas = city.GetAllAreasByCity();
            Assert.Empty(areas.Tables[0].Rows);
            DataTable table = areas.Tables[0];
            // The district ids are built from the first four characters of the city id plus a
            // two-digit suffix.
            table.Rows.Add(city.CityID.Substring(0, 4) + "01", "新区", city.CityID, true);
            table.Rows.Add(city.CityID.Substring(0, 4) + "02", "旧区", city.CityID, false);
            city.UpdateAreaDataTable(table);
            table.Rows[0]["AreaName"] = "新城区";
            // The second save renames the existing row instead of inserting it again, so there are
            // still two districts. GetAreasByCity lists only the one marked as shown.
            city.UpdateAreaDataTable(table);
            Assert.Equal(new[] { "新城区", "旧区" }, Rows(city.GetAllAreasByCity()).Select(r => (string)r["AreaName"]));
            Assert.Single(Rows(city.GetAreasByCity(city.CityID)));
        }

        [Fact]
        public void ProvinceIsParsedFromAddress()
        {
            // The province is taken from the start of the address, whether it ends in a province,
            // autonomous-region or municipality name. An address with no province prefix gives "".
            Assert.Equal("广东省", BLL.Area.GetProvinceFormAddress("广东省深圳市南山区"));
            Assert.Equal("广西壮族自治区", BLL.Area.GetProvinceFormAddress("广西壮族自治区南宁市"));
            Assert.Equal("上海市", BLL.Area.GetProvinceFormAddress("上海市黄浦区"));
            Assert.Equal("", BLL.Area.GetProvinceFormAddress("黄浦区"));
        }

        [Fact]
        public void AreaConditionsSelectTheRightRows()
        {
            // The most specific non-empty level wins, in the order district, city, province. An
            // optional alias prefixes the column, quotes are doubled, and all-empty input gives
            // "".
            Assert.Equal(" AND Area='朝阳区'", BLL.Area.GetSqlForArea("朝阳区", "北京市", "北京市"));
            Assert.Equal(" AND v.City='深圳市'", BLL.Area.GetSqlForArea("", "深圳市", "广东省", "v"));
            Assert.Equal(" AND Province='O''Neil'", BLL.Area.GetSqlForArea("", "", "O'Neil"));
            Assert.Equal("", BLL.Area.GetSqlForArea("", "", ""));
            string[] special = { "深圳市", "北京市" };
            // With the special list, the "其他地区" selector excludes the first entry as a city and
            // the second as a province. A selector naming a listed city gives a City clause even
            // when a district is passed. An unlisted name gives a Province clause. The aliased
            // form has two spaces after "and".
            Assert.Equal(" AND City<>'深圳市' and Province<>'北京市'", BLL.Area.GetSqlForArea("", "", "", "其他地区", special));
            Assert.Equal(" AND City='深圳市'", BLL.Area.GetSqlForArea("南山区", "", "", "深圳市", special));
            Assert.Equal(" AND Province='上海市'", BLL.Area.GetSqlForArea("", "", "", "上海市", special));
            Assert.Equal(" AND v.City<>'深圳市' and  v.Province<>'北京市'", BLL.Area.GetSqlForArea("", "", "", "其他地区", special, "v"));

            BLL.Area area = new BLL.Area();
            // With the exclusion clause, districts of other cities remain, while those under the
            // excluded city and province are left out. An empty house code and company 0 add no
            // further filter.
            string[] others = Rows(area.ListByCondition(BLL.Area.GetSqlForArea("", "", "", "其他地区", special), "", 0)).Select(r => (string)r["Area"]).ToArray();
            Assert.Contains("天河区", others);
            Assert.Contains("黄浦区", others);
            Assert.DoesNotContain("南山区", others);
            Assert.DoesNotContain("朝阳区", others);
            // The "v" alias fits the query behind ListByCondition, and the city condition leaves
            // only the seeded Shanghai district.
            Assert.Equal(new[] { "黄浦区" }, Rows(area.ListByCondition(BLL.Area.GetSqlForArea("", "上海市", "上海市", "", special, "v"), "", 0)).Select(r => (string)r["Area"]).Distinct());
            Users user = NewUser();
            Assert.Single(Rows(new Users().UserSelect(BLL.Area.GetSqlForArea("朝阳区", "", "") + " AND UserName = '" + user.UserName + "'")));
        }

        [Fact]
        public void DefaultExpressCompanyOfAreaIsSet()
        {
            // The default company set for 440106 is read back as the string "7" through the
            // district, city and province names. A wrong city name gives "".
            BLL.Area area = new BLL.Area { AreaID = "440106", ExpressCompanyID = 7 };
            area.UpdateAreaExpressCompanyID();
            Assert.Equal("7", area.GetDefaultExpress("天河区", "广州市", "广东省"));
            Assert.Equal("", area.GetDefaultExpress("天河区", "深圳市", "广东省"));
            // Depends on which districts are seeded for this list: 440305 is in it and 440106 is
            // not.
            Assert.Contains(Rows(area.GetAreaByRuFengDa()), r => (string)r["AreaID"] == "440305");
            Assert.DoesNotContain(Rows(area.GetAreaByRuFengDa()), r => (string)r["AreaID"] == "440106");
        }

        [Fact]
        public void AreaSettingIsAddedListedExportedAndDeleted()
        {
            BLL.Area area = new BLL.Area();
            string house = Unique("H");
            // Mode 0 saves one express row per area, house and company. The third call replaces
            // the first row's values (limit 12, weight 70), so two rows remain. Seq follows the
            // order in which companies were first added: company 3 gets 1 and company 4 gets 2.
            area.AreaSetting("110101", house, "3", "24", "1", "60", "09:00", "18:00", "周末不送", "tester", "ip", 0);
            area.AreaSetting("110101", house, "4", "48", "1", "40", "", "", "", "tester", "ip", 0);
            area.AreaSetting("110101", house, "3", "12", "1", "70", "09:00", "18:00", "周末不送", "tester", "ip", 0);
            DataRow[] express = Rows(area.GetAreaExpress("110101")).Where(r => (string)r["HouseCode"] == house).ToArray();
            Assert.Equal(2, express.Length);
            Assert.Equal(12, express[0]["LimitTime"]);
            Assert.Equal(1, express[0]["Seq"]);
            Assert.Equal(2, express[1]["Seq"]);
            Assert.Equal("普通快递", express[0]["TransferWay"]);
            Assert.Contains("周末不送", area.GetRemark("110101"));
            // The default express for the area is the company with Seq 1.
            Assert.Equal("3", area.GetDefaultExpress("110101"));

            // Filtering by house and company 4 returns that single row, with weight 40.
            DataRow[] listed = Rows(area.ListByCondition(BLL.Area.GetSqlForArea("东城区", "", ""), house, 4));
            Assert.Equal("110101", listed.Single()["AreaID"]);
            Assert.Equal(40, listed[0]["Weight"]);
            // The export uses localized column headings.
            Assert.Contains(Rows(area.ExportAreaSetting()), r => (string)r["仓库"] == house && (string)r["地区"] == "东城区" && (string)r["发货方式"] == "普通快递");

            // Mode 1 deletes company 3's row, so company 4 remains. Each of the four calls writes
            // a log row that mentions the house.
            area.AreaSetting("110101", house, "3", "", "1", "", "", "", "", "tester", "ip", 1);
            Assert.Equal(4, Rows(area.ListByCondition("", house, 0)).Single()["ExpressCompanyID"]);
            Assert.True(Convert.ToInt64(DatabaseFixture.Scalar("select count(*) from AreaSettingLog where Content like '%" + house + "%'")) >= 4);
        }

        [Fact]
        public void AreaExpressWeightAndPriorityAreKept()
        {
            BLL.Area area = new BLL.Area();
            string house = Unique("H");
            area.AreaSetting("310101", house, "1", "24", "2", "30", "", "", "", "tester", "ip", 0);
            area.AreaSetting("310101", house, "2", "24", "2", "50", "", "", "", "tester", "ip", 0);
            // GetWeight sums the weights for the area, house and group "2": 30 + 50 = 80.
            Assert.Equal(80, area.GetWeight("310101", house, "2"));
            Assert.True(area.QuerySeqIsExist("310101", house, "2", 2));
            Assert.False(area.QuerySeqIsExist("310101", house, "2", 3));
            // The row for company 2 moves from weight 50 to 20 and from seq 2 to 3, so the sum
            // falls to 30 + 20 = 50. Deleting company 1 then leaves 20.
            area.UpdateAreaExpress("310101", house, 2, "2", 20, 3);
            Assert.Equal(50, area.GetWeight("310101", house, "2"));
            Assert.True(area.QuerySeqIsExist("310101", house, "2", 3));
            area.DeleteAreaExpress("310101", house, 1, "2");
            Assert.Equal(20, area.GetWeight("310101", house, "2"));
        }

        [Fact]
        public void AreaBusinessIsSet()
        {
            BLL.Area area = new BLL.Area();
            BLL.Area setting = new BLL.Area { AreaID = "440106", IsReplacement = 1, IsPOS = 1 };
            // Mode 0 sets only the replacement flag, and mode 2 sets POS. IsPos("") is false.
            Assert.True(area.AreaBusinessSetting(0, setting, "tester", "ip"));
            Assert.True(area.QueryIsReplacement("440106"));
            Assert.False(area.IsPos("440106"));
            Assert.True(area.AreaBusinessSetting(2, setting, "tester", "ip"));
            Assert.True(area.IsPos("440106"));
            Assert.False(area.IsPos(""));
            // 440100 is a city id rather than a district, so the setting is refused.
            Assert.False(area.AreaBusinessSetting(0, new BLL.Area { AreaID = "440100" }, "tester", "ip"));
        }

        [Fact]
        public void AreaExpressPriceIsSet()
        {
            BLL.Area area = new BLL.Area();
            // The first overload sets only the price. The second also sets the percentage. An
            // unknown area returns false.
            Assert.True(area.UpdateAreaExpressPrice("440305", 8m));
            DataRow row = Rows(area.ListByCondition(BLL.Area.GetSqlForArea("南山区", "", ""), "", 0))[0];
            Assert.Equal(8m, row["ExpressPrice"]);
            Assert.True(area.UpdateAreaExpressPrice("440305", 9m, 0.05m));
            row = Rows(area.ListByCondition(BLL.Area.GetSqlForArea("南山区", "", ""), "", 0))[0];
            Assert.Equal(9m, row["ExpressPrice"]);
            Assert.Equal(0.05m, row["ExpressPercent"]);
            Assert.False(area.UpdateAreaExpressPrice("999999", 1m));
        }

        [Fact]
        public void NewAreaSettingIsKeptApart()
        {
            BLL.Area area = new BLL.Area { ProvinceID = "440000" };
            string house = Unique("H");
            // The "New" methods keep their own settings. The old ListByCondition does not see this
            // row, while ListByConditionNew finds it through the Shenzhen city filter and company
            // 5.
            area.AreaSettingNew("440305", house, "5", "24", "3", "100", "", "", "自提点", "tester", "ip", 0);
            Assert.Empty(Rows(area.ListByCondition("", house, 0)));
            Assert.Equal("5", Rows(area.ListByConditionNew(BLL.Area.GetSqlForArea("", "深圳市", ""), house, 5)).Single()["ExpressCompanyID"].ToString());
            Assert.Equal("自提点", area.GetRemarkNew("440305"));
            Assert.Equal("上门自提", Rows(area.GetAreaExpressNew("440305")).Single(r => (string)r["HouseCode"] == house)["TransferWay"]);
            Assert.Contains(Rows(area.ExportAreaSettingNew()), r => (string)r["仓库"] == house);
            // Only the "New" region lists carry a SettingCount column. It counts settings at
            // province, city and district level.
            Assert.False(area.GetProvinces().Tables[0].Columns.Contains("SettingCount"));
            Assert.True(Convert.ToInt64(Rows(area.GetProvincesNew()).Single(r => (string)r["ProvinceID"] == "440000")["SettingCount"]) >= 1);
            Assert.True(Convert.ToInt64(Rows(area.GetCitiesByProvinceNew()).Single(r => (string)r["CityID"] == "440300")["SettingCount"]) >= 1);
            Assert.True(Convert.ToInt64(Rows(area.GetAreasByCityNew("440300")).Single()["SettingCount"]) >= 1);
            // Mode 1 removes the setting from the new store as well.
            area.AreaSettingNew("440305", house, "5", "", "3", "", "", "", "", "tester", "ip", 1);
            Assert.Empty(Rows(area.ListByConditionNew("", house, 0)));
        }

        [Fact]
        public void AreaWarehousesAreAddedListedAndDeleted()
        {
            BLL.Area area = new BLL.Area();
            string first = Unique("H"), second = Unique("H");
            // Added out of order on purpose. The comma-joined list follows OrderBy, so first comes
            // before second.
            area.AddAreaWarehouse("310101", second, 2, "tester");
            area.AddAreaWarehouse("310101", first, 1, "tester");
            Assert.StartsWith(first + "," + second, area.GetAreaWarehouseList("310101"));
            Assert.Contains(Rows(area.GetAreaWarehouse("310101")), r => (string)r["HouseCode"] == second && (int)r["OrderBy"] == 2);
            // DeleteAreaWareHouse takes a comma-separated list and removes both.
            area.DeleteAreaWareHouse("310101", first + "," + second);
            Assert.DoesNotContain(first, area.GetAreaWarehouseList("310101"));

            // The "New" warehouse list is kept apart from the old one.
            area.AddAreaWarehouseNew("310101", first, 1, "tester");
            Assert.Contains(first, area.GetAreaWarehouseListNew("310101"));
            Assert.DoesNotContain(first, area.GetAreaWarehouseList("310101"));
            Assert.Single(Rows(area.GetAreaWarehouseNew("310101")), r => (string)r["HouseCode"] == first);
            area.DeleteAreaWareHouseNew("310101", first);
            Assert.DoesNotContain(first, area.GetAreaWarehouseListNew("310101"));
        }

        [Fact]
        public void AreaTransfersAreAddedListedAndDeleted()
        {
            BLL.AreaTransfer transfer = new BLL.AreaTransfer { AreaID = "440106", TransferID = "2" };
            // A second Add of the same area and transfer returns false.
            Assert.True(transfer.Add());
            Assert.False(transfer.Add());
            new BLL.AreaTransfer { AreaID = "440106", TransferID = "3" }.Add();
            DataRow[] listed = Rows(transfer.ListByAreaID());
            // Rows are ordered by TransferID and joined with the district name and the transfer's
            // seeded price.
            Assert.Equal(new[] { "2", "3" }, listed.Select(r => (string)r["TransferID"]));
            Assert.Equal("天河区", listed[0]["AreaName"]);
            Assert.Equal(20m, listed[0]["TransferPrice"]);
            // ListByAreaIDNew lists every seeded transfer type with an IsSelected flag: three
            // types, of which 2 and 3 are selected.
            Assert.Equal(new[] { false, true, true }, Rows(transfer.ListByAreaIDNew()).Select(r => (bool)r["IsSelected"]));

            // Delete removes only the pair held by this object. DelByAreaID clears every transfer
            // of the area.
            transfer.Delete();
            Assert.Equal("3", Rows(transfer.ListByAreaID()).Single()["TransferID"]);
            new BLL.AreaTransfer { AreaID = "440106" }.DelByAreaID();
            Assert.Empty(Rows(transfer.ListByAreaID()));

            new BLL.AreaTransfer { AreaID = "440305", TransferID = "1" }.Add();
            new BLL.AreaTransfer { AreaID = "110101", TransferID = "1" }.Add();
            // DelByTransferID removes that transfer from every area.
            new BLL.AreaTransfer { TransferID = "1" }.DelByTransferID();
            Assert.Empty(Rows(new BLL.AreaTransfer { AreaID = "440305" }.ListByAreaID()));
            Assert.Empty(Rows(new BLL.AreaTransfer { AreaID = "110101" }.ListByAreaID()));
        }
    }
}
