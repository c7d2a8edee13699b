/*
 * ContractInfo stores this as an int, and no member here has the value 0.
 */
namespace Selnotec.ERP.Model.PO
{
    /// <summary>
    /// 结款方式
    /// </summary>
    public enum ContractBalanceMode
    {
        BalanceByPayLine = 1,
        BalanceByPurchase = 2
    }
}
