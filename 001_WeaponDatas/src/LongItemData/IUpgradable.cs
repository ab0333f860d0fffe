/*
 * A type whose parts carry upgrade levels, reached through Upgrades.
 */
namespace LongItemData
{
	public interface IUpgradable
	{
		IUpgrades Upgrades { get; }
	}
}
