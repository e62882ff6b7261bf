/*
 * Drives the sandbox prototype: holding the mouse charges a power slider and stretches a display,
 * releasing makes the body jump, each landing adds a text label, and the up and down arrows push
 * the body while scaling a push display.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestKit;

/// <summary>The prototype controls, in the sandbox scene.</summary>
public class SandboxTests
{
    [Fact]
    public void HoldingChargesAndReleasingJumpsArrowsPushAndLandingsAreMarked()
    {
        FirstStart();
        Do("scene sandbox", "wait 1");
        Transform body = Program.Find("Body").transform;
        // At start the scene holds one label reading 0.0.
        Assert.Equal(new[] { "0.0" }, Labels());

        Host.SetMouseButton(0, true);
        Do("wait 0.5");
        // Half a second of holding charges the slider to 0.5.
        Assert.Equal(0.5f, Find<Slider>("Power").value, 1);
        Assert.Equal(0.75f, Program.Find("Display").transform.localScale.y, 2);
        float rest = body.position.y;
        Host.SetMouseButton(0, false);
        Do("wait 0.3");
        Assert.True(body.position.y > rest + 1);
        Assert.Equal(1f, Program.Find("Display").transform.localScale.y);
        Do("wait 2");
        // The landing after the jump adds a second label.
        Assert.Equal(2, Labels().Length);

        Host.SetKey(KeyCode.UpArrow, true);
        Do("wait 0.5");
        Assert.True(body.position.y > rest + 0.5f);
        // Up scales the push display to 1.5 and down to 0.5.
        Assert.Equal(1.5f, Program.Find("PushDisplay").transform.localScale.y);
        Host.SetKey(KeyCode.UpArrow, false);
        Host.SetKey(KeyCode.DownArrow, true);
        Do("wait 0.1");
        Assert.Equal(0.5f, Program.Find("PushDisplay").transform.localScale.y);
    }

    /// <summary>
    /// Collects the text of every TextMesh in the scene, in the order FindObjectsOfType returns
    /// them.
    /// </summary>
    private static string[] Labels()
    {
        return System.Array.ConvertAll(Object.FindObjectsOfType<TextMesh>(), t => t.text);
    }
}
