using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.ERP.BLL.Defective;
using Selnotec.ERP.BLL.Stock.Voucher;
using Selnotec.ERP.Model.Stock.Voucher;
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

        private static Purchase NewPurchase(string house, int supplier, string contract, string product, int amount, decimal price)
        {
            Purchase purchase = new Purchase { HouseCode = house, SupplierID = supplier, SupplierName = "供应商", Maker = "采购", Remark = "首批", ArriveTime = DateTime.Today.AddDays(3), ContractCode = contract };
            purchase.Add();
            new PurchaseDetail { PurchaseCode = purchase.PurchaseCode, ProductCode = product, ProductName = "衬衫", Unit = "件", Size = "L", Amount = amount, UnitPrice = price, TaxRate = 17m }.Add();
            return purchase;
        }

        /// <summary>
        /// 审批, 到货, 记质检结果, 入库
        /// </summary>
        private static Purchase StoredPurchase(string house, int supplier, string contract, string product, int amount, int quality, decimal price)
        {
            Purchase purchase = NewPurchase(house, supplier, contract, product, amount, price);
            purchase.Manager = "经理";
            purchase.Pass();
            purchase.ConfirmArriving(purchase.PurchaseCode, "收货员", "箱子完好");
            new PurchaseDetail { PurchaseCode = purchase.PurchaseCode, ProductCode = product, Quality = quality }.UpdateQuality();
            purchase.HouseAdmin = "库管";
            Assert.True(purchase.InStore());
            return purchase;
        }

        private static Purchase Viewed(string code)
        {
            Purchase purchase = new Purchase { PurchaseCode = code };
            purchase.View(true);
            return purchase;
        }

        [Fact]
        public void PurchaseIsAddedEditedPassedArrivedCancelledAndListedByStatus()
        {
            int supplier = NewSupplier();
            string contract = NewContract(supplier, "J1000001", 20m, 10);
            string house = NewHouse();
            List<string> houses = new List<string> { house };
            Purchase purchase = NewPurchase(house, supplier, contract, "J1000001", 10, 20m);
            Assert.StartsWith("JH" + house, purchase.PurchaseCode);
            Assert.Equal(1, new BLL.PO.Contract().GetModel(contract, false).ExecuteStatus);

            purchase.Remark = "改期";
            purchase.ArriveTime = DateTime.Today.AddDays(5);
            purchase.ReceivingHouseCode = house;
            purchase.Boxs = 3;
            purchase.Edit();
            Purchase viewed = Viewed(purchase.PurchaseCode);
            Assert.Equal(new object[] { "改期", DateTime.Today.AddDays(5), 3, house, contract, Purchase.PurchaseStatus.orginal, 10 },
                new object[] { viewed.Remark, viewed.ArriveTime, viewed.Boxs, viewed.ReceivingHouseCode, viewed.ContractCode, viewed.StatusEnum, viewed.DetailTable.Rows[0]["Amount"] });
            Assert.Single(viewed.GetByStatus(0, "", houses).Rows);

            viewed.Manager = "经理";
            viewed.Pass();
            Assert.Single(new Purchase { HouseCode = house }.GetPassedOfStorehouse().Rows);
            Assert.Single(viewed.GetByStatusBySupplier(1, "", houses, supplier).Rows);
            Assert.Single(viewed.GetByStatusAndHouse(1, "", house).Rows);
            Assert.Single(viewed.SearchConfirmed(houses, supplier).Rows);
            Assert.Single(viewed.SearchSampleToCheckIn(houses).Rows);
            Assert.Equal("库房编号不能为空", Assert.Throws<Exception>(() => new Purchase().GetPassedOfStorehouse()).Message);

            viewed.ConfirmArriving(viewed.PurchaseCode, "收货员", "箱子完好");
            Assert.Single(viewed.SearchToCheckIn(houses).Rows);
            viewed.Cancel("采购");
            bool found = true;
            viewed.View(ref found);
            Assert.Equal("取消", Purchase.GetStatusDescription(viewed.Status));
            Assert.Equal("经理", viewed.Manager);

            Purchase missing = new Purchase { PurchaseCode = "JHNONE" };
            missing.View(ref found);
            Assert.False(found);
            Assert.Equal("", missing.PurchaseCode);
        }

        [Fact]
        public void PurchaseIsStoredInWithItsQualityAndShowsStockAndPositions()
        {
            int supplier = NewSupplier();
            string house = NewHouse();
            Purchase purchase = NewPurchase(house, supplier, null, "J2000001", 10, 20m);
            purchase.Manager = "经理";
            purchase.Pass();
            purchase.ConfirmArriving(purchase.PurchaseCode, "收货员", "");
            new PurchaseDetail { PurchaseCode = purchase.PurchaseCode, ProductCode = "J2000001", Quality = 7, Unrepaired = 1 }.UpdateQualityAndUnrepaired();
            purchase.GetDetail();
            purchase.DetailTable.Rows[0]["Broken"] = 2;
            purchase.UpdateDetailTable(purchase.DetailTable);
            purchase.HouseAdmin = "库管";
            Assert.True(purchase.InStore());
            Assert.False(purchase.InStore());

            Purchase stored = Viewed(purchase.PurchaseCode);
            Assert.Equal("已确认入库", stored.IsStatusInStockForHouse);
            DataRow stock = stored.GetDetailWith3Stock().Rows[0];
            Assert.Equal(new[] { 7, 2, 1 }, new[] { stock["StorageQuality"], stock["StorageBroken"], stock["StorageUnrepaired"] }.Cast<int>());
            Assert.Single(stored.GetDetailWithPos(purchase.PurchaseCode).Rows);
            Assert.Equal(house, stored.ListStorageByPurchaseCode(purchase.PurchaseCode).Rows[0]["HouseCode"]);
            Assert.Single(stored.GetDetailListByPurchaseCodes(new List<string> { purchase.PurchaseCode }).Rows);
            Assert.Equal(140m, stored.GetBalanceDetail().Rows[0]["Money"]);
            int quality, broken;
            stored.sumQualityAndBrokenByPurchases(new List<string> { purchase.PurchaseCode }, out quality, out broken);
            Assert.Equal(new[] { 7, 2 }, new[] { quality, broken });
            stored.sumQualityAndBrokenByPurchases(new List<string> { "JHNONE" }, out quality, out broken);
            Assert.Equal(-1, quality);
            Assert.True(stored.IsEverStored("J2000001", true));
            Assert.True(stored.IsEverStored("J200000", false));
            Assert.False(stored.IsEverStored("J2000002", true));

            Selnotec.ERP.Model.StockRedeploy redeploy = stored.GetRedeployDetailByPurchaseDetail(new Selnotec.ERP.Model.StockRedeploy { Percentage = 0.5m });
            Assert.Equal(3, redeploy.DetailList.Single().Quality);
        }

        [Fact]
        public void PurchaseStoreInVariantsFinishTheContractMoveToTheReceivingHouseAndTakeSamples()
        {
            int supplier = NewSupplier();
            string contract = NewContract(supplier, "J3000001", 20m, 10);
            string house = NewHouse(), small = NewHouse();
            Purchase last = NewPurchase(house, supplier, contract, "J3000001", 10, 20m);
            last.IsLast = true;
            last.ReceivingHouseCode = small;
            last.Edit();
            last.Pass();
            new PurchaseDetail { PurchaseCode = last.PurchaseCode, ProductCode = "J3000001", Quality = 10 }.UpdateQuality();
            Assert.True(last.MoveToSmallHouse("库管"));
            Assert.Equal(10, Stock(small, "J3000001", "Quality"));
            Assert.Equal(0, Stock(house, "J3000001", "Quality"));

            Purchase sample = NewPurchase(house, supplier, contract, "J3000002", 2, 0m);
            sample.Pass();
            sample.IsLast = true;
            sample.HouseAdmin = "库管";
            Assert.True(sample.InStoreSample());
            Assert.Equal(2, Stock(house, "J3000002", "Quality"));
            Assert.False(sample.InStoreSample());
            Assert.Equal(2, new BLL.PO.Contract().GetModel(contract, false).ExecuteStatus);
            Assert.Equal(2, new PurchaseDetail().ListByCondition("J300000", false, DateTime.Now, DateTime.Now, house).Rows.Count);
        }

        [Fact]
        public void PurchaseRedReversalTakesTheStockBackOnce()
        {
            string house = NewHouse();
            Purchase purchase = StoredPurchase(house, NewSupplier(), null, "J4000001", 5, 5, 10m);
            Assert.Equal(0, new Purchase { PurchaseCode = NewPurchase(house, purchase.SupplierID, null, "J4000001", 1, 1m).PurchaseCode, HouseCode = house }.HongChongInStore("未入库"));
            DatabaseFixture.Scalar("update Storage set Quality = 4 where HouseCode = '" + house + "'");
            purchase.Maker = "财务";
            Assert.Equal(-1, purchase.HongChongInStore("数量不符"));
            DatabaseFixture.Scalar("update Storage set Quality = 5 where HouseCode = '" + house + "'");
            Assert.Equal(1, purchase.HongChongInStore("数量不符"));
            Assert.Equal(0, purchase.HongChongInStore("数量不符"));
            Assert.Equal(0, Stock(house, "J4000001", "Quality"));
            DataTable red = purchase.SearchPurchase(" and p.OriginalPurchaseCode = '" + purchase.PurchaseCode + "'");
            Assert.Equal(-2, red.Rows.Cast<DataRow>().Single()["Status"]);
            Assert.Equal(-5, Viewed((string)red.Rows[0]["PurchaseCode"]).DetailTable.Rows[0]["Quality"]);
        }

        [Fact]
        public void PurchaseLinesAreAdjustedOnlyWhenStoredAndUnpaidAndContractChangesAreChecked()
        {
            int supplier = NewSupplier();
            string house = NewHouse();
            Purchase open = NewPurchase(house, supplier, null, "J5000001", 5, 10m);
            Assert.Equal("该单还没有确认入库！", Assert.Throws<Exception>(() => open.IsBillCanBeAdjust(open.PurchaseCode)).Message);
            Purchase purchase = StoredPurchase(house, supplier, null, "J5000001", 5, 4, 10m);
            purchase.IsBillCanBeAdjust(purchase.PurchaseCode);
            Assert.False(purchase.JudgeDetail(purchase.PurchaseCode, "J5000001", 2));
            Assert.True(purchase.AdjustDetail(1, purchase.PurchaseCode, 2, 4m, 5m, "J5000001", "财务"));
            Assert.False(purchase.AdjustDetail(0, purchase.PurchaseCode, 2, 4m, 6m, "J5000001", "财务"));
            Assert.True(purchase.AdjustDetail(0, purchase.PurchaseCode, 3, 10m, 12m, "J5000001", "财务"));
            Assert.True(purchase.JudgeDetail(purchase.PurchaseCode, "J5000001", 2));
            Assert.Equal(5, Stock(house, "J5000001", "Quality"));
            Assert.Equal(12m, Viewed(purchase.PurchaseCode).DetailTable.Rows[0]["UnitPrice"]);

            string contract = NewContract(supplier, "J5000001", 10m, 5);
            purchase.UpdateContractCode(purchase.PurchaseCode, contract);
            Assert.Equal(contract, Viewed(purchase.PurchaseCode).ContractCode);
            Assert.Equal("合同号不正确，或者不属于该供应商", Assert.Throws<Exception>(() => purchase.UpdateContractCode(purchase.PurchaseCode, "HTNONE")).Message);

            purchase.RequestPay(new List<string> { purchase.PurchaseCode });
            purchase.Pay(new List<string> { purchase.PurchaseCode }, "财务01");
            Purchase paid = Viewed(purchase.PurchaseCode);
            Assert.Equal((int)Purchase.PayFlag.approved, paid.PayState);
            Assert.Equal("该单已经结算过了！", Assert.Throws<Exception>(() => purchase.IsBillCanBeAdjust(purchase.PurchaseCode)).Message);
            Assert.Equal("进货单已结算，不能再修改合同号", Assert.Throws<Exception>(() => purchase.UpdateContractCode(purchase.PurchaseCode, contract)).Message);
        }

        [Fact]
        public void PurchaseIsShelvedProductByProductAndFinishedFromTheShelving()
        {
            string house = NewHouse();
            Purchase purchase = NewPurchase(house, NewSupplier(), null, "J6000001", 6, 10m);
            new PurchaseDetail { PurchaseCode = purchase.PurchaseCode, ProductCode = "J6000002", ProductName = "长裤", Amount = 2, UnitPrice = 30m }.Add();
            purchase.Pass();
            Assert.Equal(4, purchase.MultiInStroe(purchase.PurchaseCode, "J6000001", house, "A-01", 4, true, "上架员"));
            Assert.Equal(0, purchase.MultiInStroe(purchase.PurchaseCode, "J6000001", house, "A-02", 3, true, "上架员"));
            Assert.Equal(1, purchase.MultiInStroe(purchase.PurchaseCode, "J6000001", house, "C-01", 1, false, "上架员"));
            Assert.False(purchase.MultiInStroe(new List<Selnotec.ERP.Model.PO.PurchaseDetailInfo> {
                new Selnotec.ERP.Model.PO.PurchaseDetailInfo { PurchaseCode = purchase.PurchaseCode, ProductCode = "J6000002", Amount = 2 },
                new Selnotec.ERP.Model.PO.PurchaseDetailInfo { PurchaseCode = purchase.PurchaseCode, ProductCode = "J6000001", Amount = 2 } }, house, "上架员"));
            Assert.True(purchase.MultiInStroe(new List<Selnotec.ERP.Model.PO.PurchaseDetailInfo> {
                new Selnotec.ERP.Model.PO.PurchaseDetailInfo { PurchaseCode = purchase.PurchaseCode, ProductCode = "J6000002", Amount = 2 } }, house, "上架员"));

            Assert.Equal(new[] { 1, 0 }, Col<int>(purchase.GetPurchaseStoreInfosByCode(purchase.PurchaseCode).Tables[0], "CanStoreAmount"));
            Assert.Equal(2, purchase.GetPurchasePlus(purchase.PurchaseCode, "J6000001").Rows.Count);
            Assert.Equal(3, purchase.GetPurchasePlus(purchase.PurchaseCode).Rows.Count);
            Assert.Equal(3, purchase.SearchPurchasePlus(purchase.PurchaseCode).Rows.Count);
            Assert.Equal(2, purchase.SearchPurchasePlus(house, "J6000001", DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1), true).Rows.Count);
            Assert.Equal(3, purchase.SearchPurchasePlus(new List<string> { purchase.PurchaseCode }).Rows.Count);
            Assert.Equal("A-01", purchase.ListByPurchaseCodeForMulti(purchase.PurchaseCode).Rows[0]["Locations"].ToString().Split(':', ',')[1]);
            Assert.Equal(2, purchase.ListByPurchaseCodeForMulti("", DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1)).Select("PurchaseCode = '" + purchase.PurchaseCode + "'").Length);

            purchase.HouseAdmin = "库管";
            purchase.MultiInStroeSure();
            Assert.Equal(Purchase.PurchaseStatus.checkin, Viewed(purchase.PurchaseCode).StatusEnum);
            Assert.Equal(new[] { 4, 1, 2 }, new[] { Stock(house, "J6000001", "Quality"), Stock(house, "J6000001", "Broken"), Stock(house, "J6000002", "Quality") });
        }

        [Fact]
        public void PurchaseSumsAndQualityRatesOfAContract()
        {
            int supplier = NewSupplier();
            string contract = NewContract(supplier, "J7000001", 10m, 10);
            string house = NewHouse();
            Purchase first = StoredPurchase(house, supplier, contract, "J7000001", 8, 6, 10m);
            Purchase onRoad = NewPurchase(house, supplier, contract, "J7000001", 4, 10m);
            Assert.Equal(2, first.ListByContract(contract).Rows.Count);
            decimal total;
            bool lastIn;
            Assert.Single(first.SumByContract(contract, out total, out lastIn).Rows);
            Assert.Equal(60m, total);
            Assert.False(lastIn);
            Assert.False(first.LastInputed(contract));
            Assert.Equal(0.6m, first.GetQualitySumRate(contract));

            Assert.Equal(6, first.SumByProduct(contract).Rows[0]["ReceivedAmount"]);
            DataRow withRoad = first.SumByProduct(contract, true).Tables[0].Rows[0];
            Assert.Equal(new object[] { 10, 0 }, new[] { withRoad["ReceivedAmount"], withRoad["ExceedAmount"] });
            Assert.Null(new Purchase { ContractCode = contract, PurchaseCode = first.PurchaseCode }.PurchaseExceedReason(1, "J7000001"));
            Assert.Equal(12L, new Purchase { ContractCode = contract, PurchaseCode = onRoad.PurchaseCode }.PurchaseExceedReason(0, "J7000001").Rows[0]["PurchaseAmount"]);

            Assert.Equal(4, first.GetPurchaseDetailAmount(onRoad.PurchaseCode, "J7000001"));
            Assert.Equal(4, first.GetPurchaseDetailAmount(onRoad.PurchaseCode));
            int amount;
            string arrive;
            Assert.True(first.CheckProduct("J7000001", out amount, out arrive));
            Assert.Equal(4, amount);
            Assert.Equal(DateTime.Today.AddDays(3).ToString("yyyy-MM-dd"), arrive);
            Assert.False(first.CheckProduct("J7000009", out amount, out arrive));

            DataTable stat = first.StatFinishClothes(" and p.SupplierID = " + supplier);
            Assert.Equal(1m, stat.Rows[0]["QualityRate"]);
            first.PageInfo = new Selnotec.ERP.Common.Data.PagingInfo { PageSize = 10, PageNo = 1 };
            Assert.Single(first.PagingFinishClothes(" and p.SupplierID = " + supplier).Rows);
            Assert.Equal(1, first.PageInfo.Records);
            Assert.Single(first.ListFinishClothes(" and p.SupplierID = " + supplier).Rows);
            Assert.Equal(2, first.SearchToCheckIn(house, "J7000001", DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1), true).Rows.Count);
        }

        [Fact]
        public void PurchaseReportsExportByConditionMonthAndNonDelivery()
        {
            int supplier = NewSupplier();
            string house = NewHouse();
            Purchase stored = StoredPurchase(house, supplier, null, "J8000001", 5, 5, 10m);
            Purchase waiting = NewPurchase(house, supplier, null, "J8000002", 3, 10m);
            waiting.Pass();
            string bySupplier = " and p.SupplierID = " + supplier;

            Assert.Equal(2, stored.ExportDetail(bySupplier).Rows.Count);
            Assert.Equal(50m, stored.ExportSum(bySupplier + " and p.Status = 2").Rows[0]["金额"]);
            DataTable month = stored.ExportDetailPerMonth(bySupplier, "J800", DateTime.Today, DateTime.Today.AddDays(1));
            Assert.Equal(DateTime.Today.ToString("yyyy-MM"), month.Rows.Cast<DataRow>().Single()["月份"]);
            Assert.Null(stored.ExportDetailPerMonth(bySupplier, "J800", DateTime.Today.AddDays(-9), DateTime.Today.AddDays(-8)));
            Assert.Contains(waiting.PurchaseCode, Col<string>(stored.ExportNonDeliveryDetail(1), "进货单号"));
            Assert.Equal(3, stored.ExportNonDeliverySampleDetail(1, house).Rows.Cast<DataRow>().Single()["未到数量"]);

            int goods;
            decimal sum;
            Assert.Equal(2, stored.Search(bySupplier, out goods, out sum).Rows.Count);
            Assert.Equal(8, goods);
            Assert.Equal(80m, sum);
        }

        [Fact]
        public void PurchasesAndBacktracksOfAContractAreListedAndGrouped()
        {
            int supplier = NewSupplier();
            string contract = NewContract(supplier, "J9000001", 10m, 10);
            string house = NewHouse();
            DatabaseFixture.Scalar("insert into Product(ProductCode, RootCode, DirCode, ProductName) values('J900000', 'J', 'J9', '衬衫'); insert into Clothes(ClothesCode, ProductCode, Color) values('J9000001', 'J900000', '白')");
            Purchase purchase = StoredPurchase(house, supplier, contract, "J9000001", 6, 6, 10m);
            Backtrack backtrack = NewBacktrack(house, supplier, "J9000001", 2, 0, 0);
            backtrack.UpdateContractCode(backtrack.BacktrackCode, contract);
            backtrack.Confirm();
            backtrack.Auditing();
            List<string> purchases = new List<string> { purchase.PurchaseCode }, backtracks = new List<string> { backtrack.BacktrackCode };

            DataRow line = purchase.GetDetailPurchaseAndBackTrack(purchases, backtracks).Rows[0];
            Assert.Equal(new long[] { 6, 2 }, new[] { line["PurchaseAmount"], line["BacktrackAmount"] }.Select(Convert.ToInt64));
            Assert.Equal(new[] { 60m, -20m }, Col<decimal>(purchase.SearchPurchaseAndBackTrack(supplier, new List<string> { contract }), "Money"));
            Assert.Equal(4L, purchase.GroupPurchaseDetailAndBackTrackDetailBySerial(purchases, backtracks).Rows[0]["Amount"]);
            Assert.Equal("白", purchase.GroupPurchaseDetailAndBackTrackDetailByColor(purchases, backtracks).Rows[0]["Color"]);
            Assert.Equal(1, purchase.SearchPurchase(" and p.PurchaseCode = '" + purchase.PurchaseCode + "'").Rows[0]["BacktrackCount"]);

            Assert.Equal("J9000001", backtrack.GetProductCodeByFanKuContractCode(contract).Tables[0].Rows[0]["ProductCode"]);
            Assert.Equal(10m, backtrack.GetUnitPriceByFankuContractCodeSkuId(contract, "J9000001").Tables[0].Rows[0]["UnitPrice"]);
            Assert.Equal(0.17m, backtrack.GetInTaxRateByFanKuContractCode(contract));
            Assert.False(backtrack.IsRequireRatify(supplier, 60m));
            Assert.True(backtrack.IsRequireRatify(supplier, 61m));

            // 统退: 库房中该供应商的商品全部退回
            Backtrack all = new Backtrack { HouseCode = house, SupplierID = supplier, Maker = "采购" };
            all.Add();
            all.AddBacktrackSyn();
            all.GetDetail();
            Assert.Equal(4, all.DetailTable.Rows.Cast<DataRow>().Single()["Quality"]);
        }

        [Fact]
        public void PurchaseLogAndWholeBatchReturnAfterArrival()
        {
            Purchase purchase = NewPurchase(NewHouse(), NewSupplier(), null, "J1100001", 5, 10m);
            Selnotec.Services.Manufacture.Purchase.DTO.PurchaseBatchDTO batch = new Selnotec.Services.Manufacture.Purchase.DTO.PurchaseBatchDTO { Operator = "质检员", Reason = "整批色差" };
            Assert.False(purchase.CancelPurchaseBatch(batch));
            purchase.Pass();
            purchase.ConfirmArriving(purchase.PurchaseCode, "收货员", "");
            Assert.True(purchase.CancelPurchaseBatch(batch));
            Assert.Equal(Purchase.PurchaseStatus.BatchBacktrack, Viewed(purchase.PurchaseCode).StatusEnum);
            Assert.True(purchase.IsOperatedBy(purchase.PurchaseCode, "整批返厂", "质检员"));

            purchase.WriteLog(new Selnotec.Services.Manufacture.Purchase.PurchaseLog { PurchaseCode = purchase.PurchaseCode, OperationType = "打印", EmployeeName = "库管", Remark = "入库单" });
            Assert.True(purchase.IsOperatedBy(purchase.PurchaseCode, "打印", "库管"));
            Assert.False(purchase.IsOperatedBy(purchase.PurchaseCode, "打印", "质检员"));
        }

        [Fact]
        public void PurchaseDetailLinesAreEditedFoundAndSent()
        {
            string house = NewHouse();
            DatabaseFixture.Scalar("update Storehouse set ParentNo = 'BJ' where HouseCode = '" + house + "'");
            Purchase purchase = NewPurchase(house, NewSupplier(), null, "11200001", 5, 10m);
            PurchaseDetail line = new PurchaseDetail { PurchaseCode = purchase.PurchaseCode, ProductCode = "11200001", Amount = 6, UnitPrice = 11m, TaxRate = 0.13m };
            line.Edit();
            Assert.Equal("Quality number can't be zero", Assert.Throws<Exception>(() => line.UpdateQuality()).Message);
            DataRow row = line.ListByCondition("11200001", 0, "衬", true, DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1), house).Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { 6, 11m, 0.13m }, new[] { row["Amount"], row["UnitPrice"], row["TaxRate"] });
            Assert.Null(line.ListByCondition("11200001", 99, "", false, DateTime.Now, DateTime.Now, house));
            Assert.Single(line.GetPurchasesByProductCode("11200001", "BJ").Rows);
            Assert.Null(line.GetPurchasesByProductCode("11200001", "SH"));
            string barcode = (string)DatabaseFixture.Scalar("select ClothesBarCode('11200001')");
            Assert.Single(line.GetPurchasesByProductBarCode(barcode, "").Rows);

            // 按编辑后的表格: 改一行, 加一行, 再删去它
            purchase.GetDetail();
            DataTable grid = purchase.DetailTable;
            grid.Rows[0]["Amount"] = 7;
            DataRow added = grid.NewRow();
            added["ProductCode"] = "11200002";
            added["Amount"] = 2;
            added["UnitPrice"] = added["TaxRate"] = 0m;
            grid.Rows.Add(added);
            purchase.UpdatePurchaseDetail(grid);
            Assert.Equal(9, purchase.GetPurchaseDetailAmount(purchase.PurchaseCode));
            purchase.GetDetail();
            purchase.DetailTable.AcceptChanges();
            purchase.DetailTable.Rows[1].Delete();
            purchase.UpdatePurchaseDetail(purchase.DetailTable);
            Assert.Equal(7, purchase.GetPurchaseDetailAmount(purchase.PurchaseCode));

            StoredPurchase(house, purchase.SupplierID, null, "11200003", 1, 1, 10m);
            DataSet sent = line.SendPurchaseDetail(DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1));
            Assert.Contains("11200003", Col<string>(sent.Tables[0], "ProductCode"));
            Assert.Null(line.SendPurchaseDetail(DateTime.Now.AddDays(-9), DateTime.Now.AddDays(-8)));
        }

        /// <summary>
        /// 订单 (属订单一块, 在此直接写入), 可带一笔礼品卡支付
        /// </summary>
        private static long NewOrder(decimal price, decimal giftCardPaid = 0m, int userId = 0)
        {
            long formCode = Convert.ToInt64(DatabaseFixture.Scalar(string.Format("insert into OrderForm(FormCode, UserID, Price) select coalesce(max(FormCode), 900000000) + 1, {0}, {1} from OrderForm returning FormCode",
                userId, price.ToString(System.Globalization.CultureInfo.InvariantCulture))));
            if (giftCardPaid > 0)
            {
                DatabaseFixture.Scalar(string.Format("insert into OrderPayment(FormCode, PaymentTypeID, PaymentSum) values({0}, '21', {1})", formCode, giftCardPaid.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            }
            return formCode;
        }

        private static ReturnInVoucher NewVoucher(ReturnInVoucher.ReturnInVoucherType type, long order, string house, decimal productSum, decimal returnMoney)
        {
            return new ReturnInVoucher { VoucherType = type, OrderCode = order, HouseCode = house, NoticeCode = Unique("TZ"), ProductSum = productSum, TotalSum = productSum + 10m, Freight = 10m,
                ReturnMoney = returnMoney, Inputer = "客服01", InputerName = "张三", ReasonID = "101", Remark = "尺码不合" };
        }

        private static ReturnBatchHead NewBatch(ReturnBatch batches, string house, long order, params string[] parcels)
        {
            ReturnBatchHead head = new ReturnBatchHead { BatchNo = batches.GetSerialNumber(ReturnInVoucher.ReturnInVoucherType.RChange, house), HouseCode = house, ParcelCount = parcels.Length };
            Assert.True(batches.EditHead(1, head));
            foreach (string parcel in parcels)
            {
                Assert.True(batches.EditDetail(1, new ReturnBatchDetail { BatchNo = head.BatchNo, ParcelNo = parcel, FormCode = order, ExpressCompanyID = 7, ProductAmount = 1 }));
            }
            return head;
        }

        [Fact]
        public void ReturnBatchHoldsParcelsAndIsQueriedExportedAndLogged()
        {
            string house = NewHouse();
            long order = NewOrder(100m);
            DatabaseFixture.Scalar(string.Format("insert into OrderDetail(FormCode, ProductCode, ProductName, OrderAmount, SellPrice) values({0}, 'R2000001', '衬衫', 2, 20)", order));
            ReturnBatch batches = new ReturnBatch();
            ReturnBatchHead head = NewBatch(batches, house, order, "P001", "P002");
            Assert.StartsWith("PT" + house, head.BatchNo);
            Assert.False(batches.EditDetail(2, new ReturnBatchDetail { BatchNo = head.BatchNo, ParcelNo = "P003", FormCode = order }));
            head.Remark = "两件";
            Assert.True(batches.EditHead(1, head));
            Assert.False(batches.EditHead(2, head));

            Assert.Equal(new[] { "P001", "P002" }, Col<string>(batches.QueryBatchInfoByBatchNo(1, head.BatchNo), "ParcelNo"));
            Assert.Empty(batches.QueryBatchInfoByBatchNo(2, head.BatchNo).Rows);
            using (Unit())
            {
                Assert.Equal(2, batches.QueryBatchInfoByBatchNoWithUnitWork(1, head.BatchNo).Rows.Count);
            }
            using (System.Data.SqlClient.SqlDataReader reader = batches.GetReaderByBatchNo(1, head.BatchNo))
            {
                Assert.True(reader.Read());
                Assert.Equal("两件", reader["Remark"]);
            }
            using (System.Data.SqlClient.SqlDataReader reader = batches.ExportByBatchNo(1, head.BatchNo))
            {
                Assert.True(reader.Read());
                Assert.Equal("P001", reader["包裹号"]);
            }
            Assert.Equal(2L, batches.ListEveryProduct(order).Rows.Cast<DataRow>().Single()["OrderAmount"]);
            batches.AddLog(new ReturnBatchInHouseLog { BatchNo = head.BatchNo, ProductCode = "R2000001", Amount = 1, HandleType = "上架" }, "库管");
            Assert.Equal(1L, DatabaseFixture.Scalar("select count(*) from ReturnBatchInHouseLog where BatchNo = '" + head.BatchNo + "' and Oper = '库管'"));
        }
    }
}
