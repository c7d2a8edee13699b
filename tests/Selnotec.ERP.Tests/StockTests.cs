/*
 * Tests the stock business layer against a shared database: storehouses, voucher serial numbers,
 * picking exceptions, returns of foreign products, locations and moves, other in/out forms,
 * stock-error adjustments, loan forms, redeploys and storage queries. Each test seeds its own rows
 * under random-suffixed codes, either with raw SQL through the database fixture or with the Stock
 * helper, which creates, audits and executes an inbound other-form voucher. The test then drives
 * the business objects and asserts on their results. Within a test the steps run in a fixed order,
 * because later asserts read stock that earlier steps changed. Some tests also expect fixed
 * reference houses such as 0100 to 0300 to already exist.
 */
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
using Selnotec.ERP.Common.Data;
using Selnotec.ERP.Model.Order;
using RStatus = Selnotec.ERP.DAL.Stock.Voucher.Redeploy.RedeployStatus;
using RType = Selnotec.ERP.DAL.Stock.Voucher.Redeploy.Type;
using RMode = Selnotec.ERP.DAL.Stock.Voucher.Redeploy.RedeployQueryMode;
using REdit = Selnotec.ERP.DAL.Stock.Voucher.Redeploy.RedeployEditMode;
using Move = Selnotec.ERP.BLL.Stock.Location.LocationMoveEnum;
using Xunit;

namespace Selnotec.ERP.Tests
{
    /// <summary>
    /// Putting the class in the "db" collection makes xUnit run it serially with any other class in
    /// that collection instead of in parallel.
    /// </summary>
    [Collection("db")]
    public class StockTests
    {
        /// <summary>
        /// One generator is shared by every test and helper; Unique locks on it, since Random is
        /// not thread-safe.
        /// </summary>
        private static readonly Random mRandom = new Random();

        /// <summary>
        /// Makes codes unlikely to clash with earlier runs or other tests on the same database.
        /// </summary>
        private static string Unique(string prefix)
        {
            lock (mRandom)
            {
                // Next's upper bound is exclusive, so the suffix always has six digits;
                // Unique("H") gives "H" plus six digits, seven characters in all.
                return prefix + mRandom.Next(100000, 999999);
            }
        }

        /// <summary>
        /// Projects one column of every row to strings so whole result sets can be compared with
        /// Assert.Equal; Convert.ToString turns a DBNull cell into an empty string.
        /// </summary>
        private static string[] Col(DataTable table, string name)
        {
            return table.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[name])).ToArray();
        }

        /// <summary>
        /// Runs a raw statement through the fixture and ignores its result; used to seed rows that
        /// the business objects expose no way to insert.
        /// </summary>
        private static void Sql(string sql)
        {
            DatabaseFixture.Scalar(sql);
        }

        /// <summary>
        /// Drains the reader into a list of string values for one column, so each reader can be
        /// read only once.
        /// </summary>
        private static string[] Read(SqlDataReader reader, string name)
        {
            List<string> values = new List<string>();
            // The using block disposes the reader even if reading or a cast throws.
            using (reader)
            {
                while (reader.Read())
                {
                    values.Add(reader[name].ToString());
                }
            }
            return values.ToArray();
        }

        [Fact]
        public void StorehouseIsAddedEditedViewedAndDeleted()
        {
            // Takes "H" and the first four digits, a five-character code distinct from the
            // four-character reference houses and the eight-character codes from NewHouse.
            string code = Unique("H").Substring(0, 5);
            Storehouse house = new Storehouse { HouseCode = code, ParentNo = "0100", HouseType = 1, HouseName = "测试库", Address = "北京", Manager = "张三" };
            Assert.True(house.Add());
            // A second Add with the same code must return false, so duplicate house codes are
            // refused.
            Assert.False(house.Add());
            house.HouseName = "测试零库";
            house.Phone = "010-1234";
            house.Edit();

            // A fresh object with only the code set shows View loads every other field from the
            // database.
            Storehouse read = new Storehouse { HouseCode = code };
            read.View();
            Assert.Equal("测试零库", read.HouseName);
            Assert.Equal("010-1234", read.Phone);
            Assert.Equal((byte)1, read.HouseType);
            Assert.Contains(code, Col(read.ListAll().Tables[0], "HouseCode"));

            // The first delete returns true and the repeat returns false, so Delete reports
            // whether a row was affected.
            Assert.True(read.Delete(code));
            Assert.False(read.Delete(code));
            Assert.DoesNotContain(code, Col(read.ListValid(), "HouseCode"));
        }

        [Fact]
        public void StorehouseListsHousesByTypeAndThoseAnEmployeeManages()
        {
            Storehouse houses = new Storehouse();
            // Keeping only four-character codes drops the houses other tests create, so just the
            // reference big houses are compared.
            Assert.Equal(new[] { "0100", "0200", "0300" }, Col(houses.ListBig(), "HouseCode").Where(c => c.Length == 4));
            // Only small houses that both list methods return are compared, again limited to
            // reference codes.
            Assert.Equal(new[] { "0101", "0201", "0301" }, Col(houses.ListSmall(), "HouseCode").Intersect(Col(houses.ListSmallNew(), "HouseCode")).Where(c => c.Length == 4));
            Assert.Equal(new[] { "0102" }, Col(houses.ListLow(), "HouseCode"));
            // The expected order puts big houses before the low house, in the order the type array
            // is passed.
            Assert.Equal(new[] { "0100", "0200", "0300", "0102" }, Col(houses.ListByType(new[] { Storehouse.EnumHouseType.big, Storehouse.EnumHouseType.low }), "HouseCode").Where(c => c.Length == 4));
            // Substring(4) of a four-character code is empty and would throw on a shorter one, so
            // the assert requires GetRelBigNo("0201") to be "0200" and both other calls to return
            // exactly four characters.
            Assert.Equal("0200", Storehouse.GetRelBigNo("0201") + Storehouse.GetRelSmallNo("0200").Substring(4) + Storehouse.GetRelLowHouse("0101").Substring(4));

            string employee = Unique("E");
            // The employee manages one big, one small and one further house; each query below
            // filters this same set.
            Sql("insert into StorehouseManager(EmployeeNo, HouseCode) values ('" + employee + "', '0100'), ('" + employee + "', '0101'), ('" + employee + "', '0104')");
            // Only 0101 comes back for the small type, so 0104 is not counted as a small house.
            Assert.Equal(new[] { "0101" }, Col(houses.GetManageByType(employee, Storehouse.EnumHouseType.small), "HouseCode"));
            Assert.Equal(new[] { "0101" }, Col(houses.GetManageByCode(employee, "0101"), "HouseCode"));
            // This query, given 0100, is expected to return 0100 and 0104 but not the small house
            // 0101.
            Assert.Equal(new[] { "0100", "0104" }, Col(houses.GetManageHousesSample(employee, "0100"), "HouseCode"));
            Assert.Equal(new[] { "0100", "0101", "0104" }, Col(houses.GetManageHouses(employee), "HouseCode"));
            string material = Unique("M");
            // Seeds one cancelled and one active material house (type 3) under the same parent.
            Sql("insert into Storehouse(HouseCode, ParentNo, HouseType, HouseName, IsCancelled) values ('" + material + "', '0100', 3, '辅料库', true), ('" + material + "2', '0100', 3, '辅料库2', false)");
            // Only the active one is expected, so the listing drops cancelled houses.
            Assert.Equal(new[] { material + "2" }, Col(houses.ListByTypeNew(Storehouse.EnumHouseType.material), "HouseCode"));
        }

        [Fact]
        public void VoucherSerialNumberGivesANewNumberEachCall()
        {
            // A six-character prefix keeps this test's counters apart from other runs.
            string prefix = Unique("V").Substring(0, 6);
            // The number is prefix, house code, six digits, then a four-digit counter that starts
            // at 0001.
            Assert.Matches("^" + prefix + "0100[0-9]{6}0001$", VoucherSerialNumber.Get(prefix, "0100"));
            // A second call with the same prefix and house increments the counter to 0002.
            Assert.EndsWith("0002", VoucherSerialNumber.Get(prefix, "0100"));
            // A different house keeps its own counter, so it starts again at 0001.
            Assert.EndsWith("0001", VoucherSerialNumber.Get(prefix, "0200"));
        }

        [Fact]
        public void PickingExceptionIsAddedQueriedAndHandled()
        {
            // A random seven-digit form code isolates this test's exception rows.
            long formCode = mRandom.Next(1000000, 9999999);
            PickingException picking = new PickingException();
            picking.addPickingException(formCode, "P-PE-1", "缺货", "picker", "picker");
            picking.addPickingException(formCode, "P-PE-2", "缺货", "picker", null);
            // The condition is a SQL fragment that starts with " and" and is appended to the
            // query's own where clause.
            Assert.Equal(new[] { "P-PE-1", "P-PE-2" }, Col(picking.queryPickingExceptionByCondition(" and FormCode = " + formCode + " and not IsHandled"), "ProductCode"));
            // Marking the form handled clears every unhandled exception under that form code, as
            // the next assert checks.
            picking.setPickingExceptionHandled(formCode, "leader");
            Assert.Empty(picking.queryPickingExceptionByCondition(" and FormCode = " + formCode + " and not IsHandled").Rows);
            // The handler passed to setPickingExceptionHandled is stored in HandlerUserID.
            Assert.Equal("leader", picking.queryPickingExceptionByCondition(" and FormCode = " + formCode).Rows[0]["HandlerUserID"]);
        }

        [Fact]
        public void ReturnNotSelnotecProductIsAddedListedAndDeleted()
        {
            string returnsId = Unique("R");
            long orderId = mRandom.Next(1000000, 9999999);
            ReturnNotSelnotecProduct returns = new ReturnNotSelnotecProduct();
            Assert.True(returns.AddProducts(returnsId, orderId, 1, "OTHER-1", "别家T恤", 2, "oper", "A1", "0100"));
            returns.AddProducts(returnsId, orderId, 1, "OTHER-2", "别家裤子", 1, "oper", "A1", "0100");
            Assert.Equal(new[] { "OTHER-1", "OTHER-2" }, Col(returns.GetProductsByFormCode(orderId), "ProductCode"));
            Assert.Contains("OTHER-1", Col(returns.GetProductCodes(), "ProductCode"));
            // Deletes the first row found by returns id; the next assert shows it is the OTHER-1
            // line, and the cast expects ID to come back as a long.
            Assert.True(returns.DelById((long)returns.GetProductsByReturnsId(returnsId).Rows[0]["ID"]));
            Assert.Equal(new[] { "OTHER-2" }, Col(returns.GetProductsByReturnsId(returnsId), "ProductCode"));
        }

        /// <summary>
        /// Inserts count locations named prefix-0, prefix-1 and so on in house district+"00";
        /// LocationType alternates 0,1,0 through i % 2. For district "01" and count 2 this gives
        /// two locations in house 0100 with types 0 and 1.
        /// </summary>
        private static string[] Locations(string district, int count)
        {
            string prefix = Unique("L");
            string[] codes = new string[count];
            for (int i = 0; i < count; i++)
            {
                codes[i] = prefix + "-" + i;
                Sql("insert into Location(LocationNo, HouseCode, DistrictCode, BelongTo, LocationType) values ('" + codes[i] + "', '" + district + "00', '" + district + "', 'A区', " + (i % 2) + ")");
            }
            return codes;
        }

        [Fact]
        public void LocationMovesStockAndLogsIt()
        {
            // Both locations are in district 01, so moves between them are in the same city.
            string[] loc = Locations("01", 2);
            string product = Unique("P");
            // Ten units start on the first location.
            Sql("insert into LocationStorage(LocationNo, ProductCode, Amount) values ('" + loc[0] + "', '" + product + "', 10)");
            Location location = new Location();
            // With the first argument false the move is not run, and NotExcuted is returned.
            Assert.Equal(Move.NotExcuted, location.LocationMove(false, product, loc[1], loc[0], 4, "mover"));
            // The arguments go target location first, then source; this moves 4 of the 10 units.
            Assert.Equal(Move.Done, location.LocationMove(true, product, loc[1], loc[0], 4, "mover"));
            Assert.Equal(4, location.GetAmountByLocationAndProduct(loc[1], product));
            // SmallLocationMove takes no amount and moves everything left at the source, here the
            // remaining 6.
            Assert.Equal(Move.Done, location.SmallLocationMove(true, product, loc[1], loc[0], "mover"));
            Assert.Equal(0, location.GetAmountByLocationAndProduct(loc[0], product));
            Assert.Equal(new[] { loc[1] }, Col(location.GetLocationDetailByProductAndCity(product, "01"), "LocationNo"));

            // The log holds one row per move, 4 and then 6, which confirms the second move took
            // the whole remainder.
            Assert.Equal(new[] { "4", "6" }, Col(location.GetLocationMoveLogByConditions(" and ProductCode = '" + product + "'"), "MoveAmount"));
            // A log row written directly adds a third entry beside the two from the moves.
            location.SaveLocationMoveLog(product, loc[1], 0, "A区", loc[0], 10, "A区", 10, "clerk", "01");
            Assert.Equal(3, location.GetLocationMoveLogByConditions(" and ProductCode = '" + product + "'").Rows.Count);
        }

        [Fact]
        public void LocationMoveRefusesWhatCannotBeMoved()
        {
            string[] loc = Locations("01", 2);
            // A location in district 02 gives a destination in another city.
            string[] other = Locations("02", 1);
            string product = Unique("P");
            Sql("insert into LocationStorage(LocationNo, ProductCode, Amount) values ('" + loc[0] + "', '" + product + "', 3)");
            Location location = new Location();
            // Binds the product, the confirm flag and the operator so each call below varies only
            // target, source and amount.
            Func<string, string, int, Move> move = (into, from, amount) => location.LocationMove(true, product, into, from, amount, "m");
            // Each call breaks one rule and expects its own result: missing target, missing
            // source, a source without the product, and 5 asked for where only 3 exist.
            Assert.Equal(Move.InNotExist, move("NOPE", loc[0], 1));
            Assert.Equal(Move.OutNotExist, move(loc[1], "NOPE", 1));
            Assert.Equal(Move.OutNoProduct, move(loc[0], loc[1], 1));
            Assert.Equal(Move.OutAmountLessThanMove, move(loc[1], loc[0], 5));
            Assert.Equal(Move.DiffCity, move(other[0], loc[0], 1));
            // Locking the destination makes an otherwise valid move return CantMove.
            Sql("update Location set Locked = true where LocationNo = '" + loc[1] + "'");
            Assert.Equal(Move.CantMove, move(loc[1], loc[0], 1));
            // None of the refused moves changed stock; the source still holds all 3 units.
            Assert.Equal(3, location.GetAmountByLocationAndProduct(loc[0], product));
        }

        [Fact]
        public void LocationFindsEmptyLocationsAndPages()
        {
            // Three locations in district 03, with types 0, 1 and 0.
            string[] loc = Locations("03", 3);
            Sql("insert into LocationStorage(LocationNo, ProductCode, Amount) values ('" + loc[0] + "', 'P-EMPTY', 2)");
            // Cuts "L123456-0" at the dash to get "L123456", so the like filter on alias l matches
            // only this test's three locations.
            string mine = " and l.LocationNo like '" + loc[0].Split('-')[0] + "-%'";
            Location location = new Location();
            // Mode 0 returns the two locations with no stock and leaves out the stocked first one.
            Assert.Equal(new[] { loc[1], loc[2] }, Read(location.LocationEmptyQuery(0, mine), "LocationNo"));
            // Mode 2 returns only loc[1], the empty location whose LocationType is 1.
            Assert.Equal(new[] { loc[1] }, Read(location.LocationEmptyQuery(2, mine), "LocationNo"));

            int records, pages;
            // With three matching rows and two per page, records is 3, pages is 2 (3 / 2 rounded
            // up) and page 2 holds only the third location.
            DataSet page = location.LocationPagingByCondition(0, mine, 2, 2, out records, out pages);
            Assert.Equal(3, records);
            Assert.Equal(2, pages);
            Assert.Equal(new[] { loc[2] }, Col(page.Tables[0], "LocationNo"));
            // Mode 1 matches only the stocked location, and its row carries the amount of 2 seeded
            // above.
            page = location.LocationPagingByCondition(1, mine, 10, 1, out records, out pages);
            Assert.Equal(1, records);
            Assert.Equal(2, Convert.ToInt32(page.Tables[0].Rows[0]["Amount"]));
        }

        /// <summary>
        /// Yesterday to two days ahead brackets anything the tests create today; both are fixed
        /// when the class initializes.
        /// </summary>
        private static readonly DateTime Begin = DateTime.Today.AddDays(-1);
        private static readonly DateTime End = DateTime.Today.AddDays(2);

        /// <summary>
        /// Reads the stock count for one house and product; the asserts below treat it as the
        /// saleable count.
        /// </summary>
        private static int Quality(string houseCode, string productCode)
        {
            return new Storage { HouseCode = houseCode, ProductCode = productCode }.GetQuality();
        }

        /// <summary>
        /// GetQualityAndBroken fills the Broken property, which is read after the call.
        /// </summary>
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
            // Type 1 is an inbound voucher; the added line has ProductType 2, and the next asserts
            // show type 2 lines land in broken stock.
            OtherVoucher ov = Voucher("0200", 1, p1, 5, 1);
            ov.Details.Add(new OtherVoucherDetail { ProductCode = p2, ProductName = "裤子", Size = "L", Amount = 2, ProductType = 2 });
            Assert.Equal(OtherForm.ResultEnum.Succ, form.Create(ov));
            // The generated code is "QT" followed by the house code.
            Assert.StartsWith("QT0200", ov.OtherCode);
            form.Aduit(ov.OtherCode, "auditor");
            // The voucher executes only after the audit.
            Assert.Equal(OtherForm.ResultEnum.Succ, form.Execute(ov.OtherCode, "keeper"));
            Assert.Equal("其它入库2", form.View(ov.OtherCode).TypeName + form.View(ov.OtherCode).Status);
            // After execution p1 has 5 good units and p2 has 2 broken ones.
            Assert.Equal(new[] { 5, 2 }, new[] { Quality("0200", p1), Broken("0200", p2) });

            OtherVoucher outVoucher = Voucher("0200", 2, p1, 3, 1);
            // An outbound type 2 voucher for 3 units leaves 5 - 3 = 2.
            Assert.Equal(OtherForm.ResultEnum.Succ, Run(outVoucher));
            Assert.Equal(2, Quality("0200", p1));

            // Detail rows come back ordered by product code, so the expected array is sorted to
            // match.
            Assert.Equal(new[] { p1, p2 }.OrderBy(c => c).ToArray(), Col(form.GetDetail(ov.OtherCode), "ProductCode"));
            Assert.Equal("上海整库", form.GetPrintDetail(ov.OtherCode).Rows[0]["HouseName"]);
            // One row per page with two matching forms gives 2 pages; page 1 holds the
            // later-created outbound voucher.
            form.PageInfo = new PagingInfo { PageSize = 1, PageNo = 1 };
            DataTable page = form.Paging(" and f.OtherCode in ('" + ov.OtherCode + "', '" + outVoucher.OtherCode + "')");
            Assert.Equal(2, form.PageInfo.Pages);
            Assert.Equal(outVoucher.OtherCode, page.Rows[0]["OtherCode"]);
            // Search with the last argument false returns both forms; with true it returns none of
            // them.
            Assert.Equal(new[] { ov.OtherCode, outVoucher.OtherCode }, Col(form.Search("", "0200", 0, Begin, End, p1, false), "OtherCode"));
            Assert.Empty(form.Search("", "0200", 0, Begin, End, p1, true).Rows);
            // Filtered to p1 there is one line on each form, the inbound 5 and the outbound 3.
            Assert.Equal(2, form.SearchDetail("", "0200", 0, Begin, End, p1).Rows.Count);
            DataRow sum = form.SumDetail("", "0200", 0, Begin, End, p1).Rows[0];
            // The sums come back as long values: 5 in and 3 out.
            Assert.Equal(new object[] { 5L, 3L }, new[] { sum["InAmount"], sum["OutAmount"] });
            // Voucher type 4 is offered for house 0104 but not for 0200.
            Assert.DoesNotContain("4", Col(form.GetOtherTpyeByHouseCode("0200"), "TypeID"));
            Assert.Contains("4", Col(form.GetOtherTpyeByHouseCode("0104"), "TypeID"));
        }

        [Fact]
        public void OtherFormRefusesWrongVouchers()
        {
            string p = Unique("P");
            // The house starts with 2 good units; each refusal below is checked against that.
            Stock("0300", p, 2, 0);
            OtherForm form = new OtherForm();
            // Each voucher breaks one rule and expects its own code: unknown house, no lines, type
            // 3 without ForOrder, a negative amount, an unknown product, and 3 asked out of 2.
            Assert.Equal(OtherForm.ResultEnum.HouseCodeError, form.Create(Voucher("9999", 2, p, 1, 1)));
            Assert.Equal(OtherForm.ResultEnum.NoDetail, form.Create(new OtherVoucher { HouseCode = "0300", TypeID = 2 }));
            Assert.Equal(OtherForm.ResultEnum.NoForOrder, form.Create(Voucher("0300", 3, p, 1, 1)));
            Assert.Equal(OtherForm.ResultEnum.AmoutError, form.Create(Voucher("0300", 2, p, -1, 1)));
            Assert.Equal(OtherForm.ResultEnum.ProductCodeError, form.Create(Voucher("0300", 2, "NOPE", 1, 1)));
            Assert.Equal(OtherForm.ResultEnum.NoQuality, form.Create(Voucher("0300", 2, p, 3, 1)));
            // The same type 3 voucher succeeds once ForOrder is set.
            OtherVoucher broken = Voucher("0300", 3, p, 2, 1);
            broken.ForOrder = "负责人";
            Assert.Equal(OtherForm.ResultEnum.Succ, form.Create(broken));

            // Both outbound vouchers are created, since each alone fits the 2 units on hand; only
            // the second execution finds the stock used.
            OtherVoucher first = Voucher("0300", 2, p, 2, 1), second = Voucher("0300", 2, p, 1, 1);
            form.Create(first);
            form.Create(second);
            // Executing before the audit returns Fail, which is why Run always audits first.
            Assert.Equal(OtherForm.ResultEnum.Fail, form.Execute(first.OtherCode, "keeper"));
            form.Aduit(first.OtherCode, "auditor");
            form.Aduit(second.OtherCode, "auditor");
            Assert.Equal(OtherForm.ResultEnum.Succ, form.Execute(first.OtherCode, "keeper"));
            // The first execution took both units, so the second finds no stock at execution time
            // even though its creation passed.
            Assert.Equal(OtherForm.ResultEnum.NoQuality, form.Execute(second.OtherCode, "keeper"));
            form.Cancel(second.OtherCode);
            // A cancelled form has status -1.
            Assert.Equal(-1, form.View(second.OtherCode).Status);
            // Stock is 0 after the first outbound run, so the type 3 voucher created above never
            // moved any units.
            Assert.Equal(0, Quality("0300", p));
            // An empty code returns null rather than an empty form.
            Assert.Null(form.View(""));
        }

        [Fact]
        public void StockErrorAdjustsStockAndCountsProfitAndLoss()
        {
            string p = Unique("P");
            // Five units on hand before the check.
            Stock("0100", p, 5, 0);
            StockError error = new StockError { HouseCode = "0100", Maker = "checker", ByPeople = "leader", Remark = "月盘" };
            error.Add();
            // The generated id is "TZ" followed by the house code.
            Assert.StartsWith("TZ0100", error.StockErrorID);
            Assert.True(error.CheckStockErrorIdExist(error.StockErrorID) && !error.CheckStockErrorIdExist("NOPE"));
            Assert.True(error.CheckProductExist("0100", p) && !error.CheckProductExist("0200", p));

            // A type 1 line adds 2 to stock (5 to 7) and is counted as profit.
            Assert.True(error.AddDetail(p, "T恤", "L", 2, "多出", 1, "盘盈", ""));
            // A type 2 line for 10 is refused because it is more than the 7 on hand.
            Assert.False(error.AddDetail(p, "T恤", "L", 10, "少了", 2, "盘亏", ""));
            Assert.True(error.AddDetail(p, "T恤", "L", 3, "少了", 2, "盘亏", ""));
            // Stock ends at 5 + 2 - 3 = 4.
            Assert.Equal(4, Quality("0100", p));
            // This count takes a list of quoted, comma-separated ids; the unknown id adds nothing.
            Assert.Equal(2, error.GetCheckProfitCount("'" + error.StockErrorID + "','NOPE'"));
            Assert.Equal(3, error.GetCheckLossCount(error.StockErrorID));

            Assert.Equal(new[] { error.StockErrorID }, Col(error.Search("", Begin, End, "0100", 2, p), "StockErrorID"));
            // SearchDetail returns both lines, profit (type 1) before loss (type 2).
            Assert.Equal(new[] { "1", "2" }, Col(error.SearchDetail(error.StockErrorID, Begin, End, "", 0, ""), "TypeNo"));
            DataRow sum = error.SumDetail("", Begin, End, "0100", 0, p).Rows[0];
            // The sum columns come back as long values.
            Assert.Equal(2L, sum["ProfitAmount"]);
            Assert.Equal(3L, sum["LossAmount"]);
        }

        [Fact]
        public void LoanFormLendsGoodsAndTakesThemBack()
        {
            string p = Unique("P");
            // Ten units are on hand for the loan.
            Stock("0101", p, 10, 0);
            LoanForm loan = new LoanForm { FormType = (int)LoanForm.LoanType.borrow, HouseCode = "0101", Borrower = "李四", Maker = "maker" };
            loan.AddOut();
            // The code is "LJ" followed by the form type (1 for borrow) and the house code, as
            // Generate with type 3 shows at the end of the test.
            Assert.StartsWith("LJ10101", loan.FormCode);
            int forOrder, broken;
            LoanDetail detail = new LoanDetail { FormCode = loan.FormCode, ProductCode = p, ProductName = "T恤", Amount = 50, Price = 99m };
            // Asking for 50 returns 0 and reports the 10 units available through forOrder.
            Assert.Equal(0, detail.AddOut(out forOrder, out broken));
            Assert.Equal(10, forOrder);
            detail.Amount = 3;
            // A line of 3 fits, and AddOut returns 1.
            Assert.Equal(1, detail.AddOut(out forOrder, out broken));
            Assert.Contains(loan.FormCode, Col(loan.GetToPass(), "FormCode"));
            loan.Cashier = "cashier";
            // The cashier check moves the form from the to-pass list to the passed lists, with or
            // without a house filter.
            loan.CashierCheck();
            Assert.Contains(loan.FormCode, Col(loan.GetPassed(), "FormCode").Intersect(Col(loan.GetPassed("0101"), "FormCode")));
            string errorSku;
            // An empty errorSku means no product failed to ship.
            loan.OutStock(loan.FormCode, "keeper", out errorSku);
            Assert.Equal("", errorSku);
            Assert.Equal(7, Quality("0101", p));
            Assert.Contains(loan.FormCode, Col(loan.GetOutStock("0101", Begin, End, true, "李四"), "FormCode").Intersect(Col(loan.GetUnback("0101", Begin, End, "李四"), "FormCode")));
            // The 3 units shipped are all still out.
            Assert.Equal(3, loan.GetUnbackDetailWithPos().Rows[0]["UnbackAmount"]);

            // A return form points back to the loan through RelFormCode.
            LoanForm back = new LoanForm { HouseCode = "0101", Borrower = "李四", HouseAdmin = "keeper", RelFormCode = loan.FormCode };
            back.AddIn();
            // Three units come back, one of them broken.
            new LoanDetail { FormCode = back.FormCode, ProductCode = p, Amount = 3, Broken = 1 }.AddIn();
            detail.UpdateLoanDetailReturnBroken(loan.FormCode, p);
            // Good stock goes 7 + 2 = 9 and broken stock rises to 1, so the broken unit counts
            // inside the returned 3.
            Assert.Equal(new[] { 9, 1 }, new[] { Quality("0101", p), Broken("0101", p) });
            Assert.Equal(1, detail.ListByFormCode().Rows[0]["ReturnBroken"]);
            loan.View();
            // Once everything is returned the loan reads status 3.
            Assert.Equal(3, loan.Status);

            DataTable vouchers = loan.GetVoucher(-1, "0101", Begin, End, "李四", p, true);
            // The voucher list holds the loan, the return and a closing totals row.
            Assert.Equal(new[] { loan.FormCode, back.FormCode, "合计" }, Col(vouchers, "FormCode"));
            // The totals row adds the 3 lent and the 3 returned, giving 6.
            Assert.Equal("6", Col(vouchers, "Amount").Last());
            Assert.Equal(2, loan.GetVoucherWithDetail(1, "0101", Begin, End, "", p, true).Rows.Count);
            Assert.Equal("3", Col(loan.GetDetailByVoucher(loan.FormCode, true), "Amount").Last());
            Assert.Equal(3L, loan.GetDetailSum(1, "0101", Begin, End, "李四", p).Rows[0]["ReturnAmount"]);
            Assert.Single(loan.GetDetailWithPos().Rows);
            Assert.Equal(new[] { loan.FormCode, back.FormCode }, Col(loan.GetLoanInfo(loan.FormCode, "0101"), "FormCode"));
            // Modify updates the contact and address fields; the next View reads the new address
            // back.
            loan.Modify("赵六", "王五", "138", "上海", "200000", loan.FormCode, "改地址");
            loan.View();
            Assert.Equal("上海", loan.Address);
            Assert.Equal("借用", LoanForm.GetTypeName(1));
            // Generate builds the same kind of code for another type, here type 3.
            Assert.StartsWith("LJ30101", loan.Generate("3", "0101", 4));
        }

        [Fact]
        public void LoanFormChecksItsRules()
        {
            string p = Unique("P");
            Stock("0201", p, 2, 0);
            // Each call leaves out one required field and expects an exception: HouseCode for
            // AddOut, Borrower for AddOut2, RelFormCode for AddIn.
            Assert.Throws<Exception>(() => new LoanForm { Borrower = "a" }.AddOut());
            Assert.Throws<Exception>(() => new LoanForm { HouseCode = "0201" }.AddOut2());
            Assert.Equal("RelFormCode can't be null", Assert.Throws<Exception>(() => new LoanForm { HouseCode = "0201", Borrower = "a" }.AddIn()).Message);

            // This form carries its own code before AddOut2, and every later call uses that code.
            LoanForm gift = new LoanForm { FormCode = Unique("GIFT"), HouseCode = "0201", Borrower = "市场部", ProductTypeId = 1, Cashier = "c" };
            gift.AddOut2();
            int forOrder, broken;
            LoanDetail line = new LoanDetail { FormCode = gift.FormCode, ProductCode = p, Amount = 2 };
            line.AddOut(out forOrder, out broken);
            // DelOutDetail removes the line, so the line can be added again below.
            line.DelOutDetail();
            Assert.Empty(line.ListByFormCode().Rows);
            Assert.Equal(1, line.AddOut(out forOrder, out broken));
            gift.CashierCheck();
            Assert.Contains(gift.FormCode, Col(gift.GetSampleLoan("0201"), "FormCode"));

            // A second loan asks for 1 more, so the two loans want 3 of the 2 units on hand.
            LoanForm other = new LoanForm { HouseCode = "0201", Borrower = "b", Cashier = "c" };
            other.AddOut();
            new LoanDetail { FormCode = other.FormCode, ProductCode = p, Amount = 1 }.AddOut(out forOrder, out broken);
            other.CashierCheck();
            string errorSku;
            // The gift ships both units first, so the second loan's out-stock fails and names the
            // product in errorSku.
            gift.OutStock(gift.FormCode, "keeper", out errorSku);
            other.OutStock(other.FormCode, "keeper", out errorSku);
            Assert.Equal(p, errorSku);
            gift.Cancel("boss");
            other.Cancel("boss");
            gift.View();
            other.View();
            // After Cancel the shipped gift keeps status 2, while the loan that never shipped goes
            // to -1.
            Assert.Equal(new[] { 2, -1 }, new[] { gift.Status, other.Status });
        }

        /// <summary>
        /// View loads the whole storage row, including OnWay, the units sent toward this house that
        /// have not yet arrived.
        /// </summary>
        private static int OnWay(string houseCode, string productCode)
        {
            Storage storage = new Storage { HouseCode = houseCode, ProductCode = productCode };
            storage.View();
            return storage.OnWay;
        }

        /// <summary>
        /// Builds a redeploy header with AddOut, then adds one detail line with the given good
        /// quantity.
        /// </summary>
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
            Stock("0100", p, 10, 0);
            Redeploy rdpl = NewRedeploy("0100", "0200", p, 4);
            // The code is "DB" followed by the source house.
            Assert.StartsWith("DB0100", rdpl.RedeployCode);
            Redeploy read = new Redeploy { RedeployCode = rdpl.RedeployCode };
            read.View();
            Assert.Equal("未确定主动调拨", read.StatusName + read.TypeName);

            rdpl.Manager = "boss";
            // Manager approval puts the redeploy in the Pass status list and in the source house's
            // outbound list.
            rdpl.ManagerAgree();
            Assert.Contains(rdpl.RedeployCode, Col(new Redeploy { Status = RStatus.Pass }.ListByStatus(), "RedeployCode").Intersect(Col(rdpl.GetMoveOut("0100"), "RedeployCode")));
            rdpl.HouseAdmin = "keeper";
            // Storage approval takes 4 from 0100 (10 to 6) and records them as on the way to 0200.
            Assert.True(rdpl.StorageAgree());
            Assert.Equal(new[] { 6, 4 }, new[] { Quality("0100", p), OnWay("0200", p) });
            Assert.Contains(rdpl.RedeployCode, Col(rdpl.GetMoveOut(Begin, End, "0100"), "RedeployCode").Intersect(Col(rdpl.GetMoveIn(Begin, End, "0200"), "RedeployCode")));

            // Setting the express note works once and returns false on the second call.
            Assert.True(rdpl.RedeploySendUpdateExpressNote(rdpl.RedeployCode, "SF123", "sender"));
            Assert.False(rdpl.RedeploySendUpdateExpressNote(rdpl.RedeployCode, "SF123", "sender"));
            Assert.True(rdpl.RedeployReceive(rdpl.RedeployCode, "receiver"));
            rdpl.RedeployDownConfirm(rdpl.RedeployCode, "arranger");
            // Reporting 3 received against 4 sent gives a difference of 1.
            rdpl.RedeployUpQuantityModify(rdpl.RedeployCode, p, 3, "B-01");
            Assert.Equal(1, rdpl.RedeployDiffQuery(" and r.RedeployCode = '" + rdpl.RedeployCode + "'").Tables[0].Rows[0]["DiffQuantity"]);
            // AddIn credits 0200 with the full 4 and clears the 4 on the way, despite the reported
            // 3.
            rdpl.AddIn();
            Assert.Equal(new[] { 4, 0 }, new[] { Quality("0200", p), OnWay("0200", p) });
            read.View();
            Assert.Equal(RStatus.RedeployIn, read.Status);
            Assert.Equal("SF123", read.ExpressNote);
            Assert.Contains(rdpl.RedeployCode, Col(rdpl.GetMoveIn("0200"), "RedeployCode").Intersect(Col(rdpl.ListByCondition("", "0100", "0200", 1, Begin, End, p, -1, 2).Tables[0], "RedeployCode")));

            rdpl.GetDetailWithStockPos(false);
            // Row 1 of the export is the totals row, after the single detail row.
            DataRow sum = rdpl.ExportRedeploy(rdpl, "调拨单").Rows[1];
            Assert.Equal(new object[] { "合计", 4 }, new[] { sum["序号"], sum["正品数量"] });
            // StorageQuality is what is left at the source house, 6.
            Assert.Equal(6, rdpl.GetDetailWithStorage().Rows[0]["StorageQuality"]);
            // Takes a comma-separated list of codes; the unknown one adds no rows.
            Assert.Single(rdpl.ExportRedeployDetail(rdpl.RedeployCode + ",NOPE").Tables[0].Rows);
            // The print count updates for the active type and is refused for the batch type.
            Assert.True(rdpl.UpdateRedeployPrintCount(rdpl.RedeployCode, "", RType.Active));
            Assert.False(rdpl.UpdateRedeployPrintCount(rdpl.RedeployCode, "", RType.Batch));
            Assert.Single(rdpl.QueryByCondition(0, " and r.PrintCount = 1 and r.RedeployCode = '" + rdpl.RedeployCode + "'").Tables[0].Rows);
        }

        [Fact]
        public void RedeployChecksItsRules()
        {
            string p = Unique("P");
            Stock("0300", p, 3, 0);
            // Each call on an incomplete redeploy throws: no target for AddOut, nothing set for
            // AddIn, StorageAgree or AddByPurchase.
            Assert.Throws<Exception>(() => new Redeploy { FromWhere = "0300" }.AddOut());
            Assert.Throws<Exception>(() => new Redeploy().AddIn());
            Assert.Throws<Exception>(() => new Redeploy().StorageAgree());
            Assert.Throws<Exception>(() => new Redeploy().AddByPurchase("X", "", 1m, "m"));

            Redeploy rdpl = NewRedeploy("0300", "0100", p, 3);
            // Storage approval fails until the manager has approved.
            Assert.False(rdpl.StorageAgree());
            rdpl.Manager = "boss";
            rdpl.ManagerAgree();
            // Another outbound voucher takes 2, leaving 1 of the 3 the redeploy needs.
            Run(Voucher("0300", 2, p, 2, 1));
            // Approval now fails for lack of stock, and the 1 unit stays where it is.
            Assert.False(rdpl.StorageAgree());
            Assert.Equal(1, Quality("0300", p));

            // Delete sets the status to cancelled rather than removing the row.
            rdpl.Delete();
            Assert.Equal("取消", Redeploy.GetStatusName(rdpl.GetStatus(rdpl.RedeployCode)));
            // ListByCondition leaves cancelled redeploys out; ListByConditionAll keeps them.
            Assert.Empty(rdpl.ListByCondition(rdpl.RedeployCode, "", "", 0, Begin, End, "", -1, 0).Tables[0].Rows);
            Assert.Single(rdpl.ListByConditionAll(rdpl.RedeployCode, "", "", 0, Begin, End, "", -1, 0).Tables[0].Rows);

            Redeploy other = NewRedeploy("0300", "0200", p, 1);
            // Mode 1 removes the detail lines and returns true.
            Assert.True(other.RedeployDetailDelete(1, other.RedeployCode, "录错", "boss"));
            other.GetDetail();
            Assert.Empty(other.Detail.Rows);
            // Mode 0 succeeds once and returns false when repeated on the same code.
            Assert.True(other.RedeployDetailDelete(0, other.RedeployCode, "不调了", "boss"));
            Assert.False(other.RedeployDetailDelete(0, other.RedeployCode, "不调了", "boss"));

            DataTable lines = new DataTable();
            foreach (string column in new[] { "Quality", "QualityBig", "ProductCode", "LocationNo" })
            {
                lines.Columns.Add(column);
            }
            // Quality 1 against QualityBig 2 passes, and null is returned.
            lines.Rows.Add("1", "2", "A", "L1");
            Assert.Null(rdpl.ValidateRedeployDetail(lines));
            lines.Rows.Add("3", "2", "B", "L2");
            // The second row has Quality 3 above QualityBig 2, and the result is that row's
            // product code and location joined by a comma.
            Assert.Equal("B,L2", rdpl.ValidateRedeployDetail(lines));
            Assert.Equal("0201", rdpl.JudgeHouseCode(4, 2));
            Assert.Equal("零库向整库手动调拨", rdpl.GetReasonName(RType.IunitHand));
        }

        [Fact]
        public void RedeployDetailAddsUpdatesAndListsLines()
        {
            string p = Unique("P");
            Stock("0200", p, 5, 0);
            Redeploy rdpl = new Redeploy { FromWhere = "0200", ToWhere = "0300", Maker = "maker" };
            int curQuality, curBroken;
            // The header and first line are written inside a unit of work that is completed before
            // it is disposed.
            using (IUnitOfWork work = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                rdpl.AddOutByIunitWork();
                // The 2 units added here count against the 5 on hand for later lines.
                Assert.Equal(1, new RedeployDetail { RedeployCode = rdpl.RedeployCode, ProductCode = p, Quality = 2 }.AddByIunitWork(out curQuality, out curBroken));
                work.Complete();
            }
            RedeployDetail detail = new RedeployDetail { RedeployCode = rdpl.RedeployCode, ProductCode = p, ProductName = "T恤", Quality = 9 };
            // A line of 9 is refused, and the 5 on hand come back through curQuality.
            Assert.Equal(0, detail.Add(out curQuality, out curBroken));
            Assert.Equal(5, curQuality);
            int cur;
            // Raising the line to 6 is refused because it is more than 5; lowering it to 3
            // succeeds.
            Assert.Equal(0, detail.UpdateQuality(rdpl.RedeployCode, p, 6, out cur));
            Assert.Equal(1, detail.UpdateQuality(rdpl.RedeployCode, p, 3, out cur));
            // Setting 1 broken unit is refused, since this product has no broken stock.
            Assert.Equal(0, detail.UpdateBroken(rdpl.RedeployCode, p, 1, out cur));
            DataRow line = detail.ListByRedeployCodeWithStorage().Rows[0];
            // The line holds 3 while stock stays at 5, so draft lines do not move stock.
            Assert.Equal(new object[] { 3, 5 }, new[] { line["Quality"], line["StorageQuality"] });

            detail.Delete();
            Assert.Empty(detail.ListByRedeployCode().Tables[0].Rows);
        }

        [Fact]
        public void RedeployMovesBetweenWholeAndPieceHouses()
        {
            string p1 = Unique("P"), p2 = Unique("P");
            Stock("0100", p1, 6, 0);
            Stock("0100", p2, 2, 0);
            Redeploy rdpl = new Redeploy { DistrictCode = "01", FromWhere = "0100", Maker = "maker" };
            // The code comes from the serial generator with prefix "ZL" for house 0100.
            rdpl.RedeployCode = rdpl.GetSerialNumber("ZL", "0100");
            Assert.True(rdpl.Edit(REdit.Add, (int)RType.PalletHand));
            rdpl.View();
            // Adding a PalletHand redeploy with district 01 sets the target to 0101.
            Assert.Equal("0101", rdpl.ToWhere);
            int result;
            // Nine of p1 is refused against 6 on hand; 4 is accepted.
            Assert.False(rdpl.InsertOneBigToSmall(0, p1, 9, "staff", 1, out result));
            Assert.True(rdpl.InsertOneBigToSmall(0, p1, 4, "staff", 1, out result));
            Assert.True(rdpl.InsertOneSmallToBig(1, p2, 1, "staff", "A-01", 0, out result));
            rdpl.Manager = "boss";
            rdpl.ManagerAgree();

            // The head query matches the PalletHand type but not Active for the same code and
            // status.
            Assert.Single(rdpl.QueryRedeployHeadInfo(RMode.Head, rdpl.RedeployCode, p2, "01", RType.PalletHand, RStatus.Pass).Rows);
            Assert.Empty(rdpl.QueryRedeployHeadInfo(RMode.Head, rdpl.RedeployCode, "", "01", RType.Active, RStatus.Pass).Rows);
            // The good quantity for p1 is set to 5, with new locations; the same change under the
            // Active type is refused.
            Assert.True(rdpl.RedeployQualityModify(RType.PalletHand, rdpl.RedeployCode, p1, 5, "A-02", "S-01", "keeper", out result));
            Assert.False(rdpl.RedeployQualityModify(RType.Active, rdpl.RedeployCode, p1, 5, "A-02", "S-01", "keeper", out result));
            // After the export, ToWhere holds a house name instead of a code.
            DataTable auto = rdpl.RedeployAutoExport(rdpl, true, true, "整到零", RType.PalletHand, "01");
            Assert.Equal("零库", rdpl.ToWhere);
            // Rows list the outbound locations A-01 and A-02, then a totals row with no location.
            Assert.Equal(new[] { "A-01", "A-02", "" }, Col(auto, "调出货位"));
            // The total of 6 is p2's 1 plus p1's 5 after the change.
            Assert.Equal(6, auto.Rows[2]["正品数量"]);
            DataRow move = rdpl.QueryRedeployHeadInfoAutoQuery(RMode.MoveStockDetail, rdpl.RedeployCode, p1, "01", RType.PalletHand).Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { p1, 5, "A-02" }, new[] { move["ProductCode"], move["Quality"], move["LocationNo"] });
            Assert.Single(rdpl.QueryRedeployHeadInfoAutoQuery(RMode.Head, rdpl.RedeployCode, p2, "01", RType.PalletHand).Rows);
            // Asking for district 02 finds nothing, since the redeploy is in district 01.
            Assert.Empty(rdpl.QueryRedeployHeadInfoAutoQuery(RMode.Head, rdpl.RedeployCode, "", "02", RType.PalletHand).Rows);
            Assert.True(rdpl.QueryDepeloyByProductAndCity(p1, "0101") && !rdpl.QueryDepeloyByProductAndCity(p1, "0201"));

            // Storage approval takes 5 from 0100 (6 to 1) and puts 5 on the way to 0101.
            Assert.True(rdpl.RedeployStorage(rdpl.RedeployCode, "keeper"));
            Assert.Equal(1, Quality("0100", p1));
            Assert.Equal(5, OnWay("0101", p1));
            rdpl.FromWhere = "0100";
            // With FromWhere set back to 0100, modifying the redeploy after storage approval
            // returns false.
            Assert.False(rdpl.Edit(REdit.Modify, (int)RType.PalletHand));
            // GetConnection returns an unopened connection that the caller opens and disposes.
            using (SqlConnection conn = rdpl.GetConnection())
            {
                conn.Open();
            }
        }

        [Fact]
        public void RedeployIsMadeFromAPurchase()
        {
            string purchase = Unique("PO"), p = Unique("P");
            // The purchase holds 9 of p and 1 of a second product, in house 0100.
            Sql("insert into Purchase(PurchaseCode, HouseCode) values ('" + purchase + "', '0100'); " +
                "insert into PurchaseDetail(PurchaseCode, ProductCode, ProductName, Unit, Size, Quality) values ('" + purchase + "', '" + p + "', 'T恤', '件', 'L', 9), ('" + purchase + "', 'P-ONE', '袜子', '双', '', 1)");
            Redeploy rdpl = new Redeploy();
            // With factor 0.5, 9 becomes 4 (4.5 rounded down) and 1 becomes 0, so the second
            // product gets no line.
            rdpl.AddByPurchase(purchase, "0300", 0.5m, "maker");
            rdpl.View();
            // The redeploy starts from the purchase's house, 0100.
            Assert.Equal("进货分发0100", Redeploy.GetTypeName(rdpl.RedeployType.ToString()) + rdpl.FromWhere);
            rdpl.GetDetail();
            Assert.Equal(new[] { p }, Col(rdpl.Detail, "ProductCode"));
            Assert.Equal(4, rdpl.Detail.Rows[0]["Quality"]);
        }

        /// <summary>
        /// Unique(city) gives the city code plus six digits, e.g. "01" and six digits, so the new
        /// house sorts under that city and never passes the four-character filters.
        /// </summary>
        private static string NewHouse(string city, Storehouse.EnumHouseType type)
        {
            Storehouse house = new Storehouse { HouseCode = Unique(city), HouseType = (byte)type, HouseName = "库" + city };
            Assert.True(house.Add());
            return house.HouseCode;
        }

        /// <summary>
        /// Builds a voucher with one line; productType 1 is good stock and 2 is broken, as the
        /// other-form test shows.
        /// </summary>
        private static OtherVoucher Voucher(string houseCode, int typeID, string productCode, int amount, int productType)
        {
            OtherVoucher ov = new OtherVoucher { HouseCode = houseCode, TypeID = typeID, Maker = "m" };
            ov.Details.Add(new OtherVoucherDetail { ProductCode = productCode, ProductName = "商品", Amount = amount, ProductType = productType });
            return ov;
        }

        /// <summary>
        /// Create must succeed and the audit must come before Execute, or Execute returns Fail; the
        /// result of Execute is returned for the caller to check.
        /// </summary>
        private static OtherForm.ResultEnum Run(OtherVoucher ov)
        {
            OtherForm form = new OtherForm();
            Assert.Equal(OtherForm.ResultEnum.Succ, form.Create(ov));
            form.Aduit(ov.OtherCode, "auditor");
            return form.Execute(ov.OtherCode, "keeper");
        }

        /// <summary>
        /// Seeds stock through a type 1 inbound voucher, adding a broken line only when broken is
        /// positive.
        /// </summary>
        private static void Stock(string houseCode, string productCode, int quality, int broken)
        {
            OtherVoucher ov = Voucher(houseCode, 1, productCode, quality, 1);
            if (broken > 0)
            {
                ov.Details.Add(new OtherVoucherDetail { ProductCode = productCode, Amount = broken, ProductType = 2 });
            }
            Assert.Equal(OtherForm.ResultEnum.Succ, Run(ov));
        }

        [Fact]
        public void StorageShowsTheStockOfAHouse()
        {
            string house = NewHouse("01", Storehouse.EnumHouseType.big);
            string p = Unique("P");
            // The M product gets 5 good and 2 broken; the L product gets 1 good.
            Stock(house, p + "-M", 5, 2);
            Stock(house, p + "-L", 1, 0);
            Storage storage = new Storage { HouseCode = house, ProductCode = p + "-M" };
            Assert.True(storage.CheckAndView());
            // With nothing reserved, ForOrder equals the 5 good units.
            Assert.Equal(new[] { 5, 2, 5 }, new[] { storage.Quality, storage.Broken, storage.ForOrder });
            storage.GetForOrderAndBroken();
            Assert.Equal(new[] { 5, 2 }, new[] { storage.GetForOrder(), storage.Broken });

            // Shows each house holding the product as house:amount.
            Assert.Equal(house + ":5", Storage.ForOrderStr(p + "-M"));
            // One product per page, so page 2 holds M and there are 2 pages.
            storage.PageInfo = new PagingInfo { PageSize = 1, PageNo = 2 };
            Assert.Equal(p + "-M", storage.PagingByHouseCode().Rows[0]["ProductCode"]);
            Assert.Equal(2, storage.PageInfo.Pages);
            Assert.Equal(new[] { p + "-M" }, Col(storage.ListBroken(), "ProductCode"));
            Assert.Equal(2, storage.ListForParticular(p).Tables[0].Rows.Count);
            // Grouped by house, the two products under prefix p sum to 5 + 1 = 6, as a long.
            Assert.Equal(6L, storage.GroupByHouseCode(p).Rows[0]["Quality"]);
            Assert.Equal(7, Storage.GetStatus("Redeploy").Rows.Count);
            Assert.True(storage.ValidateHouseCode(house) && !storage.ValidateHouseCode("NOPE"));

            Storage missing = new Storage { HouseCode = house, ProductCode = "NOPE" };
            Assert.False(missing.CheckAndView());
            missing.View();
            // Viewing a missing row clears HouseCode to an empty string.
            Assert.Equal("", missing.HouseCode);
            // ListBroken throws without a house, and ListForFiliale throws without a product.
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
            // A position held by one product is refused to another, and -1 is returned.
            Assert.Equal(-1, new Storage { HouseCode = house, ProductCode = p2, QualityPos = "A-01" }.AddPos());
            Assert.Equal("A-01", new Storage { HouseCode = house, ProductCode = p1 }.GetQualityPos());
            storage.QualityPos = "A-02";
            Assert.True(storage.UpdateQualityPos());
            storage.BrokenPos = "C-01";
            storage.UpdateBrokenPos();
            // Updating with an empty BrokenPos keeps the earlier C-01.
            storage.BrokenPos = "";
            storage.UpdateBrokenPos();
            Assert.Equal("C-01", storage.GetBrokenPos());
            Stock(house, p1, 3, 0);

            // Lower limit 5 and box capacity 20 are saved for p1, which now has 3 units.
            storage.LowerLimit = 5;
            storage.BoxCapability = 20;
            Assert.True(storage.UpdateQualityLimit());
            Storage query = new Storage { HouseCode = house, QualityPos = "A-", ProductCode = "" };
            Assert.Equal(new[] { p1 }, Col(query.SelectQualityLimit(0, ""), "ProductCode"));
            Assert.Single(query.SelectQualityLimit(1, "20").Rows);
            // With no match these queries return null rather than an empty table.
            Assert.Null(query.SelectQualityLimit(1, "10"));
            Assert.Single(query.SelectQualityPos("1").Rows);
            Assert.Null(query.SelectQualityPos("0"));
            int records, pages;
            query.QualityLimitPagingByCondition(" and s.HouseCode = '" + house + "'", 10, 1, out records, out pages);
            // The page counts are also written to PageInfo, so Records can be read there.
            Assert.Equal(1, query.PageInfo.Records);

            storage.QualityPos = "A-02";
            // ClearPos clears the position that matches QualityPos, leaving an empty string.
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
            // The second house is in the same city and has 4 more units.
            Stock(sibling, p1, 4, 0);
            int forOrder, oosStatus;
            // The local house alone covers 3 but not 4.
            Assert.False(Storage.IsLocalOOS(p1, house, 3, out forOrder));
            Assert.True(Storage.IsLocalOOS(p1, house, 4, out forOrder));
            // Mode 0 flags 5 as out of stock with status 1; mode 1 does not and reports 3 + 4 = 7
            // available.
            Assert.True(Storage.APIIsOOS(0, p1, house, 5, out oosStatus, out forOrder) && oosStatus == 1);
            Assert.False(Storage.APIIsOOS(1, p1, house, 5, out oosStatus, out forOrder));
            Assert.Equal(7, forOrder);

            DataTable items = new DataTable();
            items.Columns.Add("ProductCode");
            items.Columns.Add("OrderAmount");
            items.Rows.Add(p1, 2);
            Assert.False(Storage.IsOOS(house, items));
            items.Rows.Add(p2, 1);
            items.Rows.Add(p1, 3);
            // Only p2 is listed, so the two p1 rows (2 and 3, each within 3) are checked one by
            // one, not summed.
            Assert.Equal(new[] { p2 }, Storage.GetOOSList(house, items));
            // p1 at 4 is more than 3; p2 at 0 is not listed.
            Assert.Equal(new[] { p1 }, Storage.GetOOSList(house, new Dictionary<string, int> { { p1, 4 }, { p2, 0 } }));

            long lineId = mRandom.Next(1000000, 9999999);
            // Reserves 2 units of p1 against the first line id.
            Sql("insert into StorageOccupy(HouseCode, ProductCode, OrderID, LineID, Amount) values ('" + house + "', '" + p1 + "', 1, " + lineId + ", 2)");
            OrderInfo order = new OrderInfo();
            order.Details.Add(new OrderDetailInfo { LineId = (int)lineId, ProductCode = p1, OrderAmount = 5 });
            order.Details.Add(new OrderDetailInfo { LineId = (int)lineId + 1, ProductCode = p1, OrderAmount = 5 });
            // Two order lines of 5 each list p1 as short.
            Assert.Equal(new[] { p1 }, Storage.GetOOSList(house, order));
            Assert.Equal(2, new Storage().StorageForOrderOccupyQuery(house, p1).Rows[0]["Amount"]);

            string area = Unique("A");
            // The area ships first from the main house (sort 1), then from the sibling.
            Sql("insert into DirectSendHouse(AreaID, HouseCode, Sort) values ('" + area + "', '" + house + "', 1), ('" + area + "', '" + sibling + "', 2)");
            string target;
            // The product list is separated by semicolons; the first house that can ship it all is
            // returned.
            Assert.True(Storage.DirectSendAPI(area, p1 + ";", out target) && target == house);
            // p2 has no stock anywhere, so the call fails.
            Assert.False(Storage.DirectSendAPI(area, p1 + ";" + p2, out target));
        }

        [Fact]
        public void StorageIsPagedAndQueriedByCondition()
        {
            string house = NewHouse("01", Storehouse.EnumHouseType.small);
            string shanghai = NewHouse("02", Storehouse.EnumHouseType.big);
            string p = Unique("P");
            // The small city-01 house gets A1 with 2 good and 1 broken, and B1 with 3; the city-02
            // house gets A1 with 4.
            Stock(house, p + "A1", 2, 1);
            Stock(house, p + "B1", 3, 0);
            Stock(shanghai, p + "A1", 4, 0);
            Storage storage = new Storage { PageInfo = new PagingInfo { PageSize = 10, PageNo = 1 } };
            // Filtering by the prefix list keeps only A1, and PageInfo records 1 row.
            Assert.Equal(new[] { p + "A1" }, Col(storage.PagingByCondition(house, p, "", new List<string> { p + "A" }, 0).Tables[0], "ProductCode"));
            Assert.Equal(1, storage.PageInfo.Records);
            Assert.Single(storage.PagingByCondition("", p, "", new List<string>(), 2, 1).Tables[0].Rows);
            Assert.Equal(3, storage.PagingByCondition("", p, "", 1).Tables[0].Rows.Count);
            Assert.Single(storage.QueryByCondition(house, p, "", 2, new List<string> { p }).Tables[0].Rows);
            Assert.Equal(2, storage.QueryByCondition(house, p, "", 0).Tables[0].Rows.Count);

            // The third argument is a comma-separated list of allowed houses, and this house must
            // be in it.
            Assert.Equal(new[] { p + "A1", p + "B1" }, Read(storage.GetAllStorage(house, p, house + ",0100"), "ProductCode"));
            // An empty house throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => storage.GetAllStorage("", p, ""));
            Assert.Empty(Read(storage.GetAllStorage(house, p, "0100"), "ProductCode"));
            Assert.Equal(2, Read(storage.GetAllStorageSmall("01"), "ProductCode").Count(c => c.StartsWith(p)));
            Assert.Single(Read(storage.GetAllStorageBig("02"), "ProductCode"), c => c.StartsWith(p));
            Assert.DoesNotContain(p + "A1", Read(storage.GetAllStorageBig("01"), "ProductCode"));

            // Stock is split by city code: city 01 has 2, city 02 has 4, city 03 has 0, as longs.
            DataRow city = storage.Get3CityStock(p + "A1").Rows[0];
            Assert.Equal(new object[] { 2L, 4L, 0L }, new[] { city["Quality01"], city["Quality02"], city["Quality03"] });
            Assert.Equal(2L, storage.Get3CityStock4WMS(p + "A1").Rows[0]["Quality01"]);
            Assert.Single(new Storage { HouseCode = house, ProductCode = p + "A1" }.ListForFiliale().Tables[0].Rows);
        }

        [Fact]
        public void StorageShowsStockOnLocations()
        {
            string house = NewHouse("02", Storehouse.EnumHouseType.big);
            string p = Unique("P");
            // Two locations in the new house; the second holds none of p and 1 of another product.
            Sql("insert into Location(LocationNo, HouseCode, DistrictCode, BelongTo) values ('" + house + "-1', '" + house + "', '02', '甲区'), ('" + house + "-2', '" + house + "', '02', '乙区'); " +
                "insert into LocationStorage(LocationNo, ProductCode, Amount) values ('" + house + "-1', '" + p + "', 3), ('" + house + "-2', '" + p + "', 0), ('" + house + "-2', 'P-OTHER', 1)");
            Storage storage = new Storage();
            // Mode 0 lists only the location with a positive amount of p.
            Assert.Equal(new[] { house + "-1" }, Col(storage.LocationStorageQuery(0, p, house), "LocationNo"));
            Assert.Contains(house + "-1", Col(storage.LocationStorageQuery(1, p, "0200"), "LocationNo"));
            // For the second location, mode 0 returns one row and mode 1 returns both, the zero
            // row included.
            Assert.Single(storage.LocationStorageQueryByLocation(0, house + "-2").Rows);
            Assert.Equal(2, storage.LocationStorageQueryByLocation(1, house + "-2").Rows.Count);

            int records, pages;
            // One row per page over 2 matches gives 2 records and 2 pages.
            DataSet page = storage.PagingLocationStorageByCondition(house, "整库", "02", "上海", "乙区", 1, 1, out records, out pages);
            Assert.Equal(new[] { 2, 2 }, new[] { records, pages });
            Assert.Equal("上海", page.Tables[0].Rows[0]["DistrictName"]);
            storage.PagingLocationStorageByCondition(house, "零库", "", "", "", 10, 1, out records, out pages);
            Assert.Equal(0, records);
        }

        [Fact]
        public void StorageCountsTheBoxesOrdersWentOutIn()
        {
            string house = NewHouse("03", Storehouse.EnumHouseType.small);
            // Order 1 uses one B1; order 2 uses two B1 and one B2.
            Sql("insert into OrderBoxConsume(OrderID, HouseCode, BoxCode, Amount) values (1, '" + house + "', 'B1', 1), (2, '" + house + "', 'B1', 2), (2, '" + house + "', 'B2', 1)");
            Storage storage = new Storage();
            string begin = Begin.ToString("yyyy-MM-dd"), end = End.ToString("yyyy-MM-dd");
            Assert.Equal("B2", storage.getBoxCode("二号箱"));
            // The count sums amounts: B1 is 1 + 2 = 3, and with no box filter all boxes give 4.
            Assert.Equal(3, storage.GetOrderBoxCount(house, begin, end, "B1"));
            Assert.Equal(4, storage.GetOrderBoxCount(house, begin, end, ""));
            DataTable stat = storage.OrderBoxConsumeStat(house, begin, end, "", "B1,B2").Tables[0];
            Assert.Equal(new[] { "B1", "B2" }, Col(stat, "BoxCode"));
            // B1 appears in two distinct orders.
            Assert.Equal(2L, stat.Rows[0]["Orders"]);
            // The box list is comma-separated; naming only B2 returns one row.
            Assert.Single(storage.OrderBoxConsumeStat(house, begin, end, "", "B2").Tables[0].Rows);
        }
    }
}
