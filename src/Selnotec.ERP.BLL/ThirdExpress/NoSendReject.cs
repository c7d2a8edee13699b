/*
 * Business wrapper for returned orders that were never shipped. Each method forwards to the shared
 * static data object and unwraps the first table of the DataSet it gets back. Edit unpacks a model
 * into the data layer's argument list after rejecting non-positive order codes. The one exception
 * is the product listing, which uses an order-detail data object instead.
 */
using System;
using System.Data;
using Selnotec.ERP.Common;

namespace Selnotec.ERP.BLL.ThirdExpress
{
    /// <summary>
    /// 未发货订单拒签
    /// </summary>
    public class NoSendReject
    {
        /// <summary>
        /// 未发货退回数据操作层
        /// </summary>
        private static DAL.ThirdExpress.NoSendReject dalNoSendReject = new Selnotec.ERP.DAL.ThirdExpress.NoSendReject();

        /// <summary>
        /// 绑定处理状态
        /// </summary>
        /// <returns></returns>
        public DataTable BindStatus()
        {
            // Tables[0] assumes the data layer returned at least one table; otherwise the indexer
            // throws.
            return dalNoSendReject.BindStatus().Tables[0];
        }

        /// <summary>
        /// 编辑
        /// </summary>
        /// <param name="iIndex"></param>
        /// <param name="modelOrderNoSendBack"></param>
        /// <returns></returns>
        public bool Edit(int iIndex, Model.ThirdExpress.OrderNoSendBack modelOrderNoSendBack)
        {
            // Zero and negative order codes are both rejected before anything reaches the
            // database.
            if (modelOrderNoSendBack.FormCode <= 0)
            {
                throw new System.Exception("FormCode can't be lower than 0");
            }

            // The status value is cast to int for the data layer, and iIndex is passed through
            // alongside the model's fields.
            return dalNoSendReject.Edit(iIndex, modelOrderNoSendBack.FormCode, (int)modelOrderNoSendBack.StatusValue, modelOrderNoSendBack.RemarkLog, modelOrderNoSendBack.RemarkHouse, modelOrderNoSendBack.BackLoger, modelOrderNoSendBack.InnHouser, modelOrderNoSendBack.ServiceMan);
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="iIndex"></param>
        /// <param name="lFormCode"></param>
        /// <param name="iStatus"></param>
        /// <param name="strRemarkLog"></param>
        /// <param name="strRemarkHouse"></param>
        /// <param name="dtTimeBegin"></param>
        /// <param name="dtTimeEnd"></param>
        /// <param name="iTimeType"></param>
        /// <returns></returns>
        public DataTable Query(int iIndex, long lFormCode, int iStatus, string strRemarkLog, string strRemarkHouse, DateTime dtTimeBegin, DateTime dtTimeEnd, int iTimeType)
        {
            return dalNoSendReject.Query(iIndex, lFormCode, iStatus, strRemarkLog, strRemarkHouse, dtTimeBegin, dtTimeEnd, iTimeType).Tables[0];
        }

        /// <summary>
        /// 列出商品信息（订单明细）
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public DataTable ListEveryProduct(long formCode)
        {
            // A new order-detail data object is created on each call, instead of using the static
            // field this class uses for everything else.
            DAL.Order.OrderDetail oecData = new Selnotec.ERP.DAL.Order.OrderDetail();
            return oecData.ListEveryProducts(formCode).Tables[0];
        }

        /// <summary>
        /// 判断当前订单是否存在在未发货退回
        /// </summary>
        /// <param name="lFormCode"></param>
        /// <returns></returns>
        public DataTable IfOrderNoSendBack(long lFormCode)
        {
            // The table is returned whether or not it has rows, so the caller decides existence by
            // checking its row count.
            return dalNoSendReject.IfOrderNoSendBack(lFormCode).Tables[0];
        }
    }
}
