// Registers the game's scenes with the stand-in's host, in the order Unity's build settings would list them.
using UnityEngine;
using UnityEngine.UI;
using static SceneKit;

public static partial class Scenes
{
    public static void Register()
    {
        Host.RegisterScene("title-scene", TitleScene);
        Host.RegisterScene("game-scene", GameScene);
        Host.RegisterScene("sandbox", Sandbox);
    }

    /// <summary>The prototype controls: a body over flat ground that squashes, charges and jumps on a tap.</summary>
    public static void Sandbox()
    {
        EventSystem();
        Physics2D.gravity = new Vector2(0, -30f);
        EdgeCollider2D ground = Add<EdgeCollider2D>("Ground");
        ground.points = new[] { new Vector2(-50, 0), new Vector2(50, 0) };

        GameObject marker = Obj("LandingMarker");
        Add<TextMesh>("Label", marker.transform);
        Prefab(marker);

        GameObject body = Obj("Body", null, 0, 5);
        Rigidbody2D rb = body.AddComponent<Rigidbody2D>();
        body.AddComponent<Collider2D>();
        Transform display = Art("Display", body.transform).transform;
        Slider power = Slider("Power", null);

        TapJumpForce tap = body.AddComponent<TapJumpForce>();
        tap.ForceBody = rb;
        tap.ForceStrengthDown = 20f;
        tap.ForceStrengthJump = 25f;
        tap.PowDisplay = power;
        tap.DisplayTransform = display;
        tap.SecsToFullPow = 1f;

        UpDownForce upDown = body.AddComponent<UpDownForce>();
        upDown.ForceBody = rb;
        upDown.ForceStrength = 60f;
        upDown.ForceMode = ForceMode2D.Force;
        upDown.DisplayTransform = Art("PushDisplay", body.transform).transform;

        body.AddComponent<SpawnOnCollision>().SpawnObject = marker;
        Text("Position", null);
        body.AddComponent<SandboxReadout>();
    }
}

/// <summary>Shows the sandbox body's position, as the prototype scene's debug text did.</summary>
public class SandboxReadout : MonoBehaviour
{
    private Text text;

    private void Start()
    {
        text = Program.Find("Position").GetComponent<Text>();
    }

    private void Update()
    {
        text.text = "x=" + transform.position.x.ToString("0.0") + " y=" + transform.position.y.ToString("0.0");
    }
}
