// The example plays Unity's part: it registers the scenes built in code, starts the first one, runs frames and
// turns typed commands (one a line on standard input) into the player's input.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// This is the length of one simulated frame, 1/60 of a second. Every command advances time in
    /// steps of this size.
    /// </summary>
    public const float FrameTime = 1f / 60f;

    public static int Main(string[] args)
    {
        // The save folder can be set through an environment variable; when it is unset or empty, a
        // folder under the user's local application data is used.
        string folder = Environment.GetEnvironmentVariable("SNOWBOARD_SAVE_DIR");
        if (string.IsNullOrEmpty(folder))
            folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "snowboard-example");
        // "--tv" anywhere in the arguments starts the game in television mode.
        Start(folder, Array.IndexOf(args, "--tv") >= 0);
        string line;
        // Lines are read until a quit is requested or input ends; blank lines are skipped, and
        // each command is trimmed first.
        while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length > 0) Command(line.Trim());
        }
        // When input ends without a quit, the application is quit here so shutdown still happens.
        if (!Host.QuitRequested) Application.Quit();
        return 0;
    }

    /// <summary>A fresh start of the game: the saved prefs and the device folder in folder, the title scene loaded.</summary>
    public static void Start(string folder, bool television)
    {
        // The folder is created first, because the prefs file and the device folder both live
        // inside it.
        Directory.CreateDirectory(folder);
        Host.PrefsFile = Path.Combine(folder, "prefs.json");
        Host.DataFolder = Path.Combine(folder, "device");
        Host.Television = television;
        // The host is reset before the scenes are registered and the title scene is loaded, so
        // each Start begins from an empty state.
        Host.Reset();
        Scenes.Register();
        Host.LoadScene("title-scene");
        // One frame runs after loading, so the title scene has started before the first command.
        Host.Frame(FrameTime);
    }

    public static void Command(string line)
    {
        // At most two parts are made: "slide Music 0.5" splits into "slide" and "Music 0.5".
        string[] words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        string arg = words.Length > 1 ? words[1].Trim() : string.Empty;
        // The scene name is saved here so that a change of scene can be seen after the command has
        // run.
        string scene = Host.ActiveScene;
        switch (words[0])
        {
            case "wait":
                Host.Run(Seconds(arg), FrameTime);
                break;
            case "hold":
                Host.SetMouseButton(0, true);
                Host.Run(Seconds(arg), FrameTime);
                // After the button is released, one more frame runs so that the release is
                // processed.
                Host.SetMouseButton(0, false);
                Host.Frame(FrameTime);
                break;
            case "key":
                // Key names are matched without regard to case; a name that is not a KeyCode makes
                // Enum.Parse throw.
                KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), arg, true);
                Host.SetKey(key, true);
                Host.Frame(FrameTime);
                Host.SetKey(key, false);
                Host.Frame(FrameTime);
                break;
            case "click":
                GameObject target = Find(arg);
                // The target is selected before the click, so the click acts on a selected control
                // the way a pointer would.
                if (target != null && target.GetComponent<Selectable>() != null) target.GetComponent<Selectable>().Select();
                if (target == null || !ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler))
                    Console.WriteLine("nothing to click named " + arg);
                Host.Frame(FrameTime);
                break;
            case "slide":
                // The value follows the last space: in "Music 0.5" the space is at 5, so the name
                // is "Music" and the value is 0.5. Without a space the name is empty and the whole
                // argument is parsed as the value.
                int space = arg.LastIndexOf(' ');
                Slider slider = Find(arg.Substring(0, Math.Max(space, 0)))?.GetComponent<Slider>();
                if (slider == null) Console.WriteLine("no slider named " + arg);
                else slider.value = Seconds(arg.Substring(space + 1));
                Host.Frame(FrameTime);
                break;
            case "focus":
                Host.SetFocus(arg == "on");
                Host.Frame(FrameTime);
                break;
            case "scene":
                Host.LoadScene(arg);
                // Setting scene to null makes the check below run one frame even when the same
                // scene is loaded again.
                scene = null;
                break;
            case "show":
                Show();
                break;
            default:
                Console.WriteLine("unknown command: " + line);
                break;
        }
        // A scene loaded at the end of a frame is shown after its first frame, as Unity draws it.
        if (Host.ActiveScene != scene && !Host.QuitRequested) Host.Frame(FrameTime);
    }

    private static float Seconds(string text)
    {
        return float.Parse(text, CultureInfo.InvariantCulture);
    }

    /// <summary>The active object of that name in the loaded scene.</summary>
    public static GameObject Find(string name)
    {
        // Only active objects are returned; when several share a name, the first one found wins.
        foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
            if (t.name == name) return t.gameObject;
        return null;
    }

    /// <summary>Prints the scene's visible texts, buttons, toggles and sliders.</summary>
    public static void Show()
    {
        Console.WriteLine("== " + Host.ActiveScene);
        foreach (Text t in UnityEngine.Object.FindObjectsOfType<Text>())
            if (t.enabled && t.text.Length > 0 && t.color.a > 0) Console.WriteLine("  " + t.name + ": " + t.text.Replace("\n", " "));
        foreach (TextMesh t in UnityEngine.Object.FindObjectsOfType<TextMesh>())
            Console.WriteLine("  " + t.name + ": " + t.text);
        foreach (Selectable s in UnityEngine.Object.FindObjectsOfType<Selectable>())
        {
            // Toggles get " on" or " off", sliders get their value to two decimals, and other
            // selectables get no suffix.
            string state = s is Toggle toggle ? (toggle.isOn ? " on" : " off")
                : s is Slider slider ? " " + slider.value.ToString("0.00", CultureInfo.InvariantCulture) : string.Empty;
            bool selected = EventSystem.current != null && EventSystem.current.currentSelectedGameObject == s.gameObject;
            Console.WriteLine("  [" + s.GetType().Name.ToLowerInvariant() + "] " + s.name + state
                + (s.interactable ? string.Empty : " (disabled)") + (selected ? " (selected)" : string.Empty));
        }
    }
}
