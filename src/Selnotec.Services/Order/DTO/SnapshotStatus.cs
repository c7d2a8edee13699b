/*
 * Marks a snapshot as not yet or already confirmed.
 */
namespace Selnotec.Services.Order.DTO
{
    /// <summary>
    /// 快照状态
    /// </summary>
    public enum SnapshotStatus
    {
        Unconfirmed,
        Confirmed
    }
}
