/*
 * Business-layer facade for third-party delivery orders. It covers order allocation and intake
 * queries, batch status changes, returns and exchanges, out-station and daily statistics, station
 * transfers, finance and delivery reports, sub-station and delivery-man maintenance, and order
 * inspection. Most methods pass their arguments unchanged to one shared OrderThirdPartyData
 * instance, so the real rules live in that data layer. Paged queries that take no page arguments
 * read the page size and number from the instance's PageInfo and write the record and page counts
 * back into it. Other queries take pageSize and pageNo directly and return counts through out
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Selnotec.ERP.Common.Data;
using Selnotec.ERP.Model.DMS_WEB;

namespace Selnotec.ERP.BLL.DMS
{
    /// <summary>
    /// 业务逻辑处理类
    /// </summary>
    public class OrderThirdParty
    {
        /// <summary>
        /// Paging state shared by every paged query on this instance that takes no explicit page
        /// arguments. Those methods read PageSize and PageNo from it before the data call and
        /// overwrite Records and Pages afterwards. A caller should therefore set the page fields
        /// before a query and read the counts before running the next paged query on the same
        /// object.
        /// </summary>
        protected PagingInfo mPage = new PagingInfo();
        /// <summary>
        /// One data-access object created with this instance and used by most methods below.
        /// Filtering, status transitions and report building all happen behind it; this class adds
        /// at most result unwrapping, remark selection and a few argument checks.
        /// </summary>
        private Selnotec.ERP.DAL.DMS.OrderThirdPartyData dalOrderThirdPartyData = new Selnotec.ERP.DAL.DMS.OrderThirdPartyData();
 
        /// <summary>
        /// 分页信息
        /// </summary>
        public PagingInfo PageInfo
        {
            // Returns the live object rather than a copy. Changing PageSize or PageNo on it
            // changes the next paged query, and its Records and Pages show the counts from the
            // most recent paged call.
            get { return mPage; }
            // Replacing the object redirects later paged calls to read from and write into the
            // newly assigned PagingInfo. A caller can keep its own reference and read Records and
            // Pages from it after each query.
            set { mPage = value; }
        }

        #region 订单分配
        /// <summary>
        /// 订单查询（订单分配）
        /// </summary>
        /// <param name="index"></param>
        /// <param name="expressCompanyID"></param>
        /// <param name="status"></param>
        /// <param name="orderForm"></param>
        /// <param name="timeBegin"></param>
        /// <param name="timeEnd"></param>
        /// <param name="replaceType"></param>
        /// <returns></returns>
        public DataTable OrderThirdPartyQuery(int index, int expressCompanyID, string status, string orderForm, DateTime timeBegin, DateTime timeEnd, int replaceType)
        {
            // Unpaged allocation query. It hands back the first table of the data layer's result
            // as is, and PageInfo is neither read nor updated.
            return dalOrderThirdPartyData.OrderThirdPartyQuery(index, expressCompanyID, status, orderForm, timeBegin, timeEnd, replaceType).Tables[0];
        }

        /// <summary>
        /// 订单查询（订单分配,分页）
        /// </summary>
        /// <param name="index"></param>
        /// <param name="expressCompanyID"></param>
        /// <param name="status"></param>
        /// <param name="orderForm"></param>
        /// <param name="timeBegin"></param>
        /// <param name="timeEnd"></param>
        /// <param name="replaceType"></param>
        /// <returns></returns>
        public DataTable OrderThirdPartyQueryNew(int index, int expressCompanyID, string status, string orderForm, DateTime timeBegin, DateTime timeEnd, int replaceType,string province,string city,string houseCode)
        {
            // These locals only receive the out values of the data call below, so they can be
            // copied into mPage.
            int records;
            int pages;
            // Same search as the unpaged version, plus province, city and houseCode filters. The
            // page window comes from mPage, so for example PageSize 20 with PageNo 3 asks the data
            // layer for the third block of twenty rows.
            DataSet ds=dalOrderThirdPartyData.OrderThirdPartyQuery(index, expressCompanyID, status, orderForm, timeBegin, timeEnd, replaceType, province, city, houseCode, mPage.PageSize, mPage.PageNo, out records, out pages);
            // The counts are written back before the result is checked, so PageInfo holds the data
            // layer's totals even when no table is returned.
            mPage.Records = records;
            mPage.Pages = pages;
            // Returns null instead of an empty table when there is no DataSet or it has no tables,
            // so bindings must test for null first.
            return ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }

        /// <summary>
        /// 订单查询（订单分配,分页）
        /// </summary>
        /// <param name="index"></param>
        /// <param name="expressCompanyID"></param>
        /// <param name="status"></param>
        /// <param name="orderForm"></param>
        /// <param name="timeBegin"></param>
        /// <param name="timeEnd"></param>
        /// <param name="replaceType"></param>
        /// <returns></returns>
       public DataTable OrderThirdPartyQueryNew(int index, int expressCompanyID, string status, string orderForm, DateTime timeBegin, DateTime timeEnd, int replaceType, string province, string city, string houseCode, int type, string deliveryManId)
        {
            // Filled only by the out arguments of the data call; they are copied into mPage below.
            int records;
            int pages;
            // Extends the previous overload with type and deliveryManId, which go straight to the
            // data layer for filtering. Paging again uses the size and number held in mPage.
            DataSet ds = dalOrderThirdPartyData.OrderThirdPartyQuery(index, expressCompanyID, status, orderForm, timeBegin, timeEnd, replaceType, province, city, houseCode, type, deliveryManId, mPage.PageSize, mPage.PageNo, out records, out pages);
            mPage.Records = records;
            mPage.Pages = pages;
            // Null when the data layer yields no tables, matching the other paged wrappers in this
            // class.
            return ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }

        /// <summary>
        /// 重新分配配送员
        /// </summary>
        /// <param name="expressCompanyID">配送站的id</param>
        /// <param name="status">订单状态</param>
        /// <param name="orderForm">订单号</param>
        /// <param name="timeBegin">起始时间</param>
        /// <param name="timeEnd">终止时间</param>
        /// <param name="replaceType">替换类型</param>
        /// <param name="province">要替换的省份</param>
        /// <param name="city">要替换的城市</param>
        /// <param name="deliverymanid">配送员的ID</param>
        /// <param name="type">判断订单是否被人领取过</param>
        /// <returns></returns>
        public DataTable OrderThirdPartyQueryRessignDelivery(int expressCompanyID, string status, string orderForm, DateTime timeBegin, DateTime timeEnd, int replaceType, string province, string city, string deliverymanid, int type)
        {
            // Receive the total row and page counts from the data layer so they can be stored in
            // mPage.
            int records;
            int pages;
            // Paged search for delivery-man reassignment. Unlike the allocation queries it takes
            // no index argument; it filters by station, status, order number, time window, replace
            // type, region, delivery man and type.
            DataSet ds = dalOrderThirdPartyData.OrderThirdPartyQueryRessignDelivery(expressCompanyID, status, orderForm, timeBegin, timeEnd, replaceType, province, city, deliverymanid, type, mPage.PageSize, mPage.PageNo, out records, out pages);
            mPage.Records = records;
            mPage.Pages = pages;
            // The caller gets the first table or null; the counts are already in PageInfo by this
            // point.
            return ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }

        /// <summary>
        /// Paged query over orders already assigned, for editing them. Here timeType and
        /// replaceType are strings rather than the int replaceType of the allocation queries, and
        /// subExpressCompanyId is passed on as a further filter. Page size, page number and the
        /// resulting counts all travel through mPage.
        /// </summary>
        public DataTable OrderThirdPartyEditAssignedQuery(int expressCompanyId, string status, string orderForm, DateTime timeBegin, DateTime timeEnd, string timeType, string replaceType, string province, string city, string subExpressCompanyId)
        {
            int records;
            int pages;

            // All filters go to the data layer unchanged; the only paging inputs are the PageSize
            // and PageNo currently held in mPage.
            DataSet ds = dalOrderThirdPartyData.OrderThirdPartyEditAssignedQuery(expressCompanyId, status, orderForm, timeBegin, timeEnd, timeType, replaceType, province, city, subExpressCompanyId, mPage.PageSize, mPage.PageNo, out records, out pages);
            mPage.Records = records;
            mPage.Pages = pages;
            // Same unwrapping rule as the other paged queries: the first table, or null when the
            // DataSet is missing or empty.
            return ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }
        #endregion

        #region 入库管理（领取成功、拒收重分配、退换货已领取、退换货已分配）
        /// <summary>
        /// 订单查询（入库管理）
        /// </summary>
        /// <param name="index"></param>
        /// <param name="expressCompanyId"></param>
        /// <param name="status"></param>
        /// <param name="orderForm"></param>
        /// <param name="timeBegin"></param>
        /// <param name="timeEnd"></param>
        /// <param name="timeType"></param>
        /// <param name="replaceType"></param>
        /// <returns></returns>
        public DataTable OrderThirdPartyResultQuery(int index, int expressCompanyId, string status, string orderForm, DateTime timeBegin, DateTime timeEnd, string timeType, string replaceType)
        {
            // Unpaged intake query. The first table of the result is returned directly, and
            // PageInfo is left untouched.
            return dalOrderThirdPartyData.OrderThirdPartyResultQuery(index, expressCompanyId, status, orderForm, timeBegin, timeEnd, timeType, replaceType).Tables[0];
        }

        /// <summary>
        /// 订单查询（入库管理）
        /// </summary>
        /// <param name="index"></param>
        /// <param name="expressCompanyID"></param>
        /// <param name="status"></param>
        /// <param name="orderForm"></param>
        /// <param name="timeBegin"></param>
        /// <param name="timeEnd"></param>
        /// <param name="replaceType"></param>
        /// <returns></returns>
        public DataTable OrderThirdPartyResultQueryNew(int index, int expressCompanyId, string status, string orderForm, DateTime timeBegin, DateTime timeEnd, string timeType, string replaceType, string province, string city, string houseCode, string CachOnDeliveryType,int typeStation,string subExpressCompanyId)
        {
            // Receive the data layer's total counts for this intake query.
            int records;
            int pages;
            // Paged intake query. Compared with the unpaged version it adds province, city,
            // houseCode, CachOnDeliveryType, typeStation and subExpressCompanyId, all forwarded
            // unchanged together with the page window from mPage.
            DataSet ds = dalOrderThirdPartyData.OrderThirdPartyResultQuery(index, expressCompanyId, status, orderForm, timeBegin, timeEnd, timeType, replaceType, province, city, houseCode, CachOnDeliveryType,typeStation, subExpressCompanyId, mPage.PageSize, mPage.PageNo, out records, out pages);
            mPage.Records = records;
            mPage.Pages = pages;
            // Null rather than an empty table when nothing usable comes back.
            return ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }
        #endregion

        #region 订单分配、状态更新

        /// <summary>
        /// 订单状态更新
        /// </summary>
        /// <param name="index"></param>
        /// <param name="formCodeList"></param>
        /// <param name="expressCompanyID"></param>
        /// <param name="statusNew"></param>
        /// <param name="statusOld"></param>
        /// <param name="oper"></param>
        /// <param name="ip"></param>
        /// <returns></returns>
        public bool OrderThirdPartyEdit(int index, string formCodeList, int expressCompanyID, string statusNew, string statusOld, string oper, string ip, string rejectReason, string resortReson, out string formCodeNoReceive)
        {
            // Forwards a batch status update for the codes in formCodeList, from statusOld to
            // statusNew, with operator, IP and the two reason values. The bool result and the
            // formCodeNoReceive out string both come from the data layer without change.
            return dalOrderThirdPartyData.OrderThirdPartyEdit(index, formCodeList, expressCompanyID, statusNew, statusOld, oper, ip, rejectReason,resortReson, out formCodeNoReceive);
        }

        /// <summary>
        /// 订单状态更新
        /// </summary>
        /// <param name="index"></param>
        /// <param name="formCodeList"></param>
        /// <param name="expressCompanyID"></param>
        /// <param name="statusNew"></param>
        /// <param name="statusOld"></param>
        /// <param name="oper"></param>
        /// <param name="ip"></param>
        /// <returns></returns>
        public bool OrderThirdPartyEdit(int index, string formCodeList, int expressCompanyID, string statusNew, string statusOld, string oper, string ip, string rejectReason, string resortReson,int Id,int type, out string formCodeNoReceive)
        {
            // Overload that also passes Id and type to the data layer. Apart from that it behaves
            // like the shorter version, returning the data layer's bool and its formCodeNoReceive
            // value.
            return dalOrderThirdPartyData.OrderThirdPartyEdit(index, formCodeList, expressCompanyID, statusNew, statusOld, oper, ip, rejectReason, resortReson,Id,type,out formCodeNoReceive);
        }
        /// <summary>
        /// 二级分站修改订单状态
        /// </summary>
        /// <param name="index"></param>
        /// <param name="formCodeList"></param>
        /// <param name="expressCompanyID"></param>
        /// <param name="statusNew"></param>
        /// <param name="statusOld"></param>
        /// <param name="oper"></param>
        /// <param name="ip"></param>
        /// <param name="rejectReason"></param>
        /// <param name="resortReson"></param>
        /// <param name="Id"></param>
        /// <param name="type"></param>
        /// <param name="Excel"></param>
        /// <param name="formCodeNoReceive"></param>
        /// <returns></returns>
        public bool OrderThirdPartyEditSubStation(int index, string formCodeList, int expressCompanyID, string statusNew, string statusOld, string oper, string ip, string rejectReason, string resortReson, int Id, int type, int Excel, out string formCodeNoReceive)
        {
            // Sub-station variant of the status update. It adds the Excel int, and the data
            // layer's result and out string are returned unchanged.
            return dalOrderThirdPartyData.OrderThirdPartyEditSubStation(index, formCodeList, expressCompanyID, statusNew, statusOld, oper, ip, rejectReason, resortReson, Id, type, Excel,out formCodeNoReceive);
        }
        /// <summary>
        /// 获取状态码
        /// </summary>
        /// <returns></returns>
        public DataTable GetStatusCode(string codeType)
        {
            // Creates a separate common data-access object on each call instead of using the
            // shared field; codeType chooses which group of status codes is loaded.
            Selnotec.ERP.DAL.Common dalCommon = new Selnotec.ERP.DAL.Common();
            // Takes the first table of the status-code result directly.
            return dalCommon.GetStatusCodeInfo(codeType).Tables[0];
        }
        #endregion

        #region 预收货管理
        /// <summary>
        /// 分页查询
        /// </summary>
        /// <param name="index">0：前台运单号 1:后台运单号 2：子订单号 3：原订单号</param>
        /// <param name="expressCompanyId">站点ID</param>
        /// <param name="status">状态</param>
        /// <param name="orderForm"></param>
        /// <param name="orderStatus">大于等于这个状态</param>
        /// <param name="pageSize">分页大小</param>
        /// <param name="pageNo">当前页</param>
        /// <param name="records">返回总记录数</param>
        /// <param name="pages">返回页数</param>
        /// <returns></returns>
        public DataTable OrderAcceptThirdPartyPageQuery(
            int index,
            int expressCompanyID,
            string status,
            string orderForm,
            int orderStatus,
            int pageSize, int pageNo, out int records, out int pages)
        {
            // Explicitly paged: pageSize and pageNo come in as arguments, and records and pages go
            // back out, so mPage is neither read nor updated by this query.
            DataSet ds = dalOrderThirdPartyData.OrderAcceptThirdPartyPageQuery(
                        index,
                        expressCompanyID,
                        status,
                        orderForm,
                        orderStatus,
                        pageSize,
                        pageNo,
                        out records,
                        out pages);
            // The out counts are already assigned by the data call, so they reach the caller even
            // when null is returned here for a missing or empty DataSet.
            return ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }

        /// <summary>
        /// 进站查询
        /// </summary>
        /// <param name="index"></param>
        /// <param name="expressCompanyID"></param>
        /// <param name="status"></param>
        /// <param name="orderForm"></param>
        /// <param name="orderStatus"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageNo"></param>
        /// <param name="records"></param>
        /// <param name="pages"></param>
        /// <returns></returns>
        public DataTable OrderAcceptThirdPartyPageQueryByEnterStation(
            int index,
            int expressCompanyID,
            string status,
            string orderForm,
            int orderStatus,
            int pageSize, int pageNo, out int records, out int pages)
        {
            // Station-entry variant with the same explicit paging contract. The caller supplies
            // the page window and receives the counts; PageInfo is not involved.
            DataSet ds = dalOrderThirdPartyData.OrderAcceptThirdPartyPageQueryByEnterStation(
                        index,
                        expressCompanyID,
                        status,
                        orderForm,
                        orderStatus,
                        pageSize,
                        pageNo,
                        out records,
                        out pages);
            // First table or null, as in the pre-receipt query above.
            return ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }

        /// <summary>
        /// Unpaged query over orders already entered at a station, filtered by station, status,
        /// order number and orderStatus. The whole result is returned at once, without paging.
        /// </summary>
        public DataTable OrderAcceptThirdPartyAllQueryEntered(int expressCompanyID, string status, string orderForm, int orderStatus)
        {
            // No page arguments here, so the DataSet holds every matching row that the data layer
            // returns.
            DataSet ds = dalOrderThirdPartyData.OrderAcceptThirdPartyAllQueryEntered(
                 expressCompanyID,
                 status,
                 orderForm,
                 orderStatus);
            // Null when the data layer gives no DataSet or one without tables.
            return ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }

        /// <summary>
        /// 订单查询（订单分配）
        /// </summary>
        /// <param name="expressCompanyID"></param>
        /// <param name="status"></param>
        /// <param name="orderForm"></param>
        /// <returns></returns>
        public DataTable OrderAcceptThirdPartyPageQueryAllocateByCondition(int expressCompanyID, string status, string orderForm, int orderStatus, DateTime startTime, DateTime endTime, string deliverManId)
        {
            // Unpaged allocation query that adds a start and end time and a delivery-man id to the
            // station, status, order-number and orderStatus filters.
            DataSet ds = dalOrderThirdPartyData.OrderAcceptThirdPartyPageQueryAllocateByCondition(expressCompanyID, status, orderForm, orderStatus, startTime, endTime, deliverManId);
            // Unwraps to the first table, or null when nothing came back.
            return ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }
        #endregion

        #region 订单出站处理
        /// <summary>
        /// 订单出站处理订单查询(按领货时间）
        /// </summary>
        /// <param name="index">查询方式,默认0</param>
        /// <param name="expressCompanyID">站点ID</param>
        /// <param name="status">状态,DMSOrderAll.sql内通过状态码计算sql</param>
        /// <param name="orderForm">订单号（号码内容）</param>
        /// <param name="timeBegin">起始时间</param>
        /// <param name="timeEnd">结束时间</param>
        /// <param name="useTime">是否按起始时间查询</param>
        /// <param name="orderStatus">订单状态</param>
        /// <param name="deliverMan">物流员</param>
        /// <param name="pageSize">分页大小</param>
        /// <param name="pageNo">当前页（从1开始）</param>
        /// <param name="records">总记录数，返回参数</param>
        /// <param name="pages">总页数，返回参数</param>
        /// <returns></returns>
        public DataTable DMSOrderPagingOutStaion(int index, int expressCompanyID, string status, string orderForm, DateTime timeBegin, DateTime timeEnd, bool useTime, int orderStatus, string deliverMan, int pageSize, int pageNo, out int records, out int pages)
        {
            // Explicitly paged out-station query keyed on pickup time. useTime is passed on so the
            // data layer can decide whether timeBegin and timeEnd apply, and the page counts
            // return through the out parameters.
            DataSet ds = dalOrderThirdPartyData.DMSOrderPagingOutStaion(index, expressCompanyID, status, orderForm, timeBegin, timeEnd, useTime, orderStatus, deliverMan, pageSize, pageNo, out records, out pages);
            // Tables.Count is never negative, so this test is the same as an empty table
            // collection. Either that or a null DataSet makes the method return null.
            if (ds == null || ds.Tables.Count <= 0)
            {
                return null;
            }
            // Only the first table is exposed; any further tables in the set are dropped.
            return ds.Tables[0];
        }

        /// <summary>
        /// 订单出站处理订单查询(按预收货时间）
        /// </summary>
        /// <param name="index">查询方式,默认0</param>
        /// <param name="expressCompanyID">站点ID</param>
        /// <param name="status">状态,DMSOrderAll.sql内通过状态码计算sql</param>
        /// <param name="orderForm">订单号（号码内容）</param>
        /// <param name="timeBegin">起始时间</param>
        /// <param name="timeEnd">结束时间</param>
        /// <param name="useTime">是否按起始时间查询</param>
        /// <param name="orderStatus">订单状态</param>
        /// <param name="deliverMan">物流员</param>
        /// <param name="pageSize">分页大小</param>
        /// <param name="pageNo">当前页（从1开始）</param>
        /// <param name="records">总记录数，返回参数</param>
        /// <param name="pages">总页数，返回参数</param>
        /// <returns></returns>
        public DataTable DMSOrderPagingOutStaionByReturnTime(int index, int expressCompanyID, string status, string orderForm, DateTime timeBegin, DateTime timeEnd, bool useTime, int orderStatus, string deliverMan, int pageSize, int pageNo, out int records, out int pages)
        {
            // Same contract as the pickup-time query, but the data layer filters by pre-receipt
            // time. The out counts come straight from the data call.
            DataSet ds = dalOrderThirdPartyData.DMSOrderPagingOutStaionByReturnTime(index, expressCompanyID, status, orderForm, timeBegin, timeEnd, useTime, orderStatus, deliverMan, pageSize, pageNo, out records, out pages);
            // Null DataSet or no tables gives a null result, while the out counts stay as the data
            // layer set them.
            if (ds == null || ds.Tables.Count <= 0)
            {
                return null;
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// 订单出站复处理订单查询(按预收货时间）
        /// </summary>
        /// <param name="index">查询方式,默认0</param>
        /// <param name="expressCompanyID">站点ID</param>
        /// <param name="status">状态,DMSOrderAll.sql内通过状态码计算sql</param>
        /// <param name="orderForm">订单号（号码内容）</param>
        /// <param name="timeBegin">起始时间</param>
        /// <param name="timeEnd">结束时间</param>
        /// <param name="useTime">是否按起始时间查询</param>
        /// <param name="orderStatus">订单状态</param>
        /// <param name="deliverMan">物流员</param>
        /// <param name="pageSize">分页大小</param>
        /// <param name="pageNo">当前页（从1开始）</param>
        /// <param name="records">总记录数，返回参数</param>
        /// <param name="pages">总页数，返回参数</param>
        /// <returns></returns>
        public DataTable DMSOrderPagingOutStaionByReturnTimeResort(int index, int expressCompanyID, string status, string orderForm, DateTime timeBegin, DateTime timeEnd, bool useTime, int orderStatus, string deliverMan, int pageSize, int pageNo, out int records, out int pages)
        {
            // Re-processing variant of the pre-receipt-time query, with identical arguments and
            // paging behaviour; only the data-layer method differs.
            DataSet ds = dalOrderThirdPartyData.DMSOrderPagingOutStaionByReturnTimeResort(index, expressCompanyID, status, orderForm, timeBegin, timeEnd, useTime, orderStatus, deliverMan, pageSize, pageNo, out records, out pages);
            if (ds == null || ds.Tables.Count <= 0)
            {
                return null;
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// 订单出站处理订单查询(按出库时间）
        /// </summary>
        /// <param name="index">查询方式,默认0</param>
        /// <param name="expressCompanyID">站点ID</param>
        /// <param name="status">状态,DMSOrderAll.sql内通过状态码计算sql</param>
        /// <param name="orderForm">订单号（号码内容）</param>
        /// <param name="timeBegin">起始时间</param>
        /// <param name="timeEnd">结束时间</param>
        /// <param name="useTime">是否按起始时间查询</param>
        /// <param name="orderStatus">订单状态</param>
        /// <param name="deliverMan">物流员</param>
        /// <param name="pageSize">分页大小</param>
        /// <param name="pageNo">当前页（从1开始）</param>
        /// <param name="records">总记录数，返回参数</param>
        /// <param name="pages">总页数，返回参数</param>
        /// <returns></returns>
        public DataTable DMSOrderPagingOutStaionByDeliveredTime(int index, int expressCompanyID, string status, string orderForm, DateTime timeBegin, DateTime timeEnd, bool useTime, int orderStatus, string deliverMan, int pageSize, int pageNo, out int records, out int pages)
        {
            // Out-station query keyed on the outbound (delivered) time, explicitly paged like its
            // siblings.
            DataSet ds = dalOrderThirdPartyData.DMSOrderPagingOutStaionByDeliveredTime(index, expressCompanyID, status, orderForm, timeBegin, timeEnd, useTime, orderStatus, deliverMan, pageSize, pageNo, out records, out pages);
            if (ds == null || ds.Tables.Count <= 0)
            {
                return null;
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Unpaged counterpart of the delivered-time query. It takes the same filters minus the
        /// page arguments and returns every matching row in one table.
        /// </summary>
        public DataTable DMSOrderAllOutStaionByDeliveredTime(int index, int expressCompanyID, string status, string orderForm, DateTime timeBegin, DateTime timeEnd, bool useTime, int orderStatus, string deliverMan)
        {
            // With no page window, the size of the result depends only on the filters and time
            // range.
            DataSet ds = dalOrderThirdPartyData.DMSOrderAllOutStaionByDeliveredTime(index, expressCompanyID, status, orderForm, timeBegin, timeEnd, useTime, orderStatus, deliverMan);
            if (ds == null || ds.Tables.Count <= 0)
            {
                return null;
            }
            // First table only; null was already returned for a missing or empty set.
            return ds.Tables[0];
        }

        /// <summary>
        /// 取得出站日统计查询所有信息
        /// </summary>
        /// <returns></returns>
        public DataTable DMSOrderAllOutStaion(int index, int expressCompanyID, string status, string orderForm, DateTime timeBegin, DateTime timeEnd, bool useTime, int orderStatus, string deliverMan)
        {
            // Unpaged counterpart of the pickup-time out-station query, returning all matching
            // rows in one table.
            DataSet ds = dalOrderThirdPartyData.DMSOrderAllOutStaion(index, expressCompanyID, status, orderForm, timeBegin, timeEnd, useTime, orderStatus, deliverMan);
            if (ds == null || ds.Tables.Count <= 0)
            {
                return null;
            }
            return ds.Tables[0];
        }
        #endregion

        #region 订单出站日统计
        /// <summary>
        /// 操作订单出站日统计明细表
        /// </summary>
        /// <param name="station"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public DataTable DMSPostedDailyDetail(int station, DateTime date)
        {
            // Daily out-station detail for one station and one date. The date is forwarded as a
            // DateTime and the data layer decides how it maps to a day.
            DataSet ds = dalOrderThirdPartyData.DMSPostedDailyDetail(station, date);
            // Null is returned when there is no DataSet or it has no tables.
            if (ds == null || ds.Tables.Count <= 0)
            {
                return null;
            }
            return ds.Tables[0];
        }
        /// <summary>
        /// 操作订单出站日统计汇总表
        /// </summary>
        /// <param name="station"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public DataTable DMSPostedDailySum(int station, DateTime date)
        {
            // Daily summary for the same station and date inputs as the detail method above.
            DataSet ds = dalOrderThirdPartyData.DMSPostedDailySum(station, date);
            if (ds == null || ds.Tables.Count <= 0)
            {
                return null;
            }
            // First table of the summary result.
            return ds.Tables[0];
        }
        #endregion

        #region 订单配送退换货动作
        /// <summary>
        /// 退换货更新状态
        /// </summary>
        /// <param name="index"></param>
        /// <param name="formCodeList"></param>
        /// <param name="expressCompanyID"></param>
        /// <param name="statusNew"></param>
        /// <param name="statusOld"></param>
        /// <param name="oper"></param>
        /// <param name="ip"></param>
        /// <param name="deliverMan">交换配送员</param>
        /// <returns></returns>
        public bool ReturnThirdPartyEdit(int index, string formCodeList, int expressCompanyID, string statusNew, string statusOld, string oper, string ip, string deliverMan, string rejectReason, string resortReson, string rejectReasonDesc, string resortResonDesc, string acceptType, out string formCodeNoReceive)
        {
            // Full return/exchange status update. It forwards the reason codes, their descriptions
            // and acceptType, and returns the data layer's bool and formCodeNoReceive unchanged.
            return dalOrderThirdPartyData.ReturnThirdPartyEdit(index, formCodeList, expressCompanyID, statusNew, statusOld, oper, ip, deliverMan, rejectReason, resortReson, rejectReasonDesc, resortResonDesc, acceptType, out formCodeNoReceive);
        }
        /// <summary>
        /// Shorter overload for callers that have no reason descriptions or accept type.
        /// </summary>
        public bool ReturnThirdPartyEdit(int index, string formCodeList, int expressCompanyID, string statusNew, string statusOld, string oper, string ip, string deliverMan, string rejectReason, string resortReson, out string formCodeNoReceive)
        {
            // Delegates to the full overload with empty strings for rejectReasonDesc,
            // resortResonDesc and acceptType, so both overloads follow one data-layer path.
            return ReturnThirdPartyEdit(index, formCodeList, expressCompanyID, statusNew, statusOld, oper, ip, deliverMan, rejectReason, resortReson, string.Empty, string.Empty, string.Empty, out formCodeNoReceive);
        }
        /// <summary>
        /// 退款单是否为退货、换货订单
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public bool isReturn(long formCode)
        {
            // Answers from the data layer, by order number, whether the order counts as a return
            // or an exchange.
            return dalOrderThirdPartyData.isReturn(formCode);
        }
        /// <summary>
        /// 按订单状态取得DMS状态
        /// </summary>
        /// <returns></returns>
        public string GetDMSStatusByOrderStatus(int orderStatus)
        {
            // Maps an order-status number to the DMS status string through the data layer; no
            // mapping is done in this class.
            return dalOrderThirdPartyData.GetDMSStatusByOrderStatus(orderStatus);
        }
        public string GetDMSStatus(long formCode)
        {
            // Looks up the DMS status string for one order number.
            return dalOrderThirdPartyData.GetDMSStatus(formCode);
        }
        /// <summary>
        /// 根据条件取得退换货订单列表
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public DataTable GetDMSReturnOrderByCondition(string condition)
        {
            // The condition string is passed to the data layer exactly as given, and the data
            // layer's DataTable is returned directly.
            return dalOrderThirdPartyData.GetDMSReturnOrderByCondition(condition);
        }
        public  DataTable GetAcceptFormByFormCode(string formCode)
        {
            // Fetches the accept form for an order number given as a string, returning the data
            // layer's table unchanged.
            return dalOrderThirdPartyData.GetAcceptFormByFormCode(formCode);
        }
        /// <summary>
        /// 记录退换货打印日志
        /// </summary>
        /// <param name="oper"></param>
        /// <param name="ip"></param>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public bool LogReturnPrint(string oper, string ip, long formCode)
        {
            // Records a print of a return/exchange document with the operator and IP, and returns
            // the data layer's success flag.
            return dalOrderThirdPartyData.LogReturnPrint(oper, ip, formCode);
        }
        /// <summary>
        /// Warehouse-intake submission whose remark text depends on status; it shares its
        /// data-layer call with SubmitFetchResultInHouse below.
        /// </summary>
        public bool submitFetchResultInHouse(string oper, string ip, long formCode, int status)
        {
            // A status of exactly 6 selects the return/exchange intake remark. Every other value,
            // for example 5 or 7, gets the exchange-rejection intake remark.
            string remark = status == 6 ? "退换货入库" : "换货拒收入库";
            // The chosen remark, operator, IP, order number and status go to the same data-layer
            // method that the capitalised variant uses.
            return dalOrderThirdPartyData.submitFetchResultInHouse(oper, ip, formCode, status, remark);
        }

        /// <summary>
        /// 领取信息提交
        /// </summary>
        /// <param name="oper"></param>
        /// <param name="ip"></param>
        /// <param name="formCode"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public bool SubmitFetchResultInHouse(string oper, string ip, long formCode, int status)
        {
            // The remark is fixed to the rejection-intake text whatever status is passed. Only the
            // status value itself differs from call to call.
            string remark = "拒收入库";
            // Same data-layer call as the lower-case variant above; the only difference between
            // the two methods is how the remark is chosen.
            return dalOrderThirdPartyData.submitFetchResultInHouse(oper, ip, formCode, status, remark);
        }

        /// <summary>
        /// 更改订单状态
        /// </summary>
        /// <param name="index"></param>
        /// <param name="formCode"></param>
        /// <param name="expressCompanyID"></param>
        /// <param name="oper"></param>
        /// <param name="ip"></param>
        /// <returns></returns>
        public bool OrderThirdPartyPrint(int index, string formCode, int expressCompanyID, string oper, string ip)
        {
            // Marks one order as printed (per the data layer) and returns its success flag; index
            // and expressCompanyID are forwarded as they are.
            return dalOrderThirdPartyData.OrderThirdPartyPrint(index, formCode, expressCompanyID, oper, ip);
        }

        /// <summary>
        /// 批量打印任务批准单
        /// </summary>
        /// <param name="index"></param>
        /// <param name="formCode"></param>
        /// <param name="expressCompanyID"></param>
        /// <param name="oper"></param>
        /// <param name="ip"></param>
        /// <returns></returns>
        public bool OrderThirdPartyBatchPrint(int index, string formCode, int expressCompanyID, string oper, string ip)
        {
            // Batch print variant; the formCode string is handed over unchanged, so whatever list
            // format the data layer expects applies.
            return dalOrderThirdPartyData.OrderThirdPartyBatchPrint(index, formCode, expressCompanyID, oper, ip);
        }

        /// <summary>
        /// 批量更改
        /// </summary>
        /// <param name="index"></param>
        /// <param name="formCode"></param>
        /// <param name="expressCompanyID"></param>
        /// <param name="oper"></param>
        /// <param name="ip"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public bool OrderThirdPartyBatchReceive(int index, string formCode, int expressCompanyID, string oper, string ip, int type)
        {
            // Batch receive with an extra type argument; the result is the data layer's bool.
            return dalOrderThirdPartyData.OrderThirdPartyBatchReceive(index, formCode, expressCompanyID, oper, ip, type);
        }
        /// <summary>
        /// 标记订单条码的拒收状态
        /// </summary>
        /// <param name="formCode"></param>
        public void OrderThirdPartyReject(string formCode)
        {
            // Flags the order's barcode as rejected. There is no return value, so success is only
            // visible through later status queries.
            dalOrderThirdPartyData.OrderThirdPartyReject(formCode);
        }
        /// <summary>
        /// 获取指定订单的状态
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public string GetOrderThirdPartyStatus(string formCode)
        {
            // Returns the status string the data layer holds for this order.
            return dalOrderThirdPartyData.GetOrderThirdPartyStatus(formCode);
        }
        /// <summary>
        /// 获取指定订单的状态
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public DataTable GetOrderThirdPartyIsPrint(string formCode)
        {
            // Returns the data layer's table for this order, which the method name ties to print
            // state.
            return dalOrderThirdPartyData.GetOrderThirdPartyIsPrint(formCode);
        }

        /// <summary>
        /// 查询订单接收表信息
        /// </summary>
        /// <param name="pAcceptCode">订单接收表中订单号码</param>
        /// <returns>该订单的基本信息</returns>
        public DataTable View(string pAcceptCode)
        {
            // Reads the accept-form row set for the given accept code from the data layer.
            return dalOrderThirdPartyData.GetAcceptForm(pAcceptCode);
        }
        /// <summary>
        /// 查询订单接收表中商品列表
        /// </summary>
        /// <param name="formCode">订单号</param>
        /// <returns></returns>
        public DataTable GetOrderThirdParty(string formCode)
        {
            // Returns the product lines of one order as a DataTable straight from the data layer.
            return  dalOrderThirdPartyData.GetOrderThirdParty(formCode);

        }
        #endregion


        /// <summary>
        /// Returns the return cash amount for one order, using the order-detail data layer rather
        /// than the shared field.
        /// </summary>
        public Decimal GetReturnCash(Int64 formCode)
        {
            // Non-positive order numbers skip the database and yield 0; for example formCode 0 or
            // -5 both return 0.
            if (formCode > 0)
            {
                // A fresh order-detail data-access object is created on each call.
                Selnotec.ERP.DAL.Order.OrderDetail dalOrderDetail = new DAL.Order.OrderDetail();
                // The number is passed as its decimal text, so formCode 1234567 becomes "1234567".
                return dalOrderDetail.GetReturnCash(formCode.ToString());
            }
            else
                return 0;
        }

        /// <summary>
        /// Builds the return print data set for one order.
        /// </summary>
        public DataSet GetPrintReturnTableByFormCode(Int64 formCode)
        {
            // Starts from an empty DataSet so that a non-positive code returns a set with no
            // tables rather than null; callers should check Tables.Count.
            DataSet ds = new DataSet();
            if (formCode > 0)
            {
                // Like GetReturnCash, this uses a new order-detail data object instead of the
                // shared field.
                Selnotec.ERP.DAL.Order.OrderDetail dalOrderDetail = new DAL.Order.OrderDetail();
                ds = dalOrderDetail.PrintReturnTableByFormCode(formCode);
            }
            // Either the data layer's set or the empty set created above.
            return ds;
        }

        #region 订单转站

        /// <summary>
        /// 转站逻辑流程
        /// </summary>
        /// <param name="formCode"></param>
        /// <param name="opStatus"></param>
        /// <param name="transferToStation"></param>
        /// <param name="transferReason"></param>
        /// <param name="oper"></param>
        /// <param name="ip"></param>
        /// <returns></returns>
        public bool TransferStation(long formCode, string opStatus, int transferToStation, string transferReason, string oper, string ip)
        {
            // Performs a station transfer for one order, passing the operation status, target
            // station, reason, operator and IP; the bool comes from the data layer.
            return dalOrderThirdPartyData.TransferStation(formCode, opStatus, transferToStation, transferReason, oper, ip);
        }

        /// <summary>
        /// 转站查询
        /// </summary>
        /// <param name="transferStationStatus"></param>
        /// <param name="transferToStation"></param>
        /// <returns></returns>
        public DataTable GetTransferByStationAndStatus(string transferStationStatus, int transferToStation)
        {
            // Lists transfers for one target station filtered by the transfer-status string.
            return dalOrderThirdPartyData.GetTransferByStationAndStatus(transferStationStatus, transferToStation);
        }

        /// <summary>
        /// 转站转出账审批报表
        /// </summary>
        /// <param name="transferToStation"></param>
        /// <returns></returns>
        public DataTable GetTransferApproveOutByStation(string bTime, string eTime, int transferToStation)
        {
            // The begin and end times arrive as strings and are forwarded without parsing, so
            // their format is whatever the data layer accepts.
            return dalOrderThirdPartyData.GetTransferApproveOutByStation(bTime, eTime, transferToStation);
        }

        /// <summary>
        /// 根据formCode查询订单转站信息
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public DataTable GetTransferOrderThirdPartyByFormCode(long formCode)
        {
            // Returns transfer records for one order number.
            return dalOrderThirdPartyData.GetTransferOrderThirdPartyByFormCode(formCode);
        }
        #endregion

        /// <summary>
        /// 按formCode查询表中是否存在改条纪录
        /// </summary>
        /// <param name="formCode"></param>
        /// <param name="expressCompanyId"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public bool OrderThirdPartyFormCodeExist(long formCode, int expressCompanyId, int type)
        {
            // Existence check for an order record scoped by station and type, answered entirely by
            // the data layer.
            return dalOrderThirdPartyData.OrderThirdPartyFormCodeExist(formCode, expressCompanyId, type);
        }
        /// <summary>
        /// 批量导入物流动作表
        /// </summary>
        /// <param name="lstOrderThirdPartyLog"></param>
        /// <returns></returns>
        public bool OrderThirdPartyLogBatchImport(IList<OrderThirdPartyLog> lstOrderThirdPartyLog)
        {
            // Bulk import of log entries. The list is passed as a whole, so partial-failure
            // handling is up to the data layer; only its bool comes back.
            return dalOrderThirdPartyData.OrderThirdPartyLogBatchImport(lstOrderThirdPartyLog);
        }
        /// <summary>
        /// 查询物流动作日志表
        /// </summary>
        /// <param name="formCode"></param>
        /// <param name="expressCompanyId"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public DataSet OrderThirdPartyLogSearch(long formCode, int expressCompanyId, int type)
        {
            // Returns the full DataSet of log rows for the order, station and type without
            // unwrapping it.
            return dalOrderThirdPartyData.OrderThirdPartyLogSearch(formCode,expressCompanyId,type);
        }


        /// <summary>
        /// 获取订单物流情况
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public string GetOrderThirdPartyStatusName(long formCode)
        {
            // Returns the readable status name for one order.
            return dalOrderThirdPartyData.GetOrderThirdPartyStatusName(formCode);
        }

        /// <summary>
        /// 批量导出查询
        /// </summary>
        /// <param name="expressCompanyId"></param>
        /// <param name="condition"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public DataTable DmsOrderBatchQuery(int expressCompanyId, string condition,int type)
        {
            // Export query: condition is forwarded as text together with station and type, and the
            // data layer's table is returned directly.
            return dalOrderThirdPartyData.DmsOrderBatchQuery(expressCompanyId, condition,type);
        }

        /// <summary>
        /// 货到付款款项明细报表
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataTable OrderThridPartyFinanceInMoneyReport(string sql)
        {
            // The SQL text is built by the caller and passed on unchanged; this class adds no
            // filtering of its own.
            return dalOrderThirdPartyData.OrderThridPartyFinanceInMoneyReport(sql);
        }

        /// <summary>
        /// 订单配送数与快递公司超时统计率报表
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="receivesql"></param>
        /// <returns></returns>
        public DataTable OrderThridPartyDeliverOrdersAndExpressPercentReport(string sql, string receivesql)
        {
            // Two caller-built SQL texts, one for delivered orders and one for received orders,
            // are passed together to the data layer.
            return dalOrderThirdPartyData.OrderThridPartyDeliverOrdersAndExpressPercentReport(sql, receivesql);
        }

        /// <summary>
        /// 获取仓库列表
        /// </summary>
        /// <returns>仓库列表</returns>
        public DataSet GetWareHouseList()
        {
            // Returns the warehouse list as the data layer's full DataSet.
            return dalOrderThirdPartyData.GetWareHouseList();
        }

        /// <summary>
        /// 付款款项财务汇总报表
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataTable OrderThridPartyFinanceInMoneySumReport(string sql)
        {
            // Finance summary report built from caller-supplied SQL text.
            return dalOrderThirdPartyData.OrderThridPartyFinanceInMoneySumReport(sql);
        }

        /// <summary>
        /// 货到付款款项财务汇总明细报表
        /// </summary>
        /// <param name="dailyTime"></param>
        /// <param name="stationID"></param>
        /// <param name="acceptType"></param>
        /// <returns></returns>
        public DataTable OrderThridPartyFinanceInMoneySumReportDetail(DateTime dailyTime, string stationID, string acceptType)
        {
            // Finance summary detail for one day, station and accept type; stationID is passed as
            // a string here.
            return dalOrderThirdPartyData.OrderThridPartyFinanceInMoneySumReportDetail(dailyTime,stationID,acceptType);
        }

        /// <summary>
        /// 配送配段与配送费用报表
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataTable OrderThridPartyExpressPriceReport(string sql)
        {
            // Delivery price report from caller-supplied SQL.
            return dalOrderThirdPartyData.OrderThridPartyExpressPriceReport(sql);
        }

        /// <summary>
        /// 配送配段与配送费用明细报表
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataTable OrderThridPartyExpressPriceReportDetail(string cityID, string sql)
        {
            // Detail version of the price report, narrowed by cityID in addition to the SQL text.
            return dalOrderThirdPartyData.OrderThridPartyExpressPriceReportDetail(cityID, sql);
        }

        /// <summary>
        /// 订单入站退货率报表
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="stationID"></param>
        /// <returns></returns>
        public DataTable OrderThridPartyStationReturnReport(DateTime begin, DateTime end, int stationID)
        {
            // Return-rate report over a time range for one station.
            return dalOrderThirdPartyData.OrderThridPartyStationReturnReport(begin,end, stationID);
        }


        /// <summary>
        /// 款项（货款可提取、入帐、确认）
        /// </summary>
        /// <param name="formCode"></param>
        /// <param name="ensure"></param>
        /// <returns></returns>
        public bool EnsureFinance(string formCode, bool ensure)
        {
            // Sets or clears the finance confirmation on the given order number according to
            // ensure, returning the data layer's result.
            return dalOrderThirdPartyData.EnsureFinance(formCode, ensure);
        }
        /// <summary>
        /// Summary-level finance confirmation for a report id and time range, scoped by accept
        /// type.
        /// </summary>
        public bool EnsureFinanceSum(int id, DateTime reportTimeBegin, DateTime reportTimeEnd, string accpetType)
        {
            return dalOrderThirdPartyData.EnsureFinanceSum(id, reportTimeBegin, reportTimeEnd, accpetType);
        }
        /// <summary>
        /// 统计执行
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public bool DMSPostedDailyDetailAndSum(DateTime date)
        {
            // Runs the daily out-station detail and summary calculation for the given date in the
            // data layer and returns its success flag.
            return dalOrderThirdPartyData.DMSPostedDailyDetailAndSum(date);
        }

        /// <summary>
        /// 二级分站分配模块：绑定二级分站列表
        /// </summary>
        /// <param name="expressCompanyID"></param>
        /// <param name="status"></param>
        /// <param name="subExpCompanyId"></param>
        /// <returns></returns>
        public DataTable BindSubStationList(int expressCompanyID, int status, int subExpCompanyId)
        {
            // Receive the totals for the sub-station list so they can be stored in mPage.
            int records;
            int pages;
            // Paged sub-station list using mPage's page window, filtered by parent station, status
            // and sub-station id.
            DataSet ds = dalOrderThirdPartyData.BindSubStationList(expressCompanyID, status, subExpCompanyId, mPage.PageSize, mPage.PageNo, out records, out pages);
            mPage.Records = records;
            mPage.Pages = pages;
            // Null when there is no table; the counts are already in PageInfo.
            return ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : null;

        }

        /// <summary>
        /// 二级分站修改：根据Id查询分站信息
        /// </summary>
        /// <param name="expressCompanyId"></param>
        /// <returns></returns>
        public DataTable GetSubStationByID(int expressCompanyId)
        {
            // Loads one sub-station's details by id.
            DataTable dt = dalOrderThirdPartyData.GetSubStationByID(expressCompanyId);
            // An empty table is turned into null, so callers test for null instead of checking for
            // zero rows.
            return dt != null && dt.Rows.Count > 0 ? dt : null;
        }

        /// <summary>
        /// 二级分站管理——添加功能
        /// </summary>
        /// <param name="ExpressCompanyID"></param>
        /// <param name="CompanyName"></param>
        /// <param name="CompanyAllName"></param>
        /// <param name="LinkName"></param>
        /// <param name="PostCode"></param>
        /// <param name="Tel"></param>
        /// <param name="Email"></param>
        /// <param name="Province"></param>
        /// <param name="City"></param>
        /// <param name="Address"></param>
        /// <param name="UserID"></param>
        /// <param name="PassWord"></param>
        /// <param name="oper"></param>
        /// <returns></returns>
        public int AddSubStationInfo(int ExpressCompanyID, string CompanyName, string CompanyAllName, string LinkName, string PostCode, string Tel, string Email,
                                               string Province, string City, string Address, string UserID, string PassWord, string oper)
        {
            // Local target for the data layer's out argument. Only the method's int return value
            // reaches the caller.
            int outValue = 0;
            // All contact and login fields, including UserID and PassWord, go to the data layer as
            // given; no validation happens here.
            return dalOrderThirdPartyData.AddSubStationInfo(ExpressCompanyID, CompanyName, CompanyAllName, LinkName, PostCode, Tel, Email,
                                               Province, City, Address, UserID, PassWord, oper, out outValue);
        }

        /// <summary>
        /// 二级分站管理——修改功能
        /// </summary>
        /// <param name="SubexpressCompanyID"></param>
        /// <param name="CompanyName"></param>
        /// <param name="CompanyAllName"></param>
        /// <param name="LinkName"></param>
        /// <param name="PostCode"></param>
        /// <param name="Tel"></param>
        /// <param name="Email"></param>
        /// <param name="Province"></param>
        /// <param name="City"></param>
        /// <param name="Address"></param>
        /// <param name="UserID"></param>
        /// <param name="PassWord"></param>
        /// <param name="oper"></param>
        /// <returns></returns>
        public int EditSubStationInfo(int SubexpressCompanyID, string CompanyName, string CompanyAllName, string LinkName, string PostCode, string Tel, string Email,
                                               string Province, string City, string Address, string UserID, string PassWord, string oper)
        {
            // Receives the out value of the edit call; the caller gets the data layer's int return
            // value.
            int outValue = 0;
            // Edit mirrors add but is keyed by SubexpressCompanyID instead of the parent
            // ExpressCompanyID.
            return dalOrderThirdPartyData.EditSubStationInfo(SubexpressCompanyID, CompanyName, CompanyAllName, LinkName, PostCode, Tel, Email,
                                                Province, City, Address, UserID, PassWord, oper, out outValue);
        }

        /// <summary>
        /// 二级分站管理——删除功能
        /// </summary>
        /// <param name="SubexpressCompanyID"></param>
        /// <returns></returns>
        public int DelSubStationInfo(int SubexpressCompanyID)
        {
            int output = 0;
            // Delete by sub-station id; the int result is the data layer's return value.
            return dalOrderThirdPartyData.DelSubStationInfo(SubexpressCompanyID, out output);
        }

        /// <summary>
        /// 查询退换标志
        /// </summary>
        /// <returns></returns>
        public string GetDMSReplaceType(long formCode)
        {
            // Returns the replace (return/exchange) flag string for one order.
            return dalOrderThirdPartyData.GetDMSReplaceType(formCode);
        }

        /// <summary>
        /// 配送员管理——查询功能
        /// </summary>
        /// <param name="expressCompanyID"></param>
        /// <param name="sex"></param>
        /// <param name="type"></param>
        /// <param name="deliveryManName"></param>
        /// <returns></returns>
        public DataTable BindDeliveryManList(int expressCompanyID, string sex, int type, string deliveryManName)
        {
            // Filled by the data call and then copied into mPage.
            int records;
            int pages;
            // Paged delivery-man list using mPage, filtered by station, sex, type and name.
            DataSet ds = dalOrderThirdPartyData.BindDeliveryManList(expressCompanyID, sex, type, deliveryManName, mPage.PageSize, mPage.PageNo, out records, out pages);
            mPage.Records = records;
            mPage.Pages = pages;
            // First table or null, as in the other paged lists.
            return ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }

        /// <summary>
        ///配送员管理——添加功能
        /// </summary>
        /// <param name="ExpressCompanyID"></param>
        /// <param name="DeliveryManName"></param>
        /// <param name="sex"></param>
        /// <param name="Tel"></param>
        /// <param name="Email"></param>
        /// <param name="type"></param>
        /// <param name="oper"></param>
        /// <returns></returns>

        public int AddDeliveryManInfo(int ExpressCompanyID, string DeliveryManName, int sex, string Tel, string Email, int type, string oper)
        {
            int outValue = 0;
            // Creates a delivery man; sex and type are ints here, while the list query above takes
            // sex as a string.
            return dalOrderThirdPartyData.AddDeliveryManInfo(ExpressCompanyID, DeliveryManName, sex, Tel, Email, type, oper, out outValue);
        }

        /// <summary>
        /// 修改配送员管理——修改功能
        /// </summary>
        /// <param name="deliveryManID"></param>
        /// <returns></returns>
        public DataTable GetDeliveryManByID(string deliveryManID)
        {
            // Loads one delivery man by id, which is given as a string here even though edit and
            // delete take an int.
            DataTable dt = dalOrderThirdPartyData.GetDeliveryManByID(deliveryManID);
            // No rows gives null rather than an empty table.
            return dt != null && dt.Rows.Count > 0 ? dt : null;
        }

        /// <summary>
        /// 配送员管理——修改功能
        /// </summary>
        /// <param name="deliveryManID"></param>
        /// <param name="deliveryManName"></param>
        /// <param name="tel"></param>
        /// <param name="mail"></param>
        /// <param name="sex"></param>
        /// <param name="oper"></param>
        /// <returns></returns>
        public int EditDeliveryManInfo(int deliveryManID, string deliveryManName, string tel, string mail, int sex, string oper)
        {
            int outValue = 0;
            // Forwards the edited fields and operator; the out value stays in a local.
            return dalOrderThirdPartyData.EditDeliveryManInfo(deliveryManID, deliveryManName, tel, mail, sex, oper, out outValue);
        }

        /// <summary>
        /// 配送员管理——删除功能
        /// </summary>
        /// <param name="deliveryManID"></param>
        /// <returns></returns>
        public int DelDeliveryManInfo(int deliveryManID)
        {
            int output = 0;
            // Deletes by id and returns the data layer's int result.
            return dalOrderThirdPartyData.DelDeliveryManInfo(deliveryManID, out output);
        }


        /// <summary>
        /// 根据formCode查询OrderThirdParty表
        /// </summary>
        /// <param name="orderForm">整数型订单号</param>
        /// <param name="expressCompanyId"></param>
        /// <returns></returns>
        public DataTable OrderThirdPartyQueryByFormCode(Int64 orderForm, int expressCompanyId)
        {
            // Always queries with a first argument of 2 and the numeric order number, then returns
            // the first table directly.
            return dalOrderThirdPartyData.OrderThirdPartyQueryByFormCode(2, orderForm, expressCompanyId).Tables[0];
        }

        /// <summary>
        /// 筛选快递单模块查询数据功能
        /// </summary>
        /// <param name="pCondition"></param>
        /// <returns></returns>
        public DataTable SearchOrderByCondition(string pCondition)
        {
            int records;
            int pages;
            // Paged search with a caller-built condition string, using mPage for the page window
            // and counts.
            DataSet ds = dalOrderThirdPartyData.SearchOrderByCondition(pCondition, mPage.PageSize, mPage.PageNo, out records, out pages);
            mPage.Records = records;
            mPage.Pages = pages;
            // Checks only the table count before returning the first table, or null when there is
            // none.
            return ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }

        /// <summary>
        /// 筛选快递单模块：筛选通过，设置配送站
        /// </summary>
        public void SetStation(long formcode, int expressCompanyId, string oper, string ip, string siteName, bool isMove)
        {
            // An order number of 0 is rejected before any data access; negative numbers are not
            // caught here.
            if (formcode == 0)
                throw new Exception("Formcode cannot be null");
            // A station id of 0 is rejected the same way, so the data layer never receives a zero
            // station.
            if (expressCompanyId == 0)
                throw new Exception("Express Station ID cannot be null");
            // The remark starts empty, so a site name that matches neither check below sends an
            // empty remark.
            string remark = "";
            // String == is an ordinal, case-sensitive comparison, so only this exact lower-case
            // site name matches.
            if (siteName == "selnotec")
            {
                // When isMove is true, the move prefix remark is used. Otherwise the remark is the
                // screening-passed text for this site, which notes the change to the assigned
                // state.
                remark = isMove ? "转至配送站点：" : "356.shop-a.example 筛选通过订单，转换成[已分配]状态";
            }
            // Second recognised site name. The two checks are exclusive because siteName can equal
            // only one of them.
            if (siteName == "belvenix")
            {
                remark = isMove ? "转至配送站点：" : "356.shop-b.example 筛选通过订单，转换成[已分配]状态";
            }
            // The data layer gets the chosen remark together with isMove, so the same method
            // handles both moving an order and confirming its station.
            dalOrderThirdPartyData.SetStation(formcode, expressCompanyId, remark, oper, ip, isMove);
        }

        /// <summary>
        /// 筛选快递单模块：筛选不通过，重新分配配送站
        /// </summary>
        public void SearchOrderNoPass(long formcode, int expressCompanyId, string oper, string ip, string siteName, bool isMove)
        {
            // Same guard as SetStation: order number 0 throws before any data access.
            if (formcode == 0)
                throw new Exception("Formcode cannot be null");
            // Station id 0 also throws here.
            if (expressCompanyId == 0)
                throw new Exception("Express Station ID cannot be null");
            // Default remark for site names that match neither check.
            string remark = string.Empty;
            if (siteName == "selnotec")
            {
                // isMove picks the move prefix; otherwise the screening-failed remark for this
                // site is used, which names the newly assigned station.
                remark = isMove ? "转至配送站点：" : "356.shop-a.example 筛选不通过订单，已重新分配配送站为：";
            }
            if (siteName == "belvenix")
            {
                // Same pattern for the second site name, with that site's failed-screening text.
                remark = isMove ? "转至配送站点：" : "356.shop-b.example 筛选不通过订单，已重新分配配送站为：";
            }
            // The order, new station, remark, operator, IP and move flag go to the data layer in
            // one call.
            dalOrderThirdPartyData.SearchOrderNoPass(formcode, expressCompanyId, remark, oper, ip, isMove);
        }

        /// <summary>
        /// 订单查验查询数据功能
        /// </summary>
        /// <param name="beginTime">查询日期</param>
        /// <param name="stationId">站点ID</param>
        /// <param name="status">通过状态 {已查验:=0; 已分配:=1; 快件未通过:=2:未查验:=3:全部:=4} </param>
        /// <param name="formCode">订单号</param>
        /// <returns>返回DataSet</returns>
        public DataSet OrderStockCheckQuery(string beginTime, string endTime, int stationId, string status, string formCode)
        {
            // The inspection query passes the time range as strings, plus station, status and
            // order number, and returns the full DataSet.
            return dalOrderThirdPartyData.OrderStockCheckQuery(beginTime, endTime, stationId, status, formCode);
        }

        /// <summary>
        /// 订单查验查询数据功能
        /// </summary>
        /// <param name="beginTime">查询日期</param>
        /// <param name="stationId">站点ID</param>
        /// <param name="sqlStr"></param>
        /// <returns>返回DataSet</returns>
        public DataSet OrderStockCheckQuery2(string beginTime, string endTime, int stationId, string sqlStr)
        {
            // Variant where a caller-built SQL fragment takes the place of the status and
            // order-number filters.
            return dalOrderThirdPartyData.OrderStockCheckQuery2(beginTime, endTime, stationId, sqlStr);
        }

        /// <summary>
        /// 删除今日之前的所有数据
        /// </summary>
        public void OrderThirdPartyStationCheckDelete(int stattionId)
        {
            // Deletes inspection data for the given station through the data layer; nothing is
            // returned.
            dalOrderThirdPartyData.OrderThirdPartyStationCheckDelete(stattionId);
        }

        /// <summary>
        /// 插入订单查验数据
        /// </summary>
        /// <param name="formCode"></param>
        /// <param name="stationId"></param>
        /// <param name="acceptType"></param>
        /// <param name="status"></param>
        /// <param name="remark"></param>
        /// <param name="createMan"></param>
        public void OrderThirdPartyStationCheckInsert(long formCode, int stationId, string acceptType, string status, string remark, string createMan)
        {
            // Inserts one inspection row for an order at a station with its accept type, status,
            // remark and creator.
            dalOrderThirdPartyData.OrderThirdPartyStationCheckInsert(formCode, stationId, acceptType, status, remark, createMan);
        }

        /// <summary>
        /// 订单查验查询数据功能
        /// </summary>
        /// <param name="stationId">站点ID</param>
        /// <param name="status">通过状态 {已查验:=0; 已分配:=1; 快件未通过:=2:未查验:=3:全部:=4} </param>
        /// <param name="formCode">订单号</param>
        /// <returns></returns>
        public DataSet OrderThirdPartyStationCheckQuery(int stationId, string beginTime, string endTime, string status, string formCode)
        {
            // Inspection query with the station id first; returns the data layer's DataSet
            // unchanged.
            return dalOrderThirdPartyData.OrderThirdPartyStationCheckQuery(stationId, beginTime, endTime, status, formCode);
        }

        /// <summary>
        /// 通过formCode查询查验表中的数据
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public DataTable OrderThirdPartyStationCheckByFormCode(string formCode)
        {
            // Looks up inspection rows for an order number given as a string.
            return dalOrderThirdPartyData.OrderThirdPartyStationCheckByFormCode(formCode);
        }

        /// <summary>
        /// 重新分配配送站，添加背景生成执行功能（站点重新分配）
        /// </summary>
        /// <param name="formCodeList"></param>
        /// <param name="expressCompanyID"></param>
        /// <param name="status"></param>
        /// <param name="oper"></param>
        /// <param name="ip"></param>
        /// <returns></returns>
        public int OrderThirdPartyReassignStation(int subExpressCompanyId, string formCodeList, int expressCompanyID, string status, string oper, string ip, out string formCodeNoReceive)
        {
            // Batch station reassignment. The data layer returns an int result and fills
            // formCodeNoReceive, and both go back to the caller unchanged.
            return dalOrderThirdPartyData.OrderThirdPartyReassignStation(subExpressCompanyId, formCodeList, expressCompanyID, status, oper, ip, out formCodeNoReceive);
        }

        /// <summary>
        /// 重新分配配送员，添加背景生成执行功能
        /// </summary>
        /// <param name="formCodeList"></param>
        /// <param name="expressCompanyID"></param>
        /// <param name="deliveryManid"></param>
        /// <param name="oper"></param>
        /// <param name="ip"></param>
        /// <param name="type">0:可分配状态，1：拒收重分配</param>
        /// <returns></returns>
        public int OrderThirdPartyReassignDeliveryMan(int deliveryManid, string formCodeList, int expressCompanyID, string oper, string ip, int type, out string formCodeNoReceive)
        {
            // Batch delivery-man reassignment for the codes in formCodeList; type is passed on to
            // the data layer, and its int result and out string are returned unchanged.
            return dalOrderThirdPartyData.OrderThirdPartyReassignDeliveryMan(deliveryManid, formCodeList, expressCompanyID, oper, ip, type, out formCodeNoReceive);
        }
    }
}
