using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.ERP.BLL.Delivery;
using Selnotec.ERP.BLL.Logistics;
using Selnotec.ERP.BLL.Order;
using Selnotec.ERP.BLL.Stock.Voucher;
using Selnotec.ERP.Common.Data;
using Selnotec.Services.Delivery.DTO;
using Xunit;

namespace Selnotec.ERP.Tests
{
    [Collection("db")]
    public class ShippingTests
    {
        private static int mSeq;
        private static readonly DateTime Today = DateTime.Today;

        private static string Unique(string prefix, int length = 8)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, length);
        }

        private static List<string> Column(DataTable dt, string column)
        {
            return dt.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[column])).ToList();
        }

        private static void Sql(string sql)
        {
            DatabaseFixture.Scalar(sql);
        }

        /// <summary>
        /// 一张两行 (一行属套装) 的订单
        /// </summary>
        private static long NewOrder(string house = "0101", int status = 1, string product = "SKU-A")
        {
            long formCode = 77000000000L + System.Threading.Interlocked.Increment(ref mSeq);
            Sql("insert into OrderForm(FormCode, UserID, UserName, Addressee, Province, City, Area, Address, Postalcode, Phone, MobilePhone, Price, TransferPrice, PaidPrice, Status, HouseCode, TransferID, PaymentTypeID)"
                + " values('" + formCode + "', 501, 'buyer', '张三', '北京', '北京', '朝阳', '建国路1号', '100020', '010-1', '138', 200, 10, 50, " + status + ", '" + house + "', '1', '1');"
                + " insert into OrderDetail(FormCode, ProductCode, ProductName, Unit, Size, OrderAmount, SellPrice, SuitCode, SuitRowNo) values"
                + " ('" + formCode + "', '" + product + "', 'T恤', '件', 'M', 2, 50, '0', 1), ('" + formCode + "', 'SKU-B', '裤子', '条', 'L', 1, 100, 'ST1', 2);"
                + " insert into OrderSuit(FormCode, SuitRowNo, SuitCode, SuitName, VPrice, Price) values('" + formCode + "', 2, 'ST1', '夏装', 120, 100)");
            return formCode;
        }

        private static SendForm NewSend(long formCode, string outStockCode = null)
        {
            SendForm send = new SendForm { FormCode = formCode, OutStockCode = outStockCode };
            send.AddByOrderForm();
            return send;
        }

        /// <summary>
        /// 页面录入的明细行: 商品, 数量, 套装行号
        /// </summary>
        private static DataTable Lines(params object[][] rows)
        {
            DataTable dt = new DataTable();
            foreach (string c in new[] { "ProductCode", "ProductName", "Unit", "Size", "OrderAmount", "SellPrice", "SuitCode", "SuitRowNo" })
            {
                dt.Columns.Add(c);
            }
            foreach (object[] row in rows)
            {
                dt.Rows.Add(row[0], "外套", "件", "XL", row[1], 300, "0", row[2]);
            }
            return dt;
        }

        private static SendForm Viewed(string sendCode)
        {
            SendForm send = new SendForm { SendCode = sendCode };
            send.View();
            return send;
        }

        private static string NewNotice(long formCode, string house, string city, string area)
        {
            string notice = Unique("TZ");
            Sql("insert into Notice(NoticeCode, FormCode, UserID, HouseCode, City, Area, Status) values('" + notice + "', " + formCode + ", 501, '" + house + "', '" + city + "', '" + area + "', 0)");
            return notice;
        }

        private static int NewExpress(string name)
        {
            return Convert.ToInt32(DatabaseFixture.Scalar("insert into ExpressCompany(CompanyName) values('" + name + "') returning ExpressCompanyID"));
        }

        [Fact]
        public void SendFormIsCreatedFromAnOrderAndViewedByCodeOrOrder()
        {
            long formCode = NewOrder();
            SendForm send = NewSend(formCode);
            Assert.StartsWith("FH", send.SendCode);

            SendForm read = Viewed(send.SendCode);
            Assert.Equal(formCode, read.FormCode);
            Assert.Equal(SendForm.EnumSendType.order, read.SendTypeEnum);
            Assert.Equal("张三", read.Addressee);
            Assert.Equal(200m, read.Price);
            Assert.Equal("普通快递", read.TransferWay);
            Assert.Equal(501, read.UserID);
            Assert.Equal("", read.SendTime);

            SendForm byOrder = new SendForm { FormCode = formCode, SendTypeEnum = SendForm.EnumSendType.order };
            byOrder.ViewByOrderNo();
            Assert.Equal(send.SendCode, byOrder.SendCode);
            Assert.Equal(new[] { "SKU-A", "SKU-B" }, Column(read.GetStatDetail(), "ProductCode"));
            Assert.Single(new SendForm { FormCode = formCode }.GetAllSend().Tables[0].Rows);
            Assert.Throws<Exception>(() => new SendForm().GetAllSend());
            Assert.Equal("订单发货", SendForm.GetTypeName(1));
        }

        [Fact]
        public void SendFormInAUnitOfWorkIsKeptOnlyWhenCompleted()
        {
            long formCode = NewOrder();
            IUnitOfWorkFactory factory = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory");
            SendForm dropped = new SendForm { FormCode = formCode };
            using (factory.GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                Assert.Equal(1, dropped.AddByOrderFormUnitwork());
            }
            SendForm kept = new SendForm { FormCode = formCode };
            using (IUnitOfWork work = factory.GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                Assert.Equal(1, kept.AddByOrderFormUnitwork());
                work.Complete();
            }
            Assert.Equal(new[] { kept.SendCode }, Column(new SendForm { FormCode = formCode }.GetAllSend().Tables[0], "SendCode"));
            Assert.Equal(0, new SendForm { FormCode = -1 }.AddByOrderFormUnitwork());
        }

        [Fact]
        public void SendFormLinesAndSuitsAreClearedAndAddedAgain()
        {
            SendForm send = NewSend(NewOrder());
            send.ClearDetail();
            Assert.Empty(send.GetStatDetail().Rows);

            send.AddDetail(Lines(new object[] { "SKU-C", 3, 1 }, new object[] { "SKU-C", 1, 2 }), false);
            DataTable suits = new DataTable();
            foreach (string c in new[] { "SuitRowNo", "SuitCode", "SuitName", "VPrice", "Price" })
            {
                suits.Columns.Add(c);
            }
            suits.Rows.Add(2, "ST9", "冬装", 400, 350);
            send.AddSuit(suits);

            DataRow row = send.GetStatDetail().Rows.Cast<DataRow>().Single();
            Assert.Equal(4L, row["Amount"]);
            Assert.Equal("冬装", DatabaseFixture.Scalar("select SuitName from SendSuit where SendCode = '" + send.SendCode + "'"));
            Assert.Equal("空的发货单号", Assert.Throws<Exception>(() => new SendForm().ClearDetail()).Message);
        }

        [Fact]
        public void ChangeOutIsPaidSentAndOverpaymentGivenBack()
        {
            long formCode = NewOrder("0201");
            SendForm change = new SendForm();
            change.AddChangeOut(NewNotice(formCode, "0201", "武汉", "洪山"), "0201", 100, 0, 10, "1", "3", "027-1", "139", "工作日", true, "换大码", "李四", "珞喻路", 0);
            SendForm read = Viewed(change.SendCode);
            Assert.Equal(SendForm.EnumSendType.change, read.SendTypeEnum);
            Assert.Equal(formCode, read.FormCode);
            Assert.Equal("武汉", read.City);
            Assert.Equal((int)SendForm.ChangeSendStatus.unpay, read.Status);
            Assert.Equal(110m, Convert.ToDecimal(change.GetChangeUnpay(formCode).Rows[0]["Unpay"]));

            change.PayForChange("3", "工行", 120, "6222", "cashier", "10.0.0.1");
            Assert.Empty(change.GetChangeUnpay(formCode).Rows);
            change.GetStatus();
            Assert.Equal((int)SendForm.ChangeSendStatus.picking, change.Status);
            Assert.Contains(change.SendCode, Column(change.ListChangeToSend("HouseCode = '0201'").Tables[0], "SendCode"));

            Assert.False(change.GetBackForChange(20, "退多付", "cashier", "10.0.0.1"));
            Assert.True(change.GetBackForChange(10, "退多付", "cashier", "10.0.0.1"));
            Assert.Equal(110m, Viewed(change.SendCode).PayedPrice);

            change.AddDetail(Lines(new object[] { "SKU-X", 1, 1 }), false);
            Assert.Equal(new[] { "SKU-X" }, Column(change.GetLatestChangeOut(formCode), "ProductCode"));
            change.OutStockCode = "CK-CHANGE";
            Assert.Equal(1, change.SendChangeOut());
            Assert.Equal(0, change.SendChangeOut());
            Assert.NotEqual("", Viewed(change.SendCode).SendTime);
        }

        [Fact]
        public void SendFormIsEditedCheckedForChangesAndCancelled()
        {
            SendForm send = NewSend(NewOrder());
            Assert.True(send.CanCostForOrder());
            send.Edit(150, 150, 5, "2", "3", "021-9", "137", "周末", true, "改地址", "王五", "南京路", "200001", 12);
            SendForm read = Viewed(send.SendCode);
            Assert.Equal(150m, read.Price);
            Assert.Equal("EMS", read.TransferWay);
            Assert.Equal("王五", read.Addressee);

            send.SetSentStatus();
            send.GetStatus();
            Assert.Equal((int)SendForm.SendStatus.sent, send.Status);
            Assert.False(send.CanCostForOrder());
            send.CancelOut("客户拒收");
            Assert.Equal(-1, Viewed(send.SendCode).Status);
            Assert.EndsWith("客户拒收", Viewed(send.SendCode).Remark);
            Assert.Throws<Exception>(() => new SendForm().CanCostForOrder());
            Assert.Throws<Exception>(() => new SendForm().CancelOut("x"));
        }

        [Fact]
        public void AdditionalSendIsCreatedAndSentWithAnOutStock()
        {
            long formCode = NewOrder();
            SendForm append = new SendForm();
            append.AddAdditionOut(formCode, 8, "1", "010-2", "136", "随时", false, "补发袜子", "赵六", "西单", "100032");
            SendForm read = Viewed(append.SendCode);
            Assert.Equal(SendForm.EnumSendType.additional, read.SendTypeEnum);
            Assert.Equal((int)SendForm.AppenSendStatus.picking, read.Status);

            Assert.Equal("OutStockCode can't be null", Assert.Throws<Exception>(() => append.SendAppend()).Message);
            Assert.Equal("SenCode can't be null", Assert.Throws<Exception>(() => new SendForm { OutStockCode = "CK" }.SendAppend()).Message);
            append.OutStockCode = "CK-APPEND";
            Assert.Equal(1, append.SendAppend());
            Assert.Equal((int)SendForm.AppenSendStatus.sent, Viewed(append.SendCode).Status);
        }

        [Fact]
        public void OutStockCollectsSendFormsAndIsSearchedAndCancelled()
        {
            string house = Unique("H", 5);
            OutStock outStock = new OutStock { Housecode = house, ExpressCompanyID = 1, InputMan = "picker", OutTypeSet = OutStock.OutStockTypeEnum.change };
            outStock.Add();
            Assert.StartsWith("CK" + house, outStock.OutStockCode);

            long formCode = NewOrder(house);
            SendForm send = NewSend(formCode);
            send.OutStockCode = outStock.OutStockCode;
            send.SetOutStockByOrderForm(formCode.ToString());
            Assert.Equal(send.SendCode, SendForm.GetSendCode(outStock.OutStockCode, formCode));
            Assert.Equal(new[] { send.SendCode }, Column(outStock.GetSendForm(), "SendCode"));
            Assert.Equal("need OutStockCode", Assert.Throws<Exception>(() => new SendForm().SetOutStockByOrderForm("1")).Message);

            DataRow found = outStock.Search("HouseCode = '" + house + "'").Tables[0].Rows.Cast<DataRow>().Single();
            Assert.Equal((byte)1, found["OutType"]);
            outStock.PageInfo = new PagingInfo { PageSize = 10, PageNo = 1 };
            outStock.SearchByPage("HouseCode = '" + house + "'");
            Assert.Equal(1, outStock.PageInfo.Records);

            int orders, products;
            outStock.StatOrdersAndProducts(house, Today, Today.AddDays(1), out orders, out products);
            Assert.Equal(1, orders);
            Assert.Equal(3, products);
            outStock.Cancel();
            outStock.StatOrdersAndProducts(house, Today, Today.AddDays(1), out orders, out products);
            Assert.Equal(0, orders);
            Assert.StartsWith("JH" + house, outStock.GetBatchPickCode(house));
            Assert.Equal("换货出库", OutStock.GetTypeName(1));
        }

        [Fact]
        public void DeliverManAndDistributeStatusAreSetLoggedAndCancelled()
        {
            long formCode = NewOrder();
            SendForm send = NewSend(formCode);
            send.DeliverMan = "快递员甲";
            send.UpdateDeliverMan();
            DataRow info = send.GetDeliverManInfo(formCode + ", 1").Rows.Cast<DataRow>().Single();
            Assert.Equal("快递员甲", info["DeliverMan"]);
            Assert.Equal(1, info["DistributeStatus"]);

            send.DistributeStatus = (int)SendForm.DeliverStatus.refuse;
            send.DistributeRemark = "不要了";
            Assert.Equal(1, send.UpdateDistributeStatus("station", "10.0.0.2", "客户拒收"));
            DataTable logs = new SendLog { SendCode = send.SendCode }.GetBySendCode();
            Assert.Equal("客户拒收", logs.Rows[0]["LogTxt"]);
            Assert.Equal(1, logs.Rows[0]["TypeID"]);
            Assert.Equal("拒收", SendForm.GetDeliverStatusName(4));

            send.CancelDeliverMan();
            info = send.GetDeliverManInfo(formCode.ToString()).Rows[0];
            Assert.Equal(DBNull.Value, info["DeliverMan"]);
            Assert.Equal(0, info["DistributeStatus"]);
            Assert.Equal(0, new SendForm { SendCode = "none" }.UpdateDistributeStatus("x", "x", "x"));
        }

        [Fact]
        public void ExpressCompanyIsSetAndChangesAreListedForDistribution()
        {
            string house = Unique("D", 5);
            int express = NewExpress("顺丰");
            SendForm change = new SendForm();
            change.AddChangeOut(NewNotice(1, house, "广州", "天河"), house, 50, 50, 0, "1", "3", "", "", "", false, "", "孙七", "体育西路", 0);

            SendForm list = new SendForm { PageInfo = new PagingInfo { PageSize = 10, PageNo = 1 } };
            DataTable waiting = list.GetChangeForDistribute(house, "天河", "", "", DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1), 2, false);
            Assert.Equal(new[] { change.SendCode }, Column(waiting, "SendCode"));
            Assert.Equal(1, list.PageInfo.Records);
            Assert.Empty(list.GetChangeForDistribute(house, "", "广州", "", DateTime.Now.AddHours(1), DateTime.Now.AddHours(2), 2, false).Rows);

            change.UpdateExpressCompany(new ArrayList { change.SendCode }, express);
            Assert.Empty(list.GetChangeForDistribute(house, "", "广州", "", DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1), 0, false).Rows);
            DataRow row = list.GetChangeForDistribute(house, "", "广州", "", DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1), 0, true).Rows[0];
            Assert.Equal("顺丰", row["CompanyName"]);
        }

        /// <summary>
        /// 快递公司的三张已发货单: 两张分给配送员甲, 其中一张配送成功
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
        public void SentFormsArePagedForAllocationGatheringAndExpiry()
        {
            int express = NewExpress(Unique("圆通"));
            string[] codes = SentForStation(express);
            DateTime begin = Today, end = Today.AddDays(1);
            SendForm list = new SendForm { PageInfo = new PagingInfo { PageSize = 2, PageNo = 1 } };

            Assert.Equal(new[] { codes[2] }, Column(list.PagingForAllocate(begin, end, express), "SendCode"));
            Assert.Equal(new[] { codes[0] }, Column(list.PagingAllocated(begin, end, express, "甲"), "SendCode"));
            Assert.Empty(list.PagingAllocated(begin, end, express, "乙").Rows);
            Assert.Equal(new[] { codes[1] }, Column(list.PagingForGathering(begin, end, express, SendForm.DeliverStatus.success, ""), "SendCode"));
            Assert.Equal(new[] { codes[2] }, Column(list.PagingForGathering(begin, end, express, SendForm.DeliverStatus.undistributed, ""), "SendCode"));
            Assert.Empty(list.PagingExpireOrders(begin.AddDays(-10), end, express).Rows);

            Sql("update SendForm set SendTime = localtimestamp - interval '5 days' where SendCode in ('" + codes[0] + "', '" + codes[1] + "')");
            list.PageInfo.PageSize = 1;
            Assert.Equal(new[] { codes[0] }, Column(list.PagingExpireOrders(begin.AddDays(-10), end, express), "SendCode"));
            Assert.Equal(1, list.PageInfo.Records);
        }

        [Fact]
        public void GatheringFinanceAndDeliverReportsSumByStation()
        {
            int express = NewExpress(Unique("中通"));
            string[] codes = SentForStation(express);
            DateTime begin = Today, end = Today.AddDays(1);
            SendForm report = new SendForm();

            DataRow gathered = report.GetGathered(begin, end, express).Rows.Cast<DataRow>().Single();
            Assert.Equal("甲", gathered["DeliverMan"]);
            Assert.Equal(160m, gathered["Gathered"]);
            Assert.Equal(new[] { codes[1] }, Column(report.GetForFinancy(begin, end, express, SendForm.DeliverStatus.success), "SendCode"));
            Assert.Equal(new[] { codes[0] }, Column(report.GetForFinancy(begin, end, express, SendForm.DeliverStatus.distributed), "SendCode"));

            DataTable deliver = report.GetDeliverReport(begin, end, express, SendForm.EnumSendType.order);
            Assert.Equal(new[] { "", "甲", "甲" }, Column(deliver, "DeliverMan"));
            Assert.Equal(new[] { "0", "1", "3" }, Column(deliver, "DistributeStatus"));
        }

        [Fact]
        public void SendFormsAreSearchedAndTheirLinesCounted()
        {
            string house = Unique("S", 5);
            long formCode = NewOrder(house);
            SendForm first = NewSend(formCode);
            SendForm second = NewSend(formCode);
            second.SetSentStatus();
            SendForm search = new SendForm { FormCode = formCode, PageInfo = new PagingInfo { PageSize = 1, PageNo = 2 } };

            Assert.Equal(2, search.Search("HouseCode = '" + house + "'").Tables[0].Rows.Count);
            Assert.Equal(new[] { first.SendCode }, Column(search.SearchByPage("HouseCode = '" + house + "'").Tables[0], "SendCode"));
            Assert.Equal(2, search.PageInfo.Pages);
            Assert.Equal(2, search.GetCountByFormCode("FormCode = " + formCode));
            Assert.Equal(new[] { "SKU-A", "SKU-B" }, Column(search.GetCodeByFormCode().Tables[0], "ProductCode"));
            Assert.Equal(2, Column(search.GetOrdersInfoBySendCodeArray(new ArrayList { first.SendCode, second.SendCode }), "SendCode").Count);
            Assert.Null(search.GetOrdersInfoBySendCodeArray(new ArrayList()));

            DataRow stat = search.StatDetailBySendCodeArray(new ArrayList { first.SendCode, second.SendCode }).Rows[0];
            Assert.Equal("SKU-A", stat["ProductCode"]);
            Assert.Equal(4L, stat["Amount"]);
            Assert.Equal(new[] { second.SendCode }, Column(search.ListDetailByCondition("SKU-A", true, Today, Today.AddDays(1), house), "SendCode"));
            Assert.Equal(4, search.ListDetailByCondition("SKU", false, Today, Today, house).Rows.Count);
            Assert.Null(search.ListDetailByCondition("SKU-A", true, Today.AddDays(-9), Today.AddDays(-8), house));
            Assert.Equal(new[] { "SKU-A", "SKU-B" }, Column(search.GetAllSendForReturn().Tables[0], "ProductCode"));
            Assert.Throws<Exception>(() => new SendForm().GetAllSendForReturn());
        }

        [Fact]
        public void SendLogIsAddedAndReadByDeliveryNote()
        {
            string sendCode = Unique("FH");
            new SendLog { FormCode = 1, SendCode = sendCode, Operater = "op", IP = "1.1.1.1", LogTxt = "出库" }.Add();
            new SendLog { FormCode = 1, SendCode = sendCode, Operater = "op", IP = "1.1.1.1", LogTxt = "签收", TypeEnum = SendLog.LogType.distributeResult }.Add();
            DataTable logs = new SendLog { SendCode = sendCode }.GetBySendCode();
            Assert.Equal(new[] { "出库", "签收" }, Column(logs, "LogTxt"));
            Assert.Equal(new[] { "0", "1" }, Column(logs, "TypeID"));
            Assert.Equal("SendCode can't be null", Assert.Throws<Exception>(() => new SendLog().GetBySendCode()).Message);
        }

        [Fact]
        public void RecordingsAreAddedLinkedToAnOrderAndListed()
        {
            long formCode = NewOrder();
            Records record = new Records { CsNo = "CS01", Direction = "in", PhoneNumber = "138", RecordPath = @"\\rec\1.wav" };
            record.Add();
            Assert.True(record.RecordID > 0);
            record.FormCode = formCode;
            record.Edit();
            Assert.Equal(@"\\rec\1.wav", record.List(formCode).Tables[0].Rows[0]["RecordPath"]);
            Assert.Contains(record.RecordID.ToString(), Column(record.List(501).Tables[0], "RecordID"));

            Records empty = new Records { RecordID = 5 };
            empty.Add();
            Assert.Equal(0, empty.RecordID);
        }

        [Fact]
        public void SalesPromotionRulesAreCheckedForTimesProductsAndOrders()
        {
            Sql("insert into WebCategoryClothes values (12, 'C001')");
            SalesPromotion promotion = new SalesPromotion();
            Assert.False(promotion.IsPoloOver(new DateTime(2026, 3, 1)));
            Assert.True(promotion.IsPoloOver(new DateTime(2026, 7, 1)));
            Assert.True(promotion.Is0806Over(new DateTime(2026, 3, 1)));
            Assert.True(promotion.Is0825Code1("1M01001"));
            Assert.False(promotion.Is0825Code1("1M02001"));
            Assert.True(promotion.Is0825Code2("1M02001"));
            Assert.False(promotion.Is0825Code2("1M0200"));
            Assert.Equal(new[] { "1T11160", "1T11161" }, promotion.GetTenpayProducts());
            Assert.Equal(new[] { "1P04080" }, Column(promotion.GetCodes_0408(new DateTime(2026, 4, 8)), "ProductCode"));
            Assert.Empty(promotion.GetCodes_0408(new DateTime(2026, 5, 8)).Rows);

            int ruleId = 0;
            string ruleName = null;
            decimal dec = 0;
            Assert.True(promotion.Promotion0621(NewOrder(), 350, ref ruleId, ref ruleName, ref dec));
            Assert.Equal("满300减50", ruleName);
            Assert.Equal(50m, dec);
            Assert.False(promotion.Promotion0621(NewOrder(), 99, ref ruleId, ref ruleName, ref dec));
            Assert.Equal(0m, dec);
            Assert.True(promotion.IsClothesInWebCategory("C001", 12));
            Assert.False(promotion.IsClothesInWebCategory("C001", 13));
        }

        [Fact]
        public void OrderCancellationIsRecorded()
        {
            long formCode = NewOrder();
            new OrderCancel { FormCode = formCode, IP = "1.2.3.4", ReasonID = "R1", Reason = "重复下单" }.Add();
            Assert.Equal("系统|重复下单", DatabaseFixture.Scalar("select Operater || '|' || Reason from OrderCancel where FormCode = " + formCode));
        }

        [Fact]
        public void OrderStatCountsSendFormsMailsConfirmationsAndQuestions()
        {
            string person = Unique("E", 7);
            long formCode = NewOrder();
            Sql("insert into CSDept(DeptNo, DeptName, Manager) values('" + person + "', '客服部', '" + person + "');"
                + " insert into CSEmployee(EmployeeNo, Name, DeptNo) values('" + person + "', '组长', '" + person + "');"
                + " insert into CSDeptGroupEmployee(EmployeeNo, GroupNo) values('" + person + "', 'G-" + person + "');"
                + " insert into MailReceive(Subject, HandledPerson, CreateTime, HandledTime) values ('a', '" + person + "', localtimestamp - interval '3 hours', localtimestamp - interval '2 hours'),"
                + " ('b', '" + person + "', localtimestamp - interval '5 hours', localtimestamp), ('c', '" + person + "', localtimestamp - interval '2 days', null);"
                + " insert into OrderLog(FormCode, Operater, LogType, LogTime) values(" + formCode + ", '" + person + "', 1, localtimestamp);"
                + " insert into OrderTask(Title, CurrentExecutor, CreateTime) values('问题', '" + person + "', localtimestamp - interval '1 hour')");
            OrderStat stat = new OrderStat();
            DataRow day = stat.GetMailReceiveStat(DateTime.Now, 0, 0, person, 2).Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { 2L, 2L, 1L }, day.ItemArray.Skip(1));
            DataRow week = stat.GetMailReceiveStat(DateTime.Now, 1, 1, person, 2).Rows.Cast<DataRow>().Single();
            Assert.Equal("G-" + person, week["StatName"]);
            Assert.Equal(3L, week["Total"]);
            Assert.Equal(1L, stat.GetWebOrderConfirmStat(DateTime.Now, 0, 0, person, 1).Rows[0]["InSL"]);
            Assert.Equal(0L, stat.GetQuestionReplyStat(DateTime.Now, 0, 0, person, 1).Rows[0]["Handled"]);
            Assert.Contains(person, Column(stat.GetAdminUsers(), "EmployeeNo"));

            NewSend(formCode).SetSentStatus();
            DataRow sent = stat.GetOrderSendStat(Today, Today.AddDays(1)).Rows[0];
            Assert.True((long)sent["SendForms"] >= 1 && (long)sent["SentSameDay"] >= 1);
        }

        [Fact]
        public void SecondExchangePriceIsRecordedApprovedAndItsStateChanged()
        {
            string formCode = Unique("9");
            SecondExchangePrice price = new SecondExchangePrice();
            price.InsertSecondExchangePrice(formCode, "SKU-A", 30, "换货", 1, "cs", "补差价", 5);
            price.InsertSecondExchangePrice(formCode, "SKU-B", 20, "换货", 1, "cs", "补差价", 0);
            Assert.Equal(2, price.GetDetailWithForOrder(formCode).Rows.Count);
            DataRow order = price.GetOrdersByCriteria(Today, Today.AddDays(1), "换货", formCode).Rows.Cast<DataRow>().Single();
            Assert.Equal(50m, order["Price"]);
            Assert.Empty(price.GetOrdersByCriteria(Today, Today.AddDays(1), "退货", formCode).Rows);

            Assert.Equal("审批成功", price.ExaminiAndApprove(formCode, 1, "同意"));
            Assert.Equal("订单没有待审批的差价", price.ExaminiAndApprove(formCode, 0, "再审"));
            Assert.Equal(new[] { "同意", "同意" }, Column(price.FinanceExamineAndApproveOrderDetail(formCode), "ExamineRemark"));
            price.ChangeOrderOperationState(formCode, 3);
            Assert.Equal(new[] { "3", "3" }, Column(price.GetDetailWithForOrder(formCode), "State"));
        }

        [Fact]
        public void DeliveryCompaniesAreAddedUpdatedListedAndCheckedForUse()
        {
            string name = Unique("宅急送");
            Delivery delivery = new Delivery();
            delivery.InsertDeliveryCompany(new DeliveryCompanyDTO { DeliveryCompanyName = name, CreateBy = "admin" });
            DeliveryCompanyDTO company = delivery.GetDeliveryList("DeliveryCompanyName = '" + name + "'").Single();
            delivery.UpdateDeliveryCompany(new DeliveryCompanyDTO { DeliveryCompanyID = company.DeliveryCompanyID, UpdateBy = "boss" });
            Assert.Equal("boss", DatabaseFixture.Scalar("select UpdateBy from DeliveryCompany where DeliveryCompanyID = " + company.DeliveryCompanyID));
            Assert.Contains(delivery.GetDeliveryList(""), c => c.DeliveryCompanyName == name);

            Assert.Equal(0, delivery.CheckDeliveryUsed(company.DeliveryCompanyID));
            new Parcel().InsertParcel(new ParcelDTO { ParcelNo = Unique("BG"), HouseId = "0101", DeliveryCompanyId = company.DeliveryCompanyID.ToString(), PaymentType = "CustomerPay" });
            Assert.Equal(1, delivery.CheckDeliveryUsed(company.DeliveryCompanyID));
        }

        private static int NewDeliveryCompany(string name)
        {
            new Delivery().InsertDeliveryCompany(new DeliveryCompanyDTO { DeliveryCompanyName = name });
            return new Delivery().GetDeliveryList("DeliveryCompanyName = '" + name + "'").Single().DeliveryCompanyID;
        }

        [Fact]
        public void ParcelIsCreatedBilledUpdatedQueriedAndDeleted()
        {
            string name = Unique("EMS");
            int company = NewDeliveryCompany(name), other = NewDeliveryCompany(Unique("申通"));
            string no = Unique("BG"), house = Unique("P", 5);
            Parcel parcels = new Parcel();
            parcels.InsertParcel(new ParcelDTO { ParcelNo = no, HouseId = house, DeliveryCompanyId = company.ToString(), PaymentType = "ReceivePay", ByPeople = "收货员" });
            ParcelDTO read = parcels.GetParcelInfo(no);
            Assert.Equal(name, read.DeliveryCompanyName);
            Assert.Equal("新建", read.StatusName);

            read.MakeBillBy = "制单员";
            read.Phone = "13911112222";
            read.TransferFee = 12;
            read.DeliveryTime = Today;
            parcels.ParcelMakeBill(read, new List<ParcelDetailDTO> { new ParcelDetailDTO { ProductId = "SKU-P", ProductName = "衬衫", Size = "M", Unit = "件", Amount = 2, UnitPrice = 99 } }, "10.1.1.1");
            read = parcels.GetParcelInfo(no);
            Assert.Equal("已制单", read.StatusName);
            Assert.Equal(12m, read.TransferFee);
            ParcelDetailDTO detail = parcels.GetDetailByParcelNo(no).Single();
            Assert.Equal(2, detail.Amount);
            Assert.Equal("衬衫", parcels.GetParcelDetailByNo(no).Rows[0]["商品名称"]);
            Assert.True(parcels.GetParcelExistByProductAndHouse("SKU-P", house));

            read.DeliveryCompanyId = other.ToString();
            read.PaymentType = parcels.ConvertPaymentTypeToEnumString("客付");
            read.UpdateBy = "改单员";
            parcels.ParcelBillUpdate(read, new List<ParcelDetailDTO> { detail, new ParcelDetailDTO { ProductId = "SKU-Q", ProductName = "领带", Amount = 1, DisposedAmount = 1, IsDisposed = true, UnitPrice = 30 } });
            Assert.Equal("CustomerPay", parcels.GetParcelInfo(no).PaymentType);
            Assert.Equal(2, parcels.GetDetailByParcelNo(no).Count);

            Assert.Equal(new[] { no }, parcels.GetParcelList(new ParcelQueryDTO { PhoneOrMobilePhone = "13911112222", HouseId = house, DateTimeRangeTypeId = "1", DateTimeBegin = Today, DateTimeEnd = Today }).Select(p => p.ParcelNo));
            Assert.Equal(new[] { no }, parcels.GetParcelList(new ParcelQueryDTO { ClothesName = "领", HouseId = house, PaymentTypeId = "0", DeliveryCompanyId = other.ToString() }).Select(p => p.ParcelNo));
            Sql("insert into ReturnBatch(BatchNo, BatchType) values('RB-" + no + "', 1); insert into ReturnBatchDetail(BatchNo, ParcelNo) values('RB-" + no + "', '" + no + "')");
            Assert.Equal("RB-" + no, parcels.GetParcelList(new ParcelQueryDTO { ReturnBatchId = "RB-" + no }).Single().BatchNo);

            parcels.UpdateParcelRefundInfo(no, true, "TK001");
            Assert.True(parcels.GetParcelInfo(no).IsRefund);
            Assert.Equal("TK001", parcels.GetParcelInfo(no).RefundOrderId);
            parcels.ParcelBillDelete(no, "删单员", "10.1.1.2");
            Assert.Equal("已删除", parcels.GetParcelInfo(no).StatusName);
            Assert.False(parcels.GetParcelExistByProductAndHouse("SKU-P", house));
            parcels.DeleteParcel(no);
            Assert.Null(parcels.GetParcelInfo(no));
            Assert.Empty(parcels.GetDetailByParcelNo(no));
        }

        /// <summary>
        /// 地区及其两个发货仓 (h1 先于 h2), 可用库存: h1 有 A 4 件, h2 有 A 9 件、B 3 件
        /// </summary>
        private static string[] AreaWithStock()
        {
            string area = Unique("A"), h1 = Unique("W", 5), h2 = Unique("W", 5), a = Unique("SKU"), b = Unique("SKU");
            Sql("insert into Area(AreaID, AreaName, AreaLevel) values('" + area + "', '测试区', 3);"
                + " insert into AreaWarehouse(AreaID, HouseCode, OrderBy) values('" + area + "', '" + h1 + "', 1), ('" + area + "', '" + h2 + "', 2);"
                + " insert into Storage(HouseCode, ProductCode, Quality, ForOrder) values('" + h1 + "', '" + a + "', 5, 1), ('" + h2 + "', '" + a + "', 9, 0), ('" + h2 + "', '" + b + "', 3, 0)");
            return new[] { area, h1, h2, a, b };
        }

        [Fact]
        public void OrderDeliveryPicksTheWarehouseBySkuSplitAndArea()
        {
            string[] s = AreaWithStock();
            string area = s[0], h1 = s[1], h2 = s[2], a = s[3], b = s[4];
            OrderDelivery delivery = new OrderDelivery();
            Assert.Equal(h1, delivery.GetDeliveryWarehouseByAll(area, a).Tables[0].Rows[0]["HouseCode"]);
            Assert.Equal(h2, delivery.GetDeliveryWarehouseByAll(area, a + "," + b).Tables[0].Rows[0]["HouseCode"]);

            DataTable split = delivery.GetDeliveryWarehouseBySplit(area, a + "," + b).Tables[0];
            Assert.Equal(h1, split.Select("ProductCode = '" + a + "'")[0]["HouseCode"]);
            Assert.Equal(h2, split.Select("ProductCode = '" + b + "'")[0]["HouseCode"]);

            DataTable byHouse = delivery.GetDeliveryWarehouse(h1, a + "," + b).Tables[0];
            Assert.Equal(new[] { h1, h2 }, new[] { a, b }.Select(p => Convert.ToString(byHouse.Select("ProductCode = '" + p + "'")[0]["HouseCode"])));
            DataTable added = delivery.GetDeliveryWarehouseByAddSku(h1, a, a, 6).Tables[0];
            Assert.Equal(h2, added.Rows[0]["HouseCode"]);
            Assert.Equal(4, delivery.GetForOrderBySKUIds(h1, a + "," + b).Tables[0].Rows[0]["Usable"]);

            bool noStock;
            Assert.Equal(h2, delivery.GetFixedAreaByAll("", area, a + "," + b, out noStock).Tables[0].Rows[0]["HouseCode"]);
            Assert.False(noStock);
            Assert.Equal(h2, delivery.GetFixedAreaByAll(NewOrder(h2).ToString(), area, a, out noStock).Tables[0].Rows[0]["HouseCode"]);
            delivery.GetFixedAreaByAll("", area, Unique("NONE"), out noStock);
            Assert.True(noStock);
        }

        [Fact]
        public void OrderRedeployIsCreatedCompletedAndCancelled()
        {
            string[] s = AreaWithStock();
            string h1 = s[1], h2 = s[2], b = s[4];
            long waiting = NewOrder(h1, 1, b), cancelled = NewOrder(h1, -4, b);
            OrderRedeployBLL redeploy = new OrderRedeployBLL();
            Assert.True(redeploy.AuotoRedeploy());
            string codes = redeploy.GetRedeployCode(Today.ToString("yyyy-MM-dd"), Today.AddDays(1).ToString("yyyy-MM-dd"));
            string code = Convert.ToString(DatabaseFixture.Scalar("select RedeployCode from OrderRedeploy where FormCode = " + waiting + " and FromHouse = '" + h2 + "'"));
            Assert.Contains(code, codes.Split(','));
            Assert.Equal(code, DatabaseFixture.Scalar("select RedeployCode from OrderRedeploy where FormCode = " + cancelled + " and ToHouse = '" + h1 + "'"));
            Assert.False(redeploy.AuotoRedeploy());
            Assert.Equal("", redeploy.GetRedeployCode("2000-01-01", "2000-01-02"));

            Sql("update OrderForm set Status = -1 where FormCode = '" + cancelled + "'; insert into Storage(HouseCode, ProductCode, Quality) values('" + h1 + "', '" + b + "', 2)");
            redeploy.RedeployCancelForOrder();
            redeploy.RedeployComplete();
            Assert.Equal(-1, DatabaseFixture.Scalar("select Status from OrderRedeploy where FormCode = " + cancelled + " and ProductCode = '" + b + "'"));
            Assert.Equal(1, DatabaseFixture.Scalar("select Status from OrderRedeploy where FormCode = " + waiting + " and ProductCode = '" + b + "'"));
        }

        [Fact]
        public void OnTimeRatesAreComputedAndSummedByDayWeekAndMonth()
        {
            string house = Unique("T", 5);
            int express = NewExpress(Unique("韵达"));
            DateTime day = new DateTime(2026, 3, 10);
            long code = 88000000000L + System.Threading.Interlocked.Increment(ref mSeq) * 10;
            Sql("insert into OrderFormDelay(FormCode, HouseCode, ExpressCompanyID, PostTime, PromiseTime, TransferTime, CancelTime, IsContractCancaled) values"
                + " (" + code + ", '" + house + "', " + express + ", '2026-03-09 20:00', '2026-03-10 18:00', '2026-03-10 10:00', null, false),"
                + " (" + (code + 1) + ", '" + house + "', " + express + ", '2026-03-10 09:00', '2026-03-10 18:00', '2026-03-11 10:00', null, false),"
                + " (" + (code + 2) + ", '" + house + "', " + express + ", '2026-03-10 10:00', '2026-03-10 18:00', null, '2026-03-12 10:00', true),"
                + " (" + (code + 3) + ", '" + house + "', " + express + ", '2026-03-10 11:00', '2026-03-10 18:00', null, null, false)");
            OnTimeRateBll rate = new OnTimeRateBll();
            rate.OrderFormDelayCompute();
            Assert.Equal(new[] { "0", "1", "0", "1" }, Column(rate.OnTimeRateStatDetail(house, day, day.AddDays(1)).Tables[0], "IsDelay"));
            Assert.Equal("50.00%,50.00%", rate.ComputeOnTimeDayRate(house, day));
            Assert.Equal("50.00%,50.00%", rate.ComputeOnTimeAllDayRate(house, day, day.AddDays(1)));
            Assert.Equal("50.00%,50.00%", rate.ComputeOnTimeWeekRate(house, "2026-11"));
            Assert.Equal("50.00%,50.00%", rate.ComputeOnTimeMonthRate(house, "2026-03"));
            Assert.Equal("0%,0%", rate.ComputeOnTimeMonthRate(house, "2026-04"));

            Func<DataSet, DataRow> mine = ds => ds.Tables[0].Rows.Cast<DataRow>().Single(r => (string)r["HouseCode"] == house);
            DataRow daily = mine(rate.OnTimeRateStatDay(day, day.AddDays(1)));
            Assert.Equal(new object[] { "2026-03-10", 4L, 2L }, new[] { daily["Period"], daily["Total"], daily["Delayed"] });
            Assert.Equal("2026-11", mine(rate.OnTimeRateStatWeek(day.AddDays(-3), day.AddDays(3)))["Period"]);
            Assert.Equal(50.00m, mine(rate.OnTimeRateStatMonth(day.AddDays(-9), day.AddDays(20)))["OnTimeRate"]);
            Assert.Equal(2, rate.OnTimeRateDelaySearch(house, "2026-03-10", "2026-03-11", "1").Tables[0].Rows.Count);
            Assert.Equal(4L, rate.GetExpressCompany(house, day.AddDays(-1), day.AddDays(1)).Rows[0]["Orders"]);

            TimeSpan cutOff = new TimeSpan(15, 0, 0), finish = new TimeSpan(23, 0, 0);
            Assert.Equal(3, rate.ComputeNeedSendNumber(express.ToString(), day, cutOff, finish));
            Assert.Equal(1, rate.ComputeActualSendNumber(express.ToString(), day, cutOff, finish));
        }
    }
}
