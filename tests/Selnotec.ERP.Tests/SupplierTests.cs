using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Selnotec.ERP.BLL;
using Selnotec.ERP.BLL.PO;
using Selnotec.ERP.BLL.Supplier;
using Selnotec.ERP.Model;
using Selnotec.ERP.Model.PO;
using Selnotec.ERP.Model.Supplier;
using Xunit;
using SupplierBll = Selnotec.ERP.BLL.Supplier.Supplier;

namespace Selnotec.ERP.Tests
{
    [Collection("db")]
    public class SupplierTests
    {
        private static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        private static int NewSupplier(SupplierType type = SupplierType.product, SettlementType settlement = SettlementType.JingXiao)
        {
            SupplierBll supplier = new SupplierBll { SupplierName = Unique("供应商"), SupplierType = (byte)type, SettlementType = (int)settlement, TaxRate = 0.17m };
            Assert.True(supplier.Add());
            return supplier.ListAllForComboBox().Tables[0].Rows.Cast<DataRow>().Where(r => (string)r["SupplierName"] == supplier.SupplierName).Select(r => (int)r["SupplierID"]).Single();
        }

        /// <summary>
        /// 进货单 (属进货单据一块, 本块的业务只读它)
        /// </summary>
        private static string SeedPurchase(int supplierId, string contractCode, DateTime? purchaseTime, string productCode, int amount, decimal unitPrice, DateTime? createTime = null)
        {
            string code = Unique("JH");
            DatabaseFixture.Scalar(string.Format("insert into Purchase(PurchaseCode, SupplierID, ContractCode, CreateTime, PurchaseTime) values('{0}', {1}, {2}, {3}, {4}); " +
                "insert into PurchaseDetail(PurchaseCode, ProductCode, ClothesCode, ProductName, UnitPrice, Amount) values('{0}', '{5}', '{5}-01', '衬衫', {6}, {7})",
                code, supplierId, contractCode == null ? "null" : "'" + contractCode + "'", Time(createTime ?? purchaseTime ?? DateTime.Now), Time(purchaseTime), productCode, unitPrice, amount));
            return code;
        }

        private static string Time(DateTime? time)
        {
            return time.HasValue ? "'" + time.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'" : "null";
        }

        private static ContractInfo NewContract(int supplierId, string productCode = "P100", decimal prepay = 100m)
        {
            ContractInfo contract = new ContractInfo
            {
                SupplierID = supplierId, BalanceModeEnum = ContractBalanceMode.BalanceByPayLine, InTaxRate = 0.17m, Recorder = "张三",
                PurchaseProject = new List<ContractPurchaseProjectInfo> { new ContractPurchaseProjectInfo { ProductCode = productCode, ClothesCode = productCode + "-01", CategoryCode = 3, UnitPrice = 10m, Amount = 50, PlanDate = new DateTime(2026, 3, 10) } },
                PayProject = new List<ContractPayProjectInfo> { new ContractPayProjectInfo { PayTypeId = 0, ShouldPayMoney = prepay }, new ContractPayProjectInfo { PayTypeId = 2, ShouldPayMoney = 30m } },
                Terms = new List<ContractTermDetailInfo> { new ContractTermDetailInfo { TermId = 1, ShouldMoney = 300m, PayDate = DateTime.Today.AddDays(-1) }, new ContractTermDetailInfo { TermId = 1, ShouldMoney = 200m, PayDate = DateTime.Today.AddDays(-1) }, new ContractTermDetailInfo { TermId = 3, ShouldMoney = 40m } }
            };
            new BLL.PO.Contract().Create(contract);
            return contract;
        }

        [Fact]
        public void CompanyListsAllCompanies()
        {
            DataTable companies = new BLL.Company().ListAll();
            Assert.Equal("01", companies.Rows[0]["CompanyID"]);
            Assert.Equal("凡客物流有限公司", companies.Rows[1]["CompanyName"]);
        }

        [Fact]
        public void CLRValidChecksPhonesMobilesPostalCodesAndChinese()
        {
            Assert.True(CLRValid.IsValidPhone("010-58000000"));
            Assert.True(CLRValid.IsValidPhone("(010)58000000转123"));
            Assert.False(CLRValid.IsValidPhone("12345"));
            Assert.True(CLRValid.IsValidMobile("13912345678"));
            Assert.False(CLRValid.IsValidMobile("18912345678"));
            Assert.True(CLRValid.IsValidPostalCode("100010"));
            Assert.False(CLRValid.IsValidPostalCode("1000"));
            Assert.True(CLRValid.IsCnString("abc凡客"));
            Assert.False(CLRValid.IsCnString("vancl"));
            Assert.True(CLRValid.RegExCompiledMatch("^HT\\d+$", "HT001"));
        }

        [Fact]
        public void SupplierIsAddedEditedAndViewed()
        {
            SupplierBll supplier = new SupplierBll { SupplierName = Unique("衬衫厂"), SupplierType = 1, Linkman = "李四", Province = "浙江", IntTaxRate = 17, SupplierCode = "S01", Email = "a@b.c", SettlementType = 2 };
            Assert.True(supplier.Add());
            Assert.False(new SupplierBll { SupplierName = supplier.SupplierName }.Add());
            int id = NewSupplierId(supplier.SupplierName);

            SupplierBll read = new SupplierBll { SupplierID = id };
            read.View();
            Assert.Equal("李四", read.Linkman);
            Assert.Equal(0.17m, read.TaxRate);
            Assert.Equal(2, read.SettlementType);

            read.Phone = "010-1234567";
            read.IntTaxRate = 13;
            read.Edit();
            SupplierBll again = new SupplierBll { SupplierID = id };
            again.View();
            Assert.Equal("010-1234567", again.Phone);
            Assert.Equal(13, again.IntTaxRate);
            Assert.Equal((byte)1, again.SupplierType);
        }

        private static int NewSupplierId(string name)
        {
            return new SupplierBll().ListAllForComboBox().Tables[0].Rows.Cast<DataRow>().Where(r => (string)r["SupplierName"] == name).Select(r => (int)r["SupplierID"]).Single();
        }

        [Fact]
        public void SupplierManagersAreSavedAndListed()
        {
            int id = NewSupplier(SupplierType.material);
            string manager = Unique("E");
            SupplierBll supplier = new SupplierBll();
            supplier.SaveManagers(id, new List<string> { manager, "E-other" });
            supplier.SaveManagers(id, new List<string> { manager });
            Assert.Equal(new List<string> { manager }, supplier.GetManagers(id));
            Assert.Equal(id, supplier.ListByManager(manager).Rows[0]["SupplierID"]);
            Assert.Single(supplier.ListByManager(manager, 0).Rows);
            Assert.Empty(supplier.ListByManager(manager, 1).Rows);
        }

        [Fact]
        public void SuppliersAreListedByTypeAndSettlement()
        {
            int material = NewSupplier(SupplierType.material);
            int product = NewSupplier(SupplierType.product);
            int entrust = NewSupplier(SupplierType.Subcontract);
            DatabaseFixture.Scalar("update Supplier set IsFanKu = true where SupplierID = " + product);
            SupplierBll supplier = new SupplierBll { SupplierType = (byte)SupplierType.material };

            Assert.Contains(material, supplier.ListBySupplierType().Tables[0].Rows.Cast<DataRow>().Select(r => (int)r["SupplierID"]));
            DataTable named = supplier.ListBySupplierTypeForDataTable();
            Assert.Contains(material, named.Rows.Cast<DataRow>().Select(r => (int)r["编号"]));
            Assert.True(named.Columns.Contains("供应商名称"));
            Assert.DoesNotContain(product, supplier.ListForComboBox().Rows.Cast<DataRow>().Select(r => (int)r["SupplierID"]));
            Assert.Contains(product, supplier.ListForFinishClothes().Rows.Cast<DataRow>().Select(r => (int)r["SupplierID"]));
            Assert.Contains(entrust, supplier.GetProcSupplier().Rows.Cast<DataRow>().Select(r => (int)r["SupplierID"]));
            Assert.Equal(new[] { product }, supplier.ListAllForComboBoxFanKu().Tables[0].Rows.Cast<DataRow>().Select(r => (int)r["SupplierID"]).Where(i => i == product || i == material));
        }

        [Fact]
        public void SupplierIsLinkedToProducts()
        {
            int id = NewSupplier();
            string code = Unique("P");
            SupplierBll supplier = new SupplierBll { SupplierID = id };
            Assert.True(supplier.AddSupplierProductRelaction(code));
            Assert.False(supplier.AddSupplierProductRelaction(code));
            supplier.AddSupplierProductRelaction(code + "B", 12.5m, 17);
            Assert.Equal(id, supplier.ListByProductCode(code).Tables[0].Rows[0]["SupplierID"]);
            Assert.Equal(12.5m, supplier.ListByProductCode(code + "B").Tables[0].Rows[0]["UnitPrice"]);
        }

        [Fact]
        public void SupplierMonthSettlementSumsPurchasesByMonth()
        {
            int id = NewSupplier(settlement: SettlementType.DaiXiao);
            SeedPurchase(id, null, new DateTime(2024, 5, 3), "P1", 10, 5m);
            SeedPurchase(id, null, new DateTime(2024, 5, 20), "P2", 2, 50m);
            SupplierBll supplier = new SupplierBll();
            Assert.Contains(supplier.SupplierMonthSettlement().Tables[0].Rows.Cast<DataRow>(), r => (string)r["月份"] == "2024-05" && (int)r["SettlementType"] == 1);
            DataRow row = supplier.SupplierMonthSettlementDetail("2024-05").Tables[0].Rows.Cast<DataRow>().Single(r => (int)r["SupplierID"] == id);
            Assert.Equal(150m, row["金额"]);
            Assert.Equal(12L, row["数量"]);
        }

        [Fact]
        public void EntrustProcessReportsFilterBySupplierAndOperation()
        {
            int id = NewSupplier(SupplierType.Subcontract);
            DatabaseFixture.Scalar(string.Format("insert into EntrustProcess(SupplierID, OperationCode, ProductCode, Amount, UnitPrice, ProcessTime, IsClosed) values " +
                "({0}, 'XH', 'P1', 10, 2, '2025-01-05', true), ({0}, 'XH', 'P2', 5, 2, '2025-01-06', false), ({0}, 'TH', 'P1', 3, 1, '2025-01-07', false), ({0}, 'XH', 'P1', 1, 1, '2025-03-01', true)", id));
            SupplierBll supplier = new SupplierBll();
            DateTime begin = new DateTime(2025, 1, 1), end = new DateTime(2025, 2, 1);
            Assert.Single(supplier.QueryEntrustCloseBill(begin, end, id.ToString(), "XH").Rows);
            Assert.Equal(3, supplier.QueryEntrustProcessDetail(begin, end, id.ToString(), "").Rows.Count);
            DataTable sum = supplier.QueryEntrustProcessSum(begin, end, id.ToString(), "XH");
            Assert.Equal(30m, sum.Rows.Cast<DataRow>().Single()["Money"]);
            Assert.Contains(supplier.QueryEntrustProcessSum(begin, end, "", "").Rows.Cast<DataRow>(), r => (int)r["SupplierID"] == id && (string)r["OperationCode"] == "TH");
        }

        [Fact]
        public void AgentAndJointReportsSumPurchasesOfTheirSuppliers()
        {
            int agent = NewSupplier(settlement: SettlementType.DaiXiao);
            int joint = NewSupplier(settlement: SettlementType.LianYing);
            string manager = Unique("E");
            new SupplierBll().SaveManagers(agent, new List<string> { manager });
            new SupplierBll().SaveManagers(joint, new List<string> { manager });
            SeedPurchase(agent, null, new DateTime(2025, 4, 1), "P1", 4, 10m);
            SeedPurchase(joint, "HTJ1", new DateTime(2025, 4, 2), "P1", 2, 10m);
            SeedPurchase(joint, "HTJ1", new DateTime(2025, 4, 3), "P2", 1, 5m);
            SeedPurchase(joint, "HTJ2", new DateTime(2025, 6, 3), "P2", 1, 5m);
            SupplierBll supplier = new SupplierBll();
            DateTime begin = new DateTime(2025, 4, 1), end = new DateTime(2025, 5, 1);

            Assert.Equal(40m, supplier.QuerySupplierAgentReport(end, manager).Rows.Cast<DataRow>().Single()["Money"]);
            Assert.Single(supplier.QuerySupplierAgentReportDetails(end, agent).Rows);
            Assert.Equal(25m, supplier.QuerySupplierJointReportSum(begin, end, manager).Rows.Cast<DataRow>().Single()["Money"]);
            Assert.Equal(2, supplier.QuerySupplierJointReportDetail(begin, end, joint).Rows.Count);
            Assert.Equal("HTJ1", supplier.QuerySupplierJointReportSum2(begin, end, joint.ToString()).Rows.Cast<DataRow>().Single()["ContractCode"]);
            Assert.Equal(2, supplier.QuerySupplierJointReportSum2Detail(begin, end, joint.ToString(), "HTJ1").Rows.Count);
            Assert.Equal(new[] { "P1", "P2" }, supplier.QuerySupplierJointReportSum3Detail(begin, end, joint.ToString(), "HTJ1").Rows.Cast<DataRow>().Select(r => (string)r["ProductCode"]));
        }

        [Fact]
        public void SupplierProductIsAddedEditedPricedAndDeleted()
        {
            int id = NewSupplier();
            int other = NewSupplier();
            string code = Unique("P");
            new SupplierProduct { SupplierID = id, ProductCode = code, UnitPrice = 10m, TaxRate = 13 }.Add();
            new SupplierProduct { SupplierID = other, ProductCode = code, UnitPrice = 11m, TaxRate = 17 }.Add();
            new SupplierProduct { SupplierID = id, ProductCode = code, UnitPrice = 9m, TaxRate = 6 }.Edit();

            SupplierProduct product = new SupplierProduct { SupplierID = id, ProductCode = code };
            Assert.Equal(9m, product.GetLatelyUnitPrice());
            Assert.Equal(6, product.GetMaxTaxRate(id));
            Assert.Equal(17, product.GetMaxTaxRate(other));
            Assert.Equal(0, product.GetMaxTaxRate(-1));
            Assert.Equal(2, product.GetSuppliersOfProduct().Tables[0].Rows.Count);
            Assert.Equal(code, product.GetProductBySupplier().Tables[0].Rows[0]["ProductCode"]);
            Assert.True(product.Delete());
            Assert.False(product.Delete());
            Assert.Single(product.GetSuppliersOfProduct().Tables[0].Rows);
        }

        [Fact]
        public void SupplierProductListsPurchasedProductsAndStorage()
        {
            int id = NewSupplier();
            string code = Unique("P");
            SeedPurchase(id, null, DateTime.Now, code, 3, 1m);
            SeedPurchase(id, null, DateTime.Now, code, 4, 1m);
            new SupplierProduct { SupplierID = id, ProductCode = code, UnitPrice = 1m }.Add();
            DatabaseFixture.Scalar(string.Format("insert into Storage(HouseCode, ClothesCode, ProductCode, Amount) values('BJ', '{0}-01', '{0}', 8), ('SH', '{0}-01', '{0}', 2)", code));

            SupplierProduct product = new SupplierProduct { SupplierID = id };
            Assert.Equal(7L, product.ListPurchaseProducts().Rows[0]["Amount"]);
            DataTable storage = product.GetStorageOfSupplier("BJ");
            Assert.Equal(8, storage.Rows.Cast<DataRow>().Single()["Amount"]);
        }

        [Fact]
        public void FactoryIsAddedUpdatedSearchedAndDeleted()
        {
            FactoryBll factories = new FactoryBll();
            string id = Unique("F");
            Assert.True(factories.AddFactory(id, "广州制衣厂", "广州白云区", "王五", "020-1"));
            Assert.False(factories.AddFactory(id, "重复", "", "", ""));
            factories.UpdateFactory(id, "广州制衣一厂", "广州天河区", "王五", "020-2");
            Factory read = factories.GetFactoryModel(id);
            Assert.Equal("广州制衣一厂", read.FactoryName);
            Assert.Equal("020-2", read.Phone);
            Assert.Equal(id, factories.SearchFactory(id, "", "天河", "", "").Tables[0].Rows.Cast<DataRow>().Single()["FactoryID"]);
            Assert.Empty(factories.SearchFactoryList(id, "", "白云", "", ""));
            factories.DeleteFactory(id);
            Assert.Null(factories.GetFactoryModel(id));
        }

        [Fact]
        public void SupplierFactoryRelationGoesThroughItsStatuses()
        {
            FactoryBll factories = new FactoryBll();
            int supplierId = NewSupplier();
            string id = Unique("F");
            factories.AddFactory(id, "厂", "", "", "");
            Assert.Equal(-2, factories.GetSupplierFactoryStatus(supplierId, id));
            factories.AddSupplierFactory(supplierId, id);
            Assert.Equal(1, factories.SupplierFactoryIsExist(supplierId, id));
            Assert.Equal(id, factories.GetValidateFactory(supplierId).Single().FactoryID);
            Assert.Equal("厂", factories.GetValidateFactoryDataSet(supplierId).Tables[0].Rows[0]["FactoryName"]);
            Assert.Equal(id + "-厂", factories.GetValidateFactoryDataSetEx(supplierId).Tables[0].Rows[0]["FactoryName"]);

            factories.DeleteSupplierFactory(supplierId, id);
            Assert.Equal(-1, factories.GetSupplierFactoryStatus(supplierId, id));
            Assert.Equal(0, factories.SupplierFactoryIsExist(supplierId, id));
            Assert.Empty(factories.GetValidateFactory(supplierId));
            Assert.Equal(-1, factories.GetFactoryListBySupplierId(supplierId).Single().Status);
            factories.UpdateSupplierFactory(supplierId, id);
            Assert.Equal(0, factories.GetSupplierFactoryStatus(supplierId, id));
            factories.DeleteSupplierFactoryRelation(supplierId, id);
            Assert.Empty(factories.GetFactoryBySupplierId(supplierId).Tables[0].Rows);
        }

        [Fact]
        public void SupplierBillIsCreatedQueriedAndCancelled()
        {
            SupplierBill bills = new SupplierBill();
            int id = NewSupplier();
            Assert.Throws<ArgumentNullException>(() => bills.Create(null));
            Assert.Equal("非法的供应商ID", Assert.Throws<Exception>(() => bills.Create(new SupplierBillInfo { BillSum = 1m, Recorder = "a" })).Message);
            Assert.Equal("非法的金额", Assert.Throws<Exception>(() => bills.Create(new SupplierBillInfo { SupplierId = id, Recorder = "a" })).Message);
            Assert.Equal("缺少录入人信息", Assert.Throws<Exception>(() => bills.Create(new SupplierBillInfo { SupplierId = id, BillSum = 1m })).Message);

            string contract = Unique("HT");
            SupplierBillInfo bill = new SupplierBillInfo { SupplierId = id, ContractCode = contract, BillSum = 80m, Recorder = "张三", Remarks = "运费" };
            bills.Create(bill);
            bills.Create(new SupplierBillInfo { SupplierId = id, ContractCode = contract, BillSum = 20m, Recorder = "张三" });
            Assert.Equal(2, bills.Query(id, DateTime.Today, DateTime.Today, 0).Count);
            Assert.Empty(bills.Query(id, DateTime.Today.AddDays(1), DateTime.Today.AddDays(2), 0));
            Assert.True(bills.Cancel(bill.Id));
            Assert.False(bills.Cancel(bill.Id));
            Assert.Equal(20m, bills.QueryUnBalanced(id).Single().BillSum);
            Assert.Equal(new[] { -1, 0 }, bills.QueryByContract(contract).Select(b => b.Status));
        }

        [Fact]
        public void SupplierBillsAreSettledThroughAPayInfo()
        {
            SupplierBill bills = new SupplierBill();
            int id = NewSupplier();
            SupplierBillInfo a = new SupplierBillInfo { SupplierId = id, BillSum = 15m, Recorder = "a" };
            SupplierBillInfo b = new SupplierBillInfo { SupplierId = id, BillSum = 25m, Recorder = "a" };
            bills.Create(a);
            bills.Create(b);
            int payInfoId = 900000 + id;
            bills.SettleBalanceConfirm(new List<string>(), payInfoId);
            bills.SettleBalanceConfirm(new List<string> { a.Id.ToString(), b.Id.ToString() }, payInfoId);
            Assert.Equal(40m, bills.QuerySumByPayInfoId(payInfoId));
            Assert.Empty(bills.QueryUnBalanced(id));

            bills.SettleBalanceDefault(payInfoId);
            Assert.Equal(2, bills.QueryUnBalanced(id).Count);
            bills.SettleBalanceConfirm(new List<string> { a.Id.ToString() }, payInfoId);
            bills.SettleBalanceApprove(payInfoId);
            Assert.Empty(bills.QueryUnBalancedByPayInfoId(payInfoId));
            Assert.Equal(2, bills.Query(id, DateTime.Today, DateTime.Today, 2).Single().Status);
        }

        [Fact]
        public void PayInfoPrintSnapshotsAreStored()
        {
            SupplierBill bills = new SupplierBill();
            string payInfoId = Unique("");
            Assert.Empty(bills.ExistPayInfoInSnap(payInfoId).Tables[0].Rows);
            bills.InsertPayInfoPrintSnap(payInfoId, 1m, 2m, 3m, 4m, 5m);
            Assert.Equal(4m, bills.ExistPayInfoInSnap(payInfoId).Tables[0].Rows[0]["Leijikouzhibaojin"]);
            bills.InsertPayInfoPrintSnapBySerialize(payInfoId, new byte[] { 1, 2, 3 });
            Assert.Equal(new byte[] { 1, 2, 3 }, bills.ExistPayInfoInSnapBySerialize(payInfoId).Tables[0].Rows[0]["Data"]);
        }

        [Fact]
        public void RedCrashIsRecordedApprovedInOrderAndAppliedToTheInvoice()
        {
            RedCrashBLL red = new RedCrashBLL();
            string invoice = SeedPurchase(NewSupplier(), null, DateTime.Now, "P7", 10, 8m);
            Assert.Equal(8m, red.GetInvoiceInfo(invoice).Tables[0].Rows[0]["UnitPrice"]);

            string code = red.MakeRedCrashCode("CH", invoice);
            Assert.StartsWith("CH" + DateTime.Today.ToString("yyyyMMdd"), code);
            Assert.Equal(code, red.GetRedCrashCode(invoice));
            Assert.Equal(1, red.RecordRedCrashMaster(code, invoice, "价格", "采购员"));
            red.RecordRedCrashDetail(code, "P7", "衬衫", 8m, 10, 0, 7m, 9, 1, "价格", "采购员");
            Assert.Equal(0, red.ExamingAndApprove(code, "2", "财务"));
            Assert.Equal(1, red.ExamingAndApprove(code, "1", "主管"));
            Assert.Equal(1, red.GetRedCrashExamingStatus(code).Tables[0].Rows[0]["ExamingStatus"]);
            Assert.Empty(red.GetInvoiceInfoAfterSure(invoice).Tables[0].Rows);
            Assert.Equal(1, red.ExamingAndApprove(code, "2", "财务"));

            DataRow line = red.GetInvoiceInfo(invoice).Tables[0].Rows[0];
            Assert.Equal(7m, line["UnitPrice"]);
            Assert.Equal(9, line["Amount"]);
            Assert.Equal(1, line["BrokenAmount"]);
            Assert.Equal(7m, red.GetInvoiceInfoAfterSure(invoice).Tables[0].Rows[0]["AfterModifyPrice"]);
            Assert.Equal(-17m, red.GetPrintInfo(invoice).Rows[0]["DiffMoney"]);
            Assert.Equal("", red.GetRedCrashCode(invoice));
            Assert.Single(red.GetRedCrashInfo("InvoiceCode = '" + invoice + "'").Tables[0].Rows);
            red.AddPurchaseSyn(code);
            Assert.Equal(invoice, DatabaseFixture.Scalar("select PurchaseCode from PurchaseSyn where RedCrashCode = '" + code + "'"));

            red.DelRedCrash(code);
            Assert.Empty(red.GetRedCrashExamingStatus(code).Tables[0].Rows);
            Assert.Empty(red.GetPrintInfo(invoice).Rows);
        }

        [Fact]
        public void SpanMonthPurchaseListsPurchasesNotInStockAtTheCut()
        {
            int id = NewSupplier();
            string open = SeedPurchase(id, null, null, "P1", 1, 1m, new DateTime(2023, 1, 30));
            string later = SeedPurchase(id, null, new DateTime(2023, 2, 2), "P2", 2, 3m, new DateTime(2023, 1, 29));
            string done = SeedPurchase(id, null, new DateTime(2023, 1, 31), "P3", 1, 1m, new DateTime(2023, 1, 20));
            SpanMonthPurchase span = new SpanMonthPurchase();
            List<string> codes = span.GetPurchaseInfo("2023-02-01 00:00:00").Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["PurchaseCode"]).ToList();
            Assert.Contains(open, codes);
            Assert.Contains(later, codes);
            Assert.DoesNotContain(done, codes);
            Assert.Equal(6m, span.GetPurchaseDetailPlusInfo(later).Tables[0].Rows[0]["Money"]);
        }

        [Fact]
        public void InvoiceIsInsertedAgainstUnpaidNoticesAndCancelled()
        {
            Invoice invoices = new Invoice();
            int id = NewSupplier();
            ContractInfo contract = NewContract(id);
            string first = SeedPurchase(id, contract.Code, DateTime.Now, "P1", 2, 10m);
            string second = SeedPurchase(id, contract.Code, DateTime.Now, "P1", 1, 10m);
            SeedPurchase(id, contract.Code, null, "P1", 1, 10m);
            Assert.Throws<ArgumentNullException>(() => invoices.Insert(null, null, "a"));
            Assert.Equal("invalid supplier id", Assert.Throws<Exception>(() => invoices.Insert(new InvoiceInfo(), null, "a")).Message);
            Assert.Equal("invalid ShouldMoney", Assert.Throws<Exception>(() => invoices.Insert(new InvoiceInfo { SupplierID = id }, null, "a")).Message);
            Assert.Equal("lack of SubList", Assert.Throws<Exception>(() => invoices.Insert(new InvoiceInfo { SupplierID = id, ShouldMoney = 1m }, null, "a")).Message);
            Assert.Equal(2, invoices.GetUnpaid(id).Rows.Count);

            InvoiceInfo info = new InvoiceInfo { SupplierID = id, ShouldMoney = 20m, Money = 20m, PayInfoId = 800000 + id, SubList = new List<InvoiceInfo> { new InvoiceInfo { InvoiceNo = "No1", Money = 12m }, new InvoiceInfo { InvoiceNo = "No2", Money = 8m } } };
            Assert.True(invoices.Insert(info, new List<string> { first }, "会计"));
            Assert.Equal(second, invoices.GetUnpaid(contract.Code).Rows.Cast<DataRow>().Single()["PurchaseCode"]);
            Assert.Equal(20m, invoices.GetInvoiceByPayInfoId(info.PayInfoId).Rows.Cast<DataRow>().Single()["ShouldMoney"]);
            Assert.Equal(2L, DatabaseFixture.Scalar("select count(*) from Invoice where ParentID = " + info.ID));

            invoices.Cancel(new[] { info.ID });
            Assert.Empty(invoices.GetInvoiceByPayInfoId(info.PayInfoId).Rows);
            Assert.Equal(2, invoices.GetUnpaid(id).Rows.Count);
            Assert.Equal(40m, invoices.GetDeductionTerms(id).Rows.Cast<DataRow>().Single()["Balance"]);
        }

        [Fact]
        public void PayVerifyReadsPayInfoAndPrepayAndMarksInvoices()
        {
            int id = NewSupplier();
            ContractInfo contract = NewContract(id);
            PrePayDetailInfo prepay = new PrePayDetailInfo(contract, PrePayType.Prepay, 60m, "会计", "S1");
            new BLL.PO.Contract().AddPrepayDetail(prepay);
            PayNoticeInfo notice = new PayNoticeInfo { SupplierID = id, ContractCode = contract.Code, PayType = "Prepay", ShouldMoney = 60m };
            new PayNotice().Create(notice, null, new List<string> { prepay.ID.ToString() });
            string invoiceNo = Unique("FP");
            new Invoice().Insert(new InvoiceInfo { SupplierID = id, InvoiceNo = invoiceNo, ShouldMoney = 5m, SubList = new List<InvoiceInfo> { new InvoiceInfo { InvoiceNo = invoiceNo + "-1", Money = 5m } } }, null, "会计");

            PayVerifyBLL verify = new PayVerifyBLL();
            Assert.Equal(notice.SerialNo, verify.GetPayInfo("p.SupplierID = " + id).Tables[0].Rows.Cast<DataRow>().Single()["SerialNo"]);
            Assert.Equal(60m, verify.GetPrePay("c.SupplierID = " + id).Tables[0].Rows.Cast<DataRow>().Single()["Money"]);
#pragma warning disable 618
            verify.UpdateInvoiceStatus("已核对", invoiceNo);
#pragma warning restore 618
            Assert.Equal("已核对", DatabaseFixture.Scalar("select VerifyStatus from Invoice where InvoiceNo = '" + invoiceNo + "'"));
            verify.UpdateInvoiceStatus("已退回", invoiceNo, "审核员");
            Assert.Equal("审核员", DatabaseFixture.Scalar("select Verifier from Invoice where InvoiceNo = '" + invoiceNo + "' and VerifyStatus = '已退回'"));
        }

        [Fact]
        public void PurchaseBalanceDetailsAwaitANoticeAndAreAttachedToIt()
        {
            PurchaseBalance balance = new PurchaseBalance();
            int id = NewSupplier();
            string contract = Unique("HT");
            balance.Create(new List<PurchaseBalanceDetailInfo> { new PurchaseBalanceDetailInfo { SupplierID = id, ContractCode = contract, PurchaseCode = contract + "A", Money = 100m },
                new PurchaseBalanceDetailInfo { SupplierID = id, ContractCode = contract, PurchaseCode = contract + "B", Money = 50m } });
            Assert.Equal(2, balance.GetToNotice(contract).Count);

            PayNotice notices = new PayNotice();
            PayNoticeInfo notice = new PayNoticeInfo { SupplierID = id, ContractCode = contract, PayType = "Balance", ShouldMoney = 100m, Recorder = "会计" };
            notices.Create(notice, new List<string> { contract + "A" }, null);
            Assert.Equal(contract + "B", balance.GetToNoticeBySupplier(id).Single().PurchaseCode);
            Assert.Equal(100m, balance.GetToNoticeByPayInfoId(notice.PayInfoId).Single().Money);
            Assert.Equal(contract + "A", notices.GetPurchaseDetail(notice.PayInfoId).Rows[0]["PurchaseCode"]);
        }

        [Fact]
        public void PayNoticeIsApprovedConfirmedOrFailedByBalance()
        {
            PayNotice notices = new PayNotice();
            int id = NewSupplier();
            Assert.Throws<ArgumentNullException>(() => notices.Create(null, null, null));
            Assert.Equal("lack of orders or prePayDetail", Assert.Throws<Exception>(() => notices.Create(new PayNoticeInfo(), new List<string>(), null)).Message);
            string contract = Unique("HT");
            new PurchaseBalance().Create(new List<PurchaseBalanceDetailInfo> { new PurchaseBalanceDetailInfo { SupplierID = id, ContractCode = contract, PurchaseCode = contract + "A", Money = 10m } });

            PayNoticeInfo ok = new PayNoticeInfo { SupplierID = id, ContractCode = contract, PayType = "Balance", ShouldMoney = 10m };
            notices.Create(ok, new List<string> { contract + "A" }, null);
            notices.SettleBalanceApprove(ok.PayInfoId, "出纳");
            Assert.Equal(ok.SerialNo, notices.GetApprovedPayInfoBySupplier(id).Single().SerialNo);
            Assert.Equal(ok.PayInfoId, notices.GetApprovedPayInfoByContract(contract).Single().PayInfoId);
            notices.ChargeContractFinish(ok.PayInfoId);
            Assert.Empty(notices.GetApprovedPayInfoBySupplier(id));
            Assert.Equal(2, notices.GetConfirmedPayInfoBySupplier(id).Single().Status);

            PayNoticeInfo failed = new PayNoticeInfo { SupplierID = id, ContractCode = contract, PayType = "Balance", ShouldMoney = 10m };
            new PurchaseBalance().Create(new List<PurchaseBalanceDetailInfo> { new PurchaseBalanceDetailInfo { SupplierID = id, ContractCode = contract, PurchaseCode = contract + "B", Money = 10m } });
            notices.Create(failed, new List<string> { contract + "B" }, null);
            notices.SettleBalanceDefault(failed.PayInfoId);
            notices.SettleBalanceApprove(failed.PayInfoId, "出纳");
            Assert.Empty(notices.GetApprovedPayInfoBySupplier(id));
            Assert.Equal(contract + "B", new PurchaseBalance().GetToNotice(contract).Single().PurchaseCode);
        }

        [Fact]
        public void PayNoticeIsSettledByInvoice()
        {
            PayNotice notices = new PayNotice();
            Invoice invoices = new Invoice();
            int id = NewSupplier();
            PayNoticeInfo ok = new PayNoticeInfo { SupplierID = id, PayType = "Invoice", ShouldMoney = 5m };
            notices.Create(ok, new List<string> { "none" }, null);
            PayNoticeInfo failed = new PayNoticeInfo { SupplierID = id, PayType = "Invoice", ShouldMoney = 6m };
            notices.Create(failed, new List<string> { "none" }, null);
            InvoiceInfo invoice = new InvoiceInfo { SupplierID = id, ShouldMoney = 5m, PayInfoId = failed.PayInfoId, SubList = new List<InvoiceInfo> { new InvoiceInfo { InvoiceNo = "N", Money = 5m } } };
            invoices.Insert(invoice, null, "会计");
            Assert.Equal(2, notices.GetConfirmInvoicePayInfoBySupplier(id).Count);

            Assert.True(notices.SettleInvoiceApprove(ok.PayInfoId, "出纳"));
            Assert.False(notices.SettleInvoiceApprove(ok.PayInfoId, "出纳"));
            Assert.True(notices.SettleInvoiceDefault(failed.PayInfoId));
            Assert.False(notices.SettleInvoiceDefault(failed.PayInfoId));
            Assert.Empty(invoices.GetInvoiceByPayInfoId(failed.PayInfoId).Rows);
            Assert.Equal(ok.PayInfoId, notices.GetInvoicePayInfoBySupplierAndStatus(id, "1").Single().PayInfoId);
            Assert.Equal(2, notices.GetInvoicePayInfoBySupplierAndStatus(id, "1,-1").Count);
        }

        [Fact]
        public void PayNoticeIsPrintedAndPrintedAgain()
        {
            BLL.PO.Contract contracts = new BLL.PO.Contract();
            int id = NewSupplier();
            ContractInfo contract = NewContract(id);
            PayNoticeInfo notice = new PayNoticeInfo { SupplierID = id, ContractCode = contract.Code, PayType = "Balance", ShouldMoney = 10m };
            new PurchaseBalance().Create(new List<PurchaseBalanceDetailInfo> { new PurchaseBalanceDetailInfo { SupplierID = id, ContractCode = contract.Code, PurchaseCode = contract.Code + "A", Money = 10m } });
            new PayNotice().Create(notice, new List<string> { contract.Code + "A" }, null);
            new Invoice().Insert(new InvoiceInfo { SupplierID = id, ShouldMoney = 7m, Money = 7m, SubList = new List<InvoiceInfo> { new InvoiceInfo { Money = 7m } } }, null, "会计");

            Assert.Equal(notice.SerialNo, contracts.GetNonExamineAndApprovePrintInfo(notice.SerialNo).Tables[0].Rows[0]["SerialNo"]);
            Assert.False(contracts.PayInfoIsPrint(notice.SerialNo));
            contracts.PayInfoPrintAdd(notice.SerialNo, "出纳");
            Assert.True(contracts.PayInfoIsPrint(notice.SerialNo));
            Assert.Equal("出纳", contracts.GetPayInfoPrint(notice.SerialNo).Tables[1].Rows[0]["Oper"]);
            new PayNotice().PrintAgain(new List<string> { notice.PayInfoId.ToString() });
            Assert.False(contracts.PayInfoIsPrint(notice.SerialNo));

            DataSet data = contracts.GetPayNoticePrintData(notice.PayInfoId);
            Assert.Equal(contract.Code + "A", data.Tables[1].Rows[0]["PurchaseCode"]);
            decimal invoiceBalance, backSum, deductSum;
            string payPlan;
            contracts.GetPayNoticePrintData(notice.PayInfoId, out invoiceBalance, out backSum, out deductSum, out payPlan);
            Assert.Equal(7m, invoiceBalance);
            Assert.Equal(30m, backSum);
            Assert.Equal(40m, deductSum);
            Assert.Equal("预付款:100.00;质量保证金:30.00", payPlan);
            new PayNotice().SettleBalanceApprove(notice.PayInfoId, "出纳");
            Assert.Empty(contracts.GetNonExamineAndApprovePrintInfo(notice.SerialNo).Tables[0].Rows);
        }

        [Fact]
        public void ContractCreateChecksItsParts()
        {
            BLL.PO.Contract contracts = new BLL.PO.Contract();
            Assert.Throws<ArgumentNullException>(() => contracts.Create(null));
            Assert.Equal("供应商不能为空", Assert.Throws<Exception>(() => contracts.Create(new ContractInfo())).Message);
            Assert.Equal("总金额不能为负数", Assert.Throws<Exception>(() => contracts.Create(new ContractInfo { SupplierID = 1, TotalMoney = -1m })).Message);
            Assert.Equal("合同采购计划不能为空", Assert.Throws<Exception>(() => contracts.Create(new ContractInfo { SupplierID = 1 })).Message);
            ContractInfo noPay = new ContractInfo { SupplierID = 1, BalanceModeEnum = ContractBalanceMode.BalanceByPayLine, PurchaseProject = new List<ContractPurchaseProjectInfo> { new ContractPurchaseProjectInfo() } };
            Assert.Equal("合同付款计划不能为空", Assert.Throws<Exception>(() => contracts.Create(noPay)).Message);
            Assert.Throws<ArgumentNullException>(() => contracts.Update(new ContractInfo(), "a", "b"));
            Assert.Equal("总金额不能为负", Assert.Throws<Exception>(() => contracts.Update(new ContractInfo { Code = "X", SupplierID = 1, TotalMoney = -1m }, "a", "b")).Message);
        }

        [Fact]
        public void ContractIsCreatedUpdatedAndRead()
        {
            BLL.PO.Contract contracts = new BLL.PO.Contract();
            int id = NewSupplier();
            ContractInfo contract = NewContract(id, "P1", 120m);
            Assert.StartsWith("HT", contract.Code);
            Assert.True(contracts.Exists(contract.Code));
            Assert.False(contracts.Exists("none"));

            ContractInfo read = contracts.GetModel(contract.Code);
            Assert.Equal(120m, read.PrePayMoney);
            Assert.Equal(ContractBalanceMode.BalanceByPayLine, read.BalanceModeEnum);
            Assert.Equal("P1-01", read.PurchaseProject.Single().ClothesCode);
            Assert.Equal(3, read.Terms.Count);
            ContractInfo bare = contracts.GetModel(contract.Code, false);
            Assert.Null(bare.PurchaseProject);
            contracts.GetDetails(bare);
            Assert.Equal(2, bare.PayProject.Count);

            read.PurchaseProject.Add(new ContractPurchaseProjectInfo { ProductCode = "P2", ClothesCode = "P2-01", UnitPrice = 2m, Amount = 10 });
            read.PayProject = new List<ContractPayProjectInfo> { new ContractPayProjectInfo { PayTypeId = 0, ShouldPayMoney = 80m } };
            contracts.Update(read, "李四", "加采购项目");
            ContractInfo updated = contracts.GetModel(contract.Code);
            Assert.Equal(520m, updated.TotalMoney);
            Assert.Equal(80m, updated.PrePayMoney);
            Assert.Equal(80m, contracts.GetPayProject(contract.Code).Single().ShouldPayMoney);
            Assert.Equal(new[] { "新建合同", "加采购项目" }, contracts.GetLogs(contract.Code).Select(l => l.Description));
            Assert.True(contracts.IsLatestUpdateMan(contract.Code, "李四"));
            Assert.False(contracts.IsLatestUpdateMan(contract.Code, "张三"));
        }

        [Fact]
        public void ContractIsRatifiedQueriedFinishedAndClosed()
        {
            BLL.PO.Contract contracts = new BLL.PO.Contract();
            int id = NewSupplier();
            ContractInfo a = NewContract(id);
            ContractInfo b = NewContract(id);
            contracts.Ratify(a.Code, EnumRatifyFlag.Passed, "经理");
            Assert.Equal(a.Code, contracts.Query("", id, false, DateTime.MinValue, DateTime.MinValue, 1, -1, false, null).Single().Code);
            Assert.Equal(2, contracts.Query("", id, true, DateTime.Today, DateTime.Today.AddDays(1), -1, 0, false, new List<int> { id }).Count);
            Assert.Empty(contracts.Query("", id, false, DateTime.MinValue, DateTime.MinValue, -1, -1, false, new List<int> { id + 1 }));
            Assert.Null(contracts.Query("", id, false, DateTime.MinValue, DateTime.MinValue, -1, -1, false, new List<int>()));
            Assert.Single(contracts.Query(b.Code, 0, false, DateTime.MinValue, DateTime.MinValue, -1, -1, false, null));

            Assert.False(contracts.Finish(b.Code, true));
            contracts.Finish(b.Code);
            Assert.Equal(b.Code, contracts.Query("", id, false, DateTime.MinValue, DateTime.MinValue, -1, -1, true, null).Single().Code);
            contracts.Close(a.Code, "经理");
            contracts.Close(a.Code, "经理");
            Assert.True(contracts.GetModel(a.Code).IsClosed);
            Assert.Equal(1, contracts.GetLogs(a.Code).Count(l => l.Description == "关闭合同"));
            contracts.TransferExecuteStatus(a.Code, ContractExecuteStatus.Executed);
            Assert.Equal((int)ContractExecuteStatus.Executed, contracts.GetModel(a.Code).ExecuteStatus);
        }

        [Fact]
        public void ContractDictionariesAreListed()
        {
            BLL.PO.Contract contracts = new BLL.PO.Contract();
            Assert.Equal(3, contracts.GetTermDict(true).Count);
            Assert.Equal(4, contracts.GetTermDict(false).Count);
            Assert.Equal(new[] { "电汇", "支票" }, contracts.GetPayModeDict(true).Select(d => d.Name));
            Assert.Equal(3, contracts.GetPayModeDict(false).Count);
            Assert.Equal("普通发票", contracts.GetInvoiceDict()[1].Name);
            Assert.Equal("质量保证金", BLL.PO.Contract.GetPayTypeDict()[2].Name);
            Assert.Equal(2, BLL.PO.Contract.GetPayMode()[1].Id);
        }

        [Fact]
        public void ContractTermsAreRatifiedGatheredAndPaidOff()
        {
            BLL.PO.Contract contracts = new BLL.PO.Contract();
            ContractInfo contract = NewContract(NewSupplier());
            int[] ids = contract.Terms.Select(t => t.ID).ToArray();
            contracts.RatifyTerm(new[] { ids[0], ids[1] }, EnumRatifyFlag.Passed, "经理");
            List<ContractTermDetailInfo> ratified = contracts.GetRatifiedTerms(contract.Code).ToList();
            Assert.Equal(2, ratified.Count);

            contracts.GatherTerm(350m, 0m, 1, 2, "FP01", "首付", "会计", ratified);
            List<ContractTermGatheringInfo> gathered = contracts.GetGatherdTerms(contract.Code).ToList();
            Assert.Equal(new[] { 300m, 50m }, gathered.Select(g => g.ThisMoney));
            Assert.Equal(350m, gathered[1].AlreadyMoney);
            Assert.Equal("电汇", gathered[0].PayMode.Name);
            Assert.Equal("普通发票", gathered[0].InvoiceType.Name);
            Assert.Equal(new[] { 50m, 0m }, contracts.GetUnpayTerms(contract.Code).Select(t => t.AlreadyMoney));
            Assert.False(contracts.Finish(contract.Code, true));

            contracts.GatherTerm(1000m, 350m, 1, 2, "FP02", "尾款", "会计", contracts.GetUnpayTerms(contract.Code).ToList());
            Assert.Empty(contracts.GetUnpayTerms(contract.Code));
            Assert.True(contracts.Finish(contract.Code, true));
        }

        [Fact]
        public void ContractPrepayIsAddedApprovedAndBalanced()
        {
            BLL.PO.Contract contracts = new BLL.PO.Contract();
            int id = NewSupplier();
            ContractInfo contract = NewContract(id);
            Assert.Throws<ArgumentNullException>(() => contracts.AddPrepay(null));
            Assert.Throws<ArgumentNullException>(() => contracts.AddPrepayDetail(new PrePayDetailInfo()));
            Assert.Throws<ArgumentNullException>(() => contracts.GetPrepay(new ContractInfo(), 0));

            PrePayDetailInfo prepay = new PrePayDetailInfo(contract, PrePayType.Prepay, 100m, "会计", "S1");
            Assert.True(contracts.AddPrepay(prepay));
            Assert.Equal((int)ContractExecuteStatus.Executed, contracts.GetModel(contract.Code).ExecuteStatus);
            Assert.True(contracts.AddPrepayDetail(new PrePayDetailInfo(contract, PrePayType.PrepayCalc, -30m, "系统", "S2")));
            Assert.True(contracts.Approve(prepay.ID, "经理"));
            Assert.False(contracts.Approve(prepay.ID, "经理"));

            ContractInfo read = new ContractInfo { Code = contract.Code };
            Assert.Single(contracts.GetPrepay(read, 1));
            Assert.Equal(100m, read.PrepaySum);
            Assert.Equal(70m, contracts.GetPrepayBalance(contract.Code));
            Assert.Equal(-30m, contracts.GetPrepayBySupplier(id, 0).Single().Money);
            Assert.Equal("经理", contracts.PrintPrePay(prepay.ID).Tables[0].Rows[0]["Approver"]);
            Assert.True(contracts.Cancel(prepay.ID, "经理"));
            Assert.Equal(-30m, contracts.GetPrepayBalance(contract.Code));
        }

        [Fact]
        public void ContractPrepayIsSettledThroughAPayInfo()
        {
            BLL.PO.Contract contracts = new BLL.PO.Contract();
            ContractInfo contract = NewContract(NewSupplier());
            PrePayDetailInfo a = new PrePayDetailInfo(contract, PrePayType.Prepay, 10m, "会计", "S1");
            PrePayDetailInfo b = new PrePayDetailInfo(contract, PrePayType.Prepay, 20m, "会计", "S2");
            contracts.AddPrepayDetail(a);
            contracts.AddPrepayDetail(b);
            int payInfoId = 700000 + a.ID;
            contracts.SettleBalanceConfirm(null, payInfoId);
            contracts.SettleBalanceConfirm(new List<string> { a.ID.ToString(), b.ID.ToString() }, payInfoId);
            Assert.Equal(2, contracts.GetPrepayByPayInfoId(payInfoId).Count);
            contracts.SettleBalanceDefault(payInfoId);
            Assert.Empty(contracts.GetPrepayByPayInfoId(payInfoId));
            contracts.SettleBalanceConfirm(new List<string> { b.ID.ToString() }, payInfoId);
            contracts.SettleBalanceApprove(payInfoId);
            contracts.SettleBalanceDefault(payInfoId);
            Assert.Equal(20m, contracts.GetPrepayByPayInfoId(payInfoId).Single().Money);
        }

        [Fact]
        public void ContractIsPaidAndPrepayDeducted()
        {
            BLL.PO.Contract contracts = new BLL.PO.Contract();
            ContractInfo contract = NewContract(NewSupplier());
            contracts.Pay(new ChequeInfo { Contract = contract, SerialNo = "ZP1", RealMoney = 500m, Recorder = "出纳" }, 100m, 20m);
            contracts.Pay(new ChequeInfo { Contract = contract, SerialNo = "ZP2", RealMoney = 50m, Recorder = "出纳" }, 0m, 0m);

            Assert.Equal(new[] { 380m, 50m }, contracts.GetChequeRecord(contract.Code).Select(c => c.RealMoney));
            Assert.Equal(2, contracts.GetPaidRecord(contract).Rows.Count);
            decimal total;
            contracts.GetPaidRecord(contract.Code, out total);
            Assert.Equal(430m, total);
            Assert.Equal(-100m, contracts.GetPrepayBalance(contract.Code));
            Assert.Throws<ArgumentNullException>(() => contracts.GetPaidRecord(new ContractInfo()));
        }

        [Fact]
        public void ContractPurchasesAreListedByDate()
        {
            BLL.PO.Contract contracts = new BLL.PO.Contract();
            int id = NewSupplier();
            ContractInfo contract = NewContract(id);
            Assert.False(contracts.HasPurchase(contract.Code));
            Assert.Equal(DBNull.Value, contracts.GetMaxPurchaseTime(contract.Code));
            SeedPurchase(id, contract.Code, new DateTime(2026, 2, 1, 9, 0, 0), "P1", 5, 10m);
            SeedPurchase(id, contract.Code, new DateTime(2026, 2, 3, 9, 0, 0), "P1", 6, 10m);

            Assert.True(contracts.HasPurchase(contract.Code));
            Assert.Equal(new[] { "2026-02-01", "2026-02-03" }, contracts.GetPurchaseTimeList(contract.Code));
            Assert.Equal(new DateTime(2026, 2, 3, 9, 0, 0), contracts.GetMaxPurchaseTime(contract.Code));
            Assert.Equal(6, contracts.GetPurchaseListByDate(contract.Code, "2026-02-03").Single().Amount);
            Assert.Equal(2, contracts.GetPurchaseList(contract.Code).Count);

            Assert.Empty(contracts.GetPurchaseContractBySupplier(id));
            contracts.Ratify(contract.Code, EnumRatifyFlag.Passed, "经理");
            Assert.Equal(contract.Code, contracts.GetPurchaseContractBySupplier(id).Single().Code);
            Assert.Empty(contracts.GetPurchaseContractByFanKuSupplier(id));
            DatabaseFixture.Scalar("update Supplier set IsFanKu = true where SupplierID = " + id);
            Assert.Single(contracts.GetPurchaseContractByFanKuSupplier(id));
        }

        [Fact]
        public void UncompletedPaymentsAreStatedByContractAndSupplier()
        {
            BLL.PO.Contract contracts = new BLL.PO.Contract();
            int id = NewSupplier();
            ContractInfo a = NewContract(id);
            ContractInfo b = NewContract(id);
            string manager = Unique("E");
            new SupplierBll().SaveManagers(id, new List<string> { manager });
            SeedPurchase(id, a.Code, DateTime.Now, "P1", 10, 10m);
            contracts.Pay(new ChequeInfo { Contract = a, SerialNo = "ZP", RealMoney = 40m }, 0m, 0m);

            DataTable byContract = contracts.StatCurrentUncompletedPayment(false, manager);
            DataRow row = byContract.Select("合同编号 = '" + a.Code + "'").Single();
            Assert.Equal(60m, row["应付账款"]);
            Assert.Equal(500m, row["已到账期金额"]);
            Assert.Equal(2, byContract.Rows.Count);
            Assert.Equal(60m, contracts.StatCurrentUncompletedPayment(true, manager).Rows.Cast<DataRow>().Single()["质保金"]);
            Assert.Equal(60m, contracts.StatCurrentUncompletedPaymentBySupplier(manager, id).Single()["应付账款"]);

            Assert.Null(contracts.StatCurrentUncompletedPayment(null, null));
            DataTable filtered = contracts.StatCurrentUncompletedPayment(id, a.Code + "，" + b.Code);
            Assert.Equal(2, filtered.Rows.Count);
            Assert.Equal(typeof(double), filtered.Columns["合同扣款"].DataType);
            Assert.Equal(40d, filtered.Rows[0]["合同扣款"]);
            Assert.Equal(2, contracts.StatCurrentUncompletedPayment(id, null).Rows.Count);
            Assert.Single(contracts.StatCurrentUncompletedPayment(null, b.Code).Rows);
        }

        [Fact]
        public void ContractPlansAndProductsAreKept()
        {
            BLL.PO.Contract contracts = new BLL.PO.Contract();
            int id = NewSupplier();
            string plan = Unique("JH");
            string product = Unique("P");
            DatabaseFixture.Scalar(string.Format("insert into PurchasePlan(PlanId, Status) values('{0}', '执行中'); insert into PurchasePlanDetail(PlanId, ProductCode, ClothesCode, Amount, UnitPrice) values " +
                "('{0}', '{1}', '{1}-01', 50, 10), ('{0}', '{1}', '{1}-02', 20, 10)", plan, product));
            Assert.Equal(0, contracts.CheckPurchasePlanId("none"));
            Assert.Equal(1, contracts.CheckPurchasePlanId(plan));
            Assert.Equal(2, contracts.GetPurchasePlanDetailsForContract(plan).Tables[0].Rows.Count);
            Assert.True(contracts.CheckClothesCodeInPurchasePlan(product + "-02", plan));
            Assert.False(contracts.CheckClothesCodeInPurchasePlan(product + "-03", plan));

            ContractInfo contract = new ContractInfo
            {
                SupplierID = id, PurchasePlanId = plan, BalanceModeEnum = ContractBalanceMode.BalanceByPurchase, InTaxRate = 0.13m,
                PurchaseProject = new List<ContractPurchaseProjectInfo> { new ContractPurchaseProjectInfo { ProductCode = product, ClothesCode = product + "-01", CategoryCode = 7, UnitPrice = 10m, Amount = 50, PlanDate = new DateTime(2026, 5, 5) } }
            };
            contracts.Create(contract);
            contracts.Ratify(contract.Code, EnumRatifyFlag.Passed, "经理");
            Assert.Equal(2, contracts.CheckPurchasePlanId(plan));
            Assert.Equal(product + "-02", contracts.GetPurchasePlanDetailsForContract(plan).Tables[0].Rows[0]["ClothesCode"]);
            Assert.Equal(2, contracts.GetPurchasePlanDetailsForContractModify(plan, contract.Code).Tables[0].Rows.Count);
            Assert.Equal("执行中", contracts.GetPurchasePlanStatus(contract.Code));
            Assert.Equal(product, contracts.GetProductCodeByContractCode(contract.Code).Tables[0].Rows[0]["ProductCode"]);
            Assert.Equal(10m, contracts.GetUnitPriceByContractCodeSkuId(contract.Code, product + "-01").Tables[0].Rows[0]["UnitPrice"]);
            Assert.Equal(0.13m, contracts.GetInTaxRateByContractCode(contract.Code));

            ContractPurchaseProjectInfo first = contract.PurchaseProject[0];
            first.Amount = 40;
            contract.PurchaseProject.Add(new ContractPurchaseProjectInfo { ProductCode = product, ClothesCode = product + "-02", CategoryCode = 7, UnitPrice = 10m, Amount = 20, PlanDate = new DateTime(2026, 6, 5) });
            contracts.UpdatePlan(contract, null);
            DataTable byMonth = contracts.SelectPurchaseProjectPlan(new DateTime(2026, 5, 1), new DateTime(2026, 7, 1), id, 7, product, true, true, false);
            Assert.Equal(new[] { 40L, 20L }, byMonth.Rows.Cast<DataRow>().Select(r => (long)r["Amount"]));
            contracts.UpdatePlan(new ContractInfo { Code = contract.Code, PurchaseProject = new List<ContractPurchaseProjectInfo>() }, new List<ContractPurchaseProjectInfo> { first });
            Assert.Equal(20L, contracts.SelectPurchaseProjectPlan(new DateTime(2026, 5, 1), new DateTime(2026, 7, 1), 0, 0, product, false, false, true).Rows.Cast<DataRow>().Single()["Amount"]);
            contracts.SetPurchaseProjectPlan(contract.Code);
            Assert.Equal(1, contracts.GetModel(contract.Code).PurchaseProject.Single().PlanStatus);

            DatabaseFixture.Scalar("insert into ContractPromotion(ContractCode, Title) values('" + contract.Code + "', '春季促销')");
            contracts.GetPromotions(contract);
            Assert.Equal("春季促销", contract.Promotions.Rows[0]["Title"]);
        }

        [Fact]
        public void AssureMoneyIsAuditedAndSettled()
        {
            BLL.PO.Contract contracts = new BLL.PO.Contract();
            int id = NewSupplier();
            int first = 500000 + id * 10, second = first + 1;
            contracts.AddAssureMoney(first, id.ToString(), "HT1", 100m, new DateTime(2026, 3, 1), "摆货员", "首批", null);
            contracts.AddAssureMoney(second, id.ToString(), "HT1", 50m, new DateTime(2026, 3, 2), "摆货员", "", "预付款");
            Assert.Equal(2, contracts.GetAssureMoneyDetail("a.SupplierID = " + id).Rows.Count);
            Assert.Equal(1, contracts.UpdateAssureMoneyStatus(first, 1, "经理"));
            Assert.Equal(0, contracts.UpdateAssureMoneyStatus(-1, 1, "经理"));
            Assert.Equal(1, contracts.UpdateAssureMoneyPayType(first, "预付款"));

            int payInfoId = 600000 + id;
            contracts.SettleBalanceConfirmByAssureMoney(new List<string> { first.ToString() }, payInfoId);
            contracts.SettleBalanceDefaultByAssureMoney(payInfoId);
            contracts.SettleBalanceConfirmByAssureMoney(new List<string> { first.ToString() }, payInfoId);
            contracts.SettleBalanceApproveByAssureMoney(payInfoId);
            contracts.SettleBalanceConfirmByAssureMoneyForPrepayCreate(new List<string> { second.ToString() });
            DataTable rows = contracts.GetAssureMoneyDetail("a.SupplierID = " + id + " and a.SettleStatus = 2");
            Assert.Equal(2, rows.Rows.Count);
            Assert.Equal(payInfoId, rows.Rows[0]["PayInfoId"]);
            Assert.Equal("经理", rows.Rows[0]["Auditor"]);
        }
    }
}
