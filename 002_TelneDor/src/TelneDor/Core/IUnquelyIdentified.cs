/*
 * A type with a string id, such as the key each weapon is saved under.
 */
namespace TelneDor.Core
{
    public interface IUnquelyIdentified
    {
        string UniqueId { get; }
    }
}
