/*
 * Creates an object for a name, or returns null when it cannot.
 */
namespace ZALBEREN.Infrastructure.Common.Factory
{
    public interface IFactory
    {
        object Create(string name);
    }
}
