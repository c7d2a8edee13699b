namespace Selnotec.ERP.BLL.Order.AfterSales
{
    /// <summary>
    /// 售后工单状态
    /// </summary>
    public enum NoticeStatus
    {
        /// <summary>
        /// 售后工单:初始状态：无法转现车配送
        /// </summary>
        WaitDistribute = 35,

        /// <summary>
        /// 售后工单:待短信发送
        /// </summary>
        WaitMimeograph=36,

        /// <summary>
        /// 售後工單:代配送
        /// </summary>
        WaitTransfer=37,

        /// <summary>
        /// 售後工單:在途工單
        /// </summary>
        GetOnWay=38,

        /// <summary>
        /// 售後工單:已入庫
        /// </summary>
        AlreadyInHouse=39,
        
        /// <summary>
        /// 售後工單:已作廢
        /// </summary>
        Cancellation=40,

        /// <summary>
        /// 售后工单：无法配送
        /// </summary>
        GetFailed=41
    }
}
