/*
 * Data access for after-sales return and exchange notices. It covers creation, status and field
 * changes, printing, assigning a station and deliver man, and lookups by order. Reads use
 * NoticeView, which adds CompanyName to vNotice. Paged lists go through Page, which pages that
 * view newest first and writes the counts into the caller's PagingInfo. The filtered lists build
 * their where text and parameter list step by step, adding a filter only when its argument is set.
 * Every update also stamps UpdateTime.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.Common.Data;

namespace Selnotec.ERP.DAL.Order.AfterSales
{
    /// <summary>
    /// 退换货通知单; 站点即配送站 (快递公司)
    /// </summary>
    public class Notice
    {
        /// <summary>
        /// The left join keeps notices with no express company yet; their CompanyName is null.
        /// </summary>
        private const string NoticeView = "vNotice v left join ExpressCompany ec on ec.ExpressCompanyID = v.ExpressCompanyID";

        public string Add(byte noticeType, long formCode, int userID, string houseCode, string moneyType, string countryID, string province, string city, string area, string addressee, string phone, string mobilePhone, string address, string postalcode, string transferID, string paymentTypeID, bool callBefore, string receiveTime, string remark, decimal totalSum, decimal additionalPrice, string maker, string reasonID, string reason, int status, int refundType, int getType)
        {
            // noticeType is widened to short for its parameter. The returning clause gives the
            // generated NoticeCode, which is returned as a string.
            return Convert.ToString(SqlHelper.ExecuteScalar("insert into Notice(NoticeType, FormCode, UserID, HouseCode, MoneyType, CountryID, Province, City, Area, Addressee, Phone, MobilePhone, Address, Postalcode, " +
                "TransferID, PaymentTypeID, CallBefore, ReceiveTime, Remark, TotalSum, AdditionalPrice, Maker, ReasonID, Reason, Status, RefundType, GetType) values(@NoticeType, @FormCode, @UserID, @HouseCode, " +
                "@MoneyType, @CountryID, @Province, @City, @Area, @Addressee, @Phone, @MobilePhone, @Address, @Postalcode, @TransferID, @PaymentTypeID, @CallBefore, @ReceiveTime, @Remark, @TotalSum, " +
                "@AdditionalPrice, @Maker, @ReasonID, @Reason, @Status, @RefundType, @GetType) returning NoticeCode",
                SqlHelper.Param("@NoticeType", (short)noticeType), SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@UserID", userID), SqlHelper.Param("@HouseCode", houseCode),
                SqlHelper.Param("@MoneyType", moneyType), SqlHelper.Param("@CountryID", countryID), SqlHelper.Param("@Province", province), SqlHelper.Param("@City", city),
                SqlHelper.Param("@Area", area), SqlHelper.Param("@Addressee", addressee), SqlHelper.Param("@Phone", phone), SqlHelper.Param("@MobilePhone", mobilePhone),
                SqlHelper.Param("@Address", address), SqlHelper.Param("@Postalcode", postalcode), SqlHelper.Param("@TransferID", transferID), SqlHelper.Param("@PaymentTypeID", paymentTypeID),
                SqlHelper.Param("@CallBefore", callBefore), SqlHelper.Param("@ReceiveTime", receiveTime), SqlHelper.Param("@Remark", remark), SqlHelper.Param("@TotalSum", totalSum),
                SqlHelper.Param("@AdditionalPrice", additionalPrice), SqlHelper.Param("@Maker", maker), SqlHelper.Param("@ReasonID", reasonID), SqlHelper.Param("@Reason", reason),
                SqlHelper.Param("@Status", status), SqlHelper.Param("@RefundType", refundType), SqlHelper.Param("@GetType", getType)));
        }

        public SqlDataReader View(string noticeCode)
        {
            // Returns an open reader, which the caller has to close.
            return SqlHelper.ExecuteReader("select v.*, ec.CompanyName from " + NoticeView + " where v.NoticeCode = @NoticeCode", SqlHelper.Param("@NoticeCode", noticeCode));
        }

        public DataSet PagingByCondition(string condition, int pageSize, int pageNo, out int records, out int pages)
        {
            // condition is used as the where text exactly as given, and no parameters are passed.
            // Any values must therefore already be in the text.
            return SqlHelper.Paging("v.*, ec.CompanyName", NoticeView, condition, "order by v.CreateTime desc, v.NoticeCode desc", pageSize, pageNo, out records, out pages);
        }

        public void UpdateStatus(string noticeCode, int status)
        {
            // Changes only Status and UpdateTime.
            SqlHelper.ExecuteNonQuery("update Notice set Status = @Status, UpdateTime = getdate() where NoticeCode = @NoticeCode",
                SqlHelper.Param("@NoticeCode", noticeCode), SqlHelper.Param("@Status", status));
        }

        /// <summary>
        /// 打印运费清单: 记下配送站 (快递公司)、派件状态、通知单状态和打印时间
        /// </summary>
        public void Print(string noticeCode, int expressCompanyID, int distributeStatus, int status)
        {
            // This is the only method here that sets PrintTime. PagingForPrint requires a non-null
            // PrintTime, so a notice shows up there only after this call.
            SqlHelper.ExecuteNonQuery("update Notice set ExpressCompanyID = @ExpressCompanyID, DistributeStatus = @DistributeStatus, Status = @Status, PrintTime = getdate(), UpdateTime = getdate() where NoticeCode = @NoticeCode",
                SqlHelper.Param("@NoticeCode", noticeCode), SqlHelper.Param("@ExpressCompanyID", expressCompanyID), SqlHelper.Param("@DistributeStatus", distributeStatus), SqlHelper.Param("@Status", status));
        }

        public void Modify(string noticeCode, int noticeType, string phone, string mobilePhone, int getType, int refundType, string receiveTime, bool callBefore, string remark, decimal additionalPrice, string transferID)
        {
            // Rewrites only the listed fields. Address, totals and status stay as they are.
            SqlHelper.ExecuteNonQuery("update Notice set NoticeType = @NoticeType, Phone = @Phone, MobilePhone = @MobilePhone, GetType = @GetType, RefundType = @RefundType, ReceiveTime = @ReceiveTime, " +
                "CallBefore = @CallBefore, Remark = @Remark, AdditionalPrice = @AdditionalPrice, TransferID = @TransferID, UpdateTime = getdate() where NoticeCode = @NoticeCode",
                SqlHelper.Param("@NoticeCode", noticeCode), SqlHelper.Param("@NoticeType", noticeType), SqlHelper.Param("@Phone", phone), SqlHelper.Param("@MobilePhone", mobilePhone),
                SqlHelper.Param("@GetType", getType), SqlHelper.Param("@RefundType", refundType), SqlHelper.Param("@ReceiveTime", receiveTime), SqlHelper.Param("@CallBefore", callBefore),
                SqlHelper.Param("@Remark", remark), SqlHelper.Param("@AdditionalPrice", additionalPrice), SqlHelper.Param("@TransferID", transferID));
        }

        /// <summary>
        /// 订单下未作废的通知单
        /// </summary>
        public DataSet ListPrintedByFormCode(long formCode)
        {
            // Rows with Status -1 or 40 are left out. The rest are listed oldest first.
            return SqlHelper.ExecuteDataSet("select v.*, ec.CompanyName from " + NoticeView + " where v.FormCode = @FormCode and v.Status not in (-1, 40) order by v.CreateTime",
                SqlHelper.Param("@FormCode", formCode));
        }

        public SqlDataReader GetByFormCode(long formCode, int noticeType)
        {
            // Returns the codes of one notice type for an order, in creation order, as an open
            // reader.
            return SqlHelper.ExecuteReader("select NoticeCode from Notice where FormCode = @FormCode and NoticeType = @NoticeType order by CreateTime, NoticeCode",
                SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@NoticeType", noticeType));
        }

        /// <summary>
        /// 换货通知单改为退货: 通知单改类型, 去掉换出的明细, 记日志; 返回改动的通知单数
        /// </summary>
        public int ModifyChangeToReturn(string noticeCode, string oper, string ip)
        {
            // n updates the notice only while it is still type 2. If the notice is missing or
            // already type 1, n is empty and steps d and l do nothing. Example: an exchange notice
            // returns 1, loses its Direction 1 rows and gets one log row. A second call returns 0.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("with n as (update Notice set NoticeType = 1, UpdateTime = getdate() where NoticeCode = @NoticeCode and NoticeType = 2 returning NoticeCode), " +
                "d as (delete from NoticeDetail where NoticeCode in (select NoticeCode from n) and Direction = 1), " +
                "l as (insert into NoticeLog(NoticeCode, Operator, IP, LogText) select NoticeCode, @Operator, @IP, '换货改为退货' from n) " +
                "select count(*) from n", SqlHelper.Param("@NoticeCode", noticeCode), SqlHelper.Param("@Operator", oper), SqlHelper.Param("@IP", ip)));
        }

        /// <summary>
        /// noticeCodes: 已转义的 'a','b'
        /// </summary>
        public void UpdateExpressCompany(string noticeCodes, int expressCompanyID)
        {
            // Every code in the list gets the same company. Codes that match no notice are
            // ignored.
            SqlHelper.ExecuteNonQuery("update Notice set ExpressCompanyID = @ExpressCompanyID, UpdateTime = getdate() where NoticeCode in (" + noticeCodes + ")",
                SqlHelper.Param("@ExpressCompanyID", expressCompanyID));
        }

        public DataTable PagingForDistribute(long orderNo, string houseCode, DateTime beginTime, DateTime endTime, bool timeEnable, int curStation, bool isDistributed, PagingInfo page)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            // isDistributed picks between DistributeStatus other than 0 and DistributeStatus equal
            // to 0. The station filter always applies.
            string where = "v.ExpressCompanyID = @StationID and v.DistributeStatus " + (isDistributed ? "<> 0" : "= 0");
            parms.Add(SqlHelper.Param("@StationID", curStation));
            // An orderNo of 0 means no order filter.
            if (orderNo != 0)
            {
                where += " and v.FormCode = @FormCode";
                parms.Add(SqlHelper.Param("@FormCode", orderNo));
            }
            if (!string.IsNullOrEmpty(houseCode))
            {
                where += " and v.HouseCode = @HouseCode";
                parms.Add(SqlHelper.Param("@HouseCode", houseCode));
            }
            // Both time bounds are inclusive and apply only when timeEnable is true.
            if (timeEnable)
            {
                where += " and v.CreateTime between @BeginTime and @EndTime";
                parms.Add(SqlHelper.Param("@BeginTime", beginTime));
                parms.Add(SqlHelper.Param("@EndTime", endTime));
            }
            // Only the first table of the page is returned.
            return Page(where, page, parms.ToArray()).Tables[0];
        }

        /// <summary>
        /// 站点下待分派 (没有派件员) 的通知单
        /// </summary>
        public DataTable PagingForAllocate(DateTime beginTime, DateTime endTime, int stationID, PagingInfo page)
        {
            // A null DeliverMan marks a notice that is not yet assigned at this station.
            return Page("v.ExpressCompanyID = @StationID and v.DeliverMan is null and v.CreateTime between @BeginTime and @EndTime", page,
                SqlHelper.Param("@StationID", stationID), SqlHelper.Param("@BeginTime", beginTime), SqlHelper.Param("@EndTime", endTime)).Tables[0];
        }

        public DataTable PagingAllocated(DateTime beginTime, DateTime endTime, int stationID, string deliverMan, PagingInfo page)
        {
            return Page("v.ExpressCompanyID = @StationID and v.DeliverMan = @DeliverMan and v.CreateTime between @BeginTime and @EndTime", page,
                SqlHelper.Param("@StationID", stationID), SqlHelper.Param("@DeliverMan", deliverMan), SqlHelper.Param("@BeginTime", beginTime), SqlHelper.Param("@EndTime", endTime)).Tables[0];
        }

        public void UpdateDeliverMan(string noticeCode, string deliverMan)
        {
            // Also sets DistributeStatus to 1. The notice then moves from PagingForAllocate to
            // PagingAllocated, and from the undistributed to the distributed list of
            // PagingForDistribute.
            SqlHelper.ExecuteNonQuery("update Notice set DeliverMan = @DeliverMan, DistributeStatus = 1, UpdateTime = getdate() where NoticeCode = @NoticeCode",
                SqlHelper.Param("@NoticeCode", noticeCode), SqlHelper.Param("@DeliverMan", deliverMan));
        }

        public void CancelDeliverMan(string noticeCode)
        {
            // Reverses UpdateDeliverMan, returning the notice to the unassigned and undistributed
            // lists.
            SqlHelper.ExecuteNonQuery("update Notice set DeliverMan = null, DistributeStatus = 0, UpdateTime = getdate() where NoticeCode = @NoticeCode",
                SqlHelper.Param("@NoticeCode", noticeCode));
        }

        /// <summary>
        /// 已打印的通知单; validTime 为真时按制单时间, 否则按打印时间查询
        /// </summary>
        public DataSet PagingForPrint(string houseNo, string noticeCode, long formCode, int stationID, DateTime beginTime, DateTime endTime, bool validTime, PagingInfo page)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            // The time column is one of two fixed names chosen by validTime; no caller text enters
            // the where clause here. Station and time filters always apply.
            string where = "v.PrintTime is not null and v.ExpressCompanyID = @StationID and v." + (validTime ? "CreateTime" : "PrintTime") + " between @BeginTime and @EndTime";
            parms.Add(SqlHelper.Param("@StationID", stationID));
            parms.Add(SqlHelper.Param("@BeginTime", beginTime));
            parms.Add(SqlHelper.Param("@EndTime", endTime));
            if (!string.IsNullOrEmpty(houseNo))
            {
                where += " and v.HouseCode = @HouseCode";
                parms.Add(SqlHelper.Param("@HouseCode", houseNo));
            }
            if (!string.IsNullOrEmpty(noticeCode))
            {
                where += " and v.NoticeCode = @NoticeCode";
                parms.Add(SqlHelper.Param("@NoticeCode", noticeCode));
            }
            // A formCode of 0 adds no order filter. The other two filters are skipped when empty.
            if (formCode != 0)
            {
                where += " and v.FormCode = @FormCode";
                parms.Add(SqlHelper.Param("@FormCode", formCode));
            }
            return Page(where, page, parms.ToArray());
        }

        /// <summary>
        /// index 0: 新表单号关联的通知单; 其他: 这些通知单的明细
        /// </summary>
        public DataSet GetByNewFormCode(int index, long newFormCode)
        {
            // Any index other than 0 returns the detail rows. For example, index 1 gives
            // NoticeDetail rows for every notice with this NewFormCode, ordered by NoticeCode,
            // SuitCode and SuitRowNo.
            return SqlHelper.ExecuteDataSet(index == 0
                ? "select v.*, ec.CompanyName from " + NoticeView + " where v.NewFormCode = @NewFormCode order by v.CreateTime"
                : "select d.* from NoticeDetail d inner join Notice n on n.NoticeCode = d.NoticeCode where n.NewFormCode = @NewFormCode order by d.NoticeCode, d.SuitCode, d.SuitRowNo",
                SqlHelper.Param("@NewFormCode", newFormCode));
        }

        public int GetExpressCompanyIdByNoticeNo(string noticeNo)
        {
            // max over the matching rows, wrapped in coalesce, gives 0 when the notice does not
            // exist or has no company.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select coalesce(max(ExpressCompanyID), 0) from Notice where NoticeCode = @NoticeCode", SqlHelper.Param("@NoticeCode", noticeNo)));
        }

        private static DataSet Page(string where, PagingInfo page, params SqlParameter[] parms)
        {
            int records, pages;
            // Same view and order as PagingByCondition, but with parameters. The out counts are
            // copied into page for the caller.
            DataSet ds = SqlHelper.Paging("v.*, ec.CompanyName", NoticeView, where, "order by v.CreateTime desc, v.NoticeCode desc", page.PageSize, page.PageNo, out records, out pages, parms);
            page.Records = records;
            page.Pages = pages;
            return ds;
        }
    }
}
