/*
 * Wraps Unity's Social API, with Google Play Games activated as the platform, for sign-in,
 * achievements and leaderboards, and maps the AchievementTypes and LeaderboardTypes enums to
 * per-platform ID tables. Awake registers the single instance, activates the platform and wires
 * the menu buttons. Start finds SaveData and may sign in automatically. Update shows either the
 * sign-in button or the signed-in buttons, depending on authentication state. After a successful
 * sign-in, achievement progress is loaded asynchronously into a cache, which later unlock reports
 * and unlock queries consult. SaveData persists the "signedInToSocial" and "launched" flags across
 * launches.
 */
using UnityEngine;

#pragma warning disable 0618

using UnityEngine.SocialPlatforms;

public enum AchievementTypes
{
    BigAir, GreatScore, AllTricks, Games100, Games1000
}

public enum LeaderboardTypes
{
    HighScore
}

public class SocialPlatformMgr: MonoBehaviour {

    /// <summary>
    /// Assigned in Awake, which throws if it is already set, so a scene may hold only one manager.
    /// </summary>
    public static SocialPlatformMgr Inst { get; private set; }

    /// <summary>
    /// Entry order must match AchievementTypes, because enum values are cast to int and used as
    /// indexes; there are five entries for five enum values.
    /// </summary>
    static readonly string[] achievement_ids_android = new string[]{
        "ANDROID_ACHIEVEMENT_ID_1", // Novice
        "ANDROID_ACHIEVEMENT_ID_2", // Experienced
        "ANDROID_ACHIEVEMENT_ID_3", // Master
        "ANDROID_ACHIEVEMENT_ID_4", // Addicted
        "ANDROID_ACHIEVEMENT_ID_5", // Jackpot
    };
    static readonly string[] leaderboard_ids_android = new string[]{
        "ANDROID_LEADERBOARD_ID_1", // BEST
    };

    static readonly string[] achievement_ids_ios = new string[]{
        "IOS_ACHIEVEMENT_ID_1", // Novice
        "IOS_ACHIEVEMENT_ID_2", // Experienced
        "IOS_ACHIEVEMENT_ID_3", // Master
        "IOS_ACHIEVEMENT_ID_4", // Addicted
        "IOS_ACHIEVEMENT_ID_5", // Jackpot
    };
    /// <summary>
    /// LeaderboardTypes has only HighScore, so ReportLeaderboardScore can reach only index 0 here.
    /// The table's length also decides which leaderboard UI OpenLeaderboard shows.
    /// </summary>
    static readonly string[] leaderboard_ids_ios = new string[]{
        "IOS_LEADERBOARD_ID_1", // BestWin
        "IOS_LEADERBOARD_ID_2", // XP
        "IOS_LEADERBOARD_ID_3", // Ranking
    };

    /// <summary>
    /// Chosen on every access from Application.platform, so any platform other than Android,
    /// including the editor, uses the iOS tables.
    /// </summary>
    private string[] achievement_ids {
        get { 
            return Application.platform == RuntimePlatform.Android ? achievement_ids_android : achievement_ids_ios;
        }
    }
    private string[] leaderboard_ids {
        get {
            return Application.platform == RuntimePlatform.Android ? leaderboard_ids_android : leaderboard_ids_ios;
        }
    }
    public UnityEngine.UI.Button SignInButton;
    public UnityEngine.UI.Button AchievementsButton;
    public UnityEngine.UI.Button LeaderboardButton;
    public UnityEngine.UI.Button GPGSignOutButton;
    public GameObject SignoutPanel;
    public MainMenuController MainMenuController;
    public UnityEngine.UI.Text SignoutPrompt;

    private SaveData saveData;
    /// <summary>
    /// Stays null until the LoadAchievements callback runs after sign-in; ReportAchievementUnlocked
    /// and IsAchievementUnlocked both read it.
    /// </summary>
    private IAchievement[] loadedAchievements;
    private IAchievementDescription[] loadedAchievementDescs;

    /// <summary>
    /// Progress is a percentage, and the default of 100 means fully unlocked. The call returns
    /// without reporting while the user is not authenticated.
    /// </summary>
    public void ReportAchievementUnlocked(AchievementTypes achType, float progress = 100) {
        if (!Social.localUser.authenticated) {
            return;
        }
        // For example, 150 becomes 100 and -5 becomes 0.
        progress = Mathf.Clamp(progress, 0, 100);
        string id = achievement_ids[(int)achType];

        // if already unlocked, ignore 
        if (loadedAchievements != null) {
            // A cached entry with the same ID and at least this progress makes the report
            // redundant: cached 100 and requested 50 returns here. If the cache has not loaded
            // yet, the report always goes out.
            for (int i=0; i<loadedAchievements.Length; ++i) {
                if (loadedAchievements[i].id == id && loadedAchievements[i].percentCompleted >= progress) {
                    return;
                }
            }
        }

        // Asynchronous, and the callback only logs, so loadedAchievements is not updated; later
        // calls are filtered against the snapshot loaded at sign-in.
        Social.ReportProgress(id, progress, (bool success) => {
            Debug.Log("Achievement reported. id="+id+", complete="+progress +"%, success="+success);
        });
    }

    /// <summary>
    /// When the user is unauthenticated, the score is logged and dropped, not queued.
    /// </summary>
    public void ReportLeaderboardScore(long val, LeaderboardTypes category) {
        if (!Social.localUser.authenticated) {
            Debug.Log("ReportLeaderboardScore failed - Social platform is not initialized or player could not be authenticated.");
            return;
        }

        Social.ReportScore(val, leaderboard_ids[(int)category], (bool success) => {
            Debug.Log("Reported to leaderboard. type="+category+", value="+val+", success="+success);
        });
    }

    public void OpenLeaderboard() {
        // The Android table has one ID, so that leaderboard opens directly through Play Games. The
        // iOS table has three, so the platform's general leaderboard screen is shown.
        if (leaderboard_ids.Length == 1) {
            (Social.Active as GooglePlayGames.PlayGamesPlatform).ShowLeaderboardUI(leaderboard_ids[0]);
        } else {
            Social.Active.ShowLeaderboardUI();
        }
    }

    /// <summary>
    /// Setting the flag to "false" stops Start from signing in automatically on later launches,
    /// because "launched" is already set by then.
    /// </summary>
    public void SignOutGPG() {
        if (!Social.localUser.authenticated) {
            return;
        }

        (Social.Active as GooglePlayGames.PlayGamesPlatform).SignOut();
        saveData["signedInToSocial"] = "false";

        if (SignoutPanel != null) {
            SignoutPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Runs before any Start, so the buttons are wired and the platform is active before Start
    /// tries to sign in.
    /// </summary>
    void Awake() {
        if (Inst != null) {
            throw new UnityException("Duplicate SocialPlatformMgr in scene!");
        }

        Inst = this;

        // Makes Play Games the Social.Active platform, which every later Social call goes through.
        GooglePlayGames.PlayGamesPlatform.Activate();

        // SignInButton is used here and in Update without a null check, so it has to be assigned.
        SignInButton.onClick.AddListener(() => {
            authenticate();
        });

        if (LeaderboardButton != null) {
            LeaderboardButton.onClick.AddListener(() => {
                OpenLeaderboard();
            });
        }

        if (AchievementsButton != null) {
            AchievementsButton.onClick.AddListener(() => {
                Social.ShowAchievementsUI();
            });
        }

        // This button only fills in the prompt and asks MainMenuController for a confirmation
        // dialog; the actual sign-out happens in SignOutGPG.
        if (GPGSignOutButton != null) {
            GPGSignOutButton.onClick.AddListener(() => {
                if (SignoutPrompt == null || MainMenuController == null) {
                    Debug.LogError("Prompt and controller not configured for signing out!");
                    return;
                }

                if (!Social.localUser.authenticated) {
                    Debug.LogError("Attempting to sign-out user that isn't signed in!");
                    return;
                }

                string name = Social.localUser.userName;
                // An empty user name leaves the prompt's existing text in place.
                if (name.Length > 0) {
                    SignoutPrompt.text = "Do you want to sign out " + name + "?";
                }

                MainMenuController.ShowSignOutDialog();
            });
        }

    }


    /// <summary>
    /// Runs after every Awake, so a SaveData object in the scene can be found; without one the
    /// manager throws.
    /// </summary>
    void Start() {
        saveData = FindObjectOfType<SaveData>();
        if (saveData == null) {
            throw new UnityException("No SaveData object found!");
        }

        // Signs in when the last session ended signed in, or on first launch, when "launched" is
        // empty. After a declined first sign-in, "signedInToSocial" is "false" and "launched" is
        // "true", so the user is not prompted again.
        if (saveData["signedInToSocial"] == "true" || string.IsNullOrEmpty(saveData["launched"])) {
            authenticate();
        }

        // Written after the check so the first-launch test still sees the old, empty value.
        saveData["launched"] = "true";
    }



    /// <summary>
    /// Runs every frame: the sign-in button is visible only while unauthenticated, and the other
    /// three buttons only while authenticated.
    /// </summary>
    void Update() {
        bool signInVisible = !Social.localUser.authenticated;
        SignInButton.gameObject.SetActive(signInVisible);

        // Unity's object test counts destroyed buttons as absent.
        if (LeaderboardButton) {
            LeaderboardButton.gameObject.SetActive(!signInVisible);
        }
        if (AchievementsButton) {
            AchievementsButton.gameObject.SetActive(!signInVisible);
        }
        if (GPGSignOutButton) {
            GPGSignOutButton.gameObject.SetActive(!signInVisible);
        }
    }

    /// <summary>
    /// On success the flag is persisted and achievements are loaded. A user who is already
    /// authenticated goes straight to loading. The final log runs immediately, before the callback.
    /// </summary>
    private void authenticate() {
        if (!Social.localUser.authenticated) {
            Social.localUser.Authenticate((bool success) => {

                Debug.Log("Sign in was... " + (success ? "successful" : "unsuccessful"));

                if (success) {
                    saveData["signedInToSocial"] = "true";
                    onSignInSuccess();
                } else {
                    saveData["signedInToSocial"] = "false";
                }

            });
        } else {
            Debug.Log("User is already signed in.");
            onSignInSuccess();
        }

        Debug.Log("Platform is "+Social.Active);
    }

    /// <summary>
    /// Two independent asynchronous loads, each of which fills its own field when its callback
    /// runs.
    /// </summary>
    private void onSignInSuccess() {

        Debug.Log("Loading achievements...");
        Social.LoadAchievements((IAchievement[] ach) => {
            if (ach.Length < 1) {
                Debug.LogError("No achievements found.");
            } else {
                Debug.Log("Loaded achievement: " + PrintLists.Print(ach));
            }
            // Stored even when empty; IsAchievementUnlocked treats a zero-length cache as not
            // loaded.
            loadedAchievements = ach; 
        });

        Social.LoadAchievementDescriptions((IAchievementDescription[] ach) => {
            if (ach.Length < 1) {
                Debug.LogError("No achievement data found.");
            }
            loadedAchievementDescs = ach;
            if (loadedAchievementDescs != null) {
                Debug.Log("Loaded achievement: " + PrintLists.Print(loadedAchievementDescs));
            }
        });
    }

    /// <summary>
    /// Converts the enum to the current platform's ID through the same index mapping.
    /// </summary>
    public bool IsAchievementUnlocked(AchievementTypes achType) {
        return IsAchievementUnlocked(achievement_ids[(int)achType]);
    }

    /// <summary>
    /// Returns false for an empty ID, a cache that has not loaded, or an ID absent from the cache;
    /// otherwise returns the entry's completed flag.
    /// </summary>
    public bool IsAchievementUnlocked(string id) {
        if (id.Length == 0) {
            Debug.LogError("Illegal achievement id queried");
            return false;
        }

        if (loadedAchievements == null || loadedAchievements.Length <= 0) {
            Debug.Log("Achievements have not been loaded");
            return false;
        }

        IAchievement ach = getAchievementById(id);
        if (ach == null) {
            Debug.LogError("Checking for achievement "+ id + " but does not exist");
            return false;
        }

        bool unlocked = ach.completed;
        Debug.Log ("Achievement " + id + " is " + (unlocked ? "unlocked" : "locked"));
        return unlocked;

    }

    /// <summary>
    /// Linear search by ID that returns null when there is no match. Callers must ensure
    /// loadedAchievements is not null.
    /// </summary>
    private IAchievement getAchievementById(string id) {
        Debug.Log("Getting achievement with id " + id);
        for (int i=0; i<loadedAchievements.Length; ++i) {
            IAchievement ach = loadedAchievements[i];
            if (ach.id == id) {
                return ach;
            }
        }
        return null;
    }

    /// <summary>
    /// An out-of-range index returns an empty string, which IsAchievementUnlocked rejects as
    /// illegal.
    /// </summary>
    public string GetAchievementIdAtIndex(int index) {
        if (index < 0 || index >= achievement_ids.Length) {
            Debug.LogError("Invalid achievement index "+index);
            return string.Empty;
        }
        return achievement_ids[index];
    }

    public int GetTotalAchievements() {
        return achievement_ids.Length;
    }

    /// <summary>
    /// Counts the current platform's IDs whose cached entry is completed; the result is 0 until
    /// achievements have loaded.
    /// </summary>
    public int GetTotalUnlocked() {
        int total = 0;
        for (int i=0; i<GetTotalAchievements(); ++i) {
            string id = GetAchievementIdAtIndex(i);
            if (IsAchievementUnlocked(id)) {
                total ++;
            }
        }
        Debug.Log("Achievements unlocked: "+total);
        return total;
    }
}
