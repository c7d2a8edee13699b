using System;
using System.Data;
using Selnotec.ERP.DAL.Supplier;
using Selnotec.ERP.Common;

namespace Selnotec.ERP.BLL.Supplier
{
    /// <summary>
    /// 业务处理类
    /// </summary>
    public class PayVerifyBLL
    {
        /// <summary>
        /// Each PayVerifyBLL instance holds its own data-layer object.
        /// </summary>
        PayVerify payVerify = new PayVerify();
        /// <summary>
        /// 获取付款信息
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public DataSet GetPayInfo(string condition)
        {
            return payVerify.GetPayInfo(condition);
        }

        /// <summary>
        /// 获取预付信息
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public DataSet GetPrePay(string condition)
        {
            return payVerify.GetPrePay(condition);
        }

        /// <summary>
        /// 更新状态
        /// </summary>
        /// <param name="type"></param>
        /// <param name="code"></param>
        [Obsolete("请使用UpdateInvoiceStatus Method的新版本")]
        public void UpdateInvoiceStatus(string type, string code)
        {
            // This overload records no operator; the three-argument version passes one through.
            payVerify.UpdateInvoiceStatus(type, code);
        }

        /// <summary>
        /// 更新状态ver2
        /// </summary>
        /// <param name="type"></param>
        /// <param name="code"></param>
        /// <param name="operatorStr"></param>
        public void UpdateInvoiceStatus(string type, string code, string operatorStr)
        {
            // operatorStr is passed to the data layer unchanged.
            payVerify.UpdateInvoiceStatus(type, code, operatorStr);
        }
    }
}
