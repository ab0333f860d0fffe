/*
 * A type that exposes a name, such as ItemData's serialized name.
 */
namespace TelneDor.Core
{
    public interface INamed
    {
        string Name { get; }
    }
}
