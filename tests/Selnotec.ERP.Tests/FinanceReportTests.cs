/*
 * Integration tests that drive the finance and report business classes against a real database and
 * check the DataTables, DataSets, strings and counters they return. Most tests seed rows with raw
 * SQL through Sql, using NewId for keys and a per-test base year shifted by NewId() % 3000 days,
 * so that each test's assertions only match the rows it inserted. SeedOrders, Q, O, Cells and Rows
 * build those inserts and compare results. The apportionment tests do not use the database: they
 * fill in-memory tables built by Purchases and StockToApportion and let Algorithm rewrite the
 * stock table in place. Some lookups also expect reference rows that these tests do not insert.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Selnotec.ERP.BLL.Finance;
using Selnotec.ERP.BLL.Report;
using Selnotec.ERP.Common.Data;
using Selnotec.ERP.Model;
using Selnotec.ERP.Model.Financy;
using Selnotec.Services.Promotions.DTO;
using Xunit;

namespace Selnotec.ERP.Tests
{
    /// <summary>
    /// Puts the class in the xUnit collection named "db", so its tests run one after another and
    /// never in parallel with other classes in that collection.
    /// </summary>
    [Collection("db")]
    public class FinanceReportTests
    {
        /// <summary>
        /// One shared generator for every test, so ids drawn within a run come from a single
        /// sequence.
        /// </summary>
        private static readonly Random mRandom = new Random();

        /// <summary>
        /// Returns a random key that tests use for row ids, form codes, bank numbers and name
        /// suffixes, so rows from one test do not match another test's filters.
        /// </summary>
        private static int NewId()
        {
            // Random is not thread-safe, so the lock serialises access in case tests from other
            // collections call this at the same time.
            lock (mRandom)
            {
                // The upper bound is exclusive, so results run from 100000 to 899999999 and always
                // have six to nine digits; the tests that take Substring(0, 2) of an id depend on
                // this.
                return mRandom.Next(100000, 900000000);
            }
        }

        /// <summary>
        /// Two logs for one refund must come back together, and a neighbouring refund id must have
        /// none.
        /// </summary>
        [Fact]
        public void RefundLogIsAddedAndListedByRefund()
        {
            BLL.Finance.RefundLog logs = new BLL.Finance.RefundLog();
            int refundId = NewId();
            logs.Add(new Model.Financy.RefundLog { RefundID = refundId, Operater = "财务", LogTxt = "创建退款单。", IP = "10.0.0.1" });
            logs.Add(new Model.Financy.RefundLog { RefundID = refundId, Operater = "财务", LogTxt = "更新退款单。", IP = "10.0.0.1" });
            DataTable dt = logs.QueryByRefundID(refundId);
            Assert.Equal(2, dt.Rows.Count);
            // Index 1 must be the second log added, so the query is expected to return logs in
            // insertion order.
            Assert.Equal("更新退款单。", dt.Rows[1]["LogTxt"]);
            // refundId + 1 stands for an id that has no logs, not for a related refund.
            Assert.Empty(logs.QueryByRefundID(refundId + 1).Rows);
        }

        /// <summary>
        /// Inserts one express charge and reads it back by its random form code.
        /// </summary>
        [Fact]
        public void ExpressAccountRecordsAnEntry()
        {
            long formCode = NewId();
            new ExpressAccount().Insert(new ExpressAccountInfo { ExpressID = 3, FormCode = formCode, Amount = 12.5m, Remark = "运费", InputMan = "tester" });
            // Sql returns the single Amount value, which is compared as a decimal.
            Assert.Equal(12.5m, Sql("select Amount from ExpressAccount where FormCode = " + formCode));
        }

        /// <summary>
        /// Seeds one month master with two detail rows and checks the list, the detail and the
        /// analysis query.
        /// </summary>
        [Fact]
        public void MonthReportListsMastersDetailsAndAnalysis()
        {
            string code = "M" + NewId();
            // Master figures: begin 0 + income 300 - expense 100 = end 200; the details split the
            // income 100 + 200 between two users.
            Sql("insert into PrepayMonthReport(Code, MonthNo, BeginBalance, Income, Expense, EndBalance) values('" + code + "', '1999-01', 0, 300, 100, 200);"
                + "insert into PrepayMonthReportDetail(Code, UserID, UserName, Income, Expense, EndBalance) values('" + code + "', 1, '张三', 100, 0, 100), ('" + code + "', 2, '李四', 200, 100, 100)");
            MonthReport report = new MonthReport();
            // Other master rows may exist, so the test only needs its own code with the 200 end
            // balance to be present.
            Assert.Contains(report.GetPrepayMonthReport().Rows.Cast<DataRow>(), r => (string)r["Code"] == code && (decimal)r["EndBalance"] == 200m);
            DataTable detail = report.GetPrepayMonthReportDetail(code);
            // Details are expected in the order they were inserted.
            Assert.Equal(new[] { "张三", "李四" }, detail.Rows.Cast<DataRow>().Select(r => (string)r["UserName"]));
            // The filter is a raw SQL fragment that starts with " and " and uses the master alias
            // m, so it is appended to the query's own where clause.
            DataTable analysis = report.GetPrePayAnalyzeReport(" and m.MonthNo = '1999-01'");
            Assert.Single(analysis.Rows);
            // The user count comes back as a long (2L) and the recharge total equals the master's
            // income of 300.
            Assert.Equal(2L, analysis.Rows[0]["用户数"]);
            Assert.Equal(300m, analysis.Rows[0]["充值金额"]);
        }

        /// <summary>
        /// Three credits share one random bank number: two of type '招行' and one of another type.
        /// The test pages them, looks them up by order, marks one as failed and reads back its IO
        /// record.
        /// </summary>
        [Fact]
        public void PhoneBankPagesQueriesAndUpdatesPayments()
        {
            int bank = NewId();
            long formCode = NewId();
            Sql("insert into PhoneBankCredit(BankIndex, FormCode, CreditCard, Type, PaymentType, NoPayPrice) values(" + bank + ", " + formCode + ", '6225001', '招行', '00', 99)," +
                "(" + bank + ", " + (formCode + 1) + ", '6225002', '招行', '01', 50), (" + bank + ", " + (formCode + 2) + ", '6225003', '工行', '00', 10)");
            PhoneBank phoneBank = new PhoneBank();
            // PageInfo must be set before paging; PagingByCondition fills in Records and Pages on
            // the same object.
            phoneBank.PageInfo = new PagingInfo { PageSize = 2, PageNo = 1 };
            // The condition keeps 2 of the 3 rows; with page size 2 that is 2 records on 1 page.
            DataSet page = phoneBank.PagingByCondition(bank, "Type = '招行'");
            Assert.Equal(2, page.Tables[0].Rows.Count);
            Assert.Equal(2, phoneBank.PageInfo.Records);
            Assert.Equal(1, phoneBank.PageInfo.Pages);
            Assert.True(phoneBank.PhoneBankQueryByOrder(bank, formCode));
            // The same form code under another bank is not found.
            Assert.False(phoneBank.PhoneBankQueryByOrder(bank + 1, formCode));

            // Both '招行' credits start out pending for finance.
            DataTable pending = phoneBank.PhoneBankQueryByFinance(bank, "招行");
            Assert.Equal(2, pending.Rows.Count);
            // The IO assertions below read formCode, so they only pass if the first pending row is
            // the credit for formCode, the lowest of the three codes.
            int creditId = (int)pending.Rows[0]["CreditID"];
            // Supplying a failure reason marks the credit and returns true.
            Assert.True(phoneBank.PhoneBankUpdate(bank, creditId, "财务", "10.0.0.2", "余额不足"));
            // A second update of the same credit, this time with an empty reason, is expected to
            // return false.
            Assert.False(phoneBank.PhoneBankUpdate(bank, creditId, "财务", "10.0.0.2", ""));
            // After one credit is handled, only one '招行' credit is still pending.
            Assert.Single(phoneBank.PhoneBankQueryByFinance(bank, "招行").Rows);
            DataTable io = phoneBank.PhoneBankIOQuery(bank, formCode);
            Assert.Single(io.Rows);
            // Status 2 and the stored reason are what the failed update leaves on the order's IO
            // record.
            Assert.Equal(2, io.Rows[0]["Status"]);
            Assert.Equal("余额不足", io.Rows[0]["FailureReason"]);
        }

        /// <summary>
        /// Builds an empty purchase-in table with the column names the apportionment reads.
        /// Rows.Add fills columns in this order and leaves any trailing columns DBNull.
        /// </summary>
        private static DataTable Purchases(bool withHouse)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("产品编码", typeof(string));
            dt.Columns.Add("入库单价", typeof(decimal));
            dt.Columns.Add("入库时间", typeof(DateTime));
            dt.Columns.Add("入库数量", typeof(decimal));
            // The warehouse columns are needed only when the algorithm is told to match bill
            // codes, warehouses, bill types or suppliers.
            if (withHouse)
            {
                dt.Columns.Add("单据编码", typeof(string));
                dt.Columns.Add("入库仓库", typeof(string));
                dt.Columns.Add("单据类型", typeof(string));
                dt.Columns.Add("出库仓库", typeof(string));
                dt.Columns.Add("供应商", typeof(string));
            }
            return dt;
        }

        /// <summary>
        /// Builds the stock table that Algorithm apportions. 待分数量 is the quantity to cost; 相关日期,
        /// 成本单价 and 成本金额 are left empty and filled in by the algorithm.
        /// </summary>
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
                // 出库时间 is typed string, not DateTime, so tests pass the outbound time as text.
                dt.Columns.Add("出库时间", typeof(string));
                dt.Columns.Add("出库仓库", typeof(string));
                dt.Columns.Add("相关单据", typeof(string));
                dt.Columns.Add("相关仓库", typeof(string));
                dt.Columns.Add("供应商", typeof(string));
            }
            return dt;
        }

        /// <summary>
        /// Stock is costed against purchases newest first, rows are split where one purchase is not
        /// enough, and goods that cannot be costed are reported in separate tables.
        /// </summary>
        [Fact]
        public void AlgorithmApportionsStockOverPurchasesLatestFirst()
        {
            DataTable purchases = Purchases(false);
            // P1 has 5 bought at 10 and later 3 bought at 12; the stock of 4 takes the later 3
            // first.
            purchases.Rows.Add("P1", 10m, new DateTime(2026, 1, 1), 5m);
            purchases.Rows.Add("P1", 12m, new DateTime(2026, 2, 1), 3m);
            // The P3 row with -2 is a negative purchase; the algorithm skips it and costs P3 from
            // the 5 bought at 9.
            purchases.Rows.Add("P3", 8m, new DateTime(2026, 1, 5), -2m);
            purchases.Rows.Add("P3", 9m, new DateTime(2026, 1, 2), 5m);
            DataTable stock = StockToApportion(false);
            stock.Rows.Add("P1", new DateTime(2026, 3, 31), 4m);
            stock.Rows.Add("P2", new DateTime(2026, 3, 31), 6m);
            stock.Rows.Add("P3", new DateTime(2026, 3, 31), 1m);
            List<double> progress = new List<double>();
            Algorithm algorithm = new Algorithm();
            // The handler records currRow from every progress notification raised during the run.
            algorithm.onBeginProcessingEventHandler += delegate(Algorithm_Rate rate) { progress.Add(rate.currRow); };

            // The overload with a leading 0 returns its result as object; on success it is a
            // DataSet.
            DataSet result = (DataSet)algorithm.mInvertedMethod(0, ref purchases, ref stock, XSortType.DESC, XIntelligenceType.AutoSplit, false);

            // 4 件: 最近一次入库 3 件 @12, 余下 1 件拆出一行, 按上一次入库 @10
            Assert.Equal(4, stock.Rows.Count);
            // The first P1 row is cut down to the 3 units from the later purchase: 3 × 12 = 36.
            Assert.Equal(new object[] { "P1", 3m, new DateTime(2026, 2, 1), 12m, 36m }, Cells(stock.Rows[0], "产品编码", "待分数量", "相关日期", "成本单价", "成本金额"));
            // The remaining unit becomes a new row priced at the earlier purchase: 1 × 10 = 10.
            Assert.Equal(new object[] { "P1", 1m, new DateTime(2026, 1, 1), 10m, 10m }, Cells(stock.Rows[1], "产品编码", "待分数量", "相关日期", "成本单价", "成本金额"));
            // Single() shows the used-up later purchase is removed, and the earlier one drops from
            // 5 to 4.
            Assert.Equal(4m, purchases.Select("产品编码 = 'P1'").Single()["入库数量"]);
            // 跳过负采入后分摊的入库同样扣减
            Assert.Equal(9m, stock.Rows[3]["成本金额"]);
            // Costing 1 unit of P3 reduces its positive purchase from 5 to 4.
            Assert.Equal(4m, purchases.Select("产品编码 = 'P3' and 入库数量 > 0").Single()["入库数量"]);
            // Four notifications, with currRow counting 0 to 3.
            Assert.Equal(new double[] { 0, 1, 2, 3 }, progress);
            // 无采购入库的商品和负采入商品各成一表
            Assert.Equal(6m, result.Tables["未分摊商品"].Rows[0]["未分摊数量"]);
            Assert.Equal("P2", result.Tables["未分摊商品"].Rows[0]["产品编码"]);
            // The skipped negative purchase is listed in 负采入商品 with its unit price of 8.
            Assert.Equal(8m, result.Tables["负采入商品"].Rows[0]["采入单价"]);
        }

        /// <summary>
        /// With field names set, a purchase must match the stock row's warehouse and come before
        /// its outbound time. A second run adds bill type and supplier, and bad input gives an
        /// error string.
        /// </summary>
        [Fact]
        public void AlgorithmMatchesHouseAndOutDateAndReportsErrorsAsText()
        {
            DataTable purchases = Purchases(true);
            purchases.Rows.Add("P1", 10m, new DateTime(2026, 1, 1), 5m, "CG001", "BJ");
            purchases.Rows.Add("P1", 12m, new DateTime(2026, 2, 1), 5m, "CG002", "SH");
            purchases.Rows.Add("P1", 15m, new DateTime(2026, 4, 1), 5m, "CG003", "BJ");
            DataTable stock = StockToApportion(true);
            // By position this row sets 产品编码, 时间, 待分数量 = -2, three empty cost columns, 出库时间 as
            // text and 出库仓库 = BJ.
            stock.Rows.Add("P1", new DateTime(2026, 3, 31), -2m, null, null, null, "2026-03-01", "BJ");
            Algorithm algorithm = new Algorithm();
            // These properties name the columns to match on; they are read from the purchase and
            // stock tables.
            algorithm.vBillCodeF = "单据编码";
            algorithm.vRelatedBillCodeF = "相关单据";
            algorithm.vInHouseCodeF = "入库仓库";
            algorithm.vOutHouseCodeF = "出库仓库";
            // The test expects a name containing a parenthesis to read back as "-", so the
            // property does not keep such a name as given; the next line sets the real column
            // again.
            algorithm.vRelatedBillCodeF = "相关(单据";
            Assert.Equal("-", algorithm.vRelatedBillCodeF);
            algorithm.vRelatedBillCodeF = "相关单据";

            object result = algorithm.mInvertedMethod(ref purchases, ref stock, XSortType.DESC, XIntelligenceType.AutoSplit, false);
            Assert.IsType<DataSet>(result);
            // 只取同仓库且出库前的入库: CG001, 负数量得负金额
            Assert.Equal("CG001", stock.Rows[0]["相关单据"]);
            // CG002 is in another warehouse and CG003 comes after the outbound time, so only CG001
            // applies: -2 × 10 = -20.
            Assert.Equal(-20m, stock.Rows[0]["成本金额"]);

            // 混合分摊: 按单据类型、仓库, 记下供应商; 仓库入库不足的部分计入未分摊
            purchases = Purchases(true);
            purchases.Rows.Add("P1", 10m, new DateTime(2026, 1, 1), 5m, "CG001", "BJ", "采购", "BJ", "S01");
            purchases.Rows.Add("P1", 12m, new DateTime(2026, 2, 1), 5m, "CG002", "SH", "采购", "SH", "S02");
            stock = StockToApportion(true);
            // Stock needs 7 in BJ, but BJ only received 5, so 2 are left uncosted.
            stock.Rows.Add("P1", new DateTime(2026, 3, 31), 7m, null, null, null, null, "BJ");
            // A row with an empty product code, used to show how it is reported.
            stock.Rows.Add("", new DateTime(2026, 3, 31), 1m, null, null, null, null, "BJ");
            algorithm.vBillTypeF = "单据类型";
            algorithm.vRelatedHouseCodeF = "相关仓库";
            algorithm.vRelatedSupplierCode = "供应商";
            // This overload has no intelligence-type argument and also returns a DataSet.
            DataSet mixed = (DataSet)algorithm.mInvertedMethod(ref purchases, ref stock, XSortType.DESC, false);
            // The BJ row is costed from CG001 alone: 5 × 10 = 50. It records the bill, the
            // warehouse and supplier S01, and CG002 in SH is not used.
            Assert.Equal(new object[] { 5m, 50m, "CG001", "BJ", "S01" }, Cells(stock.Rows[0], "待分数量", "成本金额", "相关单据", "相关仓库", "供应商"));
            // The first three cells of an uncosted row are warehouse, product and quantity; the 2
            // units P1 still needs in BJ appear here.
            Assert.Equal(new object[] { "BJ", "P1", 2m }, mixed.Tables["未分摊商品"].Rows[0].ItemArray.Take(3));
            // The empty-code row is listed with product "Null" and quantity 0.
            Assert.Equal(new object[] { "BJ", "Null", 0m }, mixed.Tables["未分摊商品"].Rows[1].ItemArray.Take(3));

            // A stock table that has only the product column.
            DataTable bad = new DataTable();
            bad.Columns.Add("产品编码", typeof(string));
            bad.Rows.Add("P1");
            // Missing columns make the method return a message string rather than a DataSet.
            Assert.IsType<string>(new Algorithm().mInvertedMethod(ref purchases, ref bad, XSortType.ASC, XIntelligenceType.AutoSplit));
        }

        /// <summary>
        /// mRelationMatch takes an outbound cost price and writes it onto the stock row with the
        /// same product, and the amount must be exact to the cent.
        /// </summary>
        [Fact]
        public void AlgorithmRelationMatchCostsToTheCent()
        {
            DataTable output = Purchases(true);
            output.Columns.Add("时间", typeof(DateTime));
            output.Columns.Add("成本单价", typeof(decimal));
            // By position: outbound bill CK001 carries 5 units of P1 whose cost price (成本单价) is
            // 1.25.
            output.Rows.Add("P1", 1m, new DateTime(2026, 1, 1), 5m, "CK001", null, null, null, null, new DateTime(2026, 1, 1), 1.25m);
            DataTable input = StockToApportion(false);
            input.Columns.Add("入库单价", typeof(decimal));
            input.Columns.Add("入库数量", typeof(decimal));
            // The input row has 3 units, 成本金额 starts at 0 and 入库单价 is empty before the match.
            input.Rows.Add("P1", new DateTime(2026, 3, 31), 3m, null, null, 0m, null, 3m);
            new Algorithm { vBillCodeF = "单据编码" }.mRelationMatch(ref input, output, XSortType.DESC);
            // The matched price 1.25 is copied into 入库单价, and the amount is 3 × 1.25 = 3.75.
            Assert.Equal(new object[] { 1.25m, 3.75m }, Cells(input.Rows[0], "入库单价", "成本金额"));
        }

        /// <summary>
        /// Builds the parameter object for the lookup methods: vTableName carries the query name,
        /// and vObligate_03 is passed for the suppliers as "true" or "false".
        /// </summary>
        private static FinanceParameter Lookup(string method, object obligate03)
        {
            return new FinanceParameter { vTableName = method, vObligate_03 = obligate03 };
        }

        /// <summary>
        /// Each lookup method must return its list with any leading placeholder rows, and the calls
        /// must be logged under the user code and host name given to the constructor.
        /// </summary>
        [Fact]
        public void FinanceQueryListsHousesSuppliersDepartmentsAndBrands()
        {
            string house = "H" + NewId();
            Sql("insert into Storehouse(HouseCode, HouseName) values('" + house + "', '北京库'); insert into Supplier(SupplierName) values('供应商" + house + "')");
            BLL.Finance.FinanceQuery query = new BLL.Finance.FinanceQuery("王会计", "E01", "10.0.0.3", "pc-01");

            DataTable houses = query.mHouseInfo(Lookup("GetHouse", null));
            // mHouseInfo puts three wildcard codes before the real warehouses.
            Assert.Equal(new[] { "%%", "%01", "%02" }, houses.Rows.Cast<DataRow>().Take(3).Select(r => (string)r["仓库编码"]));
            Assert.Contains(houses.Rows.Cast<DataRow>(), r => (string)r["仓库编码"] == house && (string)r["仓库名称"] == "北京库");
            // mHouseInfo2 returns the same warehouses without those three rows.
            Assert.Equal(houses.Rows.Count - 3, query.mHouseInfo2(Lookup("GetHouse", null)).Rows.Count);

            FinanceParameter fp = Lookup("GetSupplier", "true");
            // The parameter goes by ref and is reassigned before each later call, so each call
            // starts from a fresh object.
            DataTable suppliers = query.mSupplier(ref fp);
            // With "true", the first row is the 所有供应商 entry for all suppliers.
            Assert.Equal("所有供应商", suppliers.Rows[0]["供应商名称"]);
            Assert.Contains(suppliers.Rows.Cast<DataRow>(), r => (string)r["供应商名称"] == "供应商" + house);
            fp = Lookup("GetSupplier", "false");
            // With "false", that entry is left out, giving exactly one row fewer.
            Assert.Equal(suppliers.Rows.Count - 1, query.mSupplier(ref fp).Rows.Count);
            fp = Lookup("GetSupplier", "true");
            // mSupplier1 is expected to begin with the codes #1, #2 and #3.
            Assert.Equal(new[] { "#1", "#2", "#3" }, query.mSupplier1(ref fp).Rows.Cast<DataRow>().Take(3).Select(r => (string)r["供应商编号"]));

            fp = Lookup("GetDept", null);
            DataTable depts = query.mDept(ref fp);
            Assert.Equal("所有部门", depts.Rows[0]["deptname"]);
            // The department right after 所有部门 must be 财务部, which these tests do not insert.
            Assert.Equal("财务部", depts.Rows[1]["deptname"]);

            DataTable brands = query.mBusinessBrand(Lookup("GetBusinessBrand", null));
            Assert.Equal("所有品牌", brands.Rows[0]["品牌名称"]);
            Assert.Equal("经营品牌", brands.TableName);
            // The log is filtered only by user code and host, not by this run, so the check is at
            // least six rather than an exact count.
            Assert.True(Convert.ToInt64(Sql("select count(*) from FinanceQueryLog where UserCode = 'E01' and HostName = 'pc-01'")) >= 6);
        }

        /// <summary>
        /// mLoadData runs each named query, keys and stores the table, writes it to XML and logs
        /// the call; the loaded stock then goes through the apportionment. An unknown query name
        /// must throw.
        /// </summary>
        [Fact]
        public void FinanceQueryLoadsQueriesByParametersAndFeedsTheApportionment()
        {
            // For example, NewId 4831... gives "1948-03". The two digits always exist because ids
            // have at least six digits.
            string month = "19" + NewId().ToString().Substring(0, 2) + "-03";
            Sql("insert into FinanceStockBalance(MonthNo, HouseCode, ProductCode, CountTime, Quantity) values"
                + "('" + month + "', 'BJ', 'P1', '2026-03-31', 4), ('" + month + "', 'BJ', 'P2', '2026-03-31', 1), ('" + month + "', 'SH', 'P1', '2026-03-31', 7)");
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "fq" + NewId());
            System.IO.Directory.CreateDirectory(dir);
            // vProcName maps the name of the result table to the query to run, vPrimaryKey becomes
            // the table's key, and vOutputXml together with vSavePath asks for an XML copy.
            FinanceParameter fp = new FinanceParameter { vMonthNo = month, vHouseCode = "BJ", vBeginDate = new DateTime(2026, 3, 1), vEndDate = new DateTime(2026, 3, 31),
                vProcName = new SortedList<string, string> { { "期末结存", "GetEndStock" } }, vPrimaryKey = new[] { "仓库编码", "产品编码" }, vSavePath = dir, vOutputXml = true };
            DataSet ds;
            new BLL.Finance.FinanceQuery("王会计", "E02", "10.0.0.3", "pc-02").mLoadData(ref fp, out ds);
            DataTable stock = ds.Tables["期末结存"];
            // Only the BJ rows are returned, so the SH balance for P1 is left out.
            Assert.Equal(new[] { "P1", "P2" }, stock.Rows.Cast<DataRow>().Select(r => (string)r["产品编码"]));
            // The two key columns are set as the DataTable's primary key.
            Assert.Equal(2, stock.PrimaryKey.Length);
            // The XML file is named after the result table.
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(dir, "期末结存.xml")));
            Assert.Equal(1L, Sql("select count(*) from FinanceQueryLog where UserCode = 'E02' and QueryName = 'GetEndStock'"));

            DataTable purchases = Purchases(true);
            purchases.Rows.Add("P1", 10m, new DateTime(2026, 1, 1), 9m, "CG001");
            // The loaded table has no 相关单据 column, which vRelatedBillCodeF below refers to, so it
            // is added first.
            stock.Columns.Add("相关单据");
            object result = new Algorithm { vBillCodeF = "单据编码", vRelatedBillCodeF = "相关单据" }.mInvertedMethod(ref purchases, ref stock, XSortType.DESC, XIntelligenceType.AutoSplit);
            // Find relies on the primary key set by mLoadData; BJ's 4 units of P1 cost 4 × 10 =
            // 40.
            Assert.Equal(40m, stock.Rows.Find(new object[] { "BJ", "P1" })["成本金额"]);
            // P2 has no purchase, so it ends up uncosted.
            Assert.Equal("P2", ((DataSet)result).Tables["未分摊商品"].Rows[0]["产品编码"]);

            fp.vProcName = new SortedList<string, string> { { "不存在", "NoSuchQuery" } };
            fp.vOutputXml = false;
            // An unknown query name throws exactly Exception (Assert.Throws does not accept
            // subclasses).
            Assert.Throws<Exception>(() => new BLL.Finance.FinanceQuery("王会计", "E02", "", "").mLoadData(ref fp, out ds));
            // After the failure the out DataSet is null.
            Assert.Null(ds);
        }

        /// <summary>
        /// Three orders in one month: two with status 1 and one with status 4, expected as one row
        /// per status.
        /// </summary>
        [Fact]
        public void FinanceQueryStatisticsOrdersByStatus()
        {
            long code = 7000000000L + NewId();
            // Status 1 totals 100 + 50 = 150 over 2 orders; the status 4 order has a TransferPrice
            // of 5.
            Sql("insert into OrderForm(FormCode, UserID, PostTime, Status, Price, TransferPrice) values"
                + "(" + code + ", 0, '1998-05-02', 1, 100, 10), (" + (code + 1) + ", 0, '1998-05-03', 1, 50, 0), (" + (code + 2) + ", 0, '1998-05-04', 4, 30, 5)");
            DataTable dt = new BLL.Finance.FinanceQuery("", "", "", "").GetOrderStatistic(new DateTime(1998, 5, 1), new DateTime(1998, 5, 31)).Tables[0];
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal(2L, dt.Rows[0]["订单数"]);
            // The status 1 row comes first and sums Price to 150.
            Assert.Equal(150m, dt.Rows[0]["订单金额"]);
            // The second row's 运费 comes from the status 4 order's TransferPrice.
            Assert.Equal(5m, dt.Rows[1]["运费"]);
        }

        /// <summary>
        /// Rows whose customer is in a quoted list are moved into a new table whose name adds the
        /// suffix in full-width parentheses.
        /// </summary>
        [Fact]
        public void FinanceQuerySeparatesCustomersIntoTheirOwnTable()
        {
            DataSet ds = new DataSet();
            DataTable sales = ds.Tables.Add("销售");
            sales.Columns.Add("客户", typeof(string));
            sales.Columns.Add("金额", typeof(decimal));
            sales.Rows.Add("A", 1m);
            sales.Rows.Add(" B ", 2m);
            sales.Rows.Add(null, 3m);
            // The last argument is a SQL-style quoted list; " B " matches 'B', so the value is
            // trimmed before it is compared.
            new BLL.Finance.FinanceQuery("", "", "", "").mProcessNoneOwnCustomer(ref ds, "销售", "客户", "代销", "'B','C'");
            // A and the null customer stay behind.
            Assert.Equal(2, ds.Tables["销售"].Rows.Count);
            // The moved row keeps its amount of 2.
            Assert.Equal(2m, ds.Tables["销售（代销）"].Rows[0]["金额"]);
            // When the column does not exist, nothing is moved and no new table is added.
            new BLL.Finance.FinanceQuery("", "", "", "").mProcessNoneOwnCustomer(ref ds, "销售", "无此列", "x", "'A'");
            Assert.Equal(2, ds.Tables.Count);
        }

        /// <summary>
        /// ReflectCallDAL runs a query chosen by name with positional arguments and optional key
        /// columns, and returns its result through an out table.
        /// </summary>
        [Fact]
        public void ReflectCallDALCallsAQueryByNameAndChecksItsParameters()
        {
            string month = "18" + NewId().ToString().Substring(0, 2) + "-06";
            Sql("insert into FinanceStockBalance(MonthNo, HouseCode, ProductCode, CountTime, Quantity) values('" + month + "', 'GZ', 'P9', '2026-06-30', 3)");
            DataTable dt;
            // The table name is trimmed; of the key columns, only "产品编码" exists, and "无此列" is
            // ignored.
            new ReflectCallDAL("GetEndStockByHouse", " 广州结存 ", new object[] { month, "GZ" }, new object[] { "产品编码", "无此列" }).mCallBack(out dt);
            Assert.Equal("广州结存", dt.TableName);
            // Find with a single value works because 产品编码 became the primary key.
            Assert.Equal(3m, dt.Rows.Find("P9")["数量"]);

            // Null arguments and null keys are allowed for a query that takes no arguments.
            new ReflectCallDAL("GetHouse", "仓库", null, null).mCallBack(out dt);
            Assert.Equal("仓库", dt.TableName);
            new ReflectCallDAL("NoSuchQuery", "x", new object[] { month, "GZ" }, null).mCallBack(out dt);
            // An unknown query name gives a null table instead of throwing.
            Assert.Null(dt);
            // An int where the query expects a string throws an Exception with this message.
            Exception ex = Assert.Throws<Exception>(() => new ReflectCallDAL("GetEndStockByHouse", "x", new object[] { month, 5 }, null).mCallBack(out dt));
            Assert.Equal("查询传递参数类型不匹配", ex.Message);
            new ReflectCallDAL("GetEndStockByHouse", "x", new object[] { month, null }, null).mCallBack(out dt);
            // A null argument is accepted and simply matches no rows.
            Assert.Empty(dt.Rows);
            // FinancePromptInfo turns a prompt code into its message text.
            Assert.Equal("错误", new FinancePromptInfo().mGetInfoContent(FinancePromptInfo.xPromptCode.P_016));
        }

        /// <summary>
        /// day 起每小时一单: (省份, 城市, 金额, 发货与否, 商品编码, 尺码, 数量[, 用户类型, 来源]), 每单一个用户、一行明细 (售价 10, 成本 4)
        /// </summary>
        private static long[] SeedOrders(DateTime day, params object[][] orders)
        {
            // Form codes in the same order as the order tuples, so tests can add returns, suits or
            // logs for a given order.
            long[] codes = new long[orders.Length];
            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            for (int i = 0; i < orders.Length; i++)
            {
                object[] o = orders[i];
                // Every order gets a brand-new user, so user counts equal order counts split by
                // type and source.
                int userId = NewId();
                // Adding 6000000000 puts the codes above the int range, so they are stored as
                // longs.
                codes[i] = 6000000000L + NewId();
                // Order i is posted at day + i hours; the hourly reports depend on this.
                string time = Q(day.AddHours(i));
                // UserType and Source default to 0 when the tuple has only seven values.
                sql.Append("insert into Users(UserID, UserName, UserPwd, UserType, Source, RegTime) values(" + userId + ", 'u" + userId + "', 'x', " + (o.Length > 7 ? o[7] : 0) + ", " + (o.Length > 8 ? o[8] : 0) + ", " + time + ");");
                sql.Append("insert into OrderForm(FormCode, UserID, Province, City, Price, PostTime, SendTime) values(" + codes[i] + ", " + userId + ", '" + o[0] + "', '" + o[1] + "', "
                    + o[2] + ", " + time + ", " + ((bool)o[3] ? time : "null") + ");");
                // Each order has exactly one detail line priced at 10 with cost 4, so sell and
                // cost totals are quantity × 10 and quantity × 4.
                sql.Append("insert into OrderDetail(FormCode, ProductCode, ProductName, Size, OrderAmount, SellPrice, CostPrice) values(" + codes[i] + ", '" + o[4] + "', '商品" + o[4] + "', '" + o[5] + "', " + o[6] + ", 10, 4);");
            }
            // All inserts go to the database as one batch.
            Sql(sql.ToString());
            return codes;
        }

        /// <summary>
        /// Wraps values in an object[] so each order tuple is one element of SeedOrders' params
        /// object[][].
        /// </summary>
        private static object[] O(params object[] values)
        {
            return values;
        }

        /// <summary>
        /// Picks cells in the order given, so a row can be compared with an expected array in one
        /// assertion.
        /// </summary>
        private static object[] Cells(DataRow row, params string[] columns)
        {
            return Array.ConvertAll(columns, delegate(string c) { return row[c]; });
        }

        private static IEnumerable<DataRow> Rows(DataTable dt)
        {
            return dt.Rows.Cast<DataRow>();
        }

        /// <summary>
        /// Hands the text to DatabaseFixture.Scalar; tests use its result both as a query value
        /// and, after inserts, ignore it.
        /// </summary>
        private static object Sql(string sql)
        {
            return DatabaseFixture.Scalar(sql);
        }

        /// <summary>
        /// Quotes a time as a SQL literal in 24-hour form, down to seconds.
        /// </summary>
        private static string Q(DateTime time)
        {
            return "'" + time.ToString("yyyy-MM-dd HH:mm:ss") + "'";
        }

        /// <summary>
        /// Three orders and two after-sale forms on one day must add up to the counters GetSummary
        /// sets on the Report object.
        /// </summary>
        [Fact]
        public void ReportSummarizesUsersOrdersAndAfterSales()
        {
            // 3000 days is about 8.2 years, so each test's days stay within its own decade and
            // never overlap another test's.
            DateTime day = new DateTime(1990, 1, 1).AddDays(NewId() % 3000);
            // Order 0 is 100, sent, type 0, source 0; order 1 is 200, unsent, type 1, source 0;
            // order 2 is 50, sent, type 0, source 1.
            long[] codes = SeedOrders(day, O("", "", 100, true, "R1", "M", 1, 0, 0), O("", "", 200, false, "R1", "M", 1, 1, 0), O("", "", 50, true, "R2", "M", 1, 0, 1));
            // Order 0 gets a return of 80 (ReturnsType 0), and order 2 gets an exchange of 50
            // (ReturnsType 1) that has already been received.
            Sql("insert into ReturnsForm(ReturnsCode, FormCode, ReturnsType, ReturnMoney, TotalSum, CreateTime, InTime) values"
                + "('T" + codes[0] + "', " + codes[0] + ", 0, 80, 80, " + Q(day.AddHours(12)) + ", null), ('C" + codes[2] + "', " + codes[2] + ", 1, 0, 50, " + Q(day.AddHours(12)) + ", " + Q(day.AddHours(13)) + ")");
            BLL.Report.Report report = new BLL.Report.Report();
            // The range runs from midnight to one second before the next midnight.
            report.GetSummary(day, day.AddDays(1).AddSeconds(-1));
            // Type 0 users make 2 and type 1 make 1; source 0 makes 2 and source 1 makes 1.
            Assert.Equal(new[] { 3, 2, 1, 2, 1, 3 }, new[] { report.Users, report.PUsers, report.CUsers, report.NetUsers, report.CallUsers, report.UsersNew });
            Assert.Equal(new[] { 3, 2, 1, 2, 1, 1, 1 }, new[] { report.Orders, report.SentOrders, report.COrders, report.FromNet, report.FromNetP, report.FromNetC, report.FromCallP });
            // 350 = 100 + 200 + 50; sent is 100 + 50 = 150; cost is 3 × 4 = 12; sell is 3 × 10 =
            // 30; type 1 is 200; source 1 is 50.
            Assert.Equal(new[] { 350m, 150m, 12m, 30m, 200m, 50m }, new[] { report.OrdersSum, report.SentOrdersSum, report.OrdersCost, report.OrdersSell, report.COrdersSum, report.FromCallSum });
            // The exchange is also counted as received because its InTime is set; there are no
            // rejections.
            Assert.Equal(new object[] { 1, 80m, 1, 50m, 1, 50m, 0, 0m }, new object[] { report.ReturnOrders, report.ReturnSum, report.ChangeOrders, report.ChangeSum, report.ChangeIn, report.ChangeInSum, report.RejectOrders, report.RejectSum });

            DataTable hourly = BLL.Report.Report.GetHourlySales(day);
            // One row per hour that has orders; hour 1 holds the 200 order.
            Assert.Equal(new[] { 0, 1, 2 }, hourly.Rows.Cast<DataRow>().Select(r => (int)r["时段"]));
            Assert.Equal(200m, hourly.Rows[1]["订单金额"]);

            // The after-sale detail is selected by year and month, and the exchange on order 2
            // appears as 换货.
            DataSet after = new BLL.Report.ReportFinancy().GetAfterSaleDetail(day.Year, day.Month);
            Assert.Contains(after.Tables[0].Rows.Cast<DataRow>(), r => (long)r["订单号"] == codes[2] && (string)r["类型"] == "换货");
        }

        /// <summary>
        /// Product sales for a random code prefix, with optional filters and paging.
        /// </summary>
        [Fact]
        public void ReportListsProductSalesByFilterAndPage()
        {
            DateTime day = new DateTime(1980, 1, 1).AddDays(NewId() % 3000);
            // The five-digit suffix keeps the prefix unique; the two products are prefix + "1" and
            // prefix + "2".
            string p = "Z" + (NewId() % 100000).ToString("00000");
            Sql("insert into Product(ProductCode, ProductName, RootCode, DirCode, BrandID) values('" + p + "1', '白衬衫', '1', 'A', 1), ('" + p + "2', '蓝裤子', '1', 'B', 2)");
            SeedOrders(day, O("", "", 100, true, p + "1", "M", 1), O("", "", 100, true, p + "1", "M", 1), O("", "", 60, true, p + "2", "M", 1));
            BLL.Report.Report report = new BLL.Report.Report();
            DateTime end = day.AddDays(1);
            // The null arguments turn the optional filters off; rows come back ordered by product
            // code.
            DataTable all = report.QueryProductSales(p, 1, null, day, end, null, null);
            Assert.Equal(new[] { p + "1", p + "2" }, all.Rows.Cast<DataRow>().Select(r => (string)r["商品编码"]));
            // Product 1 sold in two orders of one unit each, counted as a long.
            Assert.Equal(2L, all.Rows[0]["销售数量"]);
            Assert.Equal("白衬衫", all.Rows[0]["商品名称"]);
            // The dictionary filter is expected to keep exactly one row.
            Assert.Single(report.QueryProductSales(p, 0, new Dictionary<int, int> { { 7, 2 } }, day, end, null, null).Rows);
            // The list in the sixth position filters on DirCode, so "B" keeps only product 2.
            Assert.Equal(p + "2", report.QueryProductSales(p, 0, null, day, end, new List<string> { "B" }, null).Rows[0]["商品编码"]);
            // No product matches the value "99" in the last list, so nothing is returned.
            Assert.Empty(report.QueryProductSales(p, 0, null, day, end, null, new List<string> { "99" }).Rows);
            Assert.Empty(report.QueryProductSales(p, 2, null, day, end, null, null).Rows);

            // With page size 1, page 2 holds the second of two rows, and the pager gets its
            // totals.
            PagingInfo pager = new PagingInfo { PageSize = 1, PageNo = 2 };
            DataTable page = report.QueryProductSalesByPager(pager, p, 0, null, day, end, null, new List<string> { "1", "2" });
            Assert.Equal(p + "2", page.Rows[0]["商品编码"]);
            Assert.Equal(2, pager.Records);
            Assert.Equal(2, pager.Pages);
        }

        /// <summary>
        /// A day's stock snapshot: paged by warehouse, listed by product and exported for Excel.
        /// </summary>
        [Fact]
        public void ReportStoragePagesListsAndExportsTheStockOfADay()
        {
            DateTime day = new DateTime(1970, 1, 1).AddDays(NewId() % 3000);
            string d = Q(day);
            Sql("insert into StorageDaily(DateNo, HouseCode, ProductCode, ProductName, Size, Purchase, Sent, LastStorage, Storage) values"
                + "(" + d + ", 'BJ', 'S1', '衬衫', 'M', 10, 2, 5, 13), (" + d + ", 'BJ', 'S1', '衬衫', 'L', 0, 1, 4, 3), (" + d + ", 'BJ', 'S2', '裤子', 'M', 0, 0, 7, 7), (" + d + ", 'SH', 'S1', '衬衫', 'M', 1, 0, 0, 1)");
            // The filter values are set as properties before the query methods are called.
            ReportStorage report = new ReportStorage { DateNo = day, HouseCode = "BJ" };
            report.PageInfo = new PagingInfo { PageSize = 2, PageNo = 2 };
            // BJ has three rows; with page size 2, page 2 holds the third row, S2.
            DataTable page = report.PagingByDateNo();
            Assert.Equal("S2", page.Rows[0]["ProductCode"]);
            Assert.Equal(3, report.PageInfo.Records);
            Assert.Equal(2, report.PageInfo.Pages);
            // Two products, S1 and S2, are in BJ.
            Assert.Equal(2m, report.SumType);
            // BJ storage is 13 + 3 + 7 = 23.
            Assert.Equal(23m, report.SumStorage);
            // DtSum totals Purchase over BJ: 10 + 0 + 0 = 10.
            Assert.Equal(10L, report.DtSum.Rows[0]["Purchase"]);

            report.ProductCode = "S1";
            report.HouseCode = null;
            // With no warehouse set, S1 is listed for BJ M, BJ L and SH M.
            DataTable sizes = report.GetStockByProductCode();
            Assert.Equal(3, sizes.Rows.Count);
            // SumType here equals the S1 storage total 13 + 3 + 1 = 17.
            Assert.Equal(17m, report.SumType);

            report.HouseCode = "SH";
            // The export honours the HouseCode property; SH holds only the S1 row.
            DataTable excel = report.GetStocksExcel();
            Assert.Single(excel.Rows);
            Assert.Equal("衬衫", excel.Rows[0]["商品名称"]);
        }

        /// <summary>
        /// Sales rows over two days and two warehouses, read as pages with totals, as grouped lists
        /// and through the seven mLoadData variants that take a Hashtable.
        /// </summary>
        [Fact]
        public void SalesQueryPagesCollectsAndLoadsWorksheets()
        {
            DateTime day = new DateTime(1960, 1, 1).AddDays(NewId() % 3000);
            string d1 = Q(day), d2 = Q(day.AddDays(1));
            Sql("insert into SalesDaily(DateNo, HouseCode, ProductCode, ProductName, SaleQuantity, SaleSum, ForOrder, PurchaseOnWay, RedeployQuantity) values"
                + "(" + d1 + ", 'BJ', 'K1', '衬衫', 5, 500, 1, 10, 0), (" + d2 + ", 'BJ', 'K1', '衬衫', 3, 300, 0, 0, 2), (" + d1 + ", 'SH', 'K1', '衬衫', 4, 400, 2, 0, 0), (" + d1 + ", 'SH', 'K2', '裤子', 1, 90, 0, 0, 0)");
            string begin = day.ToString("yyyy-MM-dd"), end = day.AddDays(1).ToString("yyyy-MM-dd");
            SalesQuery query = new SalesQuery();
            query.PageInfo = new PagingInfo { PageSize = 2, PageNo = 1 };
            decimal forOrder, orderTotal, onWay, redeploy, types;
            // The out values are totals over the whole result, not just the page.
            DataTable page = query.GetSalesInfo(begin, end, null, null, 0, out forOrder, out orderTotal, out onWay, out redeploy, out types);
            Assert.Equal(new[] { "BJ", "SH" }, page.Rows.Cast<DataRow>().Select(r => (string)r["仓库"]));
            // BJ K1 adds both days: 5 + 3 = 8.
            Assert.Equal(8L, page.Rows[0]["销售数量"]);
            // Three groups (BJ K1, SH K1, SH K2), so there are three records even though the page
            // shows two.
            Assert.Equal(3, query.PageInfo.Records);
            // ForOrder 1 + 2 = 3; sales 5 + 3 + 4 + 1 = 13; in transit 10; redeploy 2; and 2
            // distinct products.
            Assert.Equal(new[] { 3m, 13m, 10m, 2m, 2m }, new[] { forOrder, orderTotal, onWay, redeploy, types });

            DataTable collected = query.GetSalesInfo("ProductCode = 'K1'", 1, begin, end, null);
            Assert.Single(collected.Rows);
            // K1 across all warehouses and both days: 5 + 3 + 4 = 12.
            Assert.Equal(12L, collected.Rows[0]["销售数量"]);
            // A one-day range with warehouse SH keeps SH's two products.
            Assert.Equal(2, query.GetSalesInfo(null, 0, begin, begin, "SH").Rows.Count);

            Hashtable hs = new Hashtable { { "BeginDate", begin }, { "EndDate", end }, { "HouseCode", "BJ" } };
            Assert.Equal(2, ((DataTable)query.mLoadData(hs)).Rows.Count);
            // BJ sales amount 500 + 300 = 800.
            Assert.Equal(800m, ((DataTable)query.mLoadData1(hs)).Rows[0]["销售金额"]);
            Assert.Single(((DataTable)query.mLoadData2(hs)).Rows);
            Assert.Equal(2, ((DataTable)query.mLoadData3(hs)).Rows.Count);
            Assert.Equal(10, ((DataTable)query.mLoadData4(hs)).Rows[0]["采购在途"]);
            Assert.Equal(2, ((DataTable)query.mLoadData5(hs)).Rows[0]["调拨数量"]);
            Assert.Equal(1, ((DataTable)query.mLoadData6(hs)).Rows[0]["占用数量"]);
            // Without BeginDate in the Hashtable, mLoadData returns a message string instead of a
            // table.
            Assert.IsType<string>(query.mLoadData(new Hashtable { { "EndDate", end } }));
        }

        /// <summary>
        /// Unsent orders whose demand exceeds stock, and web orders that were logged but never
        /// saved.
        /// </summary>
        [Fact]
        public void SCReportFindsStockLackAndLostWebOrders()
        {
            DateTime day = new DateTime(1950, 1, 1).AddDays(NewId() % 3000);
            string p = "L" + NewId();
            // Products A and B each have unsent orders; C's order was sent and has no stock row.
            long[] codes = SeedOrders(day, O("", "", 10, false, p + "A", "M", 1), O("", "", 10, false, p + "A", "M", 1), O("", "", 10, false, p + "B", "M", 1), O("", "", 10, true, p + "C", "M", 1));
            // The second log entry uses codes[0] + 7, a form code no seeded order has.
            Sql("insert into StorageDaily(DateNo, HouseCode, ProductCode, Storage) values(" + Q(day) + ", 'BJ', '" + p + "A', 1), (" + Q(day) + ", 'BJ', '" + p + "B', 1);"
                + "insert into WebOrderLog(FormCode, Price, PostTime) values(" + codes[0] + ", 10, " + Q(day) + "), (" + (codes[0] + 7) + ", 20, " + Q(day) + ")");
            SCReport report = new SCReport();
            Model.SCReportModel.StockLackReportInfo lack = report.GetStockLackReport(day.AddHours(23));
            // A needs 2 but has 1, so one product is short by 1 across 2 orders; B's single unit
            // covers its one order.
            Assert.Equal(new[] { 1, 1, 2 }, new[] { lack.LackProducts, lack.LackAmount, lack.LackOrders });
            // Before the day's orders exist, nothing is short.
            Assert.Equal(0, report.GetStockLackReport(day.AddSeconds(-1)).LackProducts);

            DataTable lost = report.QueryWebLostOrders(day);
            Assert.Single(lost.Rows);
            // Only the logged code without an order is reported.
            Assert.Equal(codes[0] + 7, lost.Rows[0]["FormCode"]);
        }

        /// <summary>
        /// Express events counted, or summed, for the day, week, month, quarter and year ending at
        /// end, returned as comma-joined text.
        /// </summary>
        [Fact]
        public void SCReportCountsExpressEventsByPeriod()
        {
            int express = NewId();
            DateTime end = new DateTime(2026, 6, 30, 23, 0, 0);
            string e = "(" + express + ", ";
            Sql("insert into ExpressEvent(ExpressID, EventType, Amount, CreateTime) values" + e + "'JuShou', 0, '2026-06-30 10:00'), " + e + "'JuShou', 0, '2026-06-25'), " + e + "'JuShou', 0, '2026-04-10'),"
                + e + "'TouShu', 0, '2026-02-01'), " + e + "'ZiXun', 0, '2026-06-30 09:00'), " + e + "'Kuan', 120, '2026-06-30 08:00'), " + e + "'Kuan', 80, '2026-01-05')");
            // The period starts are the end date itself, its week, month, quarter and year.
            DateTime day = end.Date, week = new DateTime(2026, 6, 29), month = new DateTime(2026, 6, 1), quarter = new DateTime(2026, 4, 1), year = new DateTime(2026, 1, 1);
            string condition = "ExpressID = " + express;
            SCReport report = new SCReport();
            // 'JuShou' events fall on the end day, a few days earlier in the same month and in an
            // earlier month of the quarter: 1, 1, 2, 3, 3.
            Assert.Equal("1,1,2,3,3", report.GetExpressReportJuShou(day, week, month, quarter, year, end, condition));
            Assert.Equal("0,0,0,0,1", report.GetExpressReportTouShu(day, week, month, quarter, year, end, condition));
            Assert.Equal("1,1,1,1,1", report.GetExpressReportZiXun(day, week, month, quarter, year, end, condition));
            Assert.Equal("0,0,0,0,0", report.GetExpressReportAnQi(day, week, month, quarter, year, end, condition));
            Assert.Equal("0,0,0,0,0", report.GetExpressReportZhiLiu(day, week, month, quarter, year, end, condition));
            // The total covers JuShou, TouShu and ZiXun but not Kuan: day 1 + 1 = 2, year 3 + 1 +
            // 1 = 5.
            Assert.Equal("2,2,3,4,5", report.GetExpressReportZongDe(day, week, month, quarter, year, end, condition));
            // Kuan sums Amount with two decimals (120, and 120 + 80 = 200 for the year); it takes
            // null as the condition and the express id separately.
            Assert.Equal("120.00,120.00,120.00,120.00,200.00", report.GetExpressReportKuan(day, week, month, quarter, year, end, null, express));
        }

        /// <summary>
        /// Order, cost, area, city and media statistics for three orders in two provinces, two of
        /// them sent.
        /// </summary>
        [Fact]
        public void StatCountsOrdersCostsAreasCitiesAndMedia()
        {
            DateTime day = new DateTime(1940, 1, 1).AddDays(NewId() % 3000);
            // 北京 100 sent (2 units); 保定 30 unsent (1 unit); 石家庄 70 sent (3 units); all with source
            // 1.
            SeedOrders(day, O("北京", "北京", 100, true, "X1", "M", 2, 0, 1), O("河北", "保定", 30, false, "X1", "M", 1, 0, 1), O("河北", "石家庄", 70, true, "X2", "L", 3, 0, 1));
            DateTime end = day.AddHours(20);
            Stat stat = new Stat();
            int orders;
            decimal sum;
            // Cost counts sent units only: (2 + 3) × 4 = 20; 2 sent orders totalling 100 + 70 =
            // 170.
            Assert.Equal(20m, stat.GetSentOrderCost(day, day, out orders, out sum));
            Assert.Equal(2, orders);
            Assert.Equal(170m, sum);
            // GetSummary2 returns label/value string pairs; row 3's amount is formatted with two
            // decimals.
            Assert.Equal(new[] { "订单数", "3" }, stat.GetSummary2(day, end)[0]);
            Assert.Equal(new[] { "有效订单金额", "170.00" }, stat.GetSummary2(day, end)[3]);

            // Provinces are sorted in the test because their order is not fixed.
            Assert.Equal(new[] { "北京", "河北" }, stat.AreaStat(day, end).Rows.Cast<DataRow>().Select(r => (string)r["省份"]).OrderBy(x => x));
            DataTable allAreas = stat.GetAreaAllOrderStat(day, end);
            Assert.Equal("河北", allAreas.Rows[0]["省份"]);
            // Counting unsent orders too, 河北 has 2 orders and comes first.
            Assert.Equal(2L, allAreas.Rows[0]["订单数"]);
            Assert.Equal(2, stat.CityStat(day, end).Rows.Count);
            // Sent orders cover two cities; all orders cover three.
            Assert.Equal(3, stat.GetCityAllOrderStat(day, end).Rows.Count);
            // Media counts only the 2 sent orders, while the all-order variant below sums all
            // three: 200.
            Assert.Equal(2L, stat.MediaStat(day, end).Rows[0]["订单数"]);
            Assert.Equal(200m, stat.GetAllOrderByMedia(day, end).Rows[0]["订单金额"]);
        }

        /// <summary>
        /// Product statistics by category, size, brand and best sellers, for two products of a new
        /// brand.
        /// </summary>
        [Fact]
        public void StatCountsProductSalesByCategoryBrandShirtsPantsAndHotSales()
        {
            DateTime day = new DateTime(1930, 1, 1).AddDays(NewId() % 3000);
            string p = "W" + (NewId() % 100000).ToString("00000");
            // The insert returns the generated BrandID through Sql, and it is used in the product
            // rows.
            object brandId = Sql("insert into Brand(Name) values('品牌" + p + "') returning BrandID");
            Sql("insert into Product(ProductCode, ProductName, RootCode, DirCode, BrandID) values('" + p + "A', '衬衫', '1', 'A', " + brandId + "), ('" + p + "B', '裤子', '1', 'B', " + brandId + ")");
            // A: 2 units sent and 1 unsent; B (size 32): 4 units sent.
            SeedOrders(day, O("北京", "北京", 20, true, p + "A", "M", 2), O("北京", "北京", 10, false, p + "A", "L", 1), O("北京", "北京", 30, true, p + "B", "32", 4));
            DateTime end = day.AddHours(20);
            Stat stat = new Stat();
            DataTable categories = stat.GetProductCategoryAllStat(day, end);
            // B comes before A, and its category row is named 裤子.
            Assert.Equal(new[] { "B", "A" }, categories.Rows.Cast<DataRow>().Select(r => (string)r["类别"]));
            Assert.Equal("裤子", categories.Rows[0]["类别名称"]);
            // Row 1 is category A, where only the 2 sent units count.
            Assert.Equal(2L, stat.CategoryStat(day, end).Rows[1]["销售数量"]);
            // Shirt sizes: sent orders give only M; all orders give M and L.
            Assert.Single(stat.ShirtStat(day, end).Rows);
            Assert.Equal(2, stat.GetShirtStatAllOrders(day, end).Rows.Count);
            Assert.Equal("32", stat.PantsStat(day, end).Rows[0]["尺码"]);
            Assert.Single(stat.PantsStatAllOrders(day, end).Rows);
            // All orders of the brand: 2 + 1 + 4 = 7 units.
            Assert.Equal(7L, stat.StatAllOrderByBrand(day, end).Rows[0]["销售数量"]);
            // Sent units at sell price 10: (2 + 4) × 10 = 60.
            Assert.Equal(60m, stat.StatValidOrderByBrand(day, end).Rows[0]["销售金额"]);
            // The top-1 list holds B, the best seller with 4 units.
            Assert.Equal(p + "B", stat.GetHotSales(day, end, 1).Rows.Cast<DataRow>().Single()["商品编码"]);
            Assert.Equal(2, stat.GetValidHotSales(day, end, 5).Rows.Count);
            DataTable hourly = stat.GetBrandHourlySalesData(day);
            Assert.Equal(new[] { 0, 1, 2 }, hourly.Rows.Cast<DataRow>().Select(r => (int)r["时段"]));
        }

        /// <summary>
        /// Suit sales take their names from the promotion list when one is given.
        /// </summary>
        [Fact]
        public void StatCountsSuitsAndNamesThemFromPromotions()
        {
            DateTime day = new DateTime(1920, 1, 1).AddDays(NewId() % 3000);
            long[] codes = SeedOrders(day, O("北京", "北京", 20, true, "S1", "M", 1), O("北京", "北京", 20, false, "S1", "M", 1));
            // T100 is on both orders; T200 is only on the unsent order.
            Sql("insert into OrderSuit(FormCode, SuitRowNo, SuitCode, SuitName, Price) values(" + codes[0] + ", 1, 'T100', '西装套装', 300), (" + codes[1] + ", 1, 'T100', '西装套装', 300), ("
                + codes[1] + ", 2, 'T200', '无名套装', 90)");
            DateTime end = day.AddHours(20);
            Stat stat = new Stat();
            IList<CustomSuitPromotionDTO> suits = new List<CustomSuitPromotionDTO> { new CustomSuitPromotionDTO("T100", "春季西装") };
            // Only suits in the promotion list are reported, under the promotion's name.
            DataTable named = stat.StatSuitSalesData(day, end, suits, false);
            Assert.Single(named.Rows);
            Assert.Equal("春季西装", named.Rows[0]["套装名称"]);
            Assert.Equal(2L, named.Rows[0]["套数"]);
            // With the flag true the T100 count drops to 1; the two T100 orders differ only in
            // that the first was sent.
            Assert.Equal(1L, stat.StatSuitSalesData(day, end, suits, true).Rows[0]["套数"]);
            // With no promotion list, nothing is reported.
            Assert.Empty(stat.StatSuitSalesData(day, end, null, false).Rows);
            Assert.Single(stat.GetSuitStat(day, end).Rows);
            // The all-orders list also includes T200 under its own stored name.
            Assert.Equal("无名套装", stat.GetSuitStatAllOrders(day, end).Rows[1]["套装名称"]);
        }

        /// <summary>
        /// After-sale totals, repeated exchanges, per-product and per-person counts for one day's
        /// returns, exchanges and rejections.
        /// </summary>
        [Fact]
        public void StatViewsReturnsAndExchanges()
        {
            DateTime day = new DateTime(1910, 1, 1).AddDays(NewId() % 3000);
            // Three sent orders: E1 with 2 units at 20, E2 with 1 unit at 30, E3 with 3 units at
            // 15.
            long[] codes = SeedOrders(day, O("北京", "北京", 20, true, "E1", "M", 2), O("北京", "北京", 30, true, "E2", "L", 1), O("北京", "北京", 15, true, "E3", "S", 3));
            string t = day.ToString("yyyy-MM-dd");
            string emp = "emp" + NewId();
            // Order 0 has a return of 20, an exchange of 10 that created order 2, and an exchange
            // of 5; order 1 has a ReturnsType 2 form of 30.
            Sql("insert into ReturnsForm(ReturnsCode, FormCode, ReturnsType, ReturnMoney, TotalSum, CreateTime, InTime, NewFormCode, Operator) values"
                + "('R" + codes[0] + "', " + codes[0] + ", 0, 20, 20, '" + t + " 10:00', '" + t + " 18:00', null, '" + emp + "'),"
                + "('C" + codes[0] + "', " + codes[0] + ", 1, 0, 10, '" + t + " 11:00', null, " + codes[2] + ", '" + emp + "'),"
                + "('D" + codes[0] + "', " + codes[0] + ", 1, 0, 5, '" + t + " 12:00', null, null, 'other'),"
                + "('J" + codes[1] + "', " + codes[1] + ", 2, 0, 30, '" + t + " 13:00', null, null, 'other');"
                + "insert into ReturnsDetail(ReturnsCode, ProductCode, ProductName, Amount) values('R" + codes[0] + "', 'E1', '衬衫', 2), ('C" + codes[0] + "', 'E1', '衬衫', 1)");
            DateTime end = day.AddHours(20);
            Stat stat = new Stat();
            int orders, ordersSum, returns, rejects, changes, changeOut;
            decimal returnsSum, rejectsSum, changesSum, changeOutSum;
            stat.AfterSalesView(day, end, out orders, out ordersSum, out returns, out returnsSum, out rejects, out rejectsSum, out changes, out changesSum, out changeOut, out changeOutSum);
            // The 6 is the unit total 2 + 1 + 3; one return, one type 2 form, two exchanges and
            // one exchange that produced a new order.
            Assert.Equal(new[] { 3, 6, 1, 1, 2, 1 }, new[] { orders, ordersSum, returns, rejects, changes, changeOut });
            // Exchanges are 10 + 5 = 15; the last 30 equals order 2's 3 units at sell price 10.
            Assert.Equal(new[] { 20m, 30m, 15m, 30m }, new[] { returnsSum, rejectsSum, changesSum, changeOutSum });
            // Order 0 was exchanged twice.
            Assert.Equal(2L, stat.RepetitiousChangeView(day, end).Tables[0].Rows[0]["换货次数"]);
            Assert.Equal(new[] { "换货", "2", "15.00" }, stat.GetReturnReplaceBaseStat(day, end)[1]);

            // The extra condition is raw SQL on the detail alias d; the row holds the month, the
            // product, 2 returned units and 1 exchanged unit.
            DataTable products = stat.GetReturnReplaceProductsStat(day, end, "d.ProductCode = 'E1'", true, true, true);
            Assert.Equal(new object[] { day.ToString("yyyy-MM"), "E1", "衬衫", 2L, 1L }, products.Rows[0].ItemArray);
            Assert.Single(stat.GetReturnReplaceProductsStat(day, end, null, false, false, false).Rows);
            Assert.Equal(3, stat.GetSendProductAmount(day, end, null, null, false, false, false).Rows.Count);
            // The first filter applies to orders (alias o) and the second to details (alias d);
            // prices above 16 and products other than E2 leave only E1.
            DataTable sent = stat.GetSendProductAmount(day, end, "o.Price > 16", "d.ProductCode <> 'E2'", true, false, true);
            Assert.Equal(new object[] { "E1", "商品E1", 2L }, sent.Rows[0].ItemArray);

            // The operator's row covers the return and the exchange entered under emp.
            Assert.Equal(new object[] { emp, 1L, 1L, 0L, 2L }, stat.GetReturnReplaceStatForPerson(day, 0, emp).Rows[0].ItemArray);
            Assert.Equal(2, stat.GetReturnReplaceStatForPerson(day, 1, "").Rows.Count);
            // All four forms count toward 合计.
            Assert.Equal(4L, stat.GetReturnReplaceStatForTotal(day, 0).Rows[0]["合计"]);
        }

        /// <summary>
        /// Lookup lists: warehouses, brands, return reasons and category names.
        /// </summary>
        [Fact]
        public void StatListsHousesBrandsReasonsAndCategories()
        {
            string house = "RH" + NewId() % 10000000;
            // A reason stored with IsUse false, used to check that the add-reason list leaves it
            // out.
            Sql("insert into Storehouse(HouseCode, HouseName) values('" + house + "', '报表库'); insert into ReturnReason(Reason, IsUse) values('停用原因', false)");
            // The business class adds a reason that the add-reason list must include.
            new BLL.Order.AfterSales.ReturnReason().InsertNewReasonDetail("褪色" + house, "2");
            Stat stat = new Stat();
            Assert.Contains(stat.GetAllStoreHouse().Rows.Cast<DataRow>(), r => (string)r["HouseCode"] == house);
            Sql("insert into Brand(Name) values('品牌" + house + "')");
            Assert.Contains(Rows(stat.GetAllBrand()), r => (string)r["Name"] == "品牌" + house);
            // The plain reason list still contains the disabled reason.
            Assert.Contains(stat.GetReturnReason().Rows.Cast<DataRow>(), r => "停用原因".Equals(r["Reason"]));
            string[] used = stat.GetReturnReasonForAddReason().Rows.Cast<DataRow>().Select(r => r["Reason"] as string).ToArray();
            // 尺码偏大 is not inserted here, so it has to exist already.
            Assert.Contains("尺码偏大", used);
            Assert.Contains("褪色" + house, used);
            Assert.DoesNotContain("停用原因", used);
            Hashtable categories = stat.GetCategoryCodeAndName();
            // The Hashtable maps category code to name.
            Assert.Equal("服装", categories["1"]);
        }

        /// <summary>
        /// Cash- and pay-on-delivery results per city, plus a 合计 row added last.
        /// </summary>
        [Fact]
        public void StatSumsDeliveriesOnPaymentWithATotalRow()
        {
            DateTime day = new DateTime(1900, 1, 1).AddDays(NewId() % 3000);
            long code = 5000000000L + NewId();
            string t = Q(day);
            // Three COD deliveries (Result 2, 4, 0) and one DAP delivery (Result 3).
            Sql("insert into CODDelivery(FormCode, City, PayType, Result, SendTime) values(" + code + ", '北京', 'COD', 2, " + t + "), (" + (code + 1) + ", '北京', 'COD', 4, " + t + "), ("
                + (code + 2) + ", '上海', 'COD', 0, " + t + "), (" + (code + 3) + ", '上海', 'DAP', 3, " + t + ")");
            Stat stat = new Stat();
            DataTable cod = stat.GetCODStat(day, day.AddHours(1));
            Assert.Equal(3, cod.Rows.Count);
            // The total row holds 3 deliveries, with one count in each of three result columns,
            // all as decimals.
            Assert.Equal(new object[] { "合计", 3m, 1m, 0m, 1m, 0m, 1m }, cod.Rows[2].ItemArray);
            DataTable dap = stat.GetDAPStat(day, day.AddHours(1));
            Assert.Equal(new object[] { "合计", 1m, 0m, 0m, 0m, 1m, 0m }, dap.Rows[1].ItemArray);
        }

        /// <summary>
        /// Sales forecast from average daily sales and total stock, plus a stock transfer to cover
        /// a negative warehouse.
        /// </summary>
        [Fact]
        public void StatForecastsStockAndSuggestsRedeploys()
        {
            DateTime day = new DateTime(1890, 1, 1).AddDays(NewId() % 3000);
            string p = "F" + NewId();
            string d = Q(day);
            // Sales are 6 and 4 over two days; stock is 20 in BJ, -3 in SH and 5 in GZ.
            Sql("insert into Product(ProductCode, ProductName, RootCode, DirCode) values('" + p + "', '衬衫', '1', 'A');"
                + "insert into SalesDaily(DateNo, HouseCode, ProductCode, SaleQuantity) values(" + d + ", 'BJ', '" + p + "', 6), ('" + day.AddDays(1).ToString("yyyy-MM-dd") + "', 'BJ', '" + p + "', 4);"
                + "insert into StorageDaily(DateNo, HouseCode, ProductCode, Size, Storage) values(" + d + ", 'BJ', '" + p + "', 'M', 20), (" + d + ", 'SH', '" + p + "', 'M', -3), (" + d + ", 'GZ', '" + p + "', 'L', 5)");
            Stat stat = new Stat();
            string forecast = stat.GetProductForecast(p, 50, day.AddDays(2).ToString("yyyy-MM-dd"), day, day.AddDays(1));
            // The average is (6 + 4) / 2 = 5 and stock is 20 - 3 + 5 = 22; the expected dates are
            // the end date plus whole days: 22 / 5 = 4.4 gives 4 days, and (22 + 50) / 5 = 14.4
            // gives 14 days.
            Assert.Equal(p + " 日均销量5, 现有库存22可售至" + day.AddDays(5).ToString("yyyy-MM-dd") + ", 采购50件到货后可售至" + day.AddDays(15).ToString("yyyy-MM-dd"), forecast);
            // With no sales in the range, the text ends with 无法预测.
            Assert.EndsWith("无法预测", stat.GetProductForecast(p, 50, "2026-01-01", day.AddDays(-9), day.AddDays(-1)));

            DataSet categories = stat.GetCategoryStocksStat(day);
            // At least 22 because other products may share category A.
            Assert.Contains(categories.Tables[0].Rows.Cast<DataRow>(), r => (string)r["类别"] == "A" && (long)r["库存"] >= 22);
            DataTable suggestion = stat.GetRedeploySuggestion(day);
            DataRow row = suggestion.Rows.Cast<DataRow>().Single(r => (string)r["商品编码"] == p);
            // Size M is moved from BJ to SH in the 3 units that cover SH's -3.
            Assert.Equal(new object[] { p, "M", "BJ", "SH", 3 }, row.ItemArray);
        }

        /// <summary>
        /// Gift card use per batch, and customer-service tasks grouped by department or by person.
        /// </summary>
        [Fact]
        public void StatReportsGiftCardUsageAndCustomerServiceWork()
        {
            string batch = "B" + NewId();
            Sql("insert into GiftCard(CardID, CardSum, Balance, BatchID, EndTime) values('" + batch + "-1', 100, 100, '" + batch + "', '2030-01-01'), ('" + batch + "-2', 100, 40, '" + batch + "', '2030-01-01')");
            DataTable usage = new Stat().GetGiftCardUsage(batch);
            // Two cards of 100 with balances 100 and 40: one card used, 60 spent and 140 left.
            Assert.Equal(new object[] { batch, 2L, 1L, 60m, 140m }, usage.Rows[0].ItemArray);

            DateTime day = new DateTime(1880, 1, 1).AddDays(NewId() % 3000);
            string t = Q(day);
            // 客服一部 has one closed task (OffTime set) and one open task; 客服二部 has one open task.
            Sql("insert into OrderTask(ToDept, InputMan, CreateTime, OffTime) values('客服一部', '甲', " + t + ", " + t + "), ('客服一部', '乙', " + t + ", null), ('客服二部', '甲', " + t + ", null)");
            Stat stat = new Stat();
            DataTable byDept = stat.GetCSReport(day, day.AddHours(1));
            // 客服一部: 2 tasks, 1 of them closed.
            Assert.Equal(new object[] { "客服一部", 2L, 1L }, byDept.Rows[0].ItemArray);
            // The extra arguments are a raw filter, a grouping column and a department; without 乙,
            // 甲 has one task, and it is closed.
            DataTable byMan = stat.GetCSReport(day, day.AddHours(1), "InputMan <> '乙'", "InputMan", "客服一部");
            Assert.Equal(new object[] { "甲", 1L, 1L }, byMan.Rows.Cast<DataRow>().Single().ItemArray);
        }
    }
}
