/*
 * Checks pure logic that needs no scene: jump scores, the bounded HighScores table, TerrainBuilder
 * bounds and normalization, TerrainTools point generation, thinning and waves, dated file names
 * from SharingHelpers, and PrintLists formatting. Expected values are worked by hand from the
 * inputs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>Rules of scores, terrain building and text that need no scene.</summary>
public class RuleTests
{
    [Fact]
    public void JumpScoreMultipliesOnlyPerfectLandings()
    {
        JumpStats jump = new JumpStats { HangTime = 1.5f, ScoreBonus = 200, TrickLevel = 3, PerfectLanding = true };
        // The values fit 1.5 × 1000 + 200 = 1700, tripled by trick level 3 only when the landing
        // is perfect.
        Assert.Equal(5100, jump.Score);
        jump.PerfectLanding = false;
        Assert.Equal(1700, jump.Score);
    }

    [Fact]
    public void HighScoresKeepTheHighestAndSortDescending()
    {
        HighScores table = new HighScores("rules", 3);
        // The table holds three, so of 10, 30, 5 and 20 the 5 drops out.
        foreach (long value in new long[] { 10, 30, 5, 20 }) table.AddScore(new Score("p", value, ""));
        Score[] scores = table.GetScores();
        Assert.Equal(new long[] { 30, 20, 10 }, Array.ConvertAll(scores, s => s.ScoreValue));
        // Only the last score added, 20, is marked recent.
        Assert.Equal(new[] { false, true, false }, Array.ConvertAll(scores, s => s.Recent));
        Assert.Same(scores[1], table.LastRecentScore);
        table.AddScore(new Score("p", 1, ""));
        // A score below the lowest of a full table leaves the contents unchanged.
        Assert.Equal(scores, table.GetScores());
    }

    [Fact]
    public void TerrainBuilderTracksBoundsMarkersAndNormalizes()
    {
        TerrainBuilder terrain = new TerrainBuilder();
        terrain.AddStart(50, 250);
        // The player starts one unit right of and above the end of the 50-wide start at height
        // 250.
        Assert.Equal(new Vector2(51, 251), terrain.GetPlayerStart());
        terrain.AddFlat(100);
        terrain.AddRamp(25);
        Assert.True(terrain.IsRampAvailable());
        // The flat ends at 150, the ramp rises 25 over 30 to (180, 275), and the terrain runs on
        // to 194.5 before dropping back to 250.
        Assert.Equal(new Vector2(180, 275), terrain.GetRampFinish());
        Assert.Equal(150 + 1f, terrain.GetRampStart().x, 3);
        Assert.Equal(new Vector2(0, 250), terrain.GetMinPoint());
        Assert.Equal(new Vector2(194.5f, 275), terrain.GetMaxPoint());
        Assert.Equal(new Vector2(194.5f, 250), terrain.GetPointsArray()[terrain.Count - 1]);

        terrain.Normalize();
        // Normalize shifts by (-194.5, -250), so the maximum x becomes 0 and the base height 0:
        // the ramp finish (180, 275) moves to (-14.5, 25).
        Assert.Equal(new Vector2(-194.5f, 0), terrain.GetPointsArray()[0]);
        Assert.Equal(new Vector2(-14.5f, 25), terrain.GetRampFinish());
        Assert.Equal(new Vector2(0, 25), terrain.GetMaxPoint());
    }

    [Fact]
    public void GenerateFixesItsEndsOptimizeThinsAndWavesDipBelowTheLine()
    {
        Vector2[] pts = TerrainTools.Generate(10, new Vector2(5, 0), 100, 40, 1.1f, 0, 20, 3);
        // Ten points step 10 in x from 5, so the last sits at 95 with its y pinned to 0.
        Assert.Equal(new Vector2(95, 0), pts[9]);
        Assert.Equal(20 + 40 * Mathf.Pow(0.9f, 1.1f), pts[0].y, 3);
        Assert.Equal(15, pts[1].x, 3);

        Vector2[] kept = TerrainTools.Optimize(new[] { new Vector2(0, 0), new Vector2(0.5f, 0), new Vector2(1, 0), new Vector2(1.2f, 0), new Vector2(3, 0) }, 1f);
        // A point is kept only at least 1 from the last kept one: 0.5 and 1.2 are dropped, 1 is
        // kept at exactly that distance.
        Assert.Equal(new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(3, 0) }, kept);

        Vector2[] wave = TerrainTools.GenerateWave(4, Vector2.zero, new Vector2(4, 0), 1, 1, false);
        Assert.Equal(new[] { 0, 1, 2, 3f }, Array.ConvertAll(wave, p => p.x));
        // The end point is excluded, and the values fit y = -(1 - cos(πx/4)): at x = 1 that is
        // -0.293, at x = 2 it is -1.
        Assert.Equal(new[] { 0, -0.293f, -1, -1.707f }, Array.ConvertAll(wave, p => (float)Math.Round(p.y, 3)));
        Vector2[] faded = TerrainTools.GenerateWave(4, Vector2.zero, new Vector2(4, 0), 1, 1, true);
        // With fading on, the middle point rises from -1 to -0.75.
        Assert.Equal(-0.75f, faded[2].y, 3);
    }

    [Fact]
    public void DatedFileStringsHaveTheAskedSubSecondDigits()
    {
        // 4234567 ticks put 0.4234567 seconds past the whole second.
        DateTime time = new DateTime(2014, 12, 23, 13, 24, 35, DateTimeKind.Utc).AddTicks(4234567);
        Assert.Equal("20141223_132435", SharingHelpers.GetDatedFileString(time, 0));
        Assert.Equal("20141223_132435_423", SharingHelpers.GetDatedFileString(time, 3));
        // Asking for 9 digits still gives 7, the resolution of ticks; 3 digits cut off rather than
        // round.
        Assert.Equal("20141223_132435_4234567", SharingHelpers.GetDatedFileString(time, 9));
        Assert.Throws<ArgumentOutOfRangeException>(() => SharingHelpers.GetDatedFileString(time, -1));
    }

    [Fact]
    public void PrintListsSeparatesListAndDictionaryItems()
    {
        Assert.Equal("1, 2, 3", PrintLists.Print(new[] { 1, 2, 3 }));
        // A dictionary entry prints as its key and value in brackets.
        Assert.Equal("[a, 1]", new Dictionary<string, int> { { "a", 1 } }.Print<Dictionary<string, int>, string, int>());
        Assert.Equal("a|b", new List<string> { "a", "b" }.Print("|"));
    }
}
