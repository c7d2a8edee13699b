/*
 * Data access for third-party delivery orders (OrderThirdParty) and their stations, sub-stations,
 * delivery men, check records, logs and reports. Searches start from a fresh
 * OrderThirdPartyCondition, chain filters and end with Query or Paging, ordered by o.ID unless
 * stated. Status changes go through OrderThirdPartyCondition.Batch, which updates the listed
 * orders and logs each updated order in the same statement. Several report and search methods take
 * a caller-built SQL fragment that refers to OrderThirdParty as o and is appended after ' and '.
 * Status 0 and 1 are treated as unfinished, 2 as delivered, which is what every finance query
 * needs, and 3 is counted as rejected.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.DAL.ThirdExpress;
using Selnotec.ERP.Model.DMS_WEB;

namespace Selnotec.ERP.DAL.DMS
{
    /// <summary>
    /// 第三方配送订单(DMS)
    /// </summary>
    public class OrderThirdPartyData
    {
        /// <summary>
        /// Default sort: by row ID of OrderThirdParty.
        /// </summary>
        private const string OrderBy = "order by o.ID";
        /// <summary>
        /// Shared by BindSubStationList and GetSubStationByID so that paged and single results have
        /// the same columns.
        /// </summary>
        private const string SubStationFields = "ExpressCompanyID, ParentID, CompanyName, CompanyAllName, LinkName, PostCode, Tel, Email, Province, City, Address, UserID, IsDeleted, CreateBy, CreateTime";
        /// <summary>
        /// Shared by BindDeliveryManList and GetDeliveryManByID for the same reason.
        /// </summary>
        private const string DeliveryManFields = "DeliveryManID, ExpressCompanyID, DeliveryManName, Sex, Tel, Email, Type, IsDeleted, CreateBy, CreateTime";

        private static OrderThirdPartyCondition Condition()
        {
            // Every query gets a new condition because a condition keeps accumulating fragments
            // and parameters.
            return new OrderThirdPartyCondition();
        }

        /// <summary>
        /// type: 0 未被领取(未分配配送员) 1 已被领取; 其他不限
        /// </summary>
        private static OrderThirdPartyCondition Fetched(OrderThirdPartyCondition condition, int type, string deliveryManId)
        {
            // Any other type, such as the -1 used by the out-station and allocation queries, adds
            // no assigned or unassigned filter. With type 0 and a delivery man given, both filters
            // apply and nothing matches unless the id is 0. deliveryManId must be integer text or
            // int.Parse throws.
            if (type == 0 || type == 1)
            {
                condition.Add(type == 0 ? " and o.DeliveryManID = 0" : " and o.DeliveryManID > 0");
            }
            return string.IsNullOrEmpty(deliveryManId) ? condition : condition.Add(" and o.DeliveryManID = @DeliveryManID", "@DeliveryManID", int.Parse(deliveryManId));
        }

        private static string AndSql(string sql)
        {
            // Empty or null gives '', so an optional fragment can always be appended: 'o.City = 1'
            // becomes ' and o.City = 1'.
            return string.IsNullOrEmpty(sql) ? "" : " and " + sql;
        }

        #region 订单分配
        public DataSet OrderThirdPartyQuery(int index, int expressCompanyID, string status, string orderForm, DateTime timeBegin, DateTime timeEnd, int replaceType)
        {
            // The time filter is always on o.SendTime here. With station 0, empty status and form,
            // MinValue times and replaceType -1, every order is returned.
            return Condition().Station(expressCompanyID).Status(status).Form(index, orderForm).Time("o.SendTime", timeBegin, timeEnd).ReplaceType(replaceType).Query(OrderBy);
        }

        public DataSet OrderThirdPartyQuery(int index, int expressCompanyID, string status, string orderForm, DateTime timeBegin, DateTime timeEnd, int replaceType,
            string province, string city, string houseCode, int pageSize, int pageNo, out int records, out int pages)
        {
            // Same filters plus optional exact province, city and house code, returned one page at
            // a time.
            return Condition().Station(expressCompanyID).Status(status).Form(index, orderForm).Time("o.SendTime", timeBegin, timeEnd).ReplaceType(replaceType)
                .Equal("o.Province", province).Equal("o.City", city).Equal("o.HouseCode", houseCode).Paging(OrderBy, pageSize, pageNo, out records, out pages);
        }

        public DataSet OrderThirdPartyQuery(int index, int expressCompanyID, string status, string orderForm, DateTime timeBegin, DateTime timeEnd, int replaceType,
            string province, string city, string houseCode, int type, string deliveryManId, int pageSize, int pageNo, out int records, out int pages)
        {
            // Adds Fetched on top, so type 0 or 1 limits to unassigned or assigned orders and
            // deliveryManId limits to one man.
            return Fetched(Condition().Station(expressCompanyID).Status(status).Form(index, orderForm).Time("o.SendTime", timeBegin, timeEnd).ReplaceType(replaceType)
                .Equal("o.Province", province).Equal("o.City", city).Equal("o.HouseCode", houseCode), type, deliveryManId).Paging(OrderBy, pageSize, pageNo, out records, out pages);
        }

        public DataSet OrderThirdPartyQueryRessignDelivery(int expressCompanyID, string status, string orderForm, DateTime timeBegin, DateTime timeEnd, int replaceType,
            string province, string city, string deliverymanid, int type, int pageSize, int pageNo, out int records, out int pages)
        {
            // Form index is fixed at 2, so orderForm is matched against o.FormCode; there is no
            // house-code filter.
            return Fetched(Condition().Station(expressCompanyID).Status(status).Form(2, orderForm).Time("o.SendTime", timeBegin, timeEnd).ReplaceType(replaceType)
                .Equal("o.Province", province).Equal("o.City", city), type, deliverymanid).Paging(OrderBy, pageSize, pageNo, out records, out pages);
        }

        /// <summary>
        /// 已分配给二级分站的订单; subExpressCompanyId 为空时为所有分站
        /// </summary>
        public DataSet OrderThirdPartyEditAssignedQuery(int expressCompanyId, string status, string orderForm, DateTime timeBegin, DateTime timeEnd, string timeType, string replaceType,
            string province, string city, string subExpressCompanyId, int pageSize, int pageNo, out int records, out int pages)
        {
            // The time column comes from timeType (a code or a column name, defaulting to
            // o.CreateTime). replaceType uses the string overload, so empty text means no filter.
            OrderThirdPartyCondition condition = Condition().Station(expressCompanyId).Status(status).Form(2, orderForm).Time(OrderThirdPartyCondition.TimeColumn(timeType), timeBegin, timeEnd)
                .ReplaceType(replaceType).Equal("o.Province", province).Equal("o.City", city);
            // Empty or '0' means any sub-station, written as SubExpressCompanyID > 0, so orders
            // with no sub-station are excluded either way. Other text must be an integer.
            if (string.IsNullOrEmpty(subExpressCompanyId) || subExpressCompanyId == "0")
            {
                condition.Add(" and o.SubExpressCompanyID > 0");
            }
            else
            {
                condition.Add(" and o.SubExpressCompanyID = @SubExpressCompanyID", "@SubExpressCompanyID", int.Parse(subExpressCompanyId));
            }
            return condition.Paging(OrderBy, pageSize, pageNo, out records, out pages);
        }
        #endregion

        #region 入库管理
        public DataSet OrderThirdPartyResultQuery(int index, int expressCompanyId, string status, string orderForm, DateTime timeBegin, DateTime timeEnd, string timeType, string replaceType)
        {
            // Unpaged variant without the location, sub-station and acceptance-type filters.
            return Condition().Station(expressCompanyId).Status(status).Form(index, orderForm).Time(OrderThirdPartyCondition.TimeColumn(timeType), timeBegin, timeEnd).ReplaceType(replaceType).Query(OrderBy);
        }

        /// <summary>
        /// typeStation 为 1 时 expressCompanyId 是二级分站
        /// </summary>
        public DataSet OrderThirdPartyResultQuery(int index, int expressCompanyId, string status, string orderForm, DateTime timeBegin, DateTime timeEnd, string timeType, string replaceType,
            string province, string city, string houseCode, string cachOnDeliveryType, int typeStation, string subExpressCompanyId, int pageSize, int pageNo, out int records, out int pages)
        {
            // With typeStation 1, the station id is matched against SubExpressCompanyID instead of
            // ExpressCompanyID. If subExpressCompanyId is also given, both sub-station equalities
            // must hold: id 5 with '6' returns nothing.
            OrderThirdPartyCondition condition = typeStation == 1 ? Condition().Add(" and o.SubExpressCompanyID = @SubStation", "@SubStation", expressCompanyId) : Condition().Station(expressCompanyId);
            if (!string.IsNullOrEmpty(subExpressCompanyId))
            {
                condition.Add(" and o.SubExpressCompanyID = @SubExpressCompanyID", "@SubExpressCompanyID", int.Parse(subExpressCompanyId));
            }
            return condition.Status(status).Form(index, orderForm).Time(OrderThirdPartyCondition.TimeColumn(timeType), timeBegin, timeEnd).ReplaceType(replaceType)
                .Equal("o.Province", province).Equal("o.City", city).Equal("o.HouseCode", houseCode).Equal("o.AcceptType", cachOnDeliveryType).Paging(OrderBy, pageSize, pageNo, out records, out pages);
        }
        #endregion

        #region 状态更新
        /// <summary>
        /// 由 statusOld 中的状态改为 statusNew; type 0 时同时分配配送员 Id, type 1 时分配二级分站 Id
        /// </summary>
        private static bool Edit(int index, string formCodeList, string where, string statusNew, string statusOld, string oper, string ip, string rejectReason, string resortReson,
            int id, int type, string extraSet, string logTxt, out string formCodeNoReceive, params SqlParameter[] extra)
        {
            // statusOld becomes an integer list that restricts which current statuses may change;
            // an empty list allows any status. statusNew must be integer text.
            string old = OrderThirdPartyCondition.IntList(statusOld);
            List<SqlParameter> parms = new List<SqlParameter>(extra);
            parms.Add(SqlHelper.Param("@Status", int.Parse(statusNew)));
            // Empty reasons are bound as '' so that nullif and coalesce in the update keep the
            // stored RejectReason or ResortReason. A null rejectReason keeps the old value, while
            // 'X' replaces it.
            parms.Add(SqlHelper.Param("@RejectReason", rejectReason ?? ""));
            parms.Add(SqlHelper.Param("@ResortReason", resortReson ?? ""));
            // Type 0 with Id > 0 sets DeliveryManID and stamps AssignTime. Type 1 with Id > 0 sets
            // SubExpressCompanyID. Any other pair, such as Type -1 with Id 0, leaves both
            // untouched.
            parms.Add(SqlHelper.Param("@Id", id));
            parms.Add(SqlHelper.Param("@Type", type));
            // OrderExpress.StatusTime is spliced into the SET list after Status. extraSet must
            // begin with ', '. The result is true when at least one row changed; the codes that
            // did not change come back through formCodeNoReceive.
            return OrderThirdPartyCondition.Batch(index, formCodeList, "Status = @Status, " + OrderExpress.StatusTime + ", RejectReason = coalesce(nullif(@RejectReason, ''), RejectReason), " +
                "ResortReason = coalesce(nullif(@ResortReason, ''), ResortReason), DeliveryManID = case when @Type = 0 and @Id > 0 then @Id else DeliveryManID end, " +
                "AssignTime = case when @Type = 0 and @Id > 0 then localtimestamp else AssignTime end, SubExpressCompanyID = case when @Type = 1 and @Id > 0 then @Id else SubExpressCompanyID end" + extraSet,
                where + (old.Length > 0 ? " and o.Status in (" + old + ")" : ""), logTxt, oper, ip, out formCodeNoReceive, parms.ToArray()).Count > 0;
        }

        private static string StationWhere(int expressCompanyID)
        {
            // The id is an int, so it is written into the SQL as a literal; zero or a negative id
            // gives no restriction.
            return expressCompanyID > 0 ? " and o.ExpressCompanyID = " + expressCompanyID : "";
        }

        public bool OrderThirdPartyEdit(int index, string formCodeList, int expressCompanyID, string statusNew, string statusOld, string oper, string ip, string rejectReason, string resortReson, out string formCodeNoReceive)
        {
            // Status change only: Id 0 with type -1 keeps the delivery man and the sub-station.
            return Edit(index, formCodeList, StationWhere(expressCompanyID), statusNew, statusOld, oper, ip, rejectReason, resortReson, 0, -1, "", "修改配送状态", out formCodeNoReceive);
        }

        public bool OrderThirdPartyEdit(int index, string formCodeList, int expressCompanyID, string statusNew, string statusOld, string oper, string ip, string rejectReason, string resortReson, int Id, int type, out string formCodeNoReceive)
        {
            return Edit(index, formCodeList, StationWhere(expressCompanyID), statusNew, statusOld, oper, ip, rejectReason, resortReson, Id, type, "", "修改配送状态", out formCodeNoReceive);
        }

        /// <summary>
        /// 二级分站修改状态: expressCompanyID 为分站
        /// </summary>
        public bool OrderThirdPartyEditSubStation(int index, string formCodeList, int expressCompanyID, string statusNew, string statusOld, string oper, string ip, string rejectReason, string resortReson,
            int Id, int type, int Excel, out string formCodeNoReceive)
        {
            // Restricts by SubExpressCompanyID instead of ExpressCompanyID; Excel 1 changes only
            // the log text.
            return Edit(index, formCodeList, " and o.SubExpressCompanyID = " + expressCompanyID, statusNew, statusOld, oper, ip, rejectReason, resortReson, Id, type, "",
                Excel == 1 ? "二级分站修改配送状态(Excel导入)" : "二级分站修改配送状态", out formCodeNoReceive);
        }

        /// <summary>
        /// 退换货订单改状态, 可同时换配送员、记原因说明、改收款方式
        /// </summary>
        public bool ReturnThirdPartyEdit(int index, string formCodeList, int expressCompanyID, string statusNew, string statusOld, string oper, string ip, string deliverMan, string rejectReason, string resortReson,
            string rejectReasonDesc, string resortResonDesc, string acceptType, out string formCodeNoReceive)
        {
            // Only orders with ReplaceType above 0 qualify. An empty deliverMan gives Id 0 and
            // keeps the current man; otherwise it must be integer text and is set through type 0.
            // The two description fields and AcceptType follow the same keep-when-empty rule,
            // added through extraSet.
            return Edit(index, formCodeList, StationWhere(expressCompanyID) + " and o.ReplaceType > 0", statusNew, statusOld, oper, ip, rejectReason, resortReson,
                string.IsNullOrEmpty(deliverMan) ? 0 : int.Parse(deliverMan), 0, ", RejectReasonDesc = coalesce(nullif(@RejectReasonDesc, ''), RejectReasonDesc), " +
                "ResortReasonDesc = coalesce(nullif(@ResortReasonDesc, ''), ResortReasonDesc), AcceptType = coalesce(nullif(@AcceptType, ''), AcceptType)", "退换货修改配送状态", out formCodeNoReceive,
                SqlHelper.Param("@RejectReasonDesc", rejectReasonDesc ?? ""), SqlHelper.Param("@ResortReasonDesc", resortResonDesc ?? ""), SqlHelper.Param("@AcceptType", acceptType ?? ""));
        }
        #endregion

        #region 预收货管理
        private static OrderThirdPartyCondition Accept(int index, int expressCompanyID, string status, string orderForm, int orderStatus)
        {
            OrderThirdPartyCondition condition = Condition().Station(expressCompanyID).Status(status).Form(index, orderForm);
            // Below zero adds nothing; otherwise orderStatus is a floor, so 1 keeps statuses 1, 2,
            // 3 and above.
            return orderStatus >= 0 ? condition.Add(" and o.Status >= @OrderStatus", "@OrderStatus", orderStatus) : condition;
        }

        public DataSet OrderAcceptThirdPartyPageQuery(int index, int expressCompanyID, string status, string orderForm, int orderStatus, int pageSize, int pageNo, out int records, out int pages)
        {
            return Accept(index, expressCompanyID, status, orderForm, orderStatus).Paging(OrderBy, pageSize, pageNo, out records, out pages);
        }

        /// <summary>
        /// 已进站(已接收)的订单
        /// </summary>
        public DataSet OrderAcceptThirdPartyPageQueryByEnterStation(int index, int expressCompanyID, string status, string orderForm, int orderStatus, int pageSize, int pageNo, out int records, out int pages)
        {
            // Orders never received have a null AcceptTime and are left out; rows are sorted by
            // AcceptTime, then ID.
            return Accept(index, expressCompanyID, status, orderForm, orderStatus).Add(" and o.AcceptTime is not null").Paging("order by o.AcceptTime, o.ID", pageSize, pageNo, out records, out pages);
        }

        public DataSet OrderAcceptThirdPartyAllQueryEntered(int expressCompanyID, string status, string orderForm, int orderStatus)
        {
            // Same rows as the paged form, with form index 2, all rows at once.
            return Accept(2, expressCompanyID, status, orderForm, orderStatus).Add(" and o.AcceptTime is not null").Query("order by o.AcceptTime, o.ID");
        }

        /// <summary>
        /// 按分配(领货)时间和配送员查询
        /// </summary>
        public DataSet OrderAcceptThirdPartyPageQueryAllocateByCondition(int expressCompanyID, string status, string orderForm, int orderStatus, DateTime startTime, DateTime endTime, string deliverManId)
        {
            // The dates bound AssignTime. Type -1 means Fetched filters only by delivery man, and
            // only when one is given.
            return Fetched(Accept(2, expressCompanyID, status, orderForm, orderStatus).Time("o.AssignTime", startTime, endTime), -1, deliverManId).Query(OrderBy);
        }
        #endregion

        #region 订单出站处理
        private static OrderThirdPartyCondition OutStation(string timeColumn, int index, int expressCompanyID, string status, string orderForm, DateTime timeBegin, DateTime timeEnd, bool useTime, int orderStatus, string deliverMan)
        {
            // When useTime is false, both dates are ignored even if set; otherwise timeColumn
            // decides which moment they bound.
            OrderThirdPartyCondition condition = Accept(index, expressCompanyID, status, orderForm, orderStatus);
            if (useTime)
            {
                condition.Time(timeColumn, timeBegin, timeEnd);
            }
            return Fetched(condition, -1, deliverMan);
        }

        public DataSet DMSOrderPagingOutStaion(int index, int expressCompanyID, string status, string orderForm, DateTime timeBegin, DateTime timeEnd, bool useTime, int orderStatus, string deliverMan, int pageSize, int pageNo, out int records, out int pages)
        {
            return OutStation("o.AssignTime", index, expressCompanyID, status, orderForm, timeBegin, timeEnd, useTime, orderStatus, deliverMan).Paging(OrderBy, pageSize, pageNo, out records, out pages);
        }

        public DataSet DMSOrderPagingOutStaionByReturnTime(int index, int expressCompanyID, string status, string orderForm, DateTime timeBegin, DateTime timeEnd, bool useTime, int orderStatus, string deliverMan, int pageSize, int pageNo, out int records, out int pages)
        {
            return OutStation("o.ReturnTime", index, expressCompanyID, status, orderForm, timeBegin, timeEnd, useTime, orderStatus, deliverMan).Paging(OrderBy, pageSize, pageNo, out records, out pages);
        }

        /// <summary>
        /// 复处理: 有滞留(再配送)原因的订单
        /// </summary>
        public DataSet DMSOrderPagingOutStaionByReturnTimeResort(int index, int expressCompanyID, string status, string orderForm, DateTime timeBegin, DateTime timeEnd, bool useTime, int orderStatus, string deliverMan, int pageSize, int pageNo, out int records, out int pages)
        {
            // Keeps only orders with a non-empty ResortReason; coalesce makes a null count as
            // empty.
            return OutStation("o.ReturnTime", index, expressCompanyID, status, orderForm, timeBegin, timeEnd, useTime, orderStatus, deliverMan).Add(" and coalesce(o.ResortReason, '') <> ''")
                .Paging(OrderBy, pageSize, pageNo, out records, out pages);
        }

        public DataSet DMSOrderPagingOutStaionByDeliveredTime(int index, int expressCompanyID, string status, string orderForm, DateTime timeBegin, DateTime timeEnd, bool useTime, int orderStatus, string deliverMan, int pageSize, int pageNo, out int records, out int pages)
        {
            return OutStation("o.DeliverTime", index, expressCompanyID, status, orderForm, timeBegin, timeEnd, useTime, orderStatus, deliverMan).Paging(OrderBy, pageSize, pageNo, out records, out pages);
        }

        public DataSet DMSOrderAllOutStaionByDeliveredTime(int index, int expressCompanyID, string status, string orderForm, DateTime timeBegin, DateTime timeEnd, bool useTime, int orderStatus, string deliverMan)
        {
            // Unpaged variant of the delivered-time query.
            return OutStation("o.DeliverTime", index, expressCompanyID, status, orderForm, timeBegin, timeEnd, useTime, orderStatus, deliverMan).Query(OrderBy);
        }

        public DataSet DMSOrderAllOutStaion(int index, int expressCompanyID, string status, string orderForm, DateTime timeBegin, DateTime timeEnd, bool useTime, int orderStatus, string deliverMan)
        {
            return OutStation("o.AssignTime", index, expressCompanyID, status, orderForm, timeBegin, timeEnd, useTime, orderStatus, deliverMan).Query(OrderBy);
        }
        #endregion

        #region 订单出站日统计与款项确认
        public DataSet DMSPostedDailyDetail(int station, DateTime date)
        {
            // date.Date drops the time part, so any time on a given day reads that day's rows.
            return SqlHelper.ExecuteDataSet("select PostDate, ExpressCompanyID, FormCode, AcceptType, ReceiveMoney, Freight from DMSPostedDailyDetail where ExpressCompanyID = @Station and PostDate = @Date order by FormCode",
                SqlHelper.Param("@Station", station), SqlHelper.Param("@Date", date.Date));
        }

        public DataSet DMSPostedDailySum(int station, DateTime date)
        {
            return SqlHelper.ExecuteDataSet("select ID, PostDate, ExpressCompanyID, AcceptType, OrderCount, ReceiveMoney, Freight, FinanceEnsure from DMSPostedDailySum where ExpressCompanyID = @Station and PostDate = @Date order by AcceptType",
                SqlHelper.Param("@Station", station), SqlHelper.Param("@Date", date.Date));
        }

        /// <summary>
        /// 统计一天妥投的订单: 重写当天的明细与汇总; 当天有汇总时返回 true
        /// </summary>
        public bool DMSPostedDailyDetailAndSum(DateTime date)
        {
            // Runs as one batch. Both tables' rows for the day are deleted first, so a rerun
            // replaces rather than duplicates, and confirmation flags on deleted sum rows are not
            // carried over. Details come from Status 2 orders whose DeliverTime falls in [date,
            // date + 1 day). Sums are grouped from those details, and the final count is the
            // scalar, so a day with no deliveries gives false.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("delete from DMSPostedDailyDetail where PostDate = @Date; delete from DMSPostedDailySum where PostDate = @Date; " +
                "insert into DMSPostedDailyDetail(PostDate, ExpressCompanyID, FormCode, AcceptType, ReceiveMoney, Freight) select @Date, ExpressCompanyID, FormCode, AcceptType, ReceiveMoney, Freight " +
                "from OrderThirdParty where Status = 2 and DeliverTime >= @Date and DeliverTime < @Date + interval '1 day'; " +
                "insert into DMSPostedDailySum(PostDate, ExpressCompanyID, AcceptType, OrderCount, ReceiveMoney, Freight) select PostDate, ExpressCompanyID, AcceptType, count(*), sum(ReceiveMoney), sum(Freight) " +
                "from DMSPostedDailyDetail where PostDate = @Date group by PostDate, ExpressCompanyID, AcceptType; select count(*) from DMSPostedDailySum where PostDate = @Date",
                SqlHelper.Param("@Date", date.Date))) > 0;
        }

        /// <summary>
        /// 妥投订单的款项确认(或取消)
        /// </summary>
        public bool EnsureFinance(string formCode, bool ensure)
        {
            // formCode may be a list in SplitList form, and only Status 2 orders change.
            // FinanceTime becomes now when confirming and null when cancelling, because the case
            // has no else.
            return SqlHelper.ExecuteNonQuery("update OrderThirdParty set FinanceEnsure = @Ensure, FinanceTime = case when @Ensure then localtimestamp end where FormCode::text = any(@List) and Status = 2",
                SqlHelper.Param("@Ensure", ensure), SqlHelper.Param("@List", OrderThirdPartyCondition.SplitList(formCode))) > 0;
        }

        /// <summary>
        /// 站点一段时间内某收款方式的款项一并确认, 日汇总随之确认
        /// </summary>
        public bool EnsureFinanceSum(int id, DateTime reportTimeBegin, DateTime reportTimeEnd, string accpetType)
        {
            // The first update confirms not-yet-confirmed delivered orders of the station and
            // acceptance type whose DeliverTime lies inclusively in the range. The second flags
            // the daily sums by date range alone, whether or not any order changed.
            return SqlHelper.ExecuteNonQuery("update OrderThirdParty set FinanceEnsure = true, FinanceTime = localtimestamp where ExpressCompanyID = @ID and Status = 2 and not FinanceEnsure and DeliverTime between @Begin and @End and AcceptType = @AcceptType; " +
                "update DMSPostedDailySum set FinanceEnsure = true where ExpressCompanyID = @ID and PostDate between @Begin::date and @End::date and AcceptType = @AcceptType",
                SqlHelper.Param("@ID", id), SqlHelper.Param("@Begin", reportTimeBegin), SqlHelper.Param("@End", reportTimeEnd), SqlHelper.Param("@AcceptType", accpetType)) > 0;
        }
        #endregion

        #region 退换货
        public bool isReturn(long formCode)
        {
            // True when any row of the order has ReplaceType above 0.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from OrderThirdParty where FormCode = @FormCode and ReplaceType > 0", SqlHelper.Param("@FormCode", formCode))) > 0;
        }

        /// <summary>
        /// 订单状态对应的 DMS 状态(StatusCode 'DMSOrderStatus')
        /// </summary>
        public string GetDMSStatusByOrderStatus(int orderStatus)
        {
            // Empty string when no 'DMSOrderStatus' code matches.
            return Convert.ToString(SqlHelper.ExecuteScalar("select CodeName from StatusCode where CodeType = 'DMSOrderStatus' and Code = @Code", SqlHelper.Param("@Code", orderStatus)));
        }

        public string GetDMSStatus(long formCode)
        {
            // Uses the newest row when the order appears more than once. Gives an empty string
            // when the order is unknown or its status has no name, because of the inner join.
            return Convert.ToString(SqlHelper.ExecuteScalar("select s.CodeName from OrderThirdParty o join StatusCode s on s.CodeType = 'OrderThirdParty' and s.Code = o.Status where o.FormCode = @FormCode order by o.ID desc limit 1",
                SqlHelper.Param("@FormCode", formCode)));
        }

        public DataTable GetDMSReturnOrderByCondition(string condition)
        {
            // condition is raw SQL appended after ' and '; empty means every order with
            // ReplaceType above 0.
            return Condition().Add(" and o.ReplaceType > 0" + AndSql(condition)).Query(OrderBy).Tables[0];
        }

        public DataTable GetAcceptFormByFormCode(string formCode)
        {
            // Matches o.FormCode as text. An empty formCode skips the filter and returns every
            // order.
            return Condition().Form(2, formCode).Query(OrderBy).Tables[0];
        }

        public bool LogReturnPrint(string oper, string ip, long formCode)
        {
            // Copies the newest row's company and status into the log; false when the order is
            // unknown.
            return OrderThirdPartyCondition.Log(formCode, "打印退换货单", oper, ip);
        }

        /// <summary>
        /// 领回的货入库: status 记为入库状态
        /// </summary>
        public bool submitFetchResultInHouse(string oper, string ip, long formCode, int status, string remark)
        {
            string notDone;
            // remark becomes the log text. Index 2 matches o.FormCode, no status restriction
            // applies, and every row sharing that FormCode is updated.
            return OrderThirdPartyCondition.Batch(2, formCode.ToString(), "InHouseStatus = @InHouseStatus, InHouseTime = localtimestamp", "", remark, oper, ip, out notDone,
                SqlHelper.Param("@InHouseStatus", status)).Count > 0;
        }
        #endregion

        #region 打印、批量接收、拒收标记
        public bool OrderThirdPartyPrint(int index, string formCode, int expressCompanyID, string oper, string ip)
        {
            string notDone;
            // Each call adds 1 to PrintCount of every matched row and sets IsPrint. The two print
            // methods differ only in log text.
            return OrderThirdPartyCondition.Batch(index, formCode, "IsPrint = true, PrintCount = PrintCount + 1", StationWhere(expressCompanyID), "打印", oper, ip, out notDone).Count > 0;
        }

        public bool OrderThirdPartyBatchPrint(int index, string formCode, int expressCompanyID, string oper, string ip)
        {
            string notDone;
            return OrderThirdPartyCondition.Batch(index, formCode, "IsPrint = true, PrintCount = PrintCount + 1", StationWhere(expressCompanyID), "批量打印", oper, ip, out notDone).Count > 0;
        }

        /// <summary>
        /// 批量更改: type 0 未处理的订单批量接收, type 1 已接收的订单批量妥投
        /// </summary>
        public bool OrderThirdPartyBatchReceive(int index, string formCode, int expressCompanyID, string oper, string ip, int type)
        {
            string notDone;
            // Type 1 targets status 2 and requires current status 1; any other type goes from 0 to
            // 1. An order already at the target is not matched; it ends up in notDone, which is
            // discarded.
            int status = type == 1 ? 2 : 1;
            return OrderThirdPartyCondition.Batch(index, formCode, "Status = @Status, " + OrderExpress.StatusTime, StationWhere(expressCompanyID) + " and o.Status = " + (status - 1),
                type == 1 ? "批量妥投" : "批量接收", oper, ip, out notDone, SqlHelper.Param("@Status", status)).Count > 0;
        }

        public void OrderThirdPartyReject(string formCode)
        {
            // Sets IsReject only and leaves Status alone; no match updates nothing and reports
            // nothing.
            SqlHelper.ExecuteNonQuery("update OrderThirdParty set IsReject = true where FormCode::text = @FormCode", SqlHelper.Param("@FormCode", formCode));
        }

        public string GetOrderThirdPartyStatus(string formCode)
        {
            // The newest row's status as text, for example '2'; empty string for an unknown code.
            return Convert.ToString(SqlHelper.ExecuteScalar("select Status from OrderThirdParty where FormCode::text = @FormCode order by ID desc limit 1", SqlHelper.Param("@FormCode", formCode)));
        }

        public DataTable GetOrderThirdPartyIsPrint(string formCode)
        {
            return SqlHelper.ExecuteDataTable("select FormCode, IsPrint, PrintCount, IsReject from OrderThirdParty where FormCode::text = @FormCode order by ID", SqlHelper.Param("@FormCode", formCode));
        }

        /// <summary>
        /// 按运单号或订单号查接收的订单
        /// </summary>
        public DataTable GetAcceptForm(string pAcceptCode)
        {
            // One parameter is compared with both the dispatch number and the order number as
            // text, so either code finds the order.
            return Condition().Add(" and (o.DispatchNo = @Code or o.FormCode::text = @Code)", "@Code", pAcceptCode).Query(OrderBy).Tables[0];
        }

        /// <summary>
        /// 接收订单的商品
        /// </summary>
        public DataTable GetOrderThirdParty(string formCode)
        {
            // formCode must parse as a long, or long.Parse throws before any query runs.
            return SqlHelper.ExecuteDataTable("select d.FormCode, d.ProductCode, d.ProductName, d.Size, d.OrderAmount, d.SellPrice from OrderDetail d " +
                "where d.FormCode = @FormCode order by d.AutoID", SqlHelper.Param("@FormCode", long.Parse(formCode)));
        }
        #endregion

        #region 订单转站
        /// <summary>
        /// 转站: 8 申请(记转往站点和原因) -> 9 转站中 -> 10 同意接收(订单归入新站点)
        /// </summary>
        public bool TransferStation(long formCode, string opStatus, int transferToStation, string transferReason, string oper, string ip)
        {
            string notDone;
            // The extra where allows only these steps: 8 from 0 or 10, 9 from 8, and 10 from 9;
            // any other op matches nothing. SET expressions read the row before the update, so on
            // 10 TransferFromStation gets the old station. For example, station 5 with op 8 to 7,
            // then 9, then 10 ends at station 7 with from-station 5.
            return OrderThirdPartyCondition.Batch(2, formCode.ToString(), "TransferStatus = @Op, TransferTime = localtimestamp, " +
                "TransferToStation = case when @Op = 8 then @To else TransferToStation end, TransferReason = case when @Op = 8 then @Reason else TransferReason end, " +
                "TransferFromStation = case when @Op = 10 then ExpressCompanyID else TransferFromStation end, ExpressCompanyID = case when @Op = 10 then TransferToStation else ExpressCompanyID end",
                " and ((@Op = 8 and o.TransferStatus in (0, 10)) or (@Op = 9 and o.TransferStatus = 8) or (@Op = 10 and o.TransferStatus = 9))",
                "转站:" + transferReason, oper, ip, out notDone, SqlHelper.Param("@Op", int.Parse(opStatus)), SqlHelper.Param("@To", transferToStation), SqlHelper.Param("@Reason", transferReason)).Count > 0;
        }

        public DataTable GetTransferByStationAndStatus(string transferStationStatus, int transferToStation)
        {
            string codes = OrderThirdPartyCondition.IntList(transferStationStatus);
            // An empty status list falls back to any TransferStatus above 0.
            return Condition().Add((codes.Length > 0 ? " and o.TransferStatus in (" + codes + ")" : " and o.TransferStatus > 0") + " and o.TransferToStation = @To", "@To", transferToStation).Query(OrderBy).Tables[0];
        }

        /// <summary>
        /// 转出站点的已接收转站订单
        /// </summary>
        public DataTable GetTransferApproveOutByStation(string bTime, string eTime, int transferToStation)
        {
            // The value is matched against TransferFromStation. Both strings go through
            // DateTime.Parse, so empty text throws, and they bound TransferTime inclusively.
            return Condition().Add(" and o.TransferStatus = 10 and o.TransferFromStation = @From", "@From", transferToStation)
                .Time("o.TransferTime", DateTime.Parse(bTime), DateTime.Parse(eTime)).Query("order by o.TransferTime").Tables[0];
        }

        public DataTable GetTransferOrderThirdPartyByFormCode(long formCode)
        {
            // The left join keeps orders whose TransferStatus has no name.
            return SqlHelper.ExecuteDataTable("select o.FormCode, o.ExpressCompanyID, o.TransferStatus, t.CodeName as TransferStatusName, o.TransferFromStation, o.TransferToStation, o.TransferReason, o.TransferTime " +
                "from OrderThirdParty o left join StatusCode t on t.CodeType = 'OrderThirdPartyTransfer' and t.Code = o.TransferStatus where o.FormCode = @FormCode order by o.ID", SqlHelper.Param("@FormCode", formCode));
        }
        #endregion

        #region 物流动作日志
        public bool OrderThirdPartyFormCodeExist(long formCode, int expressCompanyId, int type)
        {
            // type is matched against ReplaceType.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from OrderThirdParty where FormCode = @FormCode and ExpressCompanyID = @ExpressCompanyID and ReplaceType = @Type",
                SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@ExpressCompanyID", expressCompanyId), SqlHelper.Param("@Type", type))) > 0;
        }

        /// <summary>
        /// 一次写入全部动作
        /// </summary>
        public bool OrderThirdPartyLogBatchImport(IList<OrderThirdPartyLog> lstOrderThirdPartyLog)
        {
            // Splits the list into one array per column so the single insert can unnest them row
            // by row; index i in every array belongs to log i.
            int count = lstOrderThirdPartyLog.Count;
            long[] formCodes = new long[count];
            int[] stations = new int[count], types = new int[count], statuses = new int[count];
            string[] texts = new string[count], opers = new string[count];
            DateTime[] times = new DateTime[count];
            for (int i = 0; i < count; i++)
            {
                OrderThirdPartyLog log = lstOrderThirdPartyLog[i];
                formCodes[i] = log.FormCode;
                stations[i] = log.ExpressCompanyId;
                types[i] = log.Type;
                statuses[i] = log.Status;
                texts[i] = log.LogTxt;
                opers[i] = log.Operater;
                // A LogTime of DateTime.MinValue is replaced with the current local time.
                times[i] = log.LogTime == DateTime.MinValue ? DateTime.Now : log.LogTime;
            }
            // Column order must match the unnest argument order. The result is true only when the
            // inserted count equals the list length, so an empty list gives 0 == 0, true.
            return SqlHelper.ExecuteNonQuery("insert into OrderThirdPartyLog(FormCode, ExpressCompanyID, Type, StatusID, LogTxt, Operater, LogTime) select * from unnest(@FormCodes, @Stations, @Types, @Statuses, @Texts, @Opers, @Times)",
                SqlHelper.Param("@FormCodes", formCodes), SqlHelper.Param("@Stations", stations), SqlHelper.Param("@Types", types), SqlHelper.Param("@Statuses", statuses),
                SqlHelper.Param("@Texts", texts), SqlHelper.Param("@Opers", opers), SqlHelper.Param("@Times", times)) == count;
        }

        public DataSet OrderThirdPartyLogSearch(long formCode, int expressCompanyId, int type)
        {
            // type filters the log's Type column; rows are sorted by LogTime, then LogID.
            return SqlHelper.ExecuteDataSet("select LogID, FormCode, ExpressCompanyID, Type, StatusID, LogTxt, Operater, IP, LogTime from OrderThirdPartyLog where FormCode = @FormCode and ExpressCompanyID = @ExpressCompanyID and Type = @Type order by LogTime, LogID",
                SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@ExpressCompanyID", expressCompanyId), SqlHelper.Param("@Type", type));
        }

        /// <summary>
        /// 物流情况: 站点：状态
        /// </summary>
        public string GetOrderThirdPartyStatusName(long formCode)
        {
            // Joins company and status names with a full-width colon and uses the newest row. A
            // missing company or status name gives an empty string.
            return Convert.ToString(SqlHelper.ExecuteScalar("select e.CompanyName || '：' || s.CodeName from OrderThirdParty o join ExpressCompany e on e.ExpressCompanyID = o.ExpressCompanyID " +
                "join StatusCode s on s.CodeType = 'OrderThirdParty' and s.Code = o.Status where o.FormCode = @FormCode order by o.ID desc limit 1", SqlHelper.Param("@FormCode", formCode)));
        }

        /// <summary>
        /// 批量导出: condition 为单号列表, type 为单号类型
        /// </summary>
        public DataTable DmsOrderBatchQuery(int expressCompanyId, string condition, int type)
        {
            // condition is a SplitList code list bound as one array; type picks the column, so 3
            // compares o.OrigFormCode.
            return Condition().Station(expressCompanyId).Add(" and " + OrderThirdPartyCondition.FormColumn(type) + "::text = any(@List)", "@List", OrderThirdPartyCondition.SplitList(condition)).Query(OrderBy).Tables[0];
        }
        #endregion

        #region 报表: sql 为页面拼好的附加条件(列以 o. 引用)
        /// <summary>
        /// 货到付款款项明细: 妥投的订单
        /// </summary>
        public DataTable OrderThridPartyFinanceInMoneyReport(string sql)
        {
            // Delivered orders only, sorted by delivery time.
            return Condition().Add(" and o.Status = 2" + AndSql(sql)).Query("order by o.DeliverTime, o.ID").Tables[0];
        }

        /// <summary>
        /// 各站点配送单数、超时单数(妥投用时超过地区时限)及超时率, 接收单数
        /// </summary>
        public DataTable OrderThridPartyDeliverOrdersAndExpressPercentReport(string sql, string receivesql)
        {
            // Per company: DeliverCount counts delivered orders passing sql. OverTimeCount counts
            // those whose SendTime-to-DeliverTime hours exceed the area LimitTime, and a missing
            // AreaExpress row never counts as late. ReceiveCount counts received orders passing
            // receivesql. For example, 40 delivered with 3 late gives 7.50; 0 delivered gives 0.
            return SqlHelper.ExecuteDataTable("select ExpressCompanyID, CompanyName, DeliverCount, OverTimeCount, ReceiveCount, " +
                "case when DeliverCount = 0 then 0 else round(OverTimeCount * 100.0 / DeliverCount, 2) end as OverTimePercent from (" +
                "select e.ExpressCompanyID, e.CompanyName, count(*) filter (where o.Status = 2" + AndSql(sql) + ") as DeliverCount, " +
                "count(*) filter (where o.Status = 2 and extract(epoch from o.DeliverTime - o.SendTime) / 3600 > a.LimitTime" + AndSql(sql) + ") as OverTimeCount, " +
                "count(*) filter (where o.AcceptTime is not null" + AndSql(receivesql) + ") as ReceiveCount " +
                "from OrderThirdParty o join ExpressCompany e on e.ExpressCompanyID = o.ExpressCompanyID left join AreaExpress a on a.AreaID = o.Area and a.ExpressCompanyID = o.ExpressCompanyID " +
                "group by e.ExpressCompanyID, e.CompanyName) r order by ExpressCompanyID");
        }

        public DataSet GetWareHouseList()
        {
            // Cancelled storehouses are excluded.
            return SqlHelper.ExecuteDataSet("select HouseCode, HouseName from Storehouse where not IsCancelled order by HouseCode");
        }

        /// <summary>
        /// 款项财务汇总: 按站点、妥投日、收款方式
        /// </summary>
        public DataTable OrderThridPartyFinanceInMoneySumReport(string sql)
        {
            // bool_and is true only when every confirmation flag in the group is true, so one
            // unconfirmed order marks the whole day's group unconfirmed.
            return SqlHelper.ExecuteDataTable("select o.ExpressCompanyID, e.CompanyName, o.DeliverTime::date as DailyTime, o.AcceptType, count(*) as OrderCount, sum(o.ReceiveMoney) as ReceiveMoney, " +
                "bool_and(o.FinanceEnsure) as FinanceEnsure from OrderThirdParty o join ExpressCompany e on e.ExpressCompanyID = o.ExpressCompanyID where o.Status = 2" + AndSql(sql) +
                " group by o.ExpressCompanyID, e.CompanyName, o.DeliverTime::date, o.AcceptType order by DailyTime, o.ExpressCompanyID, o.AcceptType");
        }

        public DataTable OrderThridPartyFinanceInMoneySumReportDetail(DateTime dailyTime, string stationID, string acceptType)
        {
            // Drills into one row of the sum report. stationID must be integer text, and '0' drops
            // the station filter; an empty acceptType drops that filter too.
            return Condition().Add(" and o.Status = 2 and o.DeliverTime::date = @Day", "@Day", dailyTime.Date).Station(int.Parse(stationID)).Equal("o.AcceptType", acceptType).Query(OrderBy).Tables[0];
        }

        /// <summary>
        /// 配送费用: 按城市
        /// </summary>
        public DataTable OrderThridPartyExpressPriceReport(string sql)
        {
            return SqlHelper.ExecuteDataTable("select o.City, count(*) as OrderCount, sum(o.Freight) as Freight from OrderThirdParty o where o.Status = 2" + AndSql(sql) + " group by o.City order by o.City");
        }

        public DataTable OrderThridPartyExpressPriceReportDetail(string cityID, string sql)
        {
            // cityID is bound as text against o.City, and sql narrows the result further.
            return Condition().Add(" and o.Status = 2 and o.City = @City" + AndSql(sql), "@City", cityID).Query(OrderBy).Tables[0];
        }

        /// <summary>
        /// 入站退货率: 期间接收的订单中拒收的比例; stationID 为 0 时全部站点
        /// </summary>
        public DataTable OrderThridPartyStationReturnReport(DateTime begin, DateTime end, int stationID)
        {
            // Groups only exist for received rows, so ReceiveCount is at least 1 and the division
            // never hits zero. For example, 200 received with 9 at Status 3 gives 4.50. Both
            // AcceptTime bounds are inclusive.
            return SqlHelper.ExecuteDataTable("select ExpressCompanyID, CompanyName, ReceiveCount, RejectCount, round(RejectCount * 100.0 / ReceiveCount, 2) as RejectPercent from (" +
                "select e.ExpressCompanyID, e.CompanyName, count(*) as ReceiveCount, count(*) filter (where o.Status = 3) as RejectCount from OrderThirdParty o join ExpressCompany e on e.ExpressCompanyID = o.ExpressCompanyID " +
                "where o.AcceptTime between @Begin and @End and (@Station = 0 or o.ExpressCompanyID = @Station) group by e.ExpressCompanyID, e.CompanyName) r order by ExpressCompanyID",
                SqlHelper.Param("@Begin", begin), SqlHelper.Param("@End", end), SqlHelper.Param("@Station", stationID));
        }
        #endregion

        #region 二级分站
        /// <summary>
        /// status: 0 正常 1 已删除, 其他不限
        /// </summary>
        public DataSet BindSubStationList(int expressCompanyID, int status, int subExpCompanyId, int pageSize, int pageNo, out int records, out int pages)
        {
            // Sub-stations are ExpressCompany rows whose ParentID is the given station. Status 0
            // or 1 adds the IsDeleted filter, and subExpCompanyId above 0 narrows to one; @Sub is
            // bound even when unused.
            return SqlHelper.Paging(SubStationFields, "ExpressCompany", "ParentID = @ParentID" + (status == 0 || status == 1 ? " and IsDeleted = " + (status == 1 ? "true" : "false") : "") +
                (subExpCompanyId > 0 ? " and ExpressCompanyID = @Sub" : ""), "order by ExpressCompanyID", pageSize, pageNo, out records, out pages,
                SqlHelper.Param("@ParentID", expressCompanyID), SqlHelper.Param("@Sub", subExpCompanyId));
        }

        public DataTable GetSubStationByID(int expressCompanyId)
        {
            // ParentID > 0 keeps top-level stations out of this lookup.
            return SqlHelper.ExecuteDataTable("select " + SubStationFields + " from ExpressCompany where ExpressCompanyID = @ID and ParentID > 0", SqlHelper.Param("@ID", expressCompanyId));
        }

        private static SqlParameter[] SubStationParams(int id, string companyName, string companyAllName, string linkName, string postCode, string tel, string email,
            string province, string city, string address, string userID, string passWord, string oper)
        {
            // A null password is bound as '', which EditSubStationInfo reads as keeping the
            // current password.
            return new SqlParameter[] { SqlHelper.Param("@ID", id), SqlHelper.Param("@CompanyName", companyName), SqlHelper.Param("@CompanyAllName", companyAllName), SqlHelper.Param("@LinkName", linkName),
                SqlHelper.Param("@PostCode", postCode), SqlHelper.Param("@Tel", tel), SqlHelper.Param("@Email", email), SqlHelper.Param("@Province", province), SqlHelper.Param("@City", city),
                SqlHelper.Param("@Address", address), SqlHelper.Param("@UserID", userID), SqlHelper.Param("@PassWord", passWord ?? ""), SqlHelper.Param("@Oper", oper) };
        }

        /// <summary>
        /// 新分站的 ID; 登录名已被使用时为 -1
        /// </summary>
        public int AddSubStationInfo(int ExpressCompanyID, string CompanyName, string CompanyAllName, string LinkName, string PostCode, string Tel, string Email,
            string Province, string City, string Address, string UserID, string PassWord, string oper, out int outValue)
        {
            // @ID becomes ParentID. The insert runs only when no active station uses the login
            // UserID; otherwise no row is returned and the result is -1. The password is stored as
            // its md5 hash.
            object id = SqlHelper.ExecuteScalar("insert into ExpressCompany(ParentID, CompanyName, CompanyAllName, LinkName, PostCode, Tel, Email, Province, City, Address, UserID, PassWord, CreateBy) " +
                "select @ID, @CompanyName, @CompanyAllName, @LinkName, @PostCode, @Tel, @Email, @Province, @City, @Address, @UserID, md5(@PassWord), @Oper " +
                "where not exists (select 1 from ExpressCompany where UserID = @UserID and not IsDeleted) returning ExpressCompanyID",
                SubStationParams(ExpressCompanyID, CompanyName, CompanyAllName, LinkName, PostCode, Tel, Email, Province, City, Address, UserID, PassWord, oper));
            outValue = id == null ? -1 : Convert.ToInt32(id);
            return outValue;
        }

        /// <summary>
        /// 修改的行数: 登录名已被别的站点使用时为 0; 密码为空时不改
        /// </summary>
        public int EditSubStationInfo(int SubexpressCompanyID, string CompanyName, string CompanyAllName, string LinkName, string PostCode, string Tel, string Email,
            string Province, string City, string Address, string UserID, string PassWord, string oper, out int outValue)
        {
            // The uniqueness check skips this station itself, so keeping the same login works. An
            // unknown ID, a top-level station or a login taken elsewhere all give 0.
            outValue = SqlHelper.ExecuteNonQuery("update ExpressCompany set CompanyName = @CompanyName, CompanyAllName = @CompanyAllName, LinkName = @LinkName, PostCode = @PostCode, Tel = @Tel, Email = @Email, " +
                "Province = @Province, City = @City, Address = @Address, UserID = @UserID, PassWord = case when @PassWord = '' then PassWord else md5(@PassWord) end " +
                "where ExpressCompanyID = @ID and ParentID > 0 and not exists (select 1 from ExpressCompany where UserID = @UserID and ExpressCompanyID <> @ID and not IsDeleted)",
                SubStationParams(SubexpressCompanyID, CompanyName, CompanyAllName, LinkName, PostCode, Tel, Email, Province, City, Address, UserID, PassWord, oper));
            return outValue;
        }

        /// <summary>
        /// 删除(停用)分站; 分站还有未配送完的订单时不删, 返回 0
        /// </summary>
        public int DelSubStationInfo(int SubexpressCompanyID, out int output)
        {
            // A sub-station with any Status 0 or 1 order keeps IsDeleted false and returns 0;
            // top-level stations never match.
            output = SqlHelper.ExecuteNonQuery("update ExpressCompany set IsDeleted = true where ExpressCompanyID = @ID and ParentID > 0 " +
                "and not exists (select 1 from OrderThirdParty where SubExpressCompanyID = @ID and Status in (0, 1))", SqlHelper.Param("@ID", SubexpressCompanyID));
            return output;
        }

        public string GetDMSReplaceType(long formCode)
        {
            // The newest row's ReplaceType as text; empty string for an unknown order.
            return Convert.ToString(SqlHelper.ExecuteScalar("select ReplaceType from OrderThirdParty where FormCode = @FormCode order by ID desc limit 1", SqlHelper.Param("@FormCode", formCode)));
        }
        #endregion

        #region 配送员
        public DataSet BindDeliveryManList(int expressCompanyID, string sex, int type, string deliveryManName, int pageSize, int pageNo, out int records, out int pages)
        {
            // An empty sex and a type below 0 drop their filters. The name is a contains match
            // through like with % on both ends, so % or _ in the input act as wildcards.
            return SqlHelper.Paging(DeliveryManFields, "DeliveryMan", "ExpressCompanyID = @ExpressCompanyID and not IsDeleted" + (string.IsNullOrEmpty(sex) ? "" : " and Sex = @Sex") +
                (type >= 0 ? " and Type = @Type" : "") + (string.IsNullOrEmpty(deliveryManName) ? "" : " and DeliveryManName like @Name"), "order by DeliveryManID", pageSize, pageNo, out records, out pages,
                SqlHelper.Param("@ExpressCompanyID", expressCompanyID), SqlHelper.Param("@Sex", string.IsNullOrEmpty(sex) ? 0 : int.Parse(sex)), SqlHelper.Param("@Type", type),
                SqlHelper.Param("@Name", "%" + deliveryManName + "%"));
        }

        /// <summary>
        /// 新配送员的 ID; 站点已有同名配送员时为 -1
        /// </summary>
        public int AddDeliveryManInfo(int ExpressCompanyID, string DeliveryManName, int sex, string Tel, string Email, int type, string oper, out int outValue)
        {
            // Names are unique among active delivery men of one station; a duplicate inserts
            // nothing and gives -1.
            object id = SqlHelper.ExecuteScalar("insert into DeliveryMan(ExpressCompanyID, DeliveryManName, Sex, Tel, Email, Type, CreateBy) select @ExpressCompanyID, @Name, @Sex, @Tel, @Email, @Type, @Oper " +
                "where not exists (select 1 from DeliveryMan where ExpressCompanyID = @ExpressCompanyID and DeliveryManName = @Name and not IsDeleted) returning DeliveryManID",
                SqlHelper.Param("@ExpressCompanyID", ExpressCompanyID), SqlHelper.Param("@Name", DeliveryManName), SqlHelper.Param("@Sex", sex), SqlHelper.Param("@Tel", Tel),
                SqlHelper.Param("@Email", Email), SqlHelper.Param("@Type", type), SqlHelper.Param("@Oper", oper));
            outValue = id == null ? -1 : Convert.ToInt32(id);
            return outValue;
        }

        public DataTable GetDeliveryManByID(string deliveryManID)
        {
            // deliveryManID must be integer text; deleted delivery men are still returned.
            return SqlHelper.ExecuteDataTable("select " + DeliveryManFields + " from DeliveryMan where DeliveryManID = @ID", SqlHelper.Param("@ID", int.Parse(deliveryManID)));
        }

        public int EditDeliveryManInfo(int deliveryManID, string deliveryManName, string tel, string mail, int sex, string oper, out int outValue)
        {
            // Station and Type cannot change here; a deleted delivery man gives 0.
            outValue = SqlHelper.ExecuteNonQuery("update DeliveryMan set DeliveryManName = @Name, Tel = @Tel, Email = @Email, Sex = @Sex where DeliveryManID = @ID and not IsDeleted",
                SqlHelper.Param("@ID", deliveryManID), SqlHelper.Param("@Name", deliveryManName), SqlHelper.Param("@Tel", tel), SqlHelper.Param("@Email", mail), SqlHelper.Param("@Sex", sex));
            return outValue;
        }

        /// <summary>
        /// 删除配送员; 手上还有配送中的订单时不删, 返回 0
        /// </summary>
        public int DelDeliveryManInfo(int deliveryManID, out int output)
        {
            // Only Status 1 orders block deletion; orders at 0, 2 or 3 do not.
            output = SqlHelper.ExecuteNonQuery("update DeliveryMan set IsDeleted = true where DeliveryManID = @ID and not exists (select 1 from OrderThirdParty where DeliveryManID = @ID and Status = 1)",
                SqlHelper.Param("@ID", deliveryManID));
            return output;
        }
        #endregion

        #region 筛选快递单与订单查验
        public DataSet OrderThirdPartyQueryByFormCode(int index, long orderForm, int expressCompanyId)
        {
            return Condition().Form(index, orderForm.ToString()).Station(expressCompanyId).Query(OrderBy);
        }

        /// <summary>
        /// pCondition 为页面拼好的条件(列以 o. 引用)
        /// </summary>
        public DataSet SearchOrderByCondition(string pCondition, int pageSize, int pageNo, out int records, out int pages)
        {
            // pCondition is raw SQL; empty pages through every order.
            return Condition().Add(AndSql(pCondition)).Paging(OrderBy, pageSize, pageNo, out records, out pages);
        }

        private static string StationName(int expressCompanyId)
        {
            // Empty string for an unknown station, so log texts then get nothing appended.
            return Convert.ToString(SqlHelper.ExecuteScalar("select CompanyName from ExpressCompany where ExpressCompanyID = @ID", SqlHelper.Param("@ID", expressCompanyId)));
        }

        /// <summary>
        /// 筛选通过: 订单归入该站点; 转站时日志记上站点名
        /// </summary>
        public void SetStation(long formcode, int expressCompanyId, string remark, string oper, string ip, bool isMove)
        {
            string notDone;
            // Every row of the order moves to the station with CheckStatus 1. The station name is
            // added to the log text only when isMove is true.
            OrderThirdPartyCondition.Batch(2, formcode.ToString(), "ExpressCompanyID = @Station, CheckStatus = 1", "", isMove ? remark + StationName(expressCompanyId) : remark, oper, ip, out notDone,
                SqlHelper.Param("@Station", expressCompanyId));
        }

        /// <summary>
        /// 筛选不通过: 重新分配站点, 日志记上新站点名
        /// </summary>
        public void SearchOrderNoPass(long formcode, int expressCompanyId, string remark, string oper, string ip, bool isMove)
        {
            string notDone;
            // CheckStatus becomes 2 unless isMove is true, in which case it keeps its value. The
            // station name is always added to the log text.
            OrderThirdPartyCondition.Batch(2, formcode.ToString(), "ExpressCompanyID = @Station, CheckStatus = case when @IsMove then CheckStatus else 2 end", "", remark + StationName(expressCompanyId),
                oper, ip, out notDone, SqlHelper.Param("@Station", expressCompanyId), SqlHelper.Param("@IsMove", isMove));
        }

        /// <summary>
        /// 订单查验: status 0 已查验 1 已分配(筛选通过) 2 快件未通过 3 未查验 4 全部
        /// </summary>
        private static OrderThirdPartyCondition StockCheck(string beginTime, string endTime, int stationId)
        {
            // Empty strings become DateTime.MinValue, which Time treats as no bound; other text
            // must parse.
            return Condition().Station(stationId).Time("o.SendTime", string.IsNullOrEmpty(beginTime) ? DateTime.MinValue : DateTime.Parse(beginTime),
                string.IsNullOrEmpty(endTime) ? DateTime.MinValue : DateTime.Parse(endTime));
        }

        /// <summary>
        /// True when the order's current station has a check record for it.
        /// </summary>
        private const string Checked = "exists (select 1 from OrderThirdPartyStationCheck c where c.FormCode = o.FormCode and c.StationID = o.ExpressCompanyID)";

        public DataSet OrderStockCheckQuery(string beginTime, string endTime, int stationId, string status, string formCode)
        {
            // Indexed by status: 0 checked, 1 CheckStatus 1, 2 CheckStatus 2, 3 not checked, 4 no
            // filter. Empty status means 4; a value outside 0 to 4 throws
            // IndexOutOfRangeException.
            string[] conditions = { " and " + Checked, " and o.CheckStatus = 1", " and o.CheckStatus = 2", " and not " + Checked, "" };
            int i = string.IsNullOrEmpty(status) ? 4 : int.Parse(status);
            return StockCheck(beginTime, endTime, stationId).Add(conditions[i]).Form(2, formCode).Query(OrderBy);
        }

        public DataSet OrderStockCheckQuery2(string beginTime, string endTime, int stationId, string sqlStr)
        {
            return StockCheck(beginTime, endTime, stationId).Add(AndSql(sqlStr)).Query(OrderBy);
        }

        /// <summary>
        /// 删除站点今日之前的查验数据
        /// </summary>
        public void OrderThirdPartyStationCheckDelete(int stattionId)
        {
            // current_date is today's midnight, so records from today stay and earlier ones for
            // that station go.
            SqlHelper.ExecuteNonQuery("delete from OrderThirdPartyStationCheck where StationID = @StationID and CreateTime < current_date", SqlHelper.Param("@StationID", stattionId));
        }

        public void OrderThirdPartyStationCheckInsert(long formCode, int stationId, string acceptType, string status, string remark, string createMan)
        {
            // status is bound as text.
            SqlHelper.ExecuteNonQuery("insert into OrderThirdPartyStationCheck(FormCode, StationID, AcceptType, Status, Remark, CreateMan) values(@FormCode, @StationID, @AcceptType, @Status, @Remark, @CreateMan)",
                SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@StationID", stationId), SqlHelper.Param("@AcceptType", acceptType), SqlHelper.Param("@Status", status),
                SqlHelper.Param("@Remark", remark), SqlHelper.Param("@CreateMan", createMan));
        }

        /// <summary>
        /// 查验记录; status 为空或 4 时不限
        /// </summary>
        public DataSet OrderThirdPartyStationCheckQuery(int stationId, string beginTime, string endTime, string status, string formCode)
        {
            // The check table is queried alone, so the filter and parameters are built here
            // without OrderThirdPartyCondition.
            List<SqlParameter> parms = new List<SqlParameter>();
            string where = "StationID = @StationID";
            parms.Add(SqlHelper.Param("@StationID", stationId));
            if (!string.IsNullOrEmpty(beginTime))
            {
                where += " and CreateTime >= @Begin";
                parms.Add(SqlHelper.Param("@Begin", DateTime.Parse(beginTime)));
            }
            if (!string.IsNullOrEmpty(endTime))
            {
                where += " and CreateTime <= @End";
                parms.Add(SqlHelper.Param("@End", DateTime.Parse(endTime)));
            }
            if (!string.IsNullOrEmpty(status) && status != "4")
            {
                where += " and Status = @Status";
                parms.Add(SqlHelper.Param("@Status", status));
            }
            if (!string.IsNullOrEmpty(formCode))
            {
                where += " and FormCode::text = @FormCode";
                parms.Add(SqlHelper.Param("@FormCode", formCode));
            }
            return SqlHelper.ExecuteDataSet("select ID, FormCode, StationID, AcceptType, Status, Remark, CreateMan, CreateTime from OrderThirdPartyStationCheck where " + where + " order by ID", parms.ToArray());
        }

        public DataTable OrderThirdPartyStationCheckByFormCode(string formCode)
        {
            return SqlHelper.ExecuteDataTable("select ID, FormCode, StationID, AcceptType, Status, Remark, CreateMan, CreateTime from OrderThirdPartyStationCheck where FormCode::text = @FormCode order by ID",
                SqlHelper.Param("@FormCode", formCode));
        }
        #endregion

        #region 重新分配
        /// <summary>
        /// 把 status 中状态的订单重新分配给二级分站; 返回分配的单数
        /// </summary>
        public int OrderThirdPartyReassignStation(int subExpressCompanyId, string formCodeList, int expressCompanyID, string status, string oper, string ip, out string formCodeNoReceive)
        {
            string codes = OrderThirdPartyCondition.IntList(status);
            // Returns the updated row count; an empty status list allows every status. Only
            // SubExpressCompanyID changes, with no status or time stamp.
            return OrderThirdPartyCondition.Batch(2, formCodeList, "SubExpressCompanyID = @Sub", StationWhere(expressCompanyID) + (codes.Length > 0 ? " and o.Status in (" + codes + ")" : ""),
                "重新分配二级分站:" + StationName(subExpressCompanyId), oper, ip, out formCodeNoReceive, SqlHelper.Param("@Sub", subExpressCompanyId)).Count;
        }

        /// <summary>
        /// 重新分配配送员: type 0 已接收的订单, type 1 拒收的订单(重新配送, 回到已接收)
        /// </summary>
        public int OrderThirdPartyReassignDeliveryMan(int deliveryManid, string formCodeList, int expressCompanyID, string oper, string ip, int type, out string formCodeNoReceive)
        {
            // Type 1 picks rejected orders (Status 3), and any other type picks Status 1. Both end
            // at Status 1 with the new man and a fresh AssignTime, so a rejected order goes back
            // out for delivery.
            return OrderThirdPartyCondition.Batch(2, formCodeList, "DeliveryManID = @DeliveryManID, AssignTime = localtimestamp, Status = 1",
                StationWhere(expressCompanyID) + " and o.Status = " + (type == 1 ? 3 : 1), type == 1 ? "拒收重分配配送员" : "重新分配配送员", oper, ip, out formCodeNoReceive,
                SqlHelper.Param("@DeliveryManID", deliveryManid)).Count;
        }
        #endregion
    }
}
