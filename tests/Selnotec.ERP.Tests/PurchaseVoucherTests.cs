using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.ERP.BLL.Defective;
using Selnotec.ERP.BLL.Stock.Voucher;
using Xunit;

namespace Selnotec.ERP.Tests
{
    [Collection("db")]
    public class PurchaseVoucherTests
    {
        private static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 7);
        }

        /// <summary>
        /// 新库房, 及其中商品的正品/残品/待修品库存 (库存属仓储一块, 在此直接写入)
        /// </summary>
        private static string NewHouse(params object[] stock)
        {
            string house = Unique("H").ToUpper();
            DatabaseFixture.Scalar(string.Format("insert into Storehouse(HouseCode, HouseName) values('{0}', '库房{0}')", house));
            for (int i = 0; i < stock.Length; i += 4)
            {
                DatabaseFixture.Scalar(string.Format("insert into Storage(HouseCode, ProductCode, ProductName, Quality, Broken, Unrepaired) values('{0}', '{1}', '衬衫', {2}, {3}, {4})",
                    house, stock[i], stock[i + 1], stock[i + 2], stock[i + 3]));
            }
            return house;
        }

        private static int Stock(string house, string product, string column)
        {
            return Convert.ToInt32(DatabaseFixture.Scalar(string.Format("select coalesce(sum({2}), 0) from Storage where HouseCode = '{0}' and ProductCode = '{1}'", house, product, column)));
        }

        private static IEnumerable<T> Col<T>(DataTable table, string column)
        {
            return table.Rows.Cast<DataRow>().Select(r => r.Field<T>(column));
        }

        private static IUnitOfWork Unit()
        {
            return ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition);
        }

        /// <summary>
        /// 供应商及其合同 (属供应商一块, 在此直接写入)
        /// </summary>
        private static int NewSupplier()
        {
            return Convert.ToInt32(DatabaseFixture.Scalar(string.Format("insert into Supplier(SupplierName, ReturnAddress) values('{0}', '北京退货处') returning SupplierID", Unique("供应商"))));
        }

        private static string NewContract(int supplierId, string clothesCode, decimal unitPrice, int amount)
        {
            string code = Unique("HT");
            DatabaseFixture.Scalar(string.Format("insert into Contract(Code, SupplierID, InTaxRate) values('{0}', {1}, 0.17); insert into ContractPurchaseProject(ContractCode, ProductCode, ClothesCode, UnitPrice, Amount) " +
                "values('{0}', '{2}', '{3}', {4}, {5})", code, supplierId, clothesCode.Substring(0, 7), clothesCode, unitPrice, amount));
            return code;
        }

        private static Scrap NewScrap(string house)
        {
            Scrap scrap = new Scrap { HouseCode = house, MakeBy = "库管", RemarkMake = "霉变", UpdateBy = "库管" };
            scrap.Make();
            return scrap;
        }

        [Fact]
        public void ScrapIsMadeStepsThroughStatusesAndIsQueriedAndExported()
        {
            string house = NewHouse();
            Scrap scrap = NewScrap(house);
            Assert.StartsWith("FP" + house, scrap.ScrapNo);
            Assert.Equal(Scrap.ScrapStatusEnum.Make, scrap.Status);
            Assert.Equal("已制单未确认", scrap.StatusName);
            Assert.True(new ScrapDetail().InsertScrapDetail(scrap.ScrapNo, "S1000001", "衬衫", 2, "件", "L", "库管"));

            scrap.Status = Scrap.ScrapStatusEnum.Confirm;
            scrap.ConfirmBy = "质检";
            scrap.RemarkConfirm = "确认报废";
            Assert.True(scrap.Save(Scrap.ScrapStatusEnum.Confirm));
            Scrap viewed = new Scrap();
            viewed.View(scrap.ScrapNo);
            Assert.Equal(Scrap.ScrapStatusEnum.Confirm, viewed.Status);
            Assert.Equal("质检", viewed.ConfirmBy);
            Assert.True((DateTime.Now - viewed.ConfirmTime).TotalMinutes < 5);

            viewed.QualitySum = 2;
            viewed.RemarkAudit = "同意";
            Assert.True(viewed.Save());
            Assert.Equal(2, viewed.QualitySum);

            IList<Scrap> found = scrap.GetScrapByConditions(DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1), true, Scrap.ScrapQueryTimeType.MakeTime, house, "S1000001",
                true, Scrap.ScrapStatusEnum.Confirm, true);
            Assert.Equal(scrap.ScrapNo, found.Single().ScrapNo);
            Assert.Null(scrap.GetScrapByConditions(DateTime.Now, DateTime.Now, false, Scrap.ScrapQueryTimeType.MakeTime, house, "", true, Scrap.ScrapStatusEnum.OutStock, false));

            DataTable excel = scrap.GetScrapDetailForExcelOutput(scrap.ScrapNo);
            Assert.Equal("已确认未审核", excel.Rows[0]["报废单状态"]);
            Assert.Equal(2, excel.Rows[0]["数量"]);
            Assert.Single(scrap.GetScrapDetailForExcelOutput(DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1), true, Scrap.ScrapQueryTimeType.ConfirmTime, house, "", false,
                Scrap.ScrapStatusEnum.UnKonwn, true).Rows);
        }

        [Fact]
        public void ScrapStatusRulesAndUnknownVouchers()
        {
            Scrap scrap = NewScrap(NewHouse());
            Assert.True(scrap.ValidStatus());
            Assert.False(scrap.ValidStatus(Scrap.ScrapStatusEnum.OutStock));
            Assert.Contains("'0','1','2'", scrap.ValidStatusToDB());
            Assert.Equal("库房出库时间", scrap.ConvertTimeTypeToName(Scrap.ScrapQueryTimeType.OutStockTime));

            scrap.Status = Scrap.ScrapStatusEnum.Cancelled;
            scrap.CancelBy = "库管";
            scrap.RemarkCancel = "录错";
            Assert.True(scrap.Save(Scrap.ScrapStatusEnum.Cancelled));
            Assert.Equal("已取消", scrap.StatusName);
            Assert.False(scrap.ValidStatus());

            Scrap missing = new Scrap { ScrapNo = "FPNONE" };
            missing.View();
            Assert.Null(missing.ScrapNo);
            Assert.False(new Scrap { ScrapNo = "FPNONE", RemarkMake = "x" }.Save());
        }

        [Fact]
        public void ScrapLinesAreModifiedReplacedClearedAndOutStocked()
        {
            string house = NewHouse("S2000001", 0, 5, 0, "S2000002", 0, 4, 0);
            Scrap scrap = NewScrap(house);
            ScrapDetail lines = new ScrapDetail();
            new ScrapDetail { ScrapNo = scrap.ScrapNo, ProductCode = "S2000001", ProductName = "衬衫", Quality = 2, Unit = "件", Size = "L", UpdateBy = "库管" }.InsertScrapDetail();
            Assert.True(lines.ScrapDetailModify(scrap.ScrapNo, "S2000001", 3));
            Assert.Equal(3, Col<int>(lines.GetDetailbyScrapID(scrap.ScrapNo), "Quality").Single());

            // 变更单: 导入明细, 删去一行, 加两行, 再替换报废单明细
            Assert.True(lines.GetDetailbyScrapIDForModify(scrap.ScrapNo));
            Assert.True(lines.DeleteDetailModify(scrap.ScrapNo, "S2000001"));
            Assert.True(lines.InsertDetailModify(scrap.ScrapNo, "S2000001", "衬衫", 4, "件", "L", "库管"));
            Assert.True(lines.InsertDetailModify(scrap.ScrapNo, "S2000002", "衬衫", 4, "件", "M", "库管"));
            Assert.True(lines.InsertScrapDetailBatch(scrap.ScrapNo, "主管"));
            Assert.Equal(new[] { 4, 4 }, Col<int>(lines.GetDetailbyScrapID(scrap.ScrapNo), "Quality"));
            scrap.View();
            Assert.Equal(8, scrap.QualitySum);

            Assert.True(lines.OutStock(scrap.ScrapNo, "S2000001", 4, "10.0.0.1"));
            Assert.False(lines.OutStock(scrap.ScrapNo, "S2000001", 4, "10.0.0.1"));
            Assert.Equal(1, Stock(house, "S2000001", "Broken"));
            Assert.True(lines.OutStockBatch(scrap.ScrapNo, "10.0.0.1"));
            Assert.Equal(0, Stock(house, "S2000002", "Broken"));
            Assert.True(lines.ScrapAddBrokenOnWay(scrap.ScrapNo, "S2000002", 2));
            Assert.Equal(2, Stock(house, "S2000002", "BrokenOnWay"));

            Assert.True(lines.ClearScrapDetail(scrap.ScrapNo));
            Assert.Empty(lines.GetDetailbyScrapID(scrap.ScrapNo).Rows);
        }

        [Fact]
        public void BadReportsMoveStockAndAreSearchedExportedAndQueried()
        {
            string house = NewHouse("B1000001", 5, 0, 0);
            Bad bad = new Bad { HouseCode = house, Maker = "库管", ByPeople = "张三", Remarks = "入库发现", Reason = "破损", BurdeMan = "李四", TypeID = 0 };
            bad.Add();
            Assert.StartsWith("BC" + house, bad.BadID);
            new BadDetail(bad.BadID, "B1000001", "衬衫", "件", 2, "L", "污渍").Add();
            Assert.Equal(3, Stock(house, "B1000001", "Quality"));
            Assert.Equal(2, Stock(house, "B1000001", "Broken"));

            Bad repair = new Bad { HouseCode = house, Maker = "库管", ByPeople = "张三", TypeID = 2 };
            repair.Add();
            Assert.Equal(1, new BadDetail { BadID = repair.BadID, ProductCode = "B1000001", Amount = 1, BadTypeName = "报修" }.AddByUnit());
            Assert.Equal(1, Stock(house, "B1000001", "Broken"));
            Assert.Equal(1, Stock(house, "B1000001", "Unrepaired"));
            Assert.Equal("衬衫", new BadDetail { BadID = repair.BadID }.GetDetails().Rows[0]["ProductName"]);
            Assert.Equal("残品报修", Bad.GetTypeName(repair.TypeID));

            DateTime from = DateTime.Now.AddHours(-1), to = DateTime.Now.AddHours(1);
            DataTable found = bad.Search("", from, to, "张三", house, -1, "", "B1000001");
            Assert.Equal(new[] { bad.BadID, repair.BadID }, Col<string>(found, "BadID"));
            Assert.Equal(2L, found.Rows[0]["Amount"]);
            Assert.Equal("李四", bad.Export("", from, to, "", house, 0, "污渍", "").Rows.Cast<DataRow>().Single()["责任人"]);
            Assert.Equal(bad.BadID, bad.ReturnBrokenQuery("B1000001", house, from, to).Rows.Cast<DataRow>().Single()["BadID"]);
            Assert.Single(new BadDetail().GetDetailOrderByProductCode(bad.BadID).Rows);
            Assert.Single(new BadDetail().GetDetailOrderByQualityPos(bad.BadID).Rows);

            Exception short_ = Assert.Throws<Exception>(() => new BadDetail(bad.BadID, "B1000001", "衬衫", "件", 9, "L", "污渍").Add());
            Assert.Equal("库存不足", short_.Message);
        }

        [Fact]
        public void BadReportInAUnitOfWorkIsKeptOnlyWhenCompleted()
        {
            string house = NewHouse("B2000001", 5, 0, 0);
            Bad bad = new Bad { HouseCode = house, Maker = "库管", ByPeople = "王五", TypeID = 0 };
            using (Unit())
            {
                bad.AddByUnitWork();
                Assert.Equal(1, new BadDetail { BadID = bad.BadID, ProductCode = "B2000001", Amount = 2, BadTypeName = "污渍" }.AddByUnit());
            }
            Assert.Equal(5, Stock(house, "B2000001", "Quality"));
            Assert.Empty(bad.Search(bad.BadID, DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1), "", "", -1, "", "").Rows);

            using (IUnitOfWork unit = Unit())
            {
                bad.AddByUnitWork();
                Assert.Equal(-1, new BadDetail { BadID = bad.BadID, ProductCode = "B2000001", Amount = 6, BadTypeName = "污渍" }.AddByUnit());
                Assert.Equal(1, new BadDetail { BadID = bad.BadID, ProductCode = "B2000001", Amount = 2, BadTypeName = "污渍" }.AddByUnit());
                unit.Complete();
            }
            Assert.Equal(3, Stock(house, "B2000001", "Quality"));
            Assert.Single(bad.Search(bad.BadID, DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1), "", "", -1, "", "").Rows);
        }

        private static Backtrack NewBacktrack(string house, int supplier, string product, int quality, int broken, int unrepaired)
        {
            Backtrack backtrack = new Backtrack { HouseCode = house, SupplierID = supplier, Remark = "质量问题", Maker = "采购" };
            backtrack.Add();
            backtrack.AddDetail(new BacktrackDetail { ProductCode = product, ProductName = "衬衫", Unit = "件", Size = "L", Quality = quality, Broken = broken, Unrepaired = unrepaired, UnitPrice = 10m, TaxRate = 17m });
            return backtrack;
        }

        [Fact]
        public void BacktrackIsAddedConfirmedOutStockedViewedAndSearched()
        {
            int supplier = NewSupplier();
            string house = NewHouse("T1000001", 5, 2, 1);
            Backtrack backtrack = NewBacktrack(house, supplier, "T1000001", 3, 2, 1);
            Assert.StartsWith("TG" + house, backtrack.BacktrackCode);
            backtrack.GetDetail();
            Assert.Equal(0.17m, backtrack.DetailTable.Rows[0]["TaxRate"]);
            backtrack.Manager = "经理";
            backtrack.Confirm();
            Assert.Single(backtrack.GetConfirmedByStoreHouse(backtrack.BacktrackCode, new List<string> { house }, "").Rows);
            Assert.Equal(3, backtrack.GetConfirmedByStoreHouse1("", new List<string>(), house).Rows[0]["Quality"]);

            backtrack.HouseAdmin = "库管";
            Assert.Equal("", backtrack.Auditing());
            Assert.Equal("已经提交过了", backtrack.Auditing());
            Assert.Equal(new[] { 2, 0, 0 }, new[] { Stock(house, "T1000001", "Quality"), Stock(house, "T1000001", "Broken"), Stock(house, "T1000001", "Unrepaired") });
            Assert.True(backtrack.ExistsOutStock(backtrack.BacktrackCode));

            Backtrack viewed = new Backtrack { BacktrackCode = backtrack.BacktrackCode };
            viewed.View();
            Assert.Equal((int)Backtrack.BacktrackStatus.checkout, viewed.Status);
            Assert.Equal("经理", viewed.Manager);
            Assert.Equal("北京退货处", viewed.BackAddress);

            int amount;
            decimal sum;
            DataTable outStock = viewed.SearchOutStock("", house, "库管", supplier, "", DateTime.Today, DateTime.Today, -1, -1, "", out amount, out sum);
            Assert.Equal(backtrack.BacktrackCode, outStock.Rows.Cast<DataRow>().Single()["BacktrackCode"]);
            Assert.Equal(6, amount);
            Assert.Equal(60m, sum);
            Assert.Equal(2, viewed.ExportDetail("", house, "", supplier, "", DateTime.Today, DateTime.Today.AddDays(1), 0, -1, "").Rows[0]["残品数"]);
            Assert.Single(viewed.GetByStatus(2, "", new List<string> { house }).Rows);
            Assert.Contains(backtrack.BacktrackCode, Col<string>(viewed.GetByStatus1(2, ""), "BacktrackCode"));
            Assert.Single(viewed.Search(" and b.HouseCode = '" + house + "'").Rows);
            Assert.Single(viewed.GetDeatilByBacktrackCodes(new List<string> { backtrack.BacktrackCode }).Rows);
            viewed.GetDetailWithPos();
            Assert.Equal(2, viewed.DetailTable.Rows[0]["StorageQuality"]);
        }

        [Fact]
        public void BacktrackOutStockNeedsEveryKindOfStockAndCanBeCancelled()
        {
            int supplier = NewSupplier();
            string house = NewHouse("T2000001", 1, 1, 1);
            string[] messages = new[] { NewBacktrack(house, supplier, "T2000001", 2, 0, 0), NewBacktrack(house, supplier, "T2000001", 0, 0, 2), NewBacktrack(house, supplier, "T2000001", 0, 2, 0) }
                .Select(b => { b.Confirm(); return b.Auditing(); }).ToArray();
            Assert.Equal(new[] { "部分商品正品库存不足", "部分商品待修理品库存不足", "部分商品残品库存不足" }, messages);

            Backtrack draft = NewBacktrack(house, supplier, "T2000001", 1, 0, 0);
            Assert.Equal("已经提交过了", draft.Auditing());
            draft.Cancel();
            draft.View();
            Assert.Equal((int)Backtrack.BacktrackStatus.cancel, draft.Status);
            Assert.False(draft.ExistsOutStock(draft.BacktrackCode));
            draft.CrtBacktrackCode();
            Assert.StartsWith("TG" + house, draft.BacktrackCode);

            Backtrack second = new Backtrack { HouseCode = house, SupplierID = supplier, Maker = "采购", mSupplierIDFanKu = supplier, mSupplierIDFanName = "返库供应商", BacktrackType = "1" };
            second.Add1();
            second.AddDetail(new BacktrackDetail { ProductCode = "T2000001", ProductName = "衬衫", Quality = 1, UnitPrice = 10m });
            second.Confirm();
            second.Auditing();
            int amount;
            decimal sum;
            Assert.Single(second.SearchOutStock("", house, "", 0, "", DateTime.Today, DateTime.Today, 0, 1, "", out amount, out sum).Rows);
            Assert.Equal(1, amount);
        }

        [Fact]
        public void BacktrackReadsItsContractAndChecksContractChangesAndRatification()
        {
            int supplier = NewSupplier();
            string contract = NewContract(supplier, "T3000001", 12m, 10);
            Backtrack backtrack = NewBacktrack(NewHouse(), supplier, "T3000001", 1, 0, 0);
            Assert.Equal(0.17m, backtrack.GetInTaxRateByContractCode(contract));
            Assert.Equal("T3000001", backtrack.GetProductCodeByContractCode(contract).Tables[0].Rows[0]["ProductCode"]);
            Assert.Equal(12m, backtrack.GetUnitPriceByContractCodeSkuId(contract, "T3000001").Tables[0].Rows[0]["UnitPrice"]);

            backtrack.UpdateContractCode(backtrack.BacktrackCode, contract);
            backtrack.View();
            Assert.Equal(contract, backtrack.ContractCode);
            string other = NewContract(NewSupplier(), "T3000001", 12m, 10);
            Assert.Equal("合同号不正确，或者不属于该供应商", Assert.Throws<Exception>(() => backtrack.UpdateContractCode(backtrack.BacktrackCode, other)).Message);
            DatabaseFixture.Scalar("update Contract set IsClosed = true where Code = '" + contract + "'");
            Assert.Equal("合同已结算完成，不能再使用", Assert.Throws<Exception>(() => backtrack.UpdateContractCode(backtrack.BacktrackCode, contract)).Message);
            DatabaseFixture.Scalar("update Backtrack set PayState = 1 where BacktrackCode = '" + backtrack.BacktrackCode + "'");
            Assert.Equal("返厂单已结算，不能再修改合同号", Assert.Throws<Exception>(() => backtrack.UpdateContractCode(backtrack.BacktrackCode, contract)).Message);

            Assert.True(backtrack.IsRequireRatify(supplier, 1m));
            Assert.False(backtrack.IsRequireRatifyFanKu(supplier, 0m));
        }
    }
}
