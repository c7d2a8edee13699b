using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Selnotec.ERP.BLL;
using Selnotec.ERP.BLL.Stock;
using Selnotec.ERP.BLL.Stock.Voucher;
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
            Assert.Equal(new[] { "0100", "0200", "0300" }, Column(houses.ListBig(), "HouseCode").Where(c => c.StartsWith("0")).ToArray());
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
    }
}
