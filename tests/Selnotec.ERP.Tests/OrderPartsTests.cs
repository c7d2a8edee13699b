/*
 * Integration tests that run the order, payment, gift card, refund, pre-refund, phone log type and
 * transfer account logic against a shared database through DatabaseFixture. Private helpers write
 * orders, returns forms and other setup rows with raw SQL. They build DataTables in the column
 * order that the bulk Add and ClearAndAdd methods read, and they create users and transfer
 * accounts through ServiceLocator. Each test makes its own form codes or unique keys, so it reads
 * back only its own rows even though every test shares one database. Some tests also check that
 * work done inside an IUnitOfWork is kept only after Complete is called.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Selnotec.Common;
using Selnotec.Domain.Model.Accounts;
using Selnotec.Domain.Repository;
using Selnotec.Domain.Repository.Accounts;
using Selnotec.ERP.BLL.Customer;
using Selnotec.ERP.BLL.GiftCard;
using Selnotec.ERP.BLL.Order;
using Selnotec.ERP.BLL.Order.AfterSales;
using Selnotec.ERP.BLL.ThirdExpress;
using Selnotec.ERP.Model.Financy;
using Selnotec.ERP.Model.GiftCard;
using Selnotec.ERP.Model.Order;
using Selnotec.Services.Order.DTO;
using Xunit;

namespace Selnotec.ERP.Tests
{
    /// <summary>
    /// Putting the class in the xUnit "db" collection keeps its tests from running in parallel with
    /// other classes in that collection, because they all share the database fixture.
    /// </summary>
    [Collection("db")]
    public class OrderPartsTests
    {
        /// <summary>
        /// Counter behind every generated form code; the first call to NewOrder returns 5000001.
        /// RefundFreightExportCarriesTheReturnReasons also draws from it to build return reason
        /// ids, so those ids do not repeat within a process.
        /// </summary>
        private static long mNextFormCode = 5000000;

        /// <summary>
        /// 订单本身由 OrderForm 创建 (另一议题), 这里直接写入一张订单作为数据
        /// </summary>
        private static long NewOrder(string province = "北京", string city = "北京", string area = "朝阳区", decimal price = 100m, int userId = 0, string postTime = "localtimestamp")
        {
            // Interlocked.Increment returns the new value atomically, so two tests calling this at
            // the same moment still get different form codes.
            long formCode = Interlocked.Increment(ref mNextFormCode);
            // Values are formatted straight into the SQL text. The string fields are quoted, but
            // postTime is not, so the default "localtimestamp" is evaluated by the database as the
            // current time; GetByProvince and GetByArea rely on that. TransferPrice is always 10,
            // so an order of price 100 is due 110 in the payment tests.
            DatabaseFixture.Scalar(string.Format("insert into OrderForm(FormCode, UserID, Province, City, Area, Price, TransferPrice, PostTime) values({0}, {1}, '{2}', '{3}', '{4}', {5}, 10, {6})",
                formCode, userId, province, city, area, price, postTime));
            return formCode;
        }

        /// <summary>
        /// Builds an order line table for OrderDetail.Add and ClearAndAdd. Each row array is
        /// matched to the ten columns by position, so the values must follow the listed order.
        /// Columns added by name alone are string columns, so 99m is stored as text and converted
        /// back by whatever reads the table.
        /// </summary>
        private static DataTable DetailTable(params object[][] rows)
        {
            DataTable dt = new DataTable();
            foreach (string name in new[] { "ProductCode", "ProductName", "Unit", "OrderAmount", "SellPrice", "Size", "SuitCode", "SuitRowNo", "Points", "ProductType" })
            {
                dt.Columns.Add(name);
            }
            foreach (object[] row in rows)
            {
                // Rows.Add with an object array fills columns left to right; an array longer than
                // the column list throws ArgumentException.
                dt.Rows.Add(row);
            }
            return dt;
        }

        /// <summary>
        /// Same positional layout as DetailTable, but for the suit table passed to OrderSuit.Add
        /// and ClearAndAdd: row number, code, name, then the two prices.
        /// </summary>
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

        /// <summary>
        /// Creates an order with four lines that several tests count on. There is one shirt line
        /// outside any suit (SuitCode "0", amount 2 at 99), then suit S10 row 1 holding trousers at
        /// 150 and socks at 0, and suit S10 row 2 holding one more shirt at 0. So P100 totals 3
        /// units, all lines total 5 units, and the shirts are worth 198.
        /// </summary>
        private static long OrderWithLines(string province = "北京", string city = "北京", string area = "朝阳区")
        {
            long formCode = NewOrder(province, city, area);
            // The Points column of the first line is DBNull while the others are 0, so the bulk
            // add has to accept a missing points value.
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
            // The lines come back in insertion order, which is why index 0 is the single shirt and
            // index 1 is the trousers of suit S10.
            Assert.Equal(4, lines.Count);
            Assert.Equal(formCode, lines[0].Order.Id);
            Assert.Equal("P100", lines[0].ProductCode);
            Assert.Equal(2, lines[0].OrderAmount);
            Assert.Equal(99m, lines[0].SellPrice);
            Assert.Equal("S10", lines[1].SuitCode);

            // ListEveryProduct totals amounts per product across suits, so P100 reads 3: the 2
            // single shirts plus the 1 shirt in suit row 2.
            DataTable every = detail.ListEveryProduct();
            Assert.Equal(3, Convert.ToInt32(every.Select("ProductCode = 'P100'")[0]["OrderAmount"]));

            // GetByCondition takes a raw SQL where fragment, which is why the form code is
            // concatenated into the string.
            DataTable table = detail.GetByCondition("FormCode = " + formCode);
            // GetCommonDetail keeps only the line outside a suit. GetSuitDetail with "S10" and row
            // 1 returns the trousers and socks but not the shirt in row 2, so both the code and
            // the row number filter the lines.
            Assert.Single(OrderDetail.GetCommonDetail(table));
            Assert.Equal(2, OrderDetail.GetSuitDetail(table, "S10", 1).Length);
            // An OrderDetail with only FormCode set carries no product fields, and Add is expected
            // to throw exactly System.Exception, not a subclass.
            Assert.Throws<Exception>(() => new OrderDetail { FormCode = formCode }.Add());
        }

        [Fact]
        public void OrderDetailListsTheLinesOfASuit()
        {
            long formCode = OrderWithLines();
            // ListSuitProduct filters on all three of FormCode, SuitCode and SuitRowNo, so only
            // suit row 1's two products come back, in insertion order.
            DataSet ds = new OrderDetail { FormCode = formCode, SuitCode = "S10", SuitRowNo = 1 }.ListSuitProduct();
            Assert.Equal(new[] { "P200", "P300" }, ds.Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["ProductCode"]).ToArray());
        }

        [Fact]
        public void OrderDetailEditsDeletesAndReplacesLines()
        {
            long formCode = OrderWithLines();
            // The line is found by form, product, suit code and suit row, so only the single shirt
            // is changed. Its amount becomes 5 and its sell price 89; the shirt inside suit row 2
            // is left alone.
            OrderDetail line = new OrderDetail { FormCode = formCode, ProductCode = "P100", ProductName = "衬衫", Unit = "件", OrderAmount = 5, SellPrice = 99m, Size = "L", SuitCode = "0", SuitRowNo = 1, ProductType = "Clothes" };
            line.EditAmount();
            line.UpdateSellPrice(89m);
            // Deletes only the socks: the product, suit code and row number together pick out one
            // line.
            new OrderDetail { FormCode = formCode, ProductCode = "P300", SuitCode = "S10", SuitRowNo = 1 }.Delete();
            // Adds a gift card line with ProductType "Card"; UpdateCardNum and DelCard act on this
            // line.
            new OrderDetail { FormCode = formCode, ProductCode = "C1", ProductName = "礼品卡", Unit = "张", OrderAmount = 1, SellPrice = 100m, Size = "", ProductType = "Card" }.Add();

            OrderDetail detail = new OrderDetail { FormCode = formCode };
            // UpdateCardNum sets the card line's amount to 3 and reports success with true.
            Assert.True(detail.UpdateCardNum(formCode, 3));
            OrderDetailInfo shirt = detail.ListByFormCode().Single(d => d.ProductCode == "P100" && d.SuitCode == "0");
            Assert.Equal(5, shirt.OrderAmount);
            Assert.Equal(89m, shirt.SellPrice);
            Assert.Equal(3, detail.ListByFormCode().Single(d => d.ProductCode == "C1").OrderAmount);
            // The first DelCard removes the card line and returns true. The second finds no card
            // line and returns false, leaving the 3 clothing lines.
            Assert.True(detail.DelCard(formCode));
            Assert.False(detail.DelCard(formCode));
            Assert.Equal(3, detail.ListByFormCode().Count);

            // ClearAndAdd drops every existing line and suit of the order and writes the given
            // ones. The test then expects OrderForm.Status to read 1, the same value passed as the
            // last argument.
            Assert.True(detail.ClearAndAdd(formCode, DetailTable(new object[] { "P900", "外套", "件", 1, 299m, "XL", "S20", 1, 0, "Clothes" }),
                SuitTable(new object[] { 1, "S20", "冬装套装", 399m, 299m }), 1));
            Assert.Equal("P900", detail.ListByFormCode().Single().ProductCode);
            Assert.Equal("冬装套装", new OrderSuit { FormCode = formCode }.ListByFormCode().Tables[0].Rows[0]["SuitName"]);
            Assert.Equal(1, DatabaseFixture.Scalar("select Status from OrderForm where FormCode = " + formCode));

            // DeleteAll uses the FormCode on the instance to remove every remaining line.
            detail.DeleteAll();
            Assert.Empty(detail.ListByFormCode());
        }

        [Fact]
        public void OrderDetailListsTheLinesOfADiscardedOrder()
        {
            long formCode = OrderWithLines();
            // Before any DisuseOrder row exists for the order, the query returns no lines. Its
            // rows therefore depend on a DisuseOrder record, and DisuseMan is read from that
            // record's UserName.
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
            // Sums OrderAmount over the matching lines: 2 + 1 + 1 + 1 = 5. A condition that
            // matches nothing yields 0, not null.
            Assert.Equal(5, detail.SumProductsByCondition(condition));
            Assert.Equal(0, detail.SumProductsByCondition("FormCode = -1"));

            // Grouped by product, P100 sums to 3 units with SumPrice 198 = 2 × 99 + 1 × 0, because
            // the suit shirt line is priced at 0.
            DataRow shirt = detail.GetSumByCondition(condition).Select("ProductCode = 'P100'")[0];
            Assert.Equal(3, Convert.ToInt32(shirt["OrderAmount"]));
            Assert.Equal(198m, shirt["SumPrice"]);

            // Adding a unit filter with " and " leaves only the trousers (unit 条), so the single
            // group's SumPrice is 1 × 150.
            DataTable units = detail.GetSumAndUnitByCondition(condition + " and Unit = '条'");
            Assert.Equal(150m, units.Rows.Cast<DataRow>().Single()["SumPrice"]);
            Assert.Equal(4, detail.GetByCondition(condition).Rows.Count);
        }

        [Fact]
        public void OrderDetailSumsByProvinceAndByArea()
        {
            // A random province name keeps orders written by earlier runs or other tests out of
            // these province and area totals.
            string province = "省" + Guid.NewGuid().ToString("N").Substring(0, 8);
            OrderWithLines(province, "杭州", "西湖区");
            OrderWithLines(province, "宁波", "海曙区");
            // The window is one hour either side of now, so it covers the PostTime that NewOrder's
            // localtimestamp default gave both orders.
            DateTime begin = DateTime.Now.AddHours(-1), end = DateTime.Now.AddHours(1);
            OrderDetail detail = new OrderDetail();

            DataTable byProvince = detail.GetByProvince(province, begin, end);
            // Both orders fall in the province, so P100 adds up to 2 × 3 = 6. The area query sees
            // only the first order's 3. An area with no orders returns null rather than an empty
            // table, while a province window with no orders returns an empty table.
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
            // A log added through FormCode and LogTxt alone is expected to read back with Operater
            // "系统". Add(order) then writes each entry in order.Logs, giving 3 rows with the 备注
            // entry last.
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
            // The bulk add writes suit S10 as rows 1 and 2, and the single Add writes S30 also at
            // row 1, which gives 3 rows. The test calls ListByFormCode and DelByFormCode on suits
            // without setting FormCode, so it relies on Add(formCode, table) leaving that value on
            // the instance.
            suits.Add(formCode, SuitTable(new object[] { 1, "S10", "夏装套装", 299m, 249m }, new object[] { 2, "S10", "夏装套装", 299m, 249m }));
            new OrderSuit { FormCode = formCode, SuitRowNo = 1, SuitCode = "S30", SuitName = "衬衫套装", VPrice = 199m, Price = 159m }.Add();
            Assert.Equal(3, suits.ListByFormCode().Tables[0].Rows.Count);

            // Delete matches on row number and suit code together, so only S10 row 2 goes, and S30
            // at row 1 keeps its price of 159.
            new OrderSuit { FormCode = formCode, SuitRowNo = 2, SuitCode = "S10" }.Delete();
            DataTable left = suits.ListByFormCode().Tables[0];
            Assert.Equal(2, left.Rows.Count);
            Assert.Equal(159m, left.Select("SuitCode = 'S30'")[0]["Price"]);

            suits.DelByFormCode();
            Assert.Empty(suits.ListByFormCode().Tables[0].Rows);
        }

        /// <summary>
        /// Records one payment with fixed entry fields, asserts that Add succeeded, and returns the
        /// difference that Add reports through its out parameter.
        /// </summary>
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
            // The order is due 100 + 10 = 110. After 50 the difference is 50 - 110 = -60. After 70
            // more the total paid is 120, giving +10, yet OrderForm.PaidPrice is expected to read
            // 110, the amount due.
            Assert.Equal(-60m, Pay(formCode, "3", 50m));
            Assert.Equal(10m, Pay(formCode, "21", 70m, "GC001"));

            OrderPaymentCollection payments = new OrderPayment { FormCode = formCode }.ListByFormCode();
            Assert.Equal(2, payments.Count);
            // Payments come back in entry order. Type "3" reads back under its type name, and the
            // card payment keeps its card number, the currency CNY and IsCancel false.
            Assert.Equal("银行转账", payments[0].PaymentType);
            Assert.Equal("GC001", payments[1].CardNum);
            Assert.Equal("CNY", payments[1].MoneyType);
            Assert.False(payments[1].IsCancel);
            Assert.Equal(110m, DatabaseFixture.Scalar("select PaidPrice from OrderForm where FormCode = " + formCode));

            decimal diff;
            // With a form code that matches no order, Add returns false and writes nothing.
            Assert.False(new OrderPayment { FormCode = -1, PaymentTypeID = "3", PaymentSum = 1m }.Add(out diff));
        }

        [Fact]
        public void OrderPaymentListsThePaymentsOfSeveralOrders()
        {
            long first = NewOrder(), second = NewOrder();
            Pay(first, "1", 10m);
            Pay(second, "2", 20m);
            // GetPaymentByFormCodeString takes form codes joined by commas and returns their
            // payments in the order the codes are given.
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
            // Cancelling the second 7 payment on card GC1 directly in SQL tests which sums skip
            // cancelled rows.
            DatabaseFixture.Scalar("update OrderPayment set IsCancel = true where FormCode = " + formCode + " and PaymentSum = 7");

            OrderPayment payment = new OrderPayment { FormCode = formCode };
            // StatPaid counts only payments not cancelled: 100 + 30 + 20 + 15 + 5 = 170.
            // IsUsedCard sums the card types 21 to 24 to 70, and the A, B, B2 and C variants split
            // that into types 21, 22, 23 and 24. GetCanReturnPaid is the non-card part, 170 - 70 =
            // 100.
            Assert.Equal(170m, payment.StatPaid());
            Assert.Equal(70m, payment.IsUsedCard());
            Assert.Equal(30m, payment.IsUsedCardA());
            Assert.Equal(20m, payment.IsUsedCardB());
            Assert.Equal(15m, payment.IsUsedCardB2());
            Assert.Equal(5m, payment.IsUsedCardC());
            Assert.Equal(100m, payment.GetCanReturnPaid(formCode));
            // Five payments are valid because the cancelled one is left out. For card GC1 the
            // valid total is 5, while GetCardAllPay counts the cancelled 7 as well and gives 12.
            Assert.Equal(5, payment.ListValidByFormCode().Rows.Count);
            Assert.Equal(5m, payment.GetCardValidPay(formCode).Select("CardNum = 'GC1'")[0]["PaymentSum"]);
            Assert.Equal(12m, payment.GetCardAllPay(formCode).Select("CardNum = 'GC1'")[0]["PaymentSum"]);
        }

        [Fact]
        public void OrderPaymentPaysAnOrderFromTheCustomersAccount()
        {
            // The order is due 110 and the account holds 80. The first call returns 1 and moves
            // everything it can, leaving balance 0 and paid 80. With an empty account the call
            // returns 0.
            Users user = NewUser();
            long formCode = NewOrder(price: 100m, userId: user.UserID);
            Bank bank = new Bank { UserID = user.UserID };
            bank.SetUserMoney(80m, "tester", "", "充值");
            decimal balance, paid;
            OrderPayment payment = new OrderPayment();
            Assert.Equal(1, payment.PayByUserAccount(formCode, "客户", out balance, out paid));
            Assert.Equal(0m, balance);
            Assert.Equal(80m, paid);
            Assert.Equal(0m, bank.GetUserMoney());
            Assert.Equal(0, payment.PayByUserAccount(formCode, "客户", out balance, out paid));
            Assert.Equal("账户余额", new OrderPayment { FormCode = formCode }.ListByFormCode()[0].PaymentType);

            // After a further 50 deposit only the remaining 30 is taken, so 20 stays in the
            // account and paid reaches 110. A fully paid order and an unknown order both return
            // -1.
            bank.SetUserMoney(50m, "tester", "", "充值");
            Assert.Equal(1, payment.PayByUserAccount(formCode, "客户", out balance, out paid));
            Assert.Equal(20m, balance);
            Assert.Equal(110m, paid);
            Assert.Equal(-1, payment.PayByUserAccount(formCode, "客户", out balance, out paid));
            Assert.Equal(-1, payment.PayByUserAccount(-1, "客户", out balance, out paid));
        }

        [Fact]
        public void OrderSnapshotConverterTurnsAnOrderIntoItsSnapshot()
        {
            // UserLevel 2 is expected to appear as buyer level "Gold" and WebSourceUserName as the
            // medium id. The last constructor argument, 20, is what comes back as the item's
            // PointsEarned, and IsLargess comes back as IsPresent.
            OrderInfo order = new OrderInfo { Id = 8001, OrderType = OrderType.OrdinaryOrder, UserLevel = 2, WebSourceUserName = "media-7", TotalSum = 259m };
            order.SumInfo.Freight = 10m;
            OrderDetailInfo line = new OrderDetailInfo(8001, "P100", "衬衫", "件", 2, 99m, 5m, "L", "S10", 1, 0, 20) { LineId = 3, ProductId = "100", IsLargess = true };
            line.Promotions.Add(new PromotionInfo { Id = "3001", Name = "满百减十" });
            order.Details.Add(line);
            order.Suits.Add(new OrderSuitInfo { Code = "S10", SuitSerial = 1 });
            order.Promotions.Add(new OrderPromotion { Promotion = new PromotionInfo { Id = "3002", Name = "包邮" } });

            // TimePoint and Status are expected as text; an order with no status set converts to
            // "Confirmed".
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

            // Switching to SwapOrder turns ApplyGenericPromotion off, while OrdinaryOrder above
            // turned it on.
            order.OrderType = OrderType.SwapOrder;
            Assert.False(OrderSnapshotConverter.OrderInfoToSnapshotDTO(order, SnapshotTimePoint.OrderCreated).Snapshot.ApplyGenericPromotion);
        }

        [Fact]
        public void GiftCardInfoListsACustomersCardsAndReturnsMoneyToACard()
        {
            // Card GCR-1 starts with balance 40, so returning 25 leaves 65. The call also writes a
            // GiftCardLog row that carries the remark passed in.
            DatabaseFixture.Scalar("insert into GiftCard(CardID, UserID, CardSum, Balance, NeedSum, EndTime, Status) values('GCR-1', 7101, 100, 40, 0, '2030-01-01', 1), ('GCR-2', 7101, 50, 50, 200, '2031-01-01', 0)");
            GiftCardInfo cards = new GiftCardInfo();
            Assert.True(cards.ReturnBack("GCR-1", 25m, "系统", "10.0.0.1", "订单修改后回充"));

            // The list holds both of the user's cards, whatever their status, ordered by card id,
            // and carries NeedSum through unchanged.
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
            // An empty card id, a zero amount and an unknown card each make ReturnBack return
            // false. A user with no cards gets an empty list, not null.
            Assert.False(cards.ReturnBack("", 10m, "系统", "", ""));
            Assert.False(cards.ReturnBack("GCR-X", 0m, "系统", "", ""));
            Assert.False(cards.ReturnBack("NO-SUCH-CARD", 10m, "系统", "", ""));
            Assert.Empty(cards.GetGiftCardInfoList(-99));
        }

        [Fact]
        public void OrderThirdPartyLogListsTheExpressLogOfAnOrder()
        {
            long formCode = NewOrder();
            // Two express log rows with status ids 1 and 2; ListByFormCode adds a StatusName
            // resolved from each row's StatusID.
            DatabaseFixture.Scalar("insert into OrderThirdPartyLog(FormCode, Operater, IP, LogTxt, StatusID) values(" + formCode + ", '快递员', '10.1.1.1', '已接收', 1), (" + formCode + ", '快递员', '10.1.1.1', '已配送', 2)");
            DataTable logs = new OrderThirdPartylog { FormCode = formCode }.ListByFormCode();
            Assert.Equal(2, logs.Rows.Count);
            Assert.Equal("已配送", logs.Rows[1]["StatusName"]);
        }
            /// <summary>
            /// Unique wraps DatabaseFixture.Unique with length 10; it makes the notice codes,
            /// returns codes, user names and type names that keep tests apart.
            /// </summary>
            private static string Unique(string prefix)
        {
            return DatabaseFixture.Unique(prefix, 10);
        }

        private static RefundLog Log(string text)
        {
            // Every refund log in these tests shares operator and IP, so only LogTxt changes
            // between entries.
            return new RefundLog { Operater = "财务A", LogTxt = text, IP = "10.2.0.1" };
        }

        /// <summary>
        /// Fills every field of a refund. RefundTypeID 2 reads back as EnumRefundType.Bank, and
        /// each call gets a fresh NoticeCode so several refunds can sit on one order.
        /// </summary>
        private static Refund NewRefund(long formCode, decimal sum, string returnsCode = null)
        {
            return new Refund { FormCode = formCode, ReturnsCode = returnsCode, NoticeCode = Unique("N"), RefundTypeID = 2, RefundTime = new DateTime(2026, 12, 1), Refunder = "张三",
                RefundAddr = "朝阳路1号", PostalCode = "100000", InputMan = "cs01", InputManName = "客服甲", GatherSum = sum, Remark = "退货退款", Phone = "010-1234", Mobile = "13800000000",
                UserID = 7301, UserName = "zhangsan", Type = 1, BankName = "工商银行", OpenAccountBank = "朝阳支行", AccountNumber = "6222000011112222" };
        }

        /// <summary>
        /// Reads the refund log rows that match a raw condition, in reader order. The using block
        /// closes the SqlDataReader once the rows are read.
        /// </summary>
        private static List<string> Logs(Refund refund, string condition)
        {
            List<string> logs = new List<string>();
            using (System.Data.SqlClient.SqlDataReader dr = refund.ExportUserLog(condition))
            {
                while (dr.Read())
                {
                    logs.Add((string)dr["LogTxt"]);
                }
            }
            return logs;
        }

        [Fact]
        public void RefundIsCreatedViewedAndEditedWithItsLog()
        {
            long formCode = NewOrder();
            Refund refund = NewRefund(formCode, 50m);
            // Add returns the new RefundID and writes the given log entry, which Logs reads back
            // below.
            int id = refund.Add(Log("创建退款单"));

            Refund read = new Refund { RefundID = id };
            read.View();
            Assert.Equal(formCode, read.FormCode);
            Assert.Equal(EnumRefundType.Bank, read.RefundType);
            Assert.Equal("银行退款", read.RefundTypeName);
            Assert.Equal(50m, read.GatherSum);
            // A new refund starts in status Input, whose name is 录入.
            Assert.Equal(EnumStatus.Input, read.Status);
            Assert.Equal("录入", read.StatusName);
            Assert.Equal("6222000011112222", read.AccountNumber);
            Assert.Equal(new DateTime(2026, 12, 1), read.RefundTime);

            read.GatherSum = 45m;
            read.AbnormityAnswer = "客户同意";
            // Edit saves the changed amount, answer and type (id 4 reads back as NetBank) and
            // appends a second log entry.
            read.RefundTypeID = 4;
            read.Edit(Log("修改退款单"));
            Refund edited = new Refund { RefundID = id };
            edited.View();
            Assert.Equal(45m, edited.GatherSum);
            Assert.Equal("客户同意", edited.AbnormityAnswer);
            Assert.Equal(EnumRefundType.NetBank, edited.RefundType);
            Assert.Equal(new[] { "创建退款单", "修改退款单" }, Logs(edited, "RefundID = " + id));

            // View on an id that matches nothing sets RefundID back to 0, so callers can check
            // that field to see whether the refund was found.
            Refund missing = new Refund { RefundID = int.MaxValue };
            missing.View();
            Assert.Equal(0, missing.RefundID);
        }

        [Fact]
        public void RefundAddWithoutLogUsesTheRefundTypeAndIsDeleted()
        {
            long formCode = NewOrder();
            Refund refund = NewRefund(formCode, 20m);
            // Without a log the type is set through the RefundType enum instead of RefundTypeID,
            // and it reads back as Postoffice.
            refund.RefundType = EnumRefundType.Postoffice;
            int id = refund.Add();
            Assert.Equal(id, refund.GetRefundId(formCode));
            Refund read = new Refund { RefundID = id };
            read.View();
            Assert.Equal("邮局退款", read.RefundTypeName);

            // After Delete, GetRefundId for the order gives 0, its result when an order has no
            // refund.
            read.Delete();
            Assert.Equal(0, refund.GetRefundId(formCode));
        }

        [Fact]
        public void RefundCreateMakesADoneCashRefundForAnOrder()
        {
            long formCode = NewOrder();
            Refund refund = new Refund();
            // A zero amount creates no refund. A positive amount creates a Cash refund that is
            // already Done and has a FinishTime.
            refund.Create(formCode, 0m, "cs01", "客服甲", "客服甲", "10.0.0.1");
            Assert.Equal(0, refund.GetRefundId(formCode));

            refund.Create(formCode, 30m, "cs01", "客服甲", "客服甲", "10.0.0.1");
            Refund read = new Refund { RefundID = refund.GetRefundId(formCode) };
            read.View();
            Assert.Equal(EnumRefundType.Cash, read.RefundType);
            Assert.Equal(EnumStatus.Done, read.Status);
            Assert.Equal("已处理", read.StatusName);
            Assert.Equal(30m, read.GatherSum);
            Assert.NotEqual(DateTime.MinValue, read.FinishTime);
        }

        [Fact]
        public void RefundStatusChangesAndAddsWithoutUnitWorkHoldOnlyWhenTheCallersWorkCompletes()
        {
            long formCode = NewOrder();
            Refund refund = NewRefund(formCode, 10m);
            // The unit of work is disposed without Complete, so both the add and the status change
            // are expected to be discarded and the order has no refund afterwards.
            using (IUnitOfWork work = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                refund.UpdateStatusWithoutUnitWork(refund.AddWithoutUnitWork(Log("创建")), (int)EnumStatus.Done);
            }
            Assert.Equal(0, refund.GetRefundId(formCode));

            // With Complete called before disposal, the same two calls are kept and the refund
            // reads back as Done.
            using (IUnitOfWork work = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                refund.UpdateStatusWithoutUnitWork(refund.AddWithoutUnitWork(Log("创建")), (int)EnumStatus.Done);
                work.Complete();
            }
            Refund read = new Refund { RefundID = refund.GetRefundId(formCode) };
            read.View();
            Assert.Equal(EnumStatus.Done, read.Status);

            // Setting the status back to Input clears FinishTime, which reads back as
            // DateTime.MinValue. The parameterless UpdateStatus uses the instance's RefundID and
            // Status.
            read.UpdateStatus(read.RefundID, (int)EnumStatus.Input);
            read.View();
            Assert.Equal(EnumStatus.Input, read.Status);
            Assert.Equal(DateTime.MinValue, read.FinishTime);
            read.Status = EnumStatus.Cancel;
            read.UpdateStatus();
            read.View();
            Assert.Equal("已取消", read.StatusName);
        }

        [Fact]
        public void RefundFinanceEditCancelsOrCompletesARefund()
        {
            long formCode = NewOrder();
            int cancelled = NewRefund(formCode, 40m).Add(Log("创建"));
            int done = NewRefund(formCode, 60m).Add(Log("创建"));
            Refund refund = new Refund();
            // The first argument chooses the outcome: 1 cancels the refund and keeps the fault
            // description, and 2 completes it and records the handling charge and the bank. Only
            // the completed refund's log is checked, which holds its create entry and the
            // completion entry.
            refund.FinanceEdit(1, cancelled, "账号有误", "退回客服", 0m, 0m, null, Log("取消退款"), 9);
            refund.FinanceEdit(2, done, "", "已核款", 60m, 2.5m, "工行", Log("完成核款"), 9);

            Refund read = new Refund { RefundID = cancelled };
            read.View();
            Assert.Equal(EnumStatus.Cancel, read.Status);
            Assert.Equal("账号有误", read.AbnormityDesc);
            read = new Refund { RefundID = done };
            read.View();
            Assert.Equal(EnumStatus.Done, read.Status);
            Assert.Equal(2.5m, read.HandlingCharge);
            Assert.Equal("工行", read.RefundBank);
            Assert.Equal(new[] { "创建", "完成核款" }, Logs(refund, "RefundID = " + done));
        }

        [Fact]
        public void RefundsArePagedSearchedAndExported()
        {
            long formCode = NewOrder();
            int first = NewRefund(formCode, 10m).Add(Log("创建"));
            NewRefund(formCode, 20m).Add(Log("创建"));
            NewRefund(formCode, 30m).Add(Log("创建"));
            new Refund().UpdateStatus(first, (int)EnumStatus.Done);
            string condition = "FormCode = " + formCode;

            // With 3 refunds and page size 2 there are 2 pages, and page 2 holds one row. The test
            // expects that row to be the first refund, which is also the only one marked Done.
            Refund refund = new Refund { PageInfo = new Selnotec.ERP.Common.Data.PagingInfo { PageSize = 2, PageNo = 2 } };
            DataTable page = refund.PagingByCondition(condition).Tables[0];
            Assert.Equal(3, refund.PageInfo.Records);
            Assert.Equal(2, refund.PageInfo.Pages);
            Assert.Equal(first, page.Rows.Cast<DataRow>().Single()["RefundID"]);

            refund.PageInfo.PageNo = 1;
            // PagingByCondition with status 1 covers the two refunds still in Input, so Records is
            // 2 and TotalGatherSum 20 + 30 = 50. Status 0 applies no status filter, so the total
            // becomes 10 + 20 + 30 = 60.
            Assert.Equal(2, refund.PagingByCondition(1, condition).Tables[0].Rows.Count);
            Assert.Equal(50m, refund.TotalGatherSum);
            Assert.Equal(2, refund.PageInfo.Records);
            refund.PagingByCondition(0, condition);
            Assert.Equal(60m, refund.TotalGatherSum);

            int rows = 0;
            // The reader without a status returns all 3 refunds. With status 2 it returns only the
            // refund marked Done.
            using (System.Data.SqlClient.SqlDataReader dr = refund.GetReaderByCondition(condition)) { while (dr.Read()) rows++; }
            Assert.Equal(3, rows);
            using (System.Data.SqlClient.SqlDataReader dr = refund.GetReaderByCondition(2, condition))
            {
                Assert.True(dr.Read());
                Assert.Equal(first, dr["RefundID"]);
                Assert.False(dr.Read());
            }
            // ExportUser exposes bank name and refund type name columns for the export.
            using (System.Data.SqlClient.SqlDataReader dr = refund.ExportUser(condition))
            {
                Assert.True(dr.Read());
                Assert.Equal("工商银行", dr["BankName"]);
                Assert.Equal("银行退款", dr["RefundTypeName"]);
            }
        }

        /// <summary>
        /// Writes a returns form with raw SQL. A null freight is written as SQL null, which
        /// IsFreightInput treats differently from a stored amount.
        /// </summary>
        private static string NewReturns(long formCode, string noticeCode, decimal? freight, decimal money)
        {
            string code = Unique("R");
            DatabaseFixture.Scalar(string.Format("insert into ReturnsForm(ReturnsCode, FormCode, NoticeCode, TransferPrice, ReturnMoney) values('{0}', {1}, '{2}', {3}, {4})",
                code, formCode, noticeCode, freight.HasValue ? freight.Value.ToString() : "null", money));
            return code;
        }

        [Fact]
        public void RefundsOfReturnsReadTheReturnsFormFreightAndMoney()
        {
            long formCode = NewOrder();
            // FormCode, address, phones and UserID are set on the order because
            // GetRefundInfoByReturnCode is expected to copy them from the order.
            DatabaseFixture.Scalar("update OrderForm set Address = '朝阳路2号', Postalcode = '100020', Phone = '010-5678', MobilePhone = '13900000000', UserID = 7302 where FormCode = " + formCode);
            string notice = Unique("N");
            // Both returns forms share one notice code; GetRefundMoneyByUnit below counts the
            // refunds of both.
            string returns = NewReturns(formCode, notice, 12m, 88m), other = NewReturns(formCode, notice, null, 40m);
            Refund refund = new Refund();
            // IsFreightInput returns false for the form whose freight is stored (12) and true for
            // the one whose freight is null.
            Assert.False(refund.IsFreightInput(returns));
            Assert.True(refund.IsFreightInput(other));
            Assert.Equal(12m, refund.FreightMoney(returns));

            Refund info;
            // These reads run inside a unit of work that is never completed; only reads happen, so
            // nothing depends on it being kept.
            using (IUnitOfWork work = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                info = refund.GetRefundInfoByReturnCode(returns);
                Assert.Equal(12m, refund.FreightMoney(returns));
            }
            Assert.Equal(formCode, info.FormCode);
            Assert.Equal(notice, info.NoticeCode);
            // The info built from the returns form defaults to a cash refund. It takes its amount
            // from ReturnMoney (88), and its mobile and user id from the order.
            Assert.Equal("现金退款", info.RefundTypeName);
            Assert.Equal(88m, info.GatherSum);
            Assert.Equal("13900000000", info.Mobile);
            Assert.Equal(7302, info.UserID);

            Assert.False(refund.IsExistRefund(returns));
            int id = NewRefund(formCode, 88m, returns).Add(Log("创建"));
            NewRefund(formCode, 40m, other).Add(Log("创建"));
            Assert.True(refund.IsExistRefund(returns));
            // GetRefundMoney gives only this returns form's refund, 88. GetRefundMoneyByUnit adds
            // the other form's 40 to reach 128.
            Assert.Equal(88m, refund.GetRefundMoney(returns, formCode));
            Assert.Equal(128m, refund.GetRefundMoneyByUnit(returns, formCode));

            // UpdateRefund sets this returns form's refund to 80, leaves its id in RefundID, and
            // appends the log "更新退款单。".
            refund.UpdateRefund(returns, 80m, "cs02", "客服乙", "客服乙", "10.0.0.2");
            Assert.Equal(80m, refund.GetRefundMoney(returns, formCode));
            Assert.Equal(id, refund.RefundID);
            Assert.Equal(new[] { "创建", "更新退款单。" }, Logs(refund, "ReturnsCode = '" + returns + "'"));
        }

        [Fact]
        public void RefundFreightExportCarriesTheReturnReasons()
        {
            long formCode = NewOrder();
            string returns = NewReturns(formCode, Unique("N"), 15m, 99m);
            // Multiplying the counter by 10 and adding a digit gives three reason ids that no
            // other run of this test in the process reuses.
            string r = (Interlocked.Increment(ref mNextFormCode) * 10).ToString();
            // Product P4 has no reason id, so it contributes nothing to the reason text.
            DatabaseFixture.Scalar("insert into ReturnReason(ReasonID, Reason) values('" + r + "1', '尺寸偏大'), ('" + r + "2', '尺寸偏小'), ('" + r + "3', '颜色不符');"
                + "insert into ReturnsDetail(ReturnsCode, ProductCode, ReasonID) values('" + returns + "', 'P1', '" + r + "1'), ('" + returns + "', 'P2', '" + r + "2'), ('" + returns + "', 'P3', '" + r + "3'), ('" + returns + "', 'P4', null)");
            NewRefund(formCode, 99m, returns).Add(Log("创建"));

            Refund refund = new Refund();
            DataTable dt = refund.GetReaderTransferForExcelByCondition("ReturnsCode = '" + returns + "'");
            Assert.Equal(15m, dt.Rows[0]["TransferPrice"]);
            refund.AddFreightReasonColumn(dt);
            // The expected text joins the reasons with a full-width comma, and the two size
            // reasons appear as one combined entry rather than two separate ones.
            Assert.Equal("尺寸大小，颜色不符", dt.Rows[0]["TransferPriceReason"]);
        }

        [Fact]
        public void PreRefundIsAddedViewedPagedAndTurnedIntoARefund()
        {
            long formCode = NewOrder();
            string returns = Unique("R");
            PreRefund pre = new PreRefund { FormCode = formCode, ReturnsCode = returns, RefundTypeID = 2, Refunder = "李四", GatherSum = 35m, UserID = 7303, UserName = "lisi", BankName = "建设银行" };
            // IsNeedInput is true while no pre-refund exists for the returns code and false once
            // one has been added.
            Assert.True(pre.IsNeedInput(returns));
            int id = pre.Add(Log("下传退款单"));
            Assert.False(pre.IsNeedInput(returns));

            // HandlingCharge is set directly in SQL so the test can check that View reads a field
            // the Add call never wrote.
            DatabaseFixture.Scalar("update PreRefund set HandlingCharge = 1.5 where RefundID = " + id);
            PreRefund read = new PreRefund { RefundID = id };
            read.View();
            Assert.Equal(35m, read.GatherSum);
            Assert.Equal(1.5m, read.HandlingCharge);
            Assert.Equal("银行退款", read.RefundTypeName);
            PreRefund byApplication = new PreRefund();
            byApplication.GetByAplicationId(returns);
            Assert.Equal(id, byApplication.RefundID);
            // An empty or unknown returns code leaves RefundID at 0, even on an instance that a
            // previous call had filled.
            byApplication.GetByAplicationId("");
            Assert.Equal(0, byApplication.RefundID);
            byApplication.GetByAplicationId(Unique("R"));
            Assert.Equal(0, byApplication.RefundID);

            string condition = "FormCode = " + formCode;
            Assert.Single(pre.GetPreRefundsByCondition(condition).Rows);
            pre.PageInfo = new Selnotec.ERP.Common.Data.PagingInfo { PageSize = 10, PageNo = 1 };
            Assert.Single(pre.PagingByCondition(condition).Rows);
            Assert.Equal(1, pre.PageInfo.Records);
            // PagingByCondition1 pages through prePageSize, prePageNo and prePages instead of
            // PageInfo.
            pre.prePageSize = 10;
            pre.prePageNo = 1;
            Assert.Single(pre.PagingByCondition1(condition).Rows);
            Assert.Equal(1, pre.prePages);

            Refund refund = new Refund();
            // It is called twice, yet the refund money stays 35 rather than 70, so a pre-refund
            // turns into at most one refund. The pre-refund itself then reads back as Done.
            refund.CreateRefundByPreRefundId(id.ToString());
            refund.CreateRefundByPreRefundId(id.ToString());
            Assert.True(refund.IsExistRefund(returns));
            Assert.Equal(35m, refund.GetRefundMoney(returns, formCode));
            read.View();
            Assert.Equal(EnumStatus.Done, read.Status);

            int cancelled = new PreRefund { FormCode = formCode, ReturnsCode = Unique("R"), RefundTypeID = 1, GatherSum = 5m }.Add(Log("下传退款单"));
            // UpdatePreRefundStatusCancel takes the id as a string and marks that pre-refund
            // Cancel.
            pre.UpdatePreRefundStatusCancel(cancelled.ToString());
            read = new PreRefund { RefundID = cancelled };
            read.View();
            Assert.Equal(EnumStatus.Cancel, read.Status);
        }

        [Fact]
        public void PhoneLogTypesFormATreeThatIsEditedListedAndSearched()
        {
            // A unique name means Search matches only this test's parent and child.
            string name = Unique("咨询");
            PhoneLogType parent = new PhoneLogType { TypeName = name, Desp = "客户咨询" };
            // Add fills TypeID on the instance, which is then used as the child's ParentID.
            parent.Add();
            PhoneLogType child = new PhoneLogType { TypeName = name + "-尺码", Desp = "尺码咨询", ParentID = parent.TypeID };
            child.Add();
            PhoneLogType other = new PhoneLogType { TypeName = Unique("投诉") };
            other.Add();

            child.TypeName = name + "-尺寸";
            // Rename changes only the name and EditDesp only the description; GetDesp reloads the
            // description into an instance whose Desp was cleared.
            child.Rename();
            child.Desp = "尺寸咨询";
            child.EditDesp();
            PhoneLogType read = new PhoneLogType { TypeID = child.TypeID };
            read.View();
            Assert.Equal(name + "-尺寸", read.TypeName);
            Assert.Equal(parent.TypeID, read.ParentID);
            read.Desp = null;
            read.GetDesp();
            Assert.Equal("尺寸咨询", read.Desp);

            // Search matches on part of the name, so it returns both the parent and the child.
            Assert.Equal(2, parent.Search(name).Rows.Count);
            other.TypeName = other.TypeName + "已停用";
            other.IsExpire = true;
            // Edit saves the new name and the expired flag. The type still appears in ListAll but
            // is left out of ListValid.
            other.Edit();
            Assert.Contains(parent.ListAll().Rows.Cast<DataRow>(), r => (string)r["TypeName"] == other.TypeName);
            Assert.DoesNotContain(parent.ListValid().Rows.Cast<DataRow>(), r => (int)r["TypeID"] == other.TypeID);
            DataTable withHeader = parent.ListAllWithHeader();
            // ListAllWithHeader puts a placeholder row before the real types.
            Assert.Equal("请选择电话类型...", withHeader.Rows[0]["TypeName"]);

            // Del refuses while the parent still has a child. Once Move hangs the child under the
            // other type, Del succeeds and the child reports the new ParentID.
            Assert.False(parent.Del());
            child.ParentID = other.TypeID;
            child.Move();
            Assert.True(parent.Del());
            Assert.Equal(other.TypeID, parent.Search(name + "-尺寸").Rows[0]["ParentID"]);
        }

        private static Users NewUser()
        {
            // Add returns an empty string on success, which the assertion uses as the success
            // check.
            Users user = new Users { UserName = Unique("r"), UserPwd = "secret1", Email = "" };
            Assert.Equal("", user.Add());
            return user;
        }

        private static void OpenTransferAccount(Users user, decimal balance)
        {
            // A transfer account is saved under the user id as a string, the same key
            // TransferBalance reads it back by.
            ServiceLocator.GetService<IAccountRepos>().SaveOrCreate(new TransferAccount { UserId = user.UserID.ToString(), Balance = balance });
        }

        private static decimal TransferBalance(Users user)
        {
            return ServiceLocator.GetService<IAccountRepos>().GetByUserId<TransferAccount>(user.UserID.ToString()).Balance;
        }

        [Fact]
        public void RefundFormTakesTheMoneyFromTheTransferAccount()
        {
            Users user = NewUser();
            OpenTransferAccount(user, 100m);
            long formCode = NewOrder(userId: user.UserID);
            Refund refund = NewRefund(formCode, 60m);
            refund.RefundTypeName = "银行退款";
            // With the last argument false, a refund form is created and its amount of 60 is taken
            // from the transfer account, leaving 40. The account log remark includes the new
            // refund id and the RefundTypeName set just above.
            refund.CreateRefundForm(user, 60m, Log("创建退款单"), "客户", "10.3.0.1", false);

            Assert.True(refund.RefundID > 0);
            Assert.Equal(refund.RefundID, refund.GetRefundId(formCode));
            Assert.Equal(40m, TransferBalance(user));
            Assert.Equal("退款编号：" + refund.RefundID + " 退款方式:银行退款",
                DatabaseFixture.Scalar("select l.Remark from AccountLog l join Account a on a.AccountID = l.AccountID where a.UserID = '" + user.UserID + "'"));
        }

        [Fact]
        public void RefundToTheVirtualAccountMovesTheMoneyToTheCustomersBalance()
        {
            Users user = NewUser();
            OpenTransferAccount(user, 100m);
            long formCode = NewOrder(userId: user.UserID);
            Refund refund = NewRefund(formCode, 25m);
            // With the last argument true, no refund form is kept and the 25 moves from the
            // transfer account (leaving 75) into the customer's Bank balance.
            refund.CreateRefundForm(user, 25m, Log("退虚拟账户"), "客户", "10.3.0.1", true);

            Assert.Equal(0, refund.GetRefundId(formCode));
            Assert.Equal(75m, TransferBalance(user));
            Assert.Equal(25m, new Bank { UserID = user.UserID }.GetUserMoney());
        }

        [Fact]
        public void RefundFormIsUndoneWhenTheTransferAccountIsMissingOrShort()
        {
            Users user = NewUser();
            long formCode = NewOrder(userId: user.UserID);
            // With no transfer account the call throws a plain Exception with the message 账户不存在。
            // and leaves no refund for the order.
            Exception missing = Assert.Throws<Exception>(() => NewRefund(formCode, 10m).CreateRefundForm(user, 10m, Log("创建"), "客户", "", false));
            Assert.Equal("账户不存在。", missing.Message);
            Assert.Equal(0, new Refund().GetRefundId(formCode));

            OpenTransferAccount(user, 5m);
            // A balance of 5 cannot cover 10, so the call throws InvalidOperationException and the
            // refund, the Bank balance and the transfer balance all stay as they were.
            Assert.Throws<InvalidOperationException>(() => NewRefund(formCode, 10m).CreateRefundForm(user, 10m, Log("创建"), "客户", "", true));
            Assert.Equal(0m, new Bank { UserID = user.UserID }.GetUserMoney());
            Assert.Equal(0, new Refund().GetRefundId(formCode));
            Assert.Equal(5m, TransferBalance(user));
        }
    }
}
