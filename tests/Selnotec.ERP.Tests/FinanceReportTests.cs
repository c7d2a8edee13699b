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
    }
}
