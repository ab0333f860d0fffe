/*
 * Tests the weapon model: buying a weapon and its part upgrades, prices shaped by discount, remote
 * config, progress tier and hard-currency override keys, upgraded and maximum params computed on
 * copies, clamping and saving of upgrade levels, tier-range parsing, and the hard-price rules for
 * upgrades. Most tests start the app so that App.Weapons is loaded and the remote config and user
 * profile start fresh. Weapon looks a weapon up by Name and fails the test unless exactly one
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelneDor.Core;
using TelneDor.Services;
using WeaponDatas;
using Xunit;

public class WeaponDataTests
{
    private static WeaponData Weapon(string name)
    {
        return App.Weapons.Single(w => w.Name == name);
    }

    [Fact]
    public void BuyingAWeaponOwnsItOnceAndResetsItsParts()
    {
        World.Start();
        WeaponData ardel = Weapon("ArdelR1");
        int changes = 0;
        ardel.BuyApplyChanged += () => changes++;
        // The scope level is raised before the purchase to show that buying resets every part to
        // 0.
        ardel.Upgrades["Scope"] = 2;

        // A weapon can be owned only once, so an amount of 2 is refused, and after one purchase
        // any further buy is refused.
        Assert.False(ardel.CanBuyApply(2));
        Assert.True(ardel.CanBuyApply(1));
        ardel.BuyApply(1);

        Assert.Equal(1, ardel.Amount);
        Assert.Equal(0, ardel.Upgrades["Scope"]);
        Assert.Equal(1, changes);
        Assert.False(ardel.CanBuyApply(1));
    }

    [Fact]
    public void BuyingAPartUpgradeRaisesItsLevelUpToTheCap()
    {
        World.Start();
        WeaponData ardel = Weapon("ArdelR1");
        UpgradablePart scope = ardel.GetPartUpgrade("Scope");
        int changes = 0;
        scope.BuyApplyChanged += () => changes++;
        // Parts cannot be bought until the weapon is owned.
        Assert.False(scope.CanBuyApply(1));
        ardel.BuyApply(1);
        // At level 0 the scope has only a soft price of 500. At level 1 it costs 1500 soft or 10
        // hard, with a 30-minute delivery that costs 5 to skip.
        Assert.Equal(500L, scope.SoftCurrencyCost);
        Assert.Null(scope.HardCurrencyCost);

        scope.BuyApply(1);
        Assert.Equal(1, ardel.Upgrades["Scope"]);
        Assert.Equal(1, changes);
        Assert.Equal(1500L, scope.SoftCurrencyCost);
        Assert.Equal(10, scope.HardCurrencyCost);
        Assert.Equal(TimeSpan.FromMinutes(30), scope.DeliveryTime);
        Assert.Equal(5, scope.SkipDeliveryCost);

        Assert.False(scope.CanBuyApply(3));
        // Buying 5 levels from level 1 stops at the cap of 3, which is why CanBuyApply(3) was
        // false. At the cap there is no price and no delivery time.
        scope.BuyApply(5);
        Assert.Equal(3, ardel.Upgrades["Scope"]);
        Assert.False(scope.CanBuyApply(1));
        Assert.Null(scope.SoftCurrencyCost);
        Assert.Null(scope.HardCurrencyCost);
        Assert.Equal(TimeSpan.Zero, scope.DeliveryTime);
        Assert.Equal(15, ardel.GetPartUpgrade("Silencer").HardCurrencyCost);
    }

    [Fact]
    public void WeaponPricesFollowDiscountMultiplierTierAndOverride()
    {
        World.Start();
        WeaponData ardel = Weapon("ArdelR1");
        WeaponData tovin = Weapon("TovinLR");
        ardel.Discount = 0.25f;
        Assert.Equal(9375L, ardel.SoftCurrencyCost);
        Assert.Equal(30, ardel.HardCurrencyCost);
        Assert.Equal(WeaponData.WeaponCurrencyType.None, ardel.CurrencyType);
        Assert.Equal(60000L, tovin.SoftCurrencyCost);
        Assert.Null(tovin.HardCurrencyCost);
        Assert.False(tovin.LockedByTier);

        // The remote config turns on the new weapon cost, hard-only buying for higher-tier weapons
        // and tier blocking, and lists both weapons as override keys. ArdelR1 becomes a
        // hard-currency weapon. TovinLR stays soft but is locked, because the user's tier 1 is
        // below its range of 2–3.
        RemoteConfig.Apply("{\"App\": {\"UseNewWeaponCost\": true, \"SuperiorTierWeaponsOnlyBuyableWithHard\": true, \"BlockBuyWeaponTiers\": true},"
            + " \"WeaponHardCurrencyOverride\": {\"AvailableKeys\": [\"weapon.ardel_r1\", \"weapon.tovin_lr\"]}}");
        Assert.Equal(WeaponData.WeaponCurrencyType.HardWeapon, ardel.CurrencyType);
        Assert.Equal(WeaponData.WeaponCurrencyType.SoftWeapon, tovin.CurrencyType);
        Assert.True(tovin.IsSoftCurrencyPurchaseLocked);
        Assert.True(tovin.LockedByTier);
        Assert.Null(tovin.SoftCurrencyCost);
        // While the weapon is locked, the visible soft price is null, but the even-if-locked price
        // shows the new cost of 90000 instead of the earlier 60000.
        Assert.Equal(90000L, tovin.SoftCurrencyCostEvenIfLocked);
        tovin.Discount = 0.5f;
        Assert.Equal(113, tovin.HardCurrencyCost);
        Assert.False(tovin.BlockedUseByTier);
        // Use is blocked only once the selected level is a progress level with a region. A plain
        // level is restored afterwards so the tier checks below are not affected.
        App.SelectedLevel = new App.Level { Region = "North", IsProgressLevel = true };
        Assert.True(tovin.BlockedUseByTier);
        App.SelectedLevel = new App.Level();

        App.User.CurrentProgressTier = 2;
        Assert.False(tovin.LockedByTier);
        // At tier 2 the lock lifts, and the half discount gives 90000 × 0.5 = 45000 soft with no
        // hard price.
        Assert.Equal(45000L, tovin.SoftCurrencyCost);
        Assert.Null(tovin.HardCurrencyCost);
    }

    [Fact]
    public void UpgradedAndMaxParamsApplyThePartsOnACopy()
    {
        World.Start();
        WeaponData ardel = Weapon("ArdelR1");
        ardel.Upgrades["Scope"] = 1;
        // UpgradeParams with the scope at 1 raises the level, stability, zoom and range, and
        // switches the scope prefab to its level-1 model. MaxParams applies every part at its cap.
        Params upgraded = (Params)ardel.UpgradeParams;
        Assert.Equal(new object[] { 2, 22f, 6f, 300f }, new object[] { upgraded.Level, upgraded.Stability, upgraded.MaxZoom, upgraded.Range });
        Assert.Equal("ArdelR1Scope1", upgraded.PartPrefabs.Single(p => p.Name == "Scope").PrefabName);

        Params max = (Params)ardel.MaxParams;
        Assert.Equal(new object[] { 8, 27f, 12f, 3, 425f, 51f, true }, new object[] { max.Level, max.Stability, max.MaxZoom, max.ZoomLevels, max.Range, max.Damage, max.Silenced });
        Assert.Equal("ArdelR1Scope3", max.PartPrefabs.Single(p => p.Name == "Scope").PrefabName);
        // The base params keep zoom 4 and the level-0 scope prefab, so both computed param sets
        // were built on copies.
        Assert.Equal(4f, ardel.BaseParamsABSelector.MaxZoom);
        Assert.Equal("ArdelR1Scope0", ardel.BaseParamsABSelector.PartPrefabs.Single(p => p.Name == "Scope").PrefabName);

        Assert.Equal("Scope", ardel.GetBestPartUpgrade(null).PartName);
        // ReloadTime float.MaxValue counts as the default for that param. With a range target of
        // 350, the Barrel is chosen; with no target, the Scope is chosen even after the Silencer
        // is raised.
        Assert.Equal("Barrel", ardel.GetBestPartUpgrade(new Params { Range = 350, ReloadTime = float.MaxValue }).PartName);
        ardel.Upgrades["Silencer"] = 2;
        Assert.Equal("Scope", ardel.GetBestPartUpgrade(null).PartName);

        // An upgrade's data may scale a param as well as add to it.
        UpgradablePart.Upgrade.ScaleBias scaled = new UpgradablePart.Upgrade.ScaleBias();
        UnityEngine.JsonUtility.FromJsonOverwrite("{\"_scale\": 0.5, \"_bias\": -1}", scaled);
        // Here 10 becomes 14, that is 10 plus 10 × 0.5 minus 1.
        Assert.Equal(14f, scaled.Compute(10f));
    }

    [Fact]
    public void UpgradeLevelsSurviveSaveAndLoad()
    {
        World.Reset();
        // Each reset yields new weapon instances, so the saved value is restored into an object
        // that never held those levels.
        WeaponData ardel = UnityEngine.Resources.LoadAll<WeaponData>("Weapons").First();
        ardel.BuyApply(1);
        ardel.Upgrades["Scope"] = 2;
        ardel.Upgrades["Barrel"] = 1;
        SaveValue saved = ardel.Save(new SaveDocument());

        World.Reset();
        WeaponData loaded = UnityEngine.Resources.LoadAll<WeaponData>("Weapons").First();
        Assert.NotSame(ardel, loaded);
        loaded.Load(saved, new SaveDocument());
        Assert.Equal(1, loaded.Amount);
        Assert.Equal(new[] { 2, 1, 0 }, new[] { loaded.Upgrades["Scope"], loaded.Upgrades["Barrel"], loaded.Upgrades["Silencer"] });
    }

    // Levels stay between 0 and the part's cap whether set, checked or loaded.
    [Fact]
    public void UpgradeLevelsAreClampedToTheCap()
    {
        // The caps are 3 for Scope and 2 for Barrel. Setting 7 and then 9 clamps both to 3, so
        // only the first set is a change. Setting Barrel to -4 clamps to its current 0, so no
        // change is raised. That gives 1 change in total.
        UpgradesLevels levels = new UpgradesLevels(new Dictionary<string, int> { { "Scope", 3 }, { "Barrel", 2 } });
        int changes = 0;
        levels.Changed += (part, from, to) => changes++;
        levels["Scope"] = 7;
        levels["Scope"] = 9;
        Assert.Equal(3, levels["Scope"]);
        levels["Barrel"] = -4;
        Assert.Equal(0, levels["Barrel"]);
        Assert.Equal(1, changes);
        int exceeded;
        // Raising Barrel by 5 from 0 would pass its cap of 2 by 3, and that excess is returned
        // through the out parameter.
        Assert.False(levels.CanUpgrade("Barrel", 5, out exceeded));
        Assert.Equal(3, exceeded);
        Assert.True(levels.CanUpgrade("Barrel", 2));

        SaveObject save = new SaveObject();
        save["Barrel"] = 9;
        levels["Scope"] = 1;
        // Scope is absent from the save, so it keeps its current 1. The saved Barrel value of 9
        // loads as 2, and -1 loads as 0.
        levels.Load(save, new SaveDocument());
        Assert.Equal(new[] { 1, 2 }, new[] { levels["Scope"], levels["Barrel"] });
        save["Barrel"] = -1;
        levels.Load(save, new SaveDocument());
        Assert.Equal(0, levels["Barrel"]);
    }

    // ReloadTime is better lower and must beat the target; the others only need to reach it.
    [Fact]
    public void ParamIsEnoughComparesReloadTimeTheOtherWay()
    {
        // ReloadTime fails when equal to the target and passes when lower. Damage and ClipSize
        // pass when equal and fail when below. A null value throws ArgumentException.
        Assert.False(WeaponData.ParamIsEnough(Param.ReloadTime, (object)2f, 2f));
        Assert.True(WeaponData.ParamIsEnough(Param.ReloadTime, (object)1.9f, 2f));
        Assert.True(WeaponData.ParamIsEnough(Param.Damage, (object)50f, 50f));
        Assert.False(WeaponData.ParamIsEnough(Param.ClipSize, (object)4, 5));
        Assert.True(WeaponData.ParamIsDefault(Param.ReloadTime, (object)float.MaxValue));
        Assert.Throws<ArgumentException>(() => WeaponData.ParamIsEnough(Param.Damage, (object)null, 1f));
    }

    [Fact]
    public void TierRangeIsParsedSorted()
    {
        World.Start();
        WeaponData tovin = Weapon("TovinLR");
        // The tier string is parsed into a sorted range on each read. TovinLR has 2–3, "3-1" gives
        // 1 and 3, and an unparsable "x" gives a single 0. ArdelR1 has no range.
        Assert.Equal(new[] { 2, 3 }, tovin.TierRange);
        Assert.True(tovin.HasTierRange);
        Assert.False(Weapon("ArdelR1").HasTierRange);
        tovin._tier = "3-1";
        Assert.Equal(new[] { 1, 3 }, new[] { tovin.MinTier, tovin.MaxTier });
        tovin._tier = "x";
        Assert.Equal(new[] { 0 }, tovin.TierRange);
    }

    // An upgrade has a hard price with a delivery time, a weapon tier range, or the top-tier
    // condition; the Silencer's price skips both the rules and the multiplier.
    [Fact]
    public void UpgradeHardCostRules()
    {
        World.Start();
        WeaponData ardel = Weapon("ArdelR1");
        UpgradablePart scope = ardel.GetPartUpgrade("Scope");
        ardel.Upgrades["Scope"] = 2;
        App.User.CurrentProgressTier = 2;
        // With the flag off, the scope at level 2 has no hard price, while TovinLR's scope has
        // one, 20, through its tier range.
        Assert.Null(scope.HardCurrencyCost);
        Assert.Equal(20, Weapon("TovinLR").GetPartUpgrade("Scope").HardCurrencyCost);

        RemoteConfig.Apply("{\"App\": {\"BuyUpgradesWithHardCurrencyEnabled\": true, \"WeaponUpgradeCostMultiplier\": 0.5}}");
        // With hard-currency upgrades enabled and a 0.5 multiplier, the scope costs 12. The
        // Silencer stays at 15, and the Barrel has no hard price. Dropping to tier 1 removes the
        // scope's price, so here that price rests on the user's tier.
        Assert.Equal(12, scope.HardCurrencyCost);
        Assert.Equal(15, ardel.GetPartUpgrade("Silencer").HardCurrencyCost);
        Assert.Null(ardel.GetPartUpgrade("Barrel").HardCurrencyCost);
        App.User.CurrentProgressTier = 1;
        Assert.Null(scope.HardCurrencyCost);

        RemoteConfig.Apply("{\"App\": {\"WeaponUpgradeCostMultiplier\": 0.01}}");
        ardel.Upgrades["Scope"] = 1;
        // At level 1 the scope's base hard price of 10, scaled by 0.01, comes out as 1 rather than
        // 0.
        Assert.Equal(1, scope.HardCurrencyCost);
    }
}
