/*
 * Passes batch return-receipt operations through to the data-layer ReturnBatch, plus one
 * order-detail lookup. GetSerialNumber chooses a prefix by voucher type and asks
 * VoucherSerialNumber for the next number for a warehouse. The other methods forward their
 * arguments and return the data layer's result, usually the first table.
 */
using Selnotec.ERP.Model.Stock.Voucher;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using Selnotec.ERP.DAL.Stock.Voucher;
using Selnotec.ERP.DAL.Order;

namespace Selnotec.ERP.BLL.Stock.Voucher
{
    /// <summary>
    /// 退货环节
    /// </summary>
    public class ReturnBatch
    {
    /// <summary>
    /// One data-access instance shared by every batch method.
    /// </summary>
    private Selnotec.ERP.DAL.Stock.Voucher.ReturnBatch dalReturnBatch = new Selnotec.ERP.DAL.Stock.Voucher.ReturnBatch();
        #region 退货批次号
        /// <summary>
        /// Used as the serial-number prefix only for RChange vouchers.
        /// </summary>
        private const string RETURNORCHANGEBATCH_PREFIX = "PT";
        public string  GetSerialNumber(ReturnInVoucher.ReturnInVoucherType voucherType, string houseCode)
        {
            string prefix =string.Empty;
            // Only RChange sets a prefix; for every other voucher type the prefix stays empty when
            // it is handed to VoucherSerialNumber.Get.
            switch (voucherType)
            {  
                  case ReturnInVoucher.ReturnInVoucherType.RChange:
                    prefix = RETURNORCHANGEBATCH_PREFIX;
                    break;
            }
            return VoucherSerialNumber.Get(prefix, houseCode);

        }
        #endregion

        #region 方法
        /// <summary>
        /// 建立批次收货的抬头
        /// </summary>
        /// <param name="mReturnBatchHead">抬头的信息</param>
        /// <returns>成功返回true 失败返回false</returns>
        public bool EditHead(int iIndex, ReturnBatchHead mReturnBatchHead)
        {
            // The iIndex value and the head model go to the data layer unchanged, and its boolean
            // result is returned.
            return dalReturnBatch.EditHead(iIndex, mReturnBatchHead);
        }

        /// <summary>
        /// 建立批次收货的详细
        /// </summary>
        /// <param name="mReturnBatchDetail">详细的信息</param>
        /// <returns>成功返回true 失败返回false</returns>
        public bool EditDetail(int iIndex, ReturnBatchDetail mReturnBatchDetail)
        {
            // Forwards the index and detail model and returns the data layer's boolean result.
            return dalReturnBatch.EditDetail(iIndex, mReturnBatchDetail);
        }


       
        /// <summary>
        /// 得到一个出库单据的所有单品
        /// </summary>
        /// <param name="formCode">出库单的ID</param>
        /// <returns>返回相应的单品列表</returns>
        public DataTable ListEveryProduct(long formCode)
        {
            // Uses the order-detail data object, not the batch one, and returns the first table
            // for the form code.
            OrderDetail oDetail = new OrderDetail();

            return oDetail.ListEveryProducts(formCode).Tables[0];
        }

        /// <summary>
        /// 通过批次编号查询批次的详细信息
        /// </summary>
        /// <param name="iIndex">批次编号类型</param>
        /// <param name="strBatchNo">具体的批次编号</param>
        /// <returns>返回批次信息</returns>
        public DataTable QueryBatchInfoByBatchNo(int iIndex, string strBatchNo)
        {
            // Returns the first table of the batch query for the given index type and batch
            // number.
            return dalReturnBatch.QueryBatch(iIndex, strBatchNo).Tables[0];
        }

        public DataTable QueryBatchInfoByBatchNoWithUnitWork(int iIndex, string strBatchNo)
        {
            // Same as QueryBatchInfoByBatchNo, but through the data layer's unit-of-work variant.
            return dalReturnBatch.QueryBatchWithUnitWork(iIndex, strBatchNo).Tables[0];
        }

        public SqlDataReader GetReaderByBatchNo(int batchType, string strBatchNo)
        {
            // Returns an open reader; the caller must close it.
            return dalReturnBatch.GetReaderByBatchNo(batchType, strBatchNo);
        }

        public SqlDataReader ExportByBatchNo(int batchType, string strBatchNo)
        {
            // Also returns an open reader that the caller must close.
            return dalReturnBatch.ExportByBatchNo(batchType, strBatchNo);
        }


        /// <summary>
        /// 插入到库内处理日志
        /// </summary>
        /// <param name="log">库内处理日志</param>
        /// <param name="oper">操作人</param>
        public void AddLog(ReturnBatchInHouseLog log, string oper)
        {
            // Forwards the log entry and the operator name to the data layer.
            dalReturnBatch.AddLog(log, oper);
        }

        #endregion
    }
}
