/*
 * Reads and writes return/exchange form headers in ReturnsForm: creating, editing, cancelling,
 * searching, and the money figures taken from them (amount still refundable on an order, refund
 * after deductions, gift-card share, refund left after an on-site exchange). The writes share the
 * parameter array from VoucherParams. Inserts use the Insert column list with InsertList, which
 * MatchParcel also runs inside a CTE to create a form and link it to a batch parcel in one
 * statement. Cancelled forms (Status -1) drop out of the money sums, and Update and Cancel only
 * touch status 0. AnalyzeStatus goes from 1 to 2 when an exception is accepted, and after that the
 * points are taken back once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Selnotec.DataStructure;
using Selnotec.ERP.Model.Stock.Voucher;

namespace Selnotec.ERP.DAL.Stock.Voucher
{
    /// <summary>
    /// 退换货单. condition 为 " and ..." 条件 (r: 退换货单, d: 明细)
    /// </summary>
    public class ReturnsForm
    {
        /// <summary>
        /// Ends with a space so a where clause can follow. A null TransferPrice or ReturnMoney
        /// reads as 0, and the company name comes from a left join.
        /// </summary>
        private const string Heads = "select r.ReturnsCode, r.ReturnsType, r.NoticeCode, r.FormCode, r.NewFormCode, r.HouseCode, r.CreateTime, r.InTime, r.Remark, r.Maker, r.MakerName, r.Operator, " +
            "coalesce(r.TransferPrice, 0) as TransferPrice, r.ProductSum, r.TotalSum, coalesce(r.ReturnMoney, 0) as ReturnMoney, r.Status, r.ExpressCompanyID, e.CompanyName as Companyname, r.ReasonID, " +
            "r.CiXiu, r.ZhiBan, r.PackageSum, r.BatchNo, r.ParcelNo, r.IsUnClear, r.AnalyzeStatus, r.AcceptID from ReturnsForm r left join ExpressCompany e on e.ExpressCompanyID = r.ExpressCompanyID ";
        /// <summary>
        /// The 23 columns here match InsertList position by position; a column added to one needs
        /// the same place in the other.
        /// </summary>
        private const string Insert = "insert into ReturnsForm(ReturnsCode, ReturnsType, NoticeCode, FormCode, NewFormCode, HouseCode, Remark, Maker, MakerName, TransferPrice, ProductSum, TotalSum, ReturnMoney, " +
            "ExpressCompanyID, ReasonID, CiXiu, ZhiBan, PackageSum, BatchNo, ParcelNo, IsUnClear, Ip, Operator) ";
        private const string InsertList = "@Code, @Type, @NoticeCode::varchar, @FormCode, @NewFormCode::bigint, @HouseCode::varchar, @Remark::varchar, @Maker::varchar, @MakerName::varchar, @Freight, @ProductSum, " +
            "@TotalSum, @ReturnMoney, @ExpressCompanyID, @ReasonID::varchar, @CiXiu, @ZhiBan, @PackageSum, @BatchNo::varchar, @ParcelNo::varchar, coalesce(@IsUnClear::boolean, false), @Ip::varchar, @Operator::varchar";
        /// <summary>
        /// InsertList is kept apart from the values wrapper so MatchParcel can use it inside an
        /// insert … select.
        /// </summary>
        private const string InsertValues = "values (" + InsertList + ")";
        /// <summary>
        /// Order price minus the ReturnMoney of every non-cancelled form on that order, with no
        /// floor at 0. Example: price 300, active forms of 100 and 50 and a cancelled one of 80
        /// give 150.
        /// </summary>
        private const string CanReturnMoney = "select coalesce((select Price from OrderForm where FormCode = @FormCode), 0) - coalesce((select sum(ReturnMoney) from ReturnsForm where FormCode = @FormCode and Status <> -1), 0)";
        /// <summary>
        /// Example: ReturnMoney 100 with deductions 10, 5 and 2 gives 83; deductions larger than
        /// the money give 0.
        /// </summary>
        private const string RefundMoney = "greatest(coalesce(r.ReturnMoney, 0) - r.CiXiu - r.ZhiBan - r.PackageSum, 0)";
        /// <summary>
        /// {0} is replaced by the order expression. It sums non-cancelled payments on that order
        /// whose payment type has CardType 'A'.
        /// </summary>
        private const string GiftCardPaid = "(select coalesce(sum(o.PaymentSum), 0) from OrderPayment o join PaymentType t on t.PaymentTypeID = o.PaymentTypeID where o.FormCode = {0} and t.CardType = 'A' and not o.IsCancel)";
        /// <summary>
        /// Removes single quotes and spaces, then splits on commas; e.g. "'R1', 'R2'" becomes
        /// {R1,R2} for "= any(...)".
        /// </summary>
        private const string CodeList = "any(string_to_array(replace(replace(@List, '''', ''), ' ', ''), ','))";

        public bool Update(ReturnInVoucher voucher)
        {
            // Only a form at status 0 changes; otherwise false. NoticeCode, type and warehouse are
            // left as they are.
            return SqlHelper.ExecuteNonQuery("update ReturnsForm set Remark = @Remark, TransferPrice = @Freight, ProductSum = @ProductSum, TotalSum = @TotalSum, ReturnMoney = @ReturnMoney, ExpressCompanyID = @ExpressCompanyID, " +
                "ReasonID = @ReasonID, CiXiu = @CiXiu, ZhiBan = @ZhiBan, PackageSum = @PackageSum where ReturnsCode = @Code and Status = 0", VoucherParams(voucher, null, null, null, false, null, null)) > 0;
        }

        /// <summary>
        /// 修改后返回该订单尚可退的金额
        /// </summary>
        public decimal UpdateReturnsForm(ReturnInVoucher voucher)
        {
            // The bool from Update is not checked, so the remaining amount comes back even if no
            // row was changed.
            Update(voucher);
            return GetCanReturnMoney(voucher.OrderCode);
        }

        /// <summary>
        /// 新建后返回该订单尚可退的金额
        /// </summary>
        public decimal CreateReturnsForm(ReturnInVoucher voucher)
        {
            // The new form's ReturnMoney is already part of the sum, unless it was created with
            // status -1.
            Create(voucher);
            return GetCanReturnMoney(voucher.OrderCode);
        }

        public void Create(ReturnInVoucher voucher)
        {
            // With no operator given, Maker is the voucher's Inputer, or null if that is null.
            // Batch, parcel, IP, operator and NewFormCode are null, and IsUnClear is false.
            SqlHelper.ExecuteNonQuery(Insert + InsertValues, VoucherParams(voucher, null, null, null, false, null, null));
        }

        public SqlDataReader View(string returnsCode)
        {
            // The caller must read and dispose the returned reader.
            return SqlHelper.ExecuteReader(Heads + "where r.ReturnsCode = @Code", SqlHelper.Param("@Code", returnsCode));
        }

        public DataSet GetByFormCode(long orderID)
        {
            return SqlHelper.ExecuteDataSet(Heads + "where r.FormCode = @FormCode order by r.ReturnsCode", SqlHelper.Param("@FormCode", orderID));
        }

        public DataSet Search(string condition)
        {
            // "1=1" lets condition begin with " and "; an empty condition lists every form.
            return SqlHelper.ExecuteDataSet(Heads + "where 1=1 " + condition + " order by r.ReturnsCode");
        }

        /// <summary>
        /// 订单金额减去未取消的退换货单的退款
        /// </summary>
        public decimal GetCanReturnMoney(long formCode)
        {
            // Always yields a number, because both subqueries are wrapped in coalesce.
            return Convert.ToDecimal(SqlHelper.ExecuteScalar(CanReturnMoney, SqlHelper.Param("@FormCode", formCode)));
        }

        public DataSet GetCancelByFormCode(long formCode)
        {
            // Only cancelled forms (Status -1) of the order.
            return SqlHelper.ExecuteDataSet(Heads + "where r.FormCode = @FormCode and r.Status = -1 order by r.ReturnsCode", SqlHelper.Param("@FormCode", formCode));
        }

        public DataSet GetChangeByFormCode(long formCode)
        {
            // Type 1 is the type GetOrderTask labels 换货; cancelled forms are left out.
            return SqlHelper.ExecuteDataSet(Heads + "where r.FormCode = @FormCode and r.ReturnsType = 1 and r.Status <> -1 order by r.ReturnsCode", SqlHelper.Param("@FormCode", formCode));
        }

        /// <summary>
        /// 取消待入库的单据, 返回取消的张数
        /// </summary>
        public int Cancel(string returnsCode, string oper, string ip, string reason)
        {
            // Returns 0 when the form is missing or no longer at status 0; the cancel time is the
            // database's local timestamp.
            return SqlHelper.ExecuteNonQuery("update ReturnsForm set Status = -1, CancelOper = @Oper, Ip = @Ip, CancelReason = @Reason, CancelTime = localtimestamp where ReturnsCode = @Code and Status = 0",
                SqlHelper.Param("@Code", returnsCode), SqlHelper.Param("@Oper", oper), SqlHelper.Param("@Ip", ip), SqlHelper.Param("@Reason", reason));
        }

        public void UpdateReturnsReason(ReturnInVoucher voucher)
        {
            // There is no status check, so the reason and remark change at any status.
            SqlHelper.ExecuteNonQuery("update ReturnsForm set ReasonID = @ReasonID, Remark = @Remark where ReturnsCode = @Code",
                SqlHelper.Param("@Code", voucher.Code), SqlHelper.Param("@ReasonID", voucher.ReasonID), SqlHelper.Param("@Remark", voucher.Remark));
        }

        public void EditReturn(int editType, ReturnInVoucher voucher, string batchNo, string oper)
        {
            // Parcel, fee, IsUnClear and IP are passed as null, so the update path keeps their
            // stored values.
            EditReturn(editType, voucher, batchNo, oper, null, null, null, null);
        }

        public void EditReturn(int editType, ReturnInVoucher voucher, string batchNo, string oper, string ip)
        {
            // Same as above, but the IP is passed on.
            EditReturn(editType, voucher, batchNo, oper, null, null, null, ip);
        }

        /// <summary>
        /// editType 1: 在批次中新建退换货单 (单号已生成); 其它: 把已有单据归入批次并改金额
        /// </summary>
        public void EditReturn(int editType, ReturnInVoucher voucher, string batchNo, string oper, string parcelNo, decimal? transferFee, bool? isUnClear, string ip)
        {
            // The insert path (editType 1) stores batchNo and parcelNo, uses oper as Operator and
            // as Maker when Inputer is null, and a non-null transferFee replaces the voucher's
            // freight. The update path moves the form into batchNo and overwrites the sums and
            // Operator, even with null. coalesce keeps the stored TransferPrice, ParcelNo,
            // IsUnClear and Ip when the argument is null. Example: transferFee null leaves
            // TransferPrice as it is; 8.5 sets it to 8.5. The update has no status filter.
            SqlHelper.ExecuteNonQuery(editType == 1 ? Insert + InsertValues : "update ReturnsForm set BatchNo = @BatchNo, ProductSum = @ProductSum, TotalSum = @TotalSum, ReturnMoney = @ReturnMoney, " +
                "TransferPrice = coalesce(@Fee, TransferPrice), ParcelNo = coalesce(@ParcelNo, ParcelNo), IsUnClear = coalesce(@IsUnClear::boolean, IsUnClear), Ip = coalesce(@Ip, Ip), Operator = @Operator where ReturnsCode = @Code",
                VoucherParams(voucher, batchNo, oper, parcelNo, isUnClear, ip, transferFee));
        }

        public DataSet QueryByReturnsCode(string returnsCode, int status)
        {
            // Returns rows only when the form has exactly the given status.
            return SqlHelper.ExecuteDataSet(Heads + "where r.ReturnsCode = @Code and r.Status = @Status", SqlHelper.Param("@Code", returnsCode), SqlHelper.Param("@Status", status));
        }

        /// <summary>
        /// index 0: 单据; 1: 明细
        /// </summary>
        public DataSet QueryByCondition(int index, string condition)
        {
            // Any index other than 0 returns one row per detail line instead of one per form.
            return SqlHelper.ExecuteDataSet(index == 0 ? Heads + "where 1=1 " + condition + " order by r.ReturnsCode"
                : "select r.ReturnsCode, r.ReturnsType, r.FormCode, r.HouseCode, r.Status, d.ProductCode, d.ProductName, d.Size, d.Amount, d.SellPrice, d.ReasonID from ReturnsForm r " +
                  "join ReturnsDetail d on d.ReturnsCode = r.ReturnsCode where 1=1 " + condition + " order by r.ReturnsCode, d.ID");
        }

        /// <summary>
        /// 退换总单入库
        /// </summary>
        public bool EditReturnIn(ReturnBatchHead head, string oper)
        {
            // The whole booking-in is done by the database function ReturnBatch_BookIn, and its
            // result becomes the return value.
            return Convert.ToBoolean(SqlHelper.ExecuteScalar("select ReturnBatch_BookIn(@BatchNo, @Status, @Oper)", SqlHelper.Param("@BatchNo", head.BatchNo), SqlHelper.Param("@Status", head.Status),
                SqlHelper.Param("@Oper", oper)));
        }

        /// <summary>
        /// 在调用方的工作单元内入库
        /// </summary>
        public bool EditReturnInByUnit(ReturnBatchHead head, string oper)
        {
            // Makes the same call as EditReturnIn.
            return EditReturnIn(head, oper);
        }

        /// <summary>
        /// 退款: 退款金额减去次修、制版和包装扣款
        /// </summary>
        public decimal GetRefundMoney(string returnsCode)
        {
            // A missing form gives 0.
            return Convert.ToDecimal(SqlHelper.ExecuteScalar("select coalesce((select " + RefundMoney + " from ReturnsForm r where r.ReturnsCode = @Code), 0)", SqlHelper.Param("@Code", returnsCode)));
        }

        /// <summary>
        /// 退回礼品卡的金额: 不超过订单用礼品卡支付的金额
        /// </summary>
        public decimal GetGiftCardMoney(string returnsCode)
        {
            // Capped by the gift-card payments on the form's own order. Example: ReturnMoney 200
            // with 120 paid by card gives 120; a missing form gives 0.
            return Convert.ToDecimal(SqlHelper.ExecuteScalar("select coalesce((select least(coalesce(r.ReturnMoney, 0), " + string.Format(GiftCardPaid, "r.FormCode") + ") from ReturnsForm r where r.ReturnsCode = @Code), 0)",
                SqlHelper.Param("@Code", returnsCode)));
        }

        public decimal GetGiftCardMoney(long formCode)
        {
            // Sums all non-cancelled forms of the order before capping. Example: forms of 50 and
            // 100 with 120 paid by card give 120.
            return Convert.ToDecimal(SqlHelper.ExecuteScalar("select least(coalesce((select sum(ReturnMoney) from ReturnsForm where FormCode = @FormCode and Status <> -1), 0), " + string.Format(GiftCardPaid, "@FormCode") + ")",
                SqlHelper.Param("@FormCode", formCode)));
        }

        /// <summary>
        /// 现场换货: 记下换出的新订单
        /// </summary>
        public void CreateReplaceMent(ReturnInVoucher voucher, long newFormCode)
        {
            // Same insert as Create, except NewFormCode records the order handed out in exchange.
            SqlHelper.ExecuteNonQuery(Insert + InsertValues, VoucherParams(voucher, null, null, null, false, null, null, newFormCode));
        }

        /// <summary>
        /// 退款中未被换货新订单用去的金额
        /// </summary>
        public decimal GetCanUseMoney(string returnsCode)
        {
            // The refund minus the new order's price, floored at 0; with no new order the full
            // refund is returned. Example: refund 83 and new order 60 give 23.
            return Convert.ToDecimal(SqlHelper.ExecuteScalar("select coalesce((select greatest(" + RefundMoney + " - coalesce(o.Price, 0), 0) from ReturnsForm r left join OrderForm o on o.FormCode = r.NewFormCode " +
                "where r.ReturnsCode = @Code), 0)", SqlHelper.Param("@Code", returnsCode)));
        }

        public bool IsOnSiteReplacement(string returnsCode)
        {
            // True when the form exists and has a NewFormCode.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from ReturnsForm where ReturnsCode = @Code and NewFormCode is not null", SqlHelper.Param("@Code", returnsCode))) > 0;
        }

        /// <summary>
        /// 订单是否有不止一张未取消的退货单
        /// </summary>
        public bool IfReturnRecordRepeated(long formCode)
        {
            // Counts only type-0 forms that are not cancelled; exactly one form still gives false.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from ReturnsForm where FormCode = @FormCode and ReturnsType = 0 and Status <> -1", SqlHelper.Param("@FormCode", formCode))) > 1;
        }

        /// <summary>
        /// 批次中该订单 (同一快递公司) 未匹配的包裹, 生成退换货单并与之匹配
        /// </summary>
        public bool ParcelDetailMatchingOrder(ReturnInVoucher voucher, string staffNameAndNo, string userIp, string batchNo)
        {
            // staffNameAndNo becomes both Maker and Operator, and the parcel must have the
            // voucher's express company.
            return MatchParcel(voucher, staffNameAndNo, staffNameAndNo, userIp, batchNo, false);
        }

        /// <summary>
        /// 同上, 不论快递公司
        /// </summary>
        public bool ParcelDetailMatchingOrderWithoutUnit(ReturnInVoucher voucher, string staffNameAndNo, string staffNo, string userIp, string batchNo)
        {
            // staffNo becomes Operator while staffNameAndNo stays Maker, and the express company
            // is not checked.
            return MatchParcel(voucher, staffNameAndNo, staffNo, userIp, batchNo, true);
        }

        /// <summary>
        /// 库房中是否有该商品待入库的退换货
        /// </summary>
        public bool GetRerutnExistByProductAndHouse(string productCode, string houseCode)
        {
            // Only forms at status 0 in that warehouse count.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from ReturnsForm r join ReturnsDetail d on d.ReturnsCode = r.ReturnsCode where r.HouseCode = @HouseCode and d.ProductCode = @ProductCode and r.Status = 0",
                SqlHelper.Param("@HouseCode", houseCode), SqlHelper.Param("@ProductCode", productCode))) > 0;
        }

        public DataSet GetOrderTask(long orderId)
        {
            // Types 0–3 get fixed labels and any other value is labelled 退换批次; rows are in
            // creation order.
            return SqlHelper.ExecuteDataSet("select r.ReturnsType, case r.ReturnsType when 0 then '退货' when 1 then '换货' when 2 then '拒收' when 3 then '退换货' else '退换批次' end as TaskName, r.ReturnsCode, r.Status " +
                "from ReturnsForm r where r.FormCode = @FormCode order by r.CreateTime, r.ReturnsCode", SqlHelper.Param("@FormCode", orderId));
        }

        /// <summary>
        /// returnCodeList: 逗号分隔的单号 (可带引号)
        /// </summary>
        public int GetProductCount(string returnCodeList)
        {
            // A null list is sent as "". Quantities of every listed form are summed, and no match
            // gives 0.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select coalesce(sum(Amount), 0) from ReturnsDetail where ReturnsCode = " + CodeList, SqlHelper.Param("@List", returnCodeList ?? "")));
        }

        public int GetSKUCount(string returnCodeList)
        {
            // Counts distinct products across all the listed forms.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(distinct ProductCode) from ReturnsDetail where ReturnsCode = " + CodeList, SqlHelper.Param("@List", returnCodeList ?? "")));
        }

        public string GetParcelNoByReturnsCode(string returnsCode)
        {
            // Convert.ToString gives "" when the form is missing or its ParcelNo is null.
            return Convert.ToString(SqlHelper.ExecuteScalar("select ParcelNo from ReturnsForm where ReturnsCode = @Code", SqlHelper.Param("@Code", returnsCode)));
        }

        /// <summary>
        /// 受理分析异常的单据, 生成受理单号
        /// </summary>
        public bool AcceptAnalyzeException(string returnsId, out string acceptId)
        {
            // Only a form at AnalyzeStatus 1 moves to 2 and gets a serial from
            // VoucherSerialNumber_Get with prefix 'SL' and its warehouse (null as ''). With no
            // match nothing is returned, and acceptId becomes "".
            acceptId = Convert.ToString(SqlHelper.ExecuteScalar("update ReturnsForm set AnalyzeStatus = 2, AcceptID = VoucherSerialNumber_Get('SL', coalesce(HouseCode, ''), 4) " +
                "where ReturnsCode = @Code and AnalyzeStatus = 1 returning AcceptID", SqlHelper.Param("@Code", returnsId)));
            // True only when an id came back, meaning this call made the change.
            return !string.IsNullOrEmpty(acceptId);
        }

        /// <summary>
        /// 已受理的单据: 扣回退货商品的积分并记积分流水 (只扣一次)
        /// </summary>
        public bool AcceptAnalyzeExceptionUpdateUserPoints(string returnsId)
        {
            // p yields a row only when the form is at AnalyzeStatus 2 and no PointsIO row has this
            // form as RelateCode, which keeps the deduction to one. Points sum product points
            // (first 7 characters of the code) × amount; lines with no Product row add nothing. b
            // subtracts from the user's Bank row only when points > 0, and a negative PointsIO row
            // is written for the updated bank row. Example: 2 of a 15-point product logs −30. A
            // repeat call, zero points or no Bank row give false.
            return SqlHelper.ExecuteNonQuery("with p as (select o.UserID, (select coalesce(sum(pr.Points * d.Amount), 0) from ReturnsDetail d join Product pr on pr.ProductCode = left(d.ProductCode, 7) " +
                "where d.ReturnsCode = r.ReturnsCode)::int as Points from ReturnsForm r join OrderForm o on o.FormCode = r.FormCode where r.ReturnsCode = @Code and r.AnalyzeStatus = 2 " +
                "and not exists (select 1 from PointsIO i where i.RelateCode = r.ReturnsCode)), " +
                "b as (update Bank set Points = Bank.Points - p.Points from p where Bank.UserID = p.UserID and p.Points > 0 returning Bank.UserID) " +
                "insert into PointsIO(UserID, Points, RelateCode, Remark) select p.UserID, -p.Points, @Code, '退货扣回积分' from p join b on b.UserID = p.UserID", SqlHelper.Param("@Code", returnsId)) > 0;
        }

        public bool IsAcceptMade(string acceptId)
        {
            // True when any form already carries this accept id.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from ReturnsForm where AcceptID = @AcceptID", SqlHelper.Param("@AcceptID", acceptId))) > 0;
        }

        public IList<string> GetAnalyzeExceptionReturnsCode()
        {
            List<string> codes = new List<string>();
            // Forms waiting for their analysis exception to be accepted (AnalyzeStatus 1), in code
            // order.
            foreach (DataRow row in SqlHelper.ExecuteDataTable("select ReturnsCode from ReturnsForm where AnalyzeStatus = 1 order by ReturnsCode").Rows)
            {
                // The cast to string assumes ReturnsCode is not null.
                codes.Add((string)row["ReturnsCode"]);
            }
            return codes;
        }

        public void UpdateAnalyzeExceptionStatus(string returnsId, int status)
        {
            // Sets the status whatever the current one is.
            SqlHelper.ExecuteNonQuery("update ReturnsForm set AnalyzeStatus = @Status where ReturnsCode = @Code", SqlHelper.Param("@Code", returnsId), SqlHelper.Param("@Status", status));
        }

        /// <summary>
        /// 已入库未分析的拒收单: (单号, 订单号)
        /// </summary>
        public IList<Pair<string, string>> GetReturnOnSiteRejectReturnsCode()
        {
            // Type 2, the type GetOrderTask labels 拒收.
            return Unanalyzed(2);
        }

        /// <summary>
        /// 已入库未分析的退货单: (单号, 订单号)
        /// </summary>
        public IList<Pair<string, string>> GetReturnReceiptNormalReturnsCode()
        {
            // Type 0, the type GetOrderTask labels 退货.
            return Unanalyzed(0);
        }

        private static IList<Pair<string, string>> Unanalyzed(int returnsType)
        {
            List<Pair<string, string>> codes = new List<Pair<string, string>>();
            // Only booked-in forms (Status 1) not yet analysed (AnalyzeStatus 0). FormCode is cast
            // to varchar so both halves of the pair are strings.
            foreach (DataRow row in SqlHelper.ExecuteDataTable("select ReturnsCode, FormCode::varchar as FormCode from ReturnsForm where ReturnsType = @Type and Status = 1 and AnalyzeStatus = 0 order by ReturnsCode",
                SqlHelper.Param("@Type", returnsType)).Rows)
            {
                // The first value is the return code and the second the order code.
                codes.Add(new Pair<string, string>((string)row["ReturnsCode"], row["FormCode"].ToString()));
            }
            return codes;
        }

        private static bool MatchParcel(ReturnInVoucher voucher, string staffNameAndNo, string staffNo, string userIp, string batchNo, bool anyUnit)
        {
            // staffNo goes in as oper, so it is Operator and the Maker fallback; the parcel number
            // is null because the SQL takes it from x.
            List<SqlParameter> parms = new List<SqlParameter>(VoucherParams(voucher, batchNo, staffNo, null, false, userIp, null));
            parms.Add(SqlHelper.Param("@AnyUnit", anyUnit));
            // The removal keeps a single @Maker, so the one added next holds whatever the
            // voucher's Inputer is.
            parms.RemoveAll(delegate(SqlParameter p) { return p.ParameterName == "@Maker"; });
            parms.Add(SqlHelper.Param("@Maker", staffNameAndNo));
            // x picks the lowest-numbered unmatched parcel of this order in the batch, with the
            // same express company unless @AnyUnit. i inserts a form whose ParcelNo comes from x,
            // and the update writes the new code onto that parcel. With no such parcel x is empty,
            // nothing is inserted, and false is returned. Example: parcel 001 already matched with
            // 002 and 003 free links 002.
            return SqlHelper.ExecuteNonQuery("with x as (select BatchNo, ParcelNo from ReturnBatchDetail where BatchNo = @BatchNo and FormCode = @FormCode and ReturnsCode is null " +
                "and (@AnyUnit or ExpressCompanyID = @ExpressCompanyID) order by ParcelNo limit 1), i as (" + Insert + "select " + InsertList.Replace("@ParcelNo::varchar", "x.ParcelNo") +
                " from x returning ReturnsCode) update ReturnBatchDetail d set ReturnsCode = i.ReturnsCode from x, i where d.BatchNo = x.BatchNo and d.ParcelNo = x.ParcelNo", parms.ToArray()) > 0;
        }

        private static SqlParameter[] VoucherParams(ReturnInVoucher v, string batchNo, string oper, string parcelNo, bool? isUnClear, string ip, decimal? fee, long? newFormCode = null)
        {
            // Maker falls back to oper when Inputer is null. A non-null fee replaces the voucher's
            // Freight, and @Fee is passed as well for the coalesce in the EditReturn update.
            // VoucherType is sent as a short.
            return new SqlParameter[] { SqlHelper.Param("@Code", v.Code), SqlHelper.Param("@Type", (short)v.VoucherType), SqlHelper.Param("@NoticeCode", v.NoticeCode), SqlHelper.Param("@FormCode", v.OrderCode),
                SqlHelper.Param("@NewFormCode", newFormCode), SqlHelper.Param("@HouseCode", v.HouseCode), SqlHelper.Param("@Remark", v.Remark), SqlHelper.Param("@Maker", v.Inputer ?? oper),
                SqlHelper.Param("@MakerName", v.InputerName), SqlHelper.Param("@Freight", fee ?? v.Freight), SqlHelper.Param("@ProductSum", v.ProductSum), SqlHelper.Param("@TotalSum", v.TotalSum),
                SqlHelper.Param("@ReturnMoney", v.ReturnMoney), SqlHelper.Param("@ExpressCompanyID", v.ExpressCompanyID), SqlHelper.Param("@ReasonID", v.ReasonID), SqlHelper.Param("@CiXiu", v.CiXiu),
                SqlHelper.Param("@ZhiBan", v.ZhiBan), SqlHelper.Param("@PackageSum", v.PackageSum), SqlHelper.Param("@BatchNo", batchNo), SqlHelper.Param("@ParcelNo", parcelNo),
                SqlHelper.Param("@IsUnClear", isUnClear), SqlHelper.Param("@Ip", ip), SqlHelper.Param("@Operator", oper), SqlHelper.Param("@Fee", fee) };
        }
    }
}
