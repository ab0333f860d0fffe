using System;
using System.Collections.Generic;

namespace LongItemData
{
	/// <summary>
	/// The upgrade level of each part by name.
	/// </summary>
	public interface IUpgrades : IEnumerable<KeyValuePair<string, int>>
	{
		event Action<string, int, int> Changed;

		int this[string partName] { get; set; }

		bool CanUpgrade(string name, int amount);
	}
}
