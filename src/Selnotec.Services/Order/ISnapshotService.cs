using Selnotec.Services.Order.DTO;

namespace Selnotec.Services.Order
{
    /// <summary>
    /// 订单快照服务
    /// </summary>
    public interface ISnapshotService
    {
        void Save(SnapshotDTO snapshot);
    }
}
