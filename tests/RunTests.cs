/*
 * Plays whole runs through the game scene with TestKit commands and host hooks, then checks what
 * the player sees. The first run goes from a tap through a trick and landing to the results
 * screen, the save and the return to the title. A crash is forced by placing the rider just above
 * a steep slope at high speed, then followed into the ragdoll. Pausing is driven by Escape, lost
 * focus and the pause menu's resume, restart and title buttons.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestKit;

/// <summary>Runs, pauses, terrain and camera, through the example's game scene, played with taps.</summary>
public class RunTests
{
    [Fact]
    public void ARunWithTapsJumpsScoresCountsDownAndFinishes()
    {
        FirstStart();
        // The one-second wait lets the scene load and settle into START with a full 60-second
        // timer.
        Do("scene game-scene", "wait 1");
        Assert.Equal("START", State);
        Assert.Equal("60.0", TheGame.TimerDisplay.text);
        TutorialHelper tutorial = TheGame.TutorialHelp.GetComponent<TutorialHelper>();
        Vector3 finger = tutorial.Finger.localPosition;
        Do("wait 0.35");
        // Within 0.35 s the tutorial finger is either animating or has moved.
        Assert.True(tutorial.IsAnimating() || tutorial.Finger.localPosition != finger);
        // Holding for 0.3 s is the tap that starts the run.
        Do("hold 0.3");
        WaitFor("JUMPING", 3);
        Assert.Contains(Host.Logs, line => line.StartsWith("Log: Performing trick Trick-00"));
        // Exactly one of the random trick sounds has played.
        Assert.Single(Array.FindAll(TheGame.RandomTrickSfx, s => s.playCount > 0));
        Assert.True(Array.Find(Rider.GetComponentsInChildren<ParticleSystem>(), p => p.name == "trick").isPlaying);
        Assert.Equal("Trick-00", Rider.GetComponent<Animator>().currentStateName);

        WaitFor("GROUNDED", 5);
        int score = Tracker.GetTotalScore();
        Assert.True(score > 0);
        Assert.Equal(score.ToString("N0"), TheGame.ScoreDisplay.text);
        Assert.Contains(TheGame.LandingBonusDisplays, text => text.color.a > 0);
        // About two seconds into the run the timer reads below 58.
        Assert.True(float.Parse(TheGame.TimerDisplay.text) < 58);

        // The 55-second wait runs out the clock; the final view must then come within 15 seconds.
        Do("wait 55");
        WaitFor("FINALVIEW", 15);
        Assert.True(TheGame.SfxCountdownBeep.playCount >= 5);
        Assert.True(TheGame.ResultsScreen.gameObject.activeSelf);
        Assert.Equal(Tracker.GetTotalScore().ToString(), Program.Find("FinalScore").GetComponent<Text>().text);
        SaveData save = UnityEngine.Object.FindObjectOfType<SaveData>();
        // The first finished run becomes the high score and sets the game count to 1.
        Assert.Equal(Tracker.GetTotalScore().ToString(), save["highScore"]);
        Assert.Equal("1", save["gameCount"]);
        // A finished run switches the tutorial off for later runs.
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
        // The ragdoll parts must still be asleep before the crash.
        Do("wait 0.7");
        Assert.All(Rider.RagdollRoot.GetComponentsInChildren<Rigidbody2D>(), part => Assert.True(part.IsSleeping()));
        TerrainManager terrain = UnityEngine.Object.FindObjectOfType<TerrainManager>();
        float x = Rider.transform.position.x;
        while (terrain.GetSlopeAtPoint(x) <= 25 || terrain.GetSlopeAtPoint(x) > 35) x += 0.5f;
        Rider.MainRigidBody.position = new Vector2(x, terrain.GetHeightAtPoint(x) + 1);
        // One unit above the slope at 250 units a second sideways gives the steep fast landing.
        Rider.MainRigidBody.velocity = new Vector2(250, 0);
        Do("wait 0.05");
        Assert.True(Rider.IsCrashed);
        Predicate<Collider2D> onTheSlope = part => part.bounds.min.y < terrain.Terrain.GetHeightAtPoint(part.bounds.center.x) + 1;
        // Polls at most 30 times 0.02 s until any ragdoll collider reaches within one unit of the
        // terrain.
        for (int i = 0; i < 30 && !Array.Exists(Rider.RagdollRoot.GetComponentsInChildren<Collider2D>(), onTheSlope); i++) Do("wait 0.02");
        Assert.Contains(Rider.RagdollRoot.GetComponentsInChildren<Collider2D>(), onTheSlope);

        Do("wait 0.1");
        // Unity's == reports the destroyed main body as null.
        Assert.True(Rider.MainRigidBody == null);
        Assert.Empty(Rider.RagdollRoot.GetComponentsInChildren<AnchoredJoint2D>());
        Assert.Equal(1, TheGame.SfxOnCrash.playCount);
        WaitFor("GAMEOVER", 3);
        Do("wait 1");
        Assert.Equal("GAMEOVER", State);
        Assert.True(Tracker.CrashPos > 0);
        // The crash distance is shown with two decimals and a metre unit.
        Assert.Equal(Tracker.CrashPos.ToString("0.00") + " m", Program.Find("Distance").GetComponent<Text>().text);
    }

    [Fact]
    public void EscapeAndLostFocusPauseAndTheMenuResumesRestartsOrLeaves()
    {
        FirstStart();
        StartRun();
        Do("wait 1", "key Escape");
        string timer = TheGame.TimerDisplay.text;
        Vector3 position = Rider.transform.position;
        Do("wait 1");
        // While paused, time stops, so the timer and the rider position stay the same over the
        // waited second.
        Assert.Equal(0, Time.timeScale);
        Assert.True(TheGame.PauseMenuRoot.activeSelf);
        Assert.Equal(timer, TheGame.TimerDisplay.text);
        Assert.Equal(position, Rider.transform.position);
        // A second Escape closes the menu and the timer runs again.
        Do("key Escape", "wait 0.5");
        Assert.False(TheGame.PauseMenuRoot.activeSelf);
        Assert.NotEqual(timer, TheGame.TimerDisplay.text);

        Do("click Pause", "click Resume");
        Assert.Equal(1, Time.timeScale);
        Do("focus off");
        // Losing focus pauses, and regaining it leaves the menu open until Resume is clicked.
        Assert.True(TheGame.PauseMenuRoot.activeSelf);
        Do("focus on");
        Assert.True(TheGame.PauseMenuRoot.activeSelf);
        Do("focus off", "focus on", "click Resume");
        Host.SetMouseButton(0, true);
        Do("wait 0.1");
        // Holding the mouse button makes the rider crouch.
        Assert.True(Rider.IsCrouching);
        Host.SetMouseButton(0, false);

        Player first = Rider;
        Do("click Pause", "click PauseRestart", "wait 0.1");
        // Restart destroys the old rider and returns to START with a zero score and normal time.
        Assert.True(first == null);
        Assert.Equal("START", State);
        Assert.Equal("0", TheGame.ScoreDisplay.text);
        Assert.Equal(1, Time.timeScale);
        Do("click Pause", "click PauseTitle");
        Assert.Equal("title-scene", Host.ActiveScene);
    }
}
