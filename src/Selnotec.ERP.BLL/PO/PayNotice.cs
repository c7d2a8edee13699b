/*
 * Payment-notice business layer. Create validates its inputs before the DAL insert. Every other
 * method forwards its arguments to one static DAL object shared by all instances and returns the
 * DAL's result unchanged.
 */
using System;
using System.Collections.Generic;
using Selnotec.ERP.Model.PO;
using Selnotec.ERP.DAL.PO;
using System.Data;

namespace Selnotec.ERP.BLL.PO
{
    public class PayNotice
    {
        /// <summary>
        /// Static and readonly, so all instances use the same data object.
        /// </summary>
        private static readonly DAL.PO.PayNotice dal = new Selnotec.ERP.DAL.PO.PayNotice();
        /// <summary>
        /// 生成付款信息
        /// </summary>
        /// <param name="payNoticeInfo">付款详细信息</param>
        /// <param name="purchaseCode">付款相关采购单</param>
        public void Create(PayNoticeInfo payNoticeInfo, List<string> purchaseCode, List<string> prePayDetail)
        {
            // A null notice fails fast with ArgumentNullException before any DAL work.
            if (payNoticeInfo == null)
                throw new ArgumentNullException("payNoticeInfo");
            // At least one of the two lists must have an entry. For example, purchaseCode null
            // with one prePayDetail item passes, while both null or both empty throw.
            if ((purchaseCode == null || purchaseCode.Count == 0) && (prePayDetail == null || prePayDetail.Count == 0))
                throw new Exception("lack of orders or prePayDetail");

            // Both lists are handed over as given, so one of them may still be null or empty here.
            dal.Add(payNoticeInfo, purchaseCode, prePayDetail);
        }
        /// <summary>
        /// 根据供应商查找所有审批付款信息
        /// </summary>
        /// <param name="supplierId">供应商</param>
        /// <returns>付款列表</returns>
        public IList<PayNoticeInfo> GetApprovedPayInfoBySupplier(int supplierId)
        {
            return dal.GetApprovedPayInfoBySupplier(supplierId);
        }
        /// <summary>
        /// 根据供应商查找所有确认付款信息
        /// </summary>
        /// <param name="supplierId">供应商</param>
        /// <returns>付款列表</returns>
        public IList<PayNoticeInfo> GetConfirmedPayInfoBySupplier(int supplierId)
        {
            return dal.GetConfirmedPayInfoBySupplier(supplierId);
        }

        /// <summary>
        /// 根据供应商查找所有待报销发票付款信息(全部)
        /// </summary>
        /// <param name="supplierId"></param>
        /// <returns></returns>
        public IList<PayNoticeInfo> GetConfirmInvoicePayInfoBySupplier(int supplierId)
        {
            return dal.GetConfirmInvoicePayInfoBySupplier(supplierId);
        }

        /// <summary>
        /// status is passed through as a string, without being checked here.
        /// </summary>
        public IList<PayNoticeInfo> GetInvoicePayInfoBySupplierAndStatus(int supplierId, string status)
        {
            return dal.GetInvoicePayInfoBySupplierAndStatus(supplierId, status);
        }


        /// <summary>
        /// 根据合同编码查找所有付款信息
        /// </summary>
        /// <param name="contractCode">合同编码</param>
        /// <returns>付款列表</returns>
        public IList<PayNoticeInfo> GetApprovedPayInfoByContract(string contractCode)
        {
            return dal.GetApprovedPayInfoByContract(contractCode);
        }
        /// <summary>
        /// 重新打印预付申请单
        /// </summary>
        /// <param name="ids"></param>
        public void PrintAgain(List<string> ids)
        {
            // The list of ids goes to the DAL unchanged. This layer neither checks it nor handles
            // an empty list.
            dal.PrintAgain(ids);
        }

        /// <summary>
        /// 根据预付申请单id获取该预付申请单下的采购单信息
        /// </summary>
        /// <param name="noticeId"></param>
        /// <returns></returns>
        public DataTable GetPurchaseDetail(int noticeId)
        {
            return dal.GetPurchaseDetail(noticeId);
        }
        /// <summary>
        /// 确认采购付款。
        /// </summary>
        /// <param name="payInfoId"></param>
        public void SettleBalanceApprove(int payInfoId, String oper)
        {
            // payInfoId and oper go straight to the DAL. No outcome is returned, unlike the
            // invoice variant below.
            dal.SettleBalanceApprove(payInfoId, oper);
        }

        /// <summary>
        /// 处理失败。
        /// </summary>
        /// <param name="payInfoId"></param>
        public void SettleBalanceDefault(int payInfoId)
        {
            dal.SettleBalanceDefault(payInfoId);
        }

        /// <summary>
        /// 报销确认付款。
        /// </summary>
        /// <param name="payInfoId"></param>
        public bool SettleInvoiceApprove(int payInfoId, string oper)
        {
            // Returns the DAL's boolean outcome directly.
            return dal.SettleInvoiceApprove(payInfoId, oper);
        }

        /// <summary>
        /// 报销程序处理失败。
        /// </summary>
        /// <param name="payInfoId"></param>
        public bool SettleInvoiceDefault(int payInfoId)
        {
            // Returns the DAL's boolean outcome directly, as SettleInvoiceApprove does.
            return dal.SettleInvoiceDefault(payInfoId);
        }

        /// <summary>
        /// Forwards payInfoId only and returns nothing.
        /// </summary>
        public void ChargeContractFinish(int payInfoId)
        {
            dal.ChargeContractFinish(payInfoId);
        }

    }


}
