/*
 * Checks the rules of a run in the game scene, mostly by calling the tracker's SetJumping and
 * SetLanded directly and by reaching Game's private calculateLanding method and lastSoundPick
 * field through reflection. It covers landing tiers picked by terrain slope, the trick streak and
 * its cap of ten, speed limit and hill scale scaling with trick level, ads and high-score
 * replacement driven by saved values, the terrain's range limits, and the choice of trick sound.
 * Each test begins with FirstStart, so nothing is saved beforehand.
 */
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;
using static TestKit;

/// <summary>The rules of a run, in the example's game scene.</summary>
public class GameRuleTests
{
    [Fact]
    public void LandingTierFollowsTheSlopeAndItsBonusIsReadFromTheDisplay()
    {
        FirstStart();
        StartRun();
        WaitFor("JUMPING", 3);
        TerrainManager terrain = Object.FindObjectOfType<TerrainManager>();
        // The method is private, so it is found by reflection and later invoked with no arguments;
        // it reads the rider position set just before each call.
        MethodInfo land = typeof(Game).GetMethod("calculateLanding", BindingFlags.NonPublic | BindingFlags.Instance);
        // Each row is minimum slope, maximum slope and expected bonus; row 0 is the one
        // non-perfect landing, rows 1 to 4 are perfect with growing bonuses.
        float[,] tiers = { { 10, 30, 0 }, { -5, 4, 100 }, { -20, -10, 250 }, { -34, -23, 500 }, { -80, -40, 1000 } };
        for (int tier = 0; tier < 5; tier++)
        {
            // The scan starts at x = 1 and steps a quarter unit until the slope falls inside the
            // row's inclusive range.
            float x = 1;
            while (terrain.GetSlopeAtPoint(x) < tiers[tier, 0] || terrain.GetSlopeAtPoint(x) > tiers[tier, 1]) x += 0.25f;
            // A new jump before each landing makes every tier score its own jump stats.
            Tracker.SetJumping();
            Rider.MainRigidBody.position = new Vector2(x, terrain.GetHeightAtPoint(x));
            land.Invoke(TheGame, null);
            Assert.Equal(tier > 0, Tracker.CurrentJumpStats.PerfectLanding);
            Assert.Equal((int)tiers[tier, 2], Tracker.CurrentJumpStats.ScoreBonus);
            // The bonus display at the tier's index must have become visible.
            Assert.True(TheGame.LandingBonusDisplays[tier].color.a > 0);
        }
        // Only the tier-0 landing is not perfect, so the lose-streak sound plays once across all
        // five landings.
        Assert.Equal(1, TheGame.SfxOnLoseStreak.playCount);
    }

    [Fact]
    public void TheStreakClimbsByOneStopsAtTenAndRestartsAfterAFailedLanding()
    {
        FirstStart();
        StartRun();
        Do("wait 0.1");
        // Each SetJumping after a successful landing raises the level by one; jumps 11 and 12 stay
        // at 10 because of the cap.
        for (int jump = 1; jump <= 12; jump++)
        {
            Tracker.SetJumping();
            Assert.Equal(System.Math.Min(jump, 10), Tracker.CurrentJumpStats.TrickLevel);
            Tracker.SetLanded(true, 0);
        }
        Do("wait 0.05");
        // The short wait lets the display update before it is read.
        Assert.Equal("x10", TheGame.MultiplierDisplay.text);
        Tracker.SetJumping();
        Tracker.SetLanded(false, 0);
        // After the failed landing the next jump starts the streak again at level 1.
        Tracker.SetJumping();
        Assert.Equal(1, Tracker.CurrentJumpStats.TrickLevel);
    }

    [Fact]
    public void SpeedLimitAndHillScaleGrowWithTheTrickLevel()
    {
        FirstStart();
        StartRun();
        Do("wait 0.1");
        TerrainManager terrain = Object.FindObjectOfType<TerrainManager>();
        // Base values before any jump: speed limit 80, hill scale 0.9.
        Assert.Equal(80f, Rider.SpeedLimit);
        Assert.Equal(0.9f, terrain.HillScale);
        Tracker.SetJumping();
        Tracker.CurrentJumpStats.TrickLevel = 4;
        Do("wait 0.05");
        // The expected values fit a fraction level/12 capped at 1: level 4 gives 80 + 120/3 = 120
        // and 0.9 + 0.5/3, and level 15 is capped at 200 and 1.4.
        Assert.Equal(120f, Rider.SpeedLimit, 3);
        Assert.Equal(0.9f + 0.5f / 3, terrain.HillScale, 3);
        Tracker.CurrentJumpStats.TrickLevel = 15;
        Do("wait 0.05");
        Assert.Equal(200f, Rider.SpeedLimit, 3);
        Assert.Equal(1.4f, terrain.HillScale, 3);
    }

    [Fact]
    public void AdsShowOnGamesFiveSevenNineAndHighScoresReplaceOnlyLowerOrUnreadableOnes()
    {
        FirstStart();
        SaveData save = Object.FindObjectOfType<SaveData>();
        // Per run: an unreadable score, one higher than any run, an empty one, and the high one
        // again.
        string[] highScores = { "abc", "99999999", "", "99999999" };
        for (int count = 4; count <= 7; count++)
        {
            // The game count is preset one below, so finishing the run should bring it to count.
            save["gameCount"] = (count - 1).ToString();
            save["highScore"] = highScores[count - 4];
            Host.Printed.Clear();
            StartRun();
            WaitFor("JUMPING", 3);
            WaitFor("GROUNDED", 6);
            NearTheEnd();
            WaitFor("FINISH", 3);
            Assert.Equal(count.ToString(), save["gameCount"]);
            // Ads show on odd counts, here games 5 and 7.
            Assert.Equal(count % 2 == 1, Host.Printed.Contains("Ad shown"));
            // Only the unreadable and the empty stored scores are beaten; the high ones stay and
            // the rider plays Winning instead of Idle-01.
            bool beaten = highScores[count - 4] != "99999999";
            Assert.Equal(beaten ? Tracker.GetTotalScore().ToString() : "99999999", save["highScore"]);
            Assert.Equal(beaten ? "Idle-01" : "Winning", Rider.GetComponent<Animator>().currentStateName);
        }
    }

    [Fact]
    public void TerrainRefusesPointsBeforeItsStartGrowsPastItsEndAndHangsItsCapBelowTheEdge()
    {
        FirstStart();
        StartRun();
        TerrainManager terrain = Object.FindObjectOfType<TerrainManager>();
        // One unit left of the first terrain point; all three lookups must throw there.
        float before = terrain.GetPoint(0).x - 1;
        Assert.Throws<UnityException>(() => terrain.GetSlopeAtPoint(before));
        Assert.Throws<UnityException>(() => terrain.GetHeightAtPoint(before));
        Assert.Throws<UnityException>(() => terrain.GetVectorAtPoint(before));
        // An index of -1 gives the zero vector instead of throwing.
        Assert.Equal(Vector2.zero, terrain.GetPoint(-1));

        float beyond = terrain.Terrain.GetMaxPoint().x + 1;
        // Past the builder's last point the manager's height still tracks the builder's within
        // half a unit.
        Assert.InRange(terrain.GetHeightAtPoint(beyond) - terrain.Terrain.GetHeightAtPoint(beyond), -0.5f, 0.5f);
        Vector3[] cap = terrain.EdgeCapMesh.mesh.vertices;
        Assert.True(cap[1].y < cap[0].y);
    }

    [Fact]
    public async Task AHighLevelTrickWithFewSoundsPlaysTheLastOneAgain()
    {
        FirstStart();
        StartRun();
        // Keeps only the first ten sounds and marks index 9, the last one, as the previous pick.
        TheGame.RandomTrickSfx = TheGame.RandomTrickSfx[..10];
        typeof(Game).GetField("lastSoundPick", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(TheGame, 9);
        Tracker.SetJumping();
        Tracker.CurrentJumpStats.TrickLevel = 10;
        Tracker.SetLanded(true, 0);
        // WaitFor runs on the thread pool so WhenAny can bound it with a 20-second real-time
        // delay; awaiting it again rethrows any assertion it raised.
        Task jump = Task.Run(() => WaitFor("JUMPING", 3));
        Assert.Same(jump, await Task.WhenAny(jump, Task.Delay(20000)));
        await jump;
        // With the last sound marked as the previous pick, sound 9 is still the one played, once.
        Assert.Equal(1, TheGame.RandomTrickSfx[9].playCount);
    }
}
