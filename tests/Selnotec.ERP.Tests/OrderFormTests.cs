/*
 * Runs the order form business object end to end against the test database. Helpers insert users,
 * bank rows, gift cards, notices and returns with raw SQL, and place orders either through
 * OrderForm.Create or from an OrderInfo model. Each test then calls OrderForm methods for payment,
 * swaps and changes, warehouse status steps, delivery, stock shortage, group purchase,
 * modification, bar codes, listings, finance reports, invoices, refunds, logs and awards. Most
 * expected money and point values follow from the helpers' fixed amounts, such as goods of 200
 * plus a transfer price of 10. Keys come from Unique, so tests can share one database without
 * clearing it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Selnotec.Card;
using Selnotec.ERP.Common.Data;
using Selnotec.ERP.Model.Order;
using Xunit;
using OrderForm = Selnotec.ERP.BLL.Order.OrderForm;
using StatusEnum = Selnotec.ERP.BLL.Order.OrderForm.StatusEnum;

namespace Selnotec.ERP.Tests
{
    /// <summary>
    /// Shares the "db" collection with the other database tests, so xUnit runs them one at a time
    /// instead of in parallel.
    /// </summary>
    [Collection("db")]
    public class OrderFormTests
    {
        /// <summary>
        /// Counter shared by every test in the class. It is raised atomically so that two calls
        /// within the same tick still give different keys.
        /// </summary>
        private static int mSeq;

        private static string Unique(string prefix)
        {
            // Joins the prefix, the tick count modulo 100000000 and the next counter value. For
            // example, prefix "of", ticks ending 12345678 and counter 3 give "of123456783". The
            // length can vary, because leading zeros of the tick part are dropped.
            return prefix + DateTime.Now.Ticks % 100000000 + Interlocked.Increment(ref mSeq);
        }

        private static int NewUser(decimal money = 0, int points = 0)
        {
            // Takes the new UserID from the returning clause, then gives the user a Bank row with
            // the requested balance and points. Money and GetUserPointsFromBank later read that
            // row.
            int userId = Convert.ToInt32(Sql("insert into Users(UserName, UserPwd, TrueName) values('" + Unique("of") + "', 'x', '张三') returning UserID"));
            Sql(string.Format("insert into Bank(UserID, UserMoney, Points) values({0}, {1}, {2})", userId, money, points));
            return userId;
        }

        /// <summary>
        /// Builds a complete order with one detail line and one promotion and saves it with Create.
        /// At the default price of 200 and transfer price 10, the form totals 210, which many
        /// assertions below rely on.
        /// </summary>
        private static OrderForm PlaceOrder(int userId, decimal price = 200m, StatusEnum status = StatusEnum.Unsure, string payment = OrderForm.CODCode, object suitRowNo = null)
        {
            OrderForm of = new OrderForm { UserID = userId, UserName = "u" + userId, UserTrueName = "张三", Addressee = "李四", Province = "北京", City = "北京", Area = "朝阳区",
                AreaID = "110105", Address = "建国路1号", Postalcode = "100020", Phone = "010-1", MobilePhone = "13800000000", TransferID = "1", TransferWay = "普通快递",
                TransferPrice = 10m, Status = status, PaymentTypeID = payment, PaymentType = "货到付款", HouseCode = "BJ", CSNo = "cs1", CSName = "客服", Price = price, IsCasing = true, Words = "生日快乐", AllPoints = 30 };
            // Values are positional and must follow the AllDetailTable column order. The line is 2
            // pieces at price/2, so its total equals price. suitRowNo defaults to 1, and a caller
            // may pass DBNull.Value instead.
            of.AllDetailTable.Rows.Add("P0001001", "衬衫", "件", 2, price / 2, "L", "0", suitRowNo ?? 1, price, false, 0, 0, 0, "0", price / 2, "", "", 0m);
            of.PromotionList.Add(new OrderPromotionInfo { PromotionId = "PM1", PromotionName = "满减", Discount = 5m });
            of.Log.Operater = "客服";
            of.Create();
            return of;
        }

        private static OrderInfo NewOrderInfo(int userId, decimal goods = 300m, decimal discount = 10m)
        {
            // Builds an order model paid from the account balance, with two lines at goods/3 each.
            // With the default goods of 300, that is 1 × 100 plus 2 × 100 = 300, so the line
            // values add up to GoodsSum. Callers add the payments and call Create(order, 0)
            // themselves.
            OrderInfo order = new OrderInfo { UserID = userId, UserName = "u" + userId, Status = (int)StatusEnum.Unsure, PaymentTypeId = OrderForm.BalanceCode, PaymentType = "账户余额", HouseCode = "BJ" };
            order.ShipInfo = new OrderShipInfo { Addressee = "王五", Province = "上海", City = "上海", Area = "浦东", Address = "世纪大道1号", TransferId = "1", TransferWay = "普通快递", Phone = "021-1" };
            order.SumInfo.GoodsSum = goods;
            order.SumInfo.DiscountSum = discount;
            order.SumInfo.Freight = 10m;
            order.Details.Add(new OrderDetailInfo(0, "P0002001", "外套", "件", 1, goods / 3, 0, "M", "0", 1, 0, 0));
            order.Details.Add(new OrderDetailInfo(0, "P0002002", "裤子", "件", 2, goods / 3, 0, "M", "0", 1, 0, 0));
            return order;
        }

        [Fact]
        public void CreateSavesTheOrderItsLinesPromotionsAndLog()
        {
            // The user starts with no balance and no points, so nothing is paid at creation.
            int userId = NewUser();
            OrderForm of = PlaceOrder(userId);
            // Generated form codes have at least twelve digits.
            Assert.True(of.FormCode >= 100000000000);

            OrderForm read = new OrderForm(of.FormCode);
            Assert.Equal(userId, read.UserID);
            Assert.Equal(StatusEnum.Unsure, read.Status);
            Assert.Equal("等待客服处理", read.StatusName);
            // TotalPrice is the 200 goods plus the 10 transfer price.
            Assert.Equal(210m, read.TotalPrice);
            Assert.True(read.IsCasing && read.Words == "生日快乐");
            read.GetDetail();
            // GetDetail must be called before AllDetailTable holds the stored lines.
            Assert.Equal(200m, read.AllDetailTable.Rows[0]["TotalPrice"]);
            read.GetLogTable();
            Assert.Contains("创建订单", read.LogTable.Rows[0]["LogTxt"].ToString());
            // The promotion added in PlaceOrder is saved with the order and can be looked up by
            // form code and promotion id.
            Assert.True(read.IsAppliedPromotion(of.FormCode, "PM1"));
            Assert.Equal("满减", read.GetPromotionByFormCode(of.FormCode).Rows[0]["PromotionName"]);
            // A blank form with no user and no lines is refused by Create with an exception.
            Assert.Throws<Exception>(() => new OrderForm().Create());

            // 明细行号为空时按 1 存
            OrderForm noRowNo = PlaceOrder(userId, suitRowNo: DBNull.Value);
            // GetModel maps the stored row number to SuitSerial on the single detail.
            Assert.Equal(1, of.GetModel(noRowNo.FormCode).Details.Single().SuitSerial);
        }

        /// <summary>
        /// Compares the column and the value as text, so a long FormCode matches whether the column
        /// holds a number or a string.
        /// </summary>
        private static bool Has(DataTable dt, object value, string column = "FormCode")
        {
            return dt.Rows.Cast<DataRow>().Any(r => r[column].ToString() == value.ToString());
        }

        private static object Sql(string sql)
        {
            return DatabaseFixture.Scalar(sql);
        }

        /// <summary>
        /// The user's current account balance, as the Bank business object reports it.
        /// </summary>
        private static decimal Money(int userId)
        {
            return new BLL.Customer.Bank { UserID = userId }.GetUserMoney();
        }

        /// <summary>
        /// Records a payment of the given sum with the Alipay type code and requires Pay to
        /// succeed. The out difference is ignored.
        /// </summary>
        private static void PayCash(OrderForm of, decimal sum)
        {
            of.Payment = new BLL.Order.OrderPayment { PaymentSum = sum, PaymentTypeID = OrderForm.AlipayCode, PaymentTime = DateTime.Now, ByPeople = "客服", InputMan = "客服" };
            Assert.True(of.Pay(out decimal diff));
        }

        /// <summary>
        /// Inserts a gift card with password pw, an equal Balance and CardSum, a minimum order
        /// amount in NeedSum, a status and an end time thirty days ahead. Callers vary needSum and
        /// status to get cards that must be refused.
        /// </summary>
        private static string NewCard(decimal balance, decimal needSum = 0, int status = 0, string type = "A")
        {
            string card = Unique("GC");
            Sql(string.Format("insert into GiftCard(CardID, CardPass, Balance, CardSum, NeedSum, Status, EndTime, CardType) values('{0}', 'pw', {1}, {1}, {2}, {3}, localtimestamp + interval '30 days', '{4}')",
                card, balance, needSum, status, type));
            return card;
        }

        [Fact]
        public void CreateFromOrderInfoSpreadsTheDiscountPaysByBalanceAndSavesTheSnapshot()
        {
            // The account holds 100, far less than the order will cost.
            int userId = NewUser(money: 100m);
            OrderInfo order = NewOrderInfo(userId);
            order.Payments.Add(new OrderPaymentInfo { TypeId = OrderForm.BalanceCode, ByPeople = "客服", Order = order });
            OrderForm of = new OrderForm();
            // Create spreads the 10 discount over the lines, pays from the balance only what the
            // account holds, and writes the snapshot row counted at the end.
            of.Create(order, 0);

            OrderForm read = new OrderForm(order.Id);
            // Price is goods 300 less discount 10. The freight of 10 is not part of Price.
            Assert.Equal(290m, read.Price);
            // Only the 100 in the account is paid, which drains the balance to 0. GetAmt_Red
            // reports the same 100.
            Assert.Equal(100m, read.PaidPrice);
            Assert.Equal(0m, Money(userId));
            Assert.Equal(100m, read.GetAmt_Red());
            OrderInfo model = of.GetModel(order.Id);
            // The discount is rounded because spreading it may leave fractions, but it must add
            // back to the order's 10.
            Assert.Equal(10m, Math.Round(model.Details.Sum(d => d.Discount * d.OrderAmount), 1));
            Assert.Equal(290m, Math.Round(read.CalculatePrice(), 1));
            Assert.Equal(1L, Sql("select count(*) from OrderSnapshot where FormCode = " + order.Id));
        }

        [Fact]
        public void GiftCardPaysUpToItsBalanceUnlessRefused()
        {
            int userId = NewUser();
            // The card holds 50 and needs an order of at least 100, which the 300 goods from
            // NewOrderInfo meet.
            string card = NewCard(50m, needSum: 100m);
            OrderInfo order = NewOrderInfo(userId);
            // No TypeId is set. The card alone makes this a card payment, as the type returned by
            // CheckPaidCard confirms.
            order.Payments.Add(new OrderPaymentInfo { ByPeople = "客服", Order = order, Card = new GiftCard { CardID = card, CardPass = "pw" } });
            OrderForm of = new OrderForm();
            of.Create(order, 0);
            OrderForm read = new OrderForm(order.Id);
            // The card pays its whole 50, short of the 290 due. IsUsedCard records the same 50.
            Assert.Equal(50m, read.PaidPrice);
            Assert.Equal(50m, read.IsUsedCard);
            Assert.True(of.IsUsedGiftCard(order.Id));
            read.CheckPaidCard(out string cardId, out decimal needSum, out string typeId, out decimal paid);
            Assert.Equal(100m, needSum);
            Assert.Equal(OrderForm.CardCode, typeId);
            // One valid card payment, one card payment overall, and one card expense row exist for
            // the order.
            Assert.Equal(1, read.GetCardValidPay().Rows.Count);
            Assert.Equal(1, read.GetCardAllPay().Rows.Count);
            Assert.Equal(1, read.ListCardExp().Tables[0].Rows.Count);

            // 密码错、已停用、未达购物金额、余额用尽的卡都不付款
            foreach (GiftCard refused in new[] { new GiftCard { CardID = card, CardPass = "bad" }, new GiftCard { CardID = NewCard(50m, status: 2), CardPass = "pw" },
                new GiftCard { CardID = NewCard(50m, needSum: 1000m), CardPass = "pw" }, new GiftCard { CardID = card, CardPass = "pw" } })
            {
                // Each card is tried on a fresh order: the first card with a wrong password, a
                // card with status 2, a card needing 1000 against 300 goods, and the first card
                // again after its 50 were spent.
                OrderInfo other = NewOrderInfo(userId);
                other.Payments.Add(new OrderPaymentInfo { ByPeople = "客服", Order = other, Card = refused });
                of.Create(other, 0);
                // A refused card pays nothing and leaves no card-usage record, and the order is
                // still created.
                Assert.Equal(0m, new OrderForm(other.Id).PaidPrice);
                Assert.False(of.IsUsedGiftCard(other.Id));
            }
        }

        [Fact]
        public void PointsArePaidFromTheMembersAccount()
        {
            int userId = NewUser(points: 500);
            OrderForm of = PlaceOrder(userId);
            // Paying 200 points takes them from the member's 500, leaving 300. The order's own
            // points stay at the 30 that PlaceOrder set in AllPoints.
            of.PayOrderFormPoints(of.FormCode, 200);
            Assert.Equal(300, of.GetUserPointsFromBank(userId));
            Assert.Equal(30, of.GetOrderPoints(of.FormCode));
        }

        [Fact]
        public void SwapOrderTakesTheOriginalPaymentAndRefundsTheRest()
        {
            int userId = NewUser();
            OrderForm orig = PlaceOrder(userId, payment: OrderForm.AlipayCode);
            // The original order is fully paid with 210, the money the swap draws on.
            PayCash(orig, 210m);
            OrderForm of = new OrderForm();
            // The swap links to the original through its OrderInfo model. Its payment comes out of
            // what the original paid.
            SwapOrder swap = new SwapOrder { UserID = userId, OriginalOrder = of.GetModel(orig.FormCode), Status = (int)StatusEnum.Unsure };
            swap.OperatorInfo.CsName = "客服";
            swap.SumInfo.GoodsSum = 100m;
            swap.SumInfo.Freight = 10m;
            // The two identical shirt lines are merged by CreateSwapOrder into one line of
            // quantity 2, beside the zero-priced tie, as the assertion after the call shows.
            swap.Details.Add(new OrderDetailInfo(0, "P0001002", "衬衫", "件", 1, 50m, 0, "M", "0", 1, 0, 0));
            swap.Details.Add(new OrderDetailInfo(0, "P0001003", "领带", "条", 1, 0m, 0, "", "0", 1, 0, 0));
            swap.Details.Add(new OrderDetailInfo(0, "P0001002", "衬衫", "件", 1, 50m, 0, "M", "0", 1, 0, 0));
            // With true, the remainder goes to the member account: 210 paid on the original, less
            // 110 taken by the swap (goods 100 plus freight 10), leaves 100.
            of.CreateSwapOrder(swap, true);
            Assert.Equal(new[] { "P0001002:2", "P0001003:1" }, of.GetModel(swap.Id).Details.Select(d => d.ProductCode + ":" + d.OrderAmount).OrderBy(s => s));

            OrderForm read = new OrderForm(swap.Id);
            Assert.Equal(110m, read.PaidPrice);
            Assert.Equal(100m, Money(userId));
            // The parent–child link is readable in both directions: the swap leads to the
            // original, and the original lists the swap.
            Assert.Equal(orig.FormCode, of.GetOrigOrder(swap.Id));
            Assert.Contains(swap.Id, of.GetChildOrder(orig.FormCode));
            orig.GetLogTable();
            // The original's log mentions the new swap's form code.
            Assert.Contains(orig.LogTable.Rows.Cast<DataRow>(), r => r["LogTxt"].ToString().Contains(swap.Id.ToString()));

            // 不退到账户时记退款单
            SwapOrder second = new SwapOrder { UserID = userId, OriginalOrder = swap.OriginalOrder, SumInfo = swap.SumInfo, ShipInfo = swap.ShipInfo, OperatorInfo = swap.OperatorInfo, Details = swap.Details };
            // The second swap reuses the first one's original order, sums, shipping, operator and
            // lines. The account stays at the 100 left by the first swap, and one Refund row
            // belongs to the new form code.
            of.CreateSwapOrder(second, false);
            Assert.Equal(100m, Money(userId));
            Assert.Equal(1L, Sql("select count(*) from Refund where FormCode = " + second.Id));
        }

        /// <summary>
        /// Sets price, transfer price 10, addressee and operator, and adds one line at the given
        /// price. The caller sets UserID and calls one of the Create… methods.
        /// </summary>
        private static void Fill(OrderForm of, decimal price)
        {
            of.Price = price;
            of.TransferPrice = 10m;
            of.Addressee = "李四";
            of.CSName = "客服乙";
            of.DetailList.Add(new OrderDetailInfo(0, "P0001003", "衬衫", "件", 1, price, 0, "XL", "S1", 1, 0, 0));
        }

        [Fact]
        public void ChangeOnSiteReplacementResendAndCopiedOrdersComeFromTheOriginal()
        {
            int userId = NewUser(points: 100);
            OrderForm orig = PlaceOrder(userId, payment: OrderForm.AlipayCode);
            PayCash(orig, 210m);
            string notice = Unique("N");
            // The notice and the returns form point at the paid original. The returns form carries
            // a ReturnMoney of 100, used by CreateReplacementOrder below.
            Sql(string.Format("insert into Notice(NoticeCode, FormCode, Status) values('{0}', {1}, 0)", notice, orig.FormCode));
            string returns = Unique("R");
            Sql(string.Format("insert into ReturnsForm(ReturnsCode, FormCode, NoticeCode, ReturnMoney) values('{0}', {1}, '{2}', 100)", returns, orig.FormCode, notice));

            // 换货: 差价退到账户, 同一通知单再换不退
            OrderForm change = new OrderForm { UserID = userId };
            Fill(change, 150m);
            // The change order is tied to the original through the notice code.
            // GetFormIdByNoticeId and GetNoticeIdByFormId then resolve that link in both
            // directions.
            change.CreateChangeOrder(notice);
            Assert.Equal(50m, Money(userId));
            Assert.Equal(orig.FormCode, change.GetFormIdByNoticeId(notice));
            Assert.Contains(notice, new OrderForm(orig.FormCode).GetNoticeIdByFormId());
            OrderForm again = new OrderForm { UserID = userId };
            Fill(again, 150m);
            again.CreateChangeOrder(notice);
            Assert.Equal(50m, Money(userId));

            // 上门换货: 补差金额
            OrderForm onSite = new OrderForm { UserID = userId };
            // Each on-site order prices one line against the original goods of 200. 250 leaves 50
            // to collect as OnSiteBalance, and the 150 order below leaves 50 to return in cash.
            Fill(onSite, 250m);
            onSite.CreateOnSiteOrder(notice);
            OrderForm site = new OrderForm(onSite.FormCode);
            Assert.True(site.IsOnSite);
            Assert.Equal(50m, site.OnSiteBalance);
            Assert.True(OrderForm.OnSiteExchangEnd(onSite.FormCode.ToString()));
            // The condition is a raw SQL fragment appended to the query, which is why it starts
            // with "and".
            Assert.Equal(1, site.GetOneSitePayment(" and FormCode = " + onSite.FormCode).Rows.Count);
            Assert.Equal(50m, site.GetOnSiteExchange(onSite.FormCode, true));
            Assert.Equal(0m, site.GetOnSiteReturnCash(onSite.FormCode, true));
            OrderForm cheap = new OrderForm { UserID = userId };
            Fill(cheap, 150m);
            cheap.CreateOnSiteOrder(notice);
            Assert.Equal(50m, cheap.GetOnSiteReturnCash(cheap.FormCode, true));
            Assert.Equal(0m, cheap.GetOnSiteExchange(cheap.FormCode, true));

            // 换货订单: 取消积分, 退款金额
            OrderForm replace = new OrderForm { UserID = userId, IsReturnVirtualAccount = true };
            // IsReturnVirtualAccount sends the refund to the account.
            Fill(replace, 100m);
            // The call returns the returns form's 100. That 100 goes to the account (50 to 150),
            // and the 40 points passed in are taken from the member's 100, leaving 60.
            Assert.Equal(100m, replace.CreateReplacementOrder(returns, true, 40));
            Assert.Equal(60, replace.GetUserPointsFromBank(userId));
            Assert.Equal(150m, Money(userId));
            replace.GetLogTable();
            // Row 0 of the log is the creation entry, marked as a replacement.
            Assert.Equal("创建订单（换货）", replace.LogTable.Rows[0]["LogTxt"]);

            // 补发与复制
            OrderForm resend = new OrderForm();
            Fill(resend, 100m);
            // The resend copies its link from the original and is stored with the order type named
            // in the assertion.
            resend.CreateResendOrder(orig.FormCode);
            Assert.Equal("补发订单", OrderForm.GetVoucherTypeName(new OrderForm(resend.FormCode).OrderType));
            OrderForm copy = new OrderForm();
            // The copied order takes the original's single detail line.
            Assert.True(copy.CreateByOld(1, orig.FormCode, "cs1", "客服", ""));
            copy.GetDetail();
            Assert.Equal(1, copy.AllDetailTable.Rows.Count);
            // A blank form that was never filled is refused.
            Assert.Throws<Exception>(() => new OrderForm().CreateResendOrder(orig.FormCode));
        }

        [Fact]
        public void AnOrderMovesFromValidThroughTheHouseToDeliveredAndEachStepIsLogged()
        {
            OrderForm of = PlaceOrder(NewUser());
            // A new unconfirmed order placed with the default COD payment shows up in the
            // auto-validation list, and AutoValid must report 1.
            Assert.True(Has(of.AutoValidList().Tables[0], of.FormCode));
            Assert.Equal(1, of.AutoValid());
            // Printing succeeds once through the unit-of-work variant, so a second print is
            // refused. Packing is refused before distribution and allowed after it, which fixes
            // the order print, distribute, pack.
            Assert.True(of.SetStatusToPrintByUnitwork("库", ""));
            Assert.False(of.SetStatusToPrint("库", ""));
            Assert.False(of.SetStatusToPack("库", "", "打包员", 1.5m, "B1"));
            Assert.True(of.SetStatusToDistribute("库", "", "配货员"));
            Assert.True(of.SetStatusToPack("库", "", "打包员", 1.5m, "B1"));
            BLL.Order.OrderBatch ob = new BLL.Order.OrderBatch();
            // A batch for house BJ is found or created for this form. The out-stock step then
            // records the form in that batch with status 2 and a send time.
            string batchNo = ob.FindOrCreateActiveBatch(new OrderBatchHead { HouseCode = "BJ", FormCode = of.FormCode });
            Assert.True(of.SetStatusToOutStock(of.FormCode, "库", "", batchNo, 2, out string msg));
            DataRow line = ob.QueryBatchOrderByBatchNo(batchNo).Select("FormCode = " + of.FormCode)[0];
            Assert.True(line["Status"].Equals(2) && line["SendTime"] != DBNull.Value);
            Assert.True(of.SetStatusToSent("库", "", out msg));
            of.View();
            Assert.Equal(StatusEnum.SendOut, of.Status);
            // The weight stored is the 1.5 passed to SetStatusToPack. View must run first to
            // refresh the fields.
            Assert.Equal(1.5m, of.Weight);
            // UpdateMan replaces the operator of step 2 on one form and returns the previous name,
            // the packer set above.
            Assert.Equal(1, of.UpdateMan("新打包员", "库", "", 2, out string before));
            Assert.Equal("打包员", before);

            // 站点、配送员、送达
            of.ExpressCompanyID = 903;
            // With the express company set to 903, IsRightExpress accepts 902 and rejects 901.
            of.SetStation("站", "", "朝阳站");
            Assert.True(of.IsRightExpress(902));
            Assert.False(of.IsRightExpress(901));
            Assert.True(of.UpdateDeliverMan(of.FormCode, "D01", "站", ""));
            // Undoing the deliver status lets the same delivery man be assigned again.
            Assert.True(of.UndoDeliverStatus(of.FormCode, "站", ""));
            Assert.True(of.UpdateDeliverMan(of.FormCode, "D01", "站", ""));
            Assert.True(of.UpdateExpressStatus(of.FormCode, StatusEnum.OutStation, "站", ""));
            // This overload also takes the signing details. After it, the order is in SendSuccess.
            Assert.True(of.UpdateExpressStatus(of.FormCode, StatusEnum.SendSuccess, "签收", "", "", "", "", "站", ""));
            of.View();
            Assert.Equal(StatusEnum.SendSuccess, of.Status);
            // The company name is read back with the station name from SetStation appended.
            Assert.Equal("宅急送朝阳站", of.ExpressCompanyName);

            // 已送出的订单不能取消, 每一步都有日志
            Assert.False(of.ChangeStatus(out msg, "cs1", "客服", StatusEnum.Cancel));
            // ChangeStatus reports the refusal through its return value and msg instead of
            // throwing.
            Assert.Equal("订单已送出,不能取消订单", msg);
            of.GetLogTable();
            // Each step above adds at least one log row, so twelve or more rows must exist.
            Assert.True(of.LogTable.Rows.Count >= 12);
        }

        [Fact]
        public void StatusChangesCancelRecycleAndRefuseOrders()
        {
            OrderForm of = PlaceOrder(NewUser());
            // ChangeStatus saves the new status, and a fresh read confirms it.
            Assert.True(of.ChangeStatus(out string msg, "cs1", "客服", StatusEnum.Cancel));
            Assert.Equal(StatusEnum.Cancel, new OrderForm(of.FormCode).Status);
            // Cancelling an order that is already cancelled returns false.
            Assert.False(of.ChangeStatus(StatusEnum.Cancel));
            // A blank form with no form code fails with the message checked next.
            Assert.False(new OrderForm().ChangeStatus(out msg, "", "", StatusEnum.Sure));
            Assert.Equal("订单号错误", msg);

            // 超时未付自动取消
            OrderForm unpaid = PlaceOrder(NewUser(), status: StatusEnum.WaitPay, payment: OrderForm.AlipayCode);
            // Moving PostTime ten days back makes the unpaid order overdue, so it appears in both
            // the cancel and the remind lists. Being WaitPay, it is not validated by AutoValid,
            // which returns 0.
            Sql("update OrderForm set PostTime = localtimestamp - interval '10 days' where FormCode = " + unpaid.FormCode);
            Assert.True(Has(unpaid.AutoCancelList().Tables[0], unpaid.FormCode));
            Assert.True(Has(unpaid.AutoRemindList().Tables[0], unpaid.FormCode));
            Assert.Equal(0, unpaid.AutoValid());
            Assert.True(unpaid.AutoCancel());
            Assert.Equal(StatusEnum.Cancel, new OrderForm(unpaid.FormCode).Status);

            // 拒收入库, 打印异常转待核
            OrderForm refused = PlaceOrder(NewUser());
            // This overload records the given returns code on the form, and a fresh read shows it.
            Assert.True(refused.ChangeStatus(refused.FormCode, "库", "", "R-1"));
            Assert.Equal("R-1", new OrderForm(refused.FormCode).ReturnsCode);
            refused.UpdatePrintOrderException(refused.FormCode, "库", "");
            // Recording a print exception moves the order to Wait.
            Assert.Equal((int)StatusEnum.Wait, refused.GetOrderStausById(refused.FormCode.ToString()));
        }

        [Fact]
        public void ReleasingAnOrderRecyclesItAndTheRecreatedOrderTakesItsPayments()
        {
            int userId = NewUser();
            OrderForm old = PlaceOrder(userId, payment: OrderForm.AlipayCode);
            PayCash(old, 210m);
            // The flags are set directly in the database so the two getters below have something
            // to read.
            Sql("update OrderForm set EnjoyVipArea = true, IsFreightFree = true, CSNo = 'cs1' where FormCode = " + old.FormCode);
            Assert.True(old.GetOrderEnjoyVipAreaActivity(old.FormCode));
            Assert.True(old.GetOrderExCsIsFreightFree(old.FormCode));
            // View loads the stored fields, including the flags set by SQL, before the old order
            // is replaced.
            old.View();
            OrderForm renewed = new OrderForm { UserID = userId, UserName = old.UserName, Addressee = "李四", Address = "建国路1号", Price = 100m, TransferPrice = 10m, TransferID = "1", TransferWay = "普通快递",
                PaymentTypeID = OrderForm.AlipayCode, PaymentType = "支付宝", HouseCode = "BJ" };
            renewed.AllDetailTable.Rows.Add("P0001001", "衬衫", "件", 1, 100m, "L", "0", 1, 100m, false, 0, 0, 0, "0", 100m, "", "", 0m);
            // Recycles the old form and creates the renewed one, moving the 210 paid. The new
            // order costs 100 plus 10 freight, so 100 of the 210 goes to the account.
            Assert.True(old.OrderDefeasanceAndReCreate("客服", "", renewed, 0, 0m));

            Assert.Equal(StatusEnum.Recycle, new OrderForm(old.FormCode).Status);
            Assert.Equal(1, old.GetDisuseOrderByFormCode(old.FormCode.ToString()).Tables[0].Rows.Count);
            OrderForm read = new OrderForm(renewed.FormCode);
            Assert.True(read.IsModify);
            // The first valid payment row on the new form carries the whole 210 moved over, and
            // the 100 surplus appears in the account.
            Assert.Equal(210m, read.ListValidPay().Rows[0]["PaymentSum"]);
            Assert.Equal(100m, Money(userId));
            // A recycled order cannot be released again.
            Assert.False(old.ReleaseForOrder("客服", "", "again", 0));

            // 以 OrderInfo 重新生成: 付款转入, 多余退到账户, 积分抵运费的积分退还
            OrderForm old2 = PlaceOrder(userId, payment: OrderForm.AlipayCode);
            // A second paid order is replaced from an OrderInfo model rather than a filled form.
            PayCash(old2, 210m);
            Sql("update OrderForm set EnjoyVipArea = true where FormCode = " + old2.FormCode);
            old2.View();
            // The code is kept because the call below repoints old2 to the new form's code.
            long oldCode = old2.FormCode;
            OrderInfo renewed2 = NewOrderInfo(userId, 150m, 0m);
            // 210 paid less 150 goods and 10 freight leaves 50, which raises the account from 100
            // to 150.
            Assert.True(old2.OrderDefeasanceAndReCreate("客服", "", renewed2, old2, 0, 0m, "改地址"));
            Assert.Equal(StatusEnum.Recycle, new OrderForm(oldCode).Status);
            Assert.Equal(renewed2.Id, old2.FormCode);
            Assert.True(new OrderForm(renewed2.Id).IsModify);
            Assert.Equal(150m, Money(userId));
            Assert.Equal(200, old2.GetUserPointsFromBank(userId));
        }

        [Fact]
        public void OrdersShortOfStockWaitForRedeployOrNoStockAndComeBackWhenFilled()
        {
            string house = Unique("H");
            OrderForm partial = PlaceOrder(NewUser(), status: StatusEnum.Sure);
            OrderForm none = PlaceOrder(NewUser(), status: StatusEnum.Sure);
            // Both orders move to a fresh house so the lists below see only them. The partial
            // order's line has 1 of its 2 pieces distributed, and the other order's line is left
            // unchanged.
            Sql(string.Format("update OrderForm set HouseCode = '{0}' where FormCode in ({1}, {2}); update OrderDetail set DistributeAmount = 1 where FormCode = {1}", house, partial.FormCode, none.FormCode));
            Assert.Equal(1, partial.GetDistributeAmount(partial.FormCode, "P0001001", "0", 1));
            // UpdateWaitRedeploy puts the partly stocked order, and nothing else in the house, on
            // the wait-for-redeploy list. UpdateNoStock puts the order with nothing distributed on
            // the no-stock list.
            partial.UpdateWaitRedeploy(house);
            partial.UpdateNoStock();
            Assert.Equal(new object[] { partial.FormCode }, partial.ListWaitRedeploy(house).ToArray());
            Assert.Contains(none.FormCode, none.ListNoStock().ToArray());
            Assert.True(Has(none.GetAutoStock(DateTime.Today, DateTime.Now.AddMinutes(1)).Tables[0], "P0001001", "ProductCode"));

            // Filling the partial line lets CheckAutoRedeploy return that order to Sure. The other
            // order still has nothing distributed, so it stays NoStock.
            Sql("update OrderDetail set DistributeAmount = OrderAmount where FormCode = " + partial.FormCode);
            partial.CheckAutoRedeploy(0);
            none.CheckAutoRedeploy(0);
            Assert.Equal(StatusEnum.Sure, new OrderForm(partial.FormCode).Status);
            Assert.Equal(StatusEnum.NoStock, new OrderForm(none.FormCode).Status);
            Assert.True(partial.GetOrderExistsByProductAndStatus("P0001001", house));
        }

        [Fact]
        public void GroupPurchaseIsRepricedAuditedAndCampaignOrdersAudited()
        {
            int userId = NewUser();
            OrderForm of = PlaceOrder(userId, price: 2000m, payment: OrderForm.AlipayCode);
            // 2000 goods plus 10 freight are paid.
            PayCash(of, 2010m);
            string house = DatabaseFixture.Unique("G", 9), sku = Unique("K");
            // A fresh house and SKU start with 25 orderable pieces.
            Sql(string.Format("insert into Storage(HouseCode, ProductCode, ForOrder) values('{0}', '{1}', 25)", house, sku));
            List<OrderDetailInfo> details = new List<OrderDetailInfo> { new OrderDetailInfo(of.FormCode, sku, "衬衫", "件", 20, 95m, 0, "L", "0", 1, 0, 0) };
            details[0].OrderAmount = 30;
            // Asking for 30 against 25 orderable pieces throws, and the price stays at 2000.
            Assert.Equal("可定量不足", Assert.Throws<Exception>(() => of.UpdateGroupPurchase(of.FormCode, house, "北京", "北京", "朝阳区", "110105", "团购地址", 2850m, 0m, 0m, 0m, details)).Message);
            Assert.Equal(2000m, new OrderForm(of.FormCode).Price);
            details[0].OrderAmount = 20;
            // The same update runs twice and must not occupy stock twice. Storage shows 20
            // occupied and ForOrder 25 − 20 = 5.
            of.UpdateGroupPurchase(of.FormCode, house, "北京", "北京", "朝阳区", "110105", "团购地址", OrderForm.GetGroupPrice(2000m), 100m, 50m, 30m, details);
            of.UpdateGroupPurchase(of.FormCode, house, "北京", "北京", "朝阳区", "110105", "团购地址", OrderForm.GetGroupPrice(2000m), 100m, 50m, 30m, details);
            Assert.Equal(20, Convert.ToInt32(Sql(string.Format("select sum(Amount) from StorageOccupy where HouseCode = '{0}' and ProductCode = '{1}'", house, sku))));
            Assert.Equal(5, Convert.ToInt32(Sql(string.Format("select ForOrder from Storage where HouseCode = '{0}' and ProductCode = '{1}'", house, sku))));
            Assert.Empty(Selnotec.ERP.BLL.Stock.Storage.GetOOSList(house, of.GetModel(of.FormCode)));
            Assert.Equal(of.FormCode, new Selnotec.ERP.BLL.Stock.Storage().StorageForOrderOccupyQuery(house, sku).Rows[0]["OrderID"]);
            OrderForm read = new OrderForm(of.FormCode);
            Assert.True(read.IsGroupPurchase);
            Assert.Equal(",团购订单(需刺绣)", read.GroupPurchaseDesc);
            // The new price equals 20 pieces × 95. With 10 freight, 1910 is due, so the 2010 paid
            // leaves 100 for the account.
            Assert.Equal(1900m, read.Price);
            Assert.Equal(1910m, read.PaidPrice);
            Assert.Equal(100m, Money(userId));
            // The out values are the 50 and 30 passed to UpdateGroupPurchase.
            read.GetZhibanAndCixiu(out decimal zhiban, out decimal cixiu);
            Assert.Equal(new[] { 50m, 30m }, new[] { zhiban, cixiu });
            Assert.Equal(20, read.GetDetailList()[0].OrderAmount);

            // A passed audit moves the group order to Sure.
            read.AuditGroupPurchase(of.FormCode, OrderForm.GroupPurchaseState.pass, "财务", "");
            Assert.Equal(StatusEnum.Sure, new OrderForm(of.FormCode).Status);
            Assert.Equal(1, read.GetEmbroideryValidOrderCount(" and FormCode = " + of.FormCode));
            Assert.Equal(50m, read.GetEmbroideryZhiBanSum(" and FormCode = " + of.FormCode));
            // Column 4 of the export holds the 20 pieces.
            Assert.Equal(20, Convert.ToInt32(read.EmbroideryExportByCondition(" and FormCode = " + of.FormCode).Rows[0][4]));
            // GetGroupPrice turns 10000 into 8500.
            Assert.Equal(8500m, OrderForm.GetGroupPrice(10000m));
            // Releasing the order gives the 20 pieces back, so ForOrder returns to 25 and no
            // occupancy row is left.
            Assert.True(new OrderForm(of.FormCode).ReleaseForOrder("客服", "", "作废", 0));
            Assert.Equal(25, Convert.ToInt32(Sql(string.Format("select ForOrder from Storage where HouseCode = '{0}' and ProductCode = '{1}'", house, sku))));
            Assert.Null(Sql("select 1 from StorageOccupy where OrderID = " + of.FormCode));

            OrderForm campaign = PlaceOrder(NewUser());
            // The first audit changes one order, and a repeat finds nothing left to change.
            Assert.Equal(1, campaign.CampaignOrderAuditing(campaign.FormCode, "市场", "ip"));
            Assert.Equal(0, campaign.CampaignOrderAuditing(campaign.FormCode, "市场", "ip"));
        }

        [Fact]
        public void ModifyingAnOrderLogsTheChangesRepricesAndMovesVipFreightPoints()
        {
            int userId = NewUser(points: 2000);
            // The member has 2000 points, and a PointToTran row of 1500 is the amount taken when
            // the order uses points as freight.
            Sql("insert into PointToTran(UserID, Points) values(" + userId + ", 1500)");
            OrderInfo order = NewOrderInfo(userId);
            order.IsPointsEqualFreight1500 = true;
            order.Payments.Add(new OrderPaymentInfo { ByPeople = "客服", Order = order, Card = new GiftCard { CardID = NewCard(100m), CardPass = "pw" } });
            OrderForm of = new OrderForm();
            // Create takes 1500 points, leaving 500, and the card pays its whole 100 of the 290
            // due.
            of.Create(order, 0);
            Assert.Equal(500, of.GetUserPointsFromBank(userId));

            OrderForm current = new OrderForm(order.Id);
            OrderInfo changed = of.GetModel(order.Id);
            changed.ShipInfo.Address = "新地址";
            changed.ShipInfo.Comment = "改了";
            changed.IsPointsEqualFreight1500 = false;
            changed.Details.RemoveAt(1);
            changed.SumInfo.GoodsSum = 30m;
            changed.SumInfo.DiscountSum = 0m;
            // BuildModifyLog compares the changed model with the stored order and adds two log
            // entries to it.
            current.BuildModifyLog(changed, "客服", "");
            Assert.Equal(2, changed.Logs.Count);
            // Dropping the second line and the points-for-freight flag brings Price to 30. With 10
            // freight, 40 is paid from the card, leaving 60 of its 100, and the 1500 points go
            // back to the member.
            of.Modify(changed, true, 1);
            OrderForm read = new OrderForm(order.Id);
            Assert.Equal("新地址", read.Address);
            Assert.Equal(30m, read.Price);
            Assert.Equal(40m, read.PaidPrice);
            Assert.Equal(60m, read.ListCardExp().Tables[0].Rows[0]["Balance"]);
            Assert.Single(read.GetDetailList());
            Assert.Equal(2000, of.GetUserPointsFromBank(userId));
            read.GetLogTable();
            Assert.Contains(read.LogTable.Rows.Cast<DataRow>(), r => r["LogTxt"].ToString().Contains("新地址"));
            // The modification adds a second snapshot to the one written at creation.
            Assert.Equal(2L, Sql("select count(*) from OrderSnapshot where FormCode = " + order.Id));

            // 客服直接改订单信息与运费; 已发货的不能再改
            read.Comment = "客服备注";
            // With no freight, only the 30 goods are paid, and the card balance rises to 70.
            read.TransferPrice = 0m;
            read.ModifyForOPS(1);
            Assert.Equal("客服备注", new OrderForm(order.Id).Comment);
            Assert.Equal(30m, new OrderForm(order.Id).PaidPrice);
            Assert.Equal(70m, read.ListCardExp().Tables[0].Rows[0]["Balance"]);
            // A blank form with no form code is refused.
            Assert.Throws<Exception>(() => new OrderForm().ModifyForOPS(0));
            // Status 6 is written directly, and Modify then refuses with the message checked.
            Sql("update OrderForm set Status = 6 where FormCode = " + order.Id);
            Assert.Equal("订单已发货，不能再修改", Assert.Throws<Exception>(() => of.Modify(changed, false, 0)).Message);
        }

        /// <summary>
        /// Places a Packed order, then uses SQL to put it in status 5 with the given batch as batch
        /// number, out code and batch pick code, plus print and out-stock times. The listing tests
        /// can then find it by batch. express defaults to 902.
        /// </summary>
        private static OrderForm ShippedOrder(string batch, int express = 902)
        {
            OrderForm of = PlaceOrder(NewUser(), status: StatusEnum.Packed);
            Sql(string.Format("update OrderForm set ExpressCompanyID = {0}, BatchNo = '{1}', OutCode = '{1}', BatchPickCode = '{1}', PrintTime = localtimestamp, Status = 5, OutStockTime = localtimestamp where FormCode = {2}",
                express, batch, of.FormCode));
            return of;
        }

        [Fact]
        public void BarCodesAndZjsCodesFindTheirOrder()
        {
            OrderForm of = PlaceOrder(NewUser());
            string code = Unique("BC");
            Assert.True(of.AddBarCode(code));
            // The same bar code cannot be added twice.
            Assert.False(of.AddBarCode(code));
            Assert.True(of.IsUsedBarCode(code));
            Assert.Equal(of.FormCode, of.GetFormCode(code));
            // With a single bar code on the form, GetBigestBarCode returns that code.
            Assert.Equal(code, of.GetBigestBarCode(code));
            OrderForm byCode = new OrderForm();
            byCode.View(code);
            Assert.Equal(of.FormCode, byCode.FormCode);
            Assert.Equal(1, of.GetBarCode(of.FormCode).Rows.Count);
            // The gathering amount for the code is the 210 total.
            Assert.Equal(210m, of.ListForGatheringByOrderNumber(code).Rows[0]["Gathering"]);
            of.DelBarCode(code);
            Assert.False(of.IsUsedBarCode(code));

            string zjs = Unique("ZJS");
            Assert.True(of.SaveZJSCode(zjs));
            Assert.True(of.IsUsedzjxCode(zjs));
            // The condition is a raw SQL fragment.
            Assert.Equal(1, of.ListForZJS("FormCode = " + of.FormCode, "库", "", "宅急送打印").Rows.Count);
            OrderForm zjsView = new OrderForm { FormCode = of.FormCode };
            // ViewForZJS loads the form named by FormCode, which must be set first.
            zjsView.ViewForZJS();
            Assert.Equal("李四", zjsView.Addressee);
        }

        [Fact]
        public void HouseListsPrintingBatchPickingAndExpressCompaniesWork()
        {
            string batch = Unique("B");
            OrderForm of = ShippedOrder(batch);
            Assert.Equal(1, of.GetByOutstock(batch).Rows.Count);
            Assert.Equal(new[] { of.FormCode }, of.GetFormCodesByBatchPickCode(batch));
            Assert.Equal(batch, of.GetBatchPickCode(of.FormCode, "BJ"));
            // Amount is the 2 pieces on the order's single line.
            Assert.Equal(2, Convert.ToInt32(of.GetBatchPickPosition(batch, "BJ").Rows[0]["Amount"]));
            Assert.Equal(1, of.ListForRePrint("FormCode = " + of.FormCode, "FormCode").Rows.Count);
            Assert.Equal(1, of.ListForStockByCondition("BatchNo = '" + batch + "'", "FormCode, Status").Rows.Count);
            Assert.Equal(1, of.OrderBatchPrintSearch("FormCode", "BatchNo = '" + batch + "'").Rows.Count);
            Assert.Equal(1, of.ListByPrint("BatchNo = '" + batch + "'", "库", "", "打印").Rows.Count);
            Assert.Equal(1, of.ListByOutCode(batch, "库", "", "出库单").Rows.Count);
            // These in-memory values act as filters for GetOutstock, GetSendByStatus and the print
            // tables, so they must be set before those calls.
            of.Status = StatusEnum.OutStock;
            of.HouseCode = "BJ";
            of.TransferStatus = 1;
            Assert.True(Has(of.GetOutstock(), of.FormCode));
            Assert.True(Has(of.GetSendByStatus(0), of.FormCode));
            Assert.Equal(2, of.GetPrintTable().Tables.Count);
            Assert.Equal(1, of.GetPrintHouseTable().Tables[0].Rows.Count);

            DateTime account = new DateTime(2026, 12, 1);
            DataTable express = of.ListForExpressCompany("and FormCode = " + of.FormCode, "财务", "", "对账", 902, account, 0);
            Assert.Equal(1, express.Rows.Count);
            // One row is updated for the given condition.
            Assert.Equal(1, of.UpdateAccountTime(account.AddDays(1), "FormCode = " + of.FormCode));
            Assert.Equal(1, of.ListForExpressCompanyByBatch(batch, "", "财务", "", "对账", account, 0).Rows.Count);
            Assert.Equal(1, of.ListForExpressCompanyByBatchEx(batch, "", 0).Rows.Count);
            Assert.True(Has(of.ListForExpressCompanyByBatchListEx(902, "", 0), batch, "BatchNo"));
            of.ExpressCompanyID = 902;
            Assert.True(of.SetStationByStation("站", ""));
            // PageInfo must be set before paging calls such as GetDataOfStation.
            of.PageInfo = new PagingInfo { PageSize = 10, PageNo = 1 };
            Assert.Equal(1, of.GetDataOfStation(902, "FormCode", " and BatchNo = '" + batch + "'").Tables[0].Rows.Count);
            string postBatch = Unique("B");
            OrderForm post = ShippedOrder(postBatch, 901);
            // The second order uses express 901 and its own batch, and it is the only row that
            // list returns for that batch.
            Assert.Equal(post.FormCode, Convert.ToInt64(of.ListForChinaPostPrint(0, "", postBatch, "BJ").Rows.Cast<DataRow>().Single()["FormCode"]));
        }

        [Fact]
        public void OrdersArePagedSearchedAndExported()
        {
            string comment = Unique("C");
            OrderForm of = PlaceOrder(NewUser());
            of.Comment = comment;
            // ModifyForOPS saves the unique comment, which then serves as a filter that matches
            // only this order.
            of.ModifyForOPS(0);
            string cond = "Comment = '" + comment + "'";
            of.PageInfo = new PagingInfo { PageSize = 10, PageNo = 1 };
            Assert.Equal(1, of.PagingByCondition(cond).Rows.Count);
            // Amount is the 2 pieces on the line.
            Assert.Equal(2, Convert.ToInt32(of.PagingByConditionEx(cond).Rows[0]["Amount"]));
            Assert.Equal("李四", of.PagingByCondition(cond, "FormCode, Addressee").Rows[0]["Addressee"]);
            Assert.Equal(1, of.PagingByCondition(cond, out decimal allPrice, out decimal goodsPrice, false).Rows.Count);
            // The out sums are the 210 total and the 200 goods.
            Assert.Equal(new[] { 210m, 200m }, new[] { allPrice, goodsPrice });
            of.CibShopOrdersByCondition(cond, out int records, out allPrice, out decimal paidSum, out decimal premiumSum, out decimal paymentSum, true);
            Assert.Equal(1, records);
            Assert.Equal(1, of.Search(cond, 5).Rows.Count);
            Assert.Equal(1, of.ExportByCondition(cond).Rows.Count);
            Assert.Equal(1, of.ListForMan(cond, "FormCode, CSName").Rows.Count);
            Assert.Equal(1, Convert.ToInt32(of.StatDealOrder(cond, "and CSName = '客服'").Tables[0].Rows[0]["Orders"]));
            Assert.Equal(1, of.GetOrdersByCodeStringAndStatus(of.FormCode.ToString(), StatusEnum.Unsure).Rows.Count);
            Assert.Equal(210m, of.ListForGatheringByCodeString(of.FormCode.ToString()).Rows[0]["Gathering"]);
            Assert.True(of.CheckDetail());
            Assert.False(of.CheckTransfer());
            // CheckTransfer returns false while the transfer price is 10 and true once it is set
            // to 0.
            of.UpdateTransferPrice(0m);
            Assert.True(of.CheckTransfer());
            Assert.True(of.IsCanPhonePayment(of.FormCode.ToString()));
            // The status list row with value 25 is named as StatusShow gives for SendSuccess.
            DataRow row = of.ListAllStatus().Tables[0].Select("Status = 25")[0];
            Assert.Equal(OrderForm.StatusShow(StatusEnum.SendSuccess), row["StatusName"]);
            Assert.True(of.ListAllStatusHouse().Tables[0].Rows.Count < of.ListAllStatus().Tables[0].Rows.Count);

            DateTime now = DateTime.Now;
            // UpdateTime now, express 902 and status 12 are set so the search by district over the
            // past hour to the next hour finds the order.
            Sql("update OrderForm set UpdateTime = localtimestamp, ExpressCompanyID = 902, Status = 12 where FormCode = " + of.FormCode);
            Assert.True(Has(of.SearchDistributed("", "", "朝阳区", now.AddHours(-1), now.AddHours(1), 902), of.FormCode));
        }

        [Fact]
        public void FinanceListsDailyAccountsAndStatisticsAddUpTheOrders()
        {
            string batch = Unique("F");
            OrderForm of = ShippedOrder(batch);
            // Only 50 of the 210 is paid.
            PayCash(of, 50m);
            DateTime begin = DateTime.Now.AddHours(-1), end = DateTime.Now.AddHours(1);
            of.PageInfo = new PagingInfo { PageSize = 1000, PageNo = 1 };
            // The same order is in the paged result when the fifth argument is 2 and absent from
            // the list when it is 1.
            Assert.True(Has(of.PagingForFinancy(902, begin, end, 0, 2, -1), of.FormCode));
            Assert.False(Has(of.ListForFinancy(902, begin, end, 0, 1, -1), of.FormCode));
            of.SumPriceForFinancy(902, begin, end, 0, 0, -1, out decimal total, out decimal goods, out decimal paid);
            // The sums cover every matching order, so each is only required to reach this order's
            // 210, 200 and 50.
            Assert.True(total >= 210m && goods >= 200m && paid >= 50m);
            Assert.True(Has(of.PagingForHouse(3, 0, 902, begin, end, 0, 0, -1), of.FormCode));
            Assert.True(Has(of.ListForHouse(3, 0, "902,903", begin, end, 5, 2, 0), of.FormCode));
            Assert.Equal(1, of.PagingForHouse1("BatchNo = '" + batch + "'", 10, 1, out int records, out int pages).Rows.Count);
            of.PriceStat(begin, end, 902, 0, out int orders, out total, out paid);
            Assert.True(orders >= 1);
            Assert.True(Has(of.GetShipmentDelivery("and BatchNo = '" + batch + "'", "OutStock", begin, end), "宅急送", "CompanyName"));
            Assert.Equal("北京", of.GetShipmentDeliveryWuZhou("and BatchNo = '" + batch + "'", "OutStock", begin, end).Rows[0]["Province"]);

            // 送达后的日结与配送报表
            Assert.True(of.UpdateExpressStatus(of.FormCode, StatusEnum.OutStation, "站", ""));
            Assert.True(of.UpdateExpressStatus(of.FormCode, StatusEnum.SendSuccess, "站", ""));
            DataTable daily = of.ListForDailyAccount(902, 1, 1, DateTime.Today.ToString("yyyy-MM-dd"), "BJ").Tables[0];
            // Gathering is the 210 total less the 50 already paid.
            Assert.Equal(160m, daily.Select("FormCode = " + of.FormCode)[0]["Gathering"]);
            Assert.Equal(1, of.GetShipmentDeliveryDaily("and BatchNo = '" + batch + "'", "Sign", begin, end, 3).Rows.Count);
            Assert.Equal(1L, Convert.ToInt64(of.GetShipmentDeliveryDailyWuZhou("and BatchNo = '" + batch + "'", "Sign", begin, end, 3).Rows[0]["InDays"]));
            Assert.True(of.GetDeliverReport(begin, end, 902).Rows.Count > 0);
            DataTable comments = of.ListForMan("FormCode = " + of.FormCode, "FormCode, DeliverComment");
            comments.Rows[0]["DeliverComment"] = "门卫代收";
            // The DeliverComment edited in the table is written back to the order.
            of.UpdateDataTableDeliverComment(comments);
            Assert.Equal("门卫代收", Sql("select DeliverComment from OrderForm where FormCode = " + of.FormCode));
            of.UpdateDeliverComment(of.FormCode, "本人签收");
            Assert.True(Has(of.PagingOutStaion(25, false, begin, end, 902, ""), of.FormCode));
        }

        [Fact]
        public void InvoicesRefundsDisusedOrdersAndDictionariesAreListed()
        {
            int userId = NewUser();
            OrderForm of = PlaceOrder(userId, status: StatusEnum.Sure, payment: OrderForm.AlipayCode);
            of.NeedInvoice = true;
            of.ModifyForOPS(0);
            DateTime begin = DateTime.Now.AddHours(-1), end = DateTime.Now.AddHours(1);
            Assert.True(Has(of.GetNeedInvoice(begin, end, 1, "北京", "", ""), of.FormCode));
            // Once invoiced, the order drops out of the need-invoice list. A blank form is
            // refused.
            of.SetInvoiced("财务", "");
            Assert.False(Has(of.GetNeedInvoice(begin, end, 1, "北京", "", ""), of.FormCode));
            Assert.Throws<Exception>(() => new OrderForm().SetInvoiced("财务", ""));

            PayCash(of, 210m);
            // After 210 is paid, all of it can be returned.
            Assert.Equal(210m, of.GetCanReturnPaid());
            Assert.Equal(210m, of.CalculatePaid());
            Assert.True(of.IsExistFormCode());
            Assert.False(new OrderForm { FormCode = long.MaxValue }.IsExistFormCode());
            // Refunding 60 lowers PaidPrice to 150 and moves the 60 to the account. A refund of
            // 1000, more than was paid, is refused.
            Assert.True(of.Refundment(60m, "财务", "", "少发"));
            Assert.Equal(150m, new OrderForm(of.FormCode).PaidPrice);
            Assert.Equal(60m, Money(userId));
            Assert.False(of.Refundment(1000m, "财务", "", "超额"));

            of.AddDisuseOrder(of.FormCode, -5, 1, "客服");
            // PrintTime is set so the disused order also counts as cancelled after print within
            // the hour window. The later window excludes it.
            Sql("update OrderForm set PrintTime = localtimestamp where FormCode = " + of.FormCode);
            Assert.True(Has(of.GetDisuseOrder(begin, end, -5, 1, "").Tables[0], of.FormCode));
            Assert.True(Has(of.GetDisusedOrder(begin, end).Tables[0], of.FormCode));
            Assert.True(Has(of.GetCancelledAfterPrint(begin, end).Tables[0], of.FormCode));
            Assert.False(Has(of.GetCancelledAfterPrint(end, end.AddHours(1)).Tables[0], of.FormCode));
            Assert.Equal(1, of.GetPrintOrderException("and FormCode = " + of.FormCode).Tables[0].Rows.Count);

            Assert.True(Has(of.ListPayments().Tables[0], OrderForm.BalanceCode, "PaymentTypeID"));
            Assert.False(Has(of.ListPayments().Tables[0], "11", "PaymentTypeID"));
            // The phone payment type is missing from the customer list and present in the Plus
            // variant called with 1. The same holds for the non-COD lists.
            Assert.False(Has(of.ListPaymentsForCustomer(), OrderForm.PhoneCmbChina, "PaymentTypeID"));
            Assert.True(Has(of.ListPaymentsForCustomerPlus(1), OrderForm.PhoneCmbChina, "PaymentTypeID"));
            Assert.False(Has(of.ListUnCODForCustomer(), OrderForm.CODCode, "PaymentTypeID"));
            Assert.True(Has(of.ListUnCODForCustomerPlus(1), OrderForm.PhoneCmbChina, "PaymentTypeID"));
            Assert.Equal("服装", of.ListInvoiceType().Rows[0]["InvoiceType"]);
            Assert.True(Has(of.ListTransfer().Tables[0], "EMS", "TransferWay"));
            Assert.True(Has(of.ListUnD2DTransfer(), "EMS", "TransferWay"));
            // A form with an older PostTime gets a free-transfer threshold of 59. A form without
            // PostTime gets 99, the same as Config.FreeTransfer in the foundation tests.
            Assert.Equal(59m, new OrderForm { PostTime = new DateTime(2024, 5, 1) }.GetFreeTransferByOrderTime());
            Assert.Equal(99m, new OrderForm().GetFreeTransferByOrderTime());
        }

        [Fact]
        public void DetailsSuitsAndPrintDataAreReadAndEdited()
        {
            OrderForm of = PlaceOrder(NewUser(), payment: OrderForm.AlipayCode);
            // Adds a suit line as row 2 with suit S9, and a matching row in SuitTable.
            // ClearAndAddDetail then rewrites the stored lines from these tables.
            of.AllDetailTable.Rows.Add("P0001005", "西裤", "件", 1, 80m, "L", "S9", 2, 80m, false, 0, 0, 0, "0", 80m, "", "", 0m);
            of.SuitTable.Rows.Add(2, "S9", "西服套装", 100m, 80m);
            Assert.True(of.ClearAndAddDetail());
            of.GetDetail();
            Assert.Equal(2, of.AllDetailTable.Rows.Count);
            // GetDetailTable refills the cleared table from the database.
            of.AllDetailTable.Clear();
            of.GetDetailTable();
            Assert.Equal(2, of.AllDetailTable.Rows.Count);
            Assert.Equal("西服套装", of.DetailDataTable.Select("SuitCode = 'S9'")[0]["ProductName"]);
            Assert.Equal("西服套装", of.GetSuitDetail().Rows[0]["SuitName"]);
            Assert.Equal(80m, of.GetSuitDetailFromOrderDetail().Rows[0]["Price"]);
            Assert.Equal("西服套装", of.GetDetailWithForOrder().Select("SuitCode = 'S9'")[0]["SuitName"]);
            of.DetailTableToList();
            Assert.Equal(2, of.DetailList.Count);
            // The lines total 200 + 80 = 280. Asking for 250 spreads a 30 discount, and asking for
            // 300, above 280, throws ArgumentException.
            of.CalculateDetailDiscount(250m, 280m);
            Assert.Equal(250m, Math.Round(of.DetailList.Sum(d => (d.SellPrice - d.Discount) * d.OrderAmount), 1));
            Assert.Throws<ArgumentException>(() => of.CalculateDetailDiscount(300m, 280m));

            of.UpdateDetailSellPrice("P0001001", "0", 1, 90m);
            // The first line now costs 2 × 90 = 180, plus the suit line's 80, giving 260.
            Assert.Equal(260m, of.CalculatePrice());
            Assert.Equal(2, of.GetPrintTable().Tables[1].Rows.Count);
            Assert.Empty(of.GetPrintExchangeTable().Tables[1].Rows.Cast<DataRow>());
            Assert.Equal(2, of.GetPrintHouseTable().Tables[0].Rows.Count);
            string returns = Unique("R");
            Sql(string.Format("insert into ReturnsForm(ReturnsCode, FormCode, ReturnMoney) values('{0}', {1}, 80); insert into ReturnsDetail(ReturnsCode, ProductCode) values('{0}', 'P0001005')", returns, of.FormCode));
            // GetReturnCash reads the 80 ReturnMoney of the returns form inserted just above.
            Assert.Equal(80m, of.GetReturnCash());
            Assert.Equal(1, of.GetPrintReturnTableByFormCode().Tables[0].Rows.Count);
            Assert.True(of.IsHaveCorrespondingAccept(of.FormCode));
            Assert.Equal(returns, of.AcceptOrderQuery(of.FormCode).Tables[0].Rows[0]["ReturnsCode"]);
            Sql(string.Format("insert into Notice(NoticeCode, FormCode, Status) values('{0}', {1}, 0); insert into NoticeDetail(NoticeCode, ProductCode, ProductName, Amount, SellPrice) values('{0}', 'P0001005', '西裤', 1, 80)", Unique("N"), of.FormCode));
            Assert.Equal(80m, of.GetPrintBackTable().Tables[0].Rows[0]["TotalPrice"]);
            // The order has no card to delete.
            Assert.False(of.DelCard());
        }

        [Fact]
        public void LogsMediaAwardsMembersAndPaymentChecksWork()
        {
            int userId = NewUser();
            OrderForm of = PlaceOrder(userId, payment: OrderForm.AlipayCode);
            // AddLog without an operation log set throws the message checked.
            Assert.Equal("请赋值操作日志", Assert.Throws<Exception>(() => new OrderForm { FormCode = of.FormCode }.AddLog()).Message);
            // This overload writes a returns-entry log containing the code T1, as checked below.
            new OrderForm().AddLog(of.FormCode, "库", "", "退货", "T1");
            of.MediaCode = "M1";
            of.ChangeMedia("ip", "市场", "改媒体");
            Assert.True(of.SetConfirmInfo(of.FormCode, "张(01)"));
            of.GetLogTable();
            Assert.True(Has(of.LogTable, "退货入库，入库单号T1", "LogTxt"));
            Assert.Equal("M1", new OrderForm(of.FormCode).MediaCode);
            of.WriteLog(new OrderInfo { Id = of.FormCode }, "备注日志");
            of.GetOrderThirdPartyLogTable();
            Assert.Empty(of.ThirdPartylogTable.Rows.Cast<DataRow>());
            // The unconfirmed order has status 0, and an unknown form code throws.
            Assert.Equal(0, of.GetStatus(of.FormCode));
            Assert.Throws<Exception>(() => of.GetStatus(-1));
            Assert.Equal(0, of.UserSourceType.Source);
            Assert.False(of.IsPos);

            Sql("insert into OrderAwards(FormCode, AwardID, AwardName, Amount) values(" + of.FormCode + ", 1, '抱枕', 1), (" + of.FormCode + ", 2, '杯子', 1)");
            // The first table cancels award 1, and the second sets award 2's amount to 3.
            of.EditAwards(of.FormCode, userId, new System.Collections.Hashtable { { 1, true } }, new System.Collections.Hashtable { { 2, 3 } }, "客服", "");
            DataTable awards = of.GetAwards().Tables[0];
            Assert.True((bool)awards.Rows[0]["IsCancel"]);
            Assert.Equal(3, awards.Rows[1]["Amount"]);

            // An order with UserID 0 is listed for user creation. BuildUser then creates the user
            // and assigns it to the order.
            OrderForm guest = PlaceOrder(0, status: StatusEnum.Sure);
            Assert.True(Has(guest.BuildUserList().Tables[0], guest.FormCode));
            int built = guest.BuildUser();
            Assert.Equal(built, new OrderForm(guest.FormCode).UserID);

            of.Payment.CardNum = "ID-110";
            of.Payment.PaymentTypeID = OrderForm.PhoneCmbChina;
            of.Payment.PaymentSum = 10m;
            // A payment of 10 with the phone payment type stores the card number, which
            // GetIDCardFromCreditCard reads back.
            Assert.True(of.Pay(out decimal diff));
            Assert.Equal("ID-110", of.GetIDCardFromCreditCard(of.FormCode, OrderForm.PhoneCmbChina));
            OrderForm check = new OrderForm { FormCode = of.FormCode };
            // ViewForCheck loads only what the check needs into a form that has just its FormCode.
            check.ViewForCheck();
            Assert.Equal(10m, check.PaidPrice);
            Assert.True(check.ViewDistribute());
            Assert.Equal(StatusEnum.Unsure, check.Status);
        }

        [Fact]
        public void GoodsForOrderAreFoundBySkuProductOrCategory()
        {
            // Product codes are limited to eight characters.
            string code = Unique("G").Substring(0, 8);
            Sql(string.Format("insert into Product(ProductCode, RootCode, DirCode, ProductName, Price) values('{0}', '1', 'D{0}', '风衣', 300); "
                + "insert into Clothes(ClothesCode, ProductCode, Size) values('{0}M', '{0}', 'M'), ('{0}L', '{0}', 'L')", code));
            OrderForm of = new OrderForm();
            // Both clothes rows share the product, so looking up one size finds the two sizes.
            Assert.Equal(2, of.GetGoodsInSameSerail(code + "M").Count);
            Assert.Equal(300m, of.GetGoodsByProductIds(new List<string> { code })[0].SellPrice);
            // The category list matches the DirCode, which finds both sizes.
            Assert.Equal(2, of.GetGoodsByProductIdsOrSalesCategoryIds(new List<string>(), new List<string> { "D" + code }).Count);
        }
    }
}
