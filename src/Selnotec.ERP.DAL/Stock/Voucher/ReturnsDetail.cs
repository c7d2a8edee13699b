/*
 * Inserts and lists the product lines of a return/exchange form and totals them. Line money is
 * computed in SQL as SellPrice × Discount × Amount rounded to 2 places, in both ListByReturnsCode
 * and GetReturnSumPoints, so the two agree. Some queries join ReturnsForm for its warehouse,
 * notice code or status.
 */
using System.Data;

namespace Selnotec.ERP.DAL.Stock.Voucher
{
    /// <summary>
    /// 退换货单明细
    /// </summary>
    public class ReturnsDetail
    {
        public void Add(string returnsCode, string productCode, string suitCode, int suitRowNo, string productName, int amount, decimal sellPrice, decimal discount, string size, string reasonID, string remark)
        {
            // Adds one row per call; a product already on the form is not merged.
            SqlHelper.ExecuteNonQuery("insert into ReturnsDetail(ReturnsCode, ProductCode, SuitCode, SuitRowNo, ProductName, Amount, SellPrice, Discount, Size, ReasonID, Remark) " +
                "values (@Code, @ProductCode, @SuitCode, @SuitRowNo, @ProductName, @Amount, @SellPrice, @Discount, @Size, @ReasonID, @Remark)", SqlHelper.Param("@Code", returnsCode),
                SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@SuitCode", suitCode), SqlHelper.Param("@SuitRowNo", suitRowNo), SqlHelper.Param("@ProductName", productName),
                SqlHelper.Param("@Amount", amount), SqlHelper.Param("@SellPrice", sellPrice), SqlHelper.Param("@Discount", discount), SqlHelper.Param("@Size", size),
                SqlHelper.Param("@ReasonID", reasonID), SqlHelper.Param("@Remark", remark));
        }

        public DataSet ListByReturnsCode(string returnsCode)
        {
            // Example: price 99.00, discount 0.8 and amount 2 give Money 158.40. The left join
            // keeps lines whose reason id matches no ReturnReason row.
            return SqlHelper.ExecuteDataSet("select d.*, r.Reason, round(d.SellPrice * d.Discount * d.Amount, 2) as Money from ReturnsDetail d left join ReturnReason r on r.ReasonID = d.ReasonID " +
                "where d.ReturnsCode = @ReturnsCode order by d.SuitCode, d.SuitRowNo, d.ProductCode", SqlHelper.Param("@ReturnsCode", returnsCode));
        }

        /// <summary>
        /// 明细及退货库房的正品储位
        /// </summary>
        public DataSet ListByReturnsCodeWithPos(string returnsCode)
        {
            // Positions come from the form's own warehouse; a line with no Storage row there has a
            // null QualityPos.
            return SqlHelper.ExecuteDataSet("select d.*, s.QualityPos from ReturnsDetail d join ReturnsForm r on r.ReturnsCode = d.ReturnsCode left join Storage s on s.HouseCode = r.HouseCode and s.ProductCode = d.ProductCode " +
                "where d.ReturnsCode = @Code order by s.QualityPos, d.ID", SqlHelper.Param("@Code", returnsCode));
        }

        /// <summary>
        /// 积分合计与金额合计 (积分取商品的积分)
        /// </summary>
        public DataTable GetReturnSumPoints(string returnsCode)
        {
            // Products are matched on the first 7 characters of ProductCode, so every code with
            // that prefix takes the same points; a product with no row counts 0. Example: 10
            // points × 3 pieces = 30. The outer coalesce returns 0 and 0 for a form with no lines.
            return SqlHelper.ExecuteDataTable("select coalesce(sum(coalesce(p.Points, 0) * d.Amount), 0)::int as SumPoints, coalesce(sum(round(d.SellPrice * d.Discount * d.Amount, 2)), 0) as SumMoney " +
                "from ReturnsDetail d left join Product p on p.ProductCode = left(d.ProductCode, 7) where d.ReturnsCode = @Code", SqlHelper.Param("@Code", returnsCode));
        }

        public DataSet ListByNoticeCode(string noticeCode)
        {
            // Lines of cancelled forms (Status -1) are left out.
            return SqlHelper.ExecuteDataSet("select d.* from ReturnsDetail d join ReturnsForm r on r.ReturnsCode = d.ReturnsCode where r.NoticeCode = @Notice and r.Status <> -1 order by d.ReturnsCode, d.ID",
                SqlHelper.Param("@Notice", noticeCode));
        }

        /// <summary>
        /// 库房中符合条件 (" and ...", r: 退换货单, d: 明细) 的已入库退入数量, 按商品合计
        /// </summary>
        public DataSet GetSumByCondition(string condition, string houseCode)
        {
            // Only status 1 forms in that warehouse are summed. condition is pasted in as is and
            // must start with " and ".
            return SqlHelper.ExecuteDataSet("select d.ProductCode, max(d.ProductName) as ProductName, sum(d.Amount)::int as Amount from ReturnsForm r join ReturnsDetail d on d.ReturnsCode = r.ReturnsCode " +
                "where r.Status = 1 and r.HouseCode = @HouseCode " + condition + " group by d.ProductCode order by d.ProductCode", SqlHelper.Param("@HouseCode", houseCode));
        }
    }
}
