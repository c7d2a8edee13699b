/*
 * Creates units of work. AdoNetUnitOfWorkFactory does not read the definition argument.
 */
namespace Selnotec.Domain.Repository
{
    public interface IUnitOfWorkFactory
    {
        IUnitOfWork GetInstance(UnitOfWorkDefinition definition);
    }
}
