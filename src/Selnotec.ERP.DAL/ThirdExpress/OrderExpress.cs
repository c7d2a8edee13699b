/*
 * Hands orders to third-party express companies in OrderThirdParty and records each hand-over and
 * status change in OrderThirdPartyLog. The statistics methods count a company's orders whose
 * status-specific time column falls inside a window, through the private Count helper. The query,
 * export and paging methods chain filters on OrderThirdPartyCondition and end with an order
 * clause. Status changes reuse the StatusTime fragment, so setting status 1, 2 or 3 also stamps
 * AcceptTime, DeliverTime or ReturnTime.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.DAL.DMS;
using Selnotec.ERP.Model.ThirdExpress;

namespace Selnotec.ERP.DAL.ThirdExpress
{
    /// <summary>
    /// 快递配送订单
    /// </summary>
    public class OrderExpress
    {
        /// <summary>
        /// 订单交快递配送, 并记日志
        /// </summary>
        public bool Insert(OrderExpressInfo info, string oper, string ip)
        {
            // The insert and its log row run in one statement as data-modifying CTEs. The log
            // takes the Status value returned by the insert, and PostgreSQL runs the l CTE even
            // though the final select only counts i. A SendTime of DateTime.MinValue is stored as
            // NULL.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("with i as (insert into OrderThirdParty(FormCode, OrigFormCode, DispatchNo, ExpressCompanyID, AcceptType, ReplaceType, HouseCode, Province, City, Area, Addressee, Address, Mobile, ReceiveMoney, Freight, SendTime) " +
                "values(@FormCode, @OrigFormCode, @DispatchNo, @ExpressCompanyID, @AcceptType, @ReplaceType, @HouseCode, @Province, @City, @Area, @Addressee, @Address, @Mobile, @ReceiveMoney, @Freight, @SendTime) returning FormCode, ExpressCompanyID, Status), " +
                "l as (insert into OrderThirdPartyLog(FormCode, ExpressCompanyID, StatusID, LogTxt, Operater, IP) select FormCode, ExpressCompanyID, Status, '订单交配送', @Oper, @Ip from i) select count(*) from i",
                SqlHelper.Param("@FormCode", info.FormCode), SqlHelper.Param("@OrigFormCode", info.OrigFormCode), SqlHelper.Param("@DispatchNo", info.DispatchNo),
                SqlHelper.Param("@ExpressCompanyID", info.ExpressCompanyID), SqlHelper.Param("@AcceptType", info.AcceptType), SqlHelper.Param("@ReplaceType", info.ReplaceType),
                SqlHelper.Param("@HouseCode", info.HouseCode), SqlHelper.Param("@Province", info.Province), SqlHelper.Param("@City", info.City), SqlHelper.Param("@Area", info.Area),
                SqlHelper.Param("@Addressee", info.Addressee), SqlHelper.Param("@Address", info.Address), SqlHelper.Param("@Mobile", info.Mobile),
                SqlHelper.Param("@ReceiveMoney", info.ReceiveMoney), SqlHelper.Param("@Freight", info.Freight),
                SqlHelper.Param("@SendTime", info.SendTime == DateTime.MinValue ? (object)DBNull.Value : info.SendTime), SqlHelper.Param("@Oper", oper), SqlHelper.Param("@Ip", ip))) > 0;
        }

        /// <summary>
        /// 妥投单数
        /// </summary>
        public string GetDeliver(DateTime begin, DateTime end, int expressID)
        {
            // Count appends "between @Begin and @End" to the condition, so this becomes Status = 2
            // and DeliverTime between the two bounds, inclusive at both ends.
            return Count("Status = 2 and DeliverTime", begin, end, expressID);
        }

        /// <summary>
        /// 返款(款项已确认)单数
        /// </summary>
        public string GetReturnMoney(DateTime begin, DateTime end, int expressID)
        {
            return Count("FinanceEnsure and FinanceTime", begin, end, expressID);
        }

        /// <summary>
        /// 保证金, 及已妥投而款项未确认的货款
        /// </summary>
        public void GetExpressEarnest(int expressID, out decimal earnest, out decimal nopaid)
        {
            // NoPaid sums ReceiveMoney over the company's delivered orders (Status 2) whose
            // FinanceEnsure is false, and is 0 when there are none.
            DataTable table = SqlHelper.ExecuteDataTable("select e.Earnest, (select coalesce(sum(ReceiveMoney), 0) from OrderThirdParty where ExpressCompanyID = e.ExpressCompanyID and Status = 2 and not FinanceEnsure) as NoPaid " +
                "from ExpressCompany e where e.ExpressCompanyID = @ExpressCompanyID", SqlHelper.Param("@ExpressCompanyID", expressID));
            // An unknown company id yields no row, so both outputs fall back to 0.
            earnest = table.Rows.Count > 0 ? (decimal)table.Rows[0]["Earnest"] : 0;
            nopaid = table.Rows.Count > 0 ? (decimal)table.Rows[0]["NoPaid"] : 0;
        }

        /// <summary>
        /// 退货(拒收)单数,拉回(已退回入库)单数
        /// </summary>
        public string GetReject(DateTime begin, DateTime end, int expressID)
        {
            // The two counts are joined with a comma, for example "4,2" for 4 rejected and 2
            // brought back into the house.
            return Count("Status = 3 and ReturnTime", begin, end, expressID) + "," + Count("InHouseStatus > 0 and InHouseTime", begin, end, expressID);
        }

        /// <summary>
        /// 滞留单数: 已接收而未妥投、未拒收
        /// </summary>
        public string GetZhiLiu(DateTime begin, DateTime end, int expressID)
        {
            return Count("Status = 1 and AcceptTime", begin, end, expressID);
        }

        /// <summary>
        /// Unlike the export and paging variants, this one applies no ReplaceType filter.
        /// </summary>
        public DataSet OrderThirdPartyResultQuery(int index, int expressCompanyID, string status, string orderForm, DateTime timeBegin, DateTime timeEnd, string timeType)
        {
            return new OrderThirdPartyCondition().Station(expressCompanyID).Status(status).Form(index, orderForm)
                .Time(OrderThirdPartyCondition.TimeColumn(timeType), timeBegin, timeEnd).Query("order by o.ID");
        }

        public DataSet OrderThirdPartyResulExport(int index, int expressCompanyID, string status, string orderForm, DateTime timeBegin, DateTime timeEnd, string timeType, string replaceType)
        {
            return new OrderThirdPartyCondition().Station(expressCompanyID).Status(status).Form(index, orderForm)
                .Time(OrderThirdPartyCondition.TimeColumn(timeType), timeBegin, timeEnd).ReplaceType(replaceType).Query("order by o.ID");
        }

        /// <summary>
        /// Adds equality filters on province, city and area to the export filters; records and
        /// pages come back from Paging.
        /// </summary>
        public DataSet PagingByCondition(int iIndex, int expressCompanyID, string status, string orderForm, DateTime timeBegin, DateTime timeEnd, string timeType, int replaceType,
            string province, string city, string area, int pageSize, int pageNo, out int records, out int pages)
        {
            return new OrderThirdPartyCondition().Station(expressCompanyID).Status(status).Form(iIndex, orderForm)
                .Time(OrderThirdPartyCondition.TimeColumn(timeType), timeBegin, timeEnd).ReplaceType(replaceType)
                .Equal("o.Province", province).Equal("o.City", city).Equal("o.Area", area).Paging("order by o.ID", pageSize, pageNo, out records, out pages);
        }

        /// <summary>
        /// index 为 2 时返回配送订单本身, 否则返回它的日志
        /// </summary>
        public DataSet ShowLog(int index, long formCode)
        {
            // Index 2 is passed to Form, so the order row itself is returned rather than its log.
            if (index == 2)
            {
                return new OrderThirdPartyCondition().Form(2, formCode.ToString()).Query("order by o.ID");
            }
            return SqlHelper.ExecuteDataSet("select LogID, FormCode, ExpressCompanyID, StatusID, LogTxt, Operater, IP, LogTime from OrderThirdPartyLog where FormCode = @FormCode order by LogID",
                SqlHelper.Param("@FormCode", formCode));
        }

        /// <summary>
        /// 修改配送状态; 状态对应的时间一并记下
        /// </summary>
        public bool OrderThirdPartyChangeStatus(long formcode, string status, string resortReason, string rejectReason, string resortReasonDesc, string rejectReasonDesc, string acceptType, string oper, string ip)
        {
            // The notDone value is not used after Batch returns.
            string notDone;
            // Sets Status with the StatusTime stamps and the four reason fields. An empty
            // acceptType becomes NULL through nullif, so coalesce keeps the stored AcceptType.
            // int.Parse throws on a non-numeric status before any SQL runs. The result is true
            // when the collection Batch returns is not empty.
            return OrderThirdPartyCondition.Batch(2, formcode.ToString(), "Status = @Status, " + StatusTime + ", ResortReason = @ResortReason, RejectReason = @RejectReason, ResortReasonDesc = @ResortReasonDesc, " +
                "RejectReasonDesc = @RejectReasonDesc, AcceptType = coalesce(nullif(@AcceptType, ''), AcceptType)", "", "修改配送状态", oper, ip, out notDone,
                SqlHelper.Param("@Status", int.Parse(status)), SqlHelper.Param("@ResortReason", resortReason), SqlHelper.Param("@RejectReason", rejectReason),
                SqlHelper.Param("@ResortReasonDesc", resortReasonDesc), SqlHelper.Param("@RejectReasonDesc", rejectReasonDesc), SqlHelper.Param("@AcceptType", acceptType)).Count > 0;
        }

        public bool OrderThirdPartyChangeAcceptType(long formcode, string acceptType)
        {
            // Unlike a status change, this writes no log row.
            return SqlHelper.ExecuteNonQuery("update OrderThirdParty set AcceptType = @AcceptType where FormCode = @FormCode",
                SqlHelper.Param("@FormCode", formcode), SqlHelper.Param("@AcceptType", acceptType)) > 0;
        }

        /// <summary>
        /// 追加配送单号: 记下匹配, 订单改用新单号
        /// </summary>
        public void AddDispatchOrderMatch(long formcode, string dispatchNo, string userName, string ip)
        {
            // Both statements go in one command, and the match row is recorded before the order's
            // DispatchNo is overwritten with the new number.
            SqlHelper.ExecuteNonQuery("insert into DispatchOrderMatch(FormCode, DispatchNo, CreateBy, Ip) values(@FormCode, @DispatchNo, @CreateBy, @Ip); " +
                "update OrderThirdParty set DispatchNo = @DispatchNo where FormCode = @FormCode",
                SqlHelper.Param("@FormCode", formcode), SqlHelper.Param("@DispatchNo", dispatchNo), SqlHelper.Param("@CreateBy", userName), SqlHelper.Param("@Ip", ip));
        }

        public DataTable GetBelongLikeWindGoExpressCompanyId()
        {
            return SqlHelper.ExecuteDataTable("select ExpressCompanyID, CompanyName from ExpressCompany where IsLikeWindGo and not IsDeleted order by ExpressCompanyID");
        }

        /// <summary>
        /// 配送进度: index 为单号类型
        /// </summary>
        public DataSet OrderDispatchingSearch(int index, long formCode)
        {
            // FormColumn(index) picks which number column is matched, and the comparison is done
            // as text, which is why formCode is sent as a string. Status names come from
            // StatusCode rows of type OrderThirdParty.
            return SqlHelper.ExecuteDataSet("select o.FormCode, o.DispatchNo, e.CompanyName, s.CodeName as StatusName, o.SendTime, o.AcceptTime, o.AssignTime, o.DeliverTime, o.ReturnTime " +
                "from OrderThirdParty o left join ExpressCompany e on e.ExpressCompanyID = o.ExpressCompanyID left join StatusCode s on s.CodeType = 'OrderThirdParty' and s.Code = o.Status " +
                "where " + OrderThirdPartyCondition.FormColumn(index) + "::text = @FormCode order by o.ID", SqlHelper.Param("@FormCode", formCode.ToString()));
        }

        public DataSet GetOrderThirdPartyDispatchingStatusList(long formCode)
        {
            return SqlHelper.ExecuteDataSet("select l.LogID, l.FormCode, l.StatusID, s.CodeName as StatusName, l.LogTxt, l.Operater, l.LogTime from OrderThirdPartyLog l " +
                "left join StatusCode s on s.CodeType = 'OrderThirdParty' and s.Code = l.StatusID where l.FormCode = @FormCode order by l.LogID", SqlHelper.Param("@FormCode", formCode));
        }

        /// <summary>
        /// 退回的货是否已入库
        /// </summary>
        public DataSet OrderThirdPartyIsInStore(int index, long formCode)
        {
            // Only orders with an InHouseTime are returned, so an empty result means nothing has
            // been taken back into a house.
            return SqlHelper.ExecuteDataSet("select o.FormCode, o.DispatchNo, o.HouseCode, o.InHouseStatus, o.InHouseTime from OrderThirdParty o where " + OrderThirdPartyCondition.FormColumn(index) + "::text = @FormCode and o.InHouseTime is not null",
                SqlHelper.Param("@FormCode", formCode.ToString()));
        }

        /// <summary>
        /// 订单的第三方配送日志
        /// </summary>
        public DataTable ListByFormCode(long formCode)
        {
            // Orders by LogTime first and LogID second, so log entries with the same time keep
            // their insertion order.
            return SqlHelper.ExecuteDataTable("select l.LogID, l.FormCode, l.Operater, l.IP, l.LogTxt, l.LogTime, l.StatusID, s.CodeName as StatusName from OrderThirdPartyLog l "
                + "left join StatusCode s on s.CodeType = 'OrderThirdParty' and s.Code = l.StatusID where l.FormCode = @FormCode order by l.LogTime, l.LogID",
                SqlHelper.Param("@FormCode", formCode));
        }

        /// <summary>
        /// 状态对应的时间: 1 接收 2 妥投 3 拒收
        /// </summary>
        internal const string StatusTime = "AcceptTime = case when @Status = 1 then localtimestamp else AcceptTime end, DeliverTime = case when @Status = 2 then localtimestamp else DeliverTime end, " +
            "ReturnTime = case when @Status = 3 then localtimestamp else ReturnTime end";

        private static string Count(string condition, DateTime begin, DateTime end, int expressID)
        {
            return Convert.ToString(SqlHelper.ExecuteScalar("select count(*) from OrderThirdParty where ExpressCompanyID = @ExpressCompanyID and " + condition + " between @Begin and @End",
                SqlHelper.Param("@ExpressCompanyID", expressID), SqlHelper.Param("@Begin", begin), SqlHelper.Param("@End", end)));
        }
    }
}
