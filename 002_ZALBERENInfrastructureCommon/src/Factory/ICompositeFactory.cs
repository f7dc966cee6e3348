/*
 * Lets a composite factory accept extra factories after construction.
 */
namespace ZALBEREN.Infrastructure.Common.Factory
{
    public interface ICompositeFactory : IFactory
    {
        void AddFactories(IFactory[] factories);
    }
}
