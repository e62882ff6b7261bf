using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game as the example does, in a save folder of the test run's own.</summary>
public static class TestKit
{
    public static readonly string Folder = Path.Combine(Path.GetTempPath(), "snowboard-tests-" + System.Environment.ProcessId);

    /// <summary>A first launch: nothing saved yet.</summary>
    public static void FirstStart(bool television = false)
    {
        if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
        Program.Start(Folder, television);
    }

    /// <summary>The app started again, finding what the last start saved.</summary>
    public static void Restart(bool television = false)
    {
        Program.Start(Folder, television);
    }

    public static void Do(params string[] commands)
    {
        foreach (string command in commands) Program.Command(command);
    }

    public static T Find<T>(string name) where T : Component
    {
        GameObject go = Program.Find(name);
        return go == null ? null : go.GetComponent<T>();
    }

    public static bool Shown(string name)
    {
        return Program.Find(name) != null;
    }

    public static Game TheGame { get { return UnityEngine.Object.FindObjectOfType<Game>(); } }
    public static Player Rider { get { return UnityEngine.Object.FindObjectOfType<Player>(); } }
    public static PlayerStatTracker Tracker { get { return UnityEngine.Object.FindObjectOfType<PlayerStatTracker>(); } }
    public static string State { get { return TheGame.TextDisplay.text; } }

    /// <summary>The game scene, the run started with a tap.</summary>
    public static void StartRun()
    {
        Do("scene game-scene", "wait 1", "hold 0.3");
    }

    /// <summary>Waits until the state is reached, a second at most at a time.</summary>
    public static void WaitFor(string state, float seconds)
    {
        for (float t = 0; t < seconds && State != state; t += 0.1f) Do("wait 0.1");
        Assert.Equal(state, State);
    }

    /// <summary>Moves the run's clock on to a little before its end.</summary>
    public static void NearTheEnd()
    {
        typeof(PlayerStatTracker).GetProperty("DownhillTime").SetValue(Tracker, 59.5f);
    }
}
