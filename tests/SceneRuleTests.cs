/*
 * Checks SaveData's write and input rules, the volume curve of a music slider, and how
 * CameraFollow clamps its view, all inside the loaded scenes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static TestKit;

/// <summary>Rules of save data, volume and the camera, run in the example's scenes.</summary>
public class SceneRuleTests
{
    [Fact]
    public void SaveDataSavesOnlyChangesAndRefusesEmptyKeysAndValues()
    {
        FirstStart();
        SaveData save = UnityEngine.Object.FindObjectOfType<SaveData>();
        save["k"] = "1";
        Do("wait 0.6");
        Assert.Equal("1", Saved()["k"]);
        // Clearing the stored data and setting the same value again writes nothing, so the key
        // stays absent until the value changes.
        PlayerPrefs.SetString("savedata", "{}");
        save["k"] = "1";
        Do("wait 0.6");
        Assert.False(Saved().ContainsKey("k"));
        save["k"] = "2";
        Do("wait 0.6");
        Assert.Equal("2", Saved()["k"]);

        // An empty key throws on both set and get, a null key throws ArgumentNullException, and a
        // null value throws.
        Assert.Throws<UnityException>(() => save[""] = "x");
        Assert.Throws<UnityException>(() => save[""]);
        Assert.Throws<ArgumentNullException>(() => save[null]);
        Assert.Throws<UnityException>(() => save["k"] = null);
    }

    /// <summary>
    /// Parses the saved JSON string with MiniJSON into a dictionary.
    /// </summary>
    private static Dictionary<string, object> Saved()
    {
        return (Dictionary<string, object>)MiniJSON.Json.Deserialize(PlayerPrefs.GetString("savedata"));
    }

    [Fact]
    public void VolumeFollowsACubeCurveFromSilentToFull()
    {
        FirstStart();
        VolumeManager music = Array.Find(UnityEngine.Object.FindObjectsOfType<VolumeManager>(), v => v.MixerParamName == "MusicVolume");
        float db;
        Do("click Settings", "slide Music 0");
        music.TargetMixer.GetFloat("MusicVolume", out db);
        Assert.Equal(-80f, db);
        Do("slide Music 0.8");
        music.TargetMixer.GetFloat("MusicVolume", out db);
        // The values fit dB = -80 × (1 - v)³: 0.8 gives -80 × 0.008 = -0.64, and 0 gives -80.
        Assert.Equal(-0.64f, db, 3);
        Assert.Equal(0.8f, PlayerPrefs.GetFloat("MusicVolume"), 3);
    }

    [Fact]
    public void CameraKeepsItsViewInsideItsLimits()
    {
        FirstStart();
        CameraFollow follow = new GameObject("Cam").AddComponent<CameraFollow>();
        Transform target = new GameObject("Target").transform;
        target.position = new Vector3(-50, 3, 0);
        follow.VerticalPadding = 10;
        follow.SetTrackedObject(target);
        follow.SetCamera();
        // With no limits the camera centres on the target.
        Assert.Equal(-50f, follow.transform.position.x, 3);
        Assert.Equal(3f, follow.transform.position.y, 3);

        follow.SetLimitLeft(0);
        follow.SetLimitBottom(1);
        follow.SetCamera();
        // The distance along z from the camera to the z = 0 plane gives the world point of the
        // view's lower-left corner.
        Vector3 corner = follow.Camera.ViewportToWorldPoint(new Vector3(0, 0, -follow.transform.position.z));
        Assert.Equal(0f, corner.x, 3);
        // With left and bottom limits set, that corner is pushed to (0, 1).
        Assert.Equal(1f, corner.y, 3);
    }
}
