/*
 * Describes one purchasable weapon as serialized data: base stat params, a list of upgradable
 * parts, store prices, a tier bound, and firing and spread settings. Prices are computed in this
 * order: the store value, then the cost multiplier, then the currency-type and tier locks, then
 * the current discount. Soft prices are rounded with CeilingToSix and hard prices with a plain
 * ceiling. Per-part upgrade levels live in an UpgradesLevels object that is built lazily or on
 * enable, dropped on disable, and saved or loaded under SaveTag.UpgradeLevels. Current stats are
 * rebuilt on each request by cloning the base params and applying every part at its level, and
 * BestUpgradeComparer reuses that to rank the next part to upgrade.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TelneDor.App.Localization;
using TelneDor.Core;
using TelneDor.Services;
using TelneDor.Util;
using TelneDor.Util.BigNumerFormatting;
using static TelneDor.Util.Utils;
using Store;
using UnityEngine;
using UnityEngine.Purchasing;

namespace WeaponDatas
{
	[System.Serializable]
	public class WeaponData : ItemData, IEnumerable<IBuyable>, IBuyable, IDiscountableBuyable, LongItemData.IUpgradable
	{
		public enum WeaponCurrencyType
		{
			SoftWeapon,
			HardWeapon,
			SoftHardWeapon,
			None
		}
		
		/// <summary>
		/// Either one number such as "3" or a dash-separated range such as "2-4"; TierRange parses
		/// it.
		/// </summary>
		[SerializeField]
		public string _tier = "1";
		[SerializeField]
		private Params _baseParams;
		[SerializeField]
		private List<UpgradablePart> _partsUpgrades;
		[SerializeField]
		private Category _catagory;
		[SerializeField]
		private BuyableInfo _storeInfo;
		[SerializeField]
		private string _limitedAvailabilityKey;
		[SerializeField]
		private bool _isSpecial;
		[ObjectPicker]
		[SerializeField]
		private string _prefabName;
		[ObjectPicker]
		[SerializeField]
		private string _prefabStoreName;
		[ObjectPicker]
		[SerializeField]
		private string _additionalPrefabStoreName;
		[SerializeField]
		private bool _automaticFire;
		[SerializeField]
		private bool _focusable;
		[SerializeField]
		private bool _allowHipShot;
		[TexturePicker]
		[SerializeField]
		private string _thumbnailName;
		[SerializeField]
		private WeaponCurrencyType _currencyType = WeaponCurrencyType.HardWeapon;
		[SerializeField]
		private AnimationCurve _spreadCurve;
		[SerializeField]
		private AnimationCurve _spreadDamageFallOff;
		[SerializeField]
		private AnimationCurve _damageOverDistance;
		[SerializeField]
		private Range _spreadMaxHits;
		[SerializeField]
		private float _spreadRecoverSpeed;
		[SerializeField]
		private float _spreadSensivity = 1f;
		[SerializeField]
		private bool _showLimitedLabel;
		[SerializeField]
		private bool _disableKillCam;
		[SerializeField]
		private string _additionalStoreInfo;
		[SerializeField]
		private string _bonusGroupString;
		[SerializeField]
		private float _overrideDiscountShown;
		/// <summary>
		/// Scales both store prices, but only while App.UseNewWeaponCost is on; otherwise
		/// CostMultiplier reports 1.
		/// </summary>
		[SerializeField]
		private float _ABTestCostMultiplier = 1;

		private bool _forceAvailable;

		public WeaponData ()
		{
		}

		public event Action BuyApplyChanged;
		public event Action OnAvailabilityChanged;

		public bool IsSpecial
		{
			get
			{
				return _isSpecial;
			}
		}

		public bool Available
		{
			get
			{
				return true;
			}
		}

		public List<UpgradablePart> UpgradableParts { get { return _partsUpgrades; } set { _partsUpgrades = value; } }

		public override long LongMaxQuantity
		{
			get
			{
				return 1;
			}
		}

		/// <summary>
		/// True as soon as any step of any part has a non-zero delivery time; the loop stops at the
		/// first match.
		/// </summary>
		public bool HasAnyUpgradeWithDeliveryTime
		{
			get
			{
				foreach (UpgradablePart p in PartsUpgradesABSelector)
					if (p.Upgrades.Any(i => i.DeliveryTime != TimeSpan.Zero))
						return true;
				
				return false;
         }
      }

		public GameObject PrefabStore
		{
			get
			{
				// Loads on every access; Resources.Load returns null when no resource has that
				// name.
				return Resources.Load<GameObject>(_prefabStoreName);
			}
		}

		public GameObject Prefab
		{
			get
			{
				return Resources.Load<GameObject>(_prefabName);
			}
		}

		public GameObject AdditionalPrefabStore
		{
			get
			{
				// An unset name means there is no extra store model, so null comes back without a
				// load attempt.
				if (string.IsNullOrEmpty(_additionalPrefabStoreName))
				{
					return null;
				}
				return Resources.Load<GameObject>(_additionalPrefabStoreName);
			}
		}

		public Category WeaponCatagoryText
		{
			get
			{
				return _catagory;
			}
		}

		public WeaponHardCurrencyOverride HardConfig
		{
			get
			{
				// Falls back to the shared Default instance when remote config has no value under
				// this key.
				return RemoteConfig.Get<WeaponHardCurrencyOverride>("WeaponHardCurrencyOverride", null) ?? WeaponHardCurrencyOverride.Default;
			}
		}

		public WeaponCurrencyType CurrencyType
		{
			get
			{
				// A stored None becomes HardWeapon only when this UniqueId is in the override's
				// keys; any other stored value is returned unchanged, listed or not.
				if (HardConfig.AvailableKeys.Contains(UniqueId))
					if (_currencyType == WeaponCurrencyType.None) return WeaponCurrencyType.HardWeapon;
				return _currencyType;
         }
      }
		
		public List<UpgradablePart> PartsUpgradesABSelector
		{
			get
			{
				return _partsUpgrades;
			}
		}

		public Params BaseParamsABSelector
		{
			get
			{
				return _baseParams;
			}
		}
		
		public string Tier { get { return _tier; } }

		public List<int> TierRange
		{
			get
			{
				// Each dash-separated piece is parsed, and a piece that isn't an integer becomes
				// 0; the result is sorted ascending. Example: "4-2" gives [2, 4], so MinTier is 2
				// and MaxTier is 4. Split yields at least one piece for a non-null tier, so First
				// and Last have an element.
				return Tier.Split('-').ToList().Select(t =>
				{
					int tier;
					return !int.TryParse(t, out tier) ? 0 : tier;
				}).OrderBy(i => i).ToList();
			}
		}

		public int MinTier
		{
			get
			{
				return TierRange.First();
			}
		}
		public int MaxTier { get { return TierRange.Last(); } }

		public bool IsReady
		{
			get
			{
				return true;
			}
		}

		public ProductCatalogItem IapId
		{
			get
			{
				return _storeInfo.IapId;
			}
		}
		

		public IEnumerable<ProductCatalogItem> AllIapIds
		{
			get
			{
				// Yields only the single store product id.
				yield return IapId;
			}
		}

		public long? SoftCurrencyCost
		{
			get
			{
				// The discount is applied last, after the multiplier and lock checks; the result
				// is null when there is no soft price or soft purchase is locked.
				return DiscountedCeilingToSixValue(IntegralSoftCurrencyCost);
			}
		}
		

		public int? HardCurrencyCost
		{
			get
			{
				// The hard price is rounded up with Math.Ceiling, not CeilingToSix. Example: cost
				// 50 with Discount 0.25 gives ceil(37.5) = 38.
				long? discountedValue = DiscountedValue(integralHardCurrencyCost);
				
				if (discountedValue == null)
				{
					return null;
				} else
					return (int)discountedValue.Value;
			}
		}

		public bool IsSoftCurrencyPurchaseLocked
		{
			get
			{
				// Locks soft purchase only for soft-capable weapons, while the app limits superior
				// tiers to hard currency, and while the player's progress tier is below MinTier.
				bool lockedByTier = CurrencyType == WeaponCurrencyType.SoftWeapon || CurrencyType == WeaponCurrencyType.SoftHardWeapon;
				return lockedByTier && App.SuperiorTierWeaponsOnlyBuyableWithHard && !IsTierUsabe;
			}
		}
	
		public TimeSpan DeliveryTime
		{
			get
			{
				return _storeInfo.DeliveryTime;
			}
		}

		
		public int? SkipDeliveryCost
		{
			get
			{
				return _storeInfo.SkipDeliveryCost;
			}
		}

		public long? IntegralSoftCurrencyCost
		{
			get
			{
				// The lock check comes first, so a locked weapon shows no soft price;
				// IntegralSoftCurrencyCostValueEvenIfLocked skips this check. Example: price 1000
				// with multiplier 1.5 gives 1500 before the discount, and the cast drops any
				// fraction.
				if (!_storeInfo.SoftCurrencyCost.HasValue || IsSoftCurrencyPurchaseLocked)
				{
					return null;
				}
				return (long)(_storeInfo.SoftCurrencyCost.Value * (double)CostMultiplier);
			}
		}
		
		public float CostMultiplier
		{
			get
			{
				return App.UseNewWeaponCost ? _ABTestCostMultiplier : 1;
			}
			// Writes the serialized multiplier even while the getter ignores it because
			// UseNewWeaponCost is off.
			set
			{
				_ABTestCostMultiplier = value;
			}
		}

		public int? integralHardCurrencyCost
		{
			get
			{
				// Both checks drop the hard price for SoftWeapon. With the superior-tier rule on,
				// a SoftWeapon keeps a hard price only while the player is below MinTier; with the
				// rule off, it never has one. SoftHardWeapon, HardWeapon and None keep their
				// price.
				if (App.SuperiorTierWeaponsOnlyBuyableWithHard && CurrencyType == WeaponCurrencyType.SoftWeapon && IsTierUsabe)
				{
					return null;
				}
				if (CurrencyType == WeaponCurrencyType.SoftWeapon && !App.SuperiorTierWeaponsOnlyBuyableWithHard)
				{
					return null;
				}

				// The cost is multiplied in float and then truncated to int. Example: 99 with
				// multiplier 1.1 gives (int)108.9 = 108.
				return _storeInfo.HardCurrencyCost == null ? (int?)null : (int)(_storeInfo.HardCurrencyCost.Value * CostMultiplier);
			}
		}

		/// <summary>
		/// The rounding rule lives in the CeilingToSix extension; here it is reached only through
		/// DiscountedCeilingToSixValue, for soft prices.
		/// </summary>
		private long CeilingToSix(double value)
		{
			return value.CeilingToSix();
		}
		
		private DateTime _discountExpireDate;
		
		public DateTime DiscountExpireDate
		{
			get
			{
				return _discountExpireDate;
			}
			set
			{
				_discountExpireDate = value;
			}
		}
		
		private float _discount;
		
		public float Discount
		{
			get
			{
				return _discount;
			}
			set
			{
				// Returning early on an equal value means BuyApplyChanged fires only on a real
				// change.
				if (_discount == value)
				{
					return;
				}
				_discount = value;
				// Clearing the discount also resets the expiry to tick 0, which is
				// DateTime.MinValue.
				if (_discount == 0f)
				{
					DiscountExpireDate = new DateTime(0L);
				}
				if (BuyApplyChanged != null)
				{
					BuyApplyChanged();
				}
			}
		}
		

		private long? DiscountedCeilingToSixValue(long? val)
		{
			if (val == null)
			{
				return null;
			}
			// Discount is a fraction, so 0.2 means 20% off. Example: 1500 with 0.2 passes 1200 to
			// CeilingToSix. The product is computed in float.
			return CeilingToSix(val.Value * (1f - Discount));
		}

		private long? DiscountedValue(long? Value)
		{
			if (Value == null)
			{
				return null;
			}
			return (long)Math.Ceiling(Value.Value * (1f - Discount));
		}
		

		public float OverrideShownDiscount
		{
			get
			{
				return _overrideDiscountShown;
			}
		}

		public bool AutomaticFire
		{
			get
			{
				return _automaticFire;
			}
		}

		public bool Focusable
		{
			get
			{
				return _focusable;
			}
		}

		public bool AllowedHipShot
		{
			get
			{
				return _allowHipShot;
			}
		}

		public void MaximizeUpgrades()
		{
			// Skips every part whose name contains "Silencer"; the others are set to their full
			// step count.
			foreach (UpgradablePart part in PartsUpgradesABSelector.Where(p => !p.PartName.Contains("Silencer")))
			{
				Upgrades[part.PartName] = part.Upgrades.Count;
			}
		}
		
		public long? SoftCurrencyCostEvenIfLocked
		{
			get
			{
				return DiscountedCeilingToSixValue(IntegralSoftCurrencyCostValueEvenIfLocked);
			}
		}

		public long? IntegralSoftCurrencyCostValueEvenIfLocked
		{
			get
			{
				return _storeInfo.SoftCurrencyCost.HasValue ? (long)(_storeInfo.SoftCurrencyCost.Value * (double)CostMultiplier) : (long?)null;
			}
		}

		private UpgradesLevels _upgradeLevels;

		public LongItemData.IUpgrades Upgrades
		{
			get
			{
				// Built on first access, so a read before OnEnable still sees one level entry per
				// part.
				if (_upgradeLevels == null) _upgradeLevels = CreateUpgradeLevels();
				return _upgradeLevels;
			}
			set
			{
				// Anything other than UpgradesLevels becomes null here. The getter then rebuilds
				// the levels, all at 0.
				_upgradeLevels = value as UpgradesLevels;
			}
		}

		private UpgradesLevels CreateUpgradeLevels()
		{
			// Each part's upgrade count is its cap; every part starts at level 0. Two parts with
			// the same PartName make Dictionary.Add throw ArgumentException.
			Dictionary<string, int> levels = new Dictionary<string, int>();
			foreach (UpgradablePart part in PartsUpgradesABSelector)
				levels.Add(part.PartName, part.Upgrades.Count);
			return new UpgradesLevels(levels);
		}

		public bool LockedByTier
		{
			get
			{
				return App.BlockBuyWeaponTiers && !IsTierUsabe;
			}
		}

		public bool IsTierUsabe
		{
			get
			{
				// Example: tier "3-5" is usable at progress tier 3 or higher and not at 2.
				return MinTier <= App.User.CurrentProgressTier;
			}
		}
		
		public IParams MaxParams
		{
			get
			{
				// Cloning keeps the serialized base params untouched; each part is then applied at
				// its full step count, in list order.
				Params result = BaseParamsABSelector.Clone();
				foreach (UpgradablePart part in PartsUpgradesABSelector)
					part.ComputeUpgrades(ref result, part.Upgrades.Count);
				return result;
			}
		}

		public IParams UpgradeParams
		{
			get 
			{
				Params baseParams = BaseParamsABSelector.Clone();
				// Applies each part at its current level; a level key with no matching part is
				// skipped inside ComputeUpgradeForPart.
				foreach (var upg in Upgrades)
					ComputeUpgradeForPart(ref baseParams, upg.Key, upg.Value);
				return baseParams;
			}
		}

      public IParams UpgradeParams2
      {
         get
         {
            return BaseParamsABSelector.Clone();
         }
      }

		public IParams UpgradedParamsMods
		{
			get
			{
				return UpgradeParams;
			}
		}
		
		/// <summary>
		/// The stats BestUpgradeComparer checks, in this order.
		/// </summary>
		public static readonly List<Param> ParamsTypesToCompare = new List<Param>(){Param.Damage,Param.Range,Param.Stability,Param.MaxZoom,Param.ClipSize,Param.ReloadTime};

		public bool BlockedUseByTier
		{
			get
			{
				// The tier block applies only on a progress level that has a region, with buy- or
				// use-tier blocking on, and while the tier isn't usable yet.
				return App.SelectedLevel.Region != null && App.SelectedLevel.IsProgressLevel && (App.BlockBuyWeaponTiers || App.BlockUseWeaponTiers) && !IsTierUsabe;
			}
		}

		public int TotalUpgrades
		{
			get
			{
				// The cast holds because the setter stores only UpgradesLevels and the getter
				// builds one when the field is null.
				return  ((UpgradesLevels)Upgrades).Total;
			}
		}

		public bool LimitAvailability 
		{
			get
			{
				return !string.IsNullOrEmpty(_limitedAvailabilityKey);
			}
		}

		/// <summary>
		/// Sorts parts for the next single upgrade step, best first; a negative Compare puts x
		/// ahead. With a target set of params, it ranks first by how many stats newly meet the
		/// target, then by how many unmet target stats the step changes. After that it prefers the
		/// part already upgraded further, then the part whose step changes more stats overall.
		/// </summary>
		public class BestUpgradeComparer : IComparer<UpgradablePart>
		{
			private WeaponData _owner;
			private IParams _currentParams;
			private IParams _forParams;

			public BestUpgradeComparer(WeaponData owner, IParams forParams)
			{
				_owner = owner;
				// Current stats are captured once, so level changes made after construction aren't
				// seen by this comparer.
				_currentParams = owner.UpgradeParams;
				_forParams = forParams;
			}

			private int NumParamsIsEnough(IParams newParams)
			{
				int numEnough = 0;
				foreach (Param paramType in WeaponData.ParamsTypesToCompare)
				{
					var currentVal = _currentParams.GetParamValue(paramType);
					var newVal = newParams.GetParamValue(paramType);
					var forVal = _forParams.GetParamValue(paramType);
					// Counts a stat only when it fails the target now and passes after the step.
					if (!WeaponData.ParamIsEnough(paramType, currentVal, forVal)
						&& WeaponData.ParamIsEnough(paramType, newVal, forVal))
						numEnough++;
				}
				return numEnough;
			}

			private int NumParamsTowardsFor(IParams newParams)
			{
				int towards = 0;
				foreach (Param paramType in WeaponData.ParamsTypesToCompare)
				{
					var forVal = _forParams.GetParamValue(paramType);
					// Skips a stat whose target sits at its default (0, or float.MaxValue for
					// reload time), treating it as having no requirement.
					if (WeaponData.ParamIsDefault(paramType, forVal)) continue;
					var val1 = _currentParams.GetParamValue(paramType) as IComparable;
					var val2 = newParams.GetParamValue(paramType);
					// Counts a change in either direction, not only an improvement.
					if (!WeaponData.ParamIsEnough(paramType, val1, forVal)
						&& val1.CompareTo(val2) != 0)
						towards++;
				}
				return towards;
			}

			public int Compare(UpgradablePart x, UpgradablePart y)
			{
				// Each candidate is judged by the full params with only that part raised by one
				// step.
				IParams xParams = _owner.GetUpgradeParamsForPart(x.PartName, 1);
				IParams yParams = _owner.GetUpgradeParamsForPart(y.PartName, 1);

				if (_forParams != null)
				{
					int xNumEnough = NumParamsIsEnough(xParams);
					int yNumEnough = NumParamsIsEnough(yParams);
					if (xNumEnough < yNumEnough)
						return 1;
					if (xNumEnough > yNumEnough)
						return -1;

					int xTowards = NumParamsTowardsFor(xParams);
					int yTowards = NumParamsTowardsFor(yParams);
					if (xTowards < yTowards)
						return 1;
					if (xTowards > yTowards)
						return -1;
				}

				// The tie-break favors the part with more upgrades already applied.
				int xUpgradesNum = _owner.Upgrades[x.PartName];
				int yUpgradesNum = _owner.Upgrades[y.PartName];
				if (xUpgradesNum < yUpgradesNum)
					return 1;
				if (xUpgradesNum > yUpgradesNum)
					return -1;

				int xParamsTowards = NumParamsUpgraded(xParams);
				int yParamsTowards = NumParamsUpgraded(yParams);
				if (xParamsTowards < yParamsTowards)
					return 1;
				if (xParamsTowards > yParamsTowards)
					return -1;
				return 0;
			}

			private int NumParamsUpgraded(IParams newParams)
			{
				int numUpgraded = 0;
				foreach (Param paramType in WeaponData.ParamsTypesToCompare)
				{
					var val1 = _currentParams.GetParamValue(paramType) as IComparable;
					var val2 = newParams.GetParamValue(paramType);
					if (val1.CompareTo(val2) != 0)
						numUpgraded ++;
				}
				return numUpgraded;
			}
		}

		private void ComputeUpgradeForPart(ref Params baseParams, string partName, int numUpgrade)
		{
			// An unknown part name leaves the params unchanged.
			var part = GetPartUpgrade(partName);
			if (part == null) return;
			part.ComputeUpgrades(ref baseParams, numUpgrade);
		}

		public UpgradablePart GetPartUpgrade(string partName)
		{
			return PartsUpgradesABSelector.Find(p => p.PartName == partName);
		}

		public IEnumerator<IBuyable> GetEnumerator()
		{
			// Enumerating a weapon yields its parts as IBuyable.
			foreach (IBuyable upgradableProperty in PartsUpgradesABSelector)
			{
				yield return upgradableProperty;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public virtual void BuyApply(int quantity)
		{
			Amount += quantity;
		}
		
		public virtual bool CanBuyApply(int quantity)
		{
			return CanAdd(quantity);
		}
		
		public override void OnAmountChanged(int oldAmount, int newAmount)
		{
			base.OnAmountChanged(oldAmount, newAmount);
			// The first purchase, from 0 to 1, resets every part before listeners are told.
			if (oldAmount == 0 && newAmount == 1)
			{
				ResetParts();
			}
			if (BuyApplyChanged != null)
			{
				BuyApplyChanged();
			}
		}

		public override string ToString()
		{
			return string.Format("{0} ({1})", Name, GetType().FullName);
		}

		public class WeaponHardCurrencyOverride
		{
			public static readonly WeaponHardCurrencyOverride Default = new WeaponHardCurrencyOverride();
			public List<string> AvailableKeys = new List<string>(){string.Empty};
		}

		protected class WeaponAvailabilityConfig
		{
			public static readonly WeaponAvailabilityConfig Default = new WeaponAvailabilityConfig();
			public List<string> AvailableKeys = new List<string>(){string.Empty};
		}

		public enum SaveTag
		{
			UpgradeLevels,
		}

		public virtual void ResetParts()
		{
			foreach (UpgradablePart upgradableProperty in PartsUpgradesABSelector)
			{
				upgradableProperty.ResetPart();
			}
		}

		public UpgradablePart GetBestPartUpgrade(IParams forParams)
		{
			// OrderBy is a stable sort, so parts that compare equal keep their list order. The
			// first part not named exactly "Silencer" wins, or null if there is none.
			var orderedParts = PartsUpgradesABSelector.OrderBy(p => p, new BestUpgradeComparer(this, forParams));
			return orderedParts.FirstOrDefault(p => !p.PartName.Equals("Silencer"));
		}
	
		public static bool ParamLessIsBetter(Param type)
		{
			return type == Param.ReloadTime;
		}

		public static bool ParamIsEnough(Param paramType, IComparable current, object other)
		{
			// Reload time counts as enough only when strictly below the target; other stats count
			// at or above it. Example: damage 30 against a target of 30 is enough, but reload 1.5
			// against 1.5 is not.
			if (ParamLessIsBetter(paramType))
				return current.CompareTo(other) < 0;
			return current.CompareTo(other) >= 0;
		}

		public static bool ParamIsEnough(Param paramType, object current, object other)
		{
			var currentComparable = current as IComparable;
			if (current == null) throw new ArgumentException("Current object must implement IComarable");
			return ParamIsEnough(paramType, currentComparable, other);
		}

		public static bool ParamIsDefault(Param current, object paramValue) 
		{
			var comparable = paramValue as IComparable;
			// Throws ArgumentException when the value doesn't implement IComparable.
			if (comparable == null) throw new ArgumentException("paramValue object must implement IComparable");
			return ParamIsDefault(current, comparable);
		}

		public static bool ParamIsDefault(Param paramType, IComparable comparable) 
		{
			// CompareTo needs a value of the same boxed type, so the default's type follows the
			// stat: float for most and int for ClipSize. Unlisted params get null.
			var defaultValue = GetParamDefaultValue(paramType);
			return comparable.CompareTo(defaultValue) == 0;
		}

		public static object GetParamDefaultValue(Param p)
		{
			switch (p)
			{
				case Param.Range:
				case Param.Damage:
				case Param.Stability:
				case Param.NormalizedStability:
				case Param.MaxZoom:
					return (float)0;
				case Param.ClipSize:
					return (int)0;
				case Param.ReloadTime:
					return float.MaxValue;
			}
			return null;
		}

		public IParams GetUpgradeParamsForPart(string partName, int numUpgrade)
		{
			// Works like UpgradeParams, except the named part gets numUpgrade extra steps; a name
			// missing from Upgrades gets none.
			Params baseParams = BaseParamsABSelector.Clone();	
			foreach (var upg in Upgrades)
			{				
				if (upg.Key == partName)
				{
					ComputeUpgradeForPart(ref baseParams, partName, upg.Value + numUpgrade);
				} else
				{
					ComputeUpgradeForPart(ref baseParams, upg.Key, upg.Value);
				}
			}
			return baseParams;
		}
		
		protected override void OnEnable()
		{
			base.OnEnable();
			// Gives the base params and then each part a reference to this weapon; the levels are
			// built here if they are still missing.
			_baseParams.OnEnable(this);
			if (_upgradeLevels == null) _upgradeLevels = CreateUpgradeLevels();
			foreach (UpgradablePart upgradableProperty in _partsUpgrades)
			{
				upgradableProperty.OnEnable(this);
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			if (_partsUpgrades != null)
			{
				foreach (UpgradablePart upgradableProperty in _partsUpgrades)
				{
					upgradableProperty.OnDisable();
				}
			}
			// Clears the levels, listeners, discount and force flag, so the next enable starts
			// from defaults.
			_upgradeLevels = null;
			BuyApplyChanged = null;
			_discount = 0;
			_forceAvailable = false;
		}


		public bool HasTierRange
		{
			get
			{
				// True only when Tier names two different numbers, such as "2-4"; "3" or "3-3"
				// gives false.
				return !(MaxTier == MinTier);
			}
		}

		protected override void SaveTo(SaveObject saveObject, SaveDocument documet)
		{
			base.SaveTo(saveObject, documet);
			// Nothing is written when the levels were never built.
			if (_upgradeLevels != null)
			{
				saveObject[SaveTag.UpgradeLevels] = _upgradeLevels.Save(documet);
			}
		}

		protected override void LoadFrom(SaveObject saveObject, SaveDocument document)
		{
			base.LoadFrom(saveObject, document);
			// Saved levels are applied only to an existing level object; when the field is null
			// they are ignored.
			if (_upgradeLevels != null)
			{
				_upgradeLevels.Load(saveObject[SaveTag.UpgradeLevels], document);
			}
		}

		public AnimationCurve SpreadCurve 
		{ 
			get 
			{
				if (WeaponCatagoryText == Category.Shotgun)
				{
					return _spreadCurve;
				}
				return _spreadCurve;
			}
		}
		public AnimationCurve DamageFalloffCurve { get { return _spreadDamageFallOff; } }
		public AnimationCurve DamageOverDistanceCurve { get { return _damageOverDistance; } }
		public float SpreadRecoverSpeed { get { return _spreadRecoverSpeed; } }
		public float SpreadSensivity { get { return _spreadSensivity; } }

		public bool DisableKillCam
		{
			get { return _disableKillCam; }
		}
	}

	public class WeaponDataException : Exception
	{
		public WeaponDataException(string message) : base(message)
		{
		}
	}
}
