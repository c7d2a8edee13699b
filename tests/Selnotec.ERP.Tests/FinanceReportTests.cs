using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Selnotec.ERP.BLL.Finance;
using Selnotec.ERP.Common.Data;
using Selnotec.ERP.Model.Financy;
using Xunit;

namespace Selnotec.ERP.Tests
{
    [Collection("db")]
    public class FinanceReportTests
    {
        private static readonly Random mRandom = new Random();

        private static int NewId()
        {
            lock (mRandom)
            {
                return mRandom.Next(100000, 900000000);
            }
        }

        [Fact]
        public void RefundLogIsAddedAndListedByRefund()
        {
            BLL.Finance.RefundLog logs = new BLL.Finance.RefundLog();
            int refundId = NewId();
            logs.Add(new Model.Financy.RefundLog { RefundID = refundId, Operater = "财务", LogTxt = "创建退款单。", IP = "10.0.0.1" });
            logs.Add(new Model.Financy.RefundLog { RefundID = refundId, Operater = "财务", LogTxt = "更新退款单。", IP = "10.0.0.1" });
            DataTable dt = logs.QueryByRefundID(refundId);
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("更新退款单。", dt.Rows[1]["LogTxt"]);
            Assert.Empty(logs.QueryByRefundID(refundId + 1).Rows);
        }

        [Fact]
        public void ExpressAccountRecordsAnEntry()
        {
            long formCode = NewId();
            new ExpressAccount().Insert(new ExpressAccountInfo { ExpressID = 3, FormCode = formCode, Amount = 12.5m, Remark = "运费", InputMan = "tester" });
            Assert.Equal(12.5m, DatabaseFixture.Scalar("select Amount from ExpressAccount where FormCode = " + formCode));
        }

        [Fact]
        public void MonthReportListsMastersDetailsAndAnalysis()
        {
            string code = "M" + NewId();
            DatabaseFixture.Scalar("insert into PrepayMonthReport(Code, MonthNo, BeginBalance, Income, Expense, EndBalance) values('" + code + "', '1999-01', 0, 300, 100, 200);"
                + "insert into PrepayMonthReportDetail(Code, UserID, UserName, Income, Expense, EndBalance) values('" + code + "', 1, '张三', 100, 0, 100), ('" + code + "', 2, '李四', 200, 100, 100)");
            MonthReport report = new MonthReport();
            Assert.Contains(report.GetPrepayMonthReport().Rows.Cast<DataRow>(), r => (string)r["Code"] == code && (decimal)r["EndBalance"] == 200m);
            DataTable detail = report.GetPrepayMonthReportDetail(code);
            Assert.Equal(new[] { "张三", "李四" }, detail.Rows.Cast<DataRow>().Select(r => (string)r["UserName"]));
            DataTable analysis = report.GetPrePayAnalyzeReport(" and m.MonthNo = '1999-01'");
            Assert.Single(analysis.Rows);
            Assert.Equal(2L, analysis.Rows[0]["用户数"]);
            Assert.Equal(300m, analysis.Rows[0]["充值金额"]);
        }

        [Fact]
        public void PhoneBankPagesQueriesAndUpdatesPayments()
        {
            int bank = NewId();
            long formCode = NewId();
            DatabaseFixture.Scalar("insert into PhoneBankCredit(BankIndex, FormCode, CreditCard, Type, PaymentType, NoPayPrice) values(" + bank + ", " + formCode + ", '6225001', '招行', '00', 99)," +
                "(" + bank + ", " + (formCode + 1) + ", '6225002', '招行', '01', 50), (" + bank + ", " + (formCode + 2) + ", '6225003', '工行', '00', 10)");
            PhoneBank phoneBank = new PhoneBank();
            phoneBank.PageInfo = new PagingInfo { PageSize = 2, PageNo = 1 };
            DataSet page = phoneBank.PagingByCondition(bank, "Type = '招行'");
            Assert.Equal(2, page.Tables[0].Rows.Count);
            Assert.Equal(2, phoneBank.PageInfo.Records);
            Assert.Equal(1, phoneBank.PageInfo.Pages);
            Assert.True(phoneBank.PhoneBankQueryByOrder(bank, formCode));
            Assert.False(phoneBank.PhoneBankQueryByOrder(bank + 1, formCode));

            DataTable pending = phoneBank.PhoneBankQueryByFinance(bank, "招行");
            Assert.Equal(2, pending.Rows.Count);
            int creditId = (int)pending.Rows[0]["CreditID"];
            Assert.True(phoneBank.PhoneBankUpdate(bank, creditId, "财务", "10.0.0.2", "余额不足"));
            Assert.False(phoneBank.PhoneBankUpdate(bank, creditId, "财务", "10.0.0.2", ""));
            Assert.Single(phoneBank.PhoneBankQueryByFinance(bank, "招行").Rows);
            DataTable io = phoneBank.PhoneBankIOQuery(bank, formCode);
            Assert.Single(io.Rows);
            Assert.Equal(2, io.Rows[0]["Status"]);
            Assert.Equal("余额不足", io.Rows[0]["FailureReason"]);
        }

        private static DataTable Purchases(bool withHouse)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("产品编码", typeof(string));
            dt.Columns.Add("入库单价", typeof(decimal));
            dt.Columns.Add("入库时间", typeof(DateTime));
            dt.Columns.Add("入库数量", typeof(decimal));
            if (withHouse)
            {
                dt.Columns.Add("单据编码", typeof(string));
                dt.Columns.Add("入库仓库", typeof(string));
            }
            return dt;
        }

        private static DataTable StockToApportion(bool withHouse)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("产品编码", typeof(string));
            dt.Columns.Add("时间", typeof(DateTime));
            dt.Columns.Add("待分数量", typeof(decimal));
            dt.Columns.Add("相关日期", typeof(DateTime));
            dt.Columns.Add("成本单价", typeof(decimal));
            dt.Columns.Add("成本金额", typeof(decimal));
            if (withHouse)
            {
                dt.Columns.Add("出库时间", typeof(string));
                dt.Columns.Add("出库仓库", typeof(string));
                dt.Columns.Add("相关单据", typeof(string));
            }
            return dt;
        }

        [Fact]
        public void AlgorithmApportionsStockOverPurchasesLatestFirst()
        {
            DataTable purchases = Purchases(false);
            purchases.Rows.Add("P1", 10m, new DateTime(2026, 1, 1), 5m);
            purchases.Rows.Add("P1", 12m, new DateTime(2026, 2, 1), 3m);
            purchases.Rows.Add("P3", 8m, new DateTime(2026, 1, 5), -2m);
            DataTable stock = StockToApportion(false);
            stock.Rows.Add("P1", new DateTime(2026, 3, 31), 4m);
            stock.Rows.Add("P2", new DateTime(2026, 3, 31), 6m);
            stock.Rows.Add("P3", new DateTime(2026, 3, 31), 1m);
            List<double> progress = new List<double>();
            Algorithm algorithm = new Algorithm();
            algorithm.onBeginProcessingEventHandler += delegate(Algorithm_Rate rate) { progress.Add(rate.currRow); };

            DataSet result = (DataSet)algorithm.mInvertedMethod(0, ref purchases, ref stock, XSortType.DESC, XIntelligenceType.AutoSplit, false);

            // 4 件: 最近一次入库 3 件 @12, 余下 1 件拆出一行, 按上一次入库 @10
            Assert.Equal(4, stock.Rows.Count);
            Assert.Equal(new object[] { "P1", 3m, new DateTime(2026, 2, 1), 12m, 36m }, new[] { stock.Rows[0]["产品编码"], stock.Rows[0]["待分数量"], stock.Rows[0]["相关日期"], stock.Rows[0]["成本单价"], stock.Rows[0]["成本金额"] });
            Assert.Equal(new object[] { "P1", 1m, new DateTime(2026, 1, 1), 10m, 10m }, new[] { stock.Rows[1]["产品编码"], stock.Rows[1]["待分数量"], stock.Rows[1]["相关日期"], stock.Rows[1]["成本单价"], stock.Rows[1]["成本金额"] });
            Assert.Equal(4m, purchases.Select("产品编码 = 'P1'").Single()["入库数量"]);
            Assert.Equal(new double[] { 0, 1, 2, 3 }, progress);
            // 无采购入库的商品和负采入商品各成一表
            Assert.Equal(6m, result.Tables["未分摊商品"].Rows[0]["未分摊数量"]);
            Assert.Equal("P2", result.Tables["未分摊商品"].Rows[0]["产品编码"]);
            Assert.Equal(8m, result.Tables["负采入商品"].Rows[0]["采入单价"]);
        }

        [Fact]
        public void AlgorithmMatchesHouseAndOutDateAndReportsErrorsAsText()
        {
            DataTable purchases = Purchases(true);
            purchases.Rows.Add("P1", 10m, new DateTime(2026, 1, 1), 5m, "CG001", "BJ");
            purchases.Rows.Add("P1", 12m, new DateTime(2026, 2, 1), 5m, "CG002", "SH");
            purchases.Rows.Add("P1", 15m, new DateTime(2026, 4, 1), 5m, "CG003", "BJ");
            DataTable stock = StockToApportion(true);
            stock.Rows.Add("P1", new DateTime(2026, 3, 31), -2m, null, null, null, "2026-03-01", "BJ");
            Algorithm algorithm = new Algorithm();
            algorithm.vBillCodeF = "单据编码";
            algorithm.vRelatedBillCodeF = "相关单据";
            algorithm.vInHouseCodeF = "入库仓库";
            algorithm.vOutHouseCodeF = "出库仓库";
            algorithm.vRelatedBillCodeF = "相关(单据";
            Assert.Equal("-", algorithm.vRelatedBillCodeF);
            algorithm.vRelatedBillCodeF = "相关单据";

            object result = algorithm.mInvertedMethod(ref purchases, ref stock, XSortType.DESC, XIntelligenceType.AutoSplit, false);
            Assert.IsType<DataSet>(result);
            // 只取同仓库且出库前的入库: CG001, 负数量得负金额
            Assert.Equal("CG001", stock.Rows[0]["相关单据"]);
            Assert.Equal(-20m, stock.Rows[0]["成本金额"]);

            DataTable bad = new DataTable();
            bad.Columns.Add("产品编码", typeof(string));
            bad.Rows.Add("P1");
            Assert.IsType<string>(new Algorithm().mInvertedMethod(ref purchases, ref bad, XSortType.ASC, XIntelligenceType.AutoSplit));
        }
    }
}
