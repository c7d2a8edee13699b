/*
 * Checks the supplier, factory, contract, payment notice, invoice, supplier bill, verification and
 * red-crash business classes against a shared database. Small helpers first create suppliers,
 * purchases, contracts, balances and notices, through the business classes or through raw SQL sent
 * to DatabaseFixture.Scalar. Each test then calls the business method under test and reads the
 * returned DataTable or list back through Col and One, which unbox one column per row. Most tests
 * start by creating their own supplier and names built with Unique, and then filter results by
 * that supplier, contract or code. This keeps assertions apart from rows that other tests leave
 * behind.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Selnotec.ERP.BLL;
using Selnotec.ERP.BLL.PO;
using Selnotec.ERP.BLL.Supplier;
using Selnotec.ERP.Model.PO;
using Selnotec.ERP.Model.Supplier;
using Xunit;
using SupplierBll = Selnotec.ERP.BLL.Supplier.Supplier;
using static Selnotec.ERP.Tests.DatabaseFixture;

namespace Selnotec.ERP.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection run one at a time, so these tests never write to the
    /// shared database in parallel with each other.
    /// </summary>
    [Collection("db")]
    public class SupplierTests
    {
        /// <summary>
        /// Shared business objects. The tests pass everything through method arguments or info
        /// objects, so one static instance of each serves every test.
        /// </summary>
        private static readonly BLL.PO.Contract Contracts = new BLL.PO.Contract();
        private static readonly PayNotice Notices = new PayNotice();
        private static readonly Invoice Invoices = new Invoice();
        private static readonly SupplierBill Bills = new SupplierBill();
        private static readonly FactoryBll Factories = new FactoryBll();
        private static readonly SupplierBll Suppliers = new SupplierBll();
        /// <summary>
        /// Passed as both date bounds to Contract.Query where the date-filter flag is false, so the
        /// dates are not meant to limit the result.
        /// </summary>
        private static readonly DateTime None = DateTime.MinValue;

        /// <summary>
        /// Unboxes each row's value with a direct cast, so T must match the stored type exactly.
        /// That is why the sums and counts below are read as long or decimal rather than int. A
        /// DBNull value or a type mismatch throws InvalidCastException. The sequence is lazy and
        /// reads the rows only when it is enumerated.
        /// </summary>
        private static IEnumerable<T> Col<T>(DataTable table, string column)
        {
            return table.Rows.Cast<DataRow>().Select(r => (T)r[column]);
        }

        /// <summary>
        /// Reads the first table of the DataSet only. Every DataSet-returning query used with it is
        /// expected to put its result there.
        /// </summary>
        private static IEnumerable<T> Col<T>(DataSet ds, string column)
        {
            return Col<T>(ds.Tables[0], column);
        }

        /// <summary>
        /// Assert.Throws matches the exact type, so this passes only when the business method
        /// throws System.Exception itself and not a subclass. It returns the message, so tests can
        /// compare the validation text.
        /// </summary>
        private static string Error(Action action)
        {
            return Assert.Throws<Exception>(action).Message;
        }

        /// <summary>
        /// Single throws when the column has zero rows or more than one. A call with One therefore
        /// also asserts that the query returned exactly one row.
        /// </summary>
        private static T One<T>(DataTable table, string column)
        {
            return Col<T>(table, column).Single();
        }

        private static T One<T>(DataSet ds, string column)
        {
            return Col<T>(ds, column).Single();
        }

        /// <summary>
        /// Turns ids of any type into their ToString form. The manager, settle and print methods
        /// take lists of strings, so integer ids such as bill or prepay ids are passed as "15" and
        /// not 15.
        /// </summary>
        private static List<string> List(params object[] items)
        {
            return items.Select(i => i.ToString()).ToList();
        }

        /// <summary>
        /// The supplier's id is not returned by Add. It is found by looking the name up in the full
        /// combo-box list. Single fails if the name is missing or appears twice, so callers that
        /// pass their own supplier must give it a Unique name.
        /// </summary>
        private static int NewSupplier(SupplierType type = SupplierType.product, SettlementType settlement = SettlementType.JingXiao, SupplierBll supplier = null)
        {
            // The default builds a product-type JingXiao supplier. A caller-supplied supplier is
            // used as is, with all its fields.
            supplier = supplier ?? new SupplierBll { SupplierName = Unique("供应商"), SupplierType = (byte)type, SettlementType = (int)settlement };
            Assert.True(supplier.Add());
            return Suppliers.ListAllForComboBox().Tables[0].Rows.Cast<DataRow>().Single(r => (string)r["SupplierName"] == supplier.SupplierName).Field<int>("SupplierID");
        }

        /// <summary>
        /// 进货单 (属进货单据一块, 本块的业务只读它)
        /// </summary>
        private static string SeedPurchase(int supplierId, string contract, DateTime? purchaseTime, string product, int amount, decimal price, DateTime? createTime = null)
        {
            // Writes one Purchase header and one PurchaseDetail line under the same code. The
            // line's clothes code is the product code plus "-01". A null contract or purchase time
            // is written as SQL null. CreateTime falls back to the purchase time and then to the
            // current time. For example, SeedPurchase(id, null, May 3, "P1", 10, 5m) stores a 10 ×
            // 5 = 50 line dated May 3.
            string code = Unique("JH");
            DatabaseFixture.Scalar(string.Format("insert into Purchase(PurchaseCode, SupplierID, ContractCode, CreateTime, PurchaseTime) values('{0}', {1}, {2}, {3}, {4}); " +
                "insert into PurchaseDetail(PurchaseCode, ProductCode, ClothesCode, ProductName, UnitPrice, Amount) values('{0}', '{5}', '{5}-01', '衬衫', {6}, {7})",
                code, supplierId, contract == null ? "null" : "'" + contract + "'", Time(createTime ?? purchaseTime ?? DateTime.Now), Time(purchaseTime), product, price, amount));
            return code;
        }

        private static string Time(DateTime? time)
        {
            // The backslash-escaped quotes in the custom format are emitted as literal single
            // quotes, so the result can go straight into the SQL text, for example 'yyyy-MM-dd
            // HH:mm:ss'. A missing value becomes the bare word null.
            return time.HasValue ? time.Value.ToString("\\'yyyy-MM-dd HH:mm:ss\\'") : "null";
        }

        /// <summary>
        /// 采购 50 件 x 10; 预付 100, 质保金 30; 条款 300 + 200 已到期, 扣款 40
        /// </summary>
        private static ContractInfo NewContract(int supplierId, string product = "P100", decimal prepay = 100m)
        {
            // Pay project type 0 holds the prepay amount and type 2 the 30 deposit. These two
            // later appear in the pay plan text as 预付款 and 质量保证金. Term id 3 with no pay date is
            // the 40 deduction that several tests read back.
            ContractInfo contract = new ContractInfo
            {
                SupplierID = supplierId, BalanceModeEnum = ContractBalanceMode.BalanceByPayLine, InTaxRate = 0.17m, Recorder = "张三",
                PurchaseProject = new List<ContractPurchaseProjectInfo> { Project(product, "-01", 50) },
                PayProject = new List<ContractPayProjectInfo> { new ContractPayProjectInfo { PayTypeId = 0, ShouldPayMoney = prepay }, new ContractPayProjectInfo { PayTypeId = 2, ShouldPayMoney = 30m } },
                Terms = new List<ContractTermDetailInfo> { Term(1, 300m, DateTime.Today), Term(1, 200m, DateTime.Today), Term(3, 40m, null) }
            };
            // Create fills in the contract's Code and the term ids on the same instance. Callers
            // read contract.Code and contract.Terms[i].ID after this returns.
            Contracts.Create(contract);
            return contract;
        }

        private static ContractPurchaseProjectInfo Project(string product, string clothes, int amount, DateTime? planDate = null)
        {
            // Every project line is priced at 10 with category 7. A contract's total therefore
            // follows from the amounts: 50 pieces give 500, and adding 2 more gives 520.
            return new ContractPurchaseProjectInfo { ProductCode = product, ClothesCode = product + clothes, CategoryCode = 7, UnitPrice = 10m, Amount = amount, PlanDate = planDate };
        }

        private static ContractTermDetailInfo Term(int termId, decimal money, DateTime? payDate)
        {
            return new ContractTermDetailInfo { TermId = termId, ShouldMoney = money, PayDate = payDate };
        }

        private static void Balance(int supplierId, string contract, string purchase, decimal money)
        {
            // Creates one purchase-balance detail. The payment notice tests pick it up as an order
            // still to be noticed, keyed by supplier, contract and purchase code.
            new PurchaseBalance().Create(new List<PurchaseBalanceDetailInfo> { new PurchaseBalanceDetailInfo { SupplierID = supplierId, ContractCode = contract, PurchaseCode = purchase, Money = money } });
        }

        private static PayNoticeInfo Notice(int supplierId, string contract, string payType, params string[] purchases)
        {
            // Every helper notice asks for 10 and lists purchase codes only, with no prepay
            // details. Create assigns the notice's PayInfoId and SerialNo on this instance.
            PayNoticeInfo notice = new PayNoticeInfo { SupplierID = supplierId, ContractCode = contract, PayType = payType, ShouldMoney = 10m, Recorder = "会计" };
            Notices.Create(notice, purchases.ToList(), null);
            return notice;
        }

        private static InvoiceInfo NewInvoice(int supplierId, decimal money, int payInfoId, string no = null)
        {
            // The parent invoice and its single sub-entry carry the same number and amount. When
            // the number is given, an insert of this shape leaves two Invoice rows with that
            // number, as the verify test counts.
            return new InvoiceInfo { SupplierID = supplierId, InvoiceNo = no, ShouldMoney = money, Money = money, PayInfoId = payInfoId, SubList = new List<InvoiceInfo> { new InvoiceInfo { InvoiceNo = no, Money = money } } };
        }

        [Fact]
        public void CompanyListsAllCompanies()
        {
            // Relies on the company rows already in the test database and on their order.
            Assert.Equal(new[] { "01", "02" }, Col<string>(new BLL.Company().ListAll(), "CompanyID"));
        }

        [Fact]
        public void CLRValidChecksPhonesMobilesPostalCodesAndChinese()
        {
            // An area code with a dash, or in parentheses with trailing extension text, passes. A
            // bare five-digit number does not.
            Assert.Equal(new[] { true, true, false }, new[] { "010-58000000", "(010)58000000转123", "12345" }.Select(CLRValid.IsValidPhone));
            // The mobile check must match the whole string, so a prefix or trailing text makes an
            // otherwise valid number fail.
            Assert.Equal(new[] { true, true, false, false }, new[] { "13912345678", "18912345678", "tel:13912345678", "13912345678 x" }.Select(CLRValid.IsValidMobile));
            Assert.Equal(new[] { true, false, false }, new[] { "100010", "1000", "邮编 100010" }.Select(CLRValid.IsValidPostalCode));
            Assert.Equal(new[] { true, false }, new[] { "abc凡客", "vancl" }.Select(CLRValid.IsCnString));
            Assert.True(CLRValid.RegExCompiledMatch("^HT\\d+$", "HT001"));
            // 列值为 NULL
            Assert.Equal(new[] { false, false, false, false }, new Func<string, bool>[] { CLRValid.IsValidPhone, CLRValid.IsValidMobile, CLRValid.IsValidPostalCode, CLRValid.IsCnString }.Select(f => f(null)));
            Assert.False(CLRValid.RegExCompiledMatch("^HT\\d+$", null));
        }

        [Fact]
        public void SupplierIsAddedEditedAndViewed()
        {
            // Tax rate is stored as the integer 17, and the TaxRate property is expected to read
            // it back as the fraction 0.17.
            SupplierBll supplier = new SupplierBll { SupplierName = Unique("衬衫厂"), SupplierType = 1, Linkman = "李四", IntTaxRate = 17, SettlementType = 2 };
            int id = NewSupplier(supplier: supplier);
            // Add refuses a second supplier with the same name and returns false rather than
            // throwing.
            Assert.False(new SupplierBll { SupplierName = supplier.SupplierName }.Add());

            SupplierBll read = new SupplierBll { SupplierID = id };
            read.View();
            Assert.Equal("李四", read.Linkman);
            Assert.Equal(0.17m, read.TaxRate);
            Assert.Equal(2, read.SettlementType);
            read.Phone = "010-1234567";
            read.IntTaxRate = 13;
            read.Edit();
            // Phone is cleared first so that the following View must reload it from the database.
            // The assertion then proves that Edit saved it.
            read.Phone = null;
            read.View();
            Assert.Equal("010-1234567", read.Phone);
            Assert.Equal(13, read.IntTaxRate);
            // SupplierType is a byte, so the expected value is cast to match the boxed comparison.
            Assert.Equal((byte)1, read.SupplierType);
        }

        [Fact]
        public void SupplierManagersAreSavedAndListed()
        {
            int id = NewSupplier(SupplierType.material);
            string manager = Unique("E");
            // SaveManagers replaces the whole list. The second call, with only one manager,
            // removes "E-other", so GetManagers returns a single entry.
            Suppliers.SaveManagers(id, List(manager, "E-other"));
            Suppliers.SaveManagers(id, List(manager));
            Assert.Equal(List(manager), Suppliers.GetManagers(id));
            Assert.Equal(id, One<int>(Suppliers.ListByManager(manager), "SupplierID"));
            // The second argument of ListByManager narrows the suppliers found. This material
            // supplier matches 0 and not 1.
            Assert.Single(Suppliers.ListByManager(manager, 0).Rows);
            Assert.Empty(Suppliers.ListByManager(manager, 1).Rows);
        }

        [Fact]
        public void SuppliersAreListedByType()
        {
            int material = NewSupplier(SupplierType.material);
            int product = NewSupplier(SupplierType.product);
            int entrust = NewSupplier(SupplierType.Subcontract);
            // Marks only the product supplier with IsFanKu. The combo-box list below then leaves
            // it out, and the IsFanKu list includes it and not the material supplier.
            DatabaseFixture.Scalar("update Supplier set IsFanKu = true where SupplierID = " + product);
            SupplierBll supplier = new SupplierBll { SupplierType = (byte)SupplierType.material };

            // The DataTable variant uses Chinese column headers, so the id column is read as 编号
            // rather than SupplierID.
            Assert.Contains(material, Col<int>(supplier.ListBySupplierTypeForDataTable(), "编号"));
            DataTable byType = supplier.ListBySupplierType().Tables[0];
            Assert.Contains(material, Col<int>(byType, "SupplierID"));
            Assert.DoesNotContain(product, Col<int>(byType, "SupplierID"));
            Assert.DoesNotContain(product, Col<int>(supplier.ListForComboBox(), "SupplierID"));
            Assert.Contains(product, Col<int>(supplier.ListForFinishClothes(), "SupplierID"));
            Assert.Contains(entrust, Col<int>(supplier.GetProcSupplier(), "SupplierID"));
            // Filtering to the two known ids keeps out suppliers left by other tests. Among these
            // two, only the IsFanKu supplier may appear.
            Assert.Equal(new[] { product }, Col<int>(supplier.ListAllForComboBoxFanKu(), "SupplierID").Where(i => i == product || i == material));
        }

        [Fact]
        public void SupplierMonthSettlementSumsPurchasesByMonth()
        {
            int id = NewSupplier(settlement: SettlementType.DaiXiao);
            // Two purchases in May 2024: 10 × 5 = 50 and 2 × 50 = 100. The monthly detail row
            // should sum them to 150 with quantity 12.
            SeedPurchase(id, null, new DateTime(2024, 5, 3), "P1", 10, 5m);
            SeedPurchase(id, null, new DateTime(2024, 5, 20), "P2", 2, 50m);
            // Month keys use the yyyy-MM form, and DaiXiao suppliers report SettlementType 1.
            Assert.Contains(Suppliers.SupplierMonthSettlement().Tables[0].Rows.Cast<DataRow>(), r => (string)r["月份"] == "2024-05" && (int)r["SettlementType"] == 1);
            DataRow row = Suppliers.SupplierMonthSettlementDetail("2024-05").Tables[0].Rows.Cast<DataRow>().Single(r => (int)r["SupplierID"] == id);
            Assert.Equal(150m, row["金额"]);
            // The quantity sum comes back as a long, so the expected value is 12L.
            Assert.Equal(12L, row["数量"]);
        }

        [Fact]
        public void EntrustProcessReportsFilterBySupplierAndOperation()
        {
            int id = NewSupplier(SupplierType.Subcontract);
            // Four processing rows. The closed XH row in January is the only one that fits the
            // close-bill query. The March row lies outside the January range, so three rows remain
            // for the detail query with an empty operation. The XH sum is 10 × 2 + 5 × 2 = 30,
            // open and closed rows alike.
            DatabaseFixture.Scalar(string.Format("insert into EntrustProcess(SupplierID, OperationCode, ProductCode, Amount, UnitPrice, ProcessTime, IsClosed) values ({0}, 'XH', 'P1', 10, 2, '2025-01-05', true), " +
                "({0}, 'XH', 'P2', 5, 2, '2025-01-06', false), ({0}, 'TH', 'P1', 3, 1, '2025-01-07', false), ({0}, 'XH', 'P1', 1, 1, '2025-03-01', true)", id));
            DateTime begin = new DateTime(2025, 1, 1), end = new DateTime(2025, 2, 1);
            Assert.Single(Suppliers.QueryEntrustCloseBill(begin, end, id.ToString(), "XH").Rows);
            Assert.Equal(3, Suppliers.QueryEntrustProcessDetail(begin, end, id.ToString(), "").Rows.Count);
            Assert.Equal(30m, One<decimal>(Suppliers.QueryEntrustProcessSum(begin, end, id.ToString(), "XH"), "Money"));
        }

        [Fact]
        public void AgentAndJointReportsSumPurchasesOfTheirSuppliers()
        {
            int agent = NewSupplier(settlement: SettlementType.DaiXiao);
            int joint = NewSupplier(settlement: SettlementType.LianYing);
            string manager = Unique("E");
            Suppliers.SaveManagers(agent, List(manager));
            Suppliers.SaveManagers(joint, List(manager));
            // One agent purchase, 4 × 10 = 40, gives the agent report total up to the end date.
            SeedPurchase(agent, null, new DateTime(2025, 4, 1), "P1", 4, 10m);
            // Joint purchases under HTJ1 in April give 2 × 10 + 1 × 5 = 25. The June purchase
            // under HTJ2 falls after the end date and is left out of every joint query.
            SeedPurchase(joint, "HTJ1", new DateTime(2025, 4, 2), "P1", 2, 10m);
            SeedPurchase(joint, "HTJ1", new DateTime(2025, 4, 3), "P2", 1, 5m);
            SeedPurchase(joint, "HTJ2", new DateTime(2025, 6, 3), "P2", 1, 5m);
            DateTime begin = new DateTime(2025, 4, 1), end = new DateTime(2025, 5, 1);
            // The Sum2 and Sum3 joint queries take the supplier id as a string, while the detail
            // query takes the int.
            string id = joint.ToString();

            Assert.Equal(40m, One<decimal>(Suppliers.QuerySupplierAgentReport(end, manager), "Money"));
            Assert.Single(Suppliers.QuerySupplierAgentReportDetails(end, agent).Rows);
            Assert.Equal(25m, One<decimal>(Suppliers.QuerySupplierJointReportSum(begin, end, manager), "Money"));
            Assert.Equal(2, Suppliers.QuerySupplierJointReportDetail(begin, end, joint).Rows.Count);
            Assert.Equal("HTJ1", One<string>(Suppliers.QuerySupplierJointReportSum2(begin, end, id), "ContractCode"));
            Assert.Equal(2, Suppliers.QuerySupplierJointReportSum2Detail(begin, end, id, "HTJ1").Rows.Count);
            // Sum3 detail lists one row per product for the contract, here P1 and P2 in that
            // order.
            Assert.Equal(new[] { "P1", "P2" }, Col<string>(Suppliers.QuerySupplierJointReportSum3Detail(begin, end, id, "HTJ1"), "ProductCode"));
        }

        [Fact]
        public void SupplierProductIsAddedEditedPricedDeletedAndLinked()
        {
            int id = NewSupplier(), other = NewSupplier();
            string code = Unique("P");
            // Two suppliers offer the same product code. The Edit for the first one overwrites its
            // price and tax rate with 9 and 6.
            new SupplierProduct { SupplierID = id, ProductCode = code, UnitPrice = 10m, TaxRate = 13 }.Add();
            new SupplierProduct { SupplierID = other, ProductCode = code, UnitPrice = 11m, TaxRate = 17 }.Add();
            new SupplierProduct { SupplierID = id, ProductCode = code, UnitPrice = 9m, TaxRate = 6 }.Edit();

            SupplierProduct product = new SupplierProduct { SupplierID = id, ProductCode = code };
            Assert.Equal(9m, product.GetLatelyUnitPrice());
            // GetMaxTaxRate returns 6 and 17 for the two suppliers and 0 for a supplier id that
            // has no row.
            Assert.Equal(new[] { 6, 17, 0 }, new[] { id, other, -1 }.Select(product.GetMaxTaxRate));
            Assert.Equal(2, product.GetSuppliersOfProduct().Tables[0].Rows.Count);
            Assert.Equal(code, One<string>(product.GetProductBySupplier(), "ProductCode"));
            // The second Delete finds nothing to remove and returns false.
            Assert.True(product.Delete());
            Assert.False(product.Delete());

            SupplierBll supplier = new SupplierBll { SupplierID = id };
            // Re-links the product that was just deleted. Adding the same relation twice returns
            // false the second time.
            Assert.True(supplier.AddSupplierProductRelaction(code));
            Assert.False(supplier.AddSupplierProductRelaction(code));
            // This overload also stores a unit price and tax rate. The list for the "B" code then
            // reports 12.5.
            supplier.AddSupplierProductRelaction(code + "B", 12.5m, 17);
            // The list is expected in supplier-id order, and id was created before other.
            Assert.Equal(new[] { id, other }, Col<int>(supplier.ListByProductCode(code), "SupplierID"));
            Assert.Equal(12.5m, One<decimal>(supplier.ListByProductCode(code + "B"), "UnitPrice"));
        }

        [Fact]
        public void SupplierProductListsPurchasedProductsAndStorage()
        {
            int id = NewSupplier();
            string code = Unique("P");
            // Two purchases of the same product, 3 + 4 = 7 pieces, are summed into one row, read
            // as a long.
            SeedPurchase(id, null, DateTime.Now, code, 3, 1m);
            SeedPurchase(id, null, DateTime.Now, code, 4, 1m);
            new SupplierProduct { SupplierID = id, ProductCode = "1A1111W", UnitPrice = 1m }.Add();
            string house = Unique("H");
            // Storage in this house and in a second house whose code has an X appended. Only the 8
            // in the named house count.
            DatabaseFixture.Scalar(string.Format("insert into Storage(HouseCode, ProductCode, Quality) values('{0}', '1A1111WS', 8), ('{0}X', '1A1111WS', 2)", house));

            SupplierProduct product = new SupplierProduct { SupplierID = id };
            Assert.Equal(7L, One<long>(product.ListPurchaseProducts(), "Amount"));
            Assert.Equal(8, One<int>(product.GetStorageOfSupplier(house), "Amount"));
        }

        [Fact]
        public void FactoryIsAddedUpdatedSearchedAndDeleted()
        {
            string id = Unique("F");
            Assert.True(Factories.AddFactory(id, "广州制衣厂", "广州白云区", "王五", "020-1"));
            // Adding an existing factory id returns false.
            Assert.False(Factories.AddFactory(id, "重复", "", "", ""));
            Factories.UpdateFactory(id, "广州制衣一厂", "广州天河区", "王五", "020-2");
            Factory read = Factories.GetFactoryModel(id);
            Assert.Equal("广州制衣一厂", read.FactoryName);
            Assert.Equal(id, One<string>(Factories.SearchFactory(id, "", "天河", "", ""), "FactoryID"));
            // After the update the address no longer contains 白云, so the list search finds
            // nothing.
            Assert.Empty(Factories.SearchFactoryList(id, "", "白云", "", ""));
            Factories.DeleteFactory(id);
            Assert.Null(Factories.GetFactoryModel(id));
        }

        [Fact]
        public void SupplierFactoryRelationGoesThroughItsStatuses()
        {
            int supplierId = NewSupplier();
            string id = Unique("F");
            Factories.AddFactory(id, "厂", "", "", "");
            // Status values followed through this test: -2 means no relation row yet, 1 means
            // active, -1 means deleted but the row kept, and 0 means after UpdateSupplierFactory.
            Assert.Equal(-2, Factories.GetSupplierFactoryStatus(supplierId, id));
            Factories.AddSupplierFactory(supplierId, id);
            Assert.Equal(1, Factories.SupplierFactoryIsExist(supplierId, id));
            Assert.Equal(id, Factories.GetValidateFactory(supplierId).Single().FactoryID);
            Assert.Equal("厂", One<string>(Factories.GetValidateFactoryDataSet(supplierId), "FactoryName"));
            // The Ex variant prefixes the factory name with its id and a dash.
            Assert.Equal(id + "-厂", One<string>(Factories.GetValidateFactoryDataSetEx(supplierId), "FactoryName"));

            Factories.DeleteSupplierFactory(supplierId, id);
            Assert.Equal(-1, Factories.GetSupplierFactoryStatus(supplierId, id));
            Assert.Empty(Factories.GetValidateFactory(supplierId));
            // A deleted relation disappears from the valid-factory lists but stays in the
            // supplier's factory list with status -1.
            Assert.Equal(-1, Factories.GetFactoryListBySupplierId(supplierId).Single().Status);
            Factories.UpdateSupplierFactory(supplierId, id);
            Assert.Equal(0, Factories.GetSupplierFactoryStatus(supplierId, id));
            Factories.DeleteSupplierFactoryRelation(supplierId, id);
            // DeleteSupplierFactoryRelation removes the row itself, unlike DeleteSupplierFactory.
            Assert.Empty(Factories.GetFactoryBySupplierId(supplierId).Tables[0].Rows);
        }

        [Fact]
        public void SupplierBillIsCreatedQueriedAndCancelled()
        {
            int id = NewSupplier();
            // Validation order as seen here: a null bill throws ArgumentNullException, then
            // supplier id, amount and recorder are each checked with a plain Exception and a
            // message.
            Assert.Throws<ArgumentNullException>(() => Bills.Create(null));
            Assert.Equal("非法的供应商ID", Error(() => Bills.Create(new SupplierBillInfo { BillSum = 1m, Recorder = "a" })));
            Assert.Equal("非法的金额", Error(() => Bills.Create(new SupplierBillInfo { SupplierId = id, Recorder = "a" })));
            Assert.Equal("缺少录入人信息", Error(() => Bills.Create(new SupplierBillInfo { SupplierId = id, BillSum = 1m })));

            string contract = Unique("HT");
            SupplierBillInfo bill = new SupplierBillInfo { SupplierId = id, ContractCode = contract, BillSum = 80m, Recorder = "张三" };
            Bills.Create(bill);
            Bills.Create(new SupplierBillInfo { SupplierId = id, ContractCode = contract, BillSum = 20m, Recorder = "张三" });
            // The last argument of Query is a status filter. 0 returns both new bills created
            // today, and a date range after today returns none.
            Assert.Equal(2, Bills.Query(id, DateTime.Today, DateTime.Today, 0).Count);
            Assert.Empty(Bills.Query(id, DateTime.Today.AddDays(1), DateTime.Today.AddDays(2), 0));
            Assert.True(Bills.Cancel(bill.Id));
            // Cancelling an already cancelled bill returns false.
            Assert.False(Bills.Cancel(bill.Id));
            Assert.Equal(20m, Bills.QueryUnBalanced(id).Single().BillSum);
            // The cancelled bill has status -1 and the open one 0. Both are still listed by
            // contract.
            Assert.Equal(new[] { -1, 0 }, Bills.QueryByContract(contract).Select(b => b.Status));
        }

        [Fact]
        public void SupplierBillsAreSettledThroughAPayInfo()
        {
            int id = NewSupplier();
            SupplierBillInfo a = new SupplierBillInfo { SupplierId = id, BillSum = 15m, Recorder = "a" };
            SupplierBillInfo b = new SupplierBillInfo { SupplierId = id, BillSum = 25m, Recorder = "a" };
            Bills.Create(a);
            Bills.Create(b);
            // The pay info id is derived from the supplier id, so runs against the same database
            // use different ids. For example, supplier 12 gives 900012.
            int payInfoId = 900000 + id;
            // Confirming an empty list must not fail or change anything.
            Bills.SettleBalanceConfirm(new List<string>(), payInfoId);
            Bills.SettleBalanceConfirm(List(a.Id, b.Id), payInfoId);
            // Both bills now belong to the pay info: 15 + 25 = 40. They no longer count as
            // unbalanced.
            Assert.Equal(40m, Bills.QuerySumByPayInfoId(payInfoId));
            Assert.Empty(Bills.QueryUnBalanced(id));

            // SettleBalanceDefault releases every bill held by the pay info back to unbalanced.
            // Only bill a is then confirmed again and approved.
            Bills.SettleBalanceDefault(payInfoId);
            Assert.Equal(2, Bills.QueryUnBalanced(id).Count);
            Bills.SettleBalanceConfirm(List(a.Id), payInfoId);
            Bills.SettleBalanceApprove(payInfoId);
            Assert.Empty(Bills.QueryUnBalancedByPayInfoId(payInfoId));
            // Approved bills report status 2, and only bill a reaches it.
            Assert.Equal(a.Id, Bills.Query(id, DateTime.Today, DateTime.Today, 2).Single().Id);
        }

        [Fact]
        public void RedCrashIsRecordedApprovedInOrderAndAppliedToTheInvoice()
        {
            RedCrashBLL red = new RedCrashBLL();
            // The purchase code serves as the invoice code for the red-crash calls. Its one line
            // is 10 pieces at 8.
            string invoice = SeedPurchase(NewSupplier(), null, DateTime.Now, "P7", 10, 8m);
            Assert.Equal(8m, One<decimal>(red.GetInvoiceInfo(invoice), "UnitPrice"));

            string code = red.MakeRedCrashCode("CH", invoice);
            // The code starts with the prefix and today's date. Until the red crash is approved,
            // GetRedCrashCode returns it for the invoice.
            Assert.StartsWith("CH" + DateTime.Today.ToString("yyyyMMdd"), code);
            Assert.Equal(code, red.GetRedCrashCode(invoice));
            Assert.Equal(1, red.RecordRedCrashMaster(code, invoice, "价格", "采购员"));
            // The detail records the old price 8 and amount 10 next to the new price 7, amount 9
            // and 1 broken piece.
            red.RecordRedCrashDetail(code, "P7", "衬衫", 8m, 10, 0, 7m, 9, 1, "价格", "采购员");
            // Approval order is enforced. A level-"2" approval before the level-"1" approval
            // returns 0 and changes nothing.
            Assert.Equal(0, red.ExamingAndApprove(code, "2", "财务"));
            Assert.Equal(1, red.ExamingAndApprove(code, "1", "主管"));
            Assert.Equal(1, One<int>(red.GetRedCrashExamingStatus(code), "ExamingStatus"));
            // Before the second-level approval, the invoice has no confirmed changes yet.
            Assert.Empty(red.GetInvoiceInfoAfterSure(invoice).Tables[0].Rows);
            Assert.Equal(1, red.ExamingAndApprove(code, "2", "财务"));

            DataRow line = red.GetInvoiceInfo(invoice).Tables[0].Rows[0];
            // The second approval writes the new values onto the purchase line itself.
            Assert.Equal(new object[] { 7m, 9, 1 }, new[] { line["UnitPrice"], line["Amount"], line["BrokenAmount"] });
            Assert.Equal(7m, One<decimal>(red.GetInvoiceInfoAfterSure(invoice), "AfterModifyPrice"));
            // The difference is new minus old: 9 × 7 − 10 × 8 = 63 − 80 = −17.
            Assert.Equal(-17m, One<decimal>(red.GetPrintInfo(invoice), "DiffMoney"));
            // Once approved, the invoice no longer has a pending red-crash code, so an empty
            // string comes back.
            Assert.Equal("", red.GetRedCrashCode(invoice));
            // GetRedCrashInfo takes a raw filter condition.
            Assert.Single(red.GetRedCrashInfo("InvoiceCode = '" + invoice + "'").Tables[0].Rows);
            red.AddPurchaseSyn(code);
            Assert.Equal(invoice, DatabaseFixture.Scalar("select PurchaseCode from PurchaseSyn where RedCrashCode = '" + code + "'"));

            // Deleting the red crash removes its status rows and the print information for the
            // invoice.
            red.DelRedCrash(code);
            Assert.Empty(red.GetRedCrashExamingStatus(code).Tables[0].Rows);
            Assert.Empty(red.GetPrintInfo(invoice).Rows);
        }

        [Fact]
        public void SpanMonthPurchaseListsPurchasesNotInStockAtTheCut()
        {
            int id = NewSupplier();
            // Three purchases against a 1 February cut. The first has no purchase time. The second
            // was created in January but purchased on 2 February. The third was purchased on 31
            // January, before the cut, so only it is left out.
            string open = SeedPurchase(id, null, null, "P1", 1, 1m, new DateTime(2023, 1, 30));
            string later = SeedPurchase(id, null, new DateTime(2023, 2, 2), "P2", 2, 3m, new DateTime(2023, 1, 29));
            string done = SeedPurchase(id, null, new DateTime(2023, 1, 31), "P3", 1, 1m, new DateTime(2023, 1, 20));
            SpanMonthPurchase span = new SpanMonthPurchase();
            List<string> codes = Col<string>(span.GetPurchaseInfo("2023-02-01 00:00:00"), "PurchaseCode").ToList();
            Assert.Contains(open, codes);
            Assert.Contains(later, codes);
            Assert.DoesNotContain(done, codes);
            // The money of the late purchase is 2 × 3 = 6.
            Assert.Equal(6m, One<decimal>(span.GetPurchaseDetailPlusInfo(later), "Money"));
        }

        [Fact]
        public void InvoiceIsInsertedAgainstUnpaidNoticesAndCancelled()
        {
            int id = NewSupplier();
            ContractInfo contract = NewContract(id);
            string first = SeedPurchase(id, contract.Code, DateTime.Now, "P1", 2, 10m);
            string second = SeedPurchase(id, contract.Code, DateTime.Now, "P1", 1, 10m);
            // A purchase with no purchase time is not yet an unpaid order. The two timed purchases
            // are the two unpaid rows below.
            SeedPurchase(id, contract.Code, null, "P1", 1, 10m);
            Assert.Throws<ArgumentNullException>(() => Invoices.Insert(null, null, "a"));
            // Invoice validation messages are in English and are checked in order: supplier id,
            // then ShouldMoney, then SubList.
            Assert.Equal("invalid supplier id", Error(() => Invoices.Insert(new InvoiceInfo(), null, "a")));
            Assert.Equal("invalid ShouldMoney", Error(() => Invoices.Insert(new InvoiceInfo { SupplierID = id }, null, "a")));
            Assert.Equal("lack of SubList", Error(() => Invoices.Insert(new InvoiceInfo { SupplierID = id, ShouldMoney = 1m }, null, "a")));
            Assert.Equal(2, Invoices.GetUnpaid(id).Rows.Count);

            InvoiceInfo info = NewInvoice(id, 20m, 800000 + id, "No1");
            info.SubList.Add(new InvoiceInfo { InvoiceNo = "No2", Money = 8m });
            // The invoice is tied to the first purchase, so only the second purchase of the
            // contract stays unpaid.
            Assert.True(Invoices.Insert(info, List(first), "会计"));
            Assert.Equal(second, One<string>(Invoices.GetUnpaid(contract.Code), "PurchaseCode"));
            Assert.Equal(20m, One<decimal>(Invoices.GetInvoiceByPayInfoId(info.PayInfoId), "ShouldMoney"));

            Invoices.Cancel(new[] { info.ID });
            Assert.Empty(Invoices.GetInvoiceByPayInfoId(info.PayInfoId).Rows);
            // Cancelling the invoice frees its purchase again and clears the rows for its pay
            // info.
            Assert.Equal(2, Invoices.GetUnpaid(id).Rows.Count);
            // The balance of the deduction terms equals the 40 term with no pay date that
            // NewContract adds.
            Assert.Equal(40m, One<decimal>(Invoices.GetDeductionTerms(id), "Balance"));
        }

        [Fact]
        public void PayVerifyReadsPayInfoAndPrepayAndMarksInvoices()
        {
            int id = NewSupplier();
            ContractInfo contract = NewContract(id);
            PrePayDetailInfo prepay = new PrePayDetailInfo(contract, PrePayType.Prepay, 60m, "会计", "S1");
            Contracts.AddPrepayDetail(prepay);
            PayNoticeInfo notice = new PayNoticeInfo { SupplierID = id, ContractCode = contract.Code, PayType = "Prepay", ShouldMoney = 60m };
            // The prepay notice lists the prepay detail id and no orders, which is the other case
            // that Notices.Create accepts.
            Notices.Create(notice, null, List(prepay.ID));
            string no = Unique("FP");
            // Pay info 0 ties the invoice to no notice. Only its number is used below.
            Invoices.Insert(NewInvoice(id, 5m, 0, no), null, "会计");

            PayVerifyBLL verify = new PayVerifyBLL();
            // GetPayInfo and GetPrePay take raw filter conditions. The table aliases p and c are
            // part of the expected query text.
            Assert.Equal(notice.SerialNo, One<string>(verify.GetPayInfo("p.SupplierID = " + id), "SerialNo"));
            Assert.Equal(notice.PayInfoId, One<int>(verify.GetPrePay("c.SupplierID = " + id), "PayInfoId"));
#pragma warning disable 618
            verify.UpdateInvoiceStatus("已核对", no);
#pragma warning restore 618
            // Both the parent invoice row and its sub-entry carry the number, so two rows change
            // status.
            Assert.Equal(2L, DatabaseFixture.Scalar("select count(*) from Invoice where VerifyStatus = '已核对' and InvoiceNo = '" + no + "'"));
            verify.UpdateInvoiceStatus("已退回", no, "审核员");
            Assert.Equal(2L, DatabaseFixture.Scalar("select count(*) from Invoice where VerifyStatus = '已退回' and Verifier = '审核员' and InvoiceNo = '" + no + "'"));
        }

        [Fact]
        public void PurchaseBalanceIsNoticedAndApprovedConfirmedOrFailed()
        {
            int id = NewSupplier();
            Assert.Throws<ArgumentNullException>(() => Notices.Create(null, null, null));
            // Create needs a list of orders or a list of prepay details. An empty order list with
            // no prepay list is rejected.
            Assert.Equal("lack of orders or prePayDetail", Error(() => Notices.Create(new PayNoticeInfo(), new List<string>(), null)));
            string contract = Unique("HT");
            Balance(id, contract, contract + "A", 10m);
            Balance(id, contract, contract + "B", 50m);
            PurchaseBalance balance = new PurchaseBalance();
            // Both balance details are still waiting for a notice under the contract.
            Assert.Equal(2, balance.GetToNotice(contract).Count);

            PayNoticeInfo ok = Notice(id, contract, "Balance", contract + "A");
            // Once a notice covers purchase A, only B is left to notice for the supplier.
            Assert.Equal(contract + "B", balance.GetToNoticeBySupplier(id).Single().PurchaseCode);
            Assert.Equal(10m, balance.GetToNoticeByPayInfoId(ok.PayInfoId).Single().Money);
            Assert.Equal(contract + "A", One<string>(Notices.GetPurchaseDetail(ok.PayInfoId), "PurchaseCode"));
            Notices.SettleBalanceApprove(ok.PayInfoId, "出纳");
            Assert.Equal(ok.SerialNo, Notices.GetApprovedPayInfoBySupplier(id).Single().SerialNo);
            Assert.Equal(ok.PayInfoId, Notices.GetApprovedPayInfoByContract(contract).Single().PayInfoId);
            // ChargeContractFinish moves the approved notice to status 2, so it leaves the
            // approved list and appears under confirmed.
            Notices.ChargeContractFinish(ok.PayInfoId);
            Assert.Empty(Notices.GetApprovedPayInfoBySupplier(id));
            Assert.Equal(2, Notices.GetConfirmedPayInfoBySupplier(id).Single().Status);

            PayNoticeInfo failed = Notice(id, contract, "Balance", contract + "B");
            // Defaulting a notice and then approving it does not make it approved. Its purchase
            // returns to the to-notice list.
            Notices.SettleBalanceDefault(failed.PayInfoId);
            Notices.SettleBalanceApprove(failed.PayInfoId, "出纳");
            Assert.Empty(Notices.GetApprovedPayInfoBySupplier(id));
            Assert.Equal(contract + "B", balance.GetToNotice(contract).Single().PurchaseCode);
        }

        [Fact]
        public void PayNoticeIsSettledByInvoice()
        {
            int id = NewSupplier();
            // Notices made only against invoices use a placeholder order code and no contract.
            PayNoticeInfo ok = Notice(id, null, "Invoice", "none");
            PayNoticeInfo failed = Notice(id, null, "Invoice", "none");
            Invoices.Insert(NewInvoice(id, 5m, failed.PayInfoId), null, "会计");
            Assert.Equal(2, Notices.GetConfirmInvoicePayInfoBySupplier(id).Count);

            // Approving twice returns false the second time. SettleInvoiceDefault behaves the same
            // way.
            Assert.True(Notices.SettleInvoiceApprove(ok.PayInfoId, "出纳"));
            Assert.False(Notices.SettleInvoiceApprove(ok.PayInfoId, "出纳"));
            Assert.True(Notices.SettleInvoiceDefault(failed.PayInfoId));
            Assert.False(Notices.SettleInvoiceDefault(failed.PayInfoId));
            // Defaulting the notice also removes the invoice that was tied to its pay info.
            Assert.Empty(Invoices.GetInvoiceByPayInfoId(failed.PayInfoId).Rows);
            Assert.Equal(ok.PayInfoId, Notices.GetInvoicePayInfoBySupplierAndStatus(id, "1").Single().PayInfoId);
            // The status filter is a comma-separated list of status values: the approved notice
            // has 1 and the defaulted one -1.
            Assert.Equal(2, Notices.GetInvoicePayInfoBySupplierAndStatus(id, "1,-1").Count);
        }

        [Fact]
        public void PayNoticeIsPrintedAndPrintedAgain()
        {
            int id = NewSupplier();
            ContractInfo contract = NewContract(id);
            Balance(id, contract.Code, contract.Code + "A", 10m);
            PayNoticeInfo notice = Notice(id, contract.Code, "Balance", contract.Code + "A");
            // An invoice of 7 not tied to any notice gives the invoice balance read below.
            Invoices.Insert(NewInvoice(id, 7m, 0), null, "会计");

            Assert.Equal(notice.SerialNo, One<string>(Contracts.GetNonExamineAndApprovePrintInfo(notice.SerialNo), "SerialNo"));
            Assert.False(Contracts.PayInfoIsPrint(notice.SerialNo));
            Contracts.PayInfoPrintAdd(notice.SerialNo, "出纳");
            Assert.True(Contracts.PayInfoIsPrint(notice.SerialNo));
            // The print info DataSet keeps the print log in its second table, which carries the
            // operator.
            Assert.Equal("出纳", One<string>(Contracts.GetPayInfoPrint(notice.SerialNo).Tables[1], "Oper"));
            // PrintAgain clears the printed mark so that the notice can be printed once more.
            Notices.PrintAgain(List(notice.PayInfoId));
            Assert.False(Contracts.PayInfoIsPrint(notice.SerialNo));

            Assert.Equal(contract.Code + "A", One<string>(Contracts.GetPayNoticePrintData(notice.PayInfoId).Tables[1], "PurchaseCode"));
            decimal invoiceBalance, backSum, deductSum;
            string payPlan;
            Contracts.GetPayNoticePrintData(notice.PayInfoId, out invoiceBalance, out backSum, out deductSum, out payPlan);
            // The invoice balance is the 7 invoice. The back sum is the 30 deposit pay project.
            // The deduction is the 40 term from NewContract.
            Assert.Equal(new[] { 7m, 30m, 40m }, new[] { invoiceBalance, backSum, deductSum });
            // The pay plan text joins each pay project as name:amount with two decimals, separated
            // by semicolons.
            Assert.Equal("预付款:100.00;质量保证金:30.00", payPlan);

            string snap = notice.PayInfoId.ToString();
            Assert.Empty(Bills.ExistPayInfoInSnap(snap).Tables[0].Rows);
            // The snapshot stores five amounts under the pay info id. The fourth, 4, is read back
            // as Leijikouzhibaojin.
            Bills.InsertPayInfoPrintSnap(snap, 1m, 2m, 3m, 4m, 5m);
            Assert.Equal(4m, One<decimal>(Bills.ExistPayInfoInSnap(snap), "Leijikouzhibaojin"));
            Bills.InsertPayInfoPrintSnapBySerialize(snap, new byte[] { 1, 2, 3 });
            Assert.Equal(new byte[] { 1, 2, 3 }, One<byte[]>(Bills.ExistPayInfoInSnapBySerialize(snap), "Data"));
            Notices.SettleBalanceApprove(notice.PayInfoId, "出纳");
            // After approval the notice is no longer listed as waiting for examination and print.
            Assert.Empty(Contracts.GetNonExamineAndApprovePrintInfo(notice.SerialNo).Tables[0].Rows);
        }

        [Fact]
        public void ContractCreateAndUpdateCheckTheirParts()
        {
            Assert.Throws<ArgumentNullException>(() => Contracts.Create(null));
            Assert.Equal("供应商不能为空", Error(() => Contracts.Create(new ContractInfo())));
            // The negative-total check comes before the purchase-plan check. The purchase-plan
            // check fires on the next line, where no total is set.
            Assert.Equal("总金额不能为负数", Error(() => Contracts.Create(new ContractInfo { SupplierID = 1, TotalMoney = -1m })));
            Assert.Equal("合同采购计划不能为空", Error(() => Contracts.Create(new ContractInfo { SupplierID = 1 })));
            ContractInfo noPay = new ContractInfo { SupplierID = 1, BalanceModeEnum = ContractBalanceMode.BalanceByPayLine, PurchaseProject = new List<ContractPurchaseProjectInfo> { Project("P", "", 1) } };
            // A pay-line contract with purchase lines but no pay projects is rejected.
            Assert.Equal("合同付款计划不能为空", Error(() => Contracts.Create(noPay)));
            // Update with no Code throws ArgumentNullException. With a Code it validates the
            // total, with a message text that differs from Create.
            Assert.Throws<ArgumentNullException>(() => Contracts.Update(new ContractInfo(), "a", "b"));
            Assert.Equal("总金额不能为负", Error(() => Contracts.Update(new ContractInfo { Code = "X", SupplierID = 1, TotalMoney = -1m }, "a", "b")));
        }

        [Fact]
        public void ContractIsCreatedUpdatedAndRead()
        {
            ContractInfo contract = NewContract(NewSupplier(), "P1", 120m);
            // Create assigns a code that starts with HT.
            Assert.StartsWith("HT", contract.Code);
            Assert.True(Contracts.Exists(contract.Code));

            ContractInfo read = Contracts.GetModel(contract.Code);
            Assert.Equal(120m, read.PrePayMoney);
            Assert.Equal("P1-01", read.PurchaseProject.Single().ClothesCode);
            Assert.Equal(3, read.Terms.Count);
            // Passing false loads only the header. GetDetails then fills in the lists on the same
            // object.
            ContractInfo bare = Contracts.GetModel(contract.Code, false);
            Assert.Null(bare.PurchaseProject);
            Contracts.GetDetails(bare);
            Assert.Equal(2, bare.PayProject.Count);

            read.PurchaseProject.Add(Project("P2", "-01", 2));
            read.PayProject = new List<ContractPayProjectInfo> { new ContractPayProjectInfo { PayTypeId = 0, ShouldPayMoney = 80m } };
            // The added 2 × 10 line raises the total from 500 to 520. The replaced pay projects
            // change PrePayMoney to 80. A log entry is added with the given description.
            Contracts.Update(read, "李四", "加采购项目");
            ContractInfo updated = Contracts.GetModel(contract.Code);
            Assert.Equal(520m, updated.TotalMoney);
            Assert.Equal(80m, updated.PrePayMoney);
            Assert.Equal(80m, Contracts.GetPayProject(contract.Code).Single().ShouldPayMoney);
            Assert.Equal(new[] { "新建合同", "加采购项目" }, Contracts.GetLogs(contract.Code).Select(l => l.Description));
            // IsLatestUpdateMan compares against whoever made the most recent update.
            Assert.True(Contracts.IsLatestUpdateMan(contract.Code, "李四"));
            Assert.False(Contracts.IsLatestUpdateMan(contract.Code, "张三"));
        }

        [Fact]
        public void ContractIsRatifiedQueriedFinishedAndClosed()
        {
            int id = NewSupplier();
            ContractInfo a = NewContract(id), b = NewContract(id);
            Contracts.Ratify(a.Code, EnumRatifyFlag.Passed, "经理");
            // Only the ratified contract matches a ratify-status filter of 1. A null supplier list
            // applies no supplier restriction.
            Assert.Equal(a.Code, Contracts.Query("", id, false, None, None, 1, -1, false, null).Single().Code);
            Assert.Equal(2, Contracts.Query("", id, true, DateTime.Today, DateTime.Today.AddDays(1), -1, 0, false, new List<int> { id }).Count);
            // A supplier list without this supplier gives an empty result, and an empty list gives
            // null rather than an empty list.
            Assert.Empty(Contracts.Query("", id, false, None, None, -1, -1, false, new List<int> { id + 1 }));
            Assert.Null(Contracts.Query("", id, false, None, None, -1, -1, false, new List<int>()));
            Assert.Single(Contracts.Query(b.Code, 0, false, None, None, -1, -1, false, null));

            // The checking form of Finish refuses a contract whose terms are not paid off. The
            // plain call afterwards finishes it anyway, as the finished-contract query shows.
            Assert.False(Contracts.Finish(b.Code, true));
            Contracts.Finish(b.Code);
            Assert.Equal(b.Code, Contracts.Query("", id, false, None, None, -1, -1, true, null).Single().Code);
            Contracts.Close(a.Code, "经理");
            // Closing twice still leaves one close log entry.
            Contracts.Close(a.Code, "经理");
            Assert.True(Contracts.GetModel(a.Code).IsClosed);
            Assert.Equal(1, Contracts.GetLogs(a.Code).Count(l => l.Description == "关闭合同"));
            Contracts.TransferExecuteStatus(a.Code, ContractExecuteStatus.Executed);
            Assert.Equal((int)ContractExecuteStatus.Executed, Contracts.GetModel(a.Code).ExecuteStatus);
        }

        [Fact]
        public void ContractDictionariesAreListed()
        {
            // The flag switches between two dictionary sets, with 3 and 4 entries for terms.
            Assert.Equal(new[] { 3, 4 }, new[] { Contracts.GetTermDict(true).Count, Contracts.GetTermDict(false).Count });
            Assert.Equal(new[] { "电汇", "支票" }, Contracts.GetPayModeDict(true).Select(d => d.Name));
            Assert.Equal(3, Contracts.GetPayModeDict(false).Count);
            Assert.Equal("普通发票", Contracts.GetInvoiceDict()[1].Name);
            Assert.Equal("质量保证金", BLL.PO.Contract.GetPayTypeDict()[2].Name);
            Assert.Equal(2, BLL.PO.Contract.GetPayMode()[1].Id);
        }

        [Fact]
        public void ContractTermsAreRatifiedGatheredAndPaidOff()
        {
            ContractInfo contract = NewContract(NewSupplier());
            // Only the two due terms of 300 and 200 are ratified. The 40 deduction term stays out.
            Contracts.RatifyTerm(new[] { contract.Terms[0].ID, contract.Terms[1].ID }, EnumRatifyFlag.Passed, "经理");
            List<ContractTermDetailInfo> ratified = Contracts.GetRatifiedTerms(contract.Code).ToList();
            Assert.Equal(2, ratified.Count);

            // 350 is spread over the ratified terms in order: 300 clears the first and the
            // remaining 50 goes to the second. The second row's AlreadyMoney shows the running
            // 350.
            Contracts.GatherTerm(350m, 0m, 1, 2, "FP01", "首付", "会计", ratified);
            List<ContractTermGatheringInfo> gathered = Contracts.GetGatherdTerms(contract.Code).ToList();
            Assert.Equal(new[] { 300m, 50m }, gathered.Select(g => g.ThisMoney));
            Assert.Equal(350m, gathered[1].AlreadyMoney);
            Assert.Equal("电汇", gathered[0].PayMode.Name);
            Assert.Equal("普通发票", gathered[0].InvoiceType.Name);
            // Still unpaid: the 200 term, with 50 paid, and the unratified deduction term, with
            // nothing paid.
            Assert.Equal(new[] { 50m, 0m }, Contracts.GetUnpayTerms(contract.Code).Select(t => t.AlreadyMoney));
            Assert.False(Contracts.Finish(contract.Code, true));

            // The second gathering starts from the 350 already paid and covers every remaining
            // term, after which the checking Finish succeeds.
            Contracts.GatherTerm(1000m, 350m, 1, 2, "FP02", "尾款", "会计", Contracts.GetUnpayTerms(contract.Code).ToList());
            Assert.Empty(Contracts.GetUnpayTerms(contract.Code));
            Assert.True(Contracts.Finish(contract.Code, true));
        }

        [Fact]
        public void ContractPrepayIsAddedApprovedAndBalanced()
        {
            int id = NewSupplier();
            ContractInfo contract = NewContract(id);
            Assert.Throws<ArgumentNullException>(() => Contracts.AddPrepay(null));
            Assert.Throws<ArgumentNullException>(() => Contracts.AddPrepayDetail(new PrePayDetailInfo()));
            // GetPrepay needs the contract code, so an empty contract throws.
            Assert.Throws<ArgumentNullException>(() => Contracts.GetPrepay(new ContractInfo(), 0));

            PrePayDetailInfo prepay = new PrePayDetailInfo(contract, PrePayType.Prepay, 100m, "会计", "S1");
            Assert.True(Contracts.AddPrepay(prepay));
            // The first prepay moves the contract to the Executed status.
            Assert.Equal((int)ContractExecuteStatus.Executed, Contracts.GetModel(contract.Code).ExecuteStatus);
            // A PrepayCalc detail records a deduction as a negative amount.
            Assert.True(Contracts.AddPrepayDetail(new PrePayDetailInfo(contract, PrePayType.PrepayCalc, -30m, "系统", "S2")));
            Assert.True(Contracts.Approve(prepay.ID, "经理"));
            // A second approval of the same prepay returns false.
            Assert.False(Contracts.Approve(prepay.ID, "经理"));

            ContractInfo read = new ContractInfo { Code = contract.Code };
            // GetPrepay fills PrepaySum on the passed contract as well as returning the details.
            Assert.Single(Contracts.GetPrepay(read, 1));
            Assert.Equal(100m, read.PrepaySum);
            // Balance = approved prepay 100 + calculated −30 = 70. After the prepay is cancelled
            // only −30 remains.
            Assert.Equal(70m, Contracts.GetPrepayBalance(contract.Code));
            Assert.Equal(-30m, Contracts.GetPrepayBySupplier(id, 0).Single().Money);
            Assert.Equal("经理", One<string>(Contracts.PrintPrePay(prepay.ID), "Approver"));
            Assert.True(Contracts.Cancel(prepay.ID, "经理"));
            Assert.Equal(-30m, Contracts.GetPrepayBalance(contract.Code));
        }

        [Fact]
        public void ContractPrepayIsSettledThroughAPayInfo()
        {
            ContractInfo contract = NewContract(NewSupplier());
            PrePayDetailInfo a = new PrePayDetailInfo(contract, PrePayType.Prepay, 10m, "会计", "S1");
            PrePayDetailInfo b = new PrePayDetailInfo(contract, PrePayType.Prepay, 20m, "会计", "S2");
            Contracts.AddPrepayDetail(a);
            Contracts.AddPrepayDetail(b);
            // The pay info id is derived from the prepay id so that it differs for each run.
            int payInfoId = 700000 + a.ID;
            // A null list must be accepted and change nothing.
            Contracts.SettleBalanceConfirm(null, payInfoId);
            Contracts.SettleBalanceConfirm(List(a.ID, b.ID), payInfoId);
            Assert.Equal(2, Contracts.GetPrepayByPayInfoId(payInfoId).Count);
            // Default releases both prepays from the pay info. Only b is then confirmed and
            // approved.
            Contracts.SettleBalanceDefault(payInfoId);
            Assert.Empty(Contracts.GetPrepayByPayInfoId(payInfoId));
            Contracts.SettleBalanceConfirm(List(b.ID), payInfoId);
            Contracts.SettleBalanceApprove(payInfoId);
            // After approval, default no longer releases b.
            Contracts.SettleBalanceDefault(payInfoId);
            Assert.Equal(20m, Contracts.GetPrepayByPayInfoId(payInfoId).Single().Money);
        }

        [Fact]
        public void ContractIsPaidAndPrepayDeducted()
        {
            ContractInfo contract = NewContract(NewSupplier());
            // The cheque record keeps the real money less the prepay and the deduction passed in:
            // 500 − 100 − 20 = 380. The second cheque keeps 50, so the total paid is 430.
            Contracts.Pay(new ChequeInfo { Contract = contract, SerialNo = "ZP1", RealMoney = 500m, Recorder = "出纳" }, 100m, 20m);
            Contracts.Pay(new ChequeInfo { Contract = contract, SerialNo = "ZP2", RealMoney = 50m, Recorder = "出纳" }, 0m, 0m);

            Assert.Equal(new[] { 380m, 50m }, Contracts.GetChequeRecord(contract.Code).Select(c => c.RealMoney));
            Assert.Equal(2, Contracts.GetPaidRecord(contract).Rows.Count);
            decimal total;
            Contracts.GetPaidRecord(contract.Code, out total);
            Assert.Equal(430m, total);
            // The 100 of prepay was deducted without any prepay ever being added, so the balance
            // goes to −100.
            Assert.Equal(-100m, Contracts.GetPrepayBalance(contract.Code));
            Assert.Throws<ArgumentNullException>(() => Contracts.GetPaidRecord(new ContractInfo()));
        }

        [Fact]
        public void ContractPurchasesAreListedByDate()
        {
            int id = NewSupplier();
            ContractInfo contract = NewContract(id);
            Assert.False(Contracts.HasPurchase(contract.Code));
            // With no purchases, the maximum purchase time comes back as DBNull rather than null.
            Assert.Equal(DBNull.Value, Contracts.GetMaxPurchaseTime(contract.Code));
            SeedPurchase(id, contract.Code, new DateTime(2026, 2, 1, 9, 0, 0), "P1", 5, 10m);
            SeedPurchase(id, contract.Code, new DateTime(2026, 2, 3, 9, 0, 0), "P1", 6, 10m);

            Assert.True(Contracts.HasPurchase(contract.Code));
            // Purchase times are listed as distinct yyyy-MM-dd dates.
            Assert.Equal(new[] { "2026-02-01", "2026-02-03" }, Contracts.GetPurchaseTimeList(contract.Code));
            Assert.Equal(new DateTime(2026, 2, 3, 9, 0, 0), Contracts.GetMaxPurchaseTime(contract.Code));
            Assert.Equal(6, Contracts.GetPurchaseListByDate(contract.Code, "2026-02-03").Single().Amount);
            Assert.Equal(2, Contracts.GetPurchaseList(contract.Code).Count);

            // An unratified contract is not offered for purchasing. After ratification it is, and
            // the IsFanKu variant lists it only once the supplier is flagged.
            Assert.Empty(Contracts.GetPurchaseContractBySupplier(id));
            Contracts.Ratify(contract.Code, EnumRatifyFlag.Passed, "经理");
            Assert.Equal(contract.Code, Contracts.GetPurchaseContractBySupplier(id).Single().Code);
            Assert.Empty(Contracts.GetPurchaseContractByFanKuSupplier(id));
            DatabaseFixture.Scalar("update Supplier set IsFanKu = true where SupplierID = " + id);
            Assert.Single(Contracts.GetPurchaseContractByFanKuSupplier(id));
        }

        [Fact]
        public void UncompletedPaymentsAreStatedByContractAndSupplier()
        {
            int id = NewSupplier();
            ContractInfo a = NewContract(id), b = NewContract(id);
            string manager = Unique("E");
            Suppliers.SaveManagers(id, List(manager));
            SeedPurchase(id, a.Code, DateTime.Now, "P1", 10, 10m);
            // Purchases of 10 × 10 = 100 less a 40 payment leave 60 payable on contract a. Its due
            // terms are 300 + 200 = 500.
            Contracts.Pay(new ChequeInfo { Contract = a, SerialNo = "ZP", RealMoney = 40m }, 0m, 0m);

            DataTable byContract = Contracts.StatCurrentUncompletedPayment(false, manager);
            DataRow row = byContract.Select("合同编号 = '" + a.Code + "'").Single();
            Assert.Equal(new object[] { 60m, 500m }, new[] { row["应付账款"], row["已到账期金额"] });
            Assert.Equal(2, byContract.Rows.Count);
            Assert.Equal(60m, One<decimal>(Contracts.StatCurrentUncompletedPayment(true, manager), "质保金"));
            Assert.Equal(60m, Contracts.StatCurrentUncompletedPaymentBySupplier(manager, id).Single()["应付账款"]);

            // With neither supplier nor contract given, the statistic returns null.
            Assert.Null(Contracts.StatCurrentUncompletedPayment(null, null));
            // Contract codes are separated by a full-width comma. The deduction column comes back
            // as double, 40 for each contract.
            DataTable filtered = Contracts.StatCurrentUncompletedPayment(id, a.Code + "，" + b.Code);
            Assert.Equal(new[] { 40d, 40d }, Col<double>(filtered, "合同扣款"));
            Assert.Equal(2, Contracts.StatCurrentUncompletedPayment(id, null).Rows.Count);
            Assert.Single(Contracts.StatCurrentUncompletedPayment(null, b.Code).Rows);
        }

        [Fact]
        public void ContractPlansAndProductsAreKept()
        {
            int id = NewSupplier();
            string plan = Unique("JH"), product = Unique("P");
            DatabaseFixture.Scalar(string.Format("insert into PurchasePlan(PlanId, Status) values('{0}', '执行中'); insert into PurchasePlanDetail(PlanId, ProductCode, ClothesCode, Amount, UnitPrice) values " +
                "('{0}', '{1}', '{1}-01', 50, 10), ('{0}', '{1}', '{1}-02', 20, 10)", plan, product));
            // CheckPurchasePlanId returns 0 for an unknown plan and 1 for an open one. Once a
            // ratified contract uses the plan, it returns 2.
            Assert.Equal(new[] { 0, 1 }, new[] { Contracts.CheckPurchasePlanId("none"), Contracts.CheckPurchasePlanId(plan) });
            Assert.Equal(2, Contracts.GetPurchasePlanDetailsForContract(plan).Tables[0].Rows.Count);
            Assert.True(Contracts.CheckClothesCodeInPurchasePlan(product + "-02", plan));
            Assert.False(Contracts.CheckClothesCodeInPurchasePlan(product + "-03", plan));

            ContractPurchaseProjectInfo first = Project(product, "-01", 50, new DateTime(2026, 5, 5));
            ContractInfo contract = new ContractInfo { SupplierID = id, PurchasePlanId = plan, BalanceModeEnum = ContractBalanceMode.BalanceByPurchase, InTaxRate = 0.13m, PurchaseProject = new List<ContractPurchaseProjectInfo> { first } };
            Contracts.Create(contract);
            Contracts.Ratify(contract.Code, EnumRatifyFlag.Passed, "经理");
            Assert.Equal(2, Contracts.CheckPurchasePlanId(plan));
            // After the contract takes all 50 of -01, only the -02 line remains available from the
            // plan.
            Assert.Equal(product + "-02", One<string>(Contracts.GetPurchasePlanDetailsForContract(plan), "ClothesCode"));
            Assert.Equal(2, Contracts.GetPurchasePlanDetailsForContractModify(plan, contract.Code).Tables[0].Rows.Count);
            Assert.Equal("执行中", Contracts.GetPurchasePlanStatus(contract.Code));
            Assert.Equal(product, One<string>(Contracts.GetProductCodeByContractCode(contract.Code), "ProductCode"));
            Assert.Equal(10m, One<decimal>(Contracts.GetUnitPriceByContractCodeSkuId(contract.Code, product + "-01"), "UnitPrice"));
            Assert.Equal(0.13m, Contracts.GetInTaxRateByContractCode(contract.Code));

            first.Amount = 40;
            contract.PurchaseProject.Add(Project(product, "-02", 20, new DateTime(2026, 6, 5)));
            // UpdatePlan saves the changed amount 40 and the added -02 line. Both then show within
            // the May–July plan dates.
            Contracts.UpdatePlan(contract, null);
            DateTime begin = new DateTime(2026, 5, 1), end = new DateTime(2026, 7, 1);
            Assert.Equal(new[] { 40L, 20L }, Col<long>(Contracts.SelectPurchaseProjectPlan(begin, end, id, 7, product, true, true, false), "Amount"));
            // The second argument lists lines to remove, so after deleting -01 only the -02 amount
            // of 20 remains.
            Contracts.UpdatePlan(new ContractInfo { Code = contract.Code, PurchaseProject = new List<ContractPurchaseProjectInfo>() }, new List<ContractPurchaseProjectInfo> { first });
            Assert.Equal(20L, One<long>(Contracts.SelectPurchaseProjectPlan(begin, end, 0, 0, product, false, false, true), "Amount"));
            Contracts.SetPurchaseProjectPlan(contract.Code);
            // SetPurchaseProjectPlan marks the remaining purchase line with PlanStatus 1.
            Assert.Equal(1, Contracts.GetModel(contract.Code).PurchaseProject.Single().PlanStatus);

            DatabaseFixture.Scalar("insert into ContractPromotion(ContractCode, Title) values('" + contract.Code + "', '春季促销')");
            // GetPromotions fills the Promotions table on the passed contract.
            Contracts.GetPromotions(contract);
            Assert.Equal("春季促销", One<string>(contract.Promotions, "Title"));
        }

        [Fact]
        public void AssureMoneyIsAuditedAndSettled()
        {
            int id = NewSupplier();
            // Assure-money ids and the pay info id are derived from the supplier id. For supplier
            // 7 they are 500070, 500071 and 600007.
            int first = 500000 + id * 10, second = first + 1, payInfoId = 600000 + id;
            Contracts.AddAssureMoney(first, id.ToString(), "HT1", 100m, new DateTime(2026, 3, 1), "摆货员", "首批", null);
            Contracts.AddAssureMoney(second, id.ToString(), "HT1", 50m, new DateTime(2026, 3, 2), "摆货员", "", "预付款");
            Assert.Equal(2, Contracts.GetAssureMoneyDetail("a.SupplierID = " + id).Rows.Count);
            // Updating an id that does not exist affects 0 rows.
            Assert.Equal(new[] { 1, 0 }, new[] { Contracts.UpdateAssureMoneyStatus(first, 1, "经理"), Contracts.UpdateAssureMoneyStatus(-1, 1, "经理") });
            Assert.Equal(1, Contracts.UpdateAssureMoneyPayType(first, "预付款"));

            Contracts.SettleBalanceConfirmByAssureMoney(List(first), payInfoId);
            // The default releases the first confirmation. The second confirmation is then
            // approved, which gives SettleStatus 2.
            Contracts.SettleBalanceDefaultByAssureMoney(payInfoId);
            Contracts.SettleBalanceConfirmByAssureMoney(List(first), payInfoId);
            Contracts.SettleBalanceApproveByAssureMoney(payInfoId);
            // The second item is settled directly for prepay creation with no pay info. It also
            // ends with SettleStatus 2.
            Contracts.SettleBalanceConfirmByAssureMoneyForPrepayCreate(List(second));
            DataTable rows = Contracts.GetAssureMoneyDetail("a.SupplierID = " + id + " and a.SettleStatus = 2");
            Assert.Equal(new[] { first, second }, Col<int>(rows, "AssureMoneyId"));
            Assert.Equal(payInfoId, rows.Rows[0]["PayInfoId"]);
            // The first row keeps the auditor from the status update and the pay type from the
            // pay-type update.
            Assert.Equal(new object[] { "经理", "预付款" }, new[] { rows.Rows[0]["Auditor"], rows.Rows[0]["PayType"] });
        }
    }
}
