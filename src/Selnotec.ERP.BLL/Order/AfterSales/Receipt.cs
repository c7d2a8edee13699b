/*
 * Passes after-sales receipt operations through to the data-layer Receipt: almost every method
 * forwards its arguments to one data-layer object and returns the result unchanged. A few calls
 * are answered here without touching the data layer. These are an empty award product list, a zero
 * client-side product sum, an empty returns code for GetSendFormAmount, and a null or empty code
 * for GetExceptionMsg. The DataTable getters hand back only the first table of the DataSet, while
 * GetPayableAccount returns the whole DataSet.
 */
using System;
using System.Data;
using Selnotec.ERP.DAL.Order.AfterSales;
using Selnotec.ERP.Model.Stock.Voucher;
using Selnotec.ERP.Model.Order;
using Selnotec.Services.Order.AfterSales.DTO;
using Selnotec.Services.Order.AfterSales.CommonDTO;

namespace Selnotec.ERP.BLL.Order.AfterSales
{
    public class Receipt
    {
        /// <summary>
        /// One data-layer object per Receipt instance, shared by every method below.
        /// </summary>
        private Selnotec.ERP.DAL.Order.AfterSales.Receipt receipt = new Selnotec.ERP.DAL.Order.AfterSales.Receipt();
        public DataTable GetCOReceipt(string condition)
        {
            // Only the first table is returned, and a DataSet with no tables makes Tables[0]
            // throw.
            return receipt.GetCOReceipt(condition).Tables[0];
        }

        /// <summary>
        /// 获取售后单异常信息
        /// </summary>
        public DataTable GetCOReceiptException(string condition)
        {
            // Forwards to the data layer's GetCOReceiptExceptin and keeps only its first table.
            return receipt.GetCOReceiptExceptin(condition).Tables[0];
        }
        public DataSet GetPayableAccount(string returnsCode)
        {
            return receipt.GetPayableAccount(returnsCode);
        }

        public void CalculatePayableAccount(ReturnInVoucher voucher)
        {
            receipt.CalculatePayableAccount(voucher);
        }

        /// <summary>
        /// 更改售后赠品
        /// </summary>
        /// <param name="returnsCode">售后代码</param>
        public void ChangedAwardAfterSales(string returnsCode)
        {
            receipt.ChangedAwardAfterSales(returnsCode); 
        }

        /// <summary>
        /// 根据productsCode修改售后赠品
        /// </summary>
        /// <param name="awardProducts">12121211#333332#1,</param>
        public void ChangedAwardAfterSales(long formCode, string awardProducts)
        {
            // A null or empty awardProducts returns without a database call. Otherwise the string
            // is passed unparsed, in the format shown in the summary.
            if (string.IsNullOrEmpty(awardProducts)) return;

            receipt.ChangedAwardAfterSales(formCode, awardProducts);
        }

        public bool IsIncludeLowPriceProduct(string returnsCode)
        {
            return receipt.IsIncludeLowPriceProduct(returnsCode); 
        }

        /// <summary>
        /// 根据基本退货单判断是否包含低价商品
        /// </summary>
        public bool IsIncludeLowPriceProduct(long formCode)
        {
            return receipt.IsIncludeLowPriceProduct(formCode); 
        }

        /// <summary>
        /// 服务器端商品总额与客户端的如果有变化则修改收款单的可退款金额
        /// </summary>
        public void UpdateCanReturnMoney(string returnsCode, decimal productSum, decimal productSumCom)
        {
            // A client sum of zero means nothing is updated, even when the server sum productSum
            // differs.
            if (productSumCom == 0) return;

            receipt.UpdateCanReturnMoney(returnsCode, productSum, productSumCom); 
        }

        /// <summary>
        /// 当LowPrice时界面判断传入非本站产品时服务器也要做判断
        /// </summary>
        /// <param name="returnsCode"></param>
        /// <returns></returns>
        public bool NeedUpdateCanReturnsMoney(string returnsCode)
        {
            return receipt.NeedUpdateCanReturnsMoney(returnsCode); 
        }

        /// <summary>
        /// 确认单件个品，需返回明细数量
        /// </summary>
        /// <param name="productCode"></param>
        /// <param name="suitCode"></param>
        /// <param name="SuitRowNo"></param>
        /// <returns></returns>
        public int GetSendFormAmount(string returnsCode, string productCode, string suitCode, int suitRowNo)
        {
            // An empty returns code gives 0 without a query; a null code throws, because Equals is
            // called on it.
            if (returnsCode.Equals(""))
                return 0;
           
            return receipt.GetSendFormAmount(returnsCode, productCode, suitCode, suitRowNo); 
        }

        public OrderInfo GetOrderInfoByRetunsCode(string returnsCode)
        {
            return receipt.GetOrderInfoByRetunsCode(returnsCode); 
        }

        public void UpdatePayableStatus(string returnsCode, string paymentType)
        {
            receipt.UpdatePayableStatus(returnsCode, paymentType); 
        }

        /// <summary>
        /// 异常处理函数
        /// </summary>
        public bool CreateReceiptException(ReceiptExceptionInfo except)
        {
            return receipt.CreateReceiptException(except); 
        }

        /// <summary>
        /// 根据售后单号判断是否有异常标识, 用于判断该售后单登记，审核和拒绝第二步按钮是否可操作
        /// </summary>
        /// <param name="returnsCode"></param>
        /// <returns></returns>
        public string GetExceptionMsg(string returnsCode)
        {
            // A missing returns code gives the text "0" directly; otherwise the data layer's
            // string is returned as is.
            if (string.IsNullOrEmpty(returnsCode)) return "0"; 
                 
            return receipt.GetExceptionMsg(returnsCode);
        }

        /// <summary>
        /// 用于更新第三方平台已经支付过的订单把是否当地结算固定设置为0
        /// </summary>
        public void UpdateOnSitePayment(string returnsCode)
        {
            receipt.UpdateOnSitePayment(returnsCode);
        }

        /// <summary>
        /// 不同意商家介入的函数
        /// </summary>
        public bool UpdateReceiptException(ReceiptExceptionInfo except)
        {
            return receipt.UpdateReceiptException(except);
        }

        /// <summary>
        /// 换货单只能换一次
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public bool IsChangeOnce(long formCode)
        {
            // This overload passes string.Empty as the application id, so both overloads run the
            // same data-layer check.
            return receipt.IsChangeOnce(formCode, string.Empty);  
        }

        /// <summary>
        /// 换货单只能换一次
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public bool IsChangeOnce(long formCode, string applicationId)
        {
            return receipt.IsChangeOnce(formCode, applicationId);  
        }
        /// <summary>
        /// 判断积分够不够兑换
        /// </summary>
        /// <param name="formCode"></param>
        /// <param name="points"></param>
        /// <returns></returns>
        public bool IsPointsEnough(long formCode, int points)
        {
            // The data layer returns a number, and only a result of exactly 1 counts as enough
            // points.
            return receipt.IsPointsEnough(formCode, points) == 1; 
        }

        public bool CancelException(string returnId)
        {
            // Forwards to the data layer's CancelExcepion and returns its bool.
            return receipt.CancelExcepion(returnId);
        }
    }
}
