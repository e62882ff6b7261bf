// The title scene: the main menu with its dialogs, the game-services buttons, the skin chooser and the title player.
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using static SceneKit;

public static partial class Scenes
{
    /// <summary>
    /// Builds the title scene in code. Shared mixer settings and skin materials come first, then
    /// the menu with its main buttons. Each popup is a hidden dialog whose first control is
    /// selected when it is shown. The controller is handed every dialog and button at the end, so
    /// the lambdas above can refer to it.
    /// </summary>
    public static void TitleScene()
    {
        EventSystem();
        SaveData();
        GameObject analytics = Obj("GoogleAnalytics");
        analytics.AddComponent<GoogleAnalyticsV4>();
        analytics.AddComponent<SingletonDontDestroy>();

        AudioMixer mixer = new AudioMixer { name = "Mixer" };
        // Both volume objects drive the same mixer. Each one's parameter name is the same as its
        // object name, "MusicVolume" or "SfxVolume".
        VolumeManager music = Volume("MusicVolume", mixer), sfx = Volume("SfxVolume", mixer);

        // One set of five body and five limb materials is shared by the title player and all five
        // skin previews.
        Material[] bodies = Array(5, i => new Material { name = "Body" + (i + 1) });
        Material[] limbs = Array(5, i => new Material { name = "Limbs" + (i + 1) });
        // The title player has no parent, so it keeps full scale and starts on skin 0.
        GameObject titlePlayer = Player("TitlePlayer", null, 0, bodies, limbs);
        titlePlayer.AddComponent<Rotate>().AngularRotation = new Vector3(0, 30, 0);

        GameObject menu = Obj("Menu");
        menu.AddComponent<AnalyticsScreenLog>().ScreenName = "Title";
        menu.AddComponent<PlatformDetectionHelpers>();
        SelectDefaultButton defaultButton = menu.AddComponent<SelectDefaultButton>();
        MainMenuController controller = menu.AddComponent<MainMenuController>();
        controller.GameplaySceneName = "game-scene";
        // Each platform hint carries a DeactivateByPlatform setting: the touch hint is marked for
        // TV, the remote hint for mobile.
        Text("TouchHint", menu.transform, "Tap a button").gameObject.AddComponent<DeactivateByPlatform>().DeactivateTV = true;
        Text("RemoteHint", menu.transform, "Press A to select").gameObject.AddComponent<DeactivateByPlatform>().DeactivateMobile = true;

        Button play = Button("Play", menu.transform, controller.StartGameplay);
        // Play is selected after a 0.5-second delay.
        defaultButton.SelectIfNoSelection = play;
        defaultButton.SelectDelay = 0.5f;
        Button settingsButton = Button("Settings", menu.transform, controller.ShowSettings);
        Button skinsButton = Button("Skins", menu.transform, controller.ShowSkinChooser);
        Button quitButton = Button("Quit", menu.transform, controller.ShowQuitDialog);

        SocialPlatformMgr social = Add<SocialPlatformMgr>("SocialPlatform");
        social.MainMenuController = controller;
        // The sign-in, achievements, leaderboard and sign-out buttons get no listener here; they
        // are handed to the social manager.
        social.SignInButton = Button("SignIn", menu.transform);
        SocialButton logos = social.SignInButton.gameObject.AddComponent<SocialButton>();
        logos.GoogleImage = Add<Image>("GoogleImage", social.SignInButton.transform);
        logos.GameCenterImage = Add<Image>("GameCenterImage", social.SignInButton.transform);
        social.AchievementsButton = Button("Achievements", menu.transform);
        social.LeaderboardButton = Button("Leaderboard", menu.transform);
        social.GPGSignOutButton = Button("SignOut", menu.transform);
        Button websiteButton = Button("Website", menu.transform);

        GameObject quit = Dialog("QuitDialog", menu.transform, "Quit");
        Button no = First(Button("No", quit.transform, controller.HidePopups));
        // The DoClickOnCancel sits on the No button, and its ClickOnCancel points at the Yes
        // button, which quits the game.
        no.gameObject.AddComponent<DoClickOnCancel>().ClickOnCancel = Button("Yes", quit.transform, controller.QuitGame);

        GameObject settings = Dialog("SettingsDialog", menu.transform, "Settings");
        ToggleController toggles = settings.AddComponent<ToggleController>();
        // Both toggle handlers ignore the new value and call TogglesUpdated. They capture toggles,
        // which is assigned before any toggle can change.
        toggles.tutorialToggle = First(Toggle("Tutorial", settings.transform, on => toggles.TogglesUpdated()));
        toggles.trickCamToggle = Toggle("TrickCam", settings.transform, on => toggles.TogglesUpdated());
        // Each slider takes the stored volume before its listener is added, so setting the
        // starting value does not call SetVolume back.
        VolumeSlider("Music", settings.transform, music);
        VolumeSlider("Sfx", settings.transform, sfx);
        Button("Back", settings.transform, controller.HidePopups);

        GameObject skins = Dialog("SkinsDialog", menu.transform, "Skins");
        SkinChooserManager chooser = skins.AddComponent<SkinChooserManager>();
        chooser.TitlePlayer = titlePlayer;
        chooser.selectedSprite = new Sprite { name = "Selected" };
        chooser.socialPlatformMgr = social;
        // Array hands each call its own i, so every skin button selects a different skin from 0 to
        // 4, not a shared last value.
        chooser.Buttons = Array(5, i => Button("Skin" + (i + 1), skins.transform, () => chooser.SelectSkin(i)).gameObject);
        // The first skin button's parent is the skins dialog, which has the SelectOnEnable that
        // First needs.
        First(chooser.Buttons[0].GetComponent<Button>());
        // Each preview is a child of its skin button, so Player scales it to 0.3 and gives it skin
        // index i.
        chooser.PlayerPrefabs = Array(5, i => Player("Preview" + (i + 1), chooser.Buttons[i].transform, i, bodies, limbs));
        chooser.Locks = Array(5, i => Text("Lock" + (i + 1), skins.transform, "Locked").gameObject);
        Button("Back", skins.transform, controller.HidePopups);

        GameObject signOut = Dialog("SignOutDialog", menu.transform, "SignOut");
        social.SignoutPanel = signOut;
        social.SignoutPrompt = Text("SignOutPrompt", signOut.transform, "Do you want to sign out?");
        First(Button("SignOutNo", signOut.transform, controller.HidePopups));
        // SignOutGPG is added first and HidePopups second, so sign-out runs before the popups
        // close.
        Button("SignOutYes", signOut.transform, social.SignOutGPG).onClick.AddListener(controller.HidePopups);

        // A null screen name means the website popup gets no screen log; the popup logs an
        // analytics event instead.
        GameObject website = Dialog("WebsitePopup", menu.transform, null);
        OpenURL url = website.AddComponent<OpenURL>();
        url.UrlOpenedOnEnable = "http://www.game-homepage.example/";
        AnalyticsEventLog opened = website.AddComponent<AnalyticsEventLog>();
        opened.Category = "Title";
        opened.Action = "open_website";
        opened.Label = "Website";
        First(Button("WebsiteBack", website.transform, controller.HidePopups));
        // The website button switches the OpenURL component on before it shows the popup.
        websiteButton.onClick.AddListener(() => { url.enabled = true; website.SetActive(true); });

        controller.QuitDialog = quit;
        controller.SettingsDialog = settings;
        controller.SkinChooserDialog = skins;
        controller.SignOutDialog = signOut;
        // Popups also lists the website popup, which has no field of its own on the controller.
        controller.Popups = new[] { quit, settings, skins, signOut, website };
        // ConvertAll hands the controller the nine main buttons as GameObjects.
        controller.MainButtons = System.Array.ConvertAll(new[] { play, settingsButton, skinsButton, quitButton, social.SignInButton,
            social.AchievementsButton, social.LeaderboardButton, social.GPGSignOutButton, websiteButton }, b => b.gameObject);

        static VolumeManager Volume(string param, AudioMixer mixer)
        {
            VolumeManager volume = Add<VolumeManager>(param);
            volume.TargetMixer = mixer;
            volume.MixerParamName = param;
            return volume;
        }

        static void VolumeSlider(string name, Transform parent, VolumeManager volume)
        {
            Slider slider = Slider(name, parent);
            slider.value = volume.GetVolume();
            slider.onValueChanged.AddListener(volume.SetVolume);
        }

        static GameObject Player(string name, Transform parent, int skin, Material[] bodies, Material[] limbs)
        {
            GameObject player = Obj(name, parent);
            // Only parented previews are shrunk to 0.3; a player with no parent stays at full
            // size.
            if (parent != null) player.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
            Transform t = player.transform;
            SkinManager skins = player.AddComponent<SkinManager>();
            skins.SkinIndex = skin;
            skins.BodyMeshRenderer = Art("Body", t, 0, 1);
            skins.FeetMeshRenderer = new[] { Art("LeftFoot", t, -0.2f, 0), Art("RightFoot", t, 0.2f, 0) };
            // The limb renderers hold both arms and both legs, four in all.
            skins.LimbsMeshRenderer = new[] { Art("LeftArm", t, -0.5f, 1.2f), Art("RightArm", t, 0.5f, 1.2f), Art("LeftLeg", t, -0.2f, 0.5f), Art("RightLeg", t, 0.2f, 0.5f) };
            skins.BodyMaterials = bodies;
            skins.LimbMaterials = limbs;
            return player;
        }

        // A popup: hidden at first, selects its first control when shown.
        static GameObject Dialog(string name, Transform parent, string screen)
        {
            GameObject dialog = Obj(name, parent);
            // The dialog is made inactive at once, so it starts hidden until something shows it.
            dialog.SetActive(false);
            if (screen != null) dialog.AddComponent<AnalyticsScreenLog>().ScreenName = screen;
            dialog.AddComponent<SelectOnEnable>();
            return dialog;
        }

        static T First<T>(T selectable) where T : Selectable
        {
            // This sets the SelectOnEnable on the control's parent. The parent must be one made by
            // Dialog, or GetComponent returns null and the assignment throws.
            selectable.transform.parent.GetComponent<SelectOnEnable>().ObjectToSelect = selectable;
            return selectable;
        }
    }
}
