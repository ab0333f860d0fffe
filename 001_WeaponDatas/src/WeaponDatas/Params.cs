/*
 * Defines the stats of a weapon and the enums that name them. Params holds one weapon's stats and
 * its part prefab names. GetParamValue returns the stat a Param names, Clone copies the whole set
 * with its own part list, and OnEnable adds an entry for any upgradable part of a WeaponData that
 * has none.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WeaponDatas
{
	public enum Param
	{
		Range,
		Damage,
		Stability,
		NormalizedStability,
		MaxZoom,
		ClipSize,
		ReloadTime
	}

	public enum Category
	{
		None,
		Shotgun
	}

	public interface IParams
	{
		object GetParamValue(Param param);
	}

	[Serializable]
	public class PartPrefab
	{
		public string Name;
		public string PrefabName;
	}

	/// <summary>
	/// A weapon's params; its upgrades are computed on a clone.
	/// </summary>
	[Serializable]
	public class Params : IParams
	{
		public int Level;
		public float Range;
		public float FireRate;
		public int ShotCount;
		public float Spread;
		public bool Silenced;
		public float Damage;
		public float HeadshotDamageBonus;
		public float Stability;
		public int ClipSize;
		public float ReloadTime;
		public float MaxZoom;
		public int ZoomLevels;
		public List<PartPrefab> PartPrefabs = new List<PartPrefab>();

		/// <summary>
		/// The result is boxed: a float for each stat, except ClipSize, which comes back as an int.
		/// </summary>
		public object GetParamValue(Param param)
		{
			switch (param)
			{
				case Param.Range:
					return Range;
				case Param.Damage:
					return Damage;
				case Param.Stability:
					return Stability;
				case Param.MaxZoom:
					return MaxZoom;
				case Param.ClipSize:
					return ClipSize;
				case Param.ReloadTime:
					return ReloadTime;
			}
			// Param.NormalizedStability has no field here, so asking for it also throws.
			throw new ArgumentException("No value for param " + param);
		}

		public Params Clone()
		{
			Params clone = (Params)MemberwiseClone();
			// New PartPrefab objects, so changing a clone's prefab names leaves the original as it
			// was; MemberwiseClone alone would share the list.
			clone.PartPrefabs = PartPrefabs.Select(p => new PartPrefab { Name = p.Name, PrefabName = p.PrefabName }).ToList();
			return clone;
		}

		/// <summary>
		/// Gives every part of the weapon a prefab entry, keeping those the data gives.
		/// </summary>
		public void OnEnable(WeaponData weaponData)
		{
			foreach (UpgradablePart part in weaponData.UpgradableParts)
			{
				// Matched by name; a new entry starts with a null PrefabName, and a second call
				// adds nothing.
				if (!PartPrefabs.Exists(p => p.Name == part.PartName))
				{
					PartPrefabs.Add(new PartPrefab { Name = part.PartName });
				}
			}
		}
	}
}
