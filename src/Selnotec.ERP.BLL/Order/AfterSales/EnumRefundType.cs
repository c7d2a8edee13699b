namespace Selnotec.ERP.BLL.Order.AfterSales
{
    /// <summary>
    /// 退款类型
    /// </summary>
    public enum EnumRefundType
    {
        /// <summary>
        /// 邮局
        /// </summary>
        Postoffice = 1, 
        /// <summary>
        /// 银行账号
        /// </summary>
        Bank, 
        /// <summary>
        /// 现金
        /// </summary>
        Cash, 
        /// <summary>
        /// 网银
        /// </summary>
        NetBank,

        /// <summary>
        /// 余额账户
        /// </summary>
        Balance
    }
}
