/*
 * Keeps a log of returned products that are kept apart from the normal return lines, one row per
 * AddProducts call, tied to a return, an order and a warehouse. Rows can be listed by return or by
 * order, totalled per product, or deleted one at a time.
 */
using System.Data;

namespace Selnotec.ERP.DAL.Stock.Voucher
{
    /// <summary>
    /// 退回的非本店商品
    /// </summary>
    public class ReturnNotSelnotecProduct
    {
        /// <summary>
        /// Ends with a space so a where clause can be appended directly.
        /// </summary>
        private const string FIELDS = "select ID, ReturnsID, OrderID, ReturnType, ProductCode, ProductName, Qty, Oper, AcceptCode, HouseCode, CreateTime from ReturnNotSelnotecProduct ";

        public DataTable GetProductCodes()
        {
            // Totals quantities over all returns and warehouses; the name shown is the max among
            // that code's rows.
            return SqlHelper.ExecuteDataTable("select ProductCode, max(ProductName) ProductName, sum(Qty) Qty from ReturnNotSelnotecProduct group by ProductCode order by ProductCode");
        }

        public bool AddProducts(string returnsId, long orderId, int returnType, string productCode, string productName, int qty, string oper, string acceptCode, string houseCode)
        {
            // A null product name or accept code is stored as ''. Returns true when the row was
            // inserted.
            return SqlHelper.ExecuteNonQuery("insert into ReturnNotSelnotecProduct(ReturnsID, OrderID, ReturnType, ProductCode, ProductName, Qty, Oper, AcceptCode, HouseCode) " +
                "values(@ReturnsID, @OrderID, @ReturnType, @ProductCode, coalesce(@ProductName, ''), @Qty, @Oper, coalesce(@AcceptCode, ''), @HouseCode)",
                SqlHelper.Param("@ReturnsID", returnsId), SqlHelper.Param("@OrderID", orderId), SqlHelper.Param("@ReturnType", returnType), SqlHelper.Param("@ProductCode", productCode),
                SqlHelper.Param("@ProductName", productName), SqlHelper.Param("@Qty", qty), SqlHelper.Param("@Oper", oper), SqlHelper.Param("@AcceptCode", acceptCode),
                SqlHelper.Param("@HouseCode", houseCode)) > 0;
        }

        public DataTable GetProductsByReturnsId(string returnsId)
        {
            return SqlHelper.ExecuteDataTable(FIELDS + "where ReturnsID = @ReturnsID order by ID", SqlHelper.Param("@ReturnsID", returnsId));
        }

        /// <summary>
        /// 按订单号
        /// </summary>
        public DataTable GetProductsByFormCode(long formCode)
        {
            // formCode is matched against the OrderID column.
            return SqlHelper.ExecuteDataTable(FIELDS + "where OrderID = @OrderID order by ID", SqlHelper.Param("@OrderID", formCode));
        }

        public bool DelById(long id)
        {
            // Returns false when no row has this id.
            return SqlHelper.ExecuteNonQuery("delete from ReturnNotSelnotecProduct where ID = @ID", SqlHelper.Param("@ID", id)) > 0;
        }
    }
}
