// The game scene: the run itself, with the player prefab, HUD, pause menu and results screen.
using UnityEngine;
using UnityEngine.UI;
using static SceneKit;

public static partial class Scenes
{
    /// <summary>
    /// Builds the game scene in code. Global physics and the scene-wide objects come first. The
    /// run's systems are then made as children of the Game object, and the HUD under a separate
    /// top-level "Canvas" object. Most parts are handed to Game or to their owning component
    /// through public fields rather than found by name.
    /// </summary>
    public static void GameScene()
    {
        // Physics2D.gravity is a global setting that is not tied to a scene, so each builder sets
        // its own value; the sandbox scene uses -30 instead of this -20.
        Physics2D.gravity = new Vector2(0, -20f);
        EventSystem();
        // This adds a SaveData only when none already exists, so one carried over from the title
        // scene is reused rather than duplicated.
        SaveData();
        Add<AnalyticsScreenLog>("AnalyticsScreenLog").ScreenName = "Game";

        Game game = Add<Game>("Game");
        // Terrain, camera, input, stats, flags, high scores and sounds are all parented under this
        // transform; the HUD, screenshot helper and background are not.
        Transform root = game.transform;

        TerrainManager terrain = Add<TerrainManager>("TerrainManager", root);
        terrain.SlopeSurfaceMesh = TerrainMesh("SlopeSurfaceMesh", terrain.transform);
        terrain.SideWallMesh = TerrainMesh("SideWallMesh", terrain.transform);
        terrain.EdgeCapMesh = TerrainMesh("EdgeCapMesh", terrain.transform);
        // No field keeps this collider; it exists only as a child of the terrain object.
        Add<EdgeCollider2D>("TerrainCollider", terrain.transform);
        terrain.treeSample = Art("Tree", terrain.transform).gameObject;
        // The tree sample is switched off, so the sample itself never shows in the scene.
        terrain.treeSample.SetActive(false);

        Camera camera = Add<Camera>("GameCamera", root);
        // The camera sits 30 units in front of the z = 0 play plane, local to the Game root.
        camera.transform.localPosition = new Vector3(0, 0, -30);
        // LateUpdate runs after every Update of the frame, so the follow uses the player's
        // position after that frame has moved it.
        camera.gameObject.AddComponent<CameraFollow>().UpdateType = UpdateTypes.LATE_UPDATE;

        Add<PlayerInput>("PlayerInput", root);
        Add<PlayerStatTracker>("PlayerStatTracker", root);
        Flags flags = Add<Flags>("Flags", root);
        // Marker returns a prefab, so these flag markers are assets for Flags to copy, not objects
        // in the scene.
        flags.FirstPointMarker = Marker("FirstPointMarker");
        flags.FinalPointMarker = Marker("FinalPointMarker");
        Add<HighScoreListManager>("HighScoreListManager", root);

        Transform sounds = Obj("Sounds", root).transform;
        game.SfxOnJump = Add<AudioSource>("SfxOnJump", sounds);
        game.SfxOnCrash = Add<AudioSource>("SfxOnCrash", sounds);
        game.SfxOnLoseStreak = Add<AudioSource>("SfxOnLoseStreak", sounds);
        game.SfxCountdownBeep = Add<AudioSource>("SfxCountdownBeep", sounds);
        game.MusicTrack = Add<AudioSource>("MusicTrack", sounds);
        // Fourteen trick sounds are made, named TrickSfx1 to TrickSfx14 because index i gets the
        // name i + 1.
        game.RandomTrickSfx = Array(14, i => Add<AudioSource>("TrickSfx" + (i + 1), sounds));

        // PlayerPrefab marks the whole player object as a prefab and hands back its Player
        // component, so Game holds an asset to instantiate rather than a live player.
        game.PlayerPrefab = PlayerPrefab();
        game.TakeScreenshots = true;
        game.ScoreForAchievement = 50000;
        game.HeightForAchievement = 50;

        Transform hud = Obj("Canvas").transform;
        game.TextDisplay = Text("State", hud);
        game.TimerDisplay = Text("Timer", hud);
        game.ScoreDisplay = Text("Score", hud);
        game.MultiplierDisplay = Text("Multiplier", hud);

        JumpStatsDisplay jumpStats = Add<JumpStatsDisplay>("JumpStats", hud);
        jumpStats.DistanceDisplay = Text("JumpDistance", jumpStats.transform);
        jumpStats.HeightDisplay = Text("JumpHeight", jumpStats.transform);
        jumpStats.AirtimeDisplay = Text("JumpAirtime", jumpStats.transform);
        jumpStats.MultDisplay = Text("JumpMultiplier", jumpStats.transform);
        game.JumpStatDisplay = jumpStats;

        // Index 0 is the failed landing; indexes 1 to 4 are the bonus labels, and each label is
        // also the text shown on screen.
        string[] bonuses = { "FAILED", "+100", "+250", "+500", "+1,000" };
        game.LandingBonusDisplays = Array(bonuses.Length, i =>
        {
            // The object name comes from the label text: for "+1,000", Substring(1) gives "1,000"
            // and Replace gives "1000", so the object is named "LandingBonus1000". Index 0 is
            // named "LandingFailed" instead.
            Text text = Text(i == 0 ? "LandingFailed" : "LandingBonus" + bonuses[i].Substring(1).Replace(",", ""), hud, bonuses[i]);
            // Every landing text gets its own 1.5-second animation that works with the game
            // camera.
            JumpLandingAnimation landing = text.gameObject.AddComponent<JumpLandingAnimation>();
            landing.AnimationTime = 1.5f;
            landing.SceneCamera = camera;
            return text;
        });

        JumpScoreAnimation jumpScore = Add<JumpScoreAnimation>("JumpScore", hud);
        jumpScore.AnimationTime = 3f;
        // The score text is not stored anywhere; it exists only as the child of the JumpScore
        // animation object.
        Text("JumpScoreText", jumpScore.transform);

        TutorialHelper tutorial = Add<TutorialHelper>("TutorialHelp", hud);
        tutorial.Finger = Add<Image>("Finger", tutorial.transform).transform;
        // Game receives the tutorial's GameObject, not the TutorialHelper component.
        game.TutorialHelp = tutorial.gameObject;

        // The pause button sits in its own root, separate from the pause menu, so each root can be
        // shown or hidden on its own.
        game.PauseControlsRoot = Obj("PauseControls", hud);
        Button("Pause", game.PauseControlsRoot.transform, game.TogglePause);
        game.PauseMenuRoot = Obj("PauseMenu", hud);
        Button("Resume", game.PauseMenuRoot.transform, game.SetResume);
        // Restart in the pause menu and Restart in the end-of-run controls both call the same
        // game.Reset.
        Button("PauseRestart", game.PauseMenuRoot.transform, game.Reset);
        Button("PauseTitle", game.PauseMenuRoot.transform, game.GoToTitleScreen);
        game.GameControlsRoot = Obj("GameControls", hud);
        Button("Restart", game.GameControlsRoot.transform, game.Reset);
        Button("Title", game.GameControlsRoot.transform, game.GoToTitleScreen);

        GameResultsScreen results = Add<GameResultsScreen>("ResultsScreen", hud);
        results.DistanceDisplay = Text("Distance", results.transform);
        results.AirtimeDisplay = Text("Airtime", results.transform);
        results.HeightDisplay = Text("Height", results.transform);
        results.ScoreDisplay = Text("FinalScore", results.transform);
        // Each of the three RawImages sits inside its own ScreenshotSlotN object under the results
        // screen; Game keeps only the images.
        game.ScreenshotDisplays = Array(3, i => Add<RawImage>("Screenshot" + (i + 1), Obj("ScreenshotSlot" + (i + 1), results.transform).transform));
        // The parent of the first image is ScreenshotSlot1, so the Share button goes in the first
        // slot beside the image it shares.
        Button share = Button("Share", game.ScreenshotDisplays[0].transform.parent);
        ShareRawImageAsScreenshot sharer = share.gameObject.AddComponent<ShareRawImageAsScreenshot>();
        sharer.ImageSource = game.ScreenshotDisplays[0];
        // The listener is added here because the button was made without one, and it needs the
        // sharer component, which is created only after the button exists.
        share.onClick.AddListener(sharer.ShareImage);
        game.ResultsScreen = results;

        ScreenshotHelper screenshots = Add<ScreenshotHelper>("ScreenshotHelper");
        screenshots.ScreenshotWidth = 640;
        // The sizes are 640 by 360 pixels, a 16:9 frame.
        screenshots.ScreenshotHeight = 360;

        RepeatingBackground background = Add<RepeatingBackground>("Background");
        background.CameraToFill = camera;
        // At z = 80 the mountains lie behind the z = 0 play plane as seen from the camera at z =
        // -30; they are scaled to 200 by 120.
        Art("Mountains", background.transform, 0, 230, 80).transform.localScale = new Vector3(200, 120, 1);
    }

    private static MeshFilter TerrainMesh(string name, Transform parent)
    {
        MeshFilter filter = Add<MeshFilter>(name, parent);
        // Each terrain mesh gets a new material named after the mesh, so no two renderers share
        // one.
        filter.gameObject.AddComponent<MeshRenderer>().material = new Material { name = name };
        return filter;
    }

    private static GameObject Marker(string name)
    {
        // The marker has no parent because it becomes a prefab rather than part of the scene
        // hierarchy.
        GameObject marker = Obj(name);
        Add<TextMesh>("Label", marker.transform);
        return Prefab(marker);
    }

    /// <summary>
    /// Builds the player as one object tree, marks it as a prefab at the end and returns its Player
    /// component.
    /// </summary>
    private static Player PlayerPrefab()
    {
        GameObject go = Obj("Player");
        SkinManager skin = go.AddComponent<SkinManager>();
        // Five body materials and five limb materials are made, named Body1 to Body5 and Limb1 to
        // Limb5.
        skin.BodyMaterials = Array(5, i => new Material { name = "Body" + (i + 1) });
        skin.LimbMaterials = Array(5, i => new Material { name = "Limb" + (i + 1) });
        Player player = go.AddComponent<Player>();

        Rigidbody2D body = go.AddComponent<Rigidbody2D>();
        body.mass = 4f;
        // Two colliders are added: a solid 1 by 1.5 box and a taller 1 by 2 trigger.
        go.AddComponent<Collider2D>().size = new Vector2(1f, 1.5f);
        Collider2D trigger = go.AddComponent<Collider2D>();
        trigger.isTrigger = true;
        trigger.size = new Vector2(1f, 2f);
        player.MainRigidBody = body;

        string[] clips = { "Trick-00", "Trick-01", "Trick-02", "Trick-03", "Trick-04", "Trick-05", "Trick-06",
            "Trick-07", "Trick-09", "Trick-10", "Winning", "Idle-01", "Idle" };
        // Clip lengths grow by 0.04 s per index: "Trick-00" at index 0 lasts 0.5 s, and "Idle" at
        // index 12 lasts 0.5 + 0.48 = 0.98 s.
        go.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController
        {
            animationClips = Array(clips.Length, i => new AnimationClip { name = clips[i], length = 0.5f + 0.04f * i })
        };
        // These four audio sources are children named after their sounds; no field keeps them.
        foreach (string sound in new[] { "loopingsnow", "snowjumping", "snowlanding", "loopingwind" })
            Add<AudioSource>(sound, go.transform);
        Add<ParticleSystem>("snow", go.transform);
        Add<ParticleSystem>("trick", go.transform);

        Camera trickCamera = Add<Camera>("TrickCamera", go.transform);
        trickCamera.transform.localPosition = new Vector3(4f, 1f, -12f);
        // The trick camera starts disabled at offset (4, 1, -12) from the player, and its rotation
        // is locked.
        trickCamera.enabled = false;
        trickCamera.gameObject.AddComponent<LockTransform>().LockRotation = true;

        player.RagdollRoot = Obj("RagdollRoot", go.transform);
        // The five ragdoll parts are placed at fixed offsets under RagdollRoot, with the legs
        // lowest at -0.45 and the head highest at 0.65.
        MeshRenderer legs = RagdollPart(player, "legs", 0, -0.45f, out _);
        // Only the torso's joint is kept, in player.TorsoLegJoint; the joints of the other parts
        // go unused in this method.
        MeshRenderer torso = RagdollPart(player, "torso", 0, 0.15f, out player.TorsoLegJoint);
        RagdollPart(player, "head", 0, 0.65f, out _);
        MeshRenderer armLeft = RagdollPart(player, "armLeft", -0.35f, 0.2f, out _);
        MeshRenderer armRight = RagdollPart(player, "armRight", 0.35f, 0.2f, out _);
        skin.BodyMeshRenderer = torso;
        // The legs mesh is used for the feet, and the two arm meshes are the limbs; the head mesh
        // is not handed to the skin.
        skin.FeetMeshRenderer = new[] { legs };
        skin.LimbsMeshRenderer = new[] { armLeft, armRight };

        GameObject impact = Obj("ImpactParticles");
        impact.AddComponent<ParticleSystem>();
        // Each copy of the impact particles is destroyed one second after it is made.
        impact.AddComponent<SelfDestruct>().DestroyDelaySecs = 1f;
        player.ImpactParticlesPrefab = Prefab(impact);

        // This marks the player tree as a prefab. It is called last so every child and component
        // above is part of it.
        Prefab(go);
        return player;
    }

    /// <summary>
    /// Adds one ragdoll part at (x, y) under the player's RagdollRoot and returns its art renderer.
    /// The part's joint is passed back through joint.
    /// </summary>
    private static MeshRenderer RagdollPart(Player player, string name, float x, float y, out AnchoredJoint2D joint)
    {
        GameObject part = Obj(name, player.RagdollRoot.transform, x, y);
        part.AddComponent<Rigidbody2D>();
        Collider2D collider = part.AddComponent<Collider2D>();
        collider.size = new Vector2(0.4f, 0.4f);
        // The part's 0.4 by 0.4 collider starts disabled.
        collider.enabled = false;
        joint = part.AddComponent<AnchoredJoint2D>();
        // connectedAnchor takes the part's own offset; for the torso that is (0, 0.15).
        joint.connectedAnchor = new Vector2(x, y);
        MeshRenderer art = Art(name + "Mesh", part.transform);
        // The art is scaled to 0.4, the same size as the part's collider.
        art.transform.localScale = Vector3.one * 0.4f;
        return art;
    }
}
