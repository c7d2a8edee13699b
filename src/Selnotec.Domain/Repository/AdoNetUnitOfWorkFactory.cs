/*
 * Hands out a new AdoNetUnitOfWork when none is current. Otherwise it returns a no-op Joined that
 * leaves commit and rollback to the open unit.
 */
namespace Selnotec.Domain.Repository
{
    /// <summary>
    /// 以 adoNetUnitOfWorkFactory 注册: 已有打开的工作单元时, 新的一个加入其中
    /// </summary>
    public class AdoNetUnitOfWorkFactory : IUnitOfWorkFactory
    {
        public IUnitOfWork GetInstance(UnitOfWorkDefinition definition)
        {
            return AdoNetUnitOfWork.Current == null ? new AdoNetUnitOfWork() : (IUnitOfWork)new AdoNetUnitOfWork.Joined();
        }
    }
}
