/*
 * Helpers shared by all tests: load a scene with prefs into a fresh data folder, run script lines,
 * capture printed output, and find scene objects. Parallel runs are disabled for the assembly
 * because these helpers change process-wide state: the data path, the console writer and the
 * loaded scene.
 */
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class TestScene
{
    public static ScriptRunner Load(string scene, params (string key, float value)[] prefs)
    {
        // A new temporary folder per load keeps save files from one test out of the next.
        Application.persistentDataPath = Directory.CreateTempSubdirectory("game-test-").FullName;
        ScriptRunner runner = new ScriptRunner(scene);
        foreach ((string key, float value) in prefs)
        {
            // Prefs are applied as script lines before EnsureLoaded so the scene reads them as it
            // loads, and the invariant culture always writes the decimal point as a dot.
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

    // Runs the lines and returns what they printed, the engine's errors included.
    public static string Logged(this ScriptRunner runner, params string[] lines)
    {
        TextWriter console = System.Console.Out;
        StringWriter log = new StringWriter();
        System.Console.SetOut(log);
        try
        {
            runner.Run(lines);
        }
        finally
        {
            // The finally block puts the console writer back even when a line throws, so later
            // output is not lost.
            System.Console.SetOut(console);
        }
        return log.ToString();
    }

    public static T Find<T>() where T : Object
    {
        // Returns the first object found and throws if there is none, so a missing object fails
        // the test at once.
        return Object.FindObjectsOfType<T>()[0];
    }
}
