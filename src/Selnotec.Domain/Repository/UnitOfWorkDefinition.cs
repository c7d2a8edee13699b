/*
 * Carries no settings. DefaultDefinition is the shared instance passed to factories.
 */
namespace Selnotec.Domain.Repository
{
    public class UnitOfWorkDefinition
    {
        public static readonly UnitOfWorkDefinition DefaultDefinition = new UnitOfWorkDefinition();
    }
}
