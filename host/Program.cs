// The start: builds the named scene in code, plays the engine's loop and feeds it the input script.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using TMPro;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        string scene = args.Length > 0 ? args[0] : "planet";
        TextReader script = args.Length > 1 ? new StreamReader(args[1]) : Console.In;
        Application.persistentDataPath = Directory.CreateTempSubdirectory("game-data-").FullName;
        ScriptRunner runner = new ScriptRunner(scene);
        string line;
        while ((line = script.ReadLine()) != null)
        {
            runner.Run(line);
        }
        runner.EnsureLoaded();
        return 0;
    }
}

public class ScriptRunner
{
    private static readonly string[] IntPrefs = { "GenerateCaves", "PlanetResolution", "ActivateTrails", "MagneticAttraction" };
    private readonly string scene;
    private bool loaded;

    public ScriptRunner(string scene)
    {
        this.scene = scene;
    }

    public void EnsureLoaded()
    {
        if (!loaded)
        {
            loaded = true;
            SceneBuilder.Load(scene);
        }
    }

    public void Run(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#"))
        {
            return;
        }
        string rest = string.Join(" ", words, 1, words.Length - 1);
        switch (words[0])
        {
            case "pref":
                if (loaded)
                {
                    Console.WriteLine("pref is read before the first frame; ignored: " + line);
                    return;
                }
                if (Array.IndexOf(IntPrefs, words[1]) >= 0)
                {
                    PlayerPrefs.SetInt(words[1], (int)Number(words[2]));
                }
                else
                {
                    PlayerPrefs.SetFloat(words[1], Number(words[2]));
                }
                return;
        }
        EnsureLoaded();
        switch (words[0])
        {
            case "frames":
                EngineHost.Step(int.Parse(words[1]));
                break;
            case "hold":
                Input.SetKey(Key(rest), true);
                break;
            case "release":
                Input.SetKey(Key(rest), false);
                break;
            case "press":
                Input.SetKey(Key(rest), true);
                EngineHost.Step();
                Input.SetKey(Key(rest), false);
                break;
            case "click":
                Input.SetKey(Key("mouse " + words[1]), true);
                EngineHost.Step();
                Input.SetKey(Key("mouse " + words[1]), false);
                break;
            case "mouse":
                Input.mousePosition = new Vector3(Number(words[1]), Number(words[2]), 0);
                break;
            case "axis":
                Input.SetAxis(string.Join(" ", words, 1, words.Length - 2), Number(words[words.Length - 1]));
                break;
            case "show":
                Console.Write(Show());
                break;
            default:
                Console.WriteLine("unknown command: " + line);
                break;
        }
    }

    private static string Key(string name)
    {
        switch (name)
        {
            case "left":
                return "mouse 0";
            case "right":
                return "mouse 1";
            case "mouse left":
                return "mouse 0";
            case "mouse right":
                return "mouse 1";
        }
        return name;
    }

    private static float Number(string text)
    {
        return float.Parse(text, CultureInfo.InvariantCulture);
    }

    public static string Show()
    {
        StringBuilder text = new StringBuilder();
        text.AppendLine("frame " + Time.frameCount + " time " + Time.time.ToString("F2", CultureInfo.InvariantCulture) + " timeScale " + Time.timeScale.ToString(CultureInfo.InvariantCulture));
        foreach (GameObject gameObject in EngineHost.SceneObjects)
        {
            if (gameObject.transform.parent == null)
            {
                ShowObject(gameObject.transform, "", text);
            }
        }
        return text.ToString();
    }

    private static void ShowObject(Transform transform, string parentPath, StringBuilder text)
    {
        if (!transform.gameObject.activeSelf)
        {
            return;
        }
        string path = parentPath + "/" + transform.name;
        text.Append(path).Append(' ').Append(transform.position.ToString());
        TMP_Text tmp = transform.GetComponent<TMP_Text>();
        UnityEngine.UI.Text plain = transform.GetComponent<UnityEngine.UI.Text>();
        string shown = tmp != null ? tmp.text : plain != null ? plain.text : null;
        if (!string.IsNullOrEmpty(shown))
        {
            text.Append(" \"").Append(shown.Replace("\n", "\\n")).Append('"');
        }
        UnityEngine.UI.Image image = transform.GetComponent<UnityEngine.UI.Image>();
        if (image != null && image.sprite != null)
        {
            text.Append(" sprite ").Append(image.sprite.name);
        }
        MeshFilter filter = transform.GetComponent<MeshFilter>();
        MeshCollider collider = transform.GetComponent<MeshCollider>();
        if (filter != null && filter.sharedMesh != null)
        {
            text.Append(" mesh ").Append(filter.sharedMesh.triangles.Length / 3);
        }
        if (collider != null && collider.sharedMesh != null)
        {
            text.Append(" collider ").Append(collider.sharedMesh.triangles.Length / 3);
        }
        text.AppendLine();
        foreach (Transform child in transform)
        {
            ShowObject(child, path, text);
        }
    }
}
