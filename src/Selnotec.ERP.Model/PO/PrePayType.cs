/*
 * Prepay is 0, so a PrePayDetailInfo made with the parameterless constructor starts as Prepay.
 */
namespace Selnotec.ERP.Model.PO
{
    /// <summary>
    /// 预付明细类型
    /// </summary>
    public enum PrePayType
    {
        Prepay = 0,
        PrepayCalc = 1
    }
}
