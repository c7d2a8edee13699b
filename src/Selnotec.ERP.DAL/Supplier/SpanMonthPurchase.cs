/*
 * Finds purchases that straddle a cutoff, meaning they were created before it but stocked in at or
 * after it or not yet. It then lists a chosen purchase's detail lines with their line money.
 */
using System.Data;

namespace Selnotec.ERP.DAL.Supplier
{
    /// <summary>
    /// 跨月采购
    /// </summary>
    public class SpanMonthPurchase
    {
        /// <summary>
        /// 截止时间点前建立、之后(或尚未)入库的进货单
        /// </summary>
        public DataSet GetPurchaseInfo(string datetime)
        {
            // The text in @Time is cast to a timestamp inside SQL, so unparsable text fails when
            // the query runs. A purchase whose PurchaseTime equals the cutoff exactly is included,
            // as is one with no PurchaseTime.
            return SqlHelper.ExecuteDataSet(
                "select p.PurchaseCode, p.SupplierID, s.SupplierName, p.ContractCode, p.CreateTime, p.PurchaseTime from Purchase p left join Supplier s on s.SupplierID = p.SupplierID " +
                "where p.CreateTime < cast(@Time as timestamp) and (p.PurchaseTime is null or p.PurchaseTime >= cast(@Time as timestamp)) order by p.PurchaseCode",
                SqlHelper.Param("@Time", datetime));
        }

        public DataSet GetPurchaseDetailPlusInfo(string purchaseCode)
        {
            // Money is UnitPrice × Amount, and BrokenAmount is not subtracted.
            return SqlHelper.ExecuteDataSet(
                "select PurchaseCode, ProductCode, ClothesCode, ProductName, UnitPrice, Amount, BrokenAmount, UnitPrice * Amount as Money from PurchaseDetail where PurchaseCode = @PurchaseCode order by ClothesCode",
                SqlHelper.Param("@PurchaseCode", purchaseCode));
        }
    }
}
