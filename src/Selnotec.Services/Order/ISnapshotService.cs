using Selnotec.Services.Order.DTO;

namespace Selnotec.Services.Order
{
    /// <summary>
    /// 订单快照服务
    /// </summary>
    public interface ISnapshotService
    {
        void Save(SnapshotDTO snapshot);

        /// <summary>
        /// 确认订单的最新快照 (订单已发货, 外网展示)
        /// </summary>
        void Confirm(string orderId);
    }
}
