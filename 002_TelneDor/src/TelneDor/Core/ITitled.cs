/*
 * A type with a display title; ItemData looks its title up through Localization.
 */
namespace TelneDor.Core
{
    public interface ITitled
    {
        string Title { get; }
    }
}
