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
    [Collection("db")]
    public class OrderFormTests
    {
        private static int mSeq;

        private static string Unique(string prefix)
        {
            return prefix + DateTime.Now.Ticks % 100000000 + Interlocked.Increment(ref mSeq);
        }

        /// <summary>
        /// 会员及其账户 (余额、积分)
        /// </summary>
        private static int NewUser(decimal money = 0, int points = 0)
        {
            int userId = Convert.ToInt32(DatabaseFixture.Scalar("insert into Users(UserName, UserPwd, TrueName) values('" + Unique("of") + "', 'x', '张三') returning UserID"));
            DatabaseFixture.Scalar(string.Format("insert into Bank(UserID, UserMoney, Points) values({0}, {1}, {2})", userId, money, points));
            return userId;
        }

        /// <summary>
        /// 电话下单: 一行明细
        /// </summary>
        private static OrderForm PlaceOrder(int userId, decimal price = 200m, StatusEnum status = StatusEnum.Unsure, string payment = OrderForm.CODCode)
        {
            OrderForm of = new OrderForm { UserID = userId, UserName = "u" + userId, UserTrueName = "张三", Addressee = "李四", Province = "北京", City = "北京", Area = "朝阳区",
                AreaID = "110105", Address = "建国路1号", Postalcode = "100020", Phone = "010-1", MobilePhone = "13800000000", TransferID = "1", TransferWay = "普通快递",
                TransferPrice = 10m, Status = status, PaymentTypeID = payment, PaymentType = "货到付款", HouseCode = "BJ", CSNo = "cs1", CSName = "客服甲", Price = price, Email = "a@b.c" };
            of.AllDetailTable.Rows.Add("P0001001", "衬衫", "件", 2, price / 2, "L", "0", 1, price, false, 0, 0, 0, "0", price / 2, "", "", 0m);
            of.PromotionList.Add(new OrderPromotionInfo { PromotionId = "PM1", PromotionName = "满减", Discount = 5m });
            of.Log.Operater = "客服甲";
            of.Create();
            return of;
        }

        private static OrderInfo NewOrderInfo(int userId, decimal goods = 300m, decimal discount = 10m)
        {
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
            int userId = NewUser();
            OrderForm of = PlaceOrder(userId);
            Assert.True(of.FormCode >= 100000000000);

            OrderForm read = new OrderForm(of.FormCode);
            Assert.Equal(userId, read.UserID);
            Assert.Equal("李四", read.Addressee);
            Assert.Equal(StatusEnum.Unsure, read.Status);
            Assert.Equal("等待客服处理", read.StatusName);
            Assert.Equal(210m, read.TotalPrice);
            Assert.Equal("个人用户", read.UserTypeName);
            read.GetDetail();
            Assert.Equal(1, read.AllDetailTable.Rows.Count);
            Assert.Equal(200m, read.AllDetailTable.Rows[0]["TotalPrice"]);
            read.GetLogTable();
            Assert.Contains("创建订单", read.LogTable.Rows[0]["LogTxt"].ToString());
            Assert.True(read.IsAppliedPromotion(of.FormCode, "PM1"));
            Assert.Equal("满减", read.GetPromotionByFormCode(of.FormCode).Rows[0]["PromotionName"]);
            Assert.True(OrderForm.TryParseOrderNumber(of.FormCode.ToString(), out long parsed));
            Assert.Equal(of.FormCode, parsed);
            Assert.Throws<Exception>(() => new OrderForm().Create());
        }

        private static decimal Money(int userId)
        {
            return new BLL.Customer.Bank { UserID = userId }.GetUserMoney();
        }

        private static void PayCash(OrderForm of, decimal sum)
        {
            of.Payment.PaymentSum = sum;
            of.Payment.PaymentTypeID = OrderForm.AlipayCode;
            of.Payment.PaymentTime = DateTime.Now;
            of.Payment.ByPeople = "客服甲";
            of.Payment.InputMan = "客服甲";
            Assert.True(of.Pay(out decimal diff));
        }

        private static string NewCard(decimal balance, decimal needSum = 0, int status = 0, string type = "A")
        {
            string card = Unique("GC");
            DatabaseFixture.Scalar(string.Format("insert into GiftCard(CardID, CardPass, Balance, CardSum, NeedSum, Status, EndTime, CardType) values('{0}', 'pw', {1}, {1}, {2}, {3}, localtimestamp + interval '30 days', '{4}')",
                card, balance, needSum, status, type));
            return card;
        }

        [Fact]
        public void CreateFromOrderInfoSpreadsTheDiscountPaysByBalanceAndSavesTheSnapshot()
        {
            int userId = NewUser(money: 100m);
            OrderInfo order = NewOrderInfo(userId);
            order.Payments.Add(new OrderPaymentInfo { TypeId = OrderForm.BalanceCode, ByPeople = "客服甲", Order = order });
            OrderForm of = new OrderForm();
            of.Create(order, 0);

            OrderForm read = new OrderForm(order.Id);
            Assert.Equal(290m, read.Price);
            Assert.Equal(100m, read.PaidPrice);
            Assert.Equal(100m, read.CalculatePaid());
            Assert.Equal(0m, Money(userId));
            Assert.Single(read.ListValidPay().Rows.Cast<DataRow>());
            OrderInfo model = of.GetModel(order.Id);
            Assert.Equal(2, model.Details.Count);
            Assert.Equal(10m, Math.Round(model.Details.Sum(d => d.Discount * d.OrderAmount), 1));
            Assert.Equal(290m, Math.Round(read.CalculatePrice(), 1));
            Assert.Equal(1L, DatabaseFixture.Scalar("select count(*) from OrderSnapshot where FormCode = " + order.Id));
        }

        [Fact]
        public void GiftCardPaysUpToItsBalanceUnlessRefused()
        {
            int userId = NewUser();
            string card = NewCard(50m, needSum: 100m);
            OrderInfo order = NewOrderInfo(userId);
            order.Payments.Add(new OrderPaymentInfo { ByPeople = "客服甲", Order = order, Card = new GiftCard { CardID = card, CardPass = "pw" } });
            OrderForm of = new OrderForm();
            of.Create(order, 0);
            OrderForm read = new OrderForm(order.Id);
            Assert.Equal(50m, read.PaidPrice);
            Assert.Equal(50m, read.IsUsedCard);
            Assert.True(of.IsUsedGiftCard(order.Id));
            read.CheckPaidCard(out string cardId, out decimal needSum, out string typeId, out decimal paid);
            Assert.Equal(card, cardId);
            Assert.Equal(100m, needSum);
            Assert.Equal(OrderForm.CardCode, typeId);
            Assert.Single(read.GetCardValidPay().Rows.Cast<DataRow>());
            Assert.Single(read.ListCardExp().Tables[0].Rows.Cast<DataRow>());

            // 密码错、已停用、未达购物金额、余额用尽的卡都不付款
            GiftCard wrong = new GiftCard();
            Assert.Equal(GiftCard.EnumResult.wrongPass, wrong.Validate(card, "bad", new List<ProductOrPCIDDTO>(), out decimal usable));
            foreach (GiftCard refused in new[] { new GiftCard { CardID = card, CardPass = "bad" }, new GiftCard { CardID = NewCard(50m, status: 2), CardPass = "pw" },
                new GiftCard { CardID = NewCard(50m, needSum: 1000m), CardPass = "pw" }, new GiftCard { CardID = card, CardPass = "pw" } })
            {
                OrderInfo other = NewOrderInfo(userId);
                other.Payments.Add(new OrderPaymentInfo { ByPeople = "客服甲", Order = other, Card = refused });
                of.Create(other, 0);
                Assert.Equal(0m, new OrderForm(other.Id).PaidPrice);
                Assert.False(of.IsUsedGiftCard(other.Id));
            }
            Assert.Equal(OrderForm.GiftCashCode, GiftCard.GetPayType("B"));
        }

        [Fact]
        public void PointsArePaidFromTheMembersAccount()
        {
            int userId = NewUser(points: 500);
            OrderForm of = PlaceOrder(userId);
            of.PayOrderFormPoints(of.FormCode, 200);
            Assert.Equal(300, of.GetUserPoints(of.FormCode));
            Assert.Equal(300, of.GetUserPointsFromBank(userId));
            of.View();
            Assert.Equal(0, of.GetOrderPoints(of.FormCode));
        }

        [Fact]
        public void SwapOrderTakesTheOriginalPaymentAndRefundsTheRest()
        {
            int userId = NewUser();
            OrderForm orig = PlaceOrder(userId, payment: OrderForm.AlipayCode);
            PayCash(orig, 210m);
            OrderForm of = new OrderForm();
            SwapOrder swap = new SwapOrder { UserID = userId, OriginalOrder = of.GetModel(orig.FormCode), Status = (int)StatusEnum.Unsure };
            swap.OperatorInfo.CsNo = "cs1";
            swap.OperatorInfo.CsName = "客服甲";
            swap.ShipInfo = new OrderShipInfo { Addressee = "李四", Address = "建国路1号", TransferId = "1", TransferWay = "普通快递" };
            swap.SumInfo.GoodsSum = 100m;
            swap.SumInfo.Freight = 10m;
            swap.Details.Add(new OrderDetailInfo(0, "P0001002", "衬衫", "件", 1, 100m, 0, "M", "0", 1, 0, 0));
            of.CreateSwapOrder(swap, true);

            OrderForm read = new OrderForm(swap.Id);
            Assert.Equal(110m, read.PaidPrice);
            Assert.Equal(100m, Money(userId));
            Assert.Equal(orig.FormCode, of.GetOrigOrder(swap.Id));
            Assert.Contains(swap.Id, of.GetChildOrder(orig.FormCode));
            orig.GetLogTable();
            Assert.Contains(orig.LogTable.Rows.Cast<DataRow>(), r => r["LogTxt"].ToString().Contains(swap.Id.ToString()));

            // 不退到账户时记退款单
            SwapOrder second = new SwapOrder { UserID = userId, OriginalOrder = swap.OriginalOrder, SumInfo = swap.SumInfo, ShipInfo = swap.ShipInfo, OperatorInfo = swap.OperatorInfo, Details = swap.Details };
            of.CreateSwapOrder(second, false);
            Assert.Equal(100m, Money(userId));
            Assert.Equal(1L, DatabaseFixture.Scalar("select count(*) from Refund where FormCode = " + second.Id));
        }

        private static void Fill(OrderForm of, decimal price)
        {
            of.Price = price;
            of.TransferPrice = 10m;
            of.TransferID = "1";
            of.TransferWay = "普通快递";
            of.Addressee = "李四";
            of.Address = "建国路2号";
            of.CSNo = "cs2";
            of.CSName = "客服乙";
            of.HouseCode = "BJ";
            of.DetailList.Add(new OrderDetailInfo(0, "P0001003", "衬衫", "件", 1, price, 0, "XL", "S1", 1, 0, 0));
        }

        [Fact]
        public void ChangeOnSiteReplacementResendAndCopiedOrdersComeFromTheOriginal()
        {
            int userId = NewUser(points: 100);
            OrderForm orig = PlaceOrder(userId, payment: OrderForm.AlipayCode);
            PayCash(orig, 210m);
            string notice = Unique("N");
            DatabaseFixture.Scalar(string.Format("insert into NoticeDetail(NoticeCode, FormCode, ProductCode, ProductName, Size, Amount, SellPrice) values('{0}', {1}, 'P0001001', '衬衫', 'L', 1, 100)", notice, orig.FormCode));
            string returns = Unique("R");
            DatabaseFixture.Scalar(string.Format("insert into ReturnsForm(ReturnsCode, FormCode, NoticeCode, ReturnMoney) values('{0}', {1}, '{2}', 100)", returns, orig.FormCode, notice));

            // 换货: 差价退到账户, 同一通知单再换不退
            OrderForm change = new OrderForm { UserID = userId };
            Fill(change, 150m);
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
            Fill(onSite, 250m);
            onSite.CreateOnSiteOrder(notice);
            OrderForm site = new OrderForm(onSite.FormCode);
            Assert.True(site.IsOnSite);
            Assert.Equal(50m, site.OnSiteBalance);
            Assert.Equal(0m, site.GetOnSiteReturnCash(onSite.FormCode, true));
            Assert.True(OrderForm.OnSiteExchangEnd(onSite.FormCode.ToString()));
            Assert.Single(site.GetOneSitePayment(" and FormCode = " + onSite.FormCode).Rows.Cast<DataRow>());

            // 换货订单: 取消积分, 退款金额
            OrderForm replace = new OrderForm { UserID = userId, IsReturnVirtualAccount = true };
            Fill(replace, 100m);
            Assert.Equal(100m, replace.CreateReplacementOrder(returns, true, 40));
            Assert.Equal(60, replace.GetUserPointsFromBank(userId));
            Assert.Equal(150m, Money(userId));
            replace.GetLogTable();
            Assert.Equal("创建订单（换货）", replace.LogTable.Rows[0]["LogTxt"]);

            // 补发与复制
            OrderForm resend = new OrderForm();
            Fill(resend, 100m);
            resend.CreateResendOrder(orig.FormCode);
            Assert.Equal(userId, new OrderForm(resend.FormCode).UserID);
            Assert.Equal("补发订单", OrderForm.GetVoucherTypeName(new OrderForm(resend.FormCode).OrderType));
            OrderForm copy = new OrderForm();
            Assert.True(copy.CreateByOld(1, orig.FormCode, "cs1", "客服甲", "ip"));
            copy.GetDetail();
            Assert.Equal(1, copy.AllDetailTable.Rows.Count);
            Assert.Throws<Exception>(() => new OrderForm().CreateResendOrder(orig.FormCode));
        }

        [Fact]
        public void AnOrderMovesFromValidThroughTheHouseToDeliveredAndEachStepIsLogged()
        {
            OrderForm of = PlaceOrder(NewUser());
            Assert.Contains(of.AutoValidList().Tables[0].Rows.Cast<DataRow>(), r => Convert.ToInt64(r["FormCode"]) == of.FormCode);
            Assert.Equal(1, of.AutoValid());
            Assert.True(of.SetStatusToPrint("库管", "ip"));
            Assert.False(of.SetStatusToPack("库管", "ip", "打包员", 1.5m, "B1"));
            Assert.True(of.SetStatusToDistribute("库管", "ip", "配货员"));
            Assert.True(of.SetStatusToPack("库管", "ip", "打包员", 1.5m, "B1"));
            Assert.True(of.SetStatusToOutStock(of.FormCode, "库管", "ip", "BATCH1", 0, out string msg));
            Assert.True(of.SetStatusToSent("库管", "ip", out msg));
            of.View();
            Assert.Equal(StatusEnum.SendOut, of.Status);
            Assert.Equal("配货员", of.PickManName);
            Assert.Equal(1.5m, of.Weight);
            Assert.Equal("B1", of.BoxNo);
            Assert.Equal(2, of.UpdateMan("新打包员", "库管", "ip", 2, out string before) + 1);
            Assert.Equal("打包员", before);

            // 站点、配送员、送达
            of.ExpressCompanyID = 903;
            of.SetStation("站长", "ip", "朝阳站");
            Assert.True(of.IsRightExpress(902));
            Assert.False(of.IsRightExpress(901));
            Assert.True(of.UpdateDeliverMan(of.FormCode, "D01", "站长", "ip"));
            Assert.True(of.UndoDeliverStatus(of.FormCode, "站长", "ip"));
            Assert.True(of.UpdateDeliverMan(of.FormCode, "D01", "站长", "ip"));
            Assert.True(of.UpdateExpressStatus(of.FormCode, StatusEnum.OutStation, "站长", "ip"));
            Assert.True(of.UpdateExpressStatus(of.FormCode, StatusEnum.SendSuccess, "签收", "", "", "", "", "站长", "ip"));
            of.View();
            Assert.Equal(StatusEnum.SendSuccess, of.Status);
            Assert.Equal(1, of.DeliverTimes);
            Assert.Equal("D01", of.DeliverMan);
            Assert.Equal("宅急送朝阳站", of.ExpressCompanyName);

            // 已送出的订单不能取消, 每一步都有日志
            Assert.False(of.ChangeStatus(out msg, "cs1", "客服甲", StatusEnum.Cancel));
            Assert.Equal("订单已送出,不能取消订单", msg);
            of.GetLogTable();
            Assert.True(of.LogTable.Rows.Count >= 12);
            Assert.True(OrderForm.IsSentStatus((int)of.Status));
        }

        [Fact]
        public void StatusChangesCancelRecycleAndRefuseOrders()
        {
            OrderForm of = PlaceOrder(NewUser());
            Assert.True(of.ChangeStatus(out string msg, "cs1", "客服甲", StatusEnum.Cancel));
            Assert.Equal(StatusEnum.Cancel, new OrderForm(of.FormCode).Status);
            Assert.False(of.ChangeStatus(StatusEnum.Cancel));
            Assert.False(new OrderForm().ChangeStatus(out msg, "", "", StatusEnum.Sure));
            Assert.Equal("订单号错误", msg);

            // 超时未付自动取消
            OrderForm unpaid = PlaceOrder(NewUser(), status: StatusEnum.WaitPay, payment: OrderForm.AlipayCode);
            DatabaseFixture.Scalar("update OrderForm set PostTime = localtimestamp - interval '10 days' where FormCode = " + unpaid.FormCode);
            Assert.Contains(unpaid.AutoCancelList().Tables[0].Rows.Cast<DataRow>(), r => Convert.ToInt64(r["FormCode"]) == unpaid.FormCode);
            Assert.Contains(unpaid.AutoRemindList().Tables[0].Rows.Cast<DataRow>(), r => Convert.ToInt64(r["FormCode"]) == unpaid.FormCode);
            Assert.Equal(0, unpaid.AutoValid());
            Assert.True(unpaid.AutoCancel());
            Assert.Equal(StatusEnum.Cancel, new OrderForm(unpaid.FormCode).Status);

            // 拒收入库, 打印异常转待核
            OrderForm refused = PlaceOrder(NewUser());
            Assert.True(refused.ChangeStatus(refused.FormCode, "库管", "ip", "R-1"));
            Assert.Equal("R-1", new OrderForm(refused.FormCode).ReturnsCode);
            refused.UpdatePrintOrderException(refused.FormCode, "库管", "ip");
            Assert.Equal((int)StatusEnum.Wait, refused.GetOrderStausById(refused.FormCode.ToString()));
            Assert.True(OrderForm.IsCanPay(1));
            Assert.False(OrderForm.IsCanPay(-5));
        }

        [Fact]
        public void ReleasingAnOrderRecyclesItAndTheRecreatedOrderTakesItsPayments()
        {
            int userId = NewUser();
            OrderForm old = PlaceOrder(userId, payment: OrderForm.AlipayCode);
            PayCash(old, 210m);
            old.View();
            OrderForm renewed = new OrderForm { UserID = userId, UserName = old.UserName, Addressee = "李四", Address = "建国路1号", Price = 100m, TransferPrice = 10m, TransferID = "1", TransferWay = "普通快递",
                PaymentTypeID = OrderForm.AlipayCode, PaymentType = "支付宝", HouseCode = "BJ" };
            renewed.AllDetailTable.Rows.Add("P0001001", "衬衫", "件", 1, 100m, "L", "0", 1, 100m, false, 0, 0, 0, "0", 100m, "", "", 0m);
            Assert.True(old.OrderDefeasanceAndReCreate("客服甲", "ip", renewed, 0, 0m));

            Assert.Equal(StatusEnum.Recycle, new OrderForm(old.FormCode).Status);
            Assert.Equal(0m, new OrderForm(old.FormCode).PaidPrice);
            Assert.Single(old.GetDisuseOrderByFormCode(old.FormCode.ToString()).Tables[0].Rows.Cast<DataRow>());
            OrderForm read = new OrderForm(renewed.FormCode);
            Assert.True(read.IsModify);
            Assert.Equal(210m, read.ListValidPay().Rows[0]["PaymentSum"]);
            Assert.Equal(100m, Money(userId));
            Assert.False(old.ReleaseForOrder("客服甲", "ip", "again", 0));
        }
    }
}
