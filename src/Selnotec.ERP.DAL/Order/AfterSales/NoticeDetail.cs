/*
 * Reads and writes the detail lines of a returns/exchange notice in NoticeDetail. Each line is
 * keyed by notice code, product code, suit code and suit row number. Add and Delete normalize the
 * suit code the same way, so a line written with a blank suit code can be found again by Delete.
 * GetReturns takes candidate lines from the order the notice belongs to and renames OrderAmount to
 * Amount, so they share column names with stored notice lines. PrintTableByFormCode reads back the
 * lines of every notice for one order.
 */
using System.Data;

namespace Selnotec.ERP.DAL.Order.AfterSales
{
    /// <summary>
    /// 退换货通知单明细
    /// </summary>
    public class NoticeDetail
    {
        public bool Add(string noticeCode, string productCode, string suitCode, int suitRowNo, string productName, string unit, int amount, decimal sellPrice, string size, int direction, string remark, string reasonID)
        {
            // A null or empty suitCode is stored as '0': "" gives '0', while "S12" stays "S12".
            // Returns true only when exactly one row was inserted.
            return SqlHelper.ExecuteNonQuery("insert into NoticeDetail(NoticeCode, ProductCode, SuitCode, SuitRowNo, ProductName, Unit, Amount, SellPrice, Size, Direction, Remark, ReasonID) " +
                "values(@NoticeCode, @ProductCode, coalesce(nullif(@SuitCode, ''), '0'), @SuitRowNo, @ProductName, @Unit, @Amount, @SellPrice, @Size, @Direction, @Remark, @ReasonID)",
                SqlHelper.Param("@NoticeCode", noticeCode), SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@SuitCode", suitCode),
                SqlHelper.Param("@SuitRowNo", suitRowNo), SqlHelper.Param("@ProductName", productName), SqlHelper.Param("@Unit", unit),
                SqlHelper.Param("@Amount", amount), SqlHelper.Param("@SellPrice", sellPrice), SqlHelper.Param("@Size", size),
                SqlHelper.Param("@Direction", direction), SqlHelper.Param("@Remark", remark), SqlHelper.Param("@ReasonID", reasonID)) == 1;
        }

        public void Delete(string noticeCode, string productCode, string suitCode, int suitRowNo)
        {
            // Applies the same '0' substitution as Add, so a line added with a blank suit code is
            // matched by passing a blank one here. When nothing matches, nothing is deleted and no
            // result is reported.
            SqlHelper.ExecuteNonQuery("delete from NoticeDetail where NoticeCode = @NoticeCode and ProductCode = @ProductCode and SuitCode = coalesce(nullif(@SuitCode, ''), '0') and SuitRowNo = @SuitRowNo",
                SqlHelper.Param("@NoticeCode", noticeCode), SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@SuitCode", suitCode), SqlHelper.Param("@SuitRowNo", suitRowNo));
        }

        public void Clear(string noticeCode)
        {
            // Removes all lines of the notice in one statement, whatever their product or suit.
            SqlHelper.ExecuteNonQuery("delete from NoticeDetail where NoticeCode = @NoticeCode", SqlHelper.Param("@NoticeCode", noticeCode));
        }

        public DataSet ListByNoticeCode(string noticeCode)
        {
            // The left join keeps lines whose ReasonID has no ReturnReason row, with Reason left
            // null; lines come back grouped by suit code and row.
            return SqlHelper.ExecuteDataSet("select d.*, r.Reason from NoticeDetail d left join ReturnReason r on r.ReasonID = d.ReasonID " +
                "where d.NoticeCode = @NoticeCode order by d.SuitCode, d.SuitRowNo, d.ProductCode", SqlHelper.Param("@NoticeCode", noticeCode));
        }

        /// <summary>
        /// 通知单所属订单中可退换的商品
        /// </summary>
        public DataSet GetReturns(string noticeCode)
        {
            // The inner join to Notice means an unknown notice code, or a notice whose order has
            // no lines, yields an empty result.
            return SqlHelper.ExecuteDataSet("select d.ProductCode, d.ProductName, d.Unit, d.OrderAmount as Amount, d.SellPrice, d.Size, d.SuitCode, d.SuitRowNo " +
                "from OrderDetail d inner join Notice n on n.FormCode = d.FormCode where n.NoticeCode = @NoticeCode order by d.SuitCode, d.SuitRowNo, d.ProductCode",
                SqlHelper.Param("@NoticeCode", noticeCode));
        }

        /// <summary>
        /// 订单的退货通知打印数据
        /// </summary>
        public DataSet PrintTableByFormCode(long formCode)
        {
            // TotalPrice is computed per line: for example, Amount 3 at SellPrice 25.50 gives
            // 76.50. Lines of all notices of the order come back sorted by notice code.
            return SqlHelper.ExecuteDataSet("select d.NoticeCode, n.FormCode, d.ProductCode, d.ProductName, d.Size, d.Amount, d.SellPrice, d.Amount * d.SellPrice as TotalPrice from NoticeDetail d "
                + "join Notice n on n.NoticeCode = d.NoticeCode where n.FormCode = @FormCode order by d.NoticeCode, d.ProductCode", SqlHelper.Param("@FormCode", formCode));
        }
    }
}
