/*
 * Tracks an order that came back before it was shipped, with a processing status, two remark
 * fields and the staff names recorded for it.
 */
namespace Selnotec.ERP.Model.ThirdExpress
{
    /// <summary>
    /// 未发货退回的订单
    /// </summary>
    public class OrderNoSendBack
    {
        /// <summary>
        /// 处理状态, 名称见 StatusCode 'OrderNoSendBack'
        /// </summary>
        public enum StatusType
        {
            WaitInHouse = 0,
            InHouse = 1,
            Handled = 2
        }

        public long FormCode { get; set; }

        /// <summary>
        /// Defaults to WaitInHouse, whose value is 0.
        /// </summary>
        public StatusType StatusValue { get; set; }

        public string RemarkLog { get; set; }

        public string RemarkHouse { get; set; }

        public string BackLoger { get; set; }

        public string InnHouser { get; set; }

        public string ServiceMan { get; set; }
    }
}
