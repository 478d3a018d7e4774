using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class TestScene
{
    public static ScriptRunner Load(string scene, params (string key, float value)[] prefs)
    {
        Application.persistentDataPath = Directory.CreateTempSubdirectory("game-test-").FullName;
        ScriptRunner runner = new ScriptRunner(scene);
        foreach ((string key, float value) in prefs)
        {
            runner.Run("pref " + key + " " + value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        runner.EnsureLoaded();
        return runner;
    }

    public static void Run(this ScriptRunner runner, params string[] lines)
    {
        foreach (string line in lines)
        {
            runner.Run(line);
        }
    }

    public static T Find<T>() where T : Object
    {
        return Object.FindObjectsOfType<T>()[0];
    }
}
