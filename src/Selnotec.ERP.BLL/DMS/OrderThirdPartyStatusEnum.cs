using System.ComponentModel;

namespace Selnotec.ERP.BLL.DMS
{
    /// <summary>
    /// Numbers are explicit and start at 8; renumbering changes which integer maps to each status.
    /// </summary>
    public enum OrderThirdPartyStatusEnum
    {
        /// <summary>
        /// 转站申请中
        /// </summary>
        [Description("转站申请中")]
        TransferWaitApprove = 8,

        /// <summary>
        /// 转站中
        /// </summary>
        [Description("转站中")]
        TransferWaitAccept = 9,

        /// <summary>
        /// 同意接收
        /// </summary>
        [Description("同意接收")]
        TransferSubAccept = 10,
    }
}
