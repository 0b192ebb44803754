// The start: does the engine's part. It builds the scene (Scene.cs), runs the frames on the engine
// stand-in and feeds input from typed commands (standard input, or a file given as argument).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    const float FrameTime = 1f / 60f;

    public static int Main(string[] args)
    {
        TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        Start();
        Console.WriteLine("Commands: wait SECONDS | hold | release | touch X Y | key NAME | call Type.Method [args] | set Type.field VALUE | show | quit");
        string line;
        while ((line = input.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                continue;
            if (line == "quit")
                break;
            try
            {
                var output = Run(line);
                if (output.Length > 0)
                    Console.WriteLine(output);
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + (e.InnerException ?? e).Message);
            }
        }
        return 0;
    }

    /// <summary>Registers and loads the scene, then runs its first frame.</summary>
    public static void Start()
    {
        Prefabs.EnsureCreated();
        EngineHost.RegisterScene(Scene.Name, Scene.Build);
        UnityEngine.SceneManagement.SceneManager.LoadScene(Scene.Name);
        EngineHost.Frame(FrameTime);
        RemoteSettings.ForceUpdate();
        EngineHost.Frame(FrameTime);
    }

    /// <summary>Runs one command and returns what it prints.</summary>
    public static string Run(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words[0])
        {
            case "wait":
                Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
                return "";
            case "hold":
                Input.SetTouch(true, touchPosition);
                EngineHost.Frame(FrameTime);
                return "";
            case "release":
                Input.SetTouch(false, touchPosition);
                EngineHost.Frame(FrameTime);
                return "";
            case "touch":
                touchPosition = new Vector2(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
                if (Input.touchCount > 0)
                    Input.SetTouch(true, touchPosition);
                EngineHost.Frame(FrameTime);
                return "";
            case "key":
                Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
                EngineHost.Frame(FrameTime);
                return "";
            case "call":
                return Call(words[1], words.Skip(2).ToArray());
            case "set":
                return Set(words[1], string.Join(" ", words.Skip(2)));
            case "show":
                return Show();
            default:
                return "unknown command: " + words[0];
        }
    }

    /// <summary>
    /// False lets the frames run as fast as they can; the game also reads the wall clock
    /// (DateTime.Now) for its cooldowns and timers, which then fall behind.
    /// </summary>
    public static bool RealTime = true;

    /// <summary>Runs frames for the given seconds, no faster than the wall clock, as the engine does.</summary>
    static void Wait(float seconds)
    {
        var clock = Stopwatch.StartNew();
        int frames = (int)Math.Round(seconds / FrameTime);
        for (int i = 1; i <= frames; i++)
        {
            EngineHost.Frame(FrameTime);
            double ahead = i * FrameTime - clock.Elapsed.TotalSeconds;
            if (RealTime && ahead > 0)
                Thread.Sleep(TimeSpan.FromSeconds(ahead));
        }
    }

    static Vector2 touchPosition = new Vector2(Screen.width / 2f, Screen.height / 3f);

    static Type GameType(string name)
    {
        name = name.Substring(name.IndexOf(':') + 1).Split('#')[0];
        return typeof(HtrGame).Assembly.GetType(name) ?? typeof(Button).Assembly.GetType("UnityEngine.UI." + name) ?? throw new ArgumentException("no type " + name);
    }

    /// <summary>
    /// The scene's object of a type (a showing one first), found even on a panel that is switched
    /// off; "Name:Type" the one on the object of that name, "Type#N" the Nth (from 1) of those showing, in the order show lists them.
    /// </summary>
    static UnityEngine.Object SceneObject(Type type, string spec)
    {
        var found = spec.Contains('#') ? EngineHost.FindObjectsOfTypeAll(type).Where(o => ((Component)o).gameObject.activeInHierarchy).Skip(int.Parse(spec.Split('#')[1]) - 1)
            : EngineHost.FindObjectsOfTypeAll(type).Where(o => !spec.Contains(':') || o.name == spec.Split(':')[0])
                .OrderBy(o => o is Component c && !c.gameObject.activeInHierarchy);
        return found.FirstOrDefault() ?? throw new ArgumentException("no " + spec + " in the scene");
    }

    /// <summary>What a button of the scene does: the public method on the scene's object of that type.</summary>
    static string Call(string target, string[] args)
    {
        int dot = target.LastIndexOf('.');
        var type = GameType(target.Substring(0, dot));
        var method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
            .FirstOrDefault(m => m.Name == target.Substring(dot + 1) && m.GetParameters().Length == args.Length)
            ?? throw new ArgumentException("no method " + target + " with " + args.Length + " arguments");
        var values = method.GetParameters().Select((p, i) => Parse(args[i], p.ParameterType)).ToArray();
        var result = method.Invoke(method.IsStatic ? null : SceneObject(type, target.Substring(0, dot)), values);
        EngineHost.Frame(FrameTime);
        return result == null ? "" : result.ToString();
    }

    /// <summary>What the inspector does: sets a field on the scene's object of that type.</summary>
    static string Set(string target, string value)
    {
        int dot = target.LastIndexOf('.');
        var type = GameType(target.Substring(0, dot));
        const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        var field = type.GetField(target.Substring(dot + 1), all) ?? throw new ArgumentException("no field " + target);
        field.SetValue(field.IsStatic ? null : SceneObject(type, target.Substring(0, dot)), Parse(value, field.FieldType));
        return "";
    }

    static object Parse(string s, Type type)
    {
        if (type.IsEnum)
            return Enum.Parse(type, s, true);
        if (type == typeof(string))
            return s;
        return Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
    }

    /// <summary>The screen: game state, panels on, every active text, the popup shown, the GUI labels.</summary>
    public static string Show()
    {
        var lines = new List<string>();
        lines.Add("state: " + HtrGame.CurrentState + (HtrGame.Paused ? " (paused)" : "") + "  time: " + Time.time.ToString("0.00", CultureInfo.InvariantCulture));
        if (PanelManager.PanelLookup != null)
            lines.Add("panels: " + string.Join(", ", PanelManager.PanelLookup.Where(p => p.Value && p.Value.gameObject.activeInHierarchy).Select(p => p.Key.ToString())));
        foreach (var text in UnityEngine.Object.FindObjectsOfType<Text>())
        {
            if (!string.IsNullOrEmpty(text.text))
                lines.Add((IsInPopup(text) ? "  popup " : "  ") + text.name + ": " + text.text.Replace("\n", " / "));
        }
        foreach (var slider in UnityEngine.Object.FindObjectsOfType<Slider>())
            lines.Add("  " + slider.name + ": " + slider.value.ToString("0.00", CultureInfo.InvariantCulture));
        if (PopupWindowUI.instance && PopupWindowUI.instance.IsShowing())
            lines.Add("popup buttons: " + string.Join(", ", UnityEngine.Object.FindObjectsOfType<Button>().Where(IsInPopup).Select(b => b.name)));
        foreach (var label in GUILayout.FrameLabels)
            lines.Add("gui: " + label);
        return string.Join(Environment.NewLine, lines);
    }

    static bool IsInPopup(Component c)
    {
        return c.GetComponentInParent<PopupWindowUI>() != null;
    }
}
