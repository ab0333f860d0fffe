/*
 * The host example: does the Unity player's part for this game. It lays out the scene the editor
 * would have saved, assigning the inspector references as the engine's deserializer would, then
 * runs frames until the app quits, or for the number of frames given as the argument, and quits.
 */
using System;
using System.IO;
using System.Reflection;
using Framework;
using TelneDor.Menu;
using TelneDor.Misc;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        // Checked before the scene is laid out, so it tells whether a save file existed before
        // this run.
        bool hadSave = File.Exists(Path.Combine(Application.persistentDataPath, "savegame"));
        App app = LayOutScene();
        Console.WriteLine("Quality level: " + QualitySettings.GetQualityLevel());
        Console.WriteLine("User id: " + app.UserId + (hadSave ? ", save loaded, XP level " + App.User.XPLevel : ", new game"));

        // With no argument, frames is -1, which the counter never equals, so the loop runs until
        // the app quits; an argument of "0" runs no frames at all.
        int frames = args.Length > 0 ? int.Parse(args[0]) : -1;
        for (int frame = 0; !Application.HasQuit && frame != frames; frame++)
        {
            EngineLoop.RunFrame();
        }
        // When the frame limit ends the run, Quit is called here so that OnApplicationQuit still
        // reaches App and the game is saved.
        if (!Application.HasQuit)
        {
            Application.Quit();
        }
        Console.WriteLine("Saved to " + Path.Combine(Application.persistentDataPath, "savegame"));
    }

    /// <summary>
    /// Objects stay inactive while their fields are assigned, and the roots are activated only at
    /// the end, App last. RatingPopup itself is never activated, so it stays hidden under the
    /// active WindowManager, which still finds it because inactive windows are included.
    /// </summary>
    public static App LayOutScene()
    {
        GameObject overlayObject = Inactive("ScreenOverlay");
        ScreenOverlay overlay = overlayObject.AddComponent<ScreenOverlay>();
        foreach (string clip in new[] { "_fadeToBlackClip", "_fadeFromBlackClip" })
        {
            AnimationClip placeholder = new AnimationClip { name = clip };
            // Each clip is registered under the field's own name and then assigned to that field,
            // so every field matches its registered clip by name.
            overlayObject.GetComponent<Animation>().AddClip(placeholder, clip);
            Assign(overlay, clip, placeholder);
        }
        overlay._inputBlocker = Inactive("InputBlocker");
        overlay._inputBlocker.transform.parent = overlayObject.transform;

        GameObject qualityObject = Inactive("Quality");
        // Fills the Quality component's serialized fields from the QualityLevels JSON resource.
        JsonUtility.FromJsonOverwrite(Resources.Load<TextAsset>("QualityLevels").text, qualityObject.AddComponent<Quality>());

        GameObject windowManager = Inactive("WindowManager");
        windowManager.AddComponent<WindowManager>();
        GameObject ratingPopup = Inactive("RatingPopup");
        ratingPopup.AddComponent<RatingPopup>();
        ratingPopup.transform.parent = windowManager.transform;

        GameObject appObject = Inactive("App");
        App app = appObject.AddComponent<App>();
        Assign(app, "_screenOverlay", overlay);
        Assign(app, "_loadingIndicator", Inactive("LoadingIndicator"));

        foreach (GameObject root in new[] { overlayObject, qualityObject, windowManager, appObject })
        {
            root.SetActive(true);
        }
        return app;
    }

    private static GameObject Inactive(string name)
    {
        GameObject gameObject = new GameObject(name);
        gameObject.SetActive(false);
        return gameObject;
    }

    private static void Assign(object target, string field, object value)
    {
        Type type = target.GetType();
        // Walks up the base types because GetField with NonPublic does not return private fields
        // declared on a base class; for example, _screenOverlay is not declared on App itself. A
        // name that no class declares leaves type null and throws.
        while (type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic) == null)
        {
            type = type.BaseType;
        }
        type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
