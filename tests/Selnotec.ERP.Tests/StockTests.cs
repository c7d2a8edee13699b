using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Selnotec.ERP.BLL;
using Selnotec.ERP.BLL.Stock;
using Selnotec.ERP.BLL.Stock.Voucher;
using Selnotec.ERP.Model.Stock.Voucher;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using RedeployData = Selnotec.ERP.DAL.Stock.Voucher.Redeploy;
using Xunit;

namespace Selnotec.ERP.Tests
{
    [Collection("db")]
    public class StockTests
    {
        private static readonly Random mRandom = new Random();

        private static string Unique(string prefix)
        {
            lock (mRandom)
            {
                return prefix + mRandom.Next(100000, 999999);
            }
        }

        private static List<string> Column(DataTable table, string name)
        {
            return table.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[name])).ToList();
        }

        [Fact]
        public void StorehouseIsAddedEditedViewedAndDeleted()
        {
            string code = Unique("H").Substring(0, 5);
            Storehouse house = new Storehouse { HouseCode = code, ParentNo = "0100", HouseType = 1, HouseName = "测试库", Address = "北京", Manager = "张三" };
            Assert.True(house.Add());
            Assert.False(house.Add());
            house.HouseName = "测试零库";
            house.Phone = "010-1234";
            house.Edit();

            Storehouse read = new Storehouse { HouseCode = code };
            read.View();
            Assert.Equal("测试零库", read.HouseName);
            Assert.Equal("010-1234", read.Phone);
            Assert.Equal((byte)1, read.HouseType);
            Assert.Equal("0100", read.ParentNo);
            Assert.False(read.IsCancelled);
            Assert.Contains(code, Column(read.ListAll().Tables[0], "HouseCode"));

            Assert.True(read.Delete(code));
            Assert.False(read.Delete(code));
            Assert.DoesNotContain(code, Column(read.ListValid(), "HouseCode"));
        }

        [Fact]
        public void StorehouseListsHousesByTypeAndThoseAnEmployeeManages()
        {
            Storehouse houses = new Storehouse();
            List<string> big = Column(houses.ListBig(), "HouseCode");
            Assert.Subset(new HashSet<string>(big), new HashSet<string> { "0100", "0200", "0300" });
            Assert.DoesNotContain("0101", big);
            Assert.Contains("0101", Column(houses.ListSmall(), "HouseCode"));
            Assert.Contains("0201", Column(houses.ListSmallNew(), "HouseCode"));
            Assert.Contains("0102", Column(houses.ListLow(), "HouseCode"));
            List<string> bigAndLow = Column(houses.ListByType(new[] { Storehouse.EnumHouseType.big, Storehouse.EnumHouseType.low }), "HouseCode");
            Assert.Contains("0102", bigAndLow);
            Assert.DoesNotContain("0101", bigAndLow);
            Assert.Equal("0200", Storehouse.GetRelBigNo("0201"));
            Assert.Equal("0301", Storehouse.GetRelSmallNo("0300"));
            Assert.Equal("0102", Storehouse.GetRelLowHouse("0101"));

            string employee = Unique("E");
            DatabaseFixture.Scalar("insert into StorehouseManager(EmployeeNo, HouseCode) values ('" + employee + "', '0100'), ('" + employee + "', '0101'), ('" + employee + "', '0104')");
            Assert.Equal(new[] { "0100", "0101", "0104" }, Column(houses.GetManageHouses(employee), "HouseCode").ToArray());
            Assert.Equal(new[] { "0100", "0104" }, Column(houses.GetManageByType(employee, Storehouse.EnumHouseType.small), "HouseCode").ToArray());
            Assert.Equal(new[] { "0101" }, Column(houses.GetManageByCode(employee, "0101"), "HouseCode").ToArray());
            Assert.Equal(new[] { "0100", "0104" }, Column(houses.GetManageHousesSample(employee, "0100"), "HouseCode").ToArray());
        }

        [Fact]
        public void VoucherSerialNumberGivesANewNumberEachCall()
        {
            string prefix = Unique("V").Substring(0, 6);
            string first = VoucherSerialNumber.Get(prefix, "0100");
            string second = VoucherSerialNumber.Get(prefix, "0100");
            Assert.Equal(prefix + "0100" + DateTime.Today.ToString("yyMMdd") + "0001", first);
            Assert.Equal(prefix + "0100" + DateTime.Today.ToString("yyMMdd") + "0002", second);
            Assert.EndsWith("0001", VoucherSerialNumber.Get(prefix, "0200"));
        }

        [Fact]
        public void PickingExceptionIsAddedQueriedAndHandled()
        {
            long formCode = mRandom.Next(1000000, 9999999);
            PickingException picking = new PickingException();
            picking.addPickingException(formCode, "P-PE-1", "缺货", "picker", "picker");
            picking.addPickingException(formCode, "P-PE-2", "缺货", "picker", null);
            DataTable open = picking.queryPickingExceptionByCondition(" and FormCode = " + formCode + " and not IsHandled");
            Assert.Equal(new[] { "P-PE-1", "P-PE-2" }, Column(open, "ProductCode").ToArray());

            picking.setPickingExceptionHandled(formCode, "leader");
            Assert.Empty(picking.queryPickingExceptionByCondition(" and FormCode = " + formCode + " and not IsHandled").Rows);
            Assert.Equal("leader", picking.queryPickingExceptionByCondition(" and FormCode = " + formCode).Rows[0]["HandlerUserID"]);
        }

        [Fact]
        public void ReturnNotSelnotecProductIsAddedListedAndDeleted()
        {
            string returnsId = Unique("R");
            long orderId = mRandom.Next(1000000, 9999999);
            ReturnNotSelnotecProduct returns = new ReturnNotSelnotecProduct();
            Assert.True(returns.AddProducts(returnsId, orderId, 1, "OTHER-1", "别家T恤", 2, "oper", "A1", "0100"));
            Assert.True(returns.AddProducts(returnsId, orderId, 1, "OTHER-2", "别家裤子", 1, "oper", "A1", "0100"));
            DataTable byReturns = returns.GetProductsByReturnsId(returnsId);
            Assert.Equal(new[] { "OTHER-1", "OTHER-2" }, Column(byReturns, "ProductCode").ToArray());
            Assert.Equal(2, returns.GetProductsByFormCode(orderId).Rows.Count);
            Assert.Contains("OTHER-1", Column(returns.GetProductCodes(), "ProductCode"));

            Assert.True(returns.DelById(Convert.ToInt64(byReturns.Rows[0]["ID"])));
            Assert.Equal(new[] { "OTHER-2" }, Column(returns.GetProductsByReturnsId(returnsId), "ProductCode").ToArray());
        }

        private static string[] Locations(string district, int count)
        {
            string prefix = Unique("L");
            string[] codes = new string[count];
            for (int i = 0; i < count; i++)
            {
                codes[i] = prefix + "-" + i;
                DatabaseFixture.Scalar("insert into Location(LocationNo, HouseCode, DistrictCode, BelongTo, LocationType) values ('" + codes[i] + "', '" + district + "00', '" + district + "', 'A区', " + (i % 2) + ")");
            }
            return codes;
        }

        [Fact]
        public void LocationMovesStockAndLogsIt()
        {
            string[] loc = Locations("01", 2);
            string product = Unique("P");
            DatabaseFixture.Scalar("insert into LocationStorage(LocationNo, ProductCode, Amount) values ('" + loc[0] + "', '" + product + "', 10)");
            Location location = new Location();
            Assert.Equal(Location.LocationMoveEnum.NotExcuted, location.LocationMove(false, product, loc[1], loc[0], 4, "mover"));
            Assert.Equal(10, location.GetAmountByLocationAndProduct(loc[0], product));
            Assert.Equal(Location.LocationMoveEnum.Done, location.LocationMove(true, product, loc[1], loc[0], 4, "mover"));
            Assert.Equal(6, location.GetAmountByLocationAndProduct(loc[0], product));
            Assert.Equal(4, location.GetAmountByLocationAndProduct(loc[1], product));
            Assert.Equal(Location.LocationMoveEnum.Done, location.SmallLocationMove(true, product, loc[1], loc[0], "mover"));
            Assert.Equal(0, location.GetAmountByLocationAndProduct(loc[0], product));
            Assert.Equal(new[] { loc[1] }, Column(location.GetLocationDetailByProductAndCity(product, "01"), "LocationNo").ToArray());

            DataTable log = location.GetLocationMoveLogByConditions(" and ProductCode = '" + product + "'");
            Assert.Equal(new[] { "4", "6" }, Column(log, "MoveAmount").ToArray());
            Assert.Equal("10", Convert.ToString(log.Rows[1]["LocationInAmount"]));

            location.SaveLocationMoveLog(product, loc[1], 0, "A区", loc[0], 10, "A区", 10, "clerk", "01");
            Assert.Equal(3, location.GetLocationMoveLogByConditions(" and ProductCode = '" + product + "'").Rows.Count);
        }

        [Fact]
        public void LocationMoveRefusesWhatCannotBeMoved()
        {
            string[] loc = Locations("01", 2);
            string[] other = Locations("02", 1);
            string product = Unique("P");
            DatabaseFixture.Scalar("insert into LocationStorage(LocationNo, ProductCode, Amount) values ('" + loc[0] + "', '" + product + "', 3)");
            Location location = new Location();
            Assert.Equal(Location.LocationMoveEnum.InNotExist, location.LocationMove(true, product, "NOPE", loc[0], 1, "m"));
            Assert.Equal(Location.LocationMoveEnum.OutNotExist, location.LocationMove(true, product, loc[1], "NOPE", 1, "m"));
            Assert.Equal(Location.LocationMoveEnum.OutNoProduct, location.LocationMove(true, product, loc[0], loc[1], 1, "m"));
            Assert.Equal(Location.LocationMoveEnum.OutAmountLessThanMove, location.LocationMove(true, product, loc[1], loc[0], 5, "m"));
            Assert.Equal(Location.LocationMoveEnum.DiffCity, location.LocationMove(true, product, other[0], loc[0], 1, "m"));
            DatabaseFixture.Scalar("update Location set Locked = true where LocationNo = '" + loc[1] + "'");
            Assert.Equal(Location.LocationMoveEnum.CantMove, location.LocationMove(true, product, loc[1], loc[0], 1, "m"));
            Assert.Equal(3, location.GetAmountByLocationAndProduct(loc[0], product));
        }

        [Fact]
        public void LocationFindsEmptyLocationsAndPages()
        {
            string[] loc = Locations("03", 3);
            DatabaseFixture.Scalar("insert into LocationStorage(LocationNo, ProductCode, Amount) values ('" + loc[0] + "', 'P-EMPTY', 2)");
            string mine = " and l.LocationNo like '" + loc[0].Split('-')[0] + "-%'";
            Location location = new Location();
            List<string> empty = new List<string>();
            using (SqlDataReader reader = location.LocationEmptyQuery(0, mine))
            {
                while (reader.Read())
                {
                    empty.Add(reader["LocationNo"].ToString());
                }
            }
            Assert.Equal(new[] { loc[1], loc[2] }, empty.ToArray());
            using (SqlDataReader reader = location.LocationEmptyQuery(2, mine))
            {
                Assert.True(reader.Read());
                Assert.Equal(loc[1], reader["LocationNo"].ToString());
                Assert.False(reader.Read());
            }

            int records, pages;
            DataSet page = location.LocationPagingByCondition(0, mine, 2, 2, out records, out pages);
            Assert.Equal(3, records);
            Assert.Equal(2, pages);
            Assert.Equal(new[] { loc[2] }, Column(page.Tables[0], "LocationNo").ToArray());
            page = location.LocationPagingByCondition(1, mine, 10, 1, out records, out pages);
            Assert.Equal(1, records);
            Assert.Equal(2, Convert.ToInt32(page.Tables[0].Rows[0]["Amount"]));
        }

        private static readonly DateTime Begin = DateTime.Today.AddDays(-1);
        private static readonly DateTime End = DateTime.Today.AddDays(1);

        /// <summary>
        /// 以其它入库单把正品放进库房
        /// </summary>
        private static void StockIn(string houseCode, string productCode, int amount)
        {
            OtherVoucher ov = new OtherVoucher { HouseCode = houseCode, TypeID = 1, Maker = "tester" };
            ov.Details.Add(new OtherVoucherDetail { ProductCode = productCode, ProductName = "商品" + productCode, Size = "L", Amount = amount, ProductType = 1 });
            OtherForm form = new OtherForm();
            Assert.Equal(OtherForm.ResultEnum.Succ, form.Create(ov));
            form.Aduit(ov.OtherCode, "auditor");
            Assert.Equal(OtherForm.ResultEnum.Succ, form.Execute(ov.OtherCode, "keeper"));
        }

        private static int Quality(string houseCode, string productCode)
        {
            return new Storage { HouseCode = houseCode, ProductCode = productCode }.GetQuality();
        }

        private static int Broken(string houseCode, string productCode)
        {
            Storage storage = new Storage { HouseCode = houseCode, ProductCode = productCode };
            storage.GetQualityAndBroken();
            return storage.Broken;
        }

        [Fact]
        public void OtherFormIsCreatedAuditedExecutedAndSearched()
        {
            string p1 = Unique("P"), p2 = Unique("P");
            OtherForm form = new OtherForm();
            OtherVoucher ov = new OtherVoucher { HouseCode = "0200", TypeID = 1, Maker = "maker", Remark = "盘点入库" };
            ov.Details.Add(new OtherVoucherDetail { ProductCode = p1, ProductName = "T恤", Size = "M", Amount = 5, ProductType = 1 });
            ov.Details.Add(new OtherVoucherDetail { ProductCode = p2, ProductName = "裤子", Size = "L", Amount = 2, ProductType = 2 });
            Assert.Equal(OtherForm.ResultEnum.Succ, form.Create(ov));
            Assert.StartsWith("QT0200", ov.OtherCode);
            Assert.Equal(0, form.View(ov.OtherCode).Status);
            form.Aduit(ov.OtherCode, "auditor");
            Assert.Equal(OtherForm.ResultEnum.Succ, form.Execute(ov.OtherCode, "keeper"));
            OtherVoucher read = form.View(ov.OtherCode);
            Assert.Equal(2, read.Status);
            Assert.Equal("auditor", read.Auditer);
            Assert.Equal("其它入库", read.TypeName);
            Assert.Equal(2, read.Details.Count);
            Assert.Equal(5, Quality("0200", p1));
            Assert.Equal(2, Broken("0200", p2));

            OtherVoucher outVoucher = new OtherVoucher { HouseCode = "0200", TypeID = 2, Maker = "maker" };
            outVoucher.Details.Add(new OtherVoucherDetail { ProductCode = p1, Amount = 3, ProductType = 1 });
            Assert.Equal(OtherForm.ResultEnum.Succ, form.Create(outVoucher));
            form.Aduit(outVoucher.OtherCode, "auditor");
            Assert.Equal(OtherForm.ResultEnum.Succ, form.Execute(outVoucher.OtherCode, "keeper"));
            Assert.Equal(2, Quality("0200", p1));

            Assert.Equal(new[] { p1, p2 }.OrderBy(c => c).ToArray(), Column(form.GetDetail(ov.OtherCode), "ProductCode").ToArray());
            Assert.Equal("上海整库", form.GetPrintDetail(ov.OtherCode).Rows[0]["HouseName"]);
            form.PageInfo = new Selnotec.ERP.Common.Data.PagingInfo { PageSize = 1, PageNo = 1 };
            DataTable page = form.Paging(" and f.OtherCode in ('" + ov.OtherCode + "', '" + outVoucher.OtherCode + "')");
            Assert.Equal(2, form.PageInfo.Records);
            Assert.Equal(2, form.PageInfo.Pages);
            Assert.Equal(outVoucher.OtherCode, page.Rows[0]["OtherCode"]);
            Assert.Equal(new[] { ov.OtherCode, outVoucher.OtherCode }, Column(form.Search("", "0200", 0, Begin, End, p1, false), "OtherCode").ToArray());
            Assert.Empty(form.Search("", "0200", 0, Begin, End, p1, true).Rows);
            Assert.Equal(2, form.SearchDetail("", "0200", 0, Begin, End, p1).Rows.Count);
            DataRow sum = form.SumDetail("", "0200", 0, Begin, End, p1).Rows[0];
            Assert.Equal(5L, sum["InAmount"]);
            Assert.Equal(3L, sum["OutAmount"]);
            Assert.DoesNotContain("4", Column(form.GetOtherTpyeByHouseCode("0200"), "TypeID"));
            Assert.Contains("4", Column(form.GetOtherTpyeByHouseCode("0104"), "TypeID"));
        }

        [Fact]
        public void OtherFormRefusesWrongVouchers()
        {
            string p = Unique("P");
            StockIn("0300", p, 2);
            OtherForm form = new OtherForm();
            Func<string, int, string, int, OtherForm.ResultEnum> create = (house, type, forOrder, amount) =>
            {
                OtherVoucher v = new OtherVoucher { HouseCode = house, TypeID = type, ForOrder = forOrder, Maker = "m" };
                if (amount != 0)
                {
                    v.Details.Add(new OtherVoucherDetail { ProductCode = amount == 99 ? "NOPE" : p, Amount = amount, ProductType = 1 });
                }
                return form.Create(v);
            };
            Assert.Equal(OtherForm.ResultEnum.HouseCodeError, create("9999", 2, "", 1));
            Assert.Equal(OtherForm.ResultEnum.NoDetail, create("0300", 2, "", 0));
            Assert.Equal(OtherForm.ResultEnum.NoForOrder, create("0300", 3, "", 1));
            Assert.Equal(OtherForm.ResultEnum.AmoutError, create("0300", 2, "", -1));
            Assert.Equal(OtherForm.ResultEnum.ProductCodeError, create("0300", 2, "", 99));
            Assert.Equal(OtherForm.ResultEnum.NoQuality, create("0300", 2, "", 3));
            Assert.Equal(OtherForm.ResultEnum.Succ, create("0300", 3, "负责人", 2));

            OtherVoucher first = new OtherVoucher { HouseCode = "0300", TypeID = 2, Maker = "m" };
            first.Details.Add(new OtherVoucherDetail { ProductCode = p, Amount = 2, ProductType = 1 });
            OtherVoucher second = new OtherVoucher { HouseCode = "0300", TypeID = 2, Maker = "m" };
            second.Details.Add(new OtherVoucherDetail { ProductCode = p, Amount = 1, ProductType = 1 });
            form.Create(first);
            form.Create(second);
            Assert.Equal(OtherForm.ResultEnum.Fail, form.Execute(first.OtherCode, "keeper"));
            form.Aduit(first.OtherCode, "auditor");
            form.Aduit(second.OtherCode, "auditor");
            Assert.Equal(OtherForm.ResultEnum.Succ, form.Execute(first.OtherCode, "keeper"));
            Assert.Equal(OtherForm.ResultEnum.NoQuality, form.Execute(second.OtherCode, "keeper"));
            Assert.Equal(1, form.View(second.OtherCode).Status);
            form.Cancel(second.OtherCode);
            Assert.Equal(-1, form.View(second.OtherCode).Status);
            Assert.Equal(0, Quality("0300", p));
            Assert.Null(form.View(""));
        }

        [Fact]
        public void StockErrorAdjustsStockAndCountsProfitAndLoss()
        {
            string p = Unique("P");
            StockIn("0100", p, 5);
            StockError error = new StockError { HouseCode = "0100", Maker = "checker", ByPeople = "leader", Remark = "月盘" };
            error.Add();
            Assert.StartsWith("TZ0100", error.StockErrorID);
            Assert.True(error.CheckStockErrorIdExist(error.StockErrorID));
            Assert.False(error.CheckStockErrorIdExist("NOPE"));
            Assert.True(error.CheckProductExist("0100", p));
            Assert.False(error.CheckProductExist("0200", p));

            Assert.True(error.AddDetail(p, "T恤", "L", 2, "多出", 1, "盘盈", ""));
            Assert.False(error.AddDetail(p, "T恤", "L", 10, "少了", 2, "盘亏", ""));
            Assert.True(error.AddDetail(p, "T恤", "L", 3, "少了", 2, "盘亏", ""));
            Assert.Equal(4, Quality("0100", p));
            Assert.Equal(2, error.GetDetail().Rows.Count);
            Assert.Equal(2, error.GetCheckProfitCount("'" + error.StockErrorID + "','NOPE'"));
            Assert.Equal(3, error.GetCheckLossCount(error.StockErrorID));

            Assert.Equal(new[] { error.StockErrorID }, Column(error.Search("", Begin, End, "0100", 2, p), "StockErrorID").ToArray());
            Assert.Empty(error.Search("", Begin, End, "0200", 0, p).Rows);
            Assert.Equal(new[] { "1", "2" }, Column(error.SearchDetail(error.StockErrorID, Begin, End, "", 0, ""), "TypeNo").ToArray());
            DataRow sum = error.SumDetail("", Begin, End, "0100", 0, p).Rows[0];
            Assert.Equal(2L, sum["ProfitAmount"]);
            Assert.Equal(3L, sum["LossAmount"]);
        }

        [Fact]
        public void LoanFormLendsGoodsAndTakesThemBack()
        {
            string p = Unique("P");
            StockIn("0101", p, 10);
            LoanForm loan = new LoanForm { FormType = (int)LoanForm.LoanType.borrow, HouseCode = "0101", Borrower = "李四", Maker = "maker", Addressee = "王五", Address = "北京" };
            loan.AddOut();
            Assert.StartsWith("LJ10101", loan.FormCode);
            int forOrder, broken;
            LoanDetail detail = new LoanDetail { FormCode = loan.FormCode, ProductCode = p, ProductName = "T恤", Unit = "件", Size = "L", Amount = 50, Price = 99m };
            Assert.Equal(0, detail.AddOut(out forOrder, out broken));
            Assert.Equal(10, forOrder);
            detail.Amount = 3;
            Assert.Equal(1, detail.AddOut(out forOrder, out broken));
            Assert.Contains(loan.FormCode, Column(loan.GetToPass(), "FormCode"));

            loan.Cashier = "cashier";
            loan.CashierCheck();
            Assert.Contains(loan.FormCode, Column(loan.GetPassed(), "FormCode"));
            Assert.Contains(loan.FormCode, Column(loan.GetPassed("0101"), "FormCode"));
            string errorSku;
            loan.OutStock(loan.FormCode, "keeper", out errorSku);
            Assert.Equal("", errorSku);
            Assert.Equal(7, Quality("0101", p));
            Assert.Contains(loan.FormCode, Column(loan.GetOutStock("0101", Begin, End, true, "李四"), "FormCode"));
            Assert.Contains(loan.FormCode, Column(loan.GetUnback("0101", Begin, End, "李四"), "FormCode"));
            Assert.Equal(3, Convert.ToInt32(loan.GetUnbackDetailWithPos().Rows[0]["UnbackAmount"]));

            LoanForm back = new LoanForm { HouseCode = "0101", Borrower = "李四", Maker = "maker", HouseAdmin = "keeper", RelFormCode = loan.FormCode };
            back.AddIn();
            new LoanDetail { FormCode = back.FormCode, ProductCode = p, ProductName = "T恤", Amount = 3, Broken = 1 }.AddIn();
            new LoanDetail().UpdateLoanDetailReturnBroken(loan.FormCode, p);
            Assert.Equal(9, Quality("0101", p));
            Assert.Equal(1, Broken("0101", p));
            DataRow line = new LoanDetail { FormCode = loan.FormCode }.ListByFormCode().Rows[0];
            Assert.Equal(3, line["ReturnAmount"]);
            Assert.Equal(1, line["ReturnBroken"]);
            loan.View();
            Assert.Equal(3, loan.Status);
            Assert.Equal("cashier", loan.Cashier);
            Assert.Equal("王五", loan.Addressee);
            Assert.DoesNotContain(loan.FormCode, Column(loan.GetUnback("0101", Begin, End, "李四"), "FormCode"));

            DataTable vouchers = loan.GetVoucher(-1, "0101", Begin, End, "李四", p, true);
            Assert.Equal(new[] { loan.FormCode, back.FormCode, "合计" }, Column(vouchers, "FormCode").ToArray());
            Assert.Equal("6", Column(vouchers, "Amount").Last());
            Assert.Equal(2, loan.GetVoucherWithDetail((int)LoanForm.LoanType.borrow, "0101", Begin, End, "", p, true).Rows.Count);
            Assert.Equal("3", Column(loan.GetDetailByVoucher(loan.FormCode, true), "Amount").Last());
            DataRow sum = loan.GetDetailSum((int)LoanForm.LoanType.borrow, "0101", Begin, End, "李四", p).Rows[0];
            Assert.Equal(3L, sum["ReturnAmount"]);
            Assert.Single(loan.GetDetailWithPos().Rows);
            Assert.Equal(new[] { loan.FormCode, back.FormCode }, Column(loan.GetLoanInfo(loan.FormCode, "0101"), "FormCode").ToArray());

            loan.Modify("赵六", "王五", "138", "上海", "200000", loan.FormCode, "改地址");
            loan.View();
            Assert.Equal("赵六", loan.Borrower);
            Assert.Equal("上海", loan.Address);
            Assert.Equal("借用", LoanForm.GetTypeName((int)LoanForm.LoanType.borrow));
            Assert.StartsWith("LJ30101", loan.Generate("3", "0101", 4));
        }

        [Fact]
        public void LoanFormChecksItsRules()
        {
            string p = Unique("P");
            StockIn("0201", p, 2);
            Assert.Equal("HouseCode can't be null", Assert.Throws<Exception>(() => new LoanForm { Borrower = "a" }.AddOut()).Message);
            Assert.Equal("Borrower can't be null", Assert.Throws<Exception>(() => new LoanForm { HouseCode = "0201" }.AddOut2()).Message);
            Assert.Equal("RelFormCode can't be null", Assert.Throws<Exception>(() => new LoanForm { HouseCode = "0201", Borrower = "a" }.AddIn()).Message);

            LoanForm gift = new LoanForm { FormCode = Unique("GIFT"), FormType = (int)LoanForm.LoanType.draw, HouseCode = "0201", Borrower = "市场部", ProductTypeId = 1 };
            gift.AddOut2();
            int forOrder, broken;
            LoanDetail line = new LoanDetail { FormCode = gift.FormCode, ProductCode = p, Amount = 2 };
            Assert.Equal(1, line.AddOut(out forOrder, out broken));
            line.DelOutDetail();
            Assert.Empty(line.ListByFormCode().Rows);
            Assert.Equal(1, line.AddOut(out forOrder, out broken));
            gift.Cashier = "cashier";
            gift.CashierCheck();
            Assert.Contains(gift.FormCode, Column(gift.GetSampleLoan("0201"), "FormCode"));

            LoanForm other = new LoanForm { FormType = (int)LoanForm.LoanType.draw, HouseCode = "0201", Borrower = "b" };
            other.AddOut();
            new LoanDetail { FormCode = other.FormCode, ProductCode = p, Amount = 1 }.AddOut(out forOrder, out broken);
            other.Cashier = "cashier";
            other.CashierCheck();
            string errorSku;
            gift.OutStock(gift.FormCode, "keeper", out errorSku);
            Assert.Equal("", errorSku);
            other.OutStock(other.FormCode, "keeper", out errorSku);
            Assert.Equal(p, errorSku);
            gift.Cancel("boss");
            gift.View();
            Assert.Equal(2, gift.Status);
            other.Cancel("boss");
            other.View();
            Assert.Equal(-1, other.Status);
        }

        private static int OnWay(string houseCode, string productCode)
        {
            Storage storage = new Storage { HouseCode = houseCode, ProductCode = productCode };
            storage.View();
            return storage.OnWay;
        }

        private static Redeploy NewRedeploy(string from, string to, string product, int quality)
        {
            Redeploy rdpl = new Redeploy { FromWhere = from, ToWhere = to, Maker = "maker", ByPeople = "staff", RedeployTime = DateTime.Now, Remark = "补货" };
            rdpl.AddOut();
            rdpl.AddItem(new RedeployDetail { ProductCode = product, ProductName = "T恤", Unit = "件", Size = "L", Quality = quality });
            return rdpl;
        }

        [Fact]
        public void RedeployMovesStockFromHouseToHouse()
        {
            string p = Unique("P");
            StockIn("0100", p, 10);
            Redeploy rdpl = NewRedeploy("0100", "0200", p, 4);
            Assert.StartsWith("DB0100", rdpl.RedeployCode);
            Redeploy read = new Redeploy { RedeployCode = rdpl.RedeployCode };
            read.View();
            Assert.Equal("未确定", read.StatusName);
            Assert.Equal("主动调拨", read.TypeName);
            Assert.Equal("补货", read.Remark);

            rdpl.Manager = "boss";
            rdpl.ManagerAgree();
            Assert.Contains(rdpl.RedeployCode, Column(new Redeploy { Status = RedeployData.RedeployStatus.Pass }.ListByStatus(), "RedeployCode"));
            Assert.Contains(rdpl.RedeployCode, Column(rdpl.GetMoveOut("0100"), "RedeployCode"));
            rdpl.HouseAdmin = "keeper";
            Assert.True(rdpl.StorageAgree());
            Assert.Equal(6, Quality("0100", p));
            Assert.Equal(4, OnWay("0200", p));
            Assert.Contains(rdpl.RedeployCode, Column(rdpl.GetMoveOut(Begin, End, "0100"), "RedeployCode"));
            Assert.Contains(rdpl.RedeployCode, Column(rdpl.GetMoveIn(Begin, End, "0200"), "RedeployCode"));

            Assert.True(rdpl.RedeploySendUpdateExpressNote(rdpl.RedeployCode, "SF123", "sender"));
            Assert.False(rdpl.RedeploySendUpdateExpressNote(rdpl.RedeployCode, "SF123", "sender"));
            Assert.True(rdpl.RedeployReceive(rdpl.RedeployCode, "receiver"));
            rdpl.RedeployDownConfirm(rdpl.RedeployCode, "arranger");
            rdpl.RedeployUpQuantityModify(rdpl.RedeployCode, p, 3, "B-01");
            Assert.Equal(1, Convert.ToInt32(rdpl.RedeployDiffQuery(" and r.RedeployCode = '" + rdpl.RedeployCode + "'").Tables[0].Rows[0]["DiffQuantity"]));
            rdpl.AddIn();
            Assert.Equal(4, Quality("0200", p));
            Assert.Equal(0, OnWay("0200", p));
            read.View();
            Assert.Equal(RedeployData.RedeployStatus.RedeployIn, read.Status);
            Assert.Equal("SF123", read.ExpressNote);
            Assert.Equal("sender", read.SendMan);
            Assert.Equal("5", rdpl.GetStatus(rdpl.RedeployCode));
            Assert.Contains(rdpl.RedeployCode, Column(rdpl.GetMoveIn("0200"), "RedeployCode"));
            Assert.Contains(rdpl.RedeployCode, Column(rdpl.ListByCondition("", "0100", "0200", 1, Begin, End, p, -1, 2).Tables[0], "RedeployCode"));

            rdpl.GetDetailWithStockPos(false);
            DataTable export = rdpl.ExportRedeploy(rdpl, "调拨单");
            Assert.Equal(new[] { "1", "合计" }, Column(export, "序号").ToArray());
            Assert.Equal(4, export.Rows[1]["正品数量"]);
            rdpl.GetDetail();
            Assert.Equal(p, rdpl.Detail.Rows[0]["ProductCode"]);
            Assert.Equal(6, Convert.ToInt32(rdpl.GetDetailWithStorage().Rows[0]["StorageQuality"]));
            Assert.Single(rdpl.ExportRedeployDetail(rdpl.RedeployCode + ",NOPE").Tables[0].Rows);
            Assert.True(rdpl.UpdateRedeployPrintCount(rdpl.RedeployCode, "", RedeployData.Type.Active));
            Assert.False(rdpl.UpdateRedeployPrintCount(rdpl.RedeployCode, "", RedeployData.Type.Batch));
            Assert.Single(rdpl.QueryByCondition(0, " and r.PrintCount = 1 and r.RedeployCode = '" + rdpl.RedeployCode + "'").Tables[0].Rows);
        }

        [Fact]
        public void RedeployChecksItsRules()
        {
            string p = Unique("P");
            StockIn("0300", p, 3);
            Assert.Throws<Exception>(() => new Redeploy { FromWhere = "0300" }.AddOut());
            Assert.Throws<Exception>(() => new Redeploy().AddIn());
            Assert.Throws<Exception>(() => new Redeploy().StorageAgree());
            Assert.Throws<Exception>(() => new Redeploy().AddByPurchase("X", "", 1m, "m"));

            Redeploy rdpl = NewRedeploy("0300", "0100", p, 3);
            Assert.False(rdpl.StorageAgree());
            rdpl.Manager = "boss";
            rdpl.ManagerAgree();
            OtherVoucher take = new OtherVoucher { HouseCode = "0300", TypeID = 2, Maker = "m" };
            take.Details.Add(new OtherVoucherDetail { ProductCode = p, Amount = 2, ProductType = 1 });
            OtherForm form = new OtherForm();
            form.Create(take);
            form.Aduit(take.OtherCode, "a");
            form.Execute(take.OtherCode, "k");
            Assert.False(rdpl.StorageAgree());
            Assert.Equal(1, Quality("0300", p));

            rdpl.Delete();
            Assert.Equal("取消", Redeploy.GetStatusName(rdpl.GetStatus(rdpl.RedeployCode)));
            Assert.DoesNotContain(rdpl.RedeployCode, Column(rdpl.ListByCondition(rdpl.RedeployCode, "", "", 0, Begin, End, "", -1, 0).Tables[0], "RedeployCode"));
            Assert.Contains(rdpl.RedeployCode, Column(rdpl.ListByConditionAll(rdpl.RedeployCode, "", "", 0, Begin, End, "", -1, 0).Tables[0], "RedeployCode"));

            Redeploy other = NewRedeploy("0300", "0200", p, 1);
            Assert.True(other.RedeployDetailDelete(1, other.RedeployCode, "录错", "boss"));
            other.GetDetail();
            Assert.Empty(other.Detail.Rows);
            Assert.True(other.RedeployDetailDelete(0, other.RedeployCode, "不调了", "boss"));
            Assert.False(other.RedeployDetailDelete(0, other.RedeployCode, "不调了", "boss"));

            Redeploy missing = new Redeploy { RedeployCode = "NOPE" };
            missing.View();
            Assert.Equal("", missing.RedeployCode);

            DataTable lines = new DataTable();
            lines.Columns.Add("Quality");
            lines.Columns.Add("QualityBig");
            lines.Columns.Add("ProductCode");
            lines.Columns.Add("LocationNo");
            lines.Rows.Add("1", "2", "A", "L1");
            Assert.Null(rdpl.ValidateRedeployDetail(lines));
            lines.Rows.Add("3", "2", "B", "L2");
            Assert.Equal("B,L2", rdpl.ValidateRedeployDetail(lines));
            Assert.Equal("0201", rdpl.JudgeHouseCode(4, 2));
            Assert.Equal("", rdpl.JudgeHouseCode(1, 2));
            Assert.Equal("零库向整库手动调拨", rdpl.GetReasonName(RedeployData.Type.IunitHand));
            Assert.Equal("进货分发", Redeploy.GetTypeName("1"));
        }

        [Fact]
        public void RedeployDetailAddsUpdatesAndListsLines()
        {
            string p = Unique("P");
            StockIn("0200", p, 5);
            Redeploy rdpl = new Redeploy { FromWhere = "0200", ToWhere = "0300", Maker = "maker" };
            int curQuality, curBroken;
            using (IUnitOfWork work = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                rdpl.AddOutByIunitWork();
                Assert.Equal(1, new RedeployDetail { RedeployCode = rdpl.RedeployCode, ProductCode = p, Quality = 2 }.AddByIunitWork(out curQuality, out curBroken));
                work.Complete();
            }
            RedeployDetail detail = new RedeployDetail { RedeployCode = rdpl.RedeployCode, ProductCode = p, ProductName = "T恤", Quality = 9 };
            Assert.Equal(0, detail.Add(out curQuality, out curBroken));
            Assert.Equal(5, curQuality);
            Assert.Equal(0, curBroken);
            int cur;
            Assert.Equal(0, detail.UpdateQuality(rdpl.RedeployCode, p, 6, out cur));
            Assert.Equal(5, cur);
            Assert.Equal(1, detail.UpdateQuality(rdpl.RedeployCode, p, 3, out cur));
            Assert.Equal(0, detail.UpdateBroken(rdpl.RedeployCode, p, 1, out cur));
            DataTable lines = detail.ListByRedeployCodeWithStorage();
            Assert.Equal(3, lines.Rows[0]["Quality"]);
            Assert.Equal(5, lines.Rows[0]["StorageQuality"]);

            StockRedeploy batch = new StockRedeploy { TargetHouse = "0300", Percentage = 0.5m };
            batch.AddItem(detail);
            Assert.Same(detail, batch.DetailList.Single());

            detail.Delete();
            Assert.Empty(detail.ListByRedeployCode().Tables[0].Rows);

            Redeploy rolledBack = new Redeploy { FromWhere = "0200", ToWhere = "0300" };
            using (ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                rolledBack.AddOutByIunitWork();
            }
            Assert.Equal("", rolledBack.GetStatus(rolledBack.RedeployCode));
        }

        [Fact]
        public void RedeployMovesBetweenWholeAndPieceHouses()
        {
            string p1 = Unique("P"), p2 = Unique("P");
            StockIn("0100", p1, 6);
            StockIn("0100", p2, 2);
            Redeploy rdpl = new Redeploy();
            rdpl.RedeployCode = rdpl.GetSerialNumber("ZL", "0100");
            rdpl.DistrictCode = "01";
            rdpl.FromWhere = "0100";
            rdpl.Maker = "maker";
            Assert.True(rdpl.Edit(RedeployData.RedeployEditMode.Add, (int)RedeployData.Type.PalletHand));
            rdpl.View();
            Assert.Equal("0101", rdpl.ToWhere);
            int result;
            Assert.True(rdpl.InsertOneBigToSmall(0, p1, 9, "staff", 1, out result) == false && result == -2);
            Assert.True(rdpl.InsertOneBigToSmall(0, p1, 4, "staff", 1, out result));
            Assert.True(rdpl.InsertOneSmallToBig(1, p2, 1, "staff", "A-01", 0, out result));
            rdpl.Manager = "boss";
            rdpl.ManagerAgree();

            Assert.Single(rdpl.QueryRedeployHeadInfo(RedeployData.RedeployQueryMode.Head, rdpl.RedeployCode, p2, "01", RedeployData.Type.PalletHand, RedeployData.RedeployStatus.Pass).Rows);
            Assert.Empty(rdpl.QueryRedeployHeadInfo(RedeployData.RedeployQueryMode.Head, rdpl.RedeployCode, "", "01", RedeployData.Type.Active, RedeployData.RedeployStatus.Pass).Rows);
            Assert.True(rdpl.RedeployQualityModify(RedeployData.Type.PalletHand, rdpl.RedeployCode, p1, 5, "A-02", "S-01", "keeper", out result));
            Assert.False(rdpl.RedeployQualityModify(RedeployData.Type.Active, rdpl.RedeployCode, p1, 5, "A-02", "S-01", "keeper", out result));
            Assert.Equal(-3, result);
            DataTable auto = rdpl.RedeployAutoExport(rdpl, true, true, "整到零", RedeployData.Type.PalletHand, "01");
            Assert.Equal("零库", rdpl.ToWhere);
            Assert.Equal(new[] { "A-01", "A-02", "" }, Column(auto, "调出货位").ToArray());
            Assert.Equal(6, auto.Rows[2]["正品数量"]);
            Assert.True(new Redeploy().QueryDepeloyByProductAndCity(p1, "0101"));
            Assert.False(new Redeploy().QueryDepeloyByProductAndCity(p1, "0201"));

            Assert.True(rdpl.RedeployStorage(rdpl.RedeployCode, "keeper"));
            Assert.Equal(1, Quality("0100", p1));
            Assert.Equal(5, OnWay("0101", p1));
            rdpl.FromWhere = "0100";
            Assert.False(rdpl.Edit(RedeployData.RedeployEditMode.Modify, (int)RedeployData.Type.PalletHand));
            using (SqlConnection conn = rdpl.GetConnection())
            {
                conn.Open();
                Assert.Equal(ConnectionState.Open, conn.State);
            }
        }

        [Fact]
        public void RedeployIsMadeFromAPurchase()
        {
            string purchase = Unique("PO"), p = Unique("P");
            DatabaseFixture.Scalar("insert into Purchase(PurchaseCode, HouseCode) values ('" + purchase + "', '0100'); " +
                "insert into PurchaseDetail(PurchaseCode, ProductCode, ProductName, Unit, Size, Quality) values ('" + purchase + "', '" + p + "', 'T恤', '件', 'L', 9), ('" + purchase + "', 'P-ONE', '袜子', '双', '', 1)");
            Redeploy rdpl = new Redeploy();
            rdpl.AddByPurchase(purchase, "0300", 0.5m, "maker");
            rdpl.View();
            Assert.Equal("进货分发", Redeploy.GetTypeName(rdpl.RedeployType.ToString()));
            Assert.Equal("0100", rdpl.FromWhere);
            rdpl.GetDetail();
            Assert.Equal(new[] { p }, Column(rdpl.Detail, "ProductCode").ToArray());
            Assert.Equal(4, rdpl.Detail.Rows[0]["Quality"]);
        }

        private static string NewHouse(string city, Storehouse.EnumHouseType type)
        {
            Storehouse house = new Storehouse { HouseCode = Unique(city), HouseType = (byte)type, HouseName = "库" + city };
            Assert.True(house.Add());
            return house.HouseCode;
        }

        private static void Stock(string houseCode, string productCode, int quality, int broken)
        {
            OtherVoucher ov = new OtherVoucher { HouseCode = houseCode, TypeID = 1, Maker = "tester" };
            ov.Details.Add(new OtherVoucherDetail { ProductCode = productCode, ProductName = "商品", Amount = quality, ProductType = 1 });
            if (broken > 0)
            {
                ov.Details.Add(new OtherVoucherDetail { ProductCode = productCode, ProductName = "商品", Amount = broken, ProductType = 2 });
            }
            OtherForm form = new OtherForm();
            Assert.Equal(OtherForm.ResultEnum.Succ, form.Create(ov));
            form.Aduit(ov.OtherCode, "auditor");
            Assert.Equal(OtherForm.ResultEnum.Succ, form.Execute(ov.OtherCode, "keeper"));
        }

        [Fact]
        public void StorageShowsTheStockOfAHouse()
        {
            string house = NewHouse("01", Storehouse.EnumHouseType.big);
            string p = Unique("P");
            Stock(house, p + "-M", 5, 2);
            Stock(house, p + "-L", 1, 0);
            Storage storage = new Storage { HouseCode = house, ProductCode = p + "-M" };
            Assert.True(storage.CheckAndView());
            Assert.Equal(5, storage.Quality);
            Assert.Equal(2, storage.Broken);
            Assert.Equal(5, storage.ForOrder);
            Assert.Equal("商品", storage.ProductName);
            Assert.Equal(5, storage.GetForOrder());
            storage.GetForOrderAndBroken();
            Assert.Equal(2, storage.Broken);

            Assert.Equal(house + ":5", Storage.ForOrderStr(p + "-M"));
            storage.PageInfo = new Selnotec.ERP.Common.Data.PagingInfo { PageSize = 1, PageNo = 2 };
            Assert.Equal(p + "-M", storage.PagingByHouseCode().Rows[0]["ProductCode"]);
            Assert.Equal(2, storage.PageInfo.Pages);
            Assert.Equal(new[] { p + "-M" }, Column(storage.ListBroken(), "ProductCode").ToArray());
            Assert.Equal(2, storage.ListForParticular(p).Tables[0].Rows.Count);
            Assert.Equal(6L, storage.GroupByHouseCode(p).Rows[0]["Quality"]);
            Assert.Equal(7, Storage.GetStatus("Redeploy").Rows.Count);
            Assert.True(storage.ValidateHouseCode(house));
            Assert.False(storage.ValidateHouseCode("NOPE"));

            Storage missing = new Storage { HouseCode = house, ProductCode = "NOPE" };
            Assert.False(missing.CheckAndView());
            missing.View();
            Assert.Equal("", missing.HouseCode);
            Assert.Equal(0, missing.Quality);
            Assert.Throws<Exception>(() => new Storage().ListBroken());
            Assert.Throws<Exception>(() => new Storage { HouseCode = house }.ListForFiliale());
        }

        [Fact]
        public void StorageKeepsPositionsAndLimits()
        {
            string house = NewHouse("02", Storehouse.EnumHouseType.small);
            string p1 = Unique("P"), p2 = Unique("P");
            Storage storage = new Storage { HouseCode = house, ProductCode = p1, QualityPos = "A-01" };
            Assert.Equal(1, storage.AddPos());
            Assert.Equal(-1, new Storage { HouseCode = house, ProductCode = p2, QualityPos = "A-01" }.AddPos());
            Assert.Equal("A-01", new Storage { HouseCode = house, ProductCode = p1 }.GetQualityPos());
            storage.QualityPos = "A-02";
            Assert.True(storage.UpdateQualityPos());
            Assert.False(new Storage { HouseCode = house, ProductCode = "NOPE", QualityPos = "X" }.UpdateQualityPos());
            storage.BrokenPos = "C-01";
            storage.UpdateBrokenPos();
            storage.BrokenPos = "";
            storage.UpdateBrokenPos();
            Assert.Equal("C-01", storage.GetBrokenPos());
            Stock(house, p1, 3, 0);

            storage.LowerLimit = 5;
            storage.BoxCapability = 20;
            Assert.True(storage.UpdateQualityLimit());
            Storage query = new Storage { HouseCode = house, QualityPos = "A-", ProductCode = "" };
            Assert.Equal(new[] { p1 }, Column(query.SelectQualityLimit(0, ""), "ProductCode").ToArray());
            Assert.Single(query.SelectQualityLimit(1, "20").Rows);
            Assert.Null(query.SelectQualityLimit(1, "10"));
            Assert.Single(query.SelectQualityPos("1").Rows);
            Assert.Null(query.SelectQualityPos("0"));
            int records, pages;
            Assert.Single(query.QualityLimitPagingByCondition(" and s.HouseCode = '" + house + "'", 10, 1, out records, out pages).Tables[0].Rows);
            Assert.Equal(1, query.PageInfo.Records);

            storage.QualityPos = "A-02";
            storage.ClearPos();
            Assert.Equal("", storage.GetQualityPos());
        }

        [Fact]
        public void StorageTellsWhatIsOutOfStock()
        {
            string house = NewHouse("03", Storehouse.EnumHouseType.big);
            string sibling = NewHouse("03", Storehouse.EnumHouseType.small);
            string p1 = Unique("P"), p2 = Unique("P");
            Stock(house, p1, 3, 0);
            Stock(sibling, p1, 4, 0);
            int forOrder, oosStatus;
            Assert.False(Storage.IsLocalOOS(p1, house, 3, out forOrder));
            Assert.True(Storage.IsLocalOOS(p1, house, 4, out forOrder));
            Assert.Equal(3, forOrder);
            Assert.True(Storage.APIIsOOS(0, p1, house, 5, out oosStatus, out forOrder));
            Assert.Equal(1, oosStatus);
            Assert.False(Storage.APIIsOOS(1, p1, house, 5, out oosStatus, out forOrder));
            Assert.Equal(7, forOrder);

            DataTable items = new DataTable();
            items.Columns.Add("ProductCode");
            items.Columns.Add("OrderAmount", typeof(int));
            items.Rows.Add(p1, 2);
            Assert.False(Storage.IsOOS(house, items));
            items.Rows.Add(p2, 1);
            Assert.True(Storage.IsOOS(house, items));
            Assert.Equal(new[] { p2 }, Storage.GetOOSList(house, items));
            Assert.Equal(new[] { p1 }, Storage.GetOOSList(house, new Dictionary<string, int> { { p1, 4 }, { p2, 0 } }));

            long lineId = mRandom.Next(1000000, 9999999);
            DatabaseFixture.Scalar("insert into StorageOccupy(HouseCode, ProductCode, OrderID, LineID, Amount) values ('" + house + "', '" + p1 + "', 1, " + lineId + ", 2)");
            Selnotec.ERP.Model.Order.OrderInfo order = new Selnotec.ERP.Model.Order.OrderInfo();
            order.Details.Add(new Selnotec.ERP.Model.Order.OrderDetailInfo { LineId = (int)lineId, ProductCode = p1, OrderAmount = 5 });
            order.Details.Add(new Selnotec.ERP.Model.Order.OrderDetailInfo { LineId = (int)lineId + 1, ProductCode = p1, OrderAmount = 5 });
            Assert.Equal(new[] { p1 }, Storage.GetOOSList(house, order));
            Assert.Equal(2, new Storage().StorageForOrderOccupyQuery(house, p1).Rows[0]["Amount"]);
            Assert.Null(new Storage().StorageForOrderOccupyQuery(house, p2));

            string area = Unique("A");
            DatabaseFixture.Scalar("insert into DirectSendHouse(AreaID, HouseCode, Sort) values ('" + area + "', '" + house + "', 1), ('" + area + "', '" + sibling + "', 2)");
            string target;
            Assert.True(Storage.DirectSendAPI(area, p1 + ";", out target));
            Assert.Equal(house, target);
            Assert.False(Storage.DirectSendAPI(area, p1 + ";" + p2, out target));
        }

        [Fact]
        public void StorageIsPagedAndQueriedByCondition()
        {
            string house = NewHouse("01", Storehouse.EnumHouseType.small);
            string shanghai = NewHouse("02", Storehouse.EnumHouseType.big);
            string p = Unique("P");
            Stock(house, p + "A1", 2, 1);
            Stock(house, p + "B1", 3, 0);
            Stock(shanghai, p + "A1", 4, 0);
            Storage storage = new Storage { PageInfo = new Selnotec.ERP.Common.Data.PagingInfo { PageSize = 10, PageNo = 1 } };
            Assert.Equal(new[] { p + "A1" }, Column(storage.PagingByCondition(house, p, "", new List<string> { p + "A" }, 0).Tables[0], "ProductCode").ToArray());
            Assert.Equal(1, storage.PageInfo.Records);
            Assert.Single(storage.PagingByCondition("", p, "", new List<string>(), 2, 1).Tables[0].Rows);
            Assert.Equal(3, storage.PagingByCondition("", p, "", 1).Tables[0].Rows.Count);
            Assert.Single(storage.QueryByCondition(house, p, "", 2, new List<string> { p }).Tables[0].Rows);
            Assert.Equal(2, storage.QueryByCondition(house, p, "", 0).Tables[0].Rows.Count);

            List<string> codes = new List<string>();
            using (SqlDataReader reader = storage.GetAllStorage(house, p, house + ",0100"))
            {
                while (reader.Read())
                {
                    codes.Add(reader["ProductCode"].ToString());
                }
            }
            Assert.Equal(new[] { p + "A1", p + "B1" }, codes.ToArray());
            Assert.Throws<ArgumentNullException>(() => storage.GetAllStorage("", p, ""));
            using (SqlDataReader reader = storage.GetAllStorage(house, p, "0100"))
            {
                Assert.False(reader.Read());
            }
            Assert.Equal(2, Count(storage.GetAllStorageSmall("01"), p));
            Assert.Equal(1, Count(storage.GetAllStorageBig("02"), p));
            Assert.Equal(0, Count(storage.GetAllStorageBig("01"), p));

            DataRow city = storage.Get3CityStock(p + "A1").Rows[0];
            Assert.Equal(2L, city["Quality01"]);
            Assert.Equal(4L, city["Quality02"]);
            Assert.Equal(0L, city["Quality03"]);
            Assert.Equal(2L, storage.Get3CityStock4WMS(p + "A1").Rows[0]["Quality01"]);
            Assert.Single(new Storage { HouseCode = house, ProductCode = p + "A1" }.ListForFiliale().Tables[0].Rows);
        }

        private static int Count(SqlDataReader reader, string productPrefix)
        {
            int count = 0;
            using (reader)
            {
                while (reader.Read())
                {
                    count += reader["ProductCode"].ToString().StartsWith(productPrefix) ? 1 : 0;
                }
            }
            return count;
        }

        [Fact]
        public void StorageShowsStockOnLocations()
        {
            string house = NewHouse("02", Storehouse.EnumHouseType.big);
            string p = Unique("P");
            DatabaseFixture.Scalar("insert into Location(LocationNo, HouseCode, DistrictCode, BelongTo) values ('" + house + "-1', '" + house + "', '02', '甲区'), ('" + house + "-2', '" + house + "', '02', '乙区'); " +
                "insert into LocationStorage(LocationNo, ProductCode, Amount) values ('" + house + "-1', '" + p + "', 3), ('" + house + "-2', '" + p + "', 0), ('" + house + "-2', 'P-OTHER', 1)");
            Storage storage = new Storage();
            Assert.Equal(new[] { house + "-1" }, Column(storage.LocationStorageQuery(0, p, house), "LocationNo").ToArray());
            Assert.Contains(house + "-1", Column(storage.LocationStorageQuery(1, p, "0200"), "LocationNo"));
            Assert.Single(storage.LocationStorageQueryByLocation(0, house + "-2").Rows);
            Assert.Equal(2, storage.LocationStorageQueryByLocation(1, house + "-2").Rows.Count);

            int records, pages;
            DataSet page = storage.PagingLocationStorageByCondition(house, "整库", "02", "上海", "乙区", 1, 1, out records, out pages);
            Assert.Equal(2, records);
            Assert.Equal(2, pages);
            Assert.Equal("上海", page.Tables[0].Rows[0]["DistrictName"]);
            storage.PagingLocationStorageByCondition(house, "零库", "", "", "", 10, 1, out records, out pages);
            Assert.Equal(0, records);
        }

        [Fact]
        public void StorageCountsTheBoxesOrdersWentOutIn()
        {
            string house = NewHouse("03", Storehouse.EnumHouseType.small);
            DatabaseFixture.Scalar("insert into OrderBoxConsume(OrderID, HouseCode, BoxCode, Amount) values (1, '" + house + "', 'B1', 1), (2, '" + house + "', 'B1', 2), (2, '" + house + "', 'B2', 1)");
            Storage storage = new Storage();
            string begin = DateTime.Today.ToString("yyyy-MM-dd"), end = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
            Assert.Equal("B2", storage.getBoxCode("二号箱"));
            Assert.Equal(3, storage.GetOrderBoxCount(house, begin, end, "B1"));
            Assert.Equal(4, storage.GetOrderBoxCount(house, begin, end, ""));
            DataTable stat = storage.OrderBoxConsumeStat(house, begin, end, "", "B1,B2").Tables[0];
            Assert.Equal(new[] { "B1", "B2" }, Column(stat, "BoxCode").ToArray());
            Assert.Equal(2L, stat.Rows[0]["Orders"]);
            Assert.Single(storage.OrderBoxConsumeStat(house, begin, end, "", "B2").Tables[0].Rows);
            Assert.Equal(0, storage.GetOrderBoxCount(house, end, end, ""));
        }
    }
}
