/*
 * A SaveData change reaches PlayerPrefs within about half a second, is read back after Restart,
 * and loading scenes keeps the same single SaveData object.
 */
using UnityEngine;
using Xunit;

public class SaveDataTests
{
    [Fact]
    public void AChangeIsWrittenWithinHalfASecondAndReadBackAfterARestart()
    {
        TestKit.FirstStart();
        SaveData save = Object.FindObjectOfType<SaveData>();
        save["highScore"] = "1234";
        TestKit.Do("wait 0.55");
        Assert.Contains("1234", PlayerPrefs.GetString("savedata"));

        TestKit.Restart();
        SaveData kept = Object.FindObjectOfType<SaveData>();
        Assert.Equal("1234", kept["highScore"]);
        TestKit.Do("click Play", "scene title-scene");
        Assert.Same(kept, Assert.Single(Object.FindObjectsOfType<SaveData>()));
    }
}
