/*
 * ContractInfo.ExecuteStatus is a plain int and is not typed with this enum.
 */
namespace Selnotec.ERP.Model.PO
{
    /// <summary>
    /// 合同执行状态
    /// </summary>
    public enum ContractExecuteStatus
    {
        NotExecuted = 0,
        Executed = 1,
        Finished = 2
    }
}
