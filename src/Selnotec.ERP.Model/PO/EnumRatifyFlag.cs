/*
 * Approval states; 0, the enum default, means not yet approved.
 */
namespace Selnotec.ERP.Model.PO
{
    /// <summary>
    /// 审批标志
    /// </summary>
    public enum EnumRatifyFlag
    {
        UnRatified = 0,
        Passed = 1,
        Rejected = 2
    }
}
