/*
 * Checks the title scene: the menu's dialogs and Escape handling, settings that persist into the
 * next run, skins unlocked by achievements and worn in the game, game services sign-in and
 * sign-out, analytics screens and events, platform hints and the website link. Persistence is
 * checked by waiting for SaveData's write and then calling Restart, which keeps the save folder
 * that FirstStart clears.
 */
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static TestKit;

/// <summary>The title menu, settings, skins, game services, analytics, platform and URL, through the example's title scene.</summary>
public class TitleTests
{
    /// <summary>
    /// Looked up anew on each use, so it always finds the controller of the current scene.
    /// </summary>
    private static MainMenuController Menu { get { return Object.FindObjectOfType<MainMenuController>(); } }

    [Fact]
    public void MenuShowsOneDialogAtATimeAndEscapeClosesItOrAsksToQuit()
    {
        FirstStart();
        // While Settings is open the Skins click is ignored and Play is disabled.
        Do("click Settings", "click Skins");
        Assert.True(Menu.SettingsDialog.activeSelf);
        Assert.False(Menu.SkinChooserDialog.activeSelf);
        Assert.False(Find<Button>("Play").interactable);

        Do("key Escape");
        Assert.False(Menu.SettingsDialog.activeSelf);
        Assert.True(Find<Button>("Play").interactable);
        // Closing a dialog returns the selection to the button that opened it.
        Assert.Equal("Settings", EventSystem.current.currentSelectedGameObject.name);

        Do("key Escape");
        Assert.True(Menu.QuitDialog.activeSelf);
        Do("click No");
        Assert.False(Menu.QuitDialog.activeSelf);
        // The first Escape opens the quit dialog again and the second, while it is shown, requests
        // quitting.
        Do("key Escape", "key Escape");
        Assert.True(Host.QuitRequested);

        FirstStart();
        Do("click Play");
        Assert.Equal("game-scene", Host.ActiveScene);
    }

    [Fact]
    public void SettingsAreSavedAndUsedByTheNextRun()
    {
        FirstStart();
        Do("click Settings", "click Tutorial", "click TrickCam", "slide Music 0.5");
        Assert.Equal(0, PlayerPrefs.GetInt("tutorialEnabled"));
        Assert.Equal(0, PlayerPrefs.GetInt("trickcamEnabled"));
        VolumeManager music = System.Array.Find(Object.FindObjectsOfType<VolumeManager>(), v => v.MixerParamName == "MusicVolume");
        music.TargetMixer.GetFloat("MusicVolume", out float db);
        // Slider 0.5 gives -80 × 0.5³ = -10 dB.
        Assert.Equal(-10f, db, 3);

        Do("key Escape", "click Quit", "click Yes");
        Restart();
        Do("click Settings");
        Assert.False(Find<Toggle>("Tutorial").isOn);
        Assert.Equal(0.5f, Find<Slider>("Music").value, 3);
        Do("key Escape", "click Play", "wait 1");
        // The saved tutorial setting hides the tutorial in the next run.
        Assert.False(TheGame.TutorialHelp.activeSelf);
        Do("hold 0.3");
        WaitFor("JUMPING", 3);
        Do("wait 0.5");
        // Mid-jump the rider's own camera and the follow camera sit at different positions.
        Assert.NotEqual(Rider.GetComponentInChildren<Camera>(true).transform.position, Object.FindObjectOfType<CameraFollow>().transform.position);
    }

    [Fact]
    public void SkinsUnlockWithAchievementsAndTheChoiceIsWorn()
    {
        FirstStart();
        Do("click Skins");
        // On a first start only skin 1 is shown and skin 2 is locked.
        Assert.True(Shown("Skin1"));
        Assert.False(Shown("Skin2"));
        Assert.True(Shown("Lock2"));

        Social.ReportProgress(SocialPlatformMgr.Inst.GetAchievementIdAtIndex(0), 100, null);
        Social.ReportProgress(SocialPlatformMgr.Inst.GetAchievementIdAtIndex(3), 100, null);
        // The wait lets the unlocks be saved before the restart.
        Do("wait 0.6");
        Restart();
        Do("click Skins");
        // Completing achievements 0 and 3 unlocks skin 3 but not skin 4.
        Assert.True(Shown("Skin3"));
        Assert.False(Shown("Skin4"));
        Do("click Skin3");
        // Skin 3 is stored as index 2.
        Assert.Equal("2", Object.FindObjectOfType<SaveData>()["skinIndex"]);
        Assert.Equal("Body3", Program.Find("TitlePlayer").GetComponent<SkinManager>().BodyMeshRenderer.material.name);

        Do("key Escape", "click Play", "wait 0.1");
        SkinManager worn = Object.FindObjectOfType<Player>().GetComponent<SkinManager>();
        // The game's rider wears the same material instance the chosen index names.
        Assert.Same(worn.BodyMaterials[2], worn.BodyMeshRenderer.material);

        Do("scene title-scene", "wait 0.1", "click SignOut", "click SignOutYes", "wait 0.6");
        Restart();
        Do("click Skins");
        Assert.True(Shown("Skin1"));
        // After signing out and restarting, the achievement unlocks are gone.
        Assert.False(Shown("Skin3"));
    }

    [Fact]
    public void GameServicesSignInShowTheirViewsAndSignOut()
    {
        FirstStart();
        Assert.True(Social.localUser.authenticated);
        Assert.False(Shown("SignIn"));
        Do("click Achievements", "click Leaderboard");
        Assert.Contains(Host.Printed, line => line.StartsWith("Social achievements UI"));
        Assert.Contains(Host.Printed, line => line.StartsWith("Social leaderboard UI"));

        StartRun();
        WaitFor("JUMPING", 3);
        WaitFor("GROUNDED", 6);
        NearTheEnd();
        WaitFor("FINISH", 3);
        string score = "ANDROID_LEADERBOARD_ID_1: Local Player " + Tracker.GetTotalScore();
        // The local game services report five achievements.
        Social.LoadAchievements(loaded => Assert.Equal(5, loaded.Length));
        Do("scene title-scene", "click Leaderboard");
        // The last printed line shows the run's total score on the leaderboard.
        Assert.Equal("Social leaderboard UI: " + score, Host.Printed[Host.Printed.Count - 1]);

        Do("click SignOut");
        Assert.Equal("Do you want to sign out Local Player?", Find<Text>("SignOutPrompt").text);
        Do("click SignOutYes");
        Assert.False(Social.localUser.authenticated);
        Assert.True(Shown("SignIn"));
        Do("wait 0.6");
        Restart();
        // Signing out is saved, so the next start stays signed out until SignIn is clicked.
        Assert.False(Social.localUser.authenticated);
        Do("click SignIn");
        Assert.True(Shown("SignOut"));
    }

    [Fact]
    public void ScreensAndEventsReachAnalytics()
    {
        FirstStart();
        Do("click Skins", "click Skin1", "key Escape", "click Play", "wait 1", "hold 0.3");
        Assert.Contains("GA screen Title", Host.Printed);
        Assert.Contains("GA screen Skins", Host.Printed);
        Assert.Contains("GA event Game/select_skin/Select Player Skin/0", Host.Printed);
        Assert.Contains("GA event Game/game_start/Began a new game/1", Host.Printed);
    }

    [Fact]
    public void PlatformHintsHideOnTelevisionOrMobile()
    {
        // A television start shows the remote hint only; a normal start shows the touch hint only.
        FirstStart(television: true);
        Assert.False(Shown("TouchHint"));
        Assert.True(Shown("RemoteHint"));
        FirstStart();
        Assert.True(Shown("TouchHint"));
        Assert.False(Shown("RemoteHint"));
    }

    [Fact]
    public void TheWebsiteOpensEachTimeItIsShown()
    {
        FirstStart();
        Do("click Website", "key Escape", "click Website");
        // Each click on Website opens the page again, so two clicks print two open lines.
        Assert.Equal(2, Host.Printed.FindAll(line => line == "Open URL http://www.game-homepage.example/").Count);
    }
}
