namespace Selnotec.Services.Order.DTO
{
    /// <summary>
    /// 订单快照
    /// </summary>
    public class SnapshotDTO
    {
        public string OrderId { get; set; }

        /// <summary>
        /// 快照时间点, SnapshotTimePoint 的名称
        /// </summary>
        public string TimePoint { get; set; }

        /// <summary>
        /// 快照状态, SnapshotStatus 的名称
        /// </summary>
        public string Status { get; set; }

        public SnapshotContent Snapshot { get; set; }
    }
}
