/*
 * Integration tests that drive the ERP stock voucher business objects against a real database:
 * scrap notes, bad-goods reports, returns to supplier (Backtrack), purchases, return batches and
 * customer returns. Private helpers write the rows these vouchers depend on (storehouses with
 * stock, suppliers, contracts, orders) straight into tables through DatabaseFixture.Scalar. The
 * business classes then build and advance the vouchers, and Stock reads quantities back to check
 * their effect. Fresh codes from Unique give each test its own storehouses, suppliers and
 * vouchers. Unit-of-work tests open a unit through the service locator and expect the work to be
 * kept only after Complete.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.ERP.BLL.Defective;
using Selnotec.ERP.BLL.Stock.Voucher;
using Selnotec.ERP.Model.Stock.Voucher;
using Xunit;

namespace Selnotec.ERP.Tests
{
    /// <summary>
    /// Tests that share the xUnit collection "db" are never run in parallel with each other, so
    /// stock counts and database-wide sequences are not changed under a running test.
    /// </summary>
    [Collection("db")]
    public class PurchaseVoucherTests
    {
        /// <summary>
        /// Both bounds are computed once, when the class is first used: one hour before that moment
        /// and two hours after. Time-window queries in the tests use them to catch rows created
        /// during the run.
        /// </summary>
        private static readonly DateTime From = DateTime.Now.AddHours(-1), To = DateTime.Now.AddHours(2);

        /// <summary>
        /// Delegates to DatabaseFixture.Unique with a fixed 7, so every generated code in this
        /// class is built the same way from its prefix.
        /// </summary>
        private static string Unique(string prefix)
        {
            return DatabaseFixture.Unique(prefix, 7);
        }

        // 库存、供应商、合同、订单属其它区域, 在此直接写入
        private static string NewHouse(params object[] stock)
        {
            // The generated code is upper-cased before use, and tests later expect voucher numbers
            // to start with a prefix plus this exact code (for example "BC" + h or "JH" + h).
            string h = Unique("H").ToUpper();
            DatabaseFixture.Scalar(string.Format("insert into Storehouse(HouseCode, HouseName) values('{0}', '库房{0}')", h));
            // Stock arrives in flat groups of four: product code, good Quality, Broken and
            // Unrepaired. For example, NewHouse("S2000001", 0, 9, 0) adds one Storage row with 9
            // broken and nothing else. An argument count that is not a multiple of four makes
            // stock[i + n] throw IndexOutOfRangeException. With no arguments, the house gets no
            // Storage rows at all.
            for (int i = 0; i < stock.Length; i += 4)
            {
                DatabaseFixture.Scalar(string.Format("insert into Storage(HouseCode, ProductCode, ProductName, Quality, Broken, Unrepaired) values('{0}', '{1}', '衬衫', {2}, {3}, {4})",
                    h, stock[i], stock[i + 1], stock[i + 2], stock[i + 3]));
            }
            return h;
        }

        /// <summary>
        /// Sums one Storage column for a house and product. The column name goes straight into the
        /// SQL text, so any stock column can be read, such as "Broken", "Unrepaired" or
        /// "BrokenOnWay". coalesce turns "no row" into 0, so a product never stocked reads as 0
        /// instead of failing the conversion.
        /// </summary>
        private static int Stock(string house, string product, string column = "Quality")
        {
            return Convert.ToInt32(DatabaseFixture.Scalar(string.Format("select coalesce(sum({2}), 0) from Storage where HouseCode = '{0}' and ProductCode = '{1}'", house, product, column)));
        }

        private static int NewSupplier()
        {
            // The insert returns the new SupplierID through "returning". ReturnAddress is set here
            // because Backtrack.View is later expected to show it as BackAddress.
            return Convert.ToInt32(DatabaseFixture.Scalar(string.Format("insert into Supplier(SupplierName, ReturnAddress) values('{0}', '北京退货处') returning SupplierID", Unique("供应商"))));
        }

        private static string NewContract(int supplierId, string clothesCode, int unitPrice, int amount)
        {
            // Writes a contract with InTaxRate 0.17 and one purchase line. The line's ProductCode
            // is the first seven characters of the clothes code, so clothesCode must be at least
            // seven characters long or Substring throws. Tests then read 0.17m back as the tax
            // rate, and check UnitPrice and Amount against the purchases made under this contract.
            string code = Unique("HT");
            DatabaseFixture.Scalar(string.Format("insert into Contract(Code, SupplierID, InTaxRate) values('{0}', {1}, 0.17); insert into ContractPurchaseProject(ContractCode, ProductCode, ClothesCode, " +
                "UnitPrice, Amount) values('{0}', '{2}', '{3}', {4}, {5})", code, supplierId, clothesCode.Substring(0, 7), clothesCode, unitPrice, amount));
            return code;
        }

        /// <summary>
        /// Short builder for the List&lt;string&gt; arguments that many query methods take, such as
        /// house lists and voucher-code lists.
        /// </summary>
        private static List<string> L(params string[] items)
        {
            return items.ToList();
        }

        /// <summary>
        /// Enumerable.Single throws unless the table holds exactly one row, so calling One also
        /// asserts the row count.
        /// </summary>
        private static DataRow One(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Single();
        }

        /// <summary>
        /// Projects one typed column from every row in table order, so callers can compare it with
        /// an ordered array. DataRowExtensions.Field&lt;T&gt; throws if a value cannot be cast to
        /// T.
        /// </summary>
        private static IEnumerable<T> Col<T>(DataTable table, string column)
        {
            return table.Rows.Cast<DataRow>().Select(r => r.Field<T>(column));
        }

        /// <summary>
        /// Assert.Throws&lt;Exception&gt; passes only when the thrown exception is exactly
        /// System.Exception, not a subclass. The returned message is what tests compare with the
        /// expected business error texts.
        /// </summary>
        private static string Error(Action action)
        {
            return Assert.Throws<Exception>(action).Message;
        }

        private static IUnitOfWork Unit()
        {
            // Resolves the unit-of-work factory registered under this name and opens a unit with
            // the default definition. Tests that dispose the unit without calling Complete expect
            // everything done inside it to be discarded.
            return ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition);
        }

        private static Scrap NewScrap(string house)
        {
            // Make is called straight after the required fields are set. The tests that follow
            // rely on it assigning ScrapNo and the initial status "已制单未确认".
            Scrap scrap = new Scrap { HouseCode = house, MakeBy = "库管", RemarkMake = "霉变", UpdateBy = "库管" };
            scrap.Make();
            return scrap;
        }

        /// <summary>
        /// Takes one scrap note through make, confirm and audit-field edits, then finds it through
        /// the condition query and both Excel export overloads.
        /// </summary>
        [Fact]
        public void ScrapIsMadeStepsThroughStatusesAndIsQueriedAndExported()
        {
            string h = NewHouse();
            Scrap sc = NewScrap(h);
            Assert.Equal("已制单未确认", sc.StatusName);
            Assert.True(new ScrapDetail().InsertScrapDetail(sc.ScrapNo, "S1000001", "衬衫", 2, "件", "L", "库管"));
            // The status is set on the object and also passed to Save, and Save is expected to
            // persist the confirmer and a ConfirmTime later than From.
            sc.Status = Scrap.ScrapStatusEnum.Confirm;
            sc.ConfirmBy = "质检";
            Assert.True(sc.Save(Scrap.ScrapStatusEnum.Confirm));
            Scrap viewed = new Scrap();
            viewed.View(sc.ScrapNo);
            // Packing several values into object arrays lets one assertion compare them all at
            // once; the third element just checks that ConfirmTime falls inside the run's window.
            Assert.Equal(new object[] { Scrap.ScrapStatusEnum.Confirm, "质检", true }, new object[] { viewed.Status, viewed.ConfirmBy, viewed.ConfirmTime > From });
            // Save without a status argument is expected to keep the edited QualitySum and
            // RemarkAudit, as the re-view below checks.
            viewed.QualitySum = 2;
            viewed.RemarkAudit = "同意";
            Assert.True(viewed.Save());
            viewed.View(sc.ScrapNo);
            Assert.Equal(new object[] { 2, "同意" }, new object[] { viewed.QualitySum, viewed.RemarkAudit });

            Scrap.ScrapQueryTimeType make = Scrap.ScrapQueryTimeType.MakeTime;
            // Filters on the make-time window, this house, the product and the Confirm status
            // together, and expects exactly this scrap back.
            Assert.Equal(sc.ScrapNo, sc.GetScrapByConditions(From, To, true, make, h, "S1000001", true, Scrap.ScrapStatusEnum.Confirm, true).Single().ScrapNo);
            DataRow excel = One(sc.GetScrapDetailForExcelOutput(sc.ScrapNo));
            // In the export, the status comes back as display text ("已确认未审核"), not as the enum,
            // and the quantity as the inserted 2.
            Assert.Equal(new object[] { "已确认未审核", 2 }, new[] { excel["报废单状态"], excel["数量"] });
            // This overload searches on confirm time with an empty product, a false flag and
            // UnKonwn as the status. It is expected to return this scrap's single line.
            Assert.Single(sc.GetScrapDetailForExcelOutput(From, To, true, Scrap.ScrapQueryTimeType.ConfirmTime, h, "", false, Scrap.ScrapStatusEnum.UnKonwn, true).Rows);
        }

        [Fact]
        public void ScrapStatusRulesAndUnknownVouchers()
        {
            // Checks the status rules: a fresh note passes ValidStatus(), OutStock is not a valid
            // next step from it, and a cancelled note fails ValidStatus().
            Scrap sc = NewScrap(NewHouse());
            Assert.True(sc.ValidStatus());
            Assert.False(sc.ValidStatus(Scrap.ScrapStatusEnum.OutStock));
            sc.Status = Scrap.ScrapStatusEnum.Cancelled;
            sc.CancelBy = "库管";
            Assert.True(sc.Save(Scrap.ScrapStatusEnum.Cancelled));
            Assert.Equal("已取消", sc.StatusName);
            Assert.False(sc.ValidStatus());

            // Viewing a number that does not exist is expected to clear ScrapNo to null rather
            // than throw. Saving such a note returns false.
            Scrap missing = new Scrap { ScrapNo = "FPNONE" };
            missing.View();
            Assert.Null(missing.ScrapNo);
            Assert.False(new Scrap { ScrapNo = "FPNONE", RemarkMake = "x" }.Save());
        }

        [Fact]
        public void ScrapLinesAreModifiedReplacedClearedAndOutStocked()
        {
            // S2000001 starts with 9 broken and S2000002 with 4 broken; scrapping takes stock from
            // Broken, not Quality.
            string h = NewHouse("S2000001", 0, 9, 0, "S2000002", 0, 4, 0);
            string no = NewScrap(h).ScrapNo;
            ScrapDetail lines = new ScrapDetail();
            new ScrapDetail { ScrapNo = no, ProductCode = "S2000001", ProductName = "衬衫", Quality = 2, Unit = "件", Size = "L", UpdateBy = "库管" }.InsertScrapDetail();
            // ScrapDetailModify changes the quantity of an existing line from 2 to 3 in place.
            Assert.True(lines.ScrapDetailModify(no, "S2000001", 3));
            Assert.Equal(3, One(lines.GetDetailbyScrapID(no))["Quality"]);

            // 变更单: 导入明细, 删去一行, 加两行, 再替换报废单明细
            Assert.True(lines.GetDetailbyScrapIDForModify(no));
            // Within the change-order steps, the S2000001 line is removed and re-added at 4, and a
            // second product is added at 4. InsertScrapDetailBatch then replaces the live lines,
            // leaving two lines of 4 each.
            Assert.True(lines.DeleteDetailModify(no, "S2000001"));
            Assert.True(lines.InsertDetailModify(no, "S2000001", "衬衫", 4, "件", "L", "库管"));
            Assert.True(lines.InsertDetailModify(no, "S2000002", "衬衫", 4, "件", "M", "库管"));
            Assert.True(lines.InsertScrapDetailBatch(no, "主管"));
            Assert.Equal(new[] { 4, 4 }, Col<int>(lines.GetDetailbyScrapID(no), "Quality"));
            Scrap sc = new Scrap();
            sc.View(no);
            // The header's QualitySum is expected to follow the replaced lines: 4 + 4 = 8.
            Assert.Equal(8, sc.QualitySum);

            // The first OutStock of S2000001 succeeds and the repeat returns false, so a line is
            // taken out of stock at most once. OutStockBatch then handles the remaining line.
            Assert.True(lines.OutStock(no, "S2000001", 4, "10.0.0.1"));
            Assert.False(lines.OutStock(no, "S2000001", 4, "10.0.0.1"));
            Assert.True(lines.OutStockBatch(no, "10.0.0.1"));
            Assert.True(lines.ScrapAddBrokenOnWay(no, "S2000002", 2));
            // Broken stock traced through: S2000001 goes 9 − 4 = 5, S2000002 goes 4 − 4 = 0, and
            // ScrapAddBrokenOnWay records 2 in BrokenOnWay for S2000002.
            Assert.Equal(new[] { 5, 0, 2 }, new[] { Stock(h, "S2000001", "Broken"), Stock(h, "S2000002", "Broken"), Stock(h, "S2000002", "BrokenOnWay") });
            Assert.True(lines.ClearScrapDetail(no));
            Assert.Empty(lines.GetDetailbyScrapID(no).Rows);
        }

        /// <summary>
        /// Covers two report types on one product with 5 good units: TypeID 0 and TypeID 2, which
        /// GetTypeName shows as "残品报修".
        /// </summary>
        [Fact]
        public void BadReportsMoveStockAndAreSearchedExportedAndQueried()
        {
            string h = NewHouse("B1000001", 5, 0, 0);
            Bad bad = new Bad { HouseCode = h, Maker = "库管", ByPeople = "张三", Reason = "破损", BurdeMan = "李四", TypeID = 0 };
            bad.Add();
            // The report number is expected to be "BC" followed by the house code and more
            // characters.
            Assert.StartsWith("BC" + h, bad.BadID);
            new BadDetail(bad.BadID, "B1000001", "衬衫", "件", 2, "L", "污渍").Add();
            Bad repair = new Bad { HouseCode = h, Maker = "库管", ByPeople = "张三", TypeID = 2 };
            repair.Add();
            // AddByUnit returns 1 on success; the test below shows −1 when stock is short.
            Assert.Equal(1, new BadDetail { BadID = repair.BadID, ProductCode = "B1000001", Amount = 1, BadTypeName = "报修" }.AddByUnit());
            // Five good units end as 3 good, 1 broken and 1 unrepaired. The total stays 5: the
            // reports move units between kinds, they do not remove them.
            Assert.Equal(new[] { 3, 1, 1 }, new[] { Stock(h, "B1000001"), Stock(h, "B1000001", "Broken"), Stock(h, "B1000001", "Unrepaired") });
            Assert.Equal("衬衫", new BadDetail { BadID = repair.BadID }.GetDetails().Rows[0]["ProductName"]);
            Assert.Equal("残品报修", Bad.GetTypeName(repair.TypeID));

            // −1 and empty strings act as "any" here, and both reports are expected back in
            // creation order.
            DataTable found = bad.Search("", From, To, "张三", h, -1, "", "B1000001");
            Assert.Equal(new[] { bad.BadID, repair.BadID }, Col<string>(found, "BadID"));
            // The export filters by TypeID 0 and the line reason, so only the first report
            // matches. Its column headers are display texts.
            Assert.Equal("李四", One(bad.Export("", From, To, "", h, 0, "污渍", ""))["责任人"]);
            Assert.Equal(bad.BadID, One(bad.ReturnBrokenQuery("B1000001", h, From, To))["BadID"]);
            Assert.Single(new BadDetail().GetDetailOrderByProductCode(bad.BadID).Rows);
            Assert.Single(new BadDetail().GetDetailOrderByQualityPos(bad.BadID).Rows);
            // Only 3 good units remain, so a 9-unit line is refused with the exception "库存不足"
            // instead of driving stock negative.
            Assert.Equal("库存不足", Error(() => new BadDetail(bad.BadID, "B1000001", "衬衫", "件", 9, "L", "污渍").Add()));
        }

        /// <summary>
        /// Shows that report header and lines written through a unit of work reach the database
        /// only after Complete.
        /// </summary>
        [Fact]
        public void BadReportInAUnitOfWorkIsKeptOnlyWhenCompleted()
        {
            string h = NewHouse("B2000001", 5, 0, 0);
            Bad bad = new Bad { HouseCode = h, Maker = "库管", ByPeople = "王五", TypeID = 0 };
            // The unit is disposed without Complete, so the 2 units taken inside it are rolled
            // back and stock still reads 5.
            using (Unit())
            {
                bad.AddByUnitWork();
                Assert.Equal(1, new BadDetail { BadID = bad.BadID, ProductCode = "B2000001", Amount = 2 }.AddByUnit());
            }
            Assert.Equal(5, Stock(h, "B2000001"));

            using (IUnitOfWork unit = Unit())
            {
                bad.AddByUnitWork();
                // Inside the completed unit, a line of 6 against 5 in stock returns −1 and changes
                // nothing, while the following line of 2 still succeeds. Final stock is 5 − 2 = 3.
                Assert.Equal(-1, new BadDetail { BadID = bad.BadID, ProductCode = "B2000001", Amount = 6 }.AddByUnit());
                Assert.Equal(1, new BadDetail { BadID = bad.BadID, ProductCode = "B2000001", Amount = 2 }.AddByUnit());
                unit.Complete();
            }
            Assert.Equal(3, Stock(h, "B2000001"));
            // The header added in the kept unit is the only one found under this BadID, as the
            // single row shows.
            Assert.Single(bad.Search(bad.BadID, From, To, "", "", -1, "", "").Rows);
        }

        private static Backtrack NewBacktrack(string house, int supplier, string product, int quality, int broken, int unrepaired)
        {
            // Add must run before AddDetail so the detail can use the BacktrackCode that Add
            // assigned. Each return starts as a draft, with one line at unit price 10 and tax rate
            // 17.
            Backtrack b = new Backtrack { HouseCode = house, SupplierID = supplier, Remark = "质量问题", Maker = "采购" };
            b.Add();
            b.AddDetail(new BacktrackDetail { ProductCode = product, ProductName = "衬衫", Size = "L", Quality = quality, Broken = broken, Unrepaired = unrepaired, UnitPrice = 10m, TaxRate = 17m });
            return b;
        }

        [Fact]
        public void BacktrackIsAddedConfirmedOutStockedViewedAndSearched()
        {
            int s = NewSupplier();
            // House stock is 5 good, 2 broken and 1 unrepaired; the return asks for 3, 2 and 1.
            string h = NewHouse("T1000001", 5, 2, 1);
            Backtrack b = NewBacktrack(h, s, "T1000001", 3, 2, 1);
            b.GetDetail();
            // The tax rate is entered as 17 and read back as 0.17, so the detail expects a
            // percentage on input and stores a fraction.
            Assert.Equal(0.17m, b.DetailTable.Rows[0]["TaxRate"]);
            b.Manager = "经理";
            // Confirm needs Manager set, and Auditing needs HouseAdmin. An empty string from
            // Auditing means stock was taken out; a second call returns "已经提交过了" instead of
            // deducting again.
            b.Confirm();
            Assert.Single(b.GetConfirmedByStoreHouse(b.BacktrackCode, L(h), "").Rows);
            Assert.Equal(3, b.GetConfirmedByStoreHouse1("", L(), h).Rows[0]["Quality"]);
            b.HouseAdmin = "库管";
            Assert.Equal("", b.Auditing());
            Assert.Equal("已经提交过了", b.Auditing());
            // After audit, stock is 5 − 3 = 2 good, 2 − 2 = 0 broken and 1 − 1 = 0 unrepaired.
            Assert.Equal(new[] { 2, 0, 0 }, new[] { Stock(h, "T1000001"), Stock(h, "T1000001", "Broken"), Stock(h, "T1000001", "Unrepaired") });
            Assert.True(b.ExistsOutStock(b.BacktrackCode));

            Backtrack viewed = new Backtrack { BacktrackCode = b.BacktrackCode };
            viewed.View();
            // Status 2 is the stock-out state reached by Auditing. BackAddress comes from the
            // supplier's ReturnAddress.
            Assert.Equal(new object[] { 2, "经理", "北京退货处" }, new object[] { viewed.Status, viewed.Manager, viewed.BackAddress });
            int amount;
            decimal sum;
            // Filters on this house, admin and supplier for today. The out parameters total the
            // returned lines.
            Assert.Equal(b.BacktrackCode, One(viewed.SearchOutStock("", h, "库管", s, "", DateTime.Today, DateTime.Today, -1, 0, "", out amount, out sum))["BacktrackCode"]);
            // amount = 3 + 2 + 1 = 6 units, and sum = 6 × unit price 10 = 60.
            Assert.Equal(new[] { 6m, 60m }, new[] { amount, sum });
            // The export is expected to report the 2 broken units in its "残品数" column.
            Assert.Equal(2, viewed.ExportDetail("", h, "", s, "", DateTime.Today, DateTime.Today, 0, -1, "").Rows[0]["残品数"]);
            Assert.Single(viewed.GetByStatus(2, "", L(h)).Rows);
            Assert.Contains(b.BacktrackCode, Col<string>(viewed.GetByStatus1(2, ""), "BacktrackCode"));
            // Search takes a raw SQL fragment that starts with " and " and is appended to its
            // query, with b as the backtrack alias.
            Assert.Single(viewed.Search(" and b.HouseCode = '" + h + "'").Rows);
            Assert.Single(viewed.GetDeatilByBacktrackCodes(L(b.BacktrackCode)).Rows);
            viewed.GetDetailWithPos();
            // GetDetailWithPos also carries the house's current good stock, which after the
            // stock-out is 2.
            Assert.Equal(2, viewed.DetailTable.Rows[0]["StorageQuality"]);
        }

        [Fact]
        public void BacktrackOutStockNeedsEveryKindOfStockAndCanBeCancelled()
        {
            int s = NewSupplier();
            // One unit of each stock kind is on hand, so each of the three returns below asks for
            // 2 of just one kind.
            string h = NewHouse("T2000001", 1, 1, 1);
            // Each return is confirmed and audited in turn, so the messages come out in this
            // order: good stock short for (2,0,0), stock awaiting repair short for (0,0,2), and
            // broken stock short for (0,2,0).
            Assert.Equal(new[] { "部分商品正品库存不足", "部分商品待修理品库存不足", "部分商品残品库存不足" },
                new[] { NewBacktrack(h, s, "T2000001", 2, 0, 0), NewBacktrack(h, s, "T2000001", 0, 0, 2), NewBacktrack(h, s, "T2000001", 0, 2, 0) }.Select(b => { b.Confirm(); return b.Auditing(); }));
            Backtrack draft = NewBacktrack(h, s, "T2000001", 1, 0, 0);
            // The draft was never confirmed, yet Auditing is expected to return the same "已经提交过了"
            // message and leave it out of stock.
            Assert.Equal("已经提交过了", draft.Auditing());
            draft.Cancel();
            draft.View();
            Assert.Equal((int)Backtrack.BacktrackStatus.cancel, draft.Status);
            Assert.False(draft.ExistsOutStock(draft.BacktrackCode));
            // CrtBacktrackCode is expected to produce a new code of "TG" plus the house code,
            // replacing the cancelled draft's code on the object.
            draft.CrtBacktrackCode();
            Assert.StartsWith("TG" + h, draft.BacktrackCode);

            // This return uses Add1 with the FanKu supplier fields and BacktrackType "1". The
            // later SearchOutStock with 1 as its second numeric argument finds it.
            Backtrack second = new Backtrack { HouseCode = h, SupplierID = s, Maker = "采购", mSupplierIDFanKu = s, mSupplierIDFanName = "返库供应商", BacktrackType = "1" };
            second.Add1();
            second.AddDetail(new BacktrackDetail { ProductCode = "T2000001", ProductName = "衬衫", Quality = 1, UnitPrice = 10m });
            second.Confirm();
            second.Auditing();
            int amount;
            decimal sum;
            Assert.Single(second.SearchOutStock("", h, "", 0, "", DateTime.Today, DateTime.Today, 0, 1, "", out amount, out sum).Rows);
            Assert.Equal(1, amount);
        }

        [Fact]
        public void BacktrackReadsItsContractAndChecksContractChangesAndRatification()
        {
            int s = NewSupplier();
            string c = NewContract(s, "T3000001", 12, 10);
            // The return is made in a house with no stock, since only the contract lookups and
            // contract-code checks matter here.
            Backtrack b = NewBacktrack(NewHouse(), s, "T3000001", 1, 0, 0);
            // The contract lookups read what NewContract wrote: tax rate 0.17, product code
            // T3000001 (the clothes code cut to seven characters) and unit price 12.
            Assert.Equal(0.17m, b.GetInTaxRateByContractCode(c));
            Assert.Equal("T3000001", b.GetProductCodeByContractCode(c).Tables[0].Rows[0]["ProductCode"]);
            Assert.Equal(12m, b.GetUnitPriceByContractCodeSkuId(c, "T3000001").Tables[0].Rows[0]["UnitPrice"]);
            b.UpdateContractCode(b.BacktrackCode, c);
            b.View();
            Assert.Equal(c, b.ContractCode);
            string other = NewContract(NewSupplier(), "T3000001", 12, 10);
            // UpdateContractCode checks in this order: the contract must belong to the return's
            // supplier, the contract must not be closed, and the return must not already be
            // settled (PayState 1). Each case throws its own message.
            Assert.Equal("合同号不正确，或者不属于该供应商", Error(() => b.UpdateContractCode(b.BacktrackCode, other)));
            DatabaseFixture.Scalar("update Contract set IsClosed = true where Code = '" + c + "'");
            Assert.Equal("合同已结算完成，不能再使用", Error(() => b.UpdateContractCode(b.BacktrackCode, c)));
            DatabaseFixture.Scalar("update Backtrack set PayState = 1 where BacktrackCode = '" + b.BacktrackCode + "'");
            Assert.Equal("返厂单已结算，不能再修改合同号", Error(() => b.UpdateContractCode(b.BacktrackCode, c)));
            // With no purchases behind this supplier, even an amount of 1 is expected to need
            // ratification.
            Assert.True(b.IsRequireRatify(s, 1m));
        }

        private static Purchase NewPurchase(string house, int supplier, string contract, string product, int amount, decimal price)
        {
            // ArriveTime is three days ahead; CheckProduct later reports that same date. Add
            // assigns the PurchaseCode that the detail line uses.
            Purchase p = new Purchase { HouseCode = house, SupplierID = supplier, SupplierName = "供应商", Maker = "采购", ArriveTime = DateTime.Today.AddDays(3), ContractCode = contract };
            p.Add();
            new PurchaseDetail { PurchaseCode = p.PurchaseCode, ProductCode = product, ProductName = "衬衫", Unit = "件", Size = "L", Amount = amount, UnitPrice = price, TaxRate = 17m }.Add();
            return p;
        }

        // 审批, 到货, 记质检结果, 入库
        private static Purchase StoredPurchase(string house, int supplier, string contract, string product, int amount, int quality, decimal price)
        {
            // The steps run in the order the status rules need: Pass with a Manager, confirm
            // arrival, record the checked quality, then InStore with a HouseAdmin. Only quality
            // units are counted as stored, so amount and quality can differ on purpose.
            Purchase p = NewPurchase(house, supplier, contract, product, amount, price);
            p.Manager = "经理";
            p.Pass();
            p.ConfirmArriving(p.PurchaseCode, "收货员", "箱子完好");
            new PurchaseDetail { PurchaseCode = p.PurchaseCode, ProductCode = product, Quality = quality }.UpdateQuality();
            p.HouseAdmin = "库管";
            Assert.True(p.InStore());
            return p;
        }

        private static Purchase Viewed(string code)
        {
            // View(true) also loads DetailTable, which callers read from right away.
            Purchase p = new Purchase { PurchaseCode = code };
            p.View(true);
            return p;
        }

        [Fact]
        public void PurchaseIsAddedEditedPassedArrivedCancelledAndListedByStatus()
        {
            int s = NewSupplier();
            string c = NewContract(s, "J1000001", 20, 10), h = NewHouse();
            List<string> houses = L(h);
            Purchase p = NewPurchase(h, s, c, "J1000001", 10, 20m);
            Assert.StartsWith("JH" + h, p.PurchaseCode);
            // Adding a purchase under a contract is expected to move the contract's ExecuteStatus
            // to 1. The finishing sample store-in later moves it to 2.
            Assert.Equal(1, new BLL.PO.Contract().GetModel(c, false).ExecuteStatus);
            p.Remark = "改期";
            p.ArriveTime = DateTime.Today.AddDays(5);
            p.ReceivingHouseCode = h;
            p.Boxs = 3;
            p.Edit();
            Purchase v = Viewed(p.PurchaseCode);
            // Checks that Edit saved every edited field while the status stayed orginal and the
            // line amount stayed 10.
            Assert.Equal(new object[] { "改期", DateTime.Today.AddDays(5), 3, h, c, Purchase.PurchaseStatus.orginal, 10 },
                new object[] { v.Remark, v.ArriveTime, v.Boxs, v.ReceivingHouseCode, v.ContractCode, v.StatusEnum, v.DetailTable.Rows[0]["Amount"] });
            Assert.Single(v.GetByStatus(0, "", houses).Rows);

            v.Manager = "经理";
            v.Pass();
            // GetPassedOfStorehouse reads the object's own HouseCode, and throws "库房编号不能为空" when
            // it is empty.
            Assert.Single(new Purchase { HouseCode = h }.GetPassedOfStorehouse().Rows);
            Assert.Single(v.GetByStatusBySupplier(1, "", houses, s).Rows);
            Assert.Single(v.GetByStatusAndHouse(1, "", h).Rows);
            // After Pass, the purchase shows up both in the confirmed list for the supplier and
            // among samples waiting for check-in.
            Assert.Equal(new[] { 1, 1 }, new[] { v.SearchConfirmed(houses, s), v.SearchSampleToCheckIn(houses) }.Select(t => t.Rows.Count));
            Assert.Equal("库房编号不能为空", Error(() => new Purchase().GetPassedOfStorehouse()));
            v.ConfirmArriving(v.PurchaseCode, "收货员", "箱子完好");
            Assert.Single(v.SearchToCheckIn(houses).Rows);
            v.Cancel("采购");
            bool found = true;
            // found is set to true first, so the later false can only come from View(ref found) on
            // a code that does not exist.
            v.View(ref found);
            Assert.Equal(new[] { "取消", "经理" }, new[] { Purchase.GetStatusDescription(v.Status), v.Manager });
            Purchase missing = new Purchase { PurchaseCode = "JHNONE" };
            missing.View(ref found);
            Assert.False(found);
        }

        [Fact]
        public void PurchaseIsStoredInWithItsQualityAndShowsStockAndPositions()
        {
            string h = NewHouse();
            Purchase p = NewPurchase(h, NewSupplier(), null, "J2000001", 10, 20m);
            p.Pass();
            p.ConfirmArriving(p.PurchaseCode, "收货员", "");
            // Quality 7 and Unrepaired 1 are recorded on the line, and Broken 2 is written through
            // the edited DetailTable. These are the three quantities InStore puts into stock.
            new PurchaseDetail { PurchaseCode = p.PurchaseCode, ProductCode = "J2000001", Quality = 7, Unrepaired = 1 }.UpdateQualityAndUnrepaired();
            p.GetDetail();
            p.DetailTable.Rows[0]["Broken"] = 2;
            p.UpdateDetailTable(p.DetailTable);
            // The lines' CreateTime is moved ten days back, before From; the time-window search
            // below is still expected to find this purchase.
            DatabaseFixture.Scalar("update PurchaseDetail set CreateTime = CreateTime - interval '10 days' where PurchaseCode = '" + p.PurchaseCode + "'");
            p.HouseAdmin = "库管";
            Assert.True(p.InStore());
            // The second InStore returns false, so stock is added only once per purchase.
            Assert.False(p.InStore());
            Assert.Single(p.SearchToCheckIn(h, "J2000001", From, To, true).Rows);

            Purchase v = Viewed(p.PurchaseCode);
            Assert.Equal("已确认入库", v.IsStatusInStockForHouse);
            DataRow stock = v.GetDetailWith3Stock().Rows[0];
            // Stock after store-in matches the line's recorded quantities: 7 good, 2 broken, 1
            // unrepaired.
            Assert.Equal(new[] { 7, 2, 1 }, new[] { stock["StorageQuality"], stock["StorageBroken"], stock["StorageUnrepaired"] }.Cast<int>());
            Assert.Single(v.GetDetailWithPos(p.PurchaseCode).Rows);
            Assert.Single(v.ListStorageByPurchaseCode(p.PurchaseCode).Rows);
            Assert.Single(v.GetDetailListByPurchaseCodes(L(p.PurchaseCode)).Rows);
            // Money 140 = 7 good units × unit price 20; the broken and unrepaired units are not
            // charged.
            Assert.Equal(140m, v.GetBalanceDetail().Rows[0]["Money"]);
            int quality, broken;
            v.sumQualityAndBrokenByPurchases(L(p.PurchaseCode), out quality, out broken);
            Assert.Equal(new[] { 7, 2 }, new[] { quality, broken });
            // For an unknown purchase code the quality out parameter is set to −1 instead of 0.
            v.sumQualityAndBrokenByPurchases(L("JHNONE"), out quality, out broken);
            Assert.Equal(-1, quality);
            // With false, the seven-character "J200000" is still expected to match the stored
            // product. With true, the never-stored J2000002 is not.
            Assert.Equal(new[] { true, true, false }, new[] { v.IsEverStored("J2000001", true), v.IsEverStored("J200000", false), v.IsEverStored("J2000002", true) });
            // A redeploy share of 0.5 on 7 good units yields 3 (7 × 0.5 = 3.5, taken down to a
            // whole unit).
            Assert.Equal(3, v.GetRedeployDetailByPurchaseDetail(new Selnotec.ERP.Model.StockRedeploy { Percentage = 0.5m }).DetailList.Single().Quality);
            // HongChongInStore returns 1 and takes back all three stock kinds, leaving 0, 0 and 0.
            Assert.Equal(1, v.HongChongInStore("红冲"));
            Assert.Equal(new[] { 0, 0, 0 }, new[] { Stock(h, "J2000001"), Stock(h, "J2000001", "Broken"), Stock(h, "J2000001", "Unrepaired") });
        }

        [Fact]
        public void PurchaseStoreInVariantsFinishTheContractMoveToTheReceivingHouseAndTakeSamples()
        {
            int s = NewSupplier();
            string c = NewContract(s, "J3000001", 20, 10), h = NewHouse(), small = NewHouse();
            Purchase last = NewPurchase(h, s, c, "J3000001", 10, 20m);
            last.ReceivingHouseCode = small;
            last.Edit();
            last.Pass();
            // No ConfirmArriving is called on this path: quality is recorded after Pass, and
            // MoveToSmallHouse puts all 10 units into the receiving house instead of the
            // purchase's own house.
            new PurchaseDetail { PurchaseCode = last.PurchaseCode, ProductCode = "J3000001", Quality = 10 }.UpdateQuality();
            Assert.True(last.MoveToSmallHouse("库管"));
            Assert.Equal(new[] { 10, 0 }, new[] { Stock(small, "J3000001"), Stock(h, "J3000001") });

            Purchase sample = NewPurchase(h, s, c, "J3000002", 2, 0m);
            sample.Pass();
            // IsLast marks this sample store-in as the last one under the contract. After it, the
            // contract's ExecuteStatus is expected to be 2, and a second InStoreSample returns
            // false.
            sample.IsLast = true;
            Assert.True(sample.InStoreSample());
            Assert.False(sample.InStoreSample());
            Assert.Equal(2, Stock(h, "J3000002"));
            Assert.Equal(2, new BLL.PO.Contract().GetModel(c, false).ExecuteStatus);
        }

        [Fact]
        public void PurchaseRedReversalTakesTheStockBackOnce()
        {
            string h = NewHouse();
            Purchase p = StoredPurchase(h, NewSupplier(), null, "J4000001", 5, 5, 10m);
            // A purchase that was never stored in cannot be reversed, so HongChongInStore returns
            // 0.
            Assert.Equal(0, new Purchase { PurchaseCode = NewPurchase(h, p.SupplierID, null, "J4000001", 1, 1m).PurchaseCode, HouseCode = h }.HongChongInStore("未入库"));
            // With stock lowered to 4, fewer than the 5 stored units are on hand, and the reversal
            // returns −1. Restoring 5 lets it succeed once; the repeat then returns 0.
            DatabaseFixture.Scalar("update Storage set Quality = 4 where HouseCode = '" + h + "'");
            Assert.Equal(-1, p.HongChongInStore("数量不符"));
            DatabaseFixture.Scalar("update Storage set Quality = 5 where HouseCode = '" + h + "'");
            Assert.Equal(new[] { 1, 0 }, new[] { p.HongChongInStore("数量不符"), p.HongChongInStore("数量不符") });
            Assert.Equal(0, Stock(h, "J4000001"));
            // The reversal is itself a purchase linked through OriginalPurchaseCode. It has Status
            // −2 and a line quality of −5, mirroring the stored 5.
            DataRow red = One(p.SearchPurchase(" and p.OriginalPurchaseCode = '" + p.PurchaseCode + "'"));
            Assert.Equal(-2, red["Status"]);
            Assert.Equal(-5, Viewed((string)red["PurchaseCode"]).DetailTable.Rows[0]["Quality"]);
        }

        [Fact]
        public void StockStoredInByAPurchaseCanBeRedeployed()
        {
            Purchase p = StoredPurchase(NewHouse(), NewSupplier(), null, "J4000002", 10, 10, 10m);
            Redeploy r = new Redeploy();
            // Redeploys half of this purchase's stored stock into a new house; RedeployStorage
            // must then succeed for the code AddByPurchase set.
            r.AddByPurchase(p.PurchaseCode, NewHouse(), 0.5m, "m");
            Assert.True(r.RedeployStorage(r.RedeployCode, "库管"));
        }

        [Fact]
        public void PurchaseLinesAreAdjustedOnlyWhenStoredAndUnpaidAndContractChangesAreChecked()
        {
            int s = NewSupplier();
            string h = NewHouse();
            Purchase open = NewPurchase(h, s, null, "J5000001", 5, 10m);
            // Adjustment needs a stored-in purchase: before store-in, IsBillCanBeAdjust throws
            // "该单还没有确认入库！", and after payment it throws "该单已经结算过了！".
            Assert.Equal("该单还没有确认入库！", Error(() => open.IsBillCanBeAdjust(open.PurchaseCode)));
            Purchase p = StoredPurchase(h, s, null, "J5000001", 5, 4, 10m);
            p.IsBillCanBeAdjust(p.PurchaseCode);
            // JudgeDetail with 2 is expected to be false before the adjustments and true after
            // them.
            Assert.False(p.JudgeDetail(p.PurchaseCode, "J5000001", 2));
            Assert.True(p.AdjustDetail(1, p.PurchaseCode, 2, 4m, 5m, "J5000001", "财务"));
            // AdjustDetail with mode 0 and quantity 2 is refused, while the same mode with 3
            // succeeds. The last call leaves the stored unit price at 12.
            Assert.False(p.AdjustDetail(0, p.PurchaseCode, 2, 4m, 6m, "J5000001", "财务"));
            Assert.True(p.AdjustDetail(0, p.PurchaseCode, 3, 10m, 12m, "J5000001", "财务"));
            Assert.True(p.JudgeDetail(p.PurchaseCode, "J5000001", 2));
            // Store-in put 4 in stock and the adjustments leave 5 on hand.
            Assert.Equal(5, Stock(h, "J5000001"));
            Assert.Equal(12m, Viewed(p.PurchaseCode).DetailTable.Rows[0]["UnitPrice"]);

            string c = NewContract(s, "J5000001", 10, 5);
            p.UpdateContractCode(p.PurchaseCode, c);
            Assert.Equal(c, Viewed(p.PurchaseCode).ContractCode);
            Assert.Equal("合同号不正确，或者不属于该供应商", Error(() => p.UpdateContractCode(p.PurchaseCode, "HTNONE")));
            // RequestPay gets both codes but is expected to stamp RequestPayTime on only one of
            // them. count ignores NULLs, so the result 1 counts only stamped rows.
            p.RequestPay(L(p.PurchaseCode, open.PurchaseCode));
            Assert.Equal(1L, DatabaseFixture.Scalar("select count(RequestPayTime) from Purchase where PurchaseCode in ('" + p.PurchaseCode + "', '" + open.PurchaseCode + "')"));
            p.Pay(L(p.PurchaseCode), "财务01");
            // Pay marks the purchase approved, after which both line adjustment and contract-code
            // changes are refused.
            Assert.Equal((int)Purchase.PayFlag.approved, Viewed(p.PurchaseCode).PayState);
            Assert.Equal("该单已经结算过了！", Error(() => p.IsBillCanBeAdjust(p.PurchaseCode)));
            Assert.Equal("进货单已结算，不能再修改合同号", Error(() => p.UpdateContractCode(p.PurchaseCode, c)));
        }

        [Fact]
        public void PurchaseIsShelvedProductByProductAndFinishedFromTheShelving()
        {
            string h = NewHouse();
            Purchase p = NewPurchase(h, NewSupplier(), null, "J6000001", 6, 10m);
            string no = p.PurchaseCode;
            // A second product is added to the same purchase, so that shelving can be checked
            // product by product.
            new PurchaseDetail { PurchaseCode = no, ProductCode = "J6000002", ProductName = "长裤", Amount = 2, UnitPrice = 30m }.Add();
            p.Pass();
            // J6000001 has 6 ordered. Shelving 4 good at A-01 returns 4. Asking for 3 more returns
            // 0, because only 2 remain. Shelving 1 with false returns 1 and ends up as Broken in
            // the final stock.
            Assert.Equal(new[] { 4, 0, 1 }, new[] { p.MultiInStroe(no, "J6000001", h, "A-01", 4, true, "上架员"), p.MultiInStroe(no, "J6000001", h, "A-02", 3, true, "上架员"),
                p.MultiInStroe(no, "J6000001", h, "C-01", 1, false, "上架员") });
            Func<string, int, Selnotec.ERP.Model.PO.PurchaseDetailInfo> line = (product, amount) => new Selnotec.ERP.Model.PO.PurchaseDetailInfo { PurchaseCode = no, ProductCode = product, Amount = amount };
            // A batch is all or nothing: J6000001 has only 1 unit left, so the two-line batch
            // fails and does not shelve J6000002 either, while J6000002 alone then succeeds.
            Assert.False(p.MultiInStroe(new[] { line("J6000002", 2), line("J6000001", 2) }, h, "上架员"));
            Assert.True(p.MultiInStroe(new[] { line("J6000002", 2) }, h, "上架员"));

            // CanStoreAmount is what is left to shelve per product: 6 − 4 − 1 = 1 for J6000001 and
            // 2 − 2 = 0 for J6000002.
            Assert.Equal(new[] { 1, 0 }, Col<int>(p.GetPurchaseStoreInfosByCode(no).Tables[0], "CanStoreAmount"));
            Assert.Equal(new[] { 2, 3, 3, 2, 3 }, new[] { p.GetPurchasePlus(no, "J6000001"), p.GetPurchasePlus(no), p.SearchPurchasePlus(no), p.SearchPurchasePlus(h, "J6000001", From, To, true),
                p.SearchPurchasePlus(L(no)) }.Select(t => t.Rows.Count));
            // Locations is a text list that splits on ':' and ','; its second piece is the first
            // shelf position, A-01.
            Assert.Equal("A-01", p.ListByPurchaseCodeForMulti(no).Rows[0]["Locations"].ToString().Split(':', ',')[1]);
            Assert.Equal(2, p.ListByPurchaseCodeForMulti("", From, To).Select("PurchaseCode = '" + no + "'").Length);
            p.HouseAdmin = "库管";
            // MultiInStroeSure is called twice, and stock is expected to count the shelving only
            // once: 4 good and 1 broken for J6000001, and 2 for J6000002.
            p.MultiInStroeSure();
            p.MultiInStroeSure();
            Assert.Equal(Purchase.PurchaseStatus.checkin, Viewed(no).StatusEnum);
            Assert.Equal(new[] { 4, 1, 2 }, new[] { Stock(h, "J6000001"), Stock(h, "J6000001", "Broken"), Stock(h, "J6000002") });
        }

        [Fact]
        public void PurchaseSumsAndQualityRatesOfAContract()
        {
            int s = NewSupplier();
            string c = NewContract(s, "J7000001", 10, 10), h = NewHouse();
            // The contract covers 10 units at price 10. This purchase stores 6 of 8, and a second
            // purchase of 4 stays on the road.
            Purchase p = StoredPurchase(h, s, c, "J7000001", 8, 6, 10m);
            Purchase onRoad = NewPurchase(h, s, c, "J7000001", 4, 10m);
            Assert.Equal(2, p.ListByContract(c).Rows.Count);
            decimal total;
            bool lastIn;
            Assert.Single(p.SumByContract(c, out total, out lastIn).Rows);
            // total = 6 stored × 10 = 60. The quality rate is 6 of the contract's 10 = 0.6.
            // Neither purchase is marked last.
            Assert.Equal(new object[] { 60m, false, false, 0.6m }, new object[] { total, lastIn, p.LastInputed(c), p.GetQualitySumRate(c) });
            Assert.Equal(6, p.SumByProduct(c).Rows[0]["ReceivedAmount"]);
            DataRow withRoad = p.SumByProduct(c, true).Tables[0].Rows[0];
            // With on-road purchases counted, received is 6 + 4 = 10, which exactly meets the
            // contract's 10, so nothing exceeds it.
            Assert.Equal(new object[] { 10, 0 }, new[] { withRoad["ReceivedAmount"], withRoad["ExceedAmount"] });
            // PurchaseExceedReason returns null when there is nothing to report. For the on-road
            // purchase it reports 12 = 8 + 4 ordered, as a long.
            Assert.Null(new Purchase { ContractCode = c, PurchaseCode = p.PurchaseCode }.PurchaseExceedReason(1, "J7000001"));
            Assert.Equal(12L, new Purchase { ContractCode = c, PurchaseCode = onRoad.PurchaseCode }.PurchaseExceedReason(0, "J7000001").Rows[0]["PurchaseAmount"]);
            Assert.Equal(new[] { 4, 4 }, new[] { p.GetPurchaseDetailAmount(onRoad.PurchaseCode, "J7000001"), p.GetPurchaseDetailAmount(onRoad.PurchaseCode) });
            int amount;
            string arrive;
            // CheckProduct reports the on-road amount 4 and the arrival date as yyyy-MM-dd text.
            Assert.True(p.CheckProduct("J7000001", out amount, out arrive));
            Assert.Equal(new object[] { 4, DateTime.Today.AddDays(3).ToString("yyyy-MM-dd") }, new object[] { amount, arrive });
            // J7000009 is unknown until Product and Clothes rows exist for it. After that,
            // CheckProduct succeeds with an amount of 0.
            Assert.False(p.CheckProduct("J7000009", out amount, out arrive));
            DatabaseFixture.Scalar("insert into Product(ProductCode, RootCode, DirCode, ProductName) values('J700000', 'J', 'J7', '衬衫'); insert into Clothes(ClothesCode, ProductCode) values('J7000009', 'J700000')");
            Assert.True(p.CheckProduct("J7000009", out amount, out arrive));
            Assert.Equal(0, amount);

            string bySupplier = " and p.SupplierID = " + s;
            Assert.Equal(1m, p.StatFinishClothes(bySupplier).Rows[0]["QualityRate"]);
            // PagingFinishClothes reads PageInfo for the page size and number, and writes the
            // total record count back into it.
            p.PageInfo = new Selnotec.ERP.Common.Data.PagingInfo { PageSize = 10, PageNo = 1 };
            Assert.Single(p.PagingFinishClothes(bySupplier).Rows);
            Assert.Equal(1, p.PageInfo.Records);
            Assert.Single(p.ListFinishClothes(bySupplier).Rows);
            Assert.Equal(2, p.SearchToCheckIn(h, "J7000001", From, To, true).Rows.Count);
        }

        [Fact]
        public void PurchaseReportsExportByConditionMonthAndNonDelivery()
        {
            int s = NewSupplier();
            string h = NewHouse(), bySupplier = " and p.SupplierID = " + s;
            Purchase p = StoredPurchase(h, s, null, "J8000001", 5, 5, 10m);
            Purchase waiting = NewPurchase(h, s, null, "J8000002", 3, 10m);
            waiting.Pass();
            // Both purchases of this supplier count: the stored one and the passed one that has
            // not arrived yet.
            Assert.Equal(2, p.ExportDetail(bySupplier).Rows.Count);
            // Only stored purchases have Status 2: 5 × 10 = 50.
            Assert.Equal(50m, p.ExportSum(bySupplier + " and p.Status = 2").Rows[0]["金额"]);
            Assert.Single(p.ExportDetailPerMonth(bySupplier, "J800", DateTime.Today, DateTime.Today.AddDays(1)).Rows);
            // A month range with no rows returns null instead of an empty table.
            Assert.Null(p.ExportDetailPerMonth(bySupplier, "J800", DateTime.Today.AddDays(-9), DateTime.Today.AddDays(-8)));
            Assert.Contains(waiting.PurchaseCode, Col<string>(p.ExportNonDeliveryDetail(1), "进货单号"));
            // The sample export lists the 3 units of the waiting purchase as not yet arrived.
            Assert.Equal(3, One(p.ExportNonDeliverySampleDetail(1, h))["未到数量"]);
            int goods;
            decimal sum;
            Assert.Equal(2, p.Search(bySupplier, out goods, out sum).Rows.Count);
            // goods = 5 + 3 = 8 and sum = 50 + 30 = 80, over both purchases.
            Assert.Equal(new[] { 8m, 80m }, new[] { goods, sum });
            Assert.Single(p.Search(bySupplier + " and d.ProductCode = 'J8000002'", out goods, out sum).Rows);
        }

        [Fact]
        public void PurchasesAndBacktracksOfAContractAreListedAndGrouped()
        {
            int s = NewSupplier();
            string c = NewContract(s, "J9000001", 10, 10), h = NewHouse();
            // Product and Clothes rows supply the Color that grouping by colour reads back.
            DatabaseFixture.Scalar("insert into Product(ProductCode, RootCode, DirCode, ProductName) values('J900000', 'J', 'J9', '衬衫'); insert into Clothes(ClothesCode, ProductCode, Color) values('J9000001', 'J900000', '白')");
            Purchase p = StoredPurchase(h, s, c, "J9000001", 6, 6, 10m);
            Backtrack b = NewBacktrack(h, s, "J9000001", 2, 0, 0);
            b.UpdateContractCode(b.BacktrackCode, c);
            b.Confirm();
            b.Auditing();
            // One purchase of 6 and one return of 2 under the same contract feed the listing and
            // grouping checks below.
            List<string> purchases = L(p.PurchaseCode), backtracks = L(b.BacktrackCode);
            DataRow line = p.GetDetailPurchaseAndBackTrack(purchases, backtracks).Rows[0];
            // The two amounts come back as different numeric types, so both go through
            // Convert.ToInt64 before comparing.
            Assert.Equal(new long[] { 6, 2 }, new[] { line["PurchaseAmount"], line["BacktrackAmount"] }.Select(Convert.ToInt64));
            // The return's money is signed negative: 6 × 10 = 60 in, 2 × 10 = −20 out.
            Assert.Equal(new[] { 60m, -20m }, Col<decimal>(p.SearchPurchaseAndBackTrack(s, L(c)), "Money"));
            // Grouping nets purchase against return: 6 − 2 = 4.
            Assert.Equal(4L, p.GroupPurchaseDetailAndBackTrackDetailBySerial(purchases, backtracks).Rows[0]["Amount"]);
            Assert.Equal("白", p.GroupPurchaseDetailAndBackTrackDetailByColor(purchases, backtracks).Rows[0]["Color"]);
            Assert.Equal(1, p.SearchPurchase(" and p.PurchaseCode = '" + p.PurchaseCode + "'").Rows[0]["BacktrackCount"]);

            Assert.Equal("J9000001", b.GetProductCodeByFanKuContractCode(c).Tables[0].Rows[0]["ProductCode"]);
            Assert.Equal(10m, b.GetUnitPriceByFankuContractCodeSkuId(c, "J9000001").Tables[0].Rows[0]["UnitPrice"]);
            Assert.Equal(0.17m, b.GetInTaxRateByFanKuContractCode(c));
            // 60 is this supplier's purchased money (6 × 10): at 60 no ratification is expected,
            // and above it one is. The FanKu variant behaves the same once TargetSupplierID points
            // at the supplier.
            Assert.Equal(new[] { false, true }, new[] { b.IsRequireRatify(s, 60m), b.IsRequireRatify(s, 61m) });
            DatabaseFixture.Scalar("update Purchase set TargetSupplierID = " + s + " where PurchaseCode = '" + p.PurchaseCode + "'");
            Assert.Equal(new[] { false, true }, new[] { b.IsRequireRatifyFanKu(s, 60m), b.IsRequireRatifyFanKu(s, 61m) });
            // Pay is called on the Purchase object with the return's code, and the out-stock
            // search then finds that return with 1 as its first numeric filter.
            p.Pay(backtracks, "财务01");
            int amount;
            decimal sum;
            Assert.Single(b.SearchOutStock(b.BacktrackCode, "", "", 0, "", DateTime.Today, DateTime.Today, 1, -1, "", out amount, out sum).Rows);

            // 统退: 库房中该供应商的商品全部退回
            Backtrack all = new Backtrack { HouseCode = h, SupplierID = s, Maker = "采购" };
            all.Add();
            // AddBacktrackSyn fills the return from what the house holds for this supplier: the 6
            // stored minus the 2 already returned leaves 4.
            all.AddBacktrackSyn();
            all.GetDetail();
            Assert.Equal(4, One(all.DetailTable)["Quality"]);
        }

        [Fact]
        public void PurchaseLogAndWholeBatchReturnAfterArrival()
        {
            Purchase p = NewPurchase(NewHouse(), NewSupplier(), null, "J1100001", 5, 10m);
            var batch = new Selnotec.Services.Manufacture.Purchase.DTO.PurchaseBatchDTO { Operator = "质检员", Reason = "整批色差" };
            // Returning a whole batch is refused before arrival. After Pass and ConfirmArriving it
            // succeeds, sets status BatchBacktrack and logs "整批返厂" under the operator.
            Assert.False(p.CancelPurchaseBatch(batch));
            p.Pass();
            p.ConfirmArriving(p.PurchaseCode, "收货员", "");
            Assert.True(p.CancelPurchaseBatch(batch));
            Assert.Equal(Purchase.PurchaseStatus.BatchBacktrack, Viewed(p.PurchaseCode).StatusEnum);
            Assert.True(p.IsOperatedBy(p.PurchaseCode, "整批返厂", "质检员"));
            // IsOperatedBy matches code, operation type and employee together, so the same entry
            // is not found for a different employee.
            p.WriteLog(new Selnotec.Services.Manufacture.Purchase.PurchaseLog { PurchaseCode = p.PurchaseCode, OperationType = "打印", EmployeeName = "库管", Remark = "入库单" });
            Assert.True(p.IsOperatedBy(p.PurchaseCode, "打印", "库管"));
            Assert.False(p.IsOperatedBy(p.PurchaseCode, "打印", "质检员"));
        }

        [Fact]
        public void PurchaseDetailLinesAreEditedFoundAndSent()
        {
            string h = NewHouse();
            // Setting ParentNo to BJ ties the house to that parent; the lookup by product then
            // finds the purchase under BJ and returns null under SH.
            DatabaseFixture.Scalar("update Storehouse set ParentNo = 'BJ' where HouseCode = '" + h + "'");
            Purchase p = NewPurchase(h, NewSupplier(), null, "11200001", 5, 10m);
            // The line is edited to amount 6, price 11 and tax rate 0.13, which ListByCondition is
            // expected to return unchanged.
            PurchaseDetail line = new PurchaseDetail { PurchaseCode = p.PurchaseCode, ProductCode = "11200001", Amount = 6, UnitPrice = 11m, TaxRate = 0.13m };
            line.Edit();
            // UpdateQuality refuses a line whose Quality was never set and throws this English
            // message.
            Assert.Equal("Quality number can't be zero", Error(() => line.UpdateQuality()));
            DataRow row = One(line.ListByCondition("11200001", 0, "衬", true, From, To, h));
            Assert.Equal(new object[] { 6, 11m, 0.13m }, new[] { row["Amount"], row["UnitPrice"], row["TaxRate"] });
            // Status filter 99 matches nothing, and the method returns null rather than an empty
            // table.
            Assert.Null(line.ListByCondition("11200001", 99, "", false, From, To, h));
            Assert.Single(line.ListByCondition("11200001", true, From, To, h).Rows);
            Assert.Single(line.GetPurchasesByProductCode("11200001", "BJ").Rows);
            Assert.Null(line.GetPurchasesByProductCode("11200001", "SH"));
            // The bar code is produced by the database function ClothesBarCode, so the lookup is
            // tested with the same value the database makes.
            Assert.Single(line.GetPurchasesByProductBarCode((string)DatabaseFixture.Scalar("select ClothesBarCode('11200001')"), "").Rows);

            // 按编辑后的表格: 改一行, 加一行, 再删去它
            p.GetDetail();
            DataTable grid = p.DetailTable;
            // Amount 5 becomes 7 and a 2-unit line is added, so the total becomes 9. The added row
            // gets zero prices, which are enough for the save.
            grid.Rows[0]["Amount"] = 7;
            DataRow added = grid.NewRow();
            added["ProductCode"] = "11200002";
            added["Amount"] = 2;
            added["UnitPrice"] = added["TaxRate"] = 0m;
            grid.Rows.Add(added);
            p.UpdatePurchaseDetail(grid);
            Assert.Equal(9, p.GetPurchaseDetailAmount(p.PurchaseCode));
            p.GetDetail();
            // DataRow.Delete only marks the row as Deleted in the table. UpdatePurchaseDetail is
            // expected to turn that mark into a removal, bringing the total back to 7.
            p.DetailTable.Rows[1].Delete();
            p.UpdatePurchaseDetail(p.DetailTable);
            Assert.Equal(7, p.GetPurchaseDetailAmount(p.PurchaseCode));

            // A separate purchase is stored in so that the send query has a stored line inside the
            // time window; a window with nothing returns null.
            StoredPurchase(h, p.SupplierID, null, "11200003", 1, 1, 10m);
            Assert.Contains("11200003", Col<string>(line.SendPurchaseDetail(From, To).Tables[0], "ProductCode"));
            Assert.Null(line.SendPurchaseDetail(DateTime.Now.AddDays(-9), DateTime.Now.AddDays(-8)));
        }

        private static long NewOrder(int price, int giftCardPaid = 0, int userId = 0)
        {
            // The new FormCode is one more than the current maximum, or 900000001 on an empty
            // table, and is read back through "returning".
            long formCode = Convert.ToInt64(DatabaseFixture.Scalar(string.Format("insert into OrderForm(FormCode, UserID, Price) select coalesce(max(FormCode), 900000000) + 1, {0}, {1} from OrderForm returning FormCode",
                userId, price)));
            // The "where {1} > 0" guard adds the payment row only when a gift-card amount was
            // given, so NewOrder(price) creates an order with no payment rows.
            DatabaseFixture.Scalar(string.Format("insert into OrderPayment(FormCode, PaymentTypeID, PaymentSum) select {0}, '21', {1} where {1} > 0", formCode, giftCardPaid));
            return formCode;
        }

        private static ReturnInVoucher NewVoucher(ReturnInVoucher.ReturnInVoucherType type, long order, string house, decimal productSum)
        {
            // TotalSum is set to the product sum plus the freight of 10, and ReturnMoney to the
            // product sum. Each voucher gets a unique NoticeCode, which ListByNoticeCode later
            // looks up.
            return new ReturnInVoucher { VoucherType = type, OrderCode = order, HouseCode = house, NoticeCode = Unique("TZ"), ProductSum = productSum, TotalSum = productSum + 10m, Freight = 10m,
                ReturnMoney = productSum, Inputer = "客服01", InputerName = "张三", ReasonID = "101", ExpressCompanyID = 7 };
        }

        private static ReturnBatchHead NewBatch(string house, long order, params string[] parcels)
        {
            ReturnBatch batches = new ReturnBatch();
            // The batch number comes from GetSerialNumber for the house, and tests expect it to
            // start with "PT" plus the house code. ParcelCount is the number of parcels passed.
            ReturnBatchHead head = new ReturnBatchHead { BatchNo = batches.GetSerialNumber(ReturnInVoucher.ReturnInVoucherType.RChange, house), HouseCode = house, ParcelCount = parcels.Length };
            Assert.True(batches.EditHead(1, head));
            foreach (string parcel in parcels)
            {
                // Each parcel is one product unit of the same order and carrier 7. The matching
                // test depends on that carrier.
                Assert.True(batches.EditDetail(1, new ReturnBatchDetail { BatchNo = head.BatchNo, ParcelNo = parcel, FormCode = order, ExpressCompanyID = 7, ProductAmount = 1 }));
            }
            return head;
        }

        [Fact]
        public void ReturnBatchHoldsParcelsAndIsQueriedExportedAndLogged()
        {
            string h = NewHouse();
            long order = NewOrder(100);
            DatabaseFixture.Scalar(string.Format("insert into OrderDetail(FormCode, ProductCode, ProductName, OrderAmount, SellPrice) values({0}, 'R2000001', '衬衫', 2, 20)", order));
            ReturnBatch batches = new ReturnBatch();
            ReturnBatchHead head = NewBatch(h, order, "P001", "P002");
            Assert.StartsWith("PT" + h, head.BatchNo);
            // Mode 2 of EditDetail and EditHead fails where mode 1 succeeds, and the mode-2 query
            // returns no rows for this batch.
            Assert.False(batches.EditDetail(2, new ReturnBatchDetail { BatchNo = head.BatchNo, ParcelNo = "P003", FormCode = order }));
            head.Remark = "两件";
            Assert.True(batches.EditHead(1, head));
            Assert.False(batches.EditHead(2, head));
            Assert.Equal(new[] { "P001", "P002" }, Col<string>(batches.QueryBatchInfoByBatchNo(1, head.BatchNo), "ParcelNo"));
            Assert.Empty(batches.QueryBatchInfoByBatchNo(2, head.BatchNo).Rows);
            // The third parcel is visible inside the unit through the WithUnitWork query. The unit
            // is never completed, so afterwards only the first two remain.
            using (Unit())
            {
                Assert.True(batches.EditDetail(1, new ReturnBatchDetail { BatchNo = head.BatchNo, ParcelNo = "P003", FormCode = order }));
                Assert.Equal(3, batches.QueryBatchInfoByBatchNoWithUnitWork(1, head.BatchNo).Rows.Count);
            }
            Assert.Equal(2, batches.QueryBatchInfoByBatchNo(1, head.BatchNo).Rows.Count);
            // The readers are disposed by using blocks. The export names its columns with display
            // texts such as "包裹号".
            using (SqlDataReader reader = batches.GetReaderByBatchNo(1, head.BatchNo))
            {
                Assert.True(reader.Read());
                Assert.Equal("两件", reader["Remark"]);
            }
            using (SqlDataReader reader = batches.ExportByBatchNo(1, head.BatchNo))
            {
                Assert.True(reader.Read());
                Assert.Equal("P001", reader["包裹号"]);
            }
            Assert.Equal(2L, One(batches.ListEveryProduct(order))["OrderAmount"]);
            // AddLog stores its second argument as Oper, which the count below filters on.
            batches.AddLog(new ReturnBatchInHouseLog { BatchNo = head.BatchNo, ProductCode = "R2000001", Amount = 1, HandleType = "上架" }, "库管");
            Assert.Equal(1L, DatabaseFixture.Scalar("select count(*) from ReturnBatchInHouseLog where BatchNo = '" + head.BatchNo + "' and Oper = '库管'"));
        }

        private static ReturnsDetail Line(string code, string product, int amount)
        {
            // Each return line gets unit price 10 and reason "101"; the other fixed arguments are
            // the same in every test.
            return new ReturnsDetail(code, product, "0", 0, "衬衫", amount, 10m, 1m, "L", "101", "");
        }

        [Fact]
        public void ReturnIsCreatedWithItsLinesViewedAndLoggedOnTheOrder()
        {
            string h = NewHouse();
            long order = NewOrder(100);
            ReturnsForm forms = new ReturnsForm();
            ReturnInVoucher voucher = NewVoucher(ReturnInVoucher.ReturnInVoucherType.RETURN_IN, order, h, 19.96m);
            // Create assigns the code, which is expected to start with "T" plus the house code.
            forms.Create(voucher, "客服01", "10.0.0.1");
            string code = voucher.Code;
            Assert.StartsWith("T" + h, code);
            // The stored sums come back adjusted: 19.96 becomes 20 and the total 29.96 becomes 30,
            // which fits rounding to one decimal place. ReturnMoney stays 19.96.
            Assert.Equal(new[] { 20m, 29.96m + 0.04m }, new[] { voucher.ProductSum, voucher.TotalSum });
            Line(code, "R1000001", 2).Add();
            ReturnInVoucher v = forms.View(code);
            Assert.Equal(new object[] { ReturnInVoucher.ReturnInVoucherType.RETURN_IN, order, 10m, 19.96m, 0, "张三", "101" },
                new object[] { v.VoucherType, v.OrderCode, v.Freight, v.ReturnMoney, v.StateCode, v.InputerName, v.ReasonID });
            Assert.Null(forms.View("TNONE"));
            Selnotec.ERP.BLL.Order.OrderForm orderForm = new Selnotec.ERP.BLL.Order.OrderForm { FormCode = order };
            orderForm.GetLogTable();
            // Creating the return writes one log line on the order, naming the new return code.
            Assert.Equal("退货入库，入库单号" + code, One(orderForm.LogTable)["LogTxt"]);

            Assert.Equal(20m, One(forms.GetDetail(code))["Money"]);
            Assert.Single(forms.GetDetailWithPos(code).Rows);
            DatabaseFixture.Scalar("insert into Product(ProductCode, RootCode, DirCode, ProductName, Points) values('R100000', 'R', 'R1', '衬衫', 5)");
            // SumMoney = 2 units × 10 = 20, and SumPoints = 2 units × 5 points of product R100000.
            Assert.Equal(new object[] { 20m, 10 }, new[] { forms.GetReturnSumPoints(code).Rows[0]["SumMoney"], forms.GetReturnSumPoints(code).Rows[0]["SumPoints"] });
            Assert.Single(new ReturnsDetail().ListByNoticeCode(voucher.NoticeCode).Tables[0].Rows);
            // The upsert gives the product a shelf position in this house, whether or not a
            // Storage row already exists, for ListByReturnsCodeWithPos to read.
            DatabaseFixture.Scalar("insert into Storage(HouseCode, ProductCode, QualityPos) values('" + h + "', 'R1000001', 'A-01') on conflict (HouseCode, ProductCode) do update set QualityPos = 'A-01'");
            ReturnsDetail lines = new ReturnsDetail { ReturnsCode = code };
            Assert.Equal(20m, One(lines.ListByReturnsCode().Tables[0])["Money"]);
            Assert.Equal("A-01", One(lines.ListByReturnsCodeWithPos().Tables[0])["QualityPos"]);
            Assert.Equal(new[] { 1, 1, 1, 1 }, new[] { forms.GetByFormCode(order), forms.Search(" and r.FormCode = " + order).Tables[0], forms.QueryByReturnsCode(code, 0),
                forms.QueryByCondition(1, " and r.FormCode = " + order).Tables[0] }.Select(t => t.Rows.Count));
            Assert.Equal("退货", forms.GetOrderTask(order).Rows[0]["TaskName"]);
            // Returnable money is the order's 100 minus the 19.96 already returned, giving 80.04.
            // The return holds 2 units of 1 SKU.
            Assert.Equal(new[] { 80.04m, 2, 1 }, new[] { forms.GetCanReturnMoney(order), forms.GetProductCount("'" + code + "'"), forms.GetSKUCount(code) });
            Assert.True(forms.GetRerutnExistByProductAndHouse("R1000001", h));
            // A second return on the same order makes IfReturnRecordRepeated true.
            Assert.False(forms.IfReturnRecordRepeated(order));
            forms.Create(NewVoucher(ReturnInVoucher.ReturnInVoucherType.RETURN_IN, order, h, 10m), "客服01", "10.0.0.1");
            Assert.True(forms.IfReturnRecordRepeated(order));
        }

        [Fact]
        public void ReturnIsEditedCancelledAndWorksOutRefundGiftCardAndReplacementMoney()
        {
            // The first order is paid 30 by gift card. The 30 order stands in as the replacement's
            // new order.
            long order = NewOrder(100, 30), newOrder = NewOrder(30);
            ReturnsForm forms = new ReturnsForm();
            ReturnInVoucher voucher = NewVoucher(ReturnInVoucher.ReturnInVoucherType.RETURN_IN, order, NewHouse(), 50m);
            // CreateReturnsForm returns the 50 of ReturnMoney. The later UpdateReturnsForm returns
            // 60, which is 100 minus the new ReturnMoney of 40.
            Assert.Equal(50m, forms.CreateReturnsForm(voucher));
            voucher.ProductSum = 19.95m;
            voucher.CiXiu = 5m;
            Assert.True(forms.Update(voucher));
            // Update adjusts the product sum as Create does: 19.95 is stored as 20.
            Assert.Equal(20m, voucher.ProductSum);
            voucher.ReturnMoney = 40m;
            Assert.Equal(60m, forms.UpdateReturnsForm(voucher));
            // Refund 35 = ReturnMoney 40 − CiXiu 5. The gift-card amount is the 30 paid, whether
            // looked up by return code or by order. An empty code or order 0 gives 0.
            Assert.Equal(new[] { 35m, 0m, 30m, 30m, 0m }, new[] { forms.GetRefundMoney(voucher.Code), forms.GetRefundMoney(""), forms.GetGiftCardMoney(voucher.Code),
                forms.GetGiftCardMoney(order), forms.GetGiftCardMoney(0L) });
            voucher.ReasonID = "102";
            forms.UpdateReturnsReason(voucher);
            Assert.Equal("102", forms.View(voucher.Code).ReasonID);

            // Cancel throws on an empty code. It returns 1 the first time and 0 on a repeat, and a
            // cancelled return can no longer be updated.
            Assert.Equal("ReturnsCode cann't be null", Error(() => forms.Cancel("", "客服", "10.0.0.1", "重复")));
            Assert.Equal(new[] { 1, 0 }, new[] { forms.Cancel(voucher.Code, "客服", "10.0.0.1", "重复"), forms.Cancel(voucher.Code, "客服", "10.0.0.1", "重复") });
            Assert.False(forms.Update(voucher));
            Assert.Single(forms.GetCancelByFormCode(order).Tables[0].Rows);
            // Once the return is cancelled, the whole 100 of the order can be returned again.
            Assert.Equal(100m, forms.GetCanReturnMoney(order));

            ReturnInVoucher change = NewVoucher(ReturnInVoucher.ReturnInVoucherType.CHANGE_IN, order, NewHouse(), 50m);
            // The exchange code is expected to start with "H". Its usable money is 20, which is
            // the 50 returned less the new order's 30.
            forms.CreateReplaceMent(change, "客服01", "10.0.0.1", newOrder);
            Assert.StartsWith("H", change.Code);
            Assert.Equal(new[] { true, false }, new[] { forms.IsOnSiteReplacement(change.Code), forms.IsOnSiteReplacement("") });
            Assert.Equal(new[] { 20m, 0m }, new[] { forms.GetCanUseMoney(change.Code), forms.GetCanUseMoney(null) });
            Assert.Single(forms.GetChangeByFormCode(order).Tables[0].Rows);
        }

        [Fact]
        public void ReturnsInABatchAreMatchedToParcelsEditedAndBookedIn()
        {
            string h = NewHouse();
            long order = NewOrder(100);
            ReturnBatchHead head = NewBatch(h, order, "P001", "P002");
            ReturnsForm forms = new ReturnsForm();
            string matched;
            ReturnInVoucher voucher = NewVoucher(ReturnInVoucher.ReturnInVoucherType.RETURN_IN, order, h, 20m);
            // The first match takes parcel P001 and gives back the new return code in matched.
            Assert.True(forms.ParcelDetailMatchingOrder(voucher, "张三01", "10.0.0.1", head.BatchNo, out matched));
            Assert.Equal("P001", forms.GetParcelNoByReturnsCode(matched));
            Line(matched, "R3000001", 2).Add();
            voucher.ExpressCompanyID = 8;
            // With carrier 8 the parcels (carrier 7) no longer match. The WithoutUnit variant,
            // which takes an extra argument, still matches, and takes the next parcel, P002.
            Assert.False(forms.ParcelDetailMatchingOrder(voucher, "张三01", "10.0.0.1", head.BatchNo, out matched));
            Assert.True(forms.ParcelDetailMatchingOrderWithoutUnit(voucher, "张三01", "01", "10.0.0.1", head.BatchNo, out matched));
            Assert.Equal("P002", forms.GetParcelNoByReturnsCode(matched));

            ReturnInVoucher reject = NewVoucher(ReturnInVoucher.ReturnInVoucherType.REJECT_IN, order, h, 20m);
            // Mode 1 creates a reject return whose code starts with "JS", with its own parcel
            // number, transfer price 8 and the unclear flag. Modes 2 and 3 then update it.
            Assert.StartsWith("JS", forms.EditReturn(1, reject, "库管", "10.0.0.1", head.BatchNo, "P009", 8m, true));
            Line(reject.Code, "R3000001", 1).Add();
            reject.ProductSum = 10.09m;
            forms.EditReturn(2, reject, "库管", "10.0.0.1", head.BatchNo);
            forms.EditReturn(3, reject, "库管", "10.0.0.1", head.BatchNo);
            DataRow edited = One(forms.QueryByReturnsCode(reject.Code, 0));
            // Product sum 10.09 is stored as 10.1, and the values set by mode 1 are still there
            // after modes 2 and 3.
            Assert.Equal(new object[] { 10.1m, 8m, true }, new[] { edited["ProductSum"], edited["TransferPrice"], edited["IsUnClear"] });

            // Status 1 on the head lets the batch be booked in. The first attempt runs in a unit
            // that is never completed, so stock stays 0.
            head.Status = 1;
            using (Unit())
            {
                Assert.True(forms.EditReturnInByUnit(head, "库管", "10.0.0.1"));
            }
            Assert.Equal(0, Stock(h, "R3000001"));
            // Booking in succeeds once and then returns false. Stock becomes 2 + 1 = 3 from the
            // two returns' lines, and the reject return's StateCode becomes 1.
            Assert.Equal(new[] { true, false }, new[] { forms.EditReturnIn(head, "库管", "10.0.0.1"), forms.EditReturnIn(head, "库管", "10.0.0.1") });
            Assert.Equal(3, Stock(h, "R3000001"));
            Assert.Equal(1, forms.View(reject.Code).StateCode);
            Assert.Equal(3, One(new ReturnsDetail().GetSumByCondition(" and r.BatchNo = '" + head.BatchNo + "'", h).Tables[0])["Amount"]);
            // A return that has been booked in can no longer be cancelled, and Cancel returns 0.
            Assert.Equal(0, forms.Cancel(reject.Code, "客服", "", "已入库"));
        }

        [Fact]
        public void BookedInReturnsAreAnalysedAcceptedAndTheirPointsTakenBack()
        {
            string h = NewHouse();
            // The user starts with 100 points, and product R400000 is worth 15 points per unit.
            int user = Convert.ToInt32(DatabaseFixture.Scalar(string.Format("insert into Users(UserName, UserPwd) values('{0}', 'x') returning UserID", Unique("用户"))));
            DatabaseFixture.Scalar(string.Format("insert into Bank(UserID, Points) values({0}, 100); insert into Product(ProductCode, RootCode, DirCode, ProductName, Points) values('R400000', 'R', 'R4', '衬衫', 15)", user));
            long order = NewOrder(100, 0, user);
            ReturnBatchHead head = NewBatch(h, order);
            ReturnsForm forms = new ReturnsForm();
            ReturnInVoucher normal = NewVoucher(ReturnInVoucher.ReturnInVoucherType.RETURN_IN, order, h, 20m), reject = NewVoucher(ReturnInVoucher.ReturnInVoucherType.REJECT_IN, order, h, 20m);
            forms.EditReturn(1, normal, "库管", "10.0.0.1", head.BatchNo);
            forms.EditReturn(1, reject, "库管", "10.0.0.1", head.BatchNo);
            Line(normal.Code, "R4000001", 2).Add();
            // A return is listed among normal receipt returns only after it is booked in. Each
            // list entry pairs the return code (First) with the order code as text (Second).
            Assert.DoesNotContain(normal.Code, forms.GetReturnReceiptNormalReturnsCode().Select(p => p.First));
            head.Status = 1;
            Assert.True(forms.EditReturnIn(head, "库管", "10.0.0.1"));
            Assert.Equal(1L, DatabaseFixture.Scalar("select count(AuditTime) from ReturnsForm where ReturnsCode = '" + normal.Code + "'"));
            Assert.Contains(forms.GetReturnReceiptNormalReturnsCode(), p => p.First == normal.Code && p.Second == order.ToString());
            Assert.Contains(reject.Code, forms.GetReturnOnSiteRejectReturnsCode().Select(p => p.First));

            string acceptId;
            // Accepting requires the analyse-exception status to be set to 1 first. Taking back
            // points requires an accepted return, and after the first success the repeat returns
            // false.
            Assert.False(forms.AcceptAnalyzeException(normal.Code, out acceptId));
            forms.UpdateAnalyzeExceptionStatus(normal.Code, 1);
            Assert.Contains(normal.Code, forms.GetAnalyzeExceptionReturnsCode());
            Assert.False(forms.AcceptAnalyzeExceptionUpdateUserPoints(normal.Code));
            Assert.True(forms.AcceptAnalyzeException(normal.Code, out acceptId));
            Assert.Equal(new[] { true, false }, new[] { forms.IsAcceptMade(acceptId), forms.IsAcceptMade("SLNONE") });
            Assert.DoesNotContain(normal.Code, forms.GetAnalyzeExceptionReturnsCode());
            Assert.Equal(new[] { true, false }, new[] { forms.AcceptAnalyzeExceptionUpdateUserPoints(normal.Code), forms.AcceptAnalyzeExceptionUpdateUserPoints(normal.Code) });
            // Points after take-back: 100 − 2 units × 15 = 70.
            Assert.Equal(70, DatabaseFixture.Scalar("select Points from Bank where UserID = " + user));
        }
    }
}
