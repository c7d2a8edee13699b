using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Selnotec.ERP.BLL.GiftCard;
using Selnotec.ERP.BLL.Order;
using Selnotec.ERP.BLL.ThirdExpress;
using Selnotec.ERP.Model.GiftCard;
using Selnotec.ERP.Model.Order;
using Selnotec.Services.Order.DTO;
using Xunit;

namespace Selnotec.ERP.Tests
{
    [Collection("db")]
    public class OrderPartsTests
    {
        private static long mNextFormCode = 5000000;

        /// <summary>
        /// 订单本身由 OrderForm 创建 (另一议题), 这里直接写入一张订单作为数据
        /// </summary>
        private static long NewOrder(string province = "北京", string city = "北京", string area = "朝阳区", decimal price = 100m, int userId = 0, string postTime = "localtimestamp")
        {
            long formCode = Interlocked.Increment(ref mNextFormCode);
            DatabaseFixture.Scalar(string.Format("insert into OrderForm(FormCode, UserID, Province, City, Area, Price, TransferPrice, PostTime) values({0}, {1}, '{2}', '{3}', '{4}', {5}, 10, {6})",
                formCode, userId, province, city, area, price, postTime));
            return formCode;
        }

        private static DataTable DetailTable(params object[][] rows)
        {
            DataTable dt = new DataTable();
            foreach (string name in new[] { "ProductCode", "ProductName", "Unit", "OrderAmount", "SellPrice", "Size", "SuitCode", "SuitRowNo", "Points", "ProductType" })
            {
                dt.Columns.Add(name);
            }
            foreach (object[] row in rows)
            {
                dt.Rows.Add(row);
            }
            return dt;
        }

        private static DataTable SuitTable(params object[][] rows)
        {
            DataTable dt = new DataTable();
            foreach (string name in new[] { "SuitRowNo", "SuitCode", "SuitName", "Vprice", "Price" })
            {
                dt.Columns.Add(name);
            }
            foreach (object[] row in rows)
            {
                dt.Rows.Add(row);
            }
            return dt;
        }

        private static long OrderWithLines(string province = "北京", string city = "北京", string area = "朝阳区")
        {
            long formCode = NewOrder(province, city, area);
            new OrderDetail().Add(formCode, DetailTable(
                new object[] { "P100", "衬衫", "件", 2, 99m, "L", "0", 1, DBNull.Value, "Clothes" },
                new object[] { "P200", "裤子", "条", 1, 150m, "32", "S10", 1, 0, "Clothes" },
                new object[] { "P300", "袜子", "双", 1, 0m, "M", "S10", 1, 0, "Clothes" },
                new object[] { "P100", "衬衫", "件", 1, 0m, "L", "S10", 2, 0, "Clothes" }));
            return formCode;
        }

        [Fact]
        public void OrderDetailAddsAndListsTheLinesOfAnOrder()
        {
            long formCode = OrderWithLines();
            OrderDetail detail = new OrderDetail { FormCode = formCode };
            List<OrderDetailInfo> lines = detail.ListByFormCode();
            Assert.Equal(4, lines.Count);
            Assert.Equal(formCode, lines[0].Order.Id);
            Assert.Equal("P100", lines[0].ProductCode);
            Assert.Equal(2, lines[0].OrderAmount);
            Assert.Equal(99m, lines[0].SellPrice);
            Assert.Equal("S10", lines[1].SuitCode);

            DataTable every = detail.ListEveryProduct();
            Assert.Equal(3, Convert.ToInt32(every.Select("ProductCode = 'P100'")[0]["OrderAmount"]));

            DataTable table = detail.GetByCondition("FormCode = " + formCode);
            Assert.Single(OrderDetail.GetCommonDetail(table));
            Assert.Equal(2, OrderDetail.GetSuitDetail(table, "S10", 1).Length);
            Assert.Throws<Exception>(() => new OrderDetail { FormCode = formCode }.Add());
        }

        [Fact]
        public void OrderDetailListsTheLinesOfASuit()
        {
            long formCode = OrderWithLines();
            DataSet ds = new OrderDetail { FormCode = formCode, SuitCode = "S10", SuitRowNo = 1 }.ListSuitProduct();
            Assert.Equal(new[] { "P200", "P300" }, ds.Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["ProductCode"]).ToArray());
        }

        [Fact]
        public void OrderDetailEditsDeletesAndReplacesLines()
        {
            long formCode = OrderWithLines();
            OrderDetail line = new OrderDetail { FormCode = formCode, ProductCode = "P100", ProductName = "衬衫", Unit = "件", OrderAmount = 5, SellPrice = 99m, Size = "L", SuitCode = "0", SuitRowNo = 1, ProductType = "Clothes" };
            line.EditAmount();
            line.UpdateSellPrice(89m);
            new OrderDetail { FormCode = formCode, ProductCode = "P300", SuitCode = "S10", SuitRowNo = 1 }.Delete();
            new OrderDetail { FormCode = formCode, ProductCode = "C1", ProductName = "礼品卡", Unit = "张", OrderAmount = 1, SellPrice = 100m, Size = "", ProductType = "Card" }.Add();

            OrderDetail detail = new OrderDetail { FormCode = formCode };
            Assert.True(detail.UpdateCardNum(formCode, 3));
            OrderDetailInfo shirt = detail.ListByFormCode().Single(d => d.ProductCode == "P100" && d.SuitCode == "0");
            Assert.Equal(5, shirt.OrderAmount);
            Assert.Equal(89m, shirt.SellPrice);
            Assert.Equal(3, detail.ListByFormCode().Single(d => d.ProductCode == "C1").OrderAmount);
            Assert.True(detail.DelCard(formCode));
            Assert.False(detail.DelCard(formCode));
            Assert.Equal(3, detail.ListByFormCode().Count);

            Assert.True(detail.ClearAndAdd(formCode, DetailTable(new object[] { "P900", "外套", "件", 1, 299m, "XL", "S20", 1, 0, "Clothes" }),
                SuitTable(new object[] { 1, "S20", "冬装套装", 399m, 299m }), 1));
            Assert.Equal("P900", detail.ListByFormCode().Single().ProductCode);
            Assert.Equal("冬装套装", new OrderSuit { FormCode = formCode }.ListByFormCode().Tables[0].Rows[0]["SuitName"]);
            Assert.Equal(1, DatabaseFixture.Scalar("select Status from OrderForm where FormCode = " + formCode));

            detail.DeleteAll();
            Assert.Empty(detail.ListByFormCode());
        }

        [Fact]
        public void OrderDetailListsTheLinesOfADiscardedOrder()
        {
            long formCode = OrderWithLines();
            Assert.Empty(new OrderDetail().GetDisuseOrderDetail(formCode.ToString()).Tables[0].Rows);
            DatabaseFixture.Scalar("insert into DisuseOrder(FormCode, Status, DisuseFlow, UserName) values(" + formCode + ", -5, 1, 'tester')");
            DataTable lines = new OrderDetail().GetDisuseOrderDetail(formCode.ToString()).Tables[0];
            Assert.Equal(4, lines.Rows.Count);
            Assert.Equal("tester", lines.Rows[0]["DisuseMan"]);
        }

        [Fact]
        public void OrderDetailSumsProductsAndUnitsByCondition()
        {
            long formCode = OrderWithLines();
            OrderDetail detail = new OrderDetail();
            string condition = "FormCode = " + formCode;
            Assert.Equal(5, detail.SumProductsByCondition(condition));
            Assert.Equal(0, detail.SumProductsByCondition("FormCode = -1"));

            DataRow shirt = detail.GetSumByCondition(condition).Select("ProductCode = 'P100'")[0];
            Assert.Equal(3, Convert.ToInt32(shirt["OrderAmount"]));
            Assert.Equal(198m, shirt["SumPrice"]);

            DataTable units = detail.GetSumAndUnitByCondition(condition + " and Unit = '条'");
            Assert.Equal(150m, units.Rows.Cast<DataRow>().Single()["SumPrice"]);
            Assert.Equal(4, detail.GetByCondition(condition).Rows.Count);
        }

        [Fact]
        public void OrderDetailSumsByProvinceAndByArea()
        {
            string province = "省" + Guid.NewGuid().ToString("N").Substring(0, 8);
            OrderWithLines(province, "杭州", "西湖区");
            OrderWithLines(province, "宁波", "海曙区");
            DateTime begin = DateTime.Now.AddHours(-1), end = DateTime.Now.AddHours(1);
            OrderDetail detail = new OrderDetail();

            DataTable byProvince = detail.GetByProvince(province, begin, end);
            Assert.Equal(6, Convert.ToInt32(byProvince.Select("ProductCode = 'P100'")[0]["OrderAmount"]));
            DataTable byArea = detail.GetByArea(province, "杭州", "西湖区", begin, end);
            Assert.Equal(3, Convert.ToInt32(byArea.Select("ProductCode = 'P100'")[0]["OrderAmount"]));
            Assert.Null(detail.GetByArea(province, "杭州", "上城区", begin, end));
            Assert.Empty(detail.GetByProvince(province, begin.AddDays(-2), begin.AddDays(-1)).Rows);
        }

        [Fact]
        public void OrderLogWritesEntriesAndReadsThemBack()
        {
            long formCode = NewOrder();
            new OrderLog { FormCode = formCode, LogTxt = "创建订单", IP = "10.0.0.1" }.Add();
            OrderInfo order = new OrderInfo { Id = formCode };
            order.Logs.Add(new OrderLogInfo(order, "客服A", "10.0.0.2", "将邮编由[100000]改为[100020];", OrderLogType.XGYB));
            order.Logs.Add(new OrderLogInfo(order, "客服A", "10.0.0.2", "将备注由[]改为[加急];", OrderLogType.XGBZ));
            new OrderLog().Add(order);

            DataTable logs = new OrderLog { FormCode = formCode }.ListByFormCode().Tables[0];
            Assert.Equal(3, logs.Rows.Count);
            Assert.Equal("系统", logs.Rows[0]["Operater"]);
            Assert.Equal("创建订单", logs.Rows[0]["LogTxt"]);
            Assert.Equal((int)OrderLogType.XGBZ, logs.Rows[2]["LogType"]);
        }

        [Fact]
        public void OrderSuitAddsDeletesAndListsTheSuitsOfAnOrder()
        {
            long formCode = NewOrder();
            OrderSuit suits = new OrderSuit();
            suits.Add(formCode, SuitTable(new object[] { 1, "S10", "夏装套装", 299m, 249m }, new object[] { 2, "S10", "夏装套装", 299m, 249m }));
            new OrderSuit { FormCode = formCode, SuitRowNo = 1, SuitCode = "S30", SuitName = "衬衫套装", VPrice = 199m, Price = 159m }.Add();
            Assert.Equal(3, suits.ListByFormCode().Tables[0].Rows.Count);

            new OrderSuit { FormCode = formCode, SuitRowNo = 2, SuitCode = "S10" }.Delete();
            DataTable left = suits.ListByFormCode().Tables[0];
            Assert.Equal(2, left.Rows.Count);
            Assert.Equal(159m, left.Select("SuitCode = 'S30'")[0]["Price"]);

            suits.DelByFormCode();
            Assert.Empty(suits.ListByFormCode().Tables[0].Rows);
        }

        private static decimal Pay(long formCode, string typeId, decimal sum, string cardNum = null)
        {
            decimal diff;
            Assert.True(new OrderPayment { FormCode = formCode, PaymentTypeID = typeId, PaymentSum = sum, CardNum = cardNum, InputMan = "tester", ByPeople = "客户" }.Add(out diff));
            return diff;
        }

        [Fact]
        public void OrderPaymentRecordsPaymentsAndListsThem()
        {
            long formCode = NewOrder(price: 100m);
            Assert.Equal(-60m, Pay(formCode, "3", 50m));
            Assert.Equal(10m, Pay(formCode, "21", 70m, "GC001"));

            OrderPaymentCollection payments = new OrderPayment { FormCode = formCode }.ListByFormCode();
            Assert.Equal(2, payments.Count);
            Assert.Equal("银行转账", payments[0].PaymentType);
            Assert.Equal("GC001", payments[1].CardNum);
            Assert.Equal("CNY", payments[1].MoneyType);
            Assert.False(payments[1].IsCancel);
            Assert.Equal(120m, DatabaseFixture.Scalar("select PaidPrice from OrderForm where FormCode = " + formCode));

            decimal diff;
            Assert.False(new OrderPayment { FormCode = -1, PaymentTypeID = "3", PaymentSum = 1m }.Add(out diff));
        }

        [Fact]
        public void OrderPaymentListsThePaymentsOfSeveralOrders()
        {
            long first = NewOrder(), second = NewOrder();
            Pay(first, "1", 10m);
            Pay(second, "2", 20m);
            DataTable table = new OrderPayment().GetPaymentByFormCodeString(first + "," + second);
            Assert.Equal(new[] { 10m, 20m }, table.Rows.Cast<DataRow>().Select(r => (decimal)r["PaymentSum"]).ToArray());
        }

        [Fact]
        public void OrderPaymentSumsPaidCardAndReturnableAmounts()
        {
            long formCode = NewOrder(price: 500m);
            Pay(formCode, "3", 100m);
            Pay(formCode, "21", 30m, "GA1");
            Pay(formCode, "22", 20m, "GB1");
            Pay(formCode, "23", 15m, "GB2");
            Pay(formCode, "24", 5m, "GC1");
            Pay(formCode, "24", 7m, "GC1");
            DatabaseFixture.Scalar("update OrderPayment set IsCancel = true where FormCode = " + formCode + " and PaymentSum = 7");

            OrderPayment payment = new OrderPayment { FormCode = formCode };
            Assert.Equal(170m, payment.StatPaid());
            Assert.Equal(70m, payment.IsUsedCard());
            Assert.Equal(30m, payment.IsUsedCardA());
            Assert.Equal(20m, payment.IsUsedCardB());
            Assert.Equal(15m, payment.IsUsedCardB2());
            Assert.Equal(5m, payment.IsUsedCardC());
            Assert.Equal(100m, payment.GetCanReturnPaid(formCode));
            Assert.Equal(5, payment.ListValidByFormCode().Rows.Count);
            Assert.Equal(5m, payment.GetCardValidPay(formCode).Select("CardNum = 'GC1'")[0]["PaymentSum"]);
            Assert.Equal(12m, payment.GetCardAllPay(formCode).Select("CardNum = 'GC1'")[0]["PaymentSum"]);
        }

        [Fact]
        public void OrderPaymentPaysAnOrderFromTheCustomersAccount()
        {
            long formCode = NewOrder(price: 100m, userId: 7201);
            DatabaseFixture.Scalar("insert into Bank(UserID, UserMoney) values(7201, 80)");
            decimal balance, paid;
            OrderPayment payment = new OrderPayment();
            Assert.Equal(1, payment.PayByUserAccount(formCode, "客户", out balance, out paid));
            Assert.Equal(0m, balance);
            Assert.Equal(80m, paid);
            Assert.Equal(0, payment.PayByUserAccount(formCode, "客户", out balance, out paid));
            Assert.Equal("账户余额", new OrderPayment { FormCode = formCode }.ListByFormCode()[0].PaymentType);

            DatabaseFixture.Scalar("update Bank set UserMoney = 50 where UserID = 7201");
            Assert.Equal(1, payment.PayByUserAccount(formCode, "客户", out balance, out paid));
            Assert.Equal(20m, balance);
            Assert.Equal(110m, paid);
            Assert.Equal(-1, payment.PayByUserAccount(formCode, "客户", out balance, out paid));
            Assert.Equal(-1, payment.PayByUserAccount(-1, "客户", out balance, out paid));
        }

        [Fact]
        public void OrderSnapshotConverterTurnsAnOrderIntoItsSnapshot()
        {
            OrderInfo order = new OrderInfo { Id = 8001, OrderType = OrderType.OrdinaryOrder, UserLevel = 2, WebSourceUserName = "media-7", TotalSum = 259m };
            order.SumInfo.Freight = 10m;
            OrderDetailInfo line = new OrderDetailInfo(8001, "P100", "衬衫", "件", 2, 99m, 5m, "L", "S10", 1, 0, 20) { LineId = 3, ProductId = "100", IsLargess = true };
            line.Promotions.Add(new PromotionInfo { Id = "3001", Name = "满百减十" });
            order.Details.Add(line);
            order.Suits.Add(new OrderSuitInfo { Code = "S10", SuitSerial = 1 });
            order.Promotions.Add(new OrderPromotion { Promotion = new PromotionInfo { Id = "3002", Name = "包邮" } });

            SnapshotDTO snapshot = OrderSnapshotConverter.OrderInfoToSnapshotDTO(order, SnapshotTimePoint.OrderModified);
            Assert.Equal("8001", snapshot.OrderId);
            Assert.Equal("OrderModified", snapshot.TimePoint);
            Assert.Equal("Confirmed", snapshot.Status);
            Assert.True(snapshot.Snapshot.ApplyGenericPromotion);
            Assert.Equal("Gold", snapshot.Snapshot.Buyer.Level);
            Assert.Equal("media-7", snapshot.Snapshot.Buyer.MediumId);
            Assert.Equal(10m, snapshot.Snapshot.Freight);
            Assert.Equal(259m, snapshot.Snapshot.OrderSum);
            OrderItem item = snapshot.Snapshot.Items.Single();
            Assert.Equal("P100", item.SkuId);
            Assert.Equal(20, item.PointsEarned);
            Assert.True(item.IsPresent);
            Assert.Equal("满百减十", item.Promotions.Single().Name);
            Assert.Equal("3002", snapshot.Snapshot.Promotions.Single().Id);
            Assert.Equal("S10", snapshot.Snapshot.Suits.Single().Id);

            order.OrderType = OrderType.SwapOrder;
            Assert.False(OrderSnapshotConverter.OrderInfoToSnapshotDTO(order, SnapshotTimePoint.OrderCreated).Snapshot.ApplyGenericPromotion);
        }

        [Fact]
        public void GiftCardInfoListsACustomersCardsAndReturnsMoneyToACard()
        {
            DatabaseFixture.Scalar("insert into GiftCard(CardID, UserID, CardSum, Balance, NeedSum, EndTime, Status) values('GCR-1', 7101, 100, 40, 0, '2030-01-01', 1), ('GCR-2', 7101, 50, 50, 200, '2031-01-01', 0)");
            GiftCardInfo cards = new GiftCardInfo();
            Assert.True(cards.ReturnBack("GCR-1", 25m, "系统", "10.0.0.1", "订单修改后回充"));

            IList<GiftCardInfoModel> list = cards.GetGiftCardInfoList(7101);
            Assert.Equal(new[] { "GCR-1", "GCR-2" }, list.Select(c => c.CardID).ToArray());
            Assert.Equal(65m, list[0].Balance);
            Assert.Equal(200m, list[1].NeedSum);
            Assert.Equal("订单修改后回充", DatabaseFixture.Scalar("select Remark from GiftCardLog where CardID = 'GCR-1'"));
        }

        [Fact]
        public void GiftCardReturnBackRefusesAnEmptyCardANonPositiveSumAndAnUnknownCard()
        {
            GiftCardInfo cards = new GiftCardInfo();
            Assert.False(cards.ReturnBack("", 10m, "系统", "", ""));
            Assert.False(cards.ReturnBack("GCR-X", 0m, "系统", "", ""));
            Assert.False(cards.ReturnBack("NO-SUCH-CARD", 10m, "系统", "", ""));
            Assert.Empty(cards.GetGiftCardInfoList(-99));
        }

        [Fact]
        public void OrderThirdPartyLogListsTheExpressLogOfAnOrder()
        {
            long formCode = NewOrder();
            DatabaseFixture.Scalar("insert into OrderThirdPartyLog(FormCode, Operater, IP, LogTxt, StatusID) values(" + formCode + ", '快递员', '10.1.1.1', '已接收', 1), (" + formCode + ", '快递员', '10.1.1.1', '已配送', 2)");
            DataTable logs = new OrderThirdPartylog { FormCode = formCode }.ListByFormCode();
            Assert.Equal(2, logs.Rows.Count);
            Assert.Equal("已配送", logs.Rows[1]["StatusName"]);
        }
    }
}
