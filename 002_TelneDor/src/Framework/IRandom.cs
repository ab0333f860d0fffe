/*
 * Declares no members, so any type can implement it.
 */
namespace Framework
{
	public interface IRandom
	{
	}
}
