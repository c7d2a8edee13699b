using System;

namespace Selnotec.Domain.Repository
{
    /// <summary>
    /// 工作单元: Complete() 提交, 未 Complete() 即 Dispose() 则回滚
    /// </summary>
    public interface IUnitOfWork : IDisposable
    {
        void Complete();
    }
}
