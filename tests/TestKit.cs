using System.IO;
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
}
