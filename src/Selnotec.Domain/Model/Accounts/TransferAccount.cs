namespace Selnotec.Domain.Model.Accounts
{
    /// <summary>
    /// 中转账户: 待退给客户的款项
    /// </summary>
    public class TransferAccount : Account
    {
    }
}
