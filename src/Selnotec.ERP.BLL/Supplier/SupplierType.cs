namespace Selnotec.ERP.BLL.Supplier
{
    using System.ComponentModel;
    /// <summary>
    /// 供应商类别类,包括原料、成品、委托加工
    /// </summary>
    public enum SupplierType
    {
        /// <summary>
        /// 原料
        /// </summary>
        [Description("原料")]
        material,
        /// <summary>
        /// 成品
        /// </summary>
        [Description("成品")]
        product,
        /// <summary>
        /// 委托加工
        /// </summary>
        [Description("委托加工")]
        Subcontract
    }

    
}
