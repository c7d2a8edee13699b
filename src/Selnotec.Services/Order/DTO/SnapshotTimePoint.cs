/*
 * Flags for when a snapshot was taken; powers of two, so 1 | 4 means OrderCreated and
 * OrderModified.
 */
using System;

namespace Selnotec.Services.Order.DTO
{
    /// <summary>
    /// 快照时间点
    /// </summary>
    [Flags]
    public enum SnapshotTimePoint
    {
        OrderCreated = 1,
        MultiCreated = 2,
        OrderModified = 4,
        MultiModified = 8
    }
}
