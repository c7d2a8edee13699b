/*
 * Creates damage report vouchers and searches them. Search and Export share one filter fragment
 * that joins header and detail, and one parameter builder that turns nulls into empty strings so
 * those filters drop out. Search returns one row per voucher, while Export and ReturnBrokenQuery
 * return one row per detail line.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL.Stock.Voucher
{
    /// <summary>
    /// 报残单
    /// </summary>
    public class Bad
    {
        /// <summary>
        /// Filters on detail fields as well as header fields, so a voucher appears only if at least
        /// one of its lines matches. between includes both end times.
        /// </summary>
        private const string SearchWhere = " from Bad b join BadDetail d on d.BadID = b.BadID where b.OrderTime between @Begin and @End " +
            "and (@FormNo = '' or b.BadID = @FormNo) and (@ByPeople = '' or b.ByPeople = @ByPeople) and (@HouseCode = '' or b.HouseCode = @HouseCode) " +
            "and (@TypeNo < 0 or b.TypeID = @TypeNo) and (@BadType = '' or d.BadTypeName = @BadType) and (@ProductCode = '' or d.ProductCode = @ProductCode) ";

        public string Add(string houseCode, string maker, string byPeople, string remarks, string reason, string burdeMan, int typeID)
        {
            // The voucher number is generated inside the insert and read back through returning.
            return Convert.ToString(SqlHelper.ExecuteScalar("insert into Bad(BadID, HouseCode, Maker, ByPeople, Remarks, Reason, BurdeMan, TypeID) " +
                "values (VoucherSerialNumber_Get('BC', @HouseCode, 4), @HouseCode, @Maker, @ByPeople, @Remarks, @Reason, @BurdeMan, @TypeID) returning BadID",
                SqlHelper.Param("@HouseCode", houseCode), SqlHelper.Param("@Maker", maker), SqlHelper.Param("@ByPeople", byPeople), SqlHelper.Param("@Remarks", remarks),
                SqlHelper.Param("@Reason", reason), SqlHelper.Param("@BurdeMan", burdeMan), SqlHelper.Param("@TypeID", typeID)));
        }

        /// <summary>
        /// 在调用方打开的工作单元内添加 (SqlHelper 自动使用其连接和事务)
        /// </summary>
        public string AddByUnitWork(string houseCode, string maker, string byPeople, string remarks, string reason, string burdeMan, int typeID)
        {
            // Runs exactly the same insert as Add.
            return Add(houseCode, maker, byPeople, remarks, reason, burdeMan, typeID);
        }

        public DataSet Search(string formNo, DateTime beginTime, DateTime endTime, string byPeople, string housecode, int typeNo, string badType, string productCode)
        {
            // Amount adds only the detail lines that passed the filters. With a product filter
            // set, it counts that product's lines and not the whole voucher.
            return SqlHelper.ExecuteDataSet("select b.BadID, b.HouseCode, b.Maker, b.ByPeople, b.OrderTime, b.Remarks, b.Reason, b.BurdeMan, b.TypeID, " +
                "sum(d.Amount) as Amount" + SearchWhere + "group by b.BadID order by b.BadID",
                SearchParams(formNo, beginTime, endTime, byPeople, housecode, typeNo, badType, productCode));
        }

        public DataTable Export(string formNo, DateTime beginTime, DateTime endTime, string byPeople, string housecode, int typeNo, string badReason, string productCode)
        {
            // The badReason argument fills @BadType, so it filters on the detail's BadTypeName,
            // not on the header's Reason.
            return SqlHelper.ExecuteDataTable("select b.BadID as 报残单号, b.HouseCode as 仓库, b.OrderTime as 制单时间, b.ByPeople as 报残人, b.BurdeMan as 责任人, b.Reason as 报残原因, " +
                "d.ProductCode as 商品编号, d.ProductName as 商品名称, d.Size as 尺码, d.Amount as 数量, d.BadTypeName as 残品原因" + SearchWhere + "order by b.BadID, d.ProductCode",
                SearchParams(formNo, beginTime, endTime, byPeople, housecode, typeNo, badReason, productCode));
        }

        /// <summary>
        /// 某单品在时间段内的正品报残记录
        /// </summary>
        public DataSet ReturnBrokenQuery(string clothesCode, string houseCode, DateTime dtStart, DateTime dtEnd)
        {
            // Filtered to TypeID 0. An empty or null houseCode searches every warehouse.
            return SqlHelper.ExecuteDataSet("select b.BadID, b.HouseCode, b.OrderTime, b.ByPeople, d.ProductCode, d.ProductName, d.Amount, d.BadTypeName from Bad b join BadDetail d on d.BadID = b.BadID " +
                "where b.TypeID = 0 and d.ProductCode = @ClothesCode and (@HouseCode = '' or b.HouseCode = @HouseCode) and b.OrderTime between @Begin and @End order by b.OrderTime",
                SqlHelper.Param("@ClothesCode", clothesCode), SqlHelper.Param("@HouseCode", houseCode ?? ""), SqlHelper.Param("@Begin", dtStart), SqlHelper.Param("@End", dtEnd));
        }

        private static SqlParameter[] SearchParams(string formNo, DateTime beginTime, DateTime endTime, string byPeople, string housecode, int typeNo, string badType, string productCode)
        {
            // typeNo is passed as given. Any negative value turns the type filter off, and 0
            // selects type 0.
            return new SqlParameter[] { SqlHelper.Param("@FormNo", formNo ?? ""), SqlHelper.Param("@Begin", beginTime), SqlHelper.Param("@End", endTime), SqlHelper.Param("@ByPeople", byPeople ?? ""),
                SqlHelper.Param("@HouseCode", housecode ?? ""), SqlHelper.Param("@TypeNo", typeNo), SqlHelper.Param("@BadType", badType ?? ""), SqlHelper.Param("@ProductCode", productCode ?? "") };
        }
    }
}
