/*
 * The tests' shared start: the engine stand-in holds its state in statics, so the tests run one at a
 * time, each in a fresh world with an empty data folder and an empty remote config, in the example's
 * scene.
 */
using System.IO;
using TelneDor.Services;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class World
{
    public static void Reset()
    {
        EngineLoop.Reset();
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        RemoteConfig.Apply("{}");
        App.User.XPLevel = 1;
        App.User.CurrentProgressTier = 1;
    }

    public static App Start()
    {
        Reset();
        return Program.LayOutScene();
    }

    public static void Frames(int count)
    {
        for (int frame = 0; frame < count; frame++)
        {
            EngineLoop.RunFrame();
        }
    }
}
