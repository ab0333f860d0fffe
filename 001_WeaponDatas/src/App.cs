/*
 * Loads every WeaponData asset under the Resources folder "Weapons" into one static list, calls
 * LoadGame and fades in from black on Awake, starts loading the first scene in Start, and calls
 * SaveGame when the application quits. The Saveables map ties each SaveTag to the object that
 * writes that part of the save: the static user profile and a wrapper over the weapon list. The
 * config flags are looked up again on every read, so they follow the latest remote config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Framework;
using TelneDor.Core;
using TelneDor.Services;
using UnityEngine;
using WeaponDatas;

/// <summary>
/// The game's app.
/// </summary>
public class App : AppBase<App>
{
	private enum SaveTag
	{
		UserProfile,
		Weapons,
	}

	[SerializeField] private string _firstSceneName = "MainMenu";

	private static List<WeaponData> _weapons = new List<WeaponData>();

	public static List<WeaponData> Weapons { get { return _weapons; } }

	public static readonly UserProfile User = new UserProfile();

	public static Level SelectedLevel = new Level();

	/// <summary>
	/// Each read deserializes the "App" entry again; with no entry the shared Config.Default is
	/// returned, and fields the entry leaves out keep their initial values, such as a multiplier of
	/// 1.
	/// </summary>
	public static bool BuyUpgradesWithHardCurrencyEnabled { get { return GetConfig().BuyUpgradesWithHardCurrencyEnabled; } }
	public static bool SuperiorTierWeaponsOnlyBuyableWithHard { get { return GetConfig().SuperiorTierWeaponsOnlyBuyableWithHard; } }
	public static bool UseNewWeaponCost { get { return GetConfig().UseNewWeaponCost; } }
	public static bool BlockBuyWeaponTiers { get { return GetConfig().BlockBuyWeaponTiers; } }
	public static bool BlockUseWeaponTiers { get { return GetConfig().BlockUseWeaponTiers; } }
	public static float WeaponUpgradeCostMultiplier { get { return GetConfig().WeaponUpgradeCostMultiplier; } }

	protected override Dictionary<Enum, ISaveable> Saveables
	{
		get
		{
			// A new map is built on each read, so the wrapper holds whatever list _weapons refers
			// to at that moment.
			return new Dictionary<Enum, ISaveable>
			{
				{ SaveTag.UserProfile, User },
				{ SaveTag.Weapons, new WeaponsSaveable(_weapons) },
			};
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// Filled before LoadGame, so any Saveables read from here on wraps the loaded assets, not
		// the empty initial list.
		_weapons = Resources.LoadAll<WeaponData>("Weapons").ToList();
		LoadGame();
		InitialFadeFromBlack();
	}

	private void Start()
	{
		LoadSceneAsync(_firstSceneName);
	}

	private void OnApplicationQuit()
	{
		SaveGame();
	}

	private static Config GetConfig()
	{
		return RemoteConfig.Get("App", Config.Default);
	}

	private class Config
	{
		public static readonly Config Default = new Config();
		public bool BuyUpgradesWithHardCurrencyEnabled;
		public bool SuperiorTierWeaponsOnlyBuyableWithHard;
		public bool UseNewWeaponCost;
		public bool BlockBuyWeaponTiers;
		public bool BlockUseWeaponTiers;
		public float WeaponUpgradeCostMultiplier = 1f;
	}

	public class UserProfile : ISaveable
	{
		public int XPLevel = 1;
		public int CurrentProgressTier = 1;

		public void Load(SaveValue value, SaveDocument document)
		{
			// Reads back the two keys Save writes; the int cast goes through Convert.ToInt32, so a
			// number parsed back from JSON as a long still converts.
			SaveObject saveObject = (SaveObject)value;
			XPLevel = (int)saveObject["XPLevel"];
			CurrentProgressTier = (int)saveObject["CurrentProgressTier"];
		}

		public SaveValue Save(SaveDocument document)
		{
			SaveObject saveObject = new SaveObject();
			saveObject["XPLevel"] = XPLevel;
			saveObject["CurrentProgressTier"] = CurrentProgressTier;
			return saveObject;
		}
	}

	/// <summary>
	/// A level to play; Region is null outside a region.
	/// </summary>
	public class Level
	{
		public string Region;
		public bool IsProgressLevel;
	}

	/// <summary>
	/// Saves each weapon under its UniqueId and loads each back into the loaded weapon.
	/// </summary>
	private class WeaponsSaveable : ISaveable
	{
		private readonly List<WeaponData> _weapons;

		public WeaponsSaveable(List<WeaponData> weapons)
		{
			_weapons = weapons;
		}

		public void Load(SaveValue value, SaveDocument document)
		{
			SaveObject saveObject = (SaveObject)value;
			// Weapons with no entry keep their current state, and saved entries that match no
			// weapon are ignored.
			foreach (WeaponData weapon in _weapons.Where(w => saveObject.Has(w.UniqueId)))
				weapon.Load(saveObject[weapon.UniqueId], document);
		}

		public SaveValue Save(SaveDocument document)
		{
			SaveObject saveObject = new SaveObject();
			// Two weapons with the same UniqueId share one key, and the later one in list order
			// wins.
			foreach (WeaponData weapon in _weapons)
				saveObject[weapon.UniqueId] = weapon.Save(document);
			return saveObject;
		}
	}
}
