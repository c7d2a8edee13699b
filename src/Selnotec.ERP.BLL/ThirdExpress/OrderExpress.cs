using System;
using Selnotec.ERP.Model.ThirdExpress;
using Selnotec.ERP.DAL.ThirdExpress;

using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.Common;
using Selnotec.ERP.DAL;
using Selnotec.ERP.Common.Data;

namespace Selnotec.ERP.BLL.ThirdExpress
{
    /// <summary>
    /// A thin layer over the third-party express data layer. Only PagingByCondition keeps any
    /// state.
    /// </summary>
    public class OrderExpress
    {
        #region 变量

        /// <summary>
        /// This is static, so every OrderExpress instance and every thread calling it share the
        /// same data layer object.
        /// </summary>
        private static DAL.ThirdExpress.OrderExpress oeData = new DAL.ThirdExpress.OrderExpress();
        /// <summary>
        /// This is per instance. It holds the record and page counts from the most recent
        /// PagingByCondition call on this instance.
        /// </summary>
        protected PagingInfo mPage = new PagingInfo();

        public PagingInfo PageInfo
        {
            get { return mPage; }
            set { mPage = value; }
        }

        #endregion

        /// <summary>
        /// 接口使用方法
        /// </summary>
        /// <param name="info"></param>
        /// <param name="oper"></param>
        /// <param name="ip"></param>
        /// <returns></returns>
        public bool Insert(OrderExpressInfo info, string oper, string ip)
        {
            return oeData.Insert(info, oper, ip);
        }

        /// <summary>
        /// 获取第三方运单妥投单数
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="expressID"></param>
        /// <returns></returns>
        public string GetDeliver(DateTime begin, DateTime end, int expressID)
        {
            // The count comes back as a string, so callers must parse it before doing arithmetic.
            // GetReturnMoney, GetReject and GetZhiLiu work the same way.
            return oeData.GetDeliver(begin, end, expressID);
        }

        /// <summary>
        /// 获取返款单数
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="expressID"></param>
        /// <returns></returns>
        public string GetReturnMoney(DateTime begin, DateTime end, int expressID)
        {
            return oeData.GetReturnMoney(begin, end, expressID);
        }

        /// <summary>
        /// 获取保证金
        /// </summary>
        /// <param name="expressID"></param>
        /// <param name="earnest"></param>
        /// <param name="nopaid"></param>
        public void GetExpressEarnest(int expressID, out decimal earnest, out decimal nopaid)
        {
            // Both out values are assigned by the data layer call.
            oeData.GetExpressEarnest(expressID, out earnest, out nopaid);
        }

        /// <summary>
        /// 获取退货单数和拉回单数
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="expressID"></param>
        /// <returns></returns>
        public string GetReject(DateTime begin, DateTime end, int expressID)
        {
            return oeData.GetReject(begin, end, expressID);
        }

        /// <summary>
        /// 获取滞留单数
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="expressID"></param>
        /// <returns></returns>
        public string GetZhiLiu(DateTime begin, DateTime end, int expressID)
        {
            return oeData.GetZhiLiu(begin, end, expressID);
        }

        /// <summary>
        /// 获取状态码
        /// </summary>
        /// <param name="codeType"></param>
        /// <returns></returns>
        public DataTable GetStatusCode(string codeType)
        {
            // A new common data layer instance is created on each call.
            Selnotec.ERP.DAL.Common commonData = new Selnotec.ERP.DAL.Common();
            return commonData.GetStatusCodeInfo(codeType).Tables[0];
        }

        /// <summary>
        /// 订单查询
        /// </summary>
        /// <param name="index"></param>
        /// <param name="expressCompanyID"></param>
        /// <param name="status"></param>
        /// <param name="timeBegin"></param>
        /// <param name="timeEnd"></param>
        /// <returns></returns>
        public DataTable OrderThirdPartyResultQuery(int index,int expressCompanyID, string status, string orderForm, DateTime timeBegin, DateTime timeEnd, string timeType)
        {
            // orderForm is a string here, while the by-form-code lookups take a long.
            return oeData.OrderThirdPartyResultQuery(index, expressCompanyID, status, orderForm, timeBegin, timeEnd, timeType).Tables[0];
        }

        /// <summary>
        /// 订单查询导出
        /// </summary>
        /// <returns></returns>
        public DataTable OrderThirdPartyResulExport(int index, int expressCompanyID, string status, string orderForm,
            DateTime timeBegin, DateTime timeEnd, string timeType, string replaceType)
        {
            // replaceType is a string here, but PagingByCondition takes it as an int.
            return oeData.OrderThirdPartyResulExport(index, expressCompanyID, status, orderForm, timeBegin, timeEnd, timeType, replaceType).Tables[0];
        }

        /// <summary>
        /// 订单查询，分页
        /// </summary>
        /// <param name="iIndex"></param>
        /// <param name="expressCompanyID"></param>
        /// <param name="status"></param>
        /// <param name="timeBegin"></param>
        /// <param name="timeEnd"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageNo"></param>
        /// <param name="records"></param>
        /// <param name="pages"></param>
        /// <returns></returns>
        public DataSet PagingByCondition(int iIndex, int expressCompanyID, string status, string orderForm,
            DateTime timeBegin, DateTime timeEnd, string timeType, int replaceType, string province, string city, string area, int pageSize, int pageNo, out int records, out int pages)
        {
            DataSet dataSet = oeData.PagingByCondition(iIndex, expressCompanyID, status, orderForm, timeBegin, timeEnd, timeType, replaceType, province, city, area, pageSize, pageNo, out records, out pages);

            // The counts are copied into PageInfo so that callers reading PageInfo after the call
            // see them. Each call overwrites the previous values.
            mPage.Records = records;
            mPage.Pages = pages;
            return dataSet;
        }

        /// <summary>
        /// 根据订单号显示订单日志
        /// </summary>
        /// <param name="index"></param>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public DataTable ShowLog(int index, long formCode)
        {
            return oeData.ShowLog(index, formCode).Tables[0];
        }

        /// <summary>
        /// 根据订单号查询快递实体
        /// </summary>
        /// <param name="orderForm"></param>
        /// <returns></returns>
        public DataTable OrderThirdPartyQueryByFormCode(long orderForm)
        {
            // This reuses ShowLog with the fixed index 2, so any change to how ShowLog treats its
            // index changes this lookup too.
            return oeData.ShowLog(2, orderForm).Tables[0];
        }

        /// <summary>
        /// 快递状态修改
        /// </summary>
        /// <param name="status"></param>
        public bool OrderThirdPartyChangeStatus(long formcode, string status,string resortReason,string rejectReason,string resortReasonDesc,string rejectReasonDesc,string acceptType,string oper,string ip)
        {
            return oeData.OrderThirdPartyChangeStatus(formcode, status, resortReason, rejectReason, resortReasonDesc, rejectReasonDesc, acceptType,oper,ip);
        }

        /// <summary>
        /// 修改快递配送方式
        /// </summary>
        /// <param name="formcode"></param>
        /// <param name="acceptType"></param>
        /// <returns></returns>
        public bool OrderThirdPartyChangeAcceptType(long formcode, string acceptType)
        {
            return oeData.OrderThirdPartyChangeAcceptType(formcode, acceptType);
        }

        /// <summary>
        /// 追加新的配送单号
        /// </summary>
        /// <param name="formcode"></param>
        public void AddDispatchOrderMatch(long formcode, string dispatchNo, string userName, string ip)
        {
            oeData.AddDispatchOrderMatch(formcode, dispatchNo, userName,ip);
        }

        /// <summary>
        /// 查询属于风行快递的expresscompanyid
        /// </summary>
        /// <returns></returns>
        public DataTable GetBelongLikeWindGoExpressCompanyId()
        {
            // The data layer already returns a DataTable, so no Tables[0] is needed here.
            return oeData.GetBelongLikeWindGoExpressCompanyId();
        }

        /// <summary>
        /// 根据订单号查询配送进度
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public DataTable OrderDispatchingSearch(int index, long formCode)
        {
            return oeData.OrderDispatchingSearch(index, formCode).Tables[0];
        }

        /// <summary>
        /// 查询配送日志
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public DataTable GetOrderThirdPartyDispatchingStatusList(long formCode)
        {
            return oeData.GetOrderThirdPartyDispatchingStatusList(formCode).Tables[0];
        }

        /// <summary>
        /// 根据快递单号查询库房库存
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public DataTable OrderThirdPartyIsInStore(int index, long formCode)
        {
            return oeData.OrderThirdPartyIsInStore(index, formCode).Tables[0];
        }
    }
}
