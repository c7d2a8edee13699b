/*
 * Validates a purchase invoice before handing it to the data layer for insertion. It also forwards
 * lookups of unpaid business, deduction terms and invoices by payment, and passes cancellation
 * through. The data-access object is static, so all instances share it.
 */
using System;
using System.Data;
using Selnotec.ERP.DAL.PO;
using Selnotec.ERP.Model.PO;
using System.Collections.Generic;

namespace Selnotec.ERP.BLL.PO
{
    public class Invoice
    {
        private static global::Selnotec.ERP.DAL.PO.Invoice dal = new global::Selnotec.ERP.DAL.PO.Invoice();

        /// <summary>
        /// 插入发票
        /// </summary>
        /// <param name="info"></param>
        /// <param name="notices"></param>
        /// <param name="oper"></param>
        /// <returns></returns>
        public bool Insert(InvoiceInfo info, List<string> notices, string oper)
        {
            // Checks run in this order and the first failure throws; a negative ShouldMoney passes
            // because only zero is rejected, and notices and oper are not checked at all.
            if (info == null)
                throw new ArgumentNullException("info");
            if (info.SupplierID <= 0)
                throw new Exception("invalid supplier id");
            if (info.ShouldMoney == 0)
                throw new Exception("invalid ShouldMoney");
            if (info.SubList == null || info.SubList.Count == 0)
                throw new Exception("lack of SubList");
            return dal.Insert(info, notices, oper);
        }

        /// <summary>
        /// 未结算业务信息
        /// </summary>
        /// <param name="supplierId"></param>
        /// <returns></returns>
        public DataTable GetUnpaid(int supplierId)
        {
            return dal.GetUnpaid(supplierId);
        }

        /// <summary>
        /// 按合同编号取未结算的入库通知单
        /// </summary>
        /// <param name="contractCode"></param>
        /// <returns></returns>
        public DataTable GetUnpaid(string contractCode)
        {
            // Looks up by contract code string instead of supplier id; both overloads return the
            // data layer's table unchanged.
            return dal.GetUnpaid(contractCode);
        }

        /// <summary>
        /// 按付款Id获取发票
        /// </summary>
        /// <param name="payInfoId"></param>
        /// <returns></returns>
        public DataTable GetInvoiceByPayInfoId(int payInfoId)
        {
            return dal.GetInvoiceByPayInfoId(payInfoId);
        }

        /// <summary>
        /// 扣款条款
        /// </summary>
        /// <param name="supplierId"></param>
        /// <returns></returns>
        public DataTable GetDeductionTerms(int supplierId)
        {
            return dal.GetDeductionTerms(supplierId);
        }

        /// <summary>
        /// 取消发票
        /// </summary>
        /// <param name="ids"></param>
        public void Cancel(int[] ids)
        {
            dal.Cancel(ids);
        }
    }
}
