/*
 * Checks how the Quality component picks a graphics level from a stored player choice, remote
 * device rules, GPU name, device model and platform, and how it reapplies settings when the level
 * or the remote config changes. It then checks AppRater's rules for asking, its popup, and where a
 * rating sends the player. LayOut resets the world and runs a setup action before the scene is
 * laid out, so Quality sees the faked device values when it starts. It returns the Quality found
 * in the scene; Choose returns the level that results.
 */
using System;
using System.Linq;
using TelneDor.Menu;
using TelneDor.Misc;
using TelneDor.Services;
using UnityEngine;
using Xunit;

public class QualityAndRaterTests
{
    /// <summary>
    /// Two remote rules: one matches a graphics card name and gives level 1, the other matches a
    /// device model and gives level 2.
    /// </summary>
    private const string Rules = "{\"Quality\": {\"DeviceConfigs\": [{\"GraphicsCard\": \"Mali\", \"LevelNumber\": 1}, {\"Device\": \"SM-G9\", \"LevelNumber\": 2}]}}";

    private static Quality LayOut(Action setup)
    {
        World.Reset();
        setup();
        Program.LayOutScene();
        return UnityEngine.Object.FindObjectOfType<Quality>();
    }

    private static int Choose(Action setup)
    {
        LayOut(setup);
        return QualitySettings.GetQualityLevel();
    }

    [Fact]
    public void QualityChoosesItsLevel()
    {
        // With no setup, the defaults are level 4, 24 wall effects and a 60 fps target.
        Assert.Equal(24, LayOut(() => { }).MaxWallFx);
        Assert.Equal(4, QualitySettings.GetQualityLevel());
        Assert.Equal(60, Application.targetFrameRate);
        // A stored QualityOptions of 5 wins over a remote device rule that matches.
        Assert.Equal(5, Choose(() =>
        {
            PlayerPrefs.SetInt("QualityOptions", 5);
            RemoteConfig.Apply(Rules);
            SystemInfo.deviceModel = "samsung SM-G930F";
        }));
        // When both the GPU rule and the device rule match, the device rule's level 2 is chosen.
        Assert.Equal(2, Choose(() =>
        {
            RemoteConfig.Apply(Rules);
            SystemInfo.deviceModel = "samsung SM-G930F";
            SystemInfo.graphicsDeviceName = "Mali-T880 MP12";
        }));
        // Only the GPU rule matches here, so its level 1 applies.
        Assert.Equal(1, Choose(() =>
        {
            RemoteConfig.Apply(Rules);
            SystemInfo.graphicsDeviceName = "Mali-T880 MP12";
        }));
        // These three cases have no remote rules, so the levels come from Android-only defaults:
        // the GPU alone gives 2, another GPU with an older device model gives 1, and that device
        // model alone gives 3.
        Assert.Equal(2, Choose(() =>
        {
            Application.platform = RuntimePlatform.Android;
            SystemInfo.graphicsDeviceName = "Mali-T880 MP12";
        }));
        Assert.Equal(1, Choose(() =>
        {
            Application.platform = RuntimePlatform.Android;
            SystemInfo.graphicsDeviceName = "Adreno 540";
            SystemInfo.deviceModel = "samsung SM-G900F";
        }));
        Assert.Equal(3, Choose(() =>
        {
            Application.platform = RuntimePlatform.Android;
            SystemInfo.deviceModel = "samsung SM-G900F";
        }));
    }

    [Fact]
    public void QualityReappliesOnLevelChangeAndRemoteConfig()
    {
        Quality quality = LayOut(() => { });
        int changes = 0;
        quality.LevelChanged += () => changes++;
        // Setting the level through QualitySettings raises LevelChanged once on the next frame and
        // applies level 0: kill-cam effects off and 4 wall effects.
        QualitySettings.SetQualityLevel(0);
        World.Frames(1);
        Assert.Equal(1, changes);
        Assert.True(quality.DisableKillCamEffects);
        Assert.Equal(4, quality.MaxWallFx);

        // A remote rule for the current device model takes effect as soon as it is applied,
        // without waiting a frame, and brings level 3's settings.
        RemoteConfig.Apply("{\"Quality\": {\"DeviceConfigs\": [{\"Device\": \"Stand-in\", \"LevelNumber\": 3}]}}");
        Assert.Equal(3, QualitySettings.GetQualityLevel());
        Assert.False(quality.DisableKillCamEffects);
        Assert.False(quality.SingleBlobShadownUpdate);
        Assert.Equal(16, quality.MaxWallFx);

        // After the component is destroyed, a later remote config leaves the level where it was.
        UnityEngine.Object.Destroy(quality.gameObject);
        RemoteConfig.Apply("{}");
        Assert.Equal(3, QualitySettings.GetQualityLevel());
    }

    // A banned GPU and a listed device force effects off whatever the level says.
    [Fact]
    public void QualityOverridesForBannedGpuAndDevice()
    {
        // The shader is created inside setup, so it already exists when Quality applies its GPU
        // overrides during layout and caps its LOD to 100.
        Shader mirror = null;
        Quality quality = LayOut(() =>
        {
            mirror = new Shader("FX/Mirror Reflection");
            SystemInfo.graphicsDeviceName = "Adreno (TM) 220";
        });
        Assert.True(quality.DisableRenderEffects);
        Assert.True(quality.DisableKillCamEffects);
        Assert.Equal(100, mirror.maximumLOD);

        // A level's shader LOD entry with no shader caps every shader; the first level's first
        // entry caps the mirror.
        JsonUtility.FromJsonOverwrite("{\"_levels\": [{\"_shaderLods\": [{\"_lod\": 200}]}]}", quality);
        // Reselecting level 0 after its data has been replaced raises both the global LOD and the
        // mirror's LOD to 200.
        QualitySettings.SetQualityLevel(0);
        World.Frames(1);
        Assert.Equal(new[] { 200, 200 }, new[] { Shader.globalMaximumLOD, mirror.maximumLOD });

        // A listed device model turns render effects off but leaves kill-cam effects on, unlike
        // the banned GPU.
        quality = LayOut(() => SystemInfo.deviceModel = "samsung GT-I9500");
        Assert.True(quality.DisableRenderEffects);
        Assert.False(quality.DisableKillCamEffects);
    }

    [Fact]
    public void AppRaterAsksOnceAndRaisesDismissedWhenThePopupCloses()
    {
        World.Start();
        RatingPopup popup = UnityEngine.Object.FindObjectOfType<WindowManager>().PopupWindows.OfType<RatingPopup>().Single();
        int dismissed = 0;
        Action onDismissed = () => dismissed++;
        AppRater.OnPupupDismissed += onDismissed;
        // No ask happens while offline. Online, 4 is refused and 5 opens the popup, after which
        // any further ask, such as 6, is refused.
        Application.internetReachability = NetworkReachability.NotReachable;
        Assert.False(AppRater.AskForRating(9));
        Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
        Assert.False(AppRater.AskForRating(4));
        Assert.False(popup.gameObject.activeSelf);

        Assert.True(AppRater.AskForRating(5));
        Assert.True(popup.gameObject.activeSelf);
        Assert.False(AppRater.AskForRating(6));
        // Dismissed is raised only after the popup is rated and a frame has passed, not while the
        // popup is merely open.
        World.Frames(2);
        Assert.Equal(0, dismissed);
        popup.Rate(4);
        World.Frames(1);
        // The event is static, so the handler is removed before later tests run.
        AppRater.OnPupupDismissed -= onDismissed;
        Assert.Equal(1, dismissed);
        Assert.False(popup.gameObject.activeSelf);
        // A rating of 4 meets the default star threshold, so the store link is opened.
        Assert.Equal("market://details?id=com.example.sniper", Application.LastOpenedURL);
        Assert.Empty(EngineLoop.Errors);

        // The engine writes PlayerPrefs on quit, so the rating is remembered after a restart.
        Application.Quit();
        EngineLoop.Reset();
        Program.LayOutScene();
        Assert.True(AppRater.HasRated);
    }

    // Below the star threshold (remote or default) the player is sent to the feedback mail; either
    // way the rater never asks again, and a disabled rater never asks.
    [Fact]
    public void AppRaterRatingRules()
    {
        World.Start();
        // A rating of 3 is below the default threshold, so the feedback mail is opened with its
        // text encoded without '+'. Rating at all stops any later ask.
        AppRater.GoRating(3);
        Assert.StartsWith("mailto:feedback%40example.com?subject=", Application.LastOpenedURL);
        Assert.DoesNotContain("+", Application.LastOpenedURL);
        Assert.False(AppRater.AskForRating(9));

        World.Reset();
        // The remote config sets the threshold to 3 and disables asking. A rating of 3 then
        // reaches the store and 2 falls back to mail.
        RemoteConfig.Apply("{\"AppRate\": {\"NumberOfStarToAcceptReview\": 3, \"Enabled\": false}}");
        Assert.False(AppRater.AskForRating(9));
        AppRater.GoRating(3);
        Assert.StartsWith("market:", Application.LastOpenedURL);
        AppRater.GoRating(2);
        Assert.StartsWith("mailto:", Application.LastOpenedURL);
    }
}
