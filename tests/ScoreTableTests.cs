/*
 * Adds two results from a short tapped run to map score lists named map0, saves the speed list,
 * and loads a fresh table named map0-speed to check it holds the same entries in the same order,
 * field by field.
 */
using UnityEngine;
using Xunit;

public class ScoreTableTests
{
    [Fact]
    public void MapScoresFilledFromARunLoadBackInOrder()
    {
        TestKit.FirstStart();
        TestKit.Do("scene game-scene", "wait 1", "hold 0.3", "wait 5");
        PlayerStatTracker tracker = Object.FindObjectOfType<PlayerStatTracker>();
        HighScoreListManager.MapScoreLists lists = new HighScoreListManager.MapScoreLists("map0", 3);
        lists.AddResult(tracker, "first");
        // Two more seconds of running make the second result differ from the first.
        TestKit.Do("wait 2");
        lists.AddResult(tracker, "second");
        lists.Speed.Save();

        HighScores loaded = new HighScores("map0-speed", 3);
        loaded.Load();

        Score[] saved = lists.Speed.GetScores(), read = loaded.GetScores();
        Assert.Equal(2, read.Length);
        Assert.True(saved[0].ScoreValue > 0 && saved[0].Extra.StartsWith("["));
        // A result's extra text is the tracker's path points list, which starts with a bracket.
        Assert.Equal(tracker.GetPathPointsList(), System.Array.Find(saved, score => score.Name == "second").Extra);
        for (int i = 0; i < saved.Length; i++)
        {
            Assert.Equal(saved[i].Name, read[i].Name);
            Assert.Equal(saved[i].ScoreValue, read[i].ScoreValue);
            Assert.Equal(saved[i].Extra, read[i].Extra);
            Assert.Equal(saved[i].Timestamp, read[i].Timestamp);
            Assert.Equal(saved[i].Recent, read[i].Recent);
        }
    }
}
