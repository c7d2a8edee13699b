/*
 * Keeps the after-sales receipt for each returns form in AfterSalesReceipt, keyed by ReturnsCode,
 * along with its exceptions in ReceiptException. CalculatePayableAccount creates or resets a
 * receipt from a return voucher, and UpdateCanReturnMoney then shifts the refundable amount as
 * product totals change. The award overloads fill AwardProducts, and UpdatePayableStatus marks the
 * receipt paid, after which the form-code award overload no longer touches it. Pending exceptions
 * are those with Status 0, which the count, update and cancel methods all select on. The remaining
 * queries answer checks about the related order and its returns lines.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.Model.Order;
using Selnotec.ERP.Model.Stock.Voucher;
using Selnotec.Services.Order.AfterSales.CommonDTO;
using Selnotec.Services.Order.AfterSales.DTO;

namespace Selnotec.ERP.DAL.Order.AfterSales
{
    /// <summary>
    /// 售后收款单及其异常
    /// </summary>
    public class Receipt
    {
        /// <summary>
        /// 低价商品的价格上限 (Config: LowPriceProductPrice), 不含赠品
        /// </summary>
        private const string LowPrice = "SellPrice > 0 and SellPrice <= (select ConfigValue::numeric from Config where ConfigID = 'LowPriceProductPrice')";

        public DataSet GetCOReceipt(string condition)
        {
            // condition is appended as a raw where predicate, and null or empty means all
            // receipts. The left join leaves ReturnsType and Status null when no ReturnsForm row
            // matches, and the newest receipts come first.
            return SqlHelper.ExecuteDataSet("select r.*, f.ReturnsType, f.Status from AfterSalesReceipt r left join ReturnsForm f on f.ReturnsCode = r.ReturnsCode" +
                (string.IsNullOrEmpty(condition) ? "" : " where " + condition) + " order by r.CreateTime desc");
        }

        public DataSet GetCOReceiptExceptin(string condition)
        {
            // Uses the same condition rule as GetCOReceipt, returning the highest ExceptionID
            // first.
            return SqlHelper.ExecuteDataSet("select * from ReceiptException" + (string.IsNullOrEmpty(condition) ? "" : " where " + condition) + " order by ExceptionID desc");
        }

        public DataSet GetPayableAccount(string returnsCode)
        {
            return SqlHelper.ExecuteDataSet("select * from AfterSalesReceipt where ReturnsCode = @ReturnsCode", SqlHelper.Param("@ReturnsCode", returnsCode));
        }

        /// <summary>
        /// 由退换货单算出收款单的应付款与可退款金额
        /// </summary>
        public void CalculatePayableAccount(ReturnInVoucher voucher)
        {
            // Inserts only when a ReturnsForm row with the voucher's code exists, because the
            // values come from a select on it. PayableAccount and CanReturnMoney both start at
            // TotalSum. On a repeat call the conflict branch overwrites them, discarding any
            // earlier UpdateCanReturnMoney adjustment.
            SqlHelper.ExecuteNonQuery("insert into AfterSalesReceipt(ReturnsCode, FormCode, ProductSum, PayableAccount, CanReturnMoney) " +
                "select ReturnsCode, FormCode, @ProductSum, @TotalSum, @TotalSum from ReturnsForm where ReturnsCode = @ReturnsCode " +
                "on conflict (ReturnsCode) do update set ProductSum = excluded.ProductSum, PayableAccount = excluded.PayableAccount, CanReturnMoney = excluded.CanReturnMoney, UpdateTime = getdate()",
                SqlHelper.Param("@ReturnsCode", voucher.Code), SqlHelper.Param("@ProductSum", voucher.ProductSum), SqlHelper.Param("@TotalSum", voucher.TotalSum));
        }

        /// <summary>
        /// 售后赠品取自退换货单中售价为 0 的明细: 商品#套装#数量,
        /// </summary>
        public void ChangedAwardAfterSales(string returnsCode)
        {
            // Builds one string from the zero-price lines. For example, P1 with no suit and amount
            // 2 plus P2 in suit S1 with amount 1 give "P1#0#2,P2#S1#1,". The order of entries is
            // not fixed, and with no zero-price lines string_agg yields null, which clears
            // AwardProducts.
            SqlHelper.ExecuteNonQuery("update AfterSalesReceipt set UpdateTime = getdate(), AwardProducts = (select string_agg(ProductCode || '#' || coalesce(SuitCode, '0') || '#' || Amount || ',', '') " +
                "from ReturnsDetail where ReturnsCode = @ReturnsCode and SellPrice = 0) where ReturnsCode = @ReturnsCode", SqlHelper.Param("@ReturnsCode", returnsCode));
        }

        /// <summary>
        /// 订单下未付款的收款单改用给定的售后赠品
        /// </summary>
        public void ChangedAwardAfterSales(long formCode, string awardProducts)
        {
            // PayableStatus = 0 restricts the change to receipts not yet paid. Every such receipt
            // of the order receives the same string.
            SqlHelper.ExecuteNonQuery("update AfterSalesReceipt set AwardProducts = @AwardProducts, UpdateTime = getdate() where FormCode = @FormCode and PayableStatus = 0",
                SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@AwardProducts", awardProducts));
        }

        public bool IsIncludeLowPriceProduct(string returnsCode)
        {
            // LowPrice leaves free lines out by requiring SellPrice > 0 and caps the price at the
            // Config value. With a cap of 10, prices 0, 5 and 20 match only 5. A missing Config
            // row makes the cap null and the result false.
            return Convert.ToBoolean(SqlHelper.ExecuteScalar("select exists (select 1 from ReturnsDetail where ReturnsCode = @ReturnsCode and " + LowPrice + ")",
                SqlHelper.Param("@ReturnsCode", returnsCode)));
        }

        public bool IsIncludeLowPriceProduct(long formCode)
        {
            // Runs the same low-price test against the order's own lines instead of the returns
            // lines.
            return Convert.ToBoolean(SqlHelper.ExecuteScalar("select exists (select 1 from OrderDetail where FormCode = @FormCode and " + LowPrice + ")",
                SqlHelper.Param("@FormCode", formCode)));
        }

        /// <summary>
        /// 可退款金额随商品总额的变化调整
        /// </summary>
        public void UpdateCanReturnMoney(string returnsCode, decimal productSum, decimal productSumCom)
        {
            // Shifts CanReturnMoney by the change in product total. For example, 100 with
            // productSum 80 and productSumCom 60 becomes 80, and ProductSum becomes 60. Equal
            // totals update nothing, so UpdateTime stays as it was.
            SqlHelper.ExecuteNonQuery("update AfterSalesReceipt set CanReturnMoney = CanReturnMoney + @ProductSumCom - @ProductSum, ProductSum = @ProductSumCom, UpdateTime = getdate() " +
                "where ReturnsCode = @ReturnsCode and @ProductSumCom <> @ProductSum",
                SqlHelper.Param("@ReturnsCode", returnsCode), SqlHelper.Param("@ProductSum", productSum), SqlHelper.Param("@ProductSumCom", productSumCom));
        }

        /// <summary>
        /// 退换货单含非本站商品 (单件表中没有) 时需要更新可退款金额
        /// </summary>
        public bool NeedUpdateCanReturnsMoney(string returnsCode)
        {
            // True as soon as one returns line has a product code that is missing from Clothes.
            return Convert.ToBoolean(SqlHelper.ExecuteScalar("select exists (select 1 from ReturnsDetail d where d.ReturnsCode = @ReturnsCode " +
                "and not exists (select 1 from Clothes c where c.ClothesCode = d.ProductCode))", SqlHelper.Param("@ReturnsCode", returnsCode)));
        }

        /// <summary>
        /// 退换货单所属订单中该明细的发货数量
        /// </summary>
        public int GetSendFormAmount(string returnsCode, string productCode, string suitCode, int suitRowNo)
        {
            // Sums across the matching order lines and gives 0 when none match. The suit code gets
            // the same blank-to-'0' substitution used for notice lines.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select coalesce(sum(d.OrderAmount), 0) from OrderDetail d inner join ReturnsForm r on r.FormCode = d.FormCode " +
                "where r.ReturnsCode = @ReturnsCode and d.ProductCode = @ProductCode and d.SuitCode = coalesce(nullif(@SuitCode, ''), '0') and d.SuitRowNo = @SuitRowNo",
                SqlHelper.Param("@ReturnsCode", returnsCode), SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@SuitCode", suitCode), SqlHelper.Param("@SuitRowNo", suitRowNo)));
        }

        public OrderInfo GetOrderInfoByRetunsCode(string returnsCode)
        {
            // Stays null when the returns code has no joined order, so callers must check the
            // result for null.
            OrderInfo order = null;
            using (SqlDataReader dr = SqlHelper.ExecuteReader("select o.FormCode, o.UserID, o.Price, o.WebSourceUserName from OrderForm o inner join ReturnsForm r on r.FormCode = o.FormCode where r.ReturnsCode = @ReturnsCode",
                SqlHelper.Param("@ReturnsCode", returnsCode)))
            {
                if (dr.Read())
                {
                    order = new OrderInfo();
                    order.Id = Convert.ToInt64(dr["FormCode"]);
                    order.UserID = Convert.ToInt32(dr["UserID"]);
                    order.TotalSum = Convert.ToDecimal(dr["Price"]);
                    // A null WebSourceUserName becomes an empty string, while a null Price or
                    // UserID would throw in the conversions above.
                    order.WebSourceUserName = Convert.ToString(dr["WebSourceUserName"]);
                }
            }
            return order;
        }

        public void UpdatePayableStatus(string returnsCode, string paymentType)
        {
            // PaymentType is stored together with the paid status, and the update applies whatever
            // status the receipt had before.
            SqlHelper.ExecuteNonQuery("update AfterSalesReceipt set PayableStatus = 1, PaymentType = @PaymentType, UpdateTime = getdate() where ReturnsCode = @ReturnsCode",
                SqlHelper.Param("@ReturnsCode", returnsCode), SqlHelper.Param("@PaymentType", paymentType));
        }

        public bool CreateReceiptException(ReceiptExceptionInfo except)
        {
            // Status is always written as Open, whatever except.Status holds. Returns true only
            // when exactly one row was inserted.
            return SqlHelper.ExecuteNonQuery("insert into ReceiptException(ReturnsCode, ExceptionType, Content, Operator, Status) values(@ReturnsCode, @ExceptionType, @Content, @Operator, @Status)",
                SqlHelper.Param("@ReturnsCode", except.ReturnsCode), SqlHelper.Param("@ExceptionType", except.ExceptionType), SqlHelper.Param("@Content", except.Content),
                SqlHelper.Param("@Operator", except.Operator), SqlHelper.Param("@Status", (int)ReceiptExceptionStatus.Open)) == 1;
        }

        /// <summary>
        /// 待处理的异常数, 没有时为 "0"
        /// </summary>
        public string GetExceptionMsg(string returnsCode)
        {
            // Counts the exceptions with Status 0 and returns the count as text.
            return Convert.ToString(SqlHelper.ExecuteScalar("select count(*) from ReceiptException where ReturnsCode = @ReturnsCode and Status = 0",
                SqlHelper.Param("@ReturnsCode", returnsCode)));
        }

        /// <summary>
        /// 第三方平台已付款的订单不在当地结算
        /// </summary>
        public void UpdateOnSitePayment(string returnsCode)
        {
            // Sets OnSitePayment to false; this class has no method that sets it back.
            SqlHelper.ExecuteNonQuery("update AfterSalesReceipt set OnSitePayment = false, UpdateTime = getdate() where ReturnsCode = @ReturnsCode", SqlHelper.Param("@ReturnsCode", returnsCode));
        }

        /// <summary>
        /// 处理待处理的异常 (如不同意商家介入)
        /// </summary>
        public bool UpdateReceiptException(ReceiptExceptionInfo except)
        {
            // Updates every pending exception of the returns code at once. A null Content keeps
            // the stored text, and false means none were pending.
            return SqlHelper.ExecuteNonQuery("update ReceiptException set Status = @Status, Content = coalesce(@Content, Content), Operator = @Operator, UpdateTime = getdate() " +
                "where ReturnsCode = @ReturnsCode and Status = 0", SqlHelper.Param("@ReturnsCode", except.ReturnsCode), SqlHelper.Param("@Status", (int)except.Status),
                SqlHelper.Param("@Content", except.Content), SqlHelper.Param("@Operator", except.Operator)) > 0;
        }

        /// <summary>
        /// 订单是否已有 (另一个) 未取消的换货申请
        /// </summary>
        public bool IsChangeOnce(long formCode, string applicationId)
        {
            // A null applicationId is sent as an empty string, so the text comparison against
            // AcceptCode still has a value. Rows are filtered on ApplyType 2 and StationID other
            // than -1.
            return Convert.ToBoolean(SqlHelper.ExecuteScalar("select exists (select 1 from AfterSalesApplication where FormCode = @FormCode and ApplyType = 2 and StationID <> -1 " +
                "and AcceptCode::varchar <> @ApplicationID)", SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@ApplicationID", applicationId ?? "")));
        }

        /// <summary>
        /// 订单客户的积分够兑换时为 1
        /// </summary>
        public int IsPointsEnough(long formCode, int points)
        {
            // The aggregate always yields one row, holding the largest Points among the customer's
            // Bank rows, or 0 when there is none. For example, 500 against 300 gives 1 and against
            // 600 gives 0. An unknown formCode compares 0, so it gives 1 only for points of 0 or
            // less.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select case when coalesce(max(b.Points), 0) >= @Points then 1 else 0 end from OrderForm o " +
                "left join Bank b on b.UserID = o.UserID where o.FormCode = @FormCode", SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@Points", points)));
        }

        public bool CancelExcepion(string returnId)
        {
            // Moves every pending exception of the returns code to -1; false means none were
            // pending.
            return SqlHelper.ExecuteNonQuery("update ReceiptException set Status = -1, UpdateTime = getdate() where ReturnsCode = @ReturnsCode and Status = 0",
                SqlHelper.Param("@ReturnsCode", returnId)) > 0;
        }
    }
}
