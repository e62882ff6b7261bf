using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestKit;

/// <summary>Jobs 8 to 11, through the example's game scene, played with taps.</summary>
public class RunTests
{
    public static Game Game { get { return UnityEngine.Object.FindObjectOfType<Game>(); } }
    public static Player Rider { get { return UnityEngine.Object.FindObjectOfType<Player>(); } }
    public static PlayerStatTracker Tracker { get { return UnityEngine.Object.FindObjectOfType<PlayerStatTracker>(); } }
    public static string State { get { return Game.TextDisplay.text; } }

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

    [Fact]
    public void ARunWithTapsJumpsScoresCountsDownAndFinishes()
    {
        FirstStart();
        Do("scene game-scene", "wait 1");
        Assert.Equal("START", State);
        Assert.Equal("60.0", Game.TimerDisplay.text);
        Do("hold 0.3");
        WaitFor("JUMPING", 3);
        Assert.Contains(Host.Logs, line => line.StartsWith("Log: Performing trick Trick-00"));
        Assert.Single(Array.FindAll(Game.RandomTrickSfx, s => s.playCount > 0));
        Assert.True(Array.Find(Rider.GetComponentsInChildren<ParticleSystem>(), p => p.name == "trick").isPlaying);
        Assert.Equal("Trick-00", Rider.GetComponent<Animator>().currentStateName);

        WaitFor("GROUNDED", 5);
        int score = Tracker.GetTotalScore();
        Assert.True(score > 0);
        Assert.Equal(score.ToString("N0"), Game.ScoreDisplay.text);
        Assert.Contains(Game.LandingBonusDisplays, text => text.color.a > 0);
        Assert.True(float.Parse(Game.TimerDisplay.text) < 58);

        Do("wait 55");
        WaitFor("FINALVIEW", 15);
        Assert.True(Game.SfxCountdownBeep.playCount >= 5);
        Assert.True(Game.ResultsScreen.gameObject.activeSelf);
        Assert.Equal(Tracker.GetTotalScore().ToString(), Program.Find("FinalScore").GetComponent<Text>().text);
        SaveData save = UnityEngine.Object.FindObjectOfType<SaveData>();
        Assert.Equal(Tracker.GetTotalScore().ToString(), save["highScore"]);
        Assert.Equal("1", save["gameCount"]);
        Assert.Equal(0, PlayerPrefs.GetInt("tutorialEnabled"));
        Assert.Equal("Idle-01", Rider.GetComponent<Animator>().currentStateName);
        Assert.Contains("GA event Game/game_complete/Game complete 1 or crashed 0/1", Host.Printed);

        Do("key Escape");
        Assert.Equal("title-scene", Host.ActiveScene);
    }

    [Fact]
    public void ASteepFastLandingCrashesIntoTheRagdoll()
    {
        FirstStart();
        StartRun();
        WaitFor("JUMPING", 3);
        Tracker.CurrentJumpStats.TrickLevel = 10;
        Do("wait 0.05");
        TerrainManager terrain = UnityEngine.Object.FindObjectOfType<TerrainManager>();
        float x = Rider.transform.position.x;
        while (terrain.GetSlopeAtPoint(x) <= 25 || terrain.GetSlopeAtPoint(x) > 35) x += 0.5f;
        Rider.MainRigidBody.position = new Vector2(x, terrain.GetHeightAtPoint(x) + 1);
        Rider.MainRigidBody.velocity = new Vector2(250, 0);
        Do("wait 0.05");
        Assert.True(Rider.IsCrashed);

        Do("wait 0.1");
        Assert.True(Rider.MainRigidBody == null);
        Assert.Empty(Rider.RagdollRoot.GetComponentsInChildren<AnchoredJoint2D>());
        Assert.Equal(1, Game.SfxOnCrash.playCount);
        WaitFor("GAMEOVER", 3);
        Assert.True(Tracker.CrashPos > 0);
        Assert.Equal(Tracker.CrashPos.ToString("0.00") + " m", Program.Find("Distance").GetComponent<Text>().text);
    }

    [Fact]
    public void EscapeAndLostFocusPauseAndTheMenuResumesRestartsOrLeaves()
    {
        FirstStart();
        StartRun();
        Do("wait 1", "key Escape");
        string timer = Game.TimerDisplay.text;
        Vector3 position = Rider.transform.position;
        Do("wait 1");
        Assert.Equal(0, Time.timeScale);
        Assert.True(Game.PauseMenuRoot.activeSelf);
        Assert.Equal(timer, Game.TimerDisplay.text);
        Assert.Equal(position, Rider.transform.position);
        Do("key Escape", "wait 0.5");
        Assert.False(Game.PauseMenuRoot.activeSelf);
        Assert.NotEqual(timer, Game.TimerDisplay.text);

        Do("click Pause", "click Resume");
        Assert.Equal(1, Time.timeScale);
        Do("focus off");
        Assert.True(Game.PauseMenuRoot.activeSelf);
        Do("focus on");
        Assert.True(Game.PauseMenuRoot.activeSelf);

        Player first = Rider;
        Do("click PauseRestart", "wait 0.1");
        Assert.True(first == null);
        Assert.Equal("START", State);
        Assert.Equal("0", Game.ScoreDisplay.text);
        Assert.Equal(1, Time.timeScale);
        Do("click Pause", "click PauseTitle");
        Assert.Equal("title-scene", Host.ActiveScene);
    }
}
