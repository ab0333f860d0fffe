/*
 * Defines buyable weapon part upgrades and the per-part level store they depend on. An
 * UpgradablePart holds an ordered list of Upgrade steps and reads its current level from the
 * weapon's Upgrades indexer, keyed by the part name. The next unbought step supplies the price,
 * store item and delivery time. Buying raises that level, and a level change raises the store's
 * Changed event, which the part forwards as BuyApplyChanged. ComputeUpgrades folds the first level
 * steps into a Params value, where each stat passes through a ScaleBias. UpgradesLevels is a store
 * with that indexer shape, and it clamps each level to a per-part maximum.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Store;
using UnityEngine;
using TelneDor.Core;
using TelneDor.App.Localization;
using TelneDor.Util;
using LongItemData;
using UnityEngine.Purchasing;
using Object = System.Object;

namespace WeaponDatas
{
	/// <summary>
	/// Serialized definition of one upgradable part. _weaponData is set by OnEnable and cleared by
	/// OnDisable, and most level-dependent members dereference it, so they need OnEnable to have
	/// run first.
	/// </summary>
	[Serializable]
	public class UpgradablePart : ICloneable, INamed, ITitled, IUnquelyIdentified, IBuyable
	{
		[SerializeField]
		private List<UpgradablePart.Upgrade> _upgrades;

		[SerializeField]
		private String _name;

		[SerializeField]
		private String _title;

		[SerializeField]
		[UniqueId(UniqueIdAttribute.Purity.Impure)]
		private String _uniqueId;

		[SerializeField]
		private Int64 _baseUpgradeCost;

		[SerializeField]
		private Int64 _incrementalUpgradeCost;

		[SerializeField]
		private WeaponData _weaponData;

		public UpgradablePart()
		{
			// Starts with an empty step list so that Count and iteration work on a part built in
			// code.
			this._upgrades = new List<UpgradablePart.Upgrade>();
		}

		public event Action BuyApplyChanged;

		private UpgradablePart.Upgrade NextUpgrade
		{
			get
			{
				// The stored level is also the index of the next step to buy. With 3 steps and
				// level 1 this returns _upgrades[1]. At level 3 or more it returns null, meaning
				// fully upgraded, and the store properties below then fall back to null or zero.
				return (this._weaponData.Upgrades[this._name] >= this._upgrades.Count) ? null : this._upgrades[this._weaponData.Upgrades[this._name]];
			}
		}

		public List<UpgradablePart.Upgrade> Upgrades
		{
			get
			{
				return this._upgrades;
			}
		}

		public WeaponData WeaponData
		{
			get
			{
				return this._weaponData;
			}
		}

		public Int64 BaseUpgradeCost
		{
			get
			{
				return this._baseUpgradeCost;
			}
		}

		public Int64 IncrementalUpgradeCost
		{
			get
			{
				return this._incrementalUpgradeCost;
			}
		}

		public String Name
		{
			get
			{
				// Joins the weapon name and the part name with a space, so a weapon "X" with part
				// "Scope" gives "X Scope".
				return string.Format("{0} {1}", this._weaponData.Name, this._name);
			}
		}

		public String PartName
		{
			get
			{
				return this._name;
			}
		}

		public String Title
		{
			get
			{
				// The localized format string receives the weapon title as {0} and the current
				// level plus 2 as {1}, so level 0 formats as 2.
				return string.Format(Localization.Get(this._title, true), this._weaponData.Title, this._weaponData.Upgrades[this._name] + 2);
			}
		}

		public String UniqueId
		{
			get
			{
				// When _uniqueId is null or empty, the concatenation equals the weapon's own id,
				// so the part would share the weapon's identity; that case throws instead.
				if (this._weaponData.UniqueId + this._uniqueId == this._weaponData.UniqueId)
					throw new ArgumentException("Invalid upgrade UniqueId :" + this.Name + " " + this._uniqueId);

				return this._weaponData.UniqueId + this._uniqueId;
			}
		}

		public ProductCatalogItem IapId
		{
			get
			{
				return (this.NextUpgrade == null) ? null : this.NextUpgrade.IapId;
			}
		}

		public IEnumerable<ProductCatalogItem> AllIapIds
		{
			get
			{
				// Yields exactly one item, and that item is null once the part is fully upgraded.
				yield return this.IapId;
			}
		}

		public Int64? SoftCurrencyCost
		{
			get
			{
				return (this.NextUpgrade == null) ? null : this.NextUpgrade.SoftCurrencyCost;
			}
		}

		public Int32? HardCurrencyCost
		{
			get
			{
				return (this.NextUpgrade == null) ? null : this.NextUpgrade.HardCurrencyCost;
			}
		}

		public Boolean IsSoftCurrencyPurchaseLocked
		{
			get
			{
				return false;
			}
		}

		public TimeSpan DeliveryTime
		{
			get
			{
				return (this.NextUpgrade == null) ? TimeSpan.Zero : this.NextUpgrade.DeliveryTime;
			}
		}

		public Int32? SkipDeliveryCost
		{
			get
			{
				return (this.NextUpgrade == null) ? null : this.NextUpgrade.SkipDeliveryCost;
			}
		}

		/// <summary>
		/// Applies steps 0 to level-1 in order, each one modifying params in place. A level past
		/// the list stops at the last step, and a level of 0 or less leaves params untouched. Order
		/// matters because each ScaleBias acts on the previous result, so scale effects compound.
		/// </summary>
		public void ComputeUpgrades(ref Params @params, Int32 level)
		{
			for (Int32 i = 0; i < level; ++i)
			{
				if (i >= this.Upgrades.Count)
					break;

				this._upgrades[i].Compute(ref @params, this._name);
			}
		}

		/// <summary>
		/// Must run before any level-dependent member is read. Each step also receives the part
		/// name and the weapon here, because its HardCurrencyCost reads both.
		/// </summary>
		public void OnEnable(WeaponData weaponData)
		{
			this._weaponData = weaponData;
			this._weaponData.Upgrades.Changed += this.OnUpgradesChanged;
			foreach (UpgradablePart.Upgrade upgrade in this._upgrades)
			{
				upgrade.OnEnable(this.PartName, weaponData);
			}
		}

		public void OnDisable()
		{
			// The null guard lets OnDisable run on a part that was never enabled. Clearing
			// BuyApplyChanged drops every listener.
			if (this._weaponData != null && this._weaponData.Upgrades != null)
			{
				this._weaponData.Upgrades.Changed -= this.OnUpgradesChanged;
			}
			this._weaponData = null;
			this.BuyApplyChanged = null;
		}

		/// <summary>
		/// Runs on a level change of any part of the weapon, since partName is not compared.
		/// </summary>
		private void OnUpgradesChanged(String partName, Int32 oldValue, Int32 newValue)
		{
			if (this.BuyApplyChanged != null)
			{
				this.BuyApplyChanged();
			}
		}

		/// <summary>
		/// Adds quantity through the indexer, which clamps the result, so an overshoot stops at the
		/// maximum. Does nothing when the part is not enabled.
		/// </summary>
		public void BuyApply(Int32 quantity)
		{
			if (this._weaponData != null)
				this._weaponData.Upgrades[this._name] += quantity;
		}

		public Boolean CanBuyApply(Int32 quantity)
		{
			// Requires that the weapon is owned (Amount above 0) and that the current level plus
			// quantity stays within the part's maximum.
			return (this._weaponData.Amount > 0) && this._weaponData.Upgrades.CanUpgrade(this._name, quantity);
		}

		public Object Clone()
		{
			// Steps are cloned through Utils.Clone while WeaponData is shared by reference. The
			// clone has no BuyApplyChanged listeners and no Changed subscription until OnEnable
			// runs on it.
			return new UpgradablePart
			{
				_name = this._name, _baseUpgradeCost = this._baseUpgradeCost, _incrementalUpgradeCost = this._incrementalUpgradeCost, _title = this._title, _uniqueId = this._uniqueId, _upgrades = Utils.Clone<UpgradablePart.Upgrade>(this._upgrades), _weaponData = this._weaponData
			};
		}

		public void ResetPart()
		{
			// Writes through the indexer, so Changed fires only if the level was above 0.
			this._weaponData.Upgrades[this._name] = 0;
		}

		/// <summary>
		/// One purchasable step of a part, holding stat modifiers that Compute applies and store
		/// data for its price.
		/// </summary>
		[Serializable]
		public class Upgrade : ICloneable
		{
			[SerializeField]
			private Int32 _level;

			[SerializeField]
			private UpgradablePart.Upgrade.ScaleBias _range;

			[SerializeField]
			private UpgradablePart.Upgrade.ScaleBias _fireRate;

			[SerializeField]
			private UpgradablePart.Upgrade.ScaleBias _shotCount;

			[SerializeField]
			private UpgradablePart.Upgrade.ScaleBias _spread;

			[SerializeField]
			private Boolean _silenced;

			[SerializeField]
			private UpgradablePart.Upgrade.ScaleBias _damage;

			[SerializeField]
			private UpgradablePart.Upgrade.ScaleBias _headshotDamageBonus;

			[SerializeField]
			private UpgradablePart.Upgrade.ScaleBias _stability;

			[SerializeField]
			private UpgradablePart.Upgrade.ScaleBias _clipSize;

			[SerializeField]
			private UpgradablePart.Upgrade.ScaleBias _reloadTime;

			[SerializeField]
			private UpgradablePart.Upgrade.ScaleBias _abReloadTime;

			[SerializeField]
			private UpgradablePart.Upgrade.ScaleBias _maxZoom;

			[SerializeField]
			private Boolean _useABReloadTime;

			[SerializeField]
			private UpgradablePart.Upgrade.ScaleBias _zoomLevels;

			[HideInInspector]
			[SerializeField]
			[ObjectPicker(true)]
			private String _prefabName;

			[SerializeField]
			private BuyableInfo _storeInfo;

			/// <summary>
			/// These two fields are not serialized and are set by OnEnable. HardCurrencyCost reads
			/// both.
			/// </summary>
			private WeaponData _weaponData;

			private String _partName;

			public String PrefabName
			{
				get
				{
					return this._prefabName;
				}
			}

			public Int32 Level
			{
				get
				{
					return this._level;
				}
			}

			public UpgradablePart.Upgrade.ScaleBias Range
			{
				get
				{
					return this._range;
				}
			}

			public UpgradablePart.Upgrade.ScaleBias FireRate
			{
				get
				{
					return this._fireRate;
				}
			}

			public UpgradablePart.Upgrade.ScaleBias ShotCount
			{
				get
				{
					return this._shotCount;
				}
			}

			public UpgradablePart.Upgrade.ScaleBias Spread
			{
				get
				{
					return this._spread;
				}
			}

			public Boolean Silenced
			{
				get
				{
					return this._silenced;
				}
			}

			public UpgradablePart.Upgrade.ScaleBias Damage
			{
				get
				{
					return this._damage;
				}
			}

			public UpgradablePart.Upgrade.ScaleBias HeadshotDamageBonus
			{
				get
				{
					return this._headshotDamageBonus;
				}
			}

			public UpgradablePart.Upgrade.ScaleBias Stability
			{
				get
				{
					return this._stability;
				}
			}

			public UpgradablePart.Upgrade.ScaleBias ClipSize
			{
				get
				{
					return this._clipSize;
				}
			}

			public UpgradablePart.Upgrade.ScaleBias ReloadTime
			{
				get
				{
					return this._reloadTime;
				}
			}

			public UpgradablePart.Upgrade.ScaleBias MaxZoom
			{
				get
				{
					return this._maxZoom;
				}
			}

			public UpgradablePart.Upgrade.ScaleBias ZoomLevel
			{
				get
				{
					return this._zoomLevels;
				}
			}

			public ProductCatalogItem IapId
			{
				get
				{
					return this._storeInfo.IapId;
				}
			}

			public Int64? SoftCurrencyCost
			{
				get
				{
					return this._storeInfo.SoftCurrencyCost;
				}
				set
				{
					this._storeInfo.SoftCurrencyCost = value;
				}
			}

			public Int64? RawSoftCurrencyCost
			{
				get
				{
					return this._storeInfo.SoftCurrencyCost;
				}
			}

			public Int32? HardCurrencyCost
			{
				get
				{
					// A part named "Silencer" always has a hard price: the stored value raised to
					// at least 1, with no multiplier applied. The stored value must be set, since
					// .Value is read.
					if (this._partName == "Silencer")
					{
						return new int?(Math.Max(this._storeInfo.HardCurrencyCost.Value, 1));
					}
					// && binds tighter than ||. A hard price is therefore offered when the step
					// has a delivery time, or when the weapon has a tier range, or when three
					// conditions hold together: the user tier reaches the weapon's max tier, the
					// feature is enabled, and the tier is above 1.
					if (this._storeInfo.DeliveryTime.TotalSeconds > 0.0 || (App.User.CurrentProgressTier >= this._weaponData.MaxTier && App.BuyUpgradesWithHardCurrencyEnabled && App.User.CurrentProgressTier > 1 || this._weaponData.HasTierRange))
					{
						// The stored cost is multiplied, truncated to int and floored at 1. For
						// example, 5 × 0.5 = 2.5 gives 2, and 1 × 0.3 gives 1.
						return this._storeInfo.HardCurrencyCost.HasValue ? new int?((int)Mathf.Max(this._storeInfo.HardCurrencyCost.Value * App.WeaponUpgradeCostMultiplier, 1f)) : null;
					}
					return null;
				}
				set
				{
					this._storeInfo.HardCurrencyCost = value;
				}
			}

			public TimeSpan DeliveryTime
			{
				get
				{
					return this._storeInfo.DeliveryTime;
				}
			}

			public Int32? SkipDeliveryCost
			{
				get
				{
					return this._storeInfo.SkipDeliveryCost;
				}
			}

			public Object Clone()
			{
				return new UpgradablePart.Upgrade
				{
					_clipSize = (this._clipSize.Clone() as UpgradablePart.Upgrade.ScaleBias),
					_abReloadTime = (this._abReloadTime.Clone() as UpgradablePart.Upgrade.ScaleBias),
					_damage = (this._damage.Clone() as UpgradablePart.Upgrade.ScaleBias),
					_zoomLevels = (this._zoomLevels.Clone() as UpgradablePart.Upgrade.ScaleBias),
					_fireRate = (this._fireRate.Clone() as UpgradablePart.Upgrade.ScaleBias),
					_headshotDamageBonus = (this._headshotDamageBonus.Clone() as UpgradablePart.Upgrade.ScaleBias),
					_level = this._level,
					_maxZoom = (this._maxZoom.Clone() as UpgradablePart.Upgrade.ScaleBias),
					_partName = this._partName,
					_prefabName = this._prefabName,
					_range = (this._range.Clone() as UpgradablePart.Upgrade.ScaleBias),
					_reloadTime = (this._reloadTime.Clone() as UpgradablePart.Upgrade.ScaleBias),
					_shotCount = (this._shotCount.Clone() as UpgradablePart.Upgrade.ScaleBias),
					_silenced = this._silenced,
					_spread = (this._spread.Clone() as UpgradablePart.Upgrade.ScaleBias),
					_stability = (this._stability.Clone() as UpgradablePart.Upgrade.ScaleBias),
					_storeInfo = (this._storeInfo.Clone() as BuyableInfo),
					_useABReloadTime = this._useABReloadTime
				};
			}

			/// <summary>
			/// Level adds up across steps. Silenced is overwritten, so the last applied step
			/// decides it. Every other stat goes through its ScaleBias.
			/// </summary>
			public void Compute(ref Params baseParams, String partName)
			{
				baseParams.Level += this._level;
				baseParams.Range = this._range.Compute(baseParams.Range);
				baseParams.FireRate = this._fireRate.Compute(baseParams.FireRate);
				baseParams.ShotCount = this._shotCount.Compute(baseParams.ShotCount);
				baseParams.Spread = this._spread.Compute(baseParams.Spread);
				baseParams.Silenced = this._silenced;
				baseParams.Damage = this.Damage.Compute(baseParams.Damage);
				baseParams.HeadshotDamageBonus = this._headshotDamageBonus.Compute(baseParams.HeadshotDamageBonus);
				baseParams.Stability = this._stability.Compute(baseParams.Stability);
				baseParams.ClipSize = this._clipSize.Compute(baseParams.ClipSize);
				baseParams.ReloadTime = this._reloadTime.Compute(baseParams.ReloadTime);
				baseParams.MaxZoom = this._maxZoom.Compute(baseParams.MaxZoom);
				baseParams.ZoomLevels = this._zoomLevels.Compute(baseParams.ZoomLevels);
				if (!string.IsNullOrEmpty(this.PrefabName))
				{
					// Swaps the prefab on the first entry whose Name matches the part. If no entry
					// matches, nothing changes.
					PartPrefab partPrefab = baseParams.PartPrefabs.Find(p => p.Name == partName);
					if (partPrefab != null)
					{
						partPrefab.PrefabName = this.PrefabName;
					}
				}
			}

			public void OnEnable(String partName, WeaponData weaponData)
			{
				this._weaponData = weaponData;
				this._partName = partName;
			}

			[Serializable]
			public class ScaleBias : ICloneable
			{
				[SerializeField]
				private Single _scale;

				[SerializeField]
				private Single _bias;

				public Single Compute(Single val)
				{
					// For example, 10 with scale 0.2 and bias 1 gives 13.
					return val * (1f + this._scale) + this._bias;
				}

				public Int32 Compute(Int32 val)
				{
					// The cast truncates toward zero: 7 with scale 0.5 and bias 0 gives 10.5,
					// which becomes 10.
					return (Int32)(val * (1f + this._scale) + this._bias);
				}

				public void SetBias(Single bias)
				{
					this._bias = bias;
				}

				public void SetScale(Single scale)
				{
					this._scale = scale;
				}

				public Single GetBias()
				{
					return this._bias;
				}

				public Single GetScale()
				{
					return this._scale;
				}

				public Object Clone()
				{
					return new UpgradablePart.Upgrade.ScaleBias
					{
						_scale = this._scale, _bias = this._bias
					};
				}
			}
		}
	}

	/// <summary>
	/// Level store with two dictionaries that share the same keys. Current levels start at 0, and
	/// the maximum levels come from the constructor input.
	/// </summary>
	public class UpgradesLevels : IEnumerable<KeyValuePair<String, Int32>>, IEnumerable, IUpgrades, ISaveable
	{
		private Dictionary<String, Int32> _upgradeLevels = new Dictionary<String, Int32>();

		private Dictionary<String, Int32> _upgradeMaxLevels = new Dictionary<String, Int32>();

		public UpgradesLevels(IEnumerable<KeyValuePair<String, Int32>> upgradeInfo)
		{
			this._upgradeLevels = new Dictionary<String, Int32>();
			this._upgradeMaxLevels = new Dictionary<String, Int32>();
			foreach (KeyValuePair<String, Int32> keyValuePair in upgradeInfo)
			{
				// Dictionary.Add throws on a duplicate part name.
				this._upgradeLevels.Add(keyValuePair.Key, 0);
				this._upgradeMaxLevels.Add(keyValuePair.Key, keyValuePair.Value);
			}
		}

		public UpgradesLevels(Dictionary<String, int> upgradeInfo)
		{
			this._upgradeLevels = new Dictionary<String, Int32>();
			this._upgradeMaxLevels = new Dictionary<String, Int32>();
			foreach (KeyValuePair<String, Int32> keyValuePair in upgradeInfo)
			{
				this._upgradeLevels.Add(keyValuePair.Key, 0);
				this._upgradeMaxLevels.Add(keyValuePair.Key, keyValuePair.Value);
			}
		}

		/// <summary>
		/// Leaves both dictionaries empty. Clone fills them afterwards.
		/// </summary>
		public UpgradesLevels()
		{
		}

		public event Action<String, Int32, Int32> Changed;

		public Int32 this[String partName]
		{
			get
			{
				return this._upgradeLevels[partName];
			}
			set
			{
				// An unknown part name throws KeyNotFoundException. The value is clamped to the
				// range 0 to max: with max 3 and level 2, setting 5 stores 3. Changed fires only
				// when the stored value actually changes.
				Int32 oldLevel = this._upgradeLevels[partName];
				Int32 newLevel = Mathf.Clamp(value, 0, this._upgradeMaxLevels[partName]);
				if (oldLevel == newLevel)
				{
					return;
				}
				this._upgradeLevels[partName] = newLevel;
				if (this.Changed != null)
				{
					this.Changed(partName, oldLevel, newLevel);
				}
			}
		}

		public Boolean IsAllMaxedOut
		{
			get
			{
				// An empty store counts as all maxed out.
				foreach (KeyValuePair<String, Int32> keyValuePair in this._upgradeLevels)
				{
					if (this._upgradeLevels[keyValuePair.Key] < this._upgradeMaxLevels[keyValuePair.Key])
					{
						return false;
					}
				}
				return true;
			}
		}

		public Int32 Total
		{
			get
			{
				return this._upgradeLevels.Values.Sum();
			}
		}

		public Boolean CanUpgrade(String name, Int32 amount)
		{
			Int32 exceeded;
			return this.CanUpgrade(name, amount, out exceeded);
		}

		public Boolean CanUpgrade(String name, Int32 amount, out Int32 exceeded)
		{
			// With level 2, amount 3 and max 4, exceeded is 1 and the result is false. A zero or
			// negative amount that stays within the max gives exceeded 0, so the result is true.
			exceeded = Mathf.Max(this._upgradeLevels[name] + amount - this._upgradeMaxLevels[name], 0);
			return exceeded == 0;
		}

		public Boolean CanUpgradeTo(String name, Int32 level)
		{
			// Compares only against the maximum, ignoring the current level, and has no lower
			// bound.
			return level <= this._upgradeMaxLevels[name];
		}

		public IUpgrades Clone()
		{
			// Copies both dictionaries, so changes to the clone do not affect the original.
			// Changed listeners are not copied.
			return new UpgradesLevels
			{
				_upgradeLevels = new Dictionary<String, Int32>(this._upgradeLevels),
				_upgradeMaxLevels = new Dictionary<String, Int32>(this._upgradeMaxLevels)
			};
		}

		public IEnumerator<KeyValuePair<String, Int32>> GetEnumerator()
		{
			return this._upgradeLevels.GetEnumerator();
		}

		public Int32 GetMaxLevel(String name)
		{
			return this._upgradeMaxLevels[name];
		}

		public Boolean IsMaxedOut(String name)
		{
			return this._upgradeLevels[name] >= this._upgradeMaxLevels[name];
		}

		public void Load(SaveValue saveValue, SaveDocument document)
		{
			// A save value that is not a SaveObject is ignored. Each saved key is clamped and
			// written straight to the dictionary, so Changed does not fire. A saved key that is
			// missing from the max levels throws. Parts absent from the save keep their current
			// level.
			SaveObject saveObject = saveValue as SaveObject;
			if (saveObject == null)
				return;
			foreach (KeyValuePair<String, SaveValue> pair in saveObject)
			{
				String key = pair.Key;
				_upgradeLevels[key] = Mathf.Clamp((Int32)pair.Value, 0, _upgradeMaxLevels[key]);
			}
		}

		public SaveValue Save(SaveDocument document)
		{
			// Only current levels are saved. Maximum levels always come from construction.
			SaveObject saveObject = new SaveObject();
			foreach (KeyValuePair<String, Int32> upgradeLevel in this._upgradeLevels)
				saveObject[upgradeLevel.Key] = upgradeLevel.Value;
			return saveObject;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}
}
