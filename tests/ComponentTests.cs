/*
 * Checks small scene pieces by driving the game with TestKit commands and reading scene objects:
 * the title player turns about 30 degrees a second, impact particles appear once a run starts and
 * are gone a second later, the rider's camera stays level while the body tilts, and Flags labels
 * its hit markers and drops them when the run restarts from the pause menu.
 */
using UnityEngine;
using Xunit;
using static TestKit;

/// <summary>The small components, in the example's scenes.</summary>
public class ComponentTests
{
    [Fact]
    public void ImpactParticlesGoTheTrickCameraStaysLevelAndTheTitlePlayerTurns()
    {
        FirstStart();
        Quaternion turned = Program.Find("TitlePlayer").transform.localRotation;
        Do("wait 1");
        // Precision 0 rounds both sides to whole degrees, so the turn over one waited second must
        // round to 30.
        Assert.Equal(30f, Program.Find("TitlePlayer").transform.localRotation.eulerAngles.y - turned.eulerAngles.y, 0);

        StartRun();
        GameObject impact = null;
        // Polls every 0.05 s for at most 100 rounds, about 5 seconds, until the clone exists.
        for (int i = 0; i < 100 && impact == null; i++)
        {
            Do("wait 0.05");
            impact = Program.Find("ImpactParticles(Clone)");
        }
        Assert.NotNull(impact);
        Do("wait 1.1");
        // Unity's overloaded == reports a destroyed object as null even though the C# reference is
        // still set, so this shows the particles were destroyed within 1.1 s.
        Assert.True(impact == null);

        while (Mathf.Abs(Rider.MainRigidBody.rotation) < 5) Do("wait 0.05");
        // Checked only after the body has tilted at least 5 degrees, so a near-zero z of the
        // camera's world quaternion means it is not tilting with the body.
        Assert.Equal(0, Rider.GetComponentInChildren<Camera>(true).transform.rotation.z, 3);
    }

    [Fact]
    public void FlagsPlaceLabelledMarkersAndClearThemOnReset()
    {
        FirstStart();
        StartRun();
        Flags flags = Object.FindObjectOfType<Flags>();
        flags.SetFirstHit(new Vector3(10, 20, 0), 12.345f);
        flags.SetFinalHit(new Vector3(30, 5, 0), 40f);
        flags.SetFinalHit(new Vector3(35, 5, 0), 45f);
        TextMesh[] labels = flags.GetComponentsInChildren<TextMesh>();
        // Labels use one decimal: 12.345 shows as 12.3, and the second final hit replaces the
        // first, leaving 45.0.
        Assert.Equal(new[] { "12.3", "45.0" }, System.Array.ConvertAll(labels, t => t.text));
        Assert.Equal(new Vector3(35, 5, 0), labels[1].transform.parent.position);
        // Without an argument the name runs from the marker down to the label, joined by an arrow;
        // with 0 it is the object's own name only.
        Assert.Equal("FinalPointMarker(Clone)→Label", labels[1].gameObject.GetFullName());
        Assert.Equal("Label", labels[1].gameObject.GetFullName(0));

        Do("click Pause", "click PauseRestart");
        Assert.Empty(flags.GetComponentsInChildren<TextMesh>());
    }
}
