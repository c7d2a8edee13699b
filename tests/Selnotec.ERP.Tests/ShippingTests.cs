/*
 * Exercises the shipping side of the ERP against a live database: send forms built from orders,
 * change and addition shipments, out-stock batches, delivery men and results, station reports,
 * parcels, warehouse choice, redeploys, on-time rates and order batches. Each test seeds rows with
 * raw SQL or with helper builders (NewOrder, NewSend, NewNotice, AreaWithStock, SentForStation,
 * Batch), drives the business classes, then reads results back through the same classes or through
 * scalar SQL via Q. Helpers share the static counter mSeq, so form codes stay distinct between
 * tests. Expected values are derived from the fixed numbers that the helpers insert.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.ERP.BLL.Delivery;
using Selnotec.ERP.BLL.Logistics;
using Selnotec.ERP.BLL.Order;
using Selnotec.ERP.BLL.Stock.Voucher;
using Selnotec.ERP.Common.Data;
using Selnotec.ERP.Model.Order;
using Selnotec.Services.Delivery.DTO;
using Xunit;
using static Selnotec.ERP.Tests.DatabaseFixture;

namespace Selnotec.ERP.Tests
{
    /// <summary>
    /// The xUnit collection name puts every test here in one non-parallel group with the other "db"
    /// classes, so they share one database fixture and do not run concurrently against it; several
    /// asserts rely on rows other tests may also have left, and are scoped by unique house or
    /// company codes for that reason.
    /// </summary>
    [Collection("db")]
    public class ShippingTests
    {
        /// <summary>
        /// Incremented only through Interlocked.Increment, so each NewOrder or OnTimeRates call
        /// gets a fresh suffix even if helpers run concurrently; the base number added to it keeps
        /// generated form codes in a range of their own.
        /// </summary>
        private static int mSeq;
        // 数据库时间 (时区与本机无关)
        private static DateTime Now
        {
            get { return (DateTime)Q("select localtimestamp"); }
        }

        private static DateTime Today
        {
            get { return Now.Date; }
        }

        private static List<string> Column(DataTable dt, string column)
        {
            // Convert.ToString turns DBNull into an empty string, which is why asserts such as the
            // deliver report expect "" for a form that never had a deliver man.
            return dt.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[column])).ToList();
        }

        private static object Q(string sql)
        {
            return DatabaseFixture.Scalar(sql);
        }

        private static List<string> Codes(DataTable dt)
        {
            return Column(dt, "SendCode");
        }

        /// <summary>
        /// 一张两行 (一行属套装) 的订单
        /// </summary>
        private static long NewOrder(string house = "0101", int status = 1, string product = "SKU-A")
        {
            // Form code is the base plus the next counter value, for example 77000000000 + 5 =
            // 77000000005 on the fifth call in a run.
            long formCode = 77000000000L + System.Threading.Interlocked.Increment(ref mSeq);
            // Seeds one order with Price 200, TransferPrice 10 and PaidPrice 50, plus two lines:
            // the given product at 2 × 50 outside any suit (SuitCode '0') and SKU-B at 1 × 100 in
            // suit ST1 on row 2, with a matching OrderSuit row. Later asserts lean on these
            // numbers: 3 products per order, 400 for two orders, 160 = 200 + 10 − 50 still to
            // collect.
            Q("insert into OrderForm(FormCode, UserID, Addressee, City, Area, Address, Price, TransferPrice, PaidPrice, Status, HouseCode, TransferID, PaymentTypeID)"
                + " values(" + formCode + ", 501, '张三', '北京', '朝阳', '建国路', 200, 10, 50, " + status + ", '" + house + "', '1', '1');"
                + " insert into OrderDetail(FormCode, ProductCode, ProductName, Unit, Size, OrderAmount, SellPrice, SuitCode, SuitRowNo) values"
                + " (" + formCode + ", '" + product + "', 'T恤', '件', 'M', 2, 50, '0', 1), (" + formCode + ", 'SKU-B', '裤子', '条', 'L', 1, 100, 'ST1', 2);"
                + " insert into OrderSuit(FormCode, SuitRowNo, SuitCode, SuitName, VPrice, Price) values(" + formCode + ", 2, 'ST1', '夏装', 120, 100)");
            return formCode;
        }

        private static SendForm NewSend(long formCode, string outStockCode = null)
        {
            // AddByOrderForm copies the order identified by FormCode into a new send form;
            // OutStockCode is set first so that, when given, it is stored with the form.
            SendForm send = new SendForm { FormCode = formCode, OutStockCode = outStockCode };
            send.AddByOrderForm();
            return send;
        }

        /// <summary>
        /// Builds an untyped DataTable whose columns default to string, so the ints in each row
        /// array are stored as text; AddDetail and AddSuit receive it in the same shape as rows
        /// read from the database.
        /// </summary>
        private static DataTable Table(string columns, params object[][] rows)
        {
            DataTable dt = new DataTable();
            foreach (string c in columns.Split(','))
            {
                dt.Columns.Add(c);
            }
            foreach (object[] row in rows)
            {
                dt.Rows.Add(row);
            }
            return dt;
        }

        /// <summary>
        /// Column order must match the object arrays passed to Table for send form lines: product,
        /// name, unit, size, amount, price, suit code, suit row number.
        /// </summary>
        private const string LineColumns = "ProductCode,ProductName,Unit,Size,OrderAmount,SellPrice,SuitCode,SuitRowNo";

        private static SendForm Viewed(string sendCode)
        {
            // View loads the stored form by SendCode into a fresh object, so asserts see what was
            // persisted rather than the state of the instance that wrote it.
            SendForm send = new SendForm { SendCode = sendCode };
            send.View();
            return send;
        }

        private static string NewNotice(long formCode, string house, string city, string area)
        {
            string notice = Unique("TZ");
            // Notice is inserted with Status 0 and the same user id 501 that NewOrder uses;
            // AddChangeOut takes its address and order link from this row.
            Q("insert into Notice(NoticeCode, FormCode, UserID, HouseCode, City, Area, Status) values('" + notice + "', " + formCode + ", 501, '" + house + "', '" + city + "', '" + area + "', 0)");
            return notice;
        }

        private static int NewExpress(string name)
        {
            // The RETURNING clause hands back the generated id in the same statement, so the
            // caller gets the new company id without a second query.
            return Convert.ToInt32(Q("insert into ExpressCompany(CompanyName) values('" + name + "') returning ExpressCompanyID"));
        }

        [Fact]
        public void SendFormIsMadeFromAnOrderAndViewed()
        {
            long formCode = NewOrder();
            SendForm send = NewSend(formCode);

            // The read-back form must carry the order's form code and addressee, the default
            // transfer way, and an empty SendTime because nothing has been shipped yet.
            SendForm read = Viewed(send.SendCode);
            Assert.Equal(formCode, read.FormCode);
            Assert.Equal("张三", read.Addressee);
            Assert.Equal("普通快递", read.TransferWay);
            Assert.Equal("", read.SendTime);

            // Looks the same form up from the order side; with SendTypeEnum set to order,
            // ViewByOrderNo fills SendCode from FormCode.
            SendForm byOrder = new SendForm { FormCode = formCode, SendTypeEnum = SendForm.EnumSendType.order };
            byOrder.ViewByOrderNo();
            Assert.Equal(send.SendCode, byOrder.SendCode);
            Assert.Single(new SendForm { FormCode = formCode }.GetAllSend().Tables[0].Rows);
            // Assert.Throws matches the exact type, so GetAllSend without a FormCode must throw a
            // plain Exception rather than a subclass.
            Assert.Throws<Exception>(() => new SendForm().GetAllSend());
        }

        [Fact]
        public void SendFormInAUnitOfWorkNeedsComplete()
        {
            long formCode = NewOrder();
            IUnitOfWorkFactory factory = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory");
            SendForm dropped = new SendForm { FormCode = formCode };
            // This unit of work is disposed without Complete, so the send form it inserted is
            // expected to be rolled back even though AddByOrderFormUnitwork reported 1 row.
            using (factory.GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                Assert.Equal(1, dropped.AddByOrderFormUnitwork());
            }
            SendForm kept = new SendForm { FormCode = formCode };
            using (IUnitOfWork work = factory.GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                Assert.Equal(1, kept.AddByOrderFormUnitwork());
                // Only this scope commits; the final assert shows GetAllSend returns just the kept
                // form's code, proving the dropped one never reached the table.
                work.Complete();
            }
            Assert.Equal(new[] { kept.SendCode }, Codes(new SendForm { FormCode = formCode }.GetAllSend().Tables[0]));
        }

        [Fact]
        public void SendFormLinesAndSuitsAreReplaced()
        {
            SendForm send = NewSend(NewOrder());
            // ClearDetail removes the lines copied from the order, so GetStatDetail starts from
            // zero rows before the replacement lines go in.
            send.ClearDetail();
            Assert.Empty(send.GetStatDetail().Rows);

            // Two lines of the same product, 3 outside a suit and 1 inside suit ST9; GetStatDetail
            // merges them into one row with Amount 3 + 1 = 4, returned as a long.
            send.AddDetail(Table(LineColumns, new object[] { "SKU-C", "外套", "件", "XL", 3, 300, "0", 1 }, new object[] { "SKU-C", "外套", "件", "XL", 1, 300, "ST9", 2 }), false);
            send.AddSuit(Table("SuitRowNo,SuitCode,SuitName,VPrice,Price", new object[] { 2, "ST9", "冬装", 400, 350 }));

            DataRow row = send.GetStatDetail().Rows.Cast<DataRow>().Single();
            Assert.Equal(4L, row["Amount"]);
            Assert.Equal("冬装", Q("select SuitName from SendSuit where SendCode = '" + send.SendCode + "'"));
            Assert.Throws<Exception>(() => new SendForm().ClearDetail());
        }

        [Fact]
        public void ChangeOutIsPaidRefundedAndSent()
        {
            long formCode = NewOrder("0201");
            SendForm change = new SendForm();
            // Change shipment for a notice in house 0201 with price 100, paid 0 and transfer fee
            // 10, so 100 + 10 − 0 = 110 is reported as unpaid and the status starts as unpay.
            change.AddChangeOut(NewNotice(formCode, "0201", "武汉", "洪山"), "0201", 100, 0, 10, "1", "3", "027-1", "139", "工作日", true, "换大码", "李四", "珞喻路", 0);
            SendForm read = Viewed(change.SendCode);
            Assert.Equal("武汉", read.City);
            Assert.Equal((int)SendForm.ChangeSendStatus.unpay, read.Status);
            Assert.Equal(110m, Convert.ToDecimal(change.GetChangeUnpay(formCode).Rows[0]["Unpay"]));

            // Paying 120 covers the 110 owed, so the unpaid list becomes empty, status moves to
            // picking and the form appears in the house's to-send list, with 10 overpaid.
            change.PayForChange("3", "工行", 120, "6222", "cashier", "10.0.0.1");
            Assert.Empty(change.GetChangeUnpay(formCode).Rows);
            change.GetStatus();
            Assert.Equal((int)SendForm.ChangeSendStatus.picking, change.Status);
            Assert.Contains(change.SendCode, Codes(change.ListChangeToSend("HouseCode = '0201'").Tables[0]));

            // Refunding 20 is refused because only 120 − 110 = 10 was overpaid; refunding exactly
            // 10 succeeds and brings PayedPrice back to 110.
            Assert.False(change.GetBackForChange(20, "退多付", "cashier", "10.0.0.1"));
            Assert.True(change.GetBackForChange(10, "退多付", "cashier", "10.0.0.1"));
            Assert.Equal(110m, Viewed(change.SendCode).PayedPrice);

            // New lines are added after payment; GetLatestChangeOut for the order returns the
            // single SKU-X line, and SendChangeOut needs an OutStockCode before it marks the form
            // sent and fills SendTime.
            change.AddDetail(Table(LineColumns, new object[] { "SKU-X", "衬衫", "件", "L", 1, 80, "0", 1 }), false);
            Assert.Equal(new[] { "SKU-X" }, Column(change.GetLatestChangeOut(formCode), "ProductCode"));
            change.OutStockCode = "CK-CHANGE";
            Assert.Equal(1, change.SendChangeOut());
            Assert.NotEqual("", Viewed(change.SendCode).SendTime);
        }

        [Fact]
        public void SendFormIsEditedCancelledOrAppended()
        {
            SendForm send = NewSend(NewOrder());
            // Cost can be charged while the form is unsent; after SetSentStatus the same check
            // returns false.
            Assert.True(send.CanCostForOrder());
            // Edit rewrites price and address fields; the read-back Price of 150 shows the change
            // was stored.
            send.Edit(150, 150, 5, "2", "3", "021-9", "137", "周末", true, "改地址", "王五", "南京路", "200001", 12);
            Assert.Equal(150m, Viewed(send.SendCode).Price);

            send.SetSentStatus();
            send.GetStatus();
            Assert.Equal((int)SendForm.SendStatus.sent, send.Status);
            Assert.False(send.CanCostForOrder());
            // CancelOut appends its reason to the remark, hence EndsWith instead of an exact
            // match.
            send.CancelOut("客户拒收");
            Assert.EndsWith("客户拒收", Viewed(send.SendCode).Remark);

            SendForm append = new SendForm();
            // An addition shipment for a fresh order starts in the picking state of
            // AppenSendStatus.
            append.AddAdditionOut(NewOrder(), 8, "1", "010-2", "136", "随时", false, "补发袜子", "赵六", "西单", "100032");
            Assert.Equal((int)SendForm.AppenSendStatus.picking, Viewed(append.SendCode).Status);

            // SendAppend throws while OutStockCode is unset; once it is set it updates one row and
            // moves the form to sent.
            Assert.Throws<Exception>(() => append.SendAppend());
            append.OutStockCode = "CK-APPEND";
            Assert.Equal(1, append.SendAppend());
            Assert.Equal((int)SendForm.AppenSendStatus.sent, Viewed(append.SendCode).Status);
        }

        [Fact]
        public void OutStockIsAddedSearchedAndCancelled()
        {
            // A unique house code scopes the search, paging and statistics below to rows made by
            // this test.
            string house = Unique("H", 5);
            // OutTypeSet change is stored as OutType 1, which the Search assert reads back as a
            // byte.
            OutStock outStock = new OutStock { Housecode = house, ExpressCompanyID = 1, InputMan = "picker", OutTypeSet = OutStock.OutStockTypeEnum.change };
            outStock.Add();

            long formCode = NewOrder(house);
            SendForm send = NewSend(formCode);
            send.OutStockCode = outStock.OutStockCode;
            // Links the order's send forms to this out-stock code; afterwards GetSendCode resolves
            // the same send code from the out-stock code and form code pair.
            send.SetOutStockByOrderForm(formCode.ToString());
            Assert.Equal(send.SendCode, SendForm.GetSendCode(outStock.OutStockCode, formCode));
            Assert.Equal(new[] { send.SendCode }, Codes(outStock.GetSendForm()));
            Assert.Equal(new[] { formCode.ToString() }, Column(send.ListByOutStockCode(), "FormCode"));
            // Without an OutStockCode the link call throws a plain Exception.
            Assert.Throws<Exception>(() => new SendForm().SetOutStockByOrderForm("1"));

            DataRow found = outStock.Search("HouseCode = '" + house + "'").Tables[0].Rows.Cast<DataRow>().Single();
            Assert.Equal((byte)1, found["OutType"]);
            outStock.PageInfo = new PagingInfo { PageSize = 10, PageNo = 1 };
            outStock.SearchByPage("HouseCode = '" + house + "'");
            Assert.Equal(1, outStock.PageInfo.Records);

            int orders, products;
            // One order with lines of 2 and 1 gives orders 1 and products 3 for today's window;
            // after Cancel the same window counts 0 orders.
            outStock.StatOrdersAndProducts(house, Today, Today.AddDays(1), out orders, out products);
            Assert.Equal(1, orders);
            Assert.Equal(3, products);
            outStock.Cancel();
            outStock.StatOrdersAndProducts(house, Today, Today.AddDays(1), out orders, out products);
            Assert.Equal(0, orders);
            // Batch pick codes are built from "JH" followed by the house code.
            Assert.StartsWith("JH" + house, outStock.GetBatchPickCode(house));
        }

        [Fact]
        public void DeliverManAndResultAreSet()
        {
            long formCode = NewOrder();
            SendForm send = NewSend(formCode);
            send.DeliverMan = "快递员甲";
            send.UpdateDeliverMan();
            // GetDeliverManInfo takes a comma-separated list of form codes; the -1 entry matches
            // nothing, so exactly one row comes back.
            DataRow info = send.GetDeliverManInfo(formCode + ", -1").Rows.Cast<DataRow>().Single();
            Assert.Equal("快递员甲", info["DeliverMan"]);

            send.DistributeStatus = (int)SendForm.DeliverStatus.refuse;
            send.DistributeRemark = "不要了";
            // Setting the refuse result updates one row and writes a send log whose text is the
            // last argument, read back as the first log row.
            Assert.Equal(1, send.UpdateDistributeStatus("station", "10.0.0.2", "客户拒收"));
            DataTable logs = new SendLog { SendCode = send.SendCode }.GetBySendCode();
            Assert.Equal("客户拒收", logs.Rows[0]["LogTxt"]);

            // After CancelDeliverMan the column is DBNull again, checked with the raw row rather
            // than through Column.
            send.CancelDeliverMan();
            info = send.GetDeliverManInfo(formCode.ToString()).Rows[0];
            Assert.Equal(DBNull.Value, info["DeliverMan"]);
        }

        [Fact]
        public void ChangesAreListedForDistribution()
        {
            string house = Unique("D", 5);
            int express = NewExpress("顺丰");
            SendForm change = new SendForm();
            // The notice is tied to form code 1 and no order row is needed; price 50 fully paid
            // with no transfer fee.
            change.AddChangeOut(NewNotice(1, house, "广州", "天河"), house, 50, 50, 0, "1", "3", "", "", "", false, "", "孙七", "体育西路", 0);

            SendForm list = new SendForm { PageInfo = new PagingInfo { PageSize = 10, PageNo = 1 } };
            // Window runs from one hour before to one hour after the database time, so the form
            // created just now falls inside it.
            DateTime to = Now.AddHours(1), from = to.AddHours(-2);
            Assert.Equal(new[] { change.SendCode }, Codes(list.GetChangeForDistribute(house, "天河", "", "", from, to, 2, false)));
            // With from equal to to, the window is empty and nothing is listed even though the
            // city matches.
            Assert.Empty(list.GetChangeForDistribute(house, "", "广州", "", to, to, 2, false).Rows);

            // After the express company is set, listing with the final flag true returns the
            // joined company name.
            change.UpdateExpressCompany(new ArrayList { change.SendCode }, express);
            Assert.Equal("顺丰", list.GetChangeForDistribute(house, "", "广州", "", from, to, 0, true).Rows[0]["CompanyName"]);
        }

        /// <summary>
        /// Makes three sent forms for one express company: form 0 gets a deliver man only, form 1
        /// gets the same deliver man plus distribute status 3, form 2 has neither. Paging and
        /// report tests tell the three apart by these differences.
        /// </summary>
        private static string[] SentForStation(int express)
        {
            string[] codes = new string[3];
            for (int i = 0; i < 3; i++)
            {
                SendForm send = NewSend(NewOrder());
                send.UpdateExpressCompany(new ArrayList { send.SendCode }, express);
                send.SetSentStatus();
                codes[i] = send.SendCode;
            }
            new SendForm { SendCode = codes[0], DeliverMan = "甲" }.UpdateDeliverMan();
            new SendForm { SendCode = codes[1], DeliverMan = "甲" }.UpdateDeliverMan();
            new SendForm { SendCode = codes[1], DistributeStatus = 3 }.UpdateDistributeStatus("甲", "", "签收");
            return codes;
        }

        [Fact]
        public void SentFormsArePagedByStation()
        {
            int express = NewExpress(Unique("圆通"));
            string[] codes = SentForStation(express);
            DateTime begin = Today, end = Today.AddDays(1);
            SendForm list = new SendForm { PageInfo = new PagingInfo { PageSize = 2, PageNo = 1 } };

            // Page size 2 but one row each: only form 2, with no deliver man, waits for
            // allocation; only form 0 is allocated to that deliver man without a result.
            Assert.Equal(new[] { codes[2] }, Codes(list.PagingForAllocate(begin, end, express)));
            Assert.Equal(new[] { codes[0] }, Codes(list.PagingAllocated(begin, end, express, "甲")));
            // Form 1, whose status was set to 3, is the one listed under success; form 2 is the
            // one listed as undistributed.
            Assert.Equal(new[] { codes[1] }, Codes(list.PagingForGathering(begin, end, express, SendForm.DeliverStatus.success, "")));
            Assert.Equal(new[] { codes[2] }, Codes(list.PagingForGathering(begin, end, express, SendForm.DeliverStatus.undistributed, "")));

            // Moves the send time of forms 0 and 1 five days back so they fall in the expired
            // range; with page size 1 only form 0 comes back on page 1.
            Q("update SendForm set SendTime = localtimestamp - interval '5 days' where SendCode in ('" + codes[0] + "', '" + codes[1] + "')");
            list.PageInfo.PageSize = 1;
            Assert.Equal(new[] { codes[0] }, Codes(list.PagingExpireOrders(begin.AddDays(-10), end, express)));
        }

        [Fact]
        public void StationReportsSumSentForms()
        {
            int express = NewExpress(Unique("中通"));
            string[] codes = SentForStation(express);
            DateTime begin = Today, end = Today.AddDays(1);
            SendForm report = new SendForm();

            DataRow gathered = report.GetGathered(begin, end, express).Rows.Cast<DataRow>().Single();
            // Only form 1 has a result, and 160 equals one order's 200 plus 10 transfer less 50
            // already paid.
            Assert.Equal(160m, gathered["Gathered"]);
            Assert.Equal(new[] { codes[1] }, Codes(report.GetForFinancy(begin, end, express, SendForm.DeliverStatus.success)));

            DataTable deliver = report.GetDeliverReport(begin, end, express, SendForm.EnumSendType.order);
            // Rows come back with the unassigned form first; statuses 0, 1 and 3 line up with
            // forms 2, 0 and 1.
            Assert.Equal(new[] { "", "甲", "甲" }, Column(deliver, "DeliverMan"));
            Assert.Equal(new[] { "0", "1", "3" }, Column(deliver, "DistributeStatus"));
        }

        [Fact]
        public void SendFormsAndLinesAreSearched()
        {
            string house = Unique("S", 5);
            long formCode = NewOrder(house);
            SendForm first = NewSend(formCode);
            // Two forms for one order; only the second is sent, which ListDetailByCondition with
            // the sent flag uses to return just that form.
            SendForm second = NewSend(formCode);
            second.SetSentStatus();
            SendForm search = new SendForm { FormCode = formCode, PageInfo = new PagingInfo { PageSize = 1, PageNo = 2 } };

            // Page 2 of size 1 holds the first form, so the later form is listed ahead of it.
            Assert.Equal(new[] { first.SendCode }, Codes(search.SearchByPage("HouseCode = '" + house + "'").Tables[0]));
            Assert.Equal(2, search.Search("FormCode = " + formCode).Tables[0].Rows.Count);
            Assert.Equal(2, search.GetCountByFormCode("FormCode = " + formCode));
            Assert.Equal(new[] { "SKU-A", "SKU-B" }, Column(search.GetCodeByFormCode().Tables[0], "ProductCode"));
            Assert.Equal(2, Codes(search.GetOrdersInfoBySendCodeArray(new ArrayList { first.SendCode, second.SendCode })).Count);
            // An empty code list gives null rather than an empty table.
            Assert.Null(search.GetOrdersInfoBySendCodeArray(new ArrayList()));

            // Row 0 sums SKU-A's quantity 2 over both forms to 4, returned as a long.
            Assert.Equal(4L, search.StatDetailBySendCodeArray(new ArrayList { first.SendCode, second.SendCode }).Rows[0]["Amount"]);
            Assert.Equal(new[] { second.SendCode }, Codes(search.ListDetailByCondition("SKU-A", true, Today, Today.AddDays(1), house)));
            // A same-day range with the flag false still returns 4 rows: two lines for each of the
            // two forms.
            Assert.Equal(4, search.ListDetailByCondition("SKU", false, Today, Today, house).Rows.Count);
            Assert.Equal(new[] { "SKU-A", "SKU-B" }, Column(search.GetAllSendForReturn().Tables[0], "ProductCode"));
        }

        [Fact]
        public void SendLogIsAddedAndRead()
        {
            string sendCode = Unique("FH");
            // The second log sets TypeEnum to the distribute-result type; both are read back in
            // insertion order by send code.
            new SendLog { FormCode = 1, SendCode = sendCode, Operater = "op", IP = "1.1.1.1", LogTxt = "出库" }.Add();
            new SendLog { FormCode = 1, SendCode = sendCode, Operater = "op", IP = "1.1.1.1", LogTxt = "签收", TypeEnum = SendLog.LogType.distributeResult }.Add();
            DataTable logs = new SendLog { SendCode = sendCode }.GetBySendCode();
            Assert.Equal(new[] { "出库", "签收" }, Column(logs, "LogTxt"));
            // Reading logs without a SendCode throws a plain Exception.
            Assert.Throws<Exception>(() => new SendLog().GetBySendCode());
        }

        [Fact]
        public void RecordingsAreAddedAndListed()
        {
            long formCode = NewOrder();
            Records record = new Records { CsNo = "CS01", Direction = "in", PhoneNumber = "138", RecordPath = @"\\rec\1.wav" };
            // The record is added before it has a form code and Edit attaches one; List then finds
            // it both by that form code and by 501, the user id NewOrder stores.
            record.Add();
            record.FormCode = formCode;
            record.Edit();
            Assert.Equal(@"\\rec\1.wav", record.List(formCode).Tables[0].Rows[0]["RecordPath"]);
            Assert.Contains(record.RecordID.ToString(), Column(record.List(501).Tables[0], "RecordID"));

        }

        [Fact]
        public void SalesPromotionRulesAreChecked()
        {
            // Seeds a web category row so IsClothesInWebCategory at the end has a match.
            Q("insert into WebCategoryClothes values (12, 'C001')");
            SalesPromotion promotion = new SalesPromotion();
            // These checks depend only on the given day or on fixed codes, before any
            // SalesPromotion rows exist.
            Assert.False(promotion.IsPoloOver(new DateTime(2026, 3, 1)));
            Assert.True(promotion.IsPoloOver(new DateTime(2026, 7, 1)));
            Assert.True(promotion.Is0825Code1("1M01001"));
            Assert.True(promotion.Is0825Code2("1M02001"));
            Assert.Equal(new[] { "1T11160", "1T11161" }, promotion.GetTenpayProducts());
            Assert.Equal(new[] { "1P04080" }, Column(promotion.GetCodes_0408(new DateTime(2026, 4, 8)), "ProductCode"));
            // Seeds promotion windows and products; each Is…Over pair below uses one day inside a
            // window and one after its end, expecting false then true.
            Q("insert into SalesPromotion values ('0806', '单耳帽', '2026-08-06', '2026-08-20'), ('0808', '醒目包', '2026-08-08', '2026-08-31'), ('199Add1', '换购', '2026-01-01', '2026-02-01'),"
                + " ('0506', '五月', '2026-05-01', '2026-05-31'), ('0727', '七月', '2026-07-27', '2026-08-10'), ('Choice', '五折', '2000-01-01', '2099-12-31');"
                + " insert into SalesPromotionProduct values ('0506', '1P05060', 1, 20), ('0727', '1P07270', 2, 50), ('Choice', '1C00001', 1, 33)");
            Assert.False(promotion.Is0806Over(new DateTime(2026, 8, 10)));
            Assert.True(promotion.Is0806Over(new DateTime(2026, 8, 21)));
            Assert.False(promotion.Is0808Over(new DateTime(2026, 8, 30)));
            Assert.True(promotion.Is0808Over(new DateTime(2026, 9, 1)));
            Assert.False(promotion.Is199Add1Over(new DateTime(2026, 1, 15)));
            Assert.True(promotion.Is199Add1Over(new DateTime(2026, 3, 1)));
            Assert.False(promotion.Is0825Over(new DateTime(2026, 9, 1)));
            Assert.True(promotion.Is0825Over(new DateTime(2026, 10, 1)));
            Assert.True(promotion.IsHDOver(DateTime.Now));
            Assert.Equal(new[] { "1P05060" }, Column(promotion.GetCodes_0506(new DateTime(2026, 5, 6)), "ProductCode"));
            Assert.Empty(promotion.GetCodes_0506(new DateTime(2026, 6, 6)).Rows);
            // The product of this promotion is seeded with price 50, read back from the first row.
            Assert.Equal(50m, promotion.GetCodes_0727(new DateTime(2026, 7, 28)).Tables[0].Rows[0]["Price"]);
            Assert.Equal(new[] { "1C00001" }, Column(promotion.GetChoice(), "ProductCode"));

            int ruleId = 0;
            string ruleName = null;
            decimal dec = 0;
            // A total of 350 qualifies and fills the rule name through ref; 99 does not qualify.
            Assert.True(promotion.Promotion0621(NewOrder(), 350, ref ruleId, ref ruleName, ref dec));
            Assert.Equal("满300减50", ruleName);
            Assert.False(promotion.Promotion0621(NewOrder(), 99, ref ruleId, ref ruleName, ref dec));
            Assert.True(promotion.IsClothesInWebCategory("C001", 12));
        }

        [Fact]
        public void OrderCancellationIsRecorded()
        {
            long formCode = NewOrder();
            new OrderCancel { FormCode = formCode, IP = "1.2.3.4", ReasonID = "R1", Reason = "重复下单" }.Add();
            // No operator is set on OrderCancel, yet a fixed operator value is stored with the
            // reason, joined here with '|' in SQL.
            Assert.Equal("系统|重复下单", Q("select Operater || '|' || Reason from OrderCancel where FormCode = " + formCode));
        }

        [Fact]
        public void OrderStatCountsByPersonOrGroup()
        {
            string person = Unique("E", 7);
            long formCode = NewOrder(status: 0);
            // The person is manager of a dept, member of a group and handler of three mails: two
            // handled within hours of creation and one two days old and unhandled, plus one open
            // task an hour old.
            Q("insert into CSDept(DeptNo, DeptName, Manager) values('" + person + "', '客服部', '" + person + "');"
                + " insert into CSEmployee(EmployeeNo, Name, DeptNo) values('" + person + "', '组长', '" + person + "');"
                + " insert into CSDeptGroupEmployee(EmployeeNo, GroupNo) values('" + person + "', 'G-" + person + "');"
                + " insert into MailReceive(Subject, HandledPerson, CreateTime, HandledTime) values ('a', '" + person + "', localtimestamp - interval '3 hours', localtimestamp - interval '2 hours'),"
                + " ('b', '" + person + "', localtimestamp - interval '5 hours', localtimestamp), ('c', '" + person + "', localtimestamp - interval '2 days', null);"
                + " insert into OrderTask(Title, CurrentExecutor, CreateTime) values('问题', '" + person + "', localtimestamp - interval '1 hour')");
            OrderForm of = new OrderForm(formCode);
            of.Log.Operater = person;
            // Confirming the status-0 order as this person supplies the single web order
            // confirmation counted below.
            Assert.True(of.ChangeStatus(OrderForm.StatusEnum.Sure));
            OrderStat stat = new OrderStat();
            DataRow day = stat.GetMailReceiveStat(Now, 0, 0, person, 2).Rows.Cast<DataRow>().Single();
            // Item 0 is the stat name; the remaining counts for the day come out as 2, 2 and 1.
            Assert.Equal(new object[] { 2L, 2L, 1L }, day.ItemArray.Skip(1));
            // With the other period and grouping arguments, the same data is reported under the
            // group number instead of the person.
            DataRow week = stat.GetMailReceiveStat(Now, 1, 1, person, 2).Rows.Cast<DataRow>().Single();
            Assert.Equal("G-" + person, week["StatName"]);
            Assert.Equal(1L, stat.GetWebOrderConfirmStat(Now, 0, 0, person, 1).Rows[0]["InSL"]);
            Assert.Equal(0L, stat.GetQuestionReplyStat(Now, 0, 0, person, 1).Rows[0]["InSL"]);
            Assert.Contains(person, Column(stat.GetAdminUsers(), "EmployeeNo"));

            NewSend(formCode).SetSentStatus();
            // Other tests also send forms today, so only a lower bound is checked.
            Assert.True((long)stat.GetOrderSendStat(Today, Today.AddDays(1)).Rows[0]["SentSameDay"] >= 1);
        }

        [Fact]
        public void SecondExchangePriceIsApproved()
        {
            string formCode = Unique("9");
            SecondExchangePrice price = new SecondExchangePrice();
            // Two lines of 30 and 20 for one order; GetOrdersByCriteria sums them to a single row
            // with Price 50.
            price.InsertSecondExchangePrice(formCode, "SKU-A", 30, "换货", 1, "cs", "补差价", 5);
            price.InsertSecondExchangePrice(formCode, "SKU-B", 20, "换货", 1, "cs", "补差价", 0);
            DataRow order = price.GetOrdersByCriteria(Today, Today.AddDays(1), "换货", formCode).Rows.Cast<DataRow>().Single();
            Assert.Equal(50m, order["Price"]);

            Assert.Equal("审批成功", price.ExaminiAndApprove(formCode, 1, "同意"));
            // After the first approval no line is pending, so a second call returns a message
            // instead of approving again.
            Assert.Equal("订单没有待审批的差价", price.ExaminiAndApprove(formCode, 0, "再审"));
            Assert.Equal(new[] { "同意", "同意" }, Column(price.FinanceExamineAndApproveOrderDetail(formCode), "ExamineRemark"));
            // The state is set for every line of the order, so both rows read back 3.
            price.ChangeOrderOperationState(formCode, 3);
            Assert.Equal(new[] { "3", "3" }, Column(price.GetDetailWithForOrder(formCode), "State"));
        }

        [Fact]
        public void DeliveryCompaniesAreKept()
        {
            string name = Unique("宅急送");
            Delivery delivery = new Delivery();
            delivery.InsertDeliveryCompany(new DeliveryCompanyDTO { DeliveryCompanyName = name, CreateBy = "admin" });
            DeliveryCompanyDTO company = delivery.GetDeliveryList("DeliveryCompanyName = '" + name + "'").Single();
            // Update supplies only the id and UpdateBy; the raw SQL check confirms UpdateBy was
            // written.
            delivery.UpdateDeliveryCompany(new DeliveryCompanyDTO { DeliveryCompanyID = company.DeliveryCompanyID, UpdateBy = "boss" });
            Assert.Equal("boss", Q("select UpdateBy from DeliveryCompany where DeliveryCompanyID = " + company.DeliveryCompanyID));

            ParcelDTO parcel = new ParcelDTO { ParcelNo = Unique("BG"), DeliveryCompanyId = company.DeliveryCompanyID.ToString(), PaymentType = "CustomerPay" };
            new Parcel().InsertParcel(parcel);
            // The company counts as used while a parcel points at it; moving the parcel to company
            // "0" drops the count to 0.
            Assert.Equal(1, delivery.CheckDeliveryUsed(company.DeliveryCompanyID));
            parcel.DeliveryCompanyId = "0";
            new Parcel().UpdateParcel(parcel);
            Assert.Equal(0, delivery.CheckDeliveryUsed(company.DeliveryCompanyID));
        }

        [Fact]
        public void ParcelIsBilledQueriedAndDeleted()
        {
            string name = Unique("EMS");
            new Delivery().InsertDeliveryCompany(new DeliveryCompanyDTO { DeliveryCompanyName = name });
            int company = new Delivery().GetDeliveryList("DeliveryCompanyName = '" + name + "'").Single().DeliveryCompanyID;
            string no = Unique("BG"), house = Unique("P", 5);
            Parcel parcels = new Parcel();
            // A new parcel starts in the initial status; ParcelMakeBill with one detail line moves
            // it to the billed status.
            parcels.InsertParcel(new ParcelDTO { ParcelNo = no, HouseId = house, DeliveryCompanyId = company.ToString(), PaymentType = "ReceivePay", ByPeople = "收货员" });
            ParcelDTO read = parcels.GetParcelInfo(no);
            Assert.Equal(name, read.DeliveryCompanyName);
            Assert.Equal("新建", read.StatusName);

            read.Phone = "13911112222";
            read.TransferFee = 12;
            parcels.ParcelMakeBill(read, new List<ParcelDetailDTO> { new ParcelDetailDTO { ProductId = "SKU-P", ProductName = "衬衫", Size = "M", Unit = "件", Amount = 2, UnitPrice = 99 } }, "10.1.1.1");
            read = parcels.GetParcelInfo(no);
            Assert.Equal("已制单", read.StatusName);
            ParcelDetailDTO detail = parcels.GetDetailByParcelNo(no).Single();
            Assert.Equal("衬衫", parcels.GetParcelDetailByNo(no).Rows[0]["商品名称"]);
            Assert.True(parcels.GetParcelExistByProductAndHouse("SKU-P", house));

            // ConvertPaymentTypeToEnumString maps the display text to an enum name, read back as
            // CustomerPay.
            read.PaymentType = parcels.ConvertPaymentTypeToEnumString("客付");
            // The update keeps the existing line and adds one flagged IsDisposed, and two details
            // remain afterwards.
            parcels.ParcelBillUpdate(read, new List<ParcelDetailDTO> { detail, new ParcelDetailDTO { ProductId = "SKU-Q", ProductName = "领带", IsDisposed = true } });
            Assert.Equal("CustomerPay", parcels.GetParcelInfo(no).PaymentType);
            Assert.Equal(2, parcels.GetDetailByParcelNo(no).Count);

            // Both queries are narrowed by house, so only this parcel matches: once by phone and
            // today's range, once by a partial product name and company.
            Assert.Equal(new[] { no }, parcels.GetParcelList(new ParcelQueryDTO { PhoneOrMobilePhone = "13911112222", HouseId = house, DateTimeRangeTypeId = "1", DateTimeBegin = Today, DateTimeEnd = Today }).Select(p => p.ParcelNo));
            Assert.Equal(new[] { no }, parcels.GetParcelList(new ParcelQueryDTO { ClothesName = "领", HouseId = house, PaymentTypeId = "0", DeliveryCompanyId = company.ToString() }).Select(p => p.ParcelNo));
            // A return batch row is linked to the parcel so GetParcelList can report its BatchNo.
            Q("insert into ReturnBatch(BatchNo, BatchType) values('RB-" + no + "', 1); insert into ReturnBatchDetail(BatchNo, ParcelNo) values('RB-" + no + "', '" + no + "')");
            Assert.Equal("RB-" + no, parcels.GetParcelList(new ParcelQueryDTO { ReturnBatchId = "RB-" + no, ClothesCode = "SKU-P" }).Single().BatchNo);

            parcels.UpdateParcelRefundInfo(no, true, "TK001");
            Assert.Equal("TK001", parcels.GetParcelInfo(no).RefundOrderId);
            // ParcelBillDelete only marks the parcel deleted; DeleteParcel removes it so
            // GetParcelInfo returns null.
            parcels.ParcelBillDelete(no, "删单员", "10.1.1.2");
            Assert.Equal("已删除", parcels.GetParcelInfo(no).StatusName);
            parcels.DeleteParcel(no);
            Assert.Null(parcels.GetParcelInfo(no));
        }

        // 地区的两个发货仓 (h1 先于 h2), 可用库存: h1 有 A 4 件, h2 有 A 9 件、B 3 件
        private static string[] AreaWithStock()
        {
            // Returns area, first house, second house, product A and product B in that order; B's
            // code is A's with "B" appended.
            string area = Unique("A"), h1 = Unique("W", 5), h2 = Unique("W", 5), a = Unique("SKU"), b = a + "B";
            // h1 holds 5 of A with 1 reserved for orders, so 5 − 1 = 4 usable, matching the Usable
            // value checked later.
            Q("insert into Area(AreaID, AreaName, AreaLevel) values('" + area + "', '测试区', 3);"
                + " insert into AreaWarehouse(AreaID, HouseCode, OrderBy) values('" + area + "', '" + h1 + "', 1), ('" + area + "', '" + h2 + "', 2);"
                + " insert into Storage(HouseCode, ProductCode, Quality, ForOrder) values('" + h1 + "', '" + a + "', 5, 1), ('" + h2 + "', '" + a + "', 9, 0), ('" + h2 + "', '" + b + "', 3, 0)");
            return new[] { area, h1, h2, a, b };
        }

        [Fact]
        public void OrderDeliveryPicksWarehouses()
        {
            string[] s = AreaWithStock();
            string area = s[0], h1 = s[1], h2 = s[2], a = s[3], b = s[4];
            OrderDelivery delivery = new OrderDelivery();
            // For A alone both houses can serve, and h1 wins by its lower OrderBy; for A and B
            // together only h2 has both.
            Assert.Equal(h1, delivery.GetDeliveryWarehouseByAll(area, a).Tables[0].Rows[0]["HouseCode"]);
            Assert.Equal(h2, delivery.GetDeliveryWarehouseByAll(area, a + "," + b).Tables[0].Rows[0]["HouseCode"]);

            // Split mode picks a house per product: A from h1 by order, B from h2 where it is
            // stocked.
            DataTable split = delivery.GetDeliveryWarehouseBySplit(area, a + "," + b).Tables[0];
            Assert.Equal(h1, split.Select("ProductCode = '" + a + "'")[0]["HouseCode"]);
            Assert.Equal(h2, split.Select("ProductCode = '" + b + "'")[0]["HouseCode"]);

            Assert.Equal(new[] { h1, h2 }, Column(delivery.GetDeliveryWarehouse(h1, a + "," + b).Tables[0], "HouseCode"));
            // Asking h1 for 6 of A exceeds its 4 usable, so h2 is returned.
            Assert.Equal(h2, delivery.GetDeliveryWarehouseByAddSku(h1, a, a, 6).Tables[0].Rows[0]["HouseCode"]);
            Assert.Equal(4, delivery.GetForOrderBySKUIds(h1, a + "," + b).Tables[0].Rows[0]["Usable"]);

            bool noStock;
            Assert.Equal(h2, delivery.GetFixedAreaByAll("", area, a + "," + b, out noStock).Tables[0].Rows[0]["HouseCode"]);
            // With an existing order already in h2, h2 is returned for A even though h1 comes
            // first in the area.
            Assert.Equal(h2, delivery.GetFixedAreaByAll(NewOrder(h2).ToString(), area, a, out noStock).Tables[0].Rows[0]["HouseCode"]);
            // An unknown product code sets noStock.
            delivery.GetFixedAreaByAll("", area, Unique("NONE"), out noStock);
            Assert.True(noStock);
        }

        [Fact]
        public void OrderRedeployIsMadeAndClosed()
        {
            string[] s = AreaWithStock();
            string h1 = s[1], h2 = s[2], b = s[4];
            // Both orders sit in h1 and need B, which only h2 stocks; one is waiting (status 1),
            // the other has status -4.
            long waiting = NewOrder(h1, 1, b), cancelled = NewOrder(h1, -4, b);
            OrderRedeployBLL redeploy = new OrderRedeployBLL();
            // The first run creates redeploys from h2 and reports true; both orders end up under
            // the same redeploy code and a second run finds nothing new to do.
            Assert.True(redeploy.AuotoRedeploy());
            string code = Convert.ToString(Q("select RedeployCode from OrderRedeploy where FormCode = " + waiting + " and FromHouse = '" + h2 + "'"));
            Assert.Contains(code, redeploy.GetRedeployCode(Today.ToString("yyyy-MM-dd"), Today.AddDays(1).ToString("yyyy-MM-dd")).Split(','));
            Assert.Equal(code, Q("select RedeployCode from OrderRedeploy where FormCode = " + cancelled + " and ToHouse = '" + h1 + "'"));
            Assert.False(redeploy.AuotoRedeploy());

            // The second order is set to -1 and h1 receives 2 of B, so cancelling closes its
            // redeploy as -1 and completing closes the waiting one as 1.
            Q("update OrderForm set Status = -1 where FormCode = '" + cancelled + "'; insert into Storage(HouseCode, ProductCode, Quality) values('" + h1 + "', '" + b + "', 2)");
            redeploy.RedeployCancelForOrder();
            redeploy.RedeployComplete();
            Assert.Equal(-1, Q("select Status from OrderRedeploy where FormCode = " + cancelled + " and ProductCode = '" + b + "'"));
            Assert.Equal(1, Q("select Status from OrderRedeploy where FormCode = " + waiting + " and ProductCode = '" + b + "'"));
        }

        [Fact]
        public void OnTimeRatesAreComputed()
        {
            string house = Unique("T", 5);
            int express = NewExpress(Unique("韵达"));
            DateTime day = new DateTime(2026, 3, 10);
            // The digit in each row template is appended as text, so a code of 8800000005 yields
            // form codes 88000000050 to 88000000053.
            long code = 8800000000L + System.Threading.Interlocked.Increment(ref mSeq);
            string row = "(" + code + "{0}, '" + house + "', " + express + ", '2026-03-{1}', '2026-03-10 18:00', {2}, {3}, {4})";
            // Four orders promised for the same evening: one posted the evening before and
            // transferred that morning, one transferred the next day, one contract-cancelled, one
            // neither transferred nor cancelled.
            Q("insert into OrderFormDelay(FormCode, HouseCode, ExpressCompanyID, PostTime, PromiseTime, TransferTime, CancelTime, IsContractCancaled) values "
                + string.Join(", ", string.Format(row, 0, "09 20:00", "'2026-03-10 10:00'", "null", "false"), string.Format(row, 1, "10 09:00", "'2026-03-11'", "null", "false"),
                string.Format(row, 2, "10 10:00", "null", "'2026-03-12'", "true"), string.Format(row, 3, "10 11:00", "null", "null", "false")));
            OnTimeRateBll rate = new OnTimeRateBll();
            // The compute step must run first; it fills the delay flags that every stat and rate
            // below reads.
            rate.OrderFormDelayCompute();
            Assert.Equal(new[] { "0", "1", "0", "1" }, Column(rate.OnTimeRateStatDetail(house, day, day.AddDays(1)).Tables[0], "IsDelay"));
            string half = "50.00%,50.00%";
            // Two of the four orders are delayed, giving 50.00% for both figures, and the same for
            // the day, range, week and month forms of the call.
            Assert.Equal(half, rate.ComputeOnTimeDayRate(house, day));
            Assert.Equal(half, rate.ComputeOnTimeAllDayRate(house, day, day.AddDays(1)));
            Assert.Equal(half, rate.ComputeOnTimeWeekRate(house, "2026-11"));
            Assert.Equal(half, rate.ComputeOnTimeMonthRate(house, "2026-03"));

            // Other tests may add rows to these stats, so each stat table is filtered to this
            // test's house.
            Func<DataSet, DataRow> mine = ds => ds.Tables[0].Rows.Cast<DataRow>().Single(r => (string)r["HouseCode"] == house);
            DataRow daily = mine(rate.OnTimeRateStatDay(day, day.AddDays(1)));
            Assert.Equal(2L, daily["Delayed"]);
            Assert.Equal("2026-11", mine(rate.OnTimeRateStatWeek(day.AddDays(-3), day.AddDays(3)))["Period"]);
            Assert.Equal(50.00m, mine(rate.OnTimeRateStatMonth(day.AddDays(-9), day.AddDays(20)))["OnTimeRate"]);
            Assert.Equal(2, rate.OnTimeRateDelaySearch(house, "2026-03-10", "2026-03-11", "1").Tables[0].Rows.Count);
            // Counts all four orders for the company across the three-day range.
            Assert.Equal(4L, rate.GetExpressCompany(house, day.AddDays(-1), day.AddDays(1)).Rows[0]["Orders"]);

            TimeSpan cutOff = new TimeSpan(15, 0, 0), finish = new TimeSpan(23, 0, 0);
            // Three of the four orders count as needing dispatch; 1 matches the single order
            // transferred on the day before the finish time.
            Assert.Equal(3, rate.ComputeNeedSendNumber(express.ToString(), day, cutOff, finish));
            Assert.Equal(1, rate.ComputeActualSendNumber(express.ToString(), day, cutOff, finish));
        }

        private static string Pickup()
        {
            string dir = Path.Combine(Path.GetTempPath(), Unique("mail"));
            Directory.CreateDirectory(dir);
            // Points the mail pickup setting at a fresh temp folder so each mail sent becomes a
            // file the test can count.
            new BLL.Config("MailPickupDirectory", dir).Edit();
            return dir;
        }

        private static string[] Batch(OrderBatch ob, string house)
        {
            long first = NewOrder(house), second = NewOrder(house);
            // Both orders share one house, so the second lookup returns the active batch created
            // by the first.
            string batchNo = ob.FindOrCreateActiveBatch(new OrderBatchHead { HouseCode = house, FormCode = first, Oper = "op" });
            Assert.Equal(batchNo, ob.FindOrCreateActiveBatch(new OrderBatchHead { HouseCode = house, FormCode = second }));
            return new[] { batchNo, first.ToString(), second.ToString() };
        }

        private static List<string> Orders(OrderBatch ob, string batchNo, string column = "OrderStatus")
        {
            return Column(ob.QueryBatchOrderByBatchNo(batchNo), column);
        }

        [Fact]
        public void OrderBatchIsFoundOrMadeQueriedAndEdited()
        {
            string house = Unique("B", 5), where = "HouseCode = '" + house + "'";
            OrderBatch ob = new OrderBatch();
            string[] b = Batch(ob, house);
            Assert.StartsWith("PC" + house, b[0]);
            // QueryBatchOrderByBatchNo accepts a comma list; the extra "x" entry matches nothing.
            Assert.Equal(new[] { b[1], b[2] }, Orders(ob, b[0] + ",x", "FormCode"));
            // Two orders of 200 each give a batch price of 400.
            Assert.Equal(400m, ob.GetOrderBatchPrice(b[0]));
            Assert.Equal(2, ob.QueryBatchInfoByBatchNo(2, "", 0).Tables[0].Select("BatchNo = '" + b[0] + "'").Length);
            Assert.Equal(400m, ob.QueryBatchInfoByCondition(2, where).Rows[0]["Price"]);
            ob.UpdateOrderBatchSendMailCount(b[0]);
            Assert.Equal(1, ob.QueryBatchHeadByCondition(1, where).Rows[0]["SendMailCount"]);
            Assert.Equal(2L, ob.QueryBatchHeadByCondition(2, where).Rows[0]["Orders"]);
            Assert.StartsWith("PD" + house, ob.GetSerialNumber("PD", house));
            // With SendHouseSign 1 the batch house is "0201" whatever HouseCode the order holds.
            Assert.Equal("0201", ob.GetBatchHouseCodeByOrder(new OrderForm { HouseCode = house, SendHouseSign = 1 }));

            OrderBatchDetail line = new OrderBatchDetail { BatchNo = b[0], FormCode = long.Parse(b[1]), Status = 2 };
            // EditDetail2 changes only the detail Status of the first order; EditDetail with 2
            // sets its order status to 6 and with 1 puts it back to 1.
            Assert.True(ob.EditDetail2(2, line));
            Assert.Equal(new[] { "2", "0" }, Orders(ob, b[0], "Status"));
            Assert.True(ob.EditDetail(2, line));
            Assert.Equal(new[] { "6", "1" }, Orders(ob, b[0]));
            Assert.True(ob.EditDetail(1, line));
            Assert.Equal(new[] { "1", "1" }, Orders(ob, b[0]));
            Assert.True(ob.EditHead(2, new OrderBatchHead { BatchNo = b[0] }));
            Assert.Equal(2, ob.QueryBatchInfoByBatchNo(1, b[0], 0).Tables[0].Rows[0]["Status"]);
        }

        [Fact]
        public void OrderMovesOnlyIntoABatchOfTheSameState()
        {
            string house = Unique("M", 5), msg;
            OrderBatch ob = new OrderBatch();
            string[] b = Batch(ob, house);
            long order = long.Parse(b[1]);
            string redeploy = ob.FindOrCreateActiveBatch(new OrderBatchHead { HouseCode = house, IsRedeploy = true });
            // Form code 1 is not in the batch, and the redeploy batch is of another kind, so both
            // moves fail.
            Assert.False(ob.MoveOrderToBatch(b[0], 1, "op", "ip", true, out msg));
            Assert.False(ob.MoveOrderToBatch(redeploy, order, "op", "ip", true, out msg));
            ob.EditHead(1, new OrderBatchHead { BatchNo = b[0] });
            string other = ob.FindOrCreateActiveBatch(new OrderBatchHead { HouseCode = house });
            // b[0] is now in state 1 while the new batch is still in its initial state, so the
            // move is refused.
            Assert.False(ob.MoveOrderToBatch(other, order, "op", "ip", true, out msg));

            ob.EditHead(1, new OrderBatchHead { BatchNo = other });
            Assert.Equal(new[] { other }, Column(ob.QueryEditBatchByOrder(2, order, "").Tables[0], "BatchNo"));
            // With the final flag false the move reports success but the order stays in b[0]; only
            // the call with true moves it.
            Assert.True(ob.MoveOrderToBatch(other, order, "op", "ip", false, out msg));
            Assert.Equal(b[0], ob.QueryEditBatchByOrder(1, order, "").Tables[0].Rows[0]["BatchNo"]);
            Assert.True(ob.MoveOrderToBatch(other, order, "op", "ip", true, out msg));
            Assert.Equal(new[] { b[1] }, Orders(ob, other, "FormCode"));
        }

        [Fact]
        public void BatchIsPartlyReceivedPartlySentAndSent()
        {
            string dir = Pickup(), house = Unique("R", 5), away = Unique("R", 5), err;
            OrderBatch ob = new OrderBatch();
            string[] b = Batch(ob, house);
            // The third order belongs to another house but joins the same batch, which the partial
            // receive and send steps act on.
            ob.FindOrCreateActiveBatch(new OrderBatchHead { HouseCode = house, FormCode = NewOrder(away) });
            Q("insert into OrderSnapshot(FormCode, Content) values(" + b[1] + ", '<快照/>')");
            // BatchSent is refused until EditHead moves the batch into the awaited state; the
            // message names the batch.
            Assert.False(ob.BatchSent(b[0], "op", "ip", out err));
            Assert.Equal("批次" + b[0] + "不是待仓库确认状态", err);
            ob.EditHead(1, new OrderBatchHead { BatchNo = b[0] });

            // A second partial receive for the same house fails; the partial send then sets only
            // the away order to 6.
            Assert.True(ob.BatchPartReceive(b[0], away, "op", "ip", out err));
            Assert.False(ob.BatchPartReceive(b[0], away, "op", "ip", out err));
            Assert.True(ob.BatchPartSend(b[0], away, "op", "ip", out err));
            Assert.Equal(new[] { "1", "1", "6" }, Orders(ob, b[0]));
            Assert.True(ob.BatchSent(b[0], "op", "ip", out err));
            Assert.Equal(new[] { "6", "6", "6" }, Orders(ob, b[0]));
            Assert.IsType<DateTime>(Q("select ConfirmTime from OrderSnapshot where FormCode = " + b[1]));
            // 无快照的订单确认失败, 各发一封异常邮件
            Assert.Equal(3, Directory.GetFiles(dir).Length);
        }

        [Fact]
        public void BatchPickPrintTableListsItsSendForms()
        {
            string house = Unique("K", 5);
            // Each position pairs a position number with an empty OrderForm and a send form made
            // under this batch pick code.
            BatchPickInfo pick = new BatchPickInfo { BatchPickCode = new OutStock().GetBatchPickCode(house), HouseCode = house };
            for (int i = 1; i <= 2; i++)
            {
                SendForm send = new SendForm { FormCode = NewOrder(house) };
                send.AddByOrderForm(pick.BatchPickCode, i.ToString());
                pick.Positions.Add(new BatchPickPosition(i.ToString(), new OrderForm(), send));
            }
            DataTable print = pick.GetPrintTable();
            // Two forms of two lines each give four rows ordered position 1, 2, then 1, 2, so row
            // 1 belongs to position 2.
            Assert.Equal(new[] { "1", "2", "1", "2" }, Column(print, "BatchPickPosition"));
            Assert.Equal(pick.Positions[1].SendForm.SendCode, print.Rows[1]["SendCode"]);
            // A batch pick with no positions gives null instead of an empty table.
            Assert.Null(new BatchPickInfo { BatchPickCode = "x" }.GetPrintTable());
        }
    }
}
