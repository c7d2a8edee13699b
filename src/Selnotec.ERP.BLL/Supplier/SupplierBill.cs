/*
 * Manages payable bills for suppliers through one static, readonly data-layer object shared by all
 * instances. Create checks a bill before writing it. The settlement methods confirm, approve or
 * fall back the bills tied to a payment request, which payInfoId identifies. The query methods
 * pass date ranges and states on to the data layer, and the snapshot methods store and look up
 * saved print figures for a payment request.
 */
namespace Selnotec.ERP.BLL.Supplier
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Selnotec.ERP.DAL.Supplier;
    using Selnotec.ERP.Model.Supplier;

    /// <summary>
    /// 供应商账单
    /// </summary>
	public class SupplierBill
	{
        private static readonly Selnotec.ERP.DAL.Supplier.SupplierBill dal = new Selnotec.ERP.DAL.Supplier.SupplierBill();

        /// <summary>
        /// 添加一笔应付款项
        /// </summary>
        /// <param name="supplierBill"></param>
        public void Create(SupplierBillInfo supplierBill)
        {
            // The checks run in this order and stop at the first failure: null bill, supplier ID
            // below 1, amount zero or less, then missing recorder. Nothing is written unless every
            // check passes.
            if (supplierBill == null)
            {
                throw new ArgumentNullException("supplierBill");
            }

            if (supplierBill.SupplierId < 1)
            {
                throw new Exception("非法的供应商ID");
            }

            if (supplierBill.BillSum <= 0)
            {
                throw new Exception("非法的金额");
            }

            if (string.IsNullOrEmpty(supplierBill.Recorder))
            {
                throw new Exception("缺少录入人信息");
            }

            dal.Create(supplierBill);
        }
	
		/// <summary>
		/// 作废一条账单
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public bool Cancel(int id)
		{
			return dal.Cancel(id);
		}

		/// <summary>
		/// 已结算确认 
		/// </summary>
		/// <param name="billIds"></param>
		/// <param name="payInfoId"></param>
		public void SettleBalanceConfirm(List<string> billIds, int payInfoId)
		{
			// A null or empty list returns early without touching the data layer.
			if (billIds == null || billIds.Count == 0)
			{
				return;
			}

			dal.SettleBalanceConfirm(billIds, payInfoId);
		}

		/// <summary>
		/// 审批通过
		/// </summary>
		/// <param name="payInfoId"></param>
		public void SettleBalanceApprove(int payInfoId)
		{
			dal.SettleBalanceApprove(payInfoId);
		}

		/// <summary>
		/// 轮询回退
		/// </summary>
		/// <param name="payInfoId"></param>
		public void SettleBalanceDefault(int payInfoId)
		{
			dal.SettleBalanceDefault(payInfoId);
		}

		/// <summary>
		/// 查询账单
		/// </summary>
		/// <param name="supplierId"></param>
		/// <param name="begin"></param>
		/// <param name="end"></param>
		/// <param name="state"></param>
		/// <returns></returns>
		public IList<SupplierBillInfo> Query(int supplierId, DateTime begin, DateTime end, int state)
		{
			// Both ends are cut to whole days and the end moves to the next midnight, so the end
			// day is included in full.
			return dal.Query(supplierId, begin.Date, end.Date.AddDays(1), state);
		}

		/// <summary>
		/// 根据供应商查询账单
		/// </summary>
		/// <param name="supplierId"></param>
		public IList<SupplierBillInfo> QueryUnBalanced(int supplierId)
		{
			// Uses a fixed early lower bound and DateTime.MaxValue as the upper bound, so the date
			// filter covers every bill, with state 0.
			return dal.Query(supplierId, new DateTime(2007, 1, 1), DateTime.MaxValue, 0);
		}

		/// <summary>
		/// 根据合同查询账单
		/// </summary>
		/// <param name="contractCode"></param>
		public IList<SupplierBillInfo> QueryByContract(string contractCode)
		{
			return dal.QueryByContract(contractCode, new DateTime(2007, 1, 1), DateTime.MaxValue, "");
		}

		/// <summary>
		/// 根据付款申请ID查询其下所有非已结算账单
		/// </summary>
		/// <param name="payInfoId"></param>
		/// <returns></returns>
		public IList<SupplierBillInfo> QueryUnBalancedByPayInfoId(int payInfoId)
		{
			return dal.QueryUnBalancedByPayInfoId(payInfoId);
		}

		public decimal QuerySumByPayInfoId(int payInfoId)
		{
            var bills = dal.QueryUnBalancedByPayInfoId(payInfoId);

            // Adds up BillSum over the bills returned for the request; an empty list sums to 0.
            return bills.Select(o => o.BillSum).Sum();
		}

		public void InsertPayInfoPrintSnap(string payInfoId, decimal yingfuzhangkuan, decimal daoqiyingfu, decimal gongyingshangqianfei, decimal leijikouzhibaojin, decimal yibaoweipi)
		{
			dal.InsertPayInfoPrintSnap(payInfoId, yingfuzhangkuan, daoqiyingfu, gongyingshangqianfei, leijikouzhibaojin, yibaoweipi);
		}

		public System.Data.DataSet ExistPayInfoInSnap(string payInfoId)
		{
			return dal.ExistPayInfoInSnap(payInfoId);
		}

		/// <summary>
		/// Stores the snapshot as a raw byte array, whereas InsertPayInfoPrintSnap takes the five
		/// amounts as separate arguments.
		/// </summary>
		public void InsertPayInfoPrintSnapBySerialize(string payInfoId, byte[] data)
		{
			dal.InsertPayInfoPrintSnapBySerialize(payInfoId, data);
		}

		public System.Data.DataSet ExistPayInfoInSnapBySerialize(string payInfoId)
		{
			return dal.ExistPayInfoInSnapBySerialize(payInfoId);
		}
	}
}
