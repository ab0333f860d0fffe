/*
 * Tests how the app starts, saves and loads, and loads scenes. Each test begins from World.Start,
 * and Restart acts as a fresh launch in the same data folder. Helpers reach hidden members of
 * AppBase<App> by reflection, read the per-user save key, and write saves directly with
 * SaveDocument, so a test can place saves on several paths before the next start loads them.
 * World.Frames advances EngineLoop so that fades, scene loads and the quit sequence can move
 * forward.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Framework;
using TelneDor.Core;
using TelneDor.Util;
using UnityEngine;
using WeaponDatas;
using Xunit;

public class AppTests
{
    /// <summary>
    /// Covers private and internal members, both static and instance, so one flag set reaches
    /// AppBase's hidden fields, properties and methods.
    /// </summary>
    private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
    private static readonly byte[] DefaultKey = new byte[16];

    private static string SavePath => Path.Combine(Application.persistentDataPath, "savegame");

    /// <summary>
    /// Reads the non-public static SaveGameKey. SetUserIdChangesSaveKey shows that its value
    /// changes after SetUserId.
    /// </summary>
    private static byte[] UserKey() => (byte[])typeof(AppBase<App>).GetProperty("SaveGameKey", Hidden).GetValue(null);

    // A new start in the same data folder, with the profile's level cleared so only a load can restore it.
    private static App Restart()
    {
        // The level is lowered before relaunching, so any XPLevel above 1 afterwards can only have
        // come from a loaded save.
        App.User.XPLevel = 1;
        EngineLoop.Reset();
        return Program.LayOutScene();
    }

    /// <summary>
    /// Writes a save holding only a UserProfile with the given level and tier 1, under the given
    /// key, to the folder's savegame file. The test fails here if Save returns false.
    /// </summary>
    private static void Write(string folder, int level, byte[] key)
    {
        SaveDocument document = new SaveDocument();
        document.Root["UserProfile"] = new SaveObject { ["XPLevel"] = level, ["CurrentProgressTier"] = 1 };
        Assert.True(document.Save(Path.Combine(folder, "savegame"), key));
    }

    [Fact]
    public void FirstStartRecordsVersionAndLaterStartsKeepUserId()
    {
        App app = World.Start();
        string userId = app.UserId;
        Assert.NotEmpty(userId);
        // On the first start the build counts as changed, and the recorded previous version is "<
        // 1.0.0".
        Assert.True(app.HasBuildChangedImpl);
        Assert.Equal("< 1.0.0", PlayerPrefs.GetString("PreviousVersion"));
        Assert.Equal(userId, KeychainAccess.GetKeychainString());

        // The second start reads the same preferences and keychain, so the id and previous version
        // carry over and no build change is reported.
        app = Restart();
        Assert.Equal(userId, app.UserId);
        Assert.False(app.HasBuildChangedImpl);
        Assert.Equal("< 1.0.0", app.PreviousVersion);
    }

    // The current path's save is under the user's key; the others are under the default key, which still opens.
    [Fact]
    public void LoadGamePicksHighestLevelAmongFourPaths()
    {
        World.Start();
        Write(Application.persistentDataPath, 4, UserKey());
        Write(FileSystemFinder.InternalDataPath, 3, DefaultKey);
        Write(FileSystemFinder.ExternalDataPath, 7, DefaultKey);
        Write(FileSystemFinder.TraditionalDataPath, 5, DefaultKey);

        // The four saves hold levels 4, 3, 7 and 5. The load keeps 7, from the external path, even
        // though it is under the default key rather than the user's.
        Restart();
        Assert.Equal(7, App.User.XPLevel);
    }

    [Fact]
    public void SaveGameRefusedUntilLoadGame()
    {
        World.Start();
        // Clearing the hidden _loaded flag acts as a session where no load has run. SaveGame must
        // then return false and leave no file behind.
        typeof(AppBase<App>).GetField("_loaded", Hidden).SetValue(null, false);
        Assert.False(App.SaveGame());
        Assert.False(File.Exists(SavePath));

        Restart();
        // The restart runs the load again, which sets the flag and allows saving.
        Assert.True(App.SaveGame());
    }

    [Fact]
    public void SaveUnderUserKeyRestoresWeaponsAndLevel()
    {
        World.Start();
        WeaponData weapon = App.Weapons.First();
        weapon.BuyApply(1);
        weapon.UpgradableParts[0].BuyApply(2);
        App.User.XPLevel = 6;
        Assert.True(App.SaveGame());
        // A save written under the user's key does not open with the default key.
        Assert.Null(SaveDocument.Load(SavePath, DefaultKey));

        Restart();
        // After the restart the weapons are new objects, so the bought weapon is found again by
        // UniqueId.
        weapon = App.Weapons.Single(w => w.UniqueId == weapon.UniqueId);
        Assert.Equal(1, weapon.Amount);
        // Only the first part was bought, with 2 levels, so the other two parts stay at 0.
        Assert.Equal(new[] { 2, 0, 0 }, weapon.Upgrades.Select(part => part.Value));
        Assert.Equal(6, App.User.XPLevel);
    }

    [Fact]
    public void SetUserIdChangesSaveKey()
    {
        World.Start();
        byte[] oldKey = UserKey();
        App.SetUserId(Guid.NewGuid().ToString("N"));
        Assert.True(App.SaveGame());
        Assert.NotNull(SaveDocument.Load(SavePath, UserKey()));
        // Once the id changes, the same file opens only with the new key.
        Assert.Null(SaveDocument.Load(SavePath, oldKey));
    }

    [Fact]
    public void SceneChangeWaitsForExtraLoadingAndAdditiveScene()
    {
        App app = World.Start();
        // Lets the first scene load finish before a second load is started.
        World.Frames(10);
        GameObject indicator = (GameObject)typeof(AppBase<App>).GetField("_loadingIndicator", Hidden).GetValue(app);
        List<float> progress = new List<float>();
        int loaded = 0;
        App.ExtraLoading = true;
        // Calls the private LoadSceneAsync for "Level" with a completion counter, a progress
        // recorder and the remaining positional arguments as shown.
        typeof(AppBase<App>).GetMethod("LoadSceneAsync", Hidden).Invoke(app, new object[] { "Level", (Action)(() => loaded++), (Action<float>)progress.Add, false, true, 0f, true });
        World.Frames(20);
        // While ExtraLoading is set, the completion callback has run once, but the loading
        // indicator stays up and progress never reaches 1.
        Assert.Equal(1, loaded);
        Assert.True(indicator.activeSelf);
        Assert.DoesNotContain(1f, progress);

        App.ExtraLoading = false;
        // Clearing ExtraLoading is not enough: the additive scene started here must also finish
        // before 1 is reported.
        App.LoadSceneAdditiveAsync("Extra");
        World.Frames(1);
        Assert.DoesNotContain(1f, progress);
        World.Frames(10);
        // Each progress step is reported once, in order, and 1 arrives only at the end, when the
        // indicator is hidden.
        Assert.Equal(new[] { 0.3f, 0.6f, 0.9f, 1f }, progress);
        Assert.Equal(1, loaded);
        Assert.False(indicator.activeSelf);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void QuitFadesThenQuitsAndSaves()
    {
        World.Start();
        World.Frames(10);
        App.User.XPLevel = 9;
        // Quit fades first. After 20 frames the fade is still running and the app has not quit.
        // After 20 more frames it has quit, and the save holds the level 9 set just before.
        App.Quit();
        World.Frames(20);
        Assert.False(Application.HasQuit);
        Assert.True(App.ScreenOverlay.IsFading());

        World.Frames(20);
        Assert.True(Application.HasQuit);
        Assert.Equal(9, (int)((SaveObject)SaveDocument.Load(SavePath, UserKey()).Root["UserProfile"])["XPLevel"]);
    }
}
