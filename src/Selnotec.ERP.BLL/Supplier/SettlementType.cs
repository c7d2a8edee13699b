namespace Selnotec.ERP.BLL.Supplier
{
    using System.ComponentModel;
    /// <summary>
    /// 供应商结算类型,有经销,代销,联营三种
    /// </summary>
    public enum SettlementType
    {
        /// <summary>
        /// 经销
        /// </summary>
        [Description("经销")]
        JingXiao,
        /// <summary>
        /// 代销
        /// </summary>
        [Description("代销")]
        DaiXiao,
        /// <summary>
        /// 联营
        /// </summary>
        [Description("联营")]
        LianYing
    }

    
}
