/*
 * Maintains the suit (bundle) rows of an order: adding, deleting by row or for the whole order,
 * and listing them. The rows can also be rebuilt from order details by summing the lines that
 * carry a suit code.
 */
using System.Data;

namespace Selnotec.ERP.DAL.Order
{
    /// <summary>
    /// 订单中的套装
    /// </summary>
    public class OrderSuitData
    {
        public void Add(long formCode, int suitRowNo, string suitCode, string suitName, decimal vPrice, decimal price)
        {
            SqlHelper.ExecuteNonQuery("insert into OrderSuit(FormCode, SuitRowNo, SuitCode, SuitName, VPrice, Price) values(@FormCode, @SuitRowNo, @SuitCode, @SuitName, @VPrice, @Price)",
                SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@SuitRowNo", suitRowNo), SqlHelper.Param("@SuitCode", suitCode),
                SqlHelper.Param("@SuitName", suitName), SqlHelper.Param("@VPrice", vPrice), SqlHelper.Param("@Price", price));
        }

        public void Delete(long formCode, int suitRowNo, string suitCode)
        {
            // All three keys must match, so only that suit on that row is removed.
            SqlHelper.ExecuteNonQuery("delete from OrderSuit where FormCode = @FormCode and SuitRowNo = @SuitRowNo and SuitCode = @SuitCode",
                SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@SuitRowNo", suitRowNo), SqlHelper.Param("@SuitCode", suitCode));
        }

        public void Delete(long formCode)
        {
            // Removes every suit row of the order.
            SqlHelper.ExecuteNonQuery("delete from OrderSuit where FormCode = @FormCode", SqlHelper.Param("@FormCode", formCode));
        }

        public DataSet ListByFormCode(long formCode)
        {
            return SqlHelper.ExecuteDataSet("select FormCode, SuitRowNo, SuitCode, SuitName, VPrice, Price from OrderSuit where FormCode = @FormCode order by SuitRowNo",
                SqlHelper.Param("@FormCode", formCode));
        }

        /// <summary>
        /// 由明细汇总的套装
        /// </summary>
        public DataSet ListByFormCodeFromOrderDetail(long formCode)
        {
            // Detail lines with SuitCode '0' are skipped. Price is the net line value summed.
            // Example: lines (50 - 5) × 2 and (30 - 0) × 1 give an Amount of 3 and a Price of 120.
            return SqlHelper.ExecuteDataSet("select SuitCode, SuitRowNo, sum(OrderAmount) as Amount, sum((SellPrice - Discount) * OrderAmount) as Price from OrderDetail where FormCode = @FormCode and SuitCode <> '0' "
                + "group by SuitCode, SuitRowNo order by SuitRowNo", SqlHelper.Param("@FormCode", formCode));
        }
    }
}
