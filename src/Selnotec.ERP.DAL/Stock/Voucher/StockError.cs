/*
 * Data access for stock adjustment vouchers. Add creates the header, whose number comes from the
 * database function VoucherSerialNumber_Get with prefix 'TZ' and length 4, and returns that
 * number. AddDetail then changes the warehouse's Storage row and inserts the detail line in a
 * single statement. Search, SearchDetail and SumDetail share the WHERE filter and the parameter
 * set built by Params. The two count methods total detail amounts over a comma-separated list of
 * voucher numbers.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL.Stock.Voucher
{
    /// <summary>
    /// 库存调整单: 明细 TypeNo 1 盘盈 2 盘亏, 加明细即调整库存
    /// </summary>
    public class StockError
    {
        /// <summary>
        /// Each optional filter is switched off by an empty string. Params turns null into "", so
        /// passing null means "any". BETWEEN includes both BeginTime and EndTime.
        /// </summary>
        private const string WHERE = " e.CreateTime between @BeginTime and @EndTime and (@Code = '' or e.StockErrorID = @Code) and (@HouseCode = '' or e.HouseCode = @HouseCode)";

        /// <summary>
        /// Returns the generated StockErrorID, and AddDetail needs it. A null ByPeople or Remark is
        /// stored as ''.
        /// </summary>
        public string Add(string houseCode, string maker, string byPeople, string remark)
        {
            return Convert.ToString(SqlHelper.ExecuteScalar("insert into StockError(StockErrorID, HouseCode, Maker, ByPeople, Remark) " +
                "values(VoucherSerialNumber_Get('TZ', @HouseCode, 4), @HouseCode, @Maker, coalesce(@ByPeople, ''), coalesce(@Remark, '')) returning StockErrorID",
                SqlHelper.Param("@HouseCode", houseCode), SqlHelper.Param("@Maker", maker), SqlHelper.Param("@ByPeople", byPeople), SqlHelper.Param("@Remark", remark)));
        }

        /// <summary>
        /// 盘亏不能多于库存
        /// </summary>
        public bool AddDetail(string stockErrorId, string productCode, string productName, string unit, string size, int amount, string remark, int typeNo, string reason, string redStockErrorNo)
        {
            // The CTE updates the Storage row for the header's HouseCode and product. Delta is
            // +amount for TypeNo 1 and -amount for any other type. The insert selects from s, so a
            // detail row is written only if the update matched a row. For example, with Quality 5,
            // ForOrder 3 and a loss of 4, ForOrder + -4 = -1 fails the guard, so nothing changes
            // and the method returns false. It also returns false when the product has no Storage
            // row in that house.
            return SqlHelper.ExecuteNonQuery("with s as (update Storage set Quality = Quality + @Delta, ForOrder = ForOrder + @Delta " +
                "where HouseCode = (select HouseCode from StockError where StockErrorID = @ID) and ProductCode = @ProductCode and Quality + @Delta >= 0 and ForOrder + @Delta >= 0 returning 1) " +
                "insert into StockErrorDetail(StockErrorID, ProductCode, ProductName, Unit, Size, Amount, Remark, TypeNo, Reason, RedStockErrorID) " +
                "select @ID, @ProductCode, coalesce(@ProductName, ''), coalesce(@Unit, ''), coalesce(@Size, ''), @Amount, coalesce(@Remark, ''), @TypeNo, coalesce(@Reason, ''), coalesce(@Red, '') from s",
                SqlHelper.Param("@ID", stockErrorId), SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@ProductName", productName), SqlHelper.Param("@Unit", unit),
                SqlHelper.Param("@Size", size), SqlHelper.Param("@Amount", amount), SqlHelper.Param("@Remark", remark), SqlHelper.Param("@TypeNo", typeNo),
                SqlHelper.Param("@Reason", reason), SqlHelper.Param("@Red", redStockErrorNo), SqlHelper.Param("@Delta", typeNo == 1 ? amount : -amount)) > 0;
        }

        /// <summary>
        /// Returns every detail line of one voucher, in ID order.
        /// </summary>
        public DataTable GetDetailTable(string stockErrorId)
        {
            return SqlHelper.ExecuteDataTable("select ID, StockErrorID, ProductCode, ProductName, Unit, Size, Amount, Remark, TypeNo, Reason, RedStockErrorID from StockErrorDetail where StockErrorID = @ID order by ID",
                SqlHelper.Param("@ID", stockErrorId));
        }

        public DataTable Search(string voucherCode, DateTime beginTime, DateTime endTime, string houseCode, int formType, string productCode)
        {
            return SqlHelper.ExecuteDataTable("select e.StockErrorID, e.HouseCode, e.Maker, e.ByPeople, e.CreateTime, e.Status, e.Remark from StockError e where" + WHERE +
                " and exists (select 1 from StockErrorDetail d where d.StockErrorID = e.StockErrorID and (@TypeNo = 0 or d.TypeNo = @TypeNo) and (@ProductCode = '' or d.ProductCode = @ProductCode)) order by e.StockErrorID",
                Params(voucherCode, beginTime, endTime, houseCode, formType, productCode));
        }

        /// <summary>
        /// Returns one row per matching detail line, with the header's house and time, ordered by
        /// voucher and then by detail ID.
        /// </summary>
        public DataTable SearchDetail(string voucherCode, DateTime beginTime, DateTime endTime, string houseCode, int formType, string productCode)
        {
            return SqlHelper.ExecuteDataTable("select e.StockErrorID, e.HouseCode, e.CreateTime, d.ProductCode, d.ProductName, d.Size, d.Amount, d.TypeNo, d.Reason, d.Remark " +
                "from StockError e join StockErrorDetail d on d.StockErrorID = e.StockErrorID where" + WHERE +
                " and (@TypeNo = 0 or d.TypeNo = @TypeNo) and (@ProductCode = '' or d.ProductCode = @ProductCode) order by e.StockErrorID, d.ID",
                Params(voucherCode, beginTime, endTime, houseCode, formType, productCode));
        }

        /// <summary>
        /// 按商品汇总盘盈盘亏
        /// </summary>
        public DataTable SumDetail(string voucherCode, DateTime beginTime, DateTime endTime, string houseCode, int formType, string productCode)
        {
            // Produces one row per product. ProfitAmount sums TypeNo 1 and LossAmount sums TypeNo
            // 2. max() picks a single name when detail rows disagree. With formType 1, every
            // LossAmount is 0.
            return SqlHelper.ExecuteDataTable("select d.ProductCode, max(d.ProductName) ProductName, sum(case when d.TypeNo = 1 then d.Amount else 0 end) ProfitAmount, " +
                "sum(case when d.TypeNo = 2 then d.Amount else 0 end) LossAmount from StockError e join StockErrorDetail d on d.StockErrorID = e.StockErrorID where" + WHERE +
                " and (@TypeNo = 0 or d.TypeNo = @TypeNo) and (@ProductCode = '' or d.ProductCode = @ProductCode) group by d.ProductCode order by d.ProductCode",
                Params(voucherCode, beginTime, endTime, houseCode, formType, productCode));
        }

        public bool CheckStockErrorIdExist(string stockErrorId)
        {
            // True when at least one header has this number.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from StockError where StockErrorID = @ID", SqlHelper.Param("@ID", stockErrorId))) > 0;
        }

        public bool CheckProductExist(string houseCode, string productCode)
        {
            // True when the house already has a Storage row for the product, which AddDetail needs
            // in order to succeed.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from Storage where HouseCode = @HouseCode and ProductCode = @ProductCode",
                SqlHelper.Param("@HouseCode", houseCode), SqlHelper.Param("@ProductCode", productCode))) > 0;
        }

        /// <summary>
        /// 单号列表(逗号分隔)中的盘盈数量
        /// </summary>
        public int GetCheckProfitCount(string stockErrorIdList)
        {
            // Calls SumAmount with TypeNo 1.
            return SumAmount(stockErrorIdList, 1);
        }

        public int GetCheckLossCount(string stockErrorIdList)
        {
            // Calls SumAmount with TypeNo 2.
            return SumAmount(stockErrorIdList, 2);
        }

        private static int SumAmount(string stockErrorIdList, int typeNo)
        {
            // Quotes and spaces are stripped before splitting on commas, so "'A1', 'B2'" becomes
            // {A1, B2}. coalesce returns 0 when no detail matches.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select coalesce(sum(Amount), 0) from StockErrorDetail where TypeNo = @TypeNo " +
                "and StockErrorID = any(string_to_array(replace(replace(@List, '''', ''), ' ', ''), ','))", SqlHelper.Param("@TypeNo", typeNo), SqlHelper.Param("@List", stockErrorIdList)));
        }

        private static SqlParameter[] Params(string voucherCode, DateTime beginTime, DateTime endTime, string houseCode, int formType, string productCode)
        {
            // The parameter names must match those used in WHERE and the detail filters. formType
            // is bound as @TypeNo.
            return new SqlParameter[] { SqlHelper.Param("@Code", voucherCode ?? ""), SqlHelper.Param("@BeginTime", beginTime), SqlHelper.Param("@EndTime", endTime),
                SqlHelper.Param("@HouseCode", houseCode ?? ""), SqlHelper.Param("@TypeNo", formType), SqlHelper.Param("@ProductCode", productCode ?? "") };
        }
    }
}
