/*
 * Creates send forms for orders, exchanges and reissues and moves them through payment, picking,
 * shipping and delivery. Creation copies address and money fields from OrderForm or Notice and
 * draws its code from NewCode. Order send forms also copy the order lines and suits in the same
 * statement. Status values: -1 cancelled, 0 unpaid, 1 waiting to pick, 2 sent; PayForChange, Send,
 * UpdateStatus and CancelOut move forms between them. DistributeStatus tracks delivery separately
 * through UpdateDeliverMan, UpdateDistributeStatus and CancelDeliverMan. Reads mostly go through
 * View_SendForm, and the courier-station pages share the Paging helper.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.Common.Data;

namespace Selnotec.ERP.DAL.Order
{
    /// <summary>
    /// 发货单: FormType 1 订单发货, 2 换货发货, 3 补发; 读取经 View_SendForm (带送货方式、支付方式和快递公司名称)
    /// </summary>
    public class SendForm
    {
        /// <summary>
        /// This is an SQL expression spliced into each insert, not a value computed in C#. It gives
        /// 'FH', the date as YYMMDD, and the next SendCodeSeq value left-padded with zeros to eight
        /// digits, so sequence value 42 ends in 00000042. lpad cuts a longer value down to eight
        /// characters.
        /// </summary>
        private const string NewCode = "'FH' || to_char(localtimestamp, 'YYMMDD') || lpad(nextval('SendCodeSeq')::text, 8, '0')";

        /// <summary>
        /// 由订单生成发货单及其明细、套装, 返回发货单号; 订单不存在时为 null
        /// </summary>
        public string Add(long formCode, string outStockCode)
        {
            // Same as the four-argument overload with no batch-pick code or position.
            return Add(formCode, outStockCode, null, null);
        }

        public int AddByUnitwork(long formCode, string outStockCode, out string sendCode)
        {
            sendCode = Add(formCode, outStockCode);
            // Turns the code into a count: 1 when a send form was created, 0 when the order was
            // not found.
            return sendCode == null ? 0 : 1;
        }

        public string Add(long formCode, string outStockCode, string batchPickCode, string batchPickPosition)
        {
            // One statement with data-modifying CTEs. f inserts the header from the order. d
            // copies every OrderDetail line, using OrderAmount as Amount and PremiumID 0. s copies
            // the OrderSuit rows, and both use f's new SendCode. Because d and s select from f, a
            // missing order writes nothing and the final select returns no row. Status starts at
            // 0; a null MoneyType, CallBefore or NeedInvoice becomes CNY, false and false.
            object code = SqlHelper.ExecuteScalar("with f as (insert into SendForm(SendCode, FormCode, FormType, MoneyType, Price, PayedPrice, Extra, Addressee, Province, City, Area, Address, Postalcode, Phone, MobilePhone,"
                + " CallBefore, ReceiveTime, NeedInvoice, TransferID, PaymentTypeID, OutStockCode, Status, HouseCode, UserID, UserName, BatchPickCode, BatchPickPosition)"
                + " select " + NewCode + ", o.FormCode, 1, coalesce(o.MoneyType, 'CNY'), o.Price, o.PaidPrice, o.TransferPrice, o.Addressee, o.Province, o.City, o.Area, o.Address, o.Postalcode, o.Phone, o.MobilePhone,"
                + " coalesce(o.CallBefore, false), o.ReceiveTime, coalesce(o.NeedInvoice, false), o.TransferID, o.PaymentTypeID, @OutStockCode, 0, o.HouseCode, o.UserID, o.UserName, @BatchPickCode, @BatchPickPosition"
                + " from OrderForm o where o.FormCode = @FormCode returning SendCode),"
                + " d as (insert into SendDetail(SendCode, ProductCode, ProductName, Unit, Size, Amount, SellPrice, PremiumID, SuitCode, SuitRowNo)"
                + " select f.SendCode, d.ProductCode, d.ProductName, d.Unit, d.Size, d.OrderAmount, d.SellPrice, 0, d.SuitCode, d.SuitRowNo from f, OrderDetail d where d.FormCode = @FormCode),"
                + " s as (insert into SendSuit(SendCode, SuitRowNo, SuitCode, SuitName, VPrice, Price)"
                + " select f.SendCode, s.SuitRowNo, s.SuitCode, s.SuitName, s.VPrice, s.Price from f, OrderSuit s where s.FormCode = @FormCode)"
                + " select SendCode from f",
                SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@OutStockCode", outStockCode), SqlHelper.Param("@BatchPickCode", batchPickCode), SqlHelper.Param("@BatchPickPosition", batchPickPosition));
            // A null result means no order matched, and null is returned to the caller.
            return code == null ? null : code.ToString();
        }

        /// <summary>
        /// 换货发货单: 订单和地区取自售后通知单; 已付清的直接待拣货 (1), 否则未付款 (0)
        /// </summary>
        public string AddChangeOut(string noticeCode, decimal price, decimal paid, decimal extra, string transferID, string paymentTypeID, string phone, string mobile,
            string receiveTime, bool callBefore, string remark, string addressee, string address, decimal premiumPartPrice)
        {
            // Province, city, area, postal code, house and user come from the notice; the other
            // fields come from the arguments. Status is 1 when paid covers price plus extra: price
            // 100, extra 10, paid 110 gives 1, while paid 100 gives 0. When no notice matches,
            // nothing is inserted and Convert.ToString returns an empty string, not the null that
            // Add returns.
            return Convert.ToString(SqlHelper.ExecuteScalar("insert into SendForm(SendCode, FormCode, NoticeCode, FormType, MoneyType, Price, PayedPrice, Extra, PremiumPartPrice, Addressee, Province, City, Area, Address, Postalcode,"
                + " Phone, MobilePhone, CallBefore, ReceiveTime, TransferID, PaymentTypeID, Status, HouseCode, UserID, Remark)"
                + " select " + NewCode + ", n.FormCode, n.NoticeCode, 2, coalesce(n.MoneyType, 'CNY'), @Price, @Paid, @Extra, @Premium, @Addressee, n.Province, n.City, n.Area, @Address, n.Postalcode,"
                + " @Phone, @Mobile, @CallBefore, @ReceiveTime, @TransferID, @PaymentTypeID, case when @Paid >= @Price + @Extra then 1 else 0 end, n.HouseCode, n.UserID, @Remark"
                + " from Notice n where n.NoticeCode = @NoticeCode returning SendCode",
                SqlHelper.Param("@NoticeCode", noticeCode), SqlHelper.Param("@Price", price), SqlHelper.Param("@Paid", paid), SqlHelper.Param("@Extra", extra),
                SqlHelper.Param("@Premium", premiumPartPrice), SqlHelper.Param("@Addressee", addressee), SqlHelper.Param("@Address", address), SqlHelper.Param("@Phone", phone),
                SqlHelper.Param("@Mobile", mobile), SqlHelper.Param("@CallBefore", callBefore), SqlHelper.Param("@ReceiveTime", receiveTime), SqlHelper.Param("@TransferID", transferID),
                SqlHelper.Param("@PaymentTypeID", paymentTypeID), SqlHelper.Param("@Remark", remark)));
        }

        /// <summary>
        /// 补发单: 订单的地区、仓库和用户, 待拣货 (1)
        /// </summary>
        public string AddAdditionOut(long formCode, decimal extra, string transferID, string phone, string mobile, string receiveTime, bool callBefore,
            string remark, string addressee, string address, string postalCode)
        {
            // A reissue starts at status 1, so it skips payment. Extra is the only money field
            // set. The payment type, region, house and user come from the order; the addressee,
            // address and postal code come from the arguments. A missing order gives an empty
            // string.
            return Convert.ToString(SqlHelper.ExecuteScalar("insert into SendForm(SendCode, FormCode, FormType, MoneyType, Extra, Addressee, Province, City, Area, Address, Postalcode, Phone, MobilePhone,"
                + " CallBefore, ReceiveTime, TransferID, PaymentTypeID, Status, HouseCode, UserID, UserName, Remark)"
                + " select " + NewCode + ", o.FormCode, 3, coalesce(o.MoneyType, 'CNY'), @Extra, @Addressee, o.Province, o.City, o.Area, @Address, @Postalcode, @Phone, @Mobile,"
                + " @CallBefore, @ReceiveTime, @TransferID, o.PaymentTypeID, 1, o.HouseCode, o.UserID, o.UserName, @Remark from OrderForm o where o.FormCode = @FormCode returning SendCode",
                SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@Extra", extra), SqlHelper.Param("@TransferID", transferID), SqlHelper.Param("@Phone", phone),
                SqlHelper.Param("@Mobile", mobile), SqlHelper.Param("@ReceiveTime", receiveTime), SqlHelper.Param("@CallBefore", callBefore), SqlHelper.Param("@Remark", remark),
                SqlHelper.Param("@Addressee", addressee), SqlHelper.Param("@Address", address), SqlHelper.Param("@Postalcode", postalCode)));
        }

        /// <summary>
        /// 订单尚未出库的订单发货单记入出库单
        /// </summary>
        public void SetOutStockByOrderForm(string orderFormCode, string outStockCode)
        {
            // FormCode is compared as text because the order code arrives as a string. Only type 1
            // forms with a null or empty outstock code are updated, so a form already assigned
            // keeps its code and a repeat call with another code changes nothing.
            SqlHelper.ExecuteNonQuery("update SendForm set OutStockCode = @OutStockCode, UpdateTime = localtimestamp where FormCode::text = @FormCode and FormType = 1 and coalesce(OutStockCode, '') = ''",
                SqlHelper.Param("@FormCode", orderFormCode), SqlHelper.Param("@OutStockCode", outStockCode));
        }

        /// <summary>
        /// 待拣货的换货发货单, condition 为附加条件 (可为空)
        /// </summary>
        public DataSet SearchChangeToSend(string condition)
        {
            // condition is spliced into the SQL text inside parentheses, so an or inside it cannot
            // reach past the type and status filter.
            return SqlHelper.ExecuteDataSet("select * from View_SendForm where FormType = 2 and Status = 1" + (string.IsNullOrEmpty(condition) ? "" : " and (" + condition + ")") + " order by CreateTime");
        }

        public int ChangeOutSend(string sendCode, string outStockCode)
        {
            return Send(sendCode, outStockCode, 2);
        }

        public int SendAppend(string sendCode, string outStockCode)
        {
            return Send(sendCode, outStockCode, 3);
        }

        /// <summary>
        /// condition: where 之后的条件, 可为空
        /// </summary>
        public DataSet Search(string condition)
        {
            // condition is spliced as is after where; results are newest first, with the larger
            // send code first on a tie.
            return SqlHelper.ExecuteDataSet("select * from View_SendForm" + (string.IsNullOrEmpty(condition) ? "" : " where " + condition) + " order by CreateTime desc, SendCode desc");
        }

        public DataSet SearchByPage(string condition, int pageSize, int pageNo, out int records, out int pages)
        {
            return SqlHelper.Paging("*", "View_SendForm", condition, "order by CreateTime desc, SendCode desc", pageSize, pageNo, out records, out pages);
        }

        public DataSet ListByOutstockCode(string outStockCode)
        {
            return SqlHelper.ExecuteDataSet("select * from View_SendForm where OutStockCode = @OutStockCode order by SendCode", SqlHelper.Param("@OutStockCode", outStockCode));
        }

        /// <summary>
        /// 状态为已发货 (2) 时记下发货时间
        /// </summary>
        public void UpdateStatus(string sendCode, int status)
        {
            // coalesce keeps the first send time, so setting status 2 again does not move it. Any
            // other status leaves SendTime unchanged, so moving back from 2 does not clear it.
            SqlHelper.ExecuteNonQuery("update SendForm set Status = @Status, SendTime = case when @Status = 2 then coalesce(SendTime, localtimestamp) else SendTime end, UpdateTime = localtimestamp where SendCode = @SendCode",
                SqlHelper.Param("@SendCode", sendCode), SqlHelper.Param("@Status", status));
        }

        /// <summary>
        /// 订单未付清且未作废的换货发货单
        /// </summary>
        public DataSet GetChangeUnpay(long formCode)
        {
            // Unpay is price plus extra minus paid, and only forms where it is positive are
            // returned: price 100, extra 10, paid 60 gives 50.
            return SqlHelper.ExecuteDataSet("select SendCode, FormCode, Price, Extra, PayedPrice, Price + Extra - PayedPrice as Unpay from SendForm"
                + " where FormCode = @FormCode and FormType = 2 and Status >= 0 and Price + Extra > PayedPrice order by SendCode", SqlHelper.Param("@FormCode", formCode));
        }

        public SqlDataReader View(string sendCode)
        {
            return SqlHelper.ExecuteReader("select * from View_SendForm where SendCode = @SendCode", SqlHelper.Param("@SendCode", sendCode));
        }

        /// <summary>
        /// 订单该类型最新的发货单
        /// </summary>
        public SqlDataReader ViewByOrderNo(long formCode, int formType)
        {
            // Takes the newest form by CreateTime, with the larger SendCode winning a tie, so the
            // reader holds at most one row.
            return SqlHelper.ExecuteReader("select * from View_SendForm where FormCode = @FormCode and FormType = @FormType order by CreateTime desc, SendCode desc limit 1",
                SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@FormType", formType));
        }

        public string GetSendCode(string outCode, long formCode)
        {
            // When several forms share the outstock code and order, the largest SendCode is
            // returned; when none match, Convert.ToString gives an empty string.
            return Convert.ToString(SqlHelper.ExecuteScalar("select SendCode from SendForm where OutStockCode = @OutStockCode and FormCode = @FormCode order by SendCode desc limit 1",
                SqlHelper.Param("@OutStockCode", outCode), SqlHelper.Param("@FormCode", formCode)));
        }

        /// <summary>
        /// 未出库、未作废、未发货的发货单可修改
        /// </summary>
        public bool CanCostForOrder(string sendCode)
        {
            // True only for status 0 or 1, with no send time and a null or empty outstock code; an
            // unknown send code gives false.
            return Convert.ToInt64(SqlHelper.ExecuteScalar("select count(*) from SendForm where SendCode = @SendCode and Status between 0 and 1 and SendTime is null and coalesce(OutStockCode, '') = ''",
                SqlHelper.Param("@SendCode", sendCode))) > 0;
        }

        public void CancelOut(string sendCode, string remark)
        {
            // The new remark is appended after a space. nullif and concat_ws skip a null or empty
            // old remark, so no leading space appears. Status becomes -1 whatever it was before,
            // including for forms already sent.
            SqlHelper.ExecuteNonQuery("update SendForm set Status = -1, Remark = concat_ws(' ', nullif(Remark, ''), @Remark), UpdateTime = localtimestamp where SendCode = @SendCode",
                SqlHelper.Param("@SendCode", sendCode), SqlHelper.Param("@Remark", remark));
        }

        public DataSet GetAllSend(long formCode)
        {
            // All forms of the order, cancelled ones included, oldest first.
            return SqlHelper.ExecuteDataSet("select * from View_SendForm where FormCode = @FormCode order by CreateTime, SendCode", SqlHelper.Param("@FormCode", formCode));
        }

        /// <summary>
        /// 订单已发出的发货单及其明细 (退货用)
        /// </summary>
        public DataSet GetAllSendForReturn(long formCode)
        {
            // Only forms that were actually sent (SendTime set) and not cancelled; one row per
            // detail line, in send order.
            return SqlHelper.ExecuteDataSet("select s.SendCode, s.FormType, s.SendTime, d.ProductCode, d.ProductName, d.Unit, d.Size, d.Amount, d.SellPrice, d.SuitCode, d.SuitRowNo"
                + " from SendForm s inner join SendDetail d on d.SendCode = s.SendCode where s.FormCode = @FormCode and s.Status >= 0 and s.SendTime is not null order by s.SendTime, d.AutoID",
                SqlHelper.Param("@FormCode", formCode));
        }

        public void Edit(string sendCode, decimal price, decimal paid, decimal extra, string transferID, string paymentTypeID, string phone, string mobile,
            string receiveTime, bool callBefore, string remark, string addressee, string address, string postalCode, decimal premiumPartPrice)
        {
            // The update does not look at Status; the editable test lives in CanCostForOrder.
            SqlHelper.ExecuteNonQuery("update SendForm set Price = @Price, PayedPrice = @Paid, Extra = @Extra, TransferID = @TransferID, PaymentTypeID = @PaymentTypeID, Phone = @Phone, MobilePhone = @Mobile,"
                + " ReceiveTime = @ReceiveTime, CallBefore = @CallBefore, Remark = @Remark, Addressee = @Addressee, Address = @Address, Postalcode = @Postalcode, PremiumPartPrice = @Premium, UpdateTime = localtimestamp"
                + " where SendCode = @SendCode",
                SqlHelper.Param("@SendCode", sendCode), SqlHelper.Param("@Price", price), SqlHelper.Param("@Paid", paid), SqlHelper.Param("@Extra", extra),
                SqlHelper.Param("@TransferID", transferID), SqlHelper.Param("@PaymentTypeID", paymentTypeID), SqlHelper.Param("@Phone", phone), SqlHelper.Param("@Mobile", mobile),
                SqlHelper.Param("@ReceiveTime", receiveTime), SqlHelper.Param("@CallBefore", callBefore), SqlHelper.Param("@Remark", remark), SqlHelper.Param("@Addressee", addressee),
                SqlHelper.Param("@Address", address), SqlHelper.Param("@Postalcode", postalCode), SqlHelper.Param("@Premium", premiumPartPrice));
        }

        /// <summary>
        /// 换货付款: 记录付款, 累加已付; 未付款的付清后转为待拣货
        /// </summary>
        public void PayForChange(string sendCode, string paymentID, string bank, decimal sum, string cardNo, string inputMan, string ip)
        {
            // Two statements in one command: the payment row is inserted, then PayedPrice grows by
            // sum. The status test adds sum to the old PayedPrice, because every expression in one
            // update sees the row as it was before the change. For example, price 100, extra 0,
            // paid 40 and sum 60 moves status 0 to 1. A form in any other status keeps it.
            SqlHelper.ExecuteNonQuery("insert into SendPayment(SendCode, PaymentTypeID, Bank, PaySum, CardNo, InputMan, IP) values(@SendCode, @PaymentID, @Bank, @Sum, @CardNo, @InputMan, @IP);"
                + " update SendForm set PayedPrice = PayedPrice + @Sum, Status = case when Status = 0 and PayedPrice + @Sum >= Price + Extra then 1 else Status end, UpdateTime = localtimestamp where SendCode = @SendCode",
                SqlHelper.Param("@SendCode", sendCode), SqlHelper.Param("@PaymentID", paymentID), SqlHelper.Param("@Bank", bank), SqlHelper.Param("@Sum", sum),
                SqlHelper.Param("@CardNo", cardNo), SqlHelper.Param("@InputMan", inputMan), SqlHelper.Param("@IP", ip));
        }

        /// <summary>
        /// 退回多付的换货款: 多付不足 sum 时不退, 返回 false
        /// </summary>
        public bool GetBackForChange(string sendCode, decimal sum, string remark, string inputMan, string ip)
        {
            // The update matches only when the overpayment, PayedPrice minus Price minus Extra, is
            // at least sum; paid 130 on price 100 and extra 10 allows refunds up to 20. The
            // payment row with a negative PaySum is inserted from u, so it is written only when
            // the update happened, and the count reports which case occurred.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("with u as (update SendForm set PayedPrice = PayedPrice - @Sum, UpdateTime = localtimestamp where SendCode = @SendCode and PayedPrice - Price - Extra >= @Sum returning SendCode),"
                + " p as (insert into SendPayment(SendCode, PaySum, Remark, InputMan, IP) select SendCode, -@Sum, @Remark, @InputMan, @IP from u) select count(*) from u",
                SqlHelper.Param("@SendCode", sendCode), SqlHelper.Param("@Sum", sum), SqlHelper.Param("@Remark", remark), SqlHelper.Param("@InputMan", inputMan), SqlHelper.Param("@IP", ip))) > 0;
        }

        public DataSet GetOrdersInfoBySendCodeArray(ArrayList sendCodeList)
        {
            // Send codes are spliced into the text by InList; an empty list returns no rows.
            return SqlHelper.ExecuteDataSet("select * from View_SendForm where SendCode in (" + InList(sendCodeList) + ") order by SendCode");
        }

        public int GetStatus(string sendCode)
        {
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select Status from SendForm where SendCode = @SendCode", SqlHelper.Param("@SendCode", sendCode)));
        }

        /// <summary>
        /// 配送结果: 更新配送状态并记配送日志 (类型 1)
        /// </summary>
        public int UpdateDistributeStatus(string sendCode, int distributeStatus, string distributeRemark, string oper, string ip, string log)
        {
            // The log row is inserted from u, so it exists only when the send code matched, and it
            // takes FormCode from the updated form. The return value is the number of forms
            // updated.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("with u as (update SendForm set DistributeStatus = @Status, DistributeRemark = @Remark, DistributeTime = localtimestamp where SendCode = @SendCode returning SendCode, FormCode),"
                + " l as (insert into SendLog(FormCode, SendCode, Operater, IP, LogTxt, TypeID) select FormCode, SendCode, @Oper, @IP, @Log, 1 from u) select count(*) from u",
                SqlHelper.Param("@SendCode", sendCode), SqlHelper.Param("@Status", distributeStatus), SqlHelper.Param("@Remark", distributeRemark),
                SqlHelper.Param("@Oper", oper), SqlHelper.Param("@IP", ip), SqlHelper.Param("@Log", log)));
        }

        /// <summary>
        /// 财务: 快递站点在时间段内 (配送时间) 某配送状态的发货单及应收款
        /// </summary>
        public DataSet GetForFinancy(DateTime beginTime, DateTime endTime, int stationID, int distributeStatus)
        {
            // Receivable is price plus extra minus paid. The window is on DistributeTime, with an
            // exclusive end, and stationID is matched against ExpressCompanyID.
            return SqlHelper.ExecuteDataSet("select SendCode, FormCode, FormType, DeliverMan, Price, Extra, PayedPrice, Price + Extra - PayedPrice as Receivable, DistributeTime from SendForm"
                + " where ExpressCompanyID = @StationID and DistributeStatus = @Status and DistributeTime >= @Begin and DistributeTime < @End order by DistributeTime, SendCode",
                SqlHelper.Param("@StationID", stationID), SqlHelper.Param("@Status", distributeStatus), SqlHelper.Param("@Begin", beginTime), SqlHelper.Param("@End", endTime));
        }

        /// <summary>
        /// 配送报表: 时间段内 (发货时间) 发出的某类发货单, 按配送员和配送状态计数
        /// </summary>
        public DataSet GetDeliverReport(DateTime beginTime, DateTime endTime, int stationID, int sendType)
        {
            // The window here is on SendTime, not DistributeTime. Forms with a null deliverer are
            // grouped under an empty name, and order by 1, 2 sorts by the deliverer and then the
            // status.
            return SqlHelper.ExecuteDataSet("select coalesce(DeliverMan, '') as DeliverMan, DistributeStatus, count(*) as Orders, sum(Price + Extra - PayedPrice) as Receivable from SendForm"
                + " where ExpressCompanyID = @StationID and FormType = @FormType and SendTime >= @Begin and SendTime < @End group by coalesce(DeliverMan, ''), DistributeStatus order by 1, 2",
                SqlHelper.Param("@StationID", stationID), SqlHelper.Param("@FormType", sendType), SqlHelper.Param("@Begin", beginTime), SqlHelper.Param("@End", endTime));
        }

        /// <summary>
        /// 分配配送员: 配送中 (1)
        /// </summary>
        public void UpdateDeliverMan(string sendCode, string deliverMan)
        {
            // Assigning sets DistributeTime to now, so the reports filtered on DistributeTime see
            // the assignment time until UpdateDistributeStatus overwrites it.
            SqlHelper.ExecuteNonQuery("update SendForm set DeliverMan = @DeliverMan, DistributeStatus = 1, DistributeTime = localtimestamp where SendCode = @SendCode",
                SqlHelper.Param("@SendCode", sendCode), SqlHelper.Param("@DeliverMan", deliverMan));
        }

        public void CancelDeliverMan(string sendCode)
        {
            // Fully undoes UpdateDeliverMan, back to status 0 with no time, whatever the current
            // delivery status.
            SqlHelper.ExecuteNonQuery("update SendForm set DeliverMan = null, DistributeStatus = 0, DistributeTime = null where SendCode = @SendCode", SqlHelper.Param("@SendCode", sendCode));
        }

        /// <summary>
        /// 已收款: 时间段内配送成功 (3) 的发货单按配送员汇总
        /// </summary>
        public DataSet GetGathered(DateTime beginTime, DateTime endTime, int stationID)
        {
            // Gathered sums, per deliverer, the unpaid remainder of each form delivered
            // successfully (status 3) within the DistributeTime window.
            return SqlHelper.ExecuteDataSet("select coalesce(DeliverMan, '') as DeliverMan, count(*) as Orders, sum(Price + Extra - PayedPrice) as Gathered from SendForm"
                + " where ExpressCompanyID = @StationID and DistributeStatus = 3 and DistributeTime >= @Begin and DistributeTime < @End group by coalesce(DeliverMan, '') order by 1",
                SqlHelper.Param("@StationID", stationID), SqlHelper.Param("@Begin", beginTime), SqlHelper.Param("@End", endTime));
        }

        /// <summary>
        /// orderNoList: 逗号分隔的订单号
        /// </summary>
        public DataSet GetDeliverManInfo(string orderNoList)
        {
            // The whole list is bound as one parameter. Spaces are removed before splitting, so
            // '1001, 1002' matches orders 1001 and 1002, and FormCode is compared as text.
            return SqlHelper.ExecuteDataSet("select SendCode, FormCode, DeliverMan, DistributeStatus, ExpressCompanyID, CompanyName from View_SendForm"
                + " where FormCode::text = any(string_to_array(replace(@List, ' ', ''), ',')) order by FormCode, SendCode", SqlHelper.Param("@List", orderNoList));
        }

        public void UpdateExpressCompany(ArrayList sendCodeList, int expressCompanyID)
        {
            // Send codes are spliced into the text by InList; an empty list updates nothing.
            SqlHelper.ExecuteNonQuery("update SendForm set ExpressCompanyID = @ExpressCompanyID, UpdateTime = localtimestamp where SendCode in (" + InList(sendCodeList) + ")",
                SqlHelper.Param("@ExpressCompanyID", expressCompanyID));
        }

        /// <summary>
        /// 待分配配送员: 时间段内发出、未分配的
        /// </summary>
        public DataTable PagingForAllocate(DateTime beginTime, DateTime endTime, int expressCompanyID, PagingInfo page)
        {
            // Only forms with no deliverer; Paging adds the station, the send time window and the
            // non-cancelled filter.
            return Paging("DeliverMan is null", beginTime, endTime, expressCompanyID, page);
        }

        public DataTable PagingAllocated(DateTime beginTime, DateTime endTime, int expressCompanyID, string deliverMan, PagingInfo page)
        {
            // A null or empty deliverer means every deliverer with status 1.
            return Paging("DistributeStatus = 1 and (@DeliverMan = '' or DeliverMan = @DeliverMan)", beginTime, endTime, expressCompanyID, page, SqlHelper.Param("@DeliverMan", deliverMan ?? ""));
        }

        public DataTable PagingForGathering(DateTime beginTime, DateTime endTime, int expressCompanyID, int distributeStatus, string deliverMan, PagingInfo page)
        {
            return Paging("DistributeStatus = @Status and (@DeliverMan = '' or DeliverMan = @DeliverMan)", beginTime, endTime, expressCompanyID, page,
                SqlHelper.Param("@Status", distributeStatus), SqlHelper.Param("@DeliverMan", deliverMan ?? ""));
        }

        /// <summary>
        /// 超期: 发出三天仍未配送成功或拒收的
        /// </summary>
        public DataTable PagingExpireOrders(DateTime beginTime, DateTime endTime, int stationID, PagingInfo page)
        {
            // The three-day limit counts from the database's current time, separately from the
            // begin and end arguments, which still bound SendTime; stationID is passed as the
            // express company.
            return Paging("DistributeStatus < 3 and SendTime < localtimestamp - interval '3 days'", beginTime, endTime, stationID, page);
        }

        /// <summary>
        /// condition: where 之后的条件
        /// </summary>
        public int GetCountByFormCode(string condition)
        {
            // condition is spliced as is after where; a null or empty condition counts every send
            // form.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from SendForm" + (string.IsNullOrEmpty(condition) ? "" : " where " + condition)));
        }

        /// <summary>
        /// 订单未作废的发货单上发出的商品编号
        /// </summary>
        public DataSet GetCodeByFormCode(long formCode)
        {
            // Cancelled forms are left out, and each product code appears once however many lines
            // or forms carry it.
            return SqlHelper.ExecuteDataSet("select distinct d.ProductCode from SendDetail d inner join SendForm s on s.SendCode = d.SendCode where s.FormCode = @FormCode and s.Status >= 0 order by d.ProductCode",
                SqlHelper.Param("@FormCode", formCode));
        }

        /// <summary>
        /// 待拣货的某类发货单出库: 记出库单, 已发货 (2)
        /// </summary>
        private static int Send(string sendCode, string outStockCode, int formType)
        {
            // Matches only a form of the given type in status 1, so a form that is unpaid, already
            // sent or of another type is left alone. The affected count comes back: 1 when
            // shipped, 0 otherwise.
            return SqlHelper.ExecuteNonQuery("update SendForm set OutStockCode = @OutStockCode, Status = 2, SendTime = localtimestamp, UpdateTime = localtimestamp where SendCode = @SendCode and FormType = @FormType and Status = 1",
                SqlHelper.Param("@SendCode", sendCode), SqlHelper.Param("@OutStockCode", outStockCode), SqlHelper.Param("@FormType", formType));
        }

        private static DataTable Paging(string where, DateTime beginTime, DateTime endTime, int expressCompanyID, PagingInfo page, params SqlParameter[] more)
        {
            // Slots 0 to 2 hold the fixed parameters, and the ones a caller passes for its where
            // fragment follow from index 3.
            SqlParameter[] parms = new SqlParameter[more.Length + 3];
            parms[0] = SqlHelper.Param("@Begin", beginTime);
            parms[1] = SqlHelper.Param("@End", endTime);
            parms[2] = SqlHelper.Param("@ExpressCompanyID", expressCompanyID);
            more.CopyTo(parms, 3);
            int records;
            int pages;
            // The caller's fragment is appended with and after the fixed filters, so it has to be
            // a complete condition whose parameters are among parms.
            DataSet ds = SqlHelper.Paging("*", "View_SendForm", "ExpressCompanyID = @ExpressCompanyID and SendTime >= @Begin and SendTime < @End and Status >= 0 and " + where,
                "order by SendTime, SendCode", page.PageSize, page.PageNo, out records, out pages, parms);
            // The totals are written back into the page object the caller passed in.
            page.Records = records;
            page.Pages = pages;
            return ds.Tables[0];
        }

        private static string InList(ArrayList values)
        {
            // An empty list becomes the literal null, so in (null) matches no row instead of
            // producing in (), which is not valid SQL.
            return values.Count == 0 ? "null" : Selnotec.ERP.Common.Data.Common.ValueArrayToQueryString(values.ToArray());
        }
    }
}
