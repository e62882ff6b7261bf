/*
 * Runs one timed downhill run as a per-frame state machine. Update calls updateState, which reads
 * the player's rigidbody and the terrain points to move through the GamePlayStates values in
 * order. Whenever state differs from prevState, setupNextState reconfigures camera targets, UI
 * roots, sounds and drag for the new state. createWorld, called from Start and Reset, rebuilds
 * terrain and the player and re-enters START. Landings are scored against angle bands parsed in
 * Awake, and FINISH saves end-of-game stats through SaveData, analytics and the social platform.
 * Pausing sets Time.timeScale to 0 and restores the saved input state on resume.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Advertisements;

/// <summary>
/// Declaration order matters: setupNextState uses state &lt;= FINISH to decide that the camera
/// should follow the player or ragdoll, so moving a value changes which states track the player.
/// </summary>
public enum GamePlayStates
{
    START, GROUNDED, JUMPING, FALLING, CRASH, FINISH, GAMEOVER, FINALVIEW
}

public class Game : MonoBehaviour
{
	private const int MAP_COUNT = 7;
	private const float INFINITE_MAP_DIST = 200.0f;
    /// <summary>
    /// Seconds of tracker.DownhillTime allowed per run. It drives the on-screen timer and the final
    /// countdown beeps, and once it is exceeded in GROUNDED, JUMPING or FALLING without a crash,
    /// the run ends in FINISH.
    /// </summary>
    private const float GAME_TIME = 60.0f;

	/// <summary>
	/// A landing on a slope above 20 with speed above this value crashes the player;
	/// calculateLanding compares squared magnitudes to skip a square root.
	/// </summary>
	private const float MIN_SPEED_CRASH = 140.0f;

	/// <summary>
	/// The gesture played in FINISH when updateEndgameStats reports no new high score; the next
	/// constant is used when it does.
	/// </summary>
	private const string AnimGameOver = "Winning";
    private const string AnimNewHighScore = "Idle-01";

	public Player PlayerPrefab;
	public GameResultsScreen ResultsScreen;
	public JumpStatsDisplay JumpStatDisplay;

	public Text TextDisplay;
	public Text TimerDisplay;
	public Text ScoreDisplay;
	public Text MultiplierDisplay;

	public GameObject GameControlsRoot;
	public GameObject PauseControlsRoot;
	public GameObject PauseMenuRoot; 

	public AudioSource SfxOnJump;
	public AudioSource SfxOnCrash;
	public AudioSource SfxOnLoseStreak;
    public AudioSource SfxCountdownBeep;
    public AudioSource MusicTrack;
    public AudioSource[] RandomTrickSfx;

	public GameObject TrailMarkerPrefab;

	/// <summary>
	/// Read only by doSlowMoZoomIn; the delayed screenshot taken when the trick camera is off does
	/// not check it.
	/// </summary>
	public bool TakeScreenshots = false;
	/// <summary>
	/// Thresholds for the score and height achievements; updateEndgameStats also divides by them to
	/// report progress percentages.
	/// </summary>
	public int ScoreForAchievement;
	public int HeightForAchievement;

    /// <summary>
    /// Filled newest first in FINISH: slot 0 shows the last screenshot taken, and slots with no
    /// screenshot have their parent hidden.
    /// </summary>
    public RawImage[] ScreenshotDisplays;
    /// <summary>
    /// Element 0 is the display animated for a failed landing. Each later element supplies one
    /// landing band: its text gives the bonus after the last '+', and its position gives the band's
    /// angle threshold.
    /// </summary>
    public Text[] LandingBonusDisplays;

	public GameObject TutorialHelp;

    /// <summary>
    /// End points of the landing-angle bands. The first band accepts slopes above 5, and the last
    /// band accepts slopes above -35.
    /// </summary>
    private const float MIN_ANGLE_CONTINUE_MULTIPLIER = 5f;
    private const float MIN_ANGLE_PERFECT_LANDING = -35f;
	private GamePlayStates state;

	private PlayerInput input;
	private CameraFollow cam;
	private Flags flags;

	private PlayerStatTracker tracker;
	private HighScoreListManager highScores;
    private SaveData saveData;

    private TerrainManager terrainMgr;

	private Player player;
	private GameObject lookAheadTarget;
	private GameObject frameHelperTarget;

	private float stateTime;
	private ScreenshotHelper ssHelper;

	/// <summary>
	/// Index of the terrain point just left of the player. updateState only moves it forward and
	/// measures height against the point after it.
	/// </summary>
	private int playerTerrainIndex;
	private GamePlayStates prevState;
	
    /// <summary>
    /// Last countdown value that beeped, so each value beeps once.
    /// </summary>
    private int countdownSec;

    /// <summary>
    /// Set by updateEndgameStats and read right after it in the FINISH setup.
    /// </summary>
    private bool shouldShowAd;

	/// <summary>
	/// Sound index played on the previous jump; the pick loop avoids repeating it.
	/// </summary>
	private int lastSoundPick = -1;

	/// <summary>
	/// Parallel arrays with one entry per landing band, that is LandingBonusDisplays.Length - 1
	/// entries, built in Awake.
	/// </summary>
	private float[] minLandingAngles;
    private int[] landingAngleScoreBonuses;

	private bool tutorialEnabled;
    private bool trickcamEnabled;
	private bool gamePaused;
	/// <summary>
	/// Input state saved by the first SetPause and restored by SetResume.
	/// </summary>
	private bool gameInputWasEnabled;

    /// <summary>
    /// Speed-limit range, interpolated by trick level through curMaxSpeed and applied to the player
    /// every frame.
    /// </summary>
    public float MaxSpeedLv1 = 80f;
    public float MaxSpeedLv10 = 200f;

    public float HillScaleLv1 = 0.9f;
    public float HillScaleLv10 = 1.4f;

    /// <summary>
    /// Maps TrickLevel, clamped to 1..10, onto 0..1: level 1 gives 0, level 4 gives 3/9 ≈ 0.333 and
    /// level 10 gives 1. A missing tracker or jump stats gives 0.
    /// </summary>
    private float trickLevelNormalized { 
        get 
        {
            if (tracker == null || tracker.CurrentJumpStats == null)
                return 0f;
            else
                return (Mathf.Clamp(tracker.CurrentJumpStats.TrickLevel, 1, 10) - 1f) / 9f;
        }
    }

    /// <summary>
    /// Example: at trick level 4 the limit is Lerp(80, 200, 0.333) = 120.
    /// </summary>
    private float curMaxSpeed 
    {
        get { return Mathf.Lerp(MaxSpeedLv1, MaxSpeedLv10, trickLevelNormalized); }
    }
    /// <summary>
    /// Example: at trick level 4 the scale is 0.9 + 0.5 * 0.333 ≈ 1.067, so hills grow as the
    /// multiplier rises.
    /// </summary>
    private float curHillScale
    {
        get { return Mathf.Lerp(HillScaleLv1, HillScaleLv10, trickLevelNormalized); }
    }


	/// <summary>
	/// Entry i holds the gesture animation name for trick level i + 1, filled in Start.
	/// </summary>
	private string[] trickNames = new string[10];

    /// <summary>
    /// createWorld enables input, but SetResume then restores the value saved at pause time, which
    /// may be false after a crash. The explicit enable afterwards is needed so the new run accepts
    /// taps.
    /// </summary>
    public void Reset()
    {
        Debug.Log("Reset Map Pressed");
        createWorld();
        SetResume();
		input.enabled = true;
    }

    public void TogglePause()
    {
        if (gamePaused)
            SetResume();
        else
            SetPause();
    }

    public void SetPause() {
        // The current input state is saved so that resuming restores it instead of forcing input
        // on. Input disabled after a crash or finish therefore stays disabled. A pause while
        // already paused keeps the state saved by the first pause.
        if (!gamePaused)
            gameInputWasEnabled = input.enabled;
        gamePaused = true;
        input.enabled = false;
        // Timescale 0 stops physics and scaled-time waits, but Update keeps running, and it
        // returns early while gamePaused is set.
        Time.timeScale = 0;
        MusicTrack.Pause();
        PauseMenuRoot.SetActive(true);
        Debug.Log("Game Paused in state: " + state.ToString());
		if (TutorialHelp != null)
			TutorialHelp.SetActive(false);
    }

    public void SetResume()
    {
        gamePaused = false;
        input.enabled = gameInputWasEnabled;
        Time.timeScale = 1;
        MusicTrack.UnPause();
        PauseMenuRoot.SetActive(false);
        Debug.Log("Game Resuming in state: " + state.ToString());
    }

    /// <summary>
    /// Losing focus pauses the game. Because SetPause shows the pause menu, regaining focus after a
    /// loss normally leaves the game paused; the resume branch runs when the menu is not active.
    /// </summary>
    private void OnApplicationFocus(bool hasFocus)
    {
        Debug.Log("OnApplicationFocus = " + hasFocus);

        if (!hasFocus) 
            SetPause();
        else if (!PauseMenuRoot.activeInHierarchy)
            SetResume();
    }

    /// <summary>
    /// Time.timeScale is global and survives a scene load, so it is reset here; leaving the game
    /// from the pause menu would otherwise start the title scene frozen.
    /// </summary>
    public void GoToTitleScreen()
    {
        Time.timeScale = 1;
        SceneManager.LoadScene("title-scene");
    }

	/// <summary>
	/// Gathers sibling components from the children. Every lookup except the terrain manager also
	/// searches inactive objects. Awake throws when no SaveData exists in the scene, then builds
	/// the landing bands from the bonus displays.
	/// </summary>
	void Awake()
	{
		terrainMgr = GetComponentInChildren<TerrainManager>();

		cam = GetComponentInChildren<CameraFollow>(true);
		input = GetComponentInChildren<PlayerInput>(true);
		tracker = GetComponentInChildren<PlayerStatTracker>(true);
		flags = GetComponentInChildren<Flags>(true);
		highScores = GetComponentInChildren<HighScoreListManager>(true);
		highScores.Init(MAP_COUNT);
		
		ResultsScreen.StatTracker = tracker;
		JumpStatDisplay.StatTracker = tracker;

		lookAheadTarget = new GameObject("Look-Ahead-Point");
		lookAheadTarget.transform.parent = transform;

		frameHelperTarget = new GameObject("Cam-Framing-Point");
		frameHelperTarget.transform.parent = transform;

        if ((saveData = FindObjectOfType<SaveData>()) == null)
        {
            throw new UnityException("No SaveData object found!");
        }

        // The bonus is the integer after the last '+', with commas removed. A text shaped like
        // "Great +1,500" yields 1500, and a text with no '+' yields 0.
        landingAngleScoreBonuses = new int[LandingBonusDisplays.Length - 1];
        minLandingAngles = new float[LandingBonusDisplays.Length - 1];
		for (int i = 0; i < LandingBonusDisplays.Length - 1; i++)
		{
            string val = LandingBonusDisplays[i + 1].text;
            val = val.Replace(",", string.Empty);
            int plusChar = val.LastIndexOf('+');
            landingAngleScoreBonuses[i] = plusChar < 0 ? 0 : int.Parse(val.Substring(plusChar + 1));

            // The thresholds are spread evenly from 5 down to -35. With 4 displays there are 3
            // bands, with fractions 0, 0.5 and 1, which give thresholds 5, -15 and -35.
            minLandingAngles[i] = Mathf.Lerp(MIN_ANGLE_CONTINUE_MULTIPLIER, MIN_ANGLE_PERFECT_LANDING, i / (LandingBonusDisplays.Length - 2f));
		}

        Debug.Log("bonuses=" + PrintLists.Print(landingAngleScoreBonuses));
		// Only the display is hidden; Update still writes the state name into its text each frame.
		TextDisplay.enabled = false;
	}

    /// <summary>
    /// Runs after every Awake, so input, the tracker and the terrain manager are already found when
    /// createWorld uses them.
    /// </summary>
    void Start()
    {
        createWorld();

        trickNames[0] = "Trick-00";
        trickNames[1] = "Trick-01";
        trickNames[2] = "Trick-02";
        trickNames[3] = "Trick-03";
        trickNames[4] = "Trick-04";
        trickNames[5] = "Trick-05";
        trickNames[6] = "Trick-06";
        trickNames[7] = "Trick-07";
        trickNames[8] = "Trick-10";
        trickNames[9] = "Trick-09";

		// A missing key defaults to enabled; a stored value counts as enabled only when it is
		// above 0.
		tutorialEnabled = !PlayerPrefs.HasKey("tutorialEnabled") || PlayerPrefs.GetInt("tutorialEnabled") > 0;
        trickcamEnabled = !PlayerPrefs.HasKey("trickcamEnabled") || PlayerPrefs.GetInt("trickcamEnabled") > 0;
		if (TutorialHelp != null)
			TutorialHelp.SetActive(tutorialEnabled);
    }

    /// <summary>
    /// Called on every state change and from createWorld. It clears the camera's tracked objects
    /// and restores default padding and bottom limit before the state-specific setup adds targets
    /// back.
    /// </summary>
    private void setupNextState()
	{
		cam.HorizontalPadding = 0f;
        cam.VerticalPadding = 12f;
        cam.ResetTrackedObjects();
        cam.SetLimitBottom(150f);

        if (state <= GamePlayStates.FINISH)
        {
            if (player.IsCrashed)
            {
                // After a crash each direct child of the ragdoll root is tracked, so the camera
                // frames the scattered body instead of the main transform.
                foreach (Transform t in player.RagdollRoot.transform)
                {
                    cam.SetTrackedObject(t);
                }
            }
            else
            {
                cam.SetTrackedObject(player.transform);
            }
        }
        
		switch(state)
        {
            case GamePlayStates.START:
                GameControlsRoot.SetActive(false);
                PauseControlsRoot.SetActive(true);
                cam.ResetLimits();
                cam.SetCamera();
                JumpStatDisplay.gameObject.SetActive(false);

                lookAheadTarget.transform.position = player.transform.position + new Vector3(10f, -2f);
                cam.SetTrackedObject(lookAheadTarget.transform);

				MusicTrack.Stop();

                // Overrides the default padding of 12 set above, for the start view only.
                cam.VerticalPadding = 2f;
                if (ssHelper != null)
                    ssHelper.ClearScreenshots();
                break;
            case GamePlayStates.GROUNDED:
                cam.SetTrackedObject(lookAheadTarget.transform);

				JumpStatDisplay.gameObject.SetActive(false);
                // Entering GROUNDED from START is the push-off, not a landing, so no landing score
                // is calculated.
                if (prevState != GamePlayStates.START)
                    calculateLanding();

				// Drag is 0 on the ground and while falling, and 0.1 only during the JUMPING
				// state.
				player.MainRigidBody.drag = 0;
                break;
            case GamePlayStates.JUMPING:
                cam.SetTrackedObject(lookAheadTarget.transform);
				cam.SetTrackedObject(frameHelperTarget.transform);
                frameHelperTarget.transform.position = player.transform.position;

				JumpStatDisplay.gameObject.SetActive(true);
                tracker.SetJumping();

				// Converts TrickLevel into a trickNames index clamped to 0..9: level 1 gives 0,
				// and level 12 gives 9.
				int trickLevel = tracker.CurrentJumpStats.TrickLevel - 1;
				if (trickLevel < 0) trickLevel = 0;
				if (trickLevel > 9) trickLevel = 9;

				string gestureName = trickNames[trickLevel];
                // The gesture's clip length also times the zoom or screenshot started below.
                float gestureTime = player.GetAnimByName(gestureName).length;
                player.SetGesture(gestureName, gestureTime, trickLevel + 1);

				// Picks a sound from indices trickLevel..trickLevel+4, capped at the last entry. A
				// pick equal to the previous one is redrawn so the same sound never plays twice in
				// a row, unless the capped range holds only the last entry.
				int pick = -1;
				while(pick < 0 || (pick == lastSoundPick && trickLevel < RandomTrickSfx.Length - 1)) {
					// Example with 8 sounds and trickLevel 6: the draw covers 6..10 and caps to 7,
					// so index 7 comes up 4 times in 5. A repeat is still redrawn because 6 < 7.
					pick = Random.Range(trickLevel, trickLevel+5);
					if (pick >= RandomTrickSfx.Length)
						pick = RandomTrickSfx.Length - 1;
				}

                AudioSource sound = RandomTrickSfx[pick];
				Debug.Log("Performing trick " + gestureName + " and playing sound " + pick + " " + sound.gameObject.name);
				sound.Play();
				lastSoundPick = pick;

                // With the trick camera on, a slow-motion zoom starts after 0.2 s and lasts for
                // the gesture. Otherwise one screenshot is taken at 40–60% of the gesture time.
                if (trickcamEnabled)
                    StartCoroutine(doSlowMoZoomIn(0.2f, gestureTime));
                else
                    StartCoroutine(doDelayedScreenshot(gestureTime * Random.Range(0.4f, 0.6f)));

				player.MainRigidBody.drag = 0.1f;
                break;
			case GamePlayStates.FALLING:
				cam.SetTrackedObject(lookAheadTarget.transform);
				cam.SetTrackedObject(frameHelperTarget.transform);

				player.MainRigidBody.drag = 0;
                break;
            case GamePlayStates.CRASH:
				if (TutorialHelp != null)
					TutorialHelp.SetActive(false);
				
				// The crash freezes the run: input stops and the tracker is disabled, so the score
				// stops changing.
				input.enabled = false;
				JumpStatDisplay.gameObject.SetActive(false);
                PauseControlsRoot.SetActive(false);
				SfxOnCrash.Play();
				tracker.enabled = false;
				lookAheadTarget.transform.position = player.transform.position + new Vector3(5f, -5f);
                break;
            case GamePlayStates.FINISH:
				if (TutorialHelp != null)
					TutorialHelp.SetActive(false);
				
				JumpStatDisplay.gameObject.SetActive(false);
                PauseControlsRoot.SetActive(false);
                input.enabled = false;
                terrainMgr.SetEnding();

                cam.SetTrackedObject(lookAheadTarget.transform);
                frameHelperTarget.transform.position = player.transform.position;
				
				ResultsScreen.gameObject.SetActive(true);
				// updateEndgameStats must run before the ad check below, because it increments the
				// game count and sets shouldShowAd.
				string persistGameEndAnimation = AnimGameOver;
				if (updateEndgameStats())
					persistGameEndAnimation = AnimNewHighScore;

				// The duration of 100 keeps the end gesture playing through the results screen.
				player.SetGesture(persistGameEndAnimation, 100f, 0);
                if (shouldShowAd)
                    Advertisement.Show();

                // Each slot's parent is activated first and hidden again only when no screenshot
                // exists for it.
                for (int i = 0; i < ScreenshotDisplays.Length; i++)
                {
                    ScreenshotDisplays[i].transform.parent.gameObject.SetActive(true);
                    if (ssHelper != null && ssHelper.ScreenshotsTaken.Length > i)
                        ScreenshotDisplays[i].texture = ssHelper.ScreenshotsTaken[ssHelper.ScreenshotsTaken.Length - (i + 1)];
                    else
                        ScreenshotDisplays[i].transform.parent.gameObject.SetActive(false);
                }

				// disable the tutorial after the first play through, with or without a new score
                PlayerPrefs.SetInt("tutorialEnabled", 0);
				tutorialEnabled = false;
                break;
            case GamePlayStates.GAMEOVER:
                cam.SetTrackedObject(lookAheadTarget.transform);
                cam.SetTrackedObject(frameHelperTarget.transform);
				// The post-game controls appear once the run has reached GAMEOVER.
				GameControlsRoot.SetActive(true);
				tracker.enabled = false;
                break;
            case GamePlayStates.FINALVIEW:
                cam.SetTrackedObject(lookAheadTarget.transform);
                cam.SetTrackedObject(frameHelperTarget.transform);
                break;
			default:
				Debug.Log("Unhandled state in setupNextState. state=" + state);
				break;
		}
	}

	/// <summary>
	/// Escape leaves for the title screen once the run is over, and toggles pause at any other
	/// time.
	/// </summary>
	void Update()
	{
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (state == GamePlayStates.GAMEOVER || state == GamePlayStates.FINALVIEW)
            {
                GoToTitleScreen();
            }
            else
            {
                TogglePause();
            }
        }
        // Everything below, including the state machine and timer, is skipped while paused.
        if (gamePaused)
            return;
		
		DrawCameraPoints();

		stateTime += Time.deltaTime;

		// Terrain behind the view is trimmed starting 100 units left of the camera's left edge and
		// generated up to its right edge.
		Vector3 cameraSize = cam.CurrentCameraSize;
		Vector3 cameraMinCorner = cam.transform.position - 0.5f * cameraSize;
		Vector3 cameraMaxCorner = cam.transform.position + 0.5f * cameraSize;

		terrainMgr.SetMinimumX(cameraMinCorner.x - 100f);
		terrainMgr.EnsureMaximumX(cameraMaxCorner.x);
		
		// The state is advanced before the change check below, so a transition found this frame
		// gets its setup in the same frame.
		updateState();

        player.SpeedLimit = curMaxSpeed;
        terrainMgr.HillScale = curHillScale;
        
		float maxPlayerX = player.transform.position.x;
		if (player.IsCrashed)
		{
			foreach (Rigidbody2D r in player.RagdollRoot.GetComponentsInChildren<Rigidbody2D>()) 
			{
				maxPlayerX = Mathf.Max(maxPlayerX, r.position.x);
			}
		}
		
        TextDisplay.text = state.ToString();

		// setupNextState runs before prevState is updated, because its GROUNDED case reads
		// prevState to tell a landing from the push-off.
		if (prevState != state)
		{
			setupNextState();
			Debug.Log("State changed from " + prevState + " to " + state);
			prevState = state;
			stateTime = 0;
		}

        // The remaining time is clamped at 0, and "{0:00.0}" shows 7.25 s as "07.3".
        float timeDisplay = Mathf.Max(0, GAME_TIME - tracker.DownhillTime);
        TimerDisplay.text = string.Format("{0:00.0}", timeDisplay);
		ScoreDisplay.text = tracker.GetTotalScore().ToString("N0");
        // The multiplier text is hidden at level 1 or with no current jump.
        int multiVal = tracker.CurrentJumpStats == null ? 1 : tracker.CurrentJumpStats.TrickLevel;
        MultiplierDisplay.text = multiVal <= 1 ? string.Empty : "x" + multiVal;

        // The cast truncates toward zero, so remaining times of 4.x down to 1.x give 4..1 and beep
        // once per second. In the last second the value is rescaled to int(5 * remaining), giving
        // 4..0, so beeps come five times faster; 0.5 s remaining gives 2. Once time has run out,
        // the rescaled value is negative and no beep plays.
        int displaySec = (int)(GAME_TIME - tracker.DownhillTime);
        if (displaySec < 5 && displaySec >= 0)
        {
            if (displaySec == 0)
                displaySec = (int)(5f * (GAME_TIME - tracker.DownhillTime));

            if (displaySec != countdownSec && displaySec >= 0)
				SfxCountdownBeep.Play();

            countdownSec = displaySec;
        }
	}

	/// <summary>
	/// Decides the next state from player physics and terrain distance, and updates the look-ahead
	/// and framing targets that setupNextState handed to the camera. It then advances
	/// playerTerrainIndex.
	/// </summary>
	private void updateState()
	{
		Rigidbody2D playerRb = player.MainRigidBody;

        // The whole terrain point list is refilled into a reused list every frame.
        terrainPoints.Clear();
        terrainMgr.Terrain.GetPoints(terrainPoints, float.NegativeInfinity, float.PositiveInfinity);
		if (playerTerrainIndex >= terrainPoints.Count)
			Debug.Log("Player has passed all points in terrain!");

		// Height above ground is the vertical gap to the next terrain point ahead. More than 5
		// allows a jump, and less than 2 counts as landed.
		Vector2 terrainPoint = terrainPoints[playerTerrainIndex+1];
		float dist = Mathf.Abs(terrainPoint.y - player.transform.position.y);
        // Horizontal speed is clamped to 20..60 and used for camera look-ahead distances.
        float playerSpeed = playerRb == null ? 20f : Mathf.Clamp(playerRb.velocity.x, 20f, 60f);
		
		switch(state)
		{
		case GamePlayStates.START:
			// Taps in the first 0.5 s of START are ignored. The first later tap releases the
			// kinematic body with a small push to the right.
			if (player != null && input.IsMouseDown() && stateTime > 0.5f)
			{
				state = GamePlayStates.GROUNDED;
				MusicTrack.time = 0f;
				MusicTrack.Play();
				playerRb.isKinematic = false;
				playerRb.velocity = Vector2.right * 4;

				try
				{
					AnalyticsEventLog.LogEvent ("Game", "game_start", "Began a new game", 1);
				}
				catch {}
			}

			// While waiting in START the tracker is reset every frame, so nothing is scored before
			// the push-off.
			tracker.enabled = true;
			tracker.Reset();

			if (tutorialEnabled && TutorialHelp != null)
			{
				TutorialHelp.SetActive(true);
				TutorialHelper tutHelp = TutorialHelp.GetComponent<TutorialHelper>();
				if (!tutHelp.IsAnimating())
				{
					// The tutorial finger alternates every third of a second: stateTime 0.2 gives
					// index 0, tap down, and 0.4 gives index 1, lift.
					int timeIndex = (int)(stateTime * 3);
					if (timeIndex % 2 == 0)
						tutHelp.TapFingerDown();
					else
						tutHelp.LiftFingerUp();
				}
			}
			break;
		case GamePlayStates.GROUNDED:
			// Look-ahead grows with speed: the clamped speed 20 gives 40 units and 60 gives 60
			// units ahead, at the average terrain height within ±40 of that point.
			float lookAheadDist = (60f + playerSpeed) / 2f;
			float newAvg = getTerrainHeightAverage(player.transform.position.x + lookAheadDist, 40f);
			lookAheadTarget.transform.position = new Vector3(player.transform.position.x + lookAheadDist, newAvg);
			frameHelperTarget.transform.position = player.transform.position;

			if (player.IsCrashed)
			{
				state = GamePlayStates.CRASH;
			}
			else {
				float terrainSlope = terrainMgr.GetSlopeAtPoint(playerRb.position.x);
				
				// While grounded, the body is turned to match the terrain slope under it.
				playerRb.MoveRotation(terrainSlope);
				
				if (tutorialEnabled && TutorialHelp != null)
				{
					// The tutorial shows a tap on negative slopes and a lift elsewhere.
					if (terrainSlope < 0)
					{
						TutorialHelp.GetComponent<TutorialHelper>().TapFingerDown();
					}
					else
					{
						TutorialHelp.GetComponent<TutorialHelper>().LiftFingerUp();
					}
				}
				
				// A jump starts only when the player is more than 5 units above the next point,
				// rising faster than 15, and neither grounded nor crouching. The body is then
				// leveled and its spin stopped.
				if (dist > 5f)
				{
					if (playerRb.velocity.y > 15f && !player.IsGrounded && !player.IsCrouching)
					{
						playerRb.MoveRotation(0f);
						playerRb.angularVelocity = 0f;
						state = GamePlayStates.JUMPING;
						if (SfxOnJump != null)
						{
							SfxOnJump.Play();
						}
					}
				}
			}
			break;
		case GamePlayStates.JUMPING:
			if (player.IsCrashed)
			{
				state = GamePlayStates.CRASH;
			}
			else
			{
				if (tutorialEnabled && TutorialHelp != null && TutorialHelp.activeInHierarchy)
				{
					TutorialHelp.GetComponent<TutorialHelper>().LiftFingerUp();
				}

				newAvg = getTerrainHeightAverage(player.transform.position.x + playerSpeed, 50f);
				lookAheadTarget.transform.position = new Vector3(player.transform.position.x + playerSpeed, newAvg);
				frameHelperTarget.transform.position = player.transform.position + Vector3.right * playerSpeed * 2;

				// The body is held level for the whole jump.
				playerRb.angularVelocity = 0f;
				playerRb.MoveRotation(0);
				
				// The jump ends when the player is descending, grounded, or crouching after 0.25
				// s. It becomes a landing if the player is within 2 units or grounded, and a fall
				// otherwise.
				if (playerRb.velocity.y < 0f || player.IsGrounded || (player.IsCrouching && stateTime > 0.25f) )
				{
					if (dist < 2f || player.IsGrounded)
					{
                        player.SetGesture(null, 0, 0);
						state = GamePlayStates.GROUNDED;
					}
					else
					{
						state = GamePlayStates.FALLING;
					}
				}
			}
			break;
		case GamePlayStates.FALLING:
			if (player.IsCrashed)
			{
				state = GamePlayStates.CRASH;
			}
			else
			{
				
				// Setting GROUNDED here does not leave the case, so the rotation and camera
				// updates below still run this frame.
				if (dist < 2f || player.IsGrounded)
				{
                    player.SetGesture(null, 0, 0);
					state = GamePlayStates.GROUNDED;
				}
				
				float pAngle;
				// Within 25 units, if FindIntersectionPoint finds a contact ahead, the body is
				// turned to the slope there so it meets the ground aligned. The out value pAngle
				// is passed to GetSlopeAtPoint as its position argument.
				if (dist < 25f && terrainMgr.FindIntersectionPoint(playerRb, 25f, out pAngle))
				{
					playerRb.MoveRotation(terrainMgr.GetSlopeAtPoint(pAngle));
				}
				else
				{
					playerRb.angularVelocity = 0f;
					playerRb.MoveRotation(0f);
				}
				
				newAvg = getTerrainHeightAverage(player.transform.position.x + playerSpeed, 50f);
				lookAheadTarget.transform.position = new Vector3(player.transform.position.x + playerSpeed, newAvg);
				frameHelperTarget.transform.position = player.transform.position + Vector3.right * playerSpeed * 2;
				
				if (tutorialEnabled && TutorialHelp != null)
				{
					float terrainSlope = terrainMgr.GetSlopeAtPoint(playerRb.position.x);
					if (terrainSlope > 25f)
					{
						TutorialHelp.GetComponent<TutorialHelper>().TapFingerDown();
					}
					else
					{
						TutorialHelp.GetComponent<TutorialHelper>().LiftFingerUp();
					}
				}
			}
			break;
		case GamePlayStates.CRASH:
			// CRASH lasts one frame. It moves the colliders above the terrain height at the player
			// and starts a 1 s slow-motion zoom at once, then hands over to FINISH.
			TextDisplay.text = "CRASHED!";
			state = GamePlayStates.FINISH;
			
            player.MoveCollidersAbove(
				terrainMgr.Terrain.GetHeightAtPoint(player.transform.position.x));
			
			StartCoroutine(doSlowMoZoomIn(0f, 1f));
			break;
		case GamePlayStates.FINISH:
			// A crashed run waits 2 s in FINISH. A clean run is instead driven along the run-out
			// to the ramp.
			if (player.IsCrashed)
			{
				if (stateTime > 2f)
				{
					state = GamePlayStates.GAMEOVER;
				}
			}
			else
			{
				Vector2 rampStart = terrainMgr.Terrain.GetRampStart();
				Vector2 rampEnd = terrainMgr.Terrain.GetRampFinish();
				// The camera may not pass 10 units beyond the ramp's end.
				cam.SetLimitRight(rampEnd.x + 10);
				
				float finAngle = terrainMgr.GetSlopeAtPoint(playerRb.position.x);
				if (playerRb.position.x >= rampEnd.x)
				{
					state = GamePlayStates.GAMEOVER;
				}
				else if (playerRb.position.x >= (rampStart.x - 25))
				{
					playerRb.AddForce(terrainMgr.GetVectorAtPoint(playerRb.position.x) * 500);
					lookAheadTarget.transform.position = rampEnd;
				}
				else
				{
					lookAheadTarget.transform.position = new Vector3(player.transform.position.x + 50, rampStart.y);
					player.SetCrouch(true);
					if (!player.IsGrounded && finAngle <= 0)
					{
						player.SetDownwardForce(10f);
					}
					playerRb.AddForce(terrainMgr.GetVectorAtPoint(playerRb.position.x) * 300);
				}
				// The framing point stays 10 units behind the player or the ramp start, whichever
				// is further left, at ramp height.
				frameHelperTarget.transform.position = new Vector3(Mathf.Min(playerRb.position.x, rampStart.x) - 10, rampStart.y);
				
				// The body follows the slope only within 4 units of the ground and is level
				// otherwise.
				if(dist < 4f)
				{
					playerRb.MoveRotation(finAngle);
				}
				else
				{
					playerRb.MoveRotation(0);
				}
			}
			break;
		case GamePlayStates.GAMEOVER:
			// The game waits until every ragdoll body sleeps, or 6 s pass. A ragdoll with no
			// bodies moves on at once.
			bool bodySleeping = true;
			foreach (Rigidbody2D body in player.RagdollRoot.GetComponentsInChildren<Rigidbody2D>()) 
			{
				bodySleeping = bodySleeping && body.IsSleeping();
			}
			if (stateTime > 6f || bodySleeping)
			{
				state = GamePlayStates.FINALVIEW;
			}
			break;
		case GamePlayStates.FINALVIEW:
			break;
		default:
			Debug.Log("Unhandled state in setupNextState. state=" + state);
			break;
		}
		
        // The time-out is checked after the switch, so a run that exceeds GAME_TIME in the air
        // ends in FINISH in the same frame.
        if (state == GamePlayStates.GROUNDED || 
            state == GamePlayStates.FALLING || 
            state == GamePlayStates.JUMPING)
        {
            if (tracker.DownhillTime > GAME_TIME && !player.IsCrashed)
            {
                state = GamePlayStates.FINISH;
            }
        }
		
		Vector2 position = playerRb != null ? playerRb.position : (Vector2)player.transform.position;

		// FindNextPoint
		for (int i = playerTerrainIndex + 1; i < (terrainPoints.Count-1); i++)
		{
			// The scan moves forward to the first point right of the player and stores the index
			// before it. With points at x 0, 10, 20 and 30, a player at 15 and index 0 gives index
			// 1. The scan stops at the second-to-last point, and the index is unchanged if none is
			// found.
			if (terrainPoints[i].x > position.x)
			{
				playerTerrainIndex = i-1;
				break;
			}
		}
	}

	/// <summary>
	/// The landing band is the first threshold the slope exceeds. With thresholds 5, -15 and -35, a
	/// slope of 10 gives index 0, a failed landing. A slope of 0 gives 1 and bonus[0], -20 gives 2
	/// and bonus[1], and -40 runs past the loop to 3 and bonus[2]. The same index picks the bonus
	/// display to animate.
	/// </summary>
	private void calculateLanding()
	{
		float landingSlope = terrainMgr.GetSlopeAtPoint(player.MainRigidBody.position.x);
		int landingIndex;
		for (landingIndex = 0; landingIndex < minLandingAngles.Length; landingIndex++)
		{
			if (landingSlope > minLandingAngles[landingIndex])
                break;
		}

		if (landingIndex == 0)
		{
			tracker.SetLanded(false, 0);
		}
		else
		{
			tracker.SetLanded(true, landingAngleScoreBonuses[landingIndex - 1]);
        }

		if (tracker != null && tracker.CurrentJumpStats != null)
		{	
			JumpLandingAnimation bonusAnim = LandingBonusDisplays[landingIndex].GetComponent<JumpLandingAnimation>();
			if (bonusAnim != null)
				bonusAnim.Animate();
		}
		
		// A steep landing (slope above 20) at speed above 140 crashes the player. Otherwise a
		// landing that is not perfect plays the lost-streak sound.
		if (landingSlope > 20f && !player.IsCrashed &&
			player.MainRigidBody.velocity.sqrMagnitude > MIN_SPEED_CRASH * MIN_SPEED_CRASH)
		{
			Debug.Log("Bad landing... crash @ velocity=" + player.MainRigidBody.velocity.magnitude);
			player.SetCrash();
		}
		else if (tracker.CurrentJumpStats != null && !tracker.CurrentJumpStats.PerfectLanding)
		{
			SfxOnLoseStreak.Play();
		}

        if (tracker.CurrentJumpStats != null)
        {
            FindObjectOfType<JumpScoreAnimation>().Animate(tracker.CurrentJumpStats);
        }
	}

	/// <summary>
	/// WaitForSeconds uses scaled time, so pausing stretches the wait. If the game is paused when
	/// it ends, the screenshot is skipped.
	/// </summary>
	private IEnumerator doDelayedScreenshot(float delay)
	{
		yield return new WaitForSeconds(delay);
        if (!gamePaused)
        {
            if (ssHelper != null)
                ssHelper.Screenshot(cam.Camera);
            else
                Debug.LogWarning("ScreenshotHelper is null. Screenshot cannot be taken.");
        }
	}

	/// <summary>
	/// Holds the camera in zoom mode until timeToZoom seconds of scaled time pass, the player taps,
	/// or the game pauses. One screenshot can be taken at 40–60% of the zoom when TakeScreenshots
	/// is set.
	/// </summary>
	private IEnumerator doSlowMoZoomIn(float initialDelay, float timeToZoom)
	{
		if (initialDelay > 0) yield return new WaitForSeconds(initialDelay);

        // cam mode is NOT reset until delayed frame is advanced
        // so if screenshot is taken at specific frame, zoom amount is correct
		cam.ChangeMode(true);

		float screenshotTime = timeToZoom * Random.Range(0.4f, 0.6f);
        bool takeScreenshot = TakeScreenshots;
        float timeElapsed = 0;

        while (timeElapsed <= timeToZoom && !input.IsMouseDown() && !gamePaused)
        {
            yield return null;
            timeElapsed += Time.deltaTime;

            if (takeScreenshot && timeElapsed >= screenshotTime)
            {
                takeScreenshot = false;
                if (ssHelper != null)
                    ssHelper.Screenshot(cam.Camera);
                else
                    Debug.LogWarning("ScreenshotHelper is null. Screenshot cannot be taken.");
            }
        }

        yield return null;
		cam.ChangeMode(false);
	}



	/// <summary>
	/// Refilled by updateState each frame; playerTerrainIndex indexes into it.
	/// </summary>
	private List<Vector2> terrainPoints = new List<Vector2>();

	/// <summary>
	/// Scratch list shared by getTerrainHeightAverage and DrawTerrain, and cleared before each use.
	/// </summary>
	private List<Vector2> terrainTemp = new List<Vector2>();

	private float getTerrainHeightAverage(float xPos, float range)
	{
		float min, max;
		return getTerrainHeightAverage(xPos, range, out min, out max);
	}

	/// <summary>
	/// Returns the mean height of the terrain points within [xPos - range, xPos + range] and
	/// reports their lowest and highest y through min and max.
	/// </summary>
	private float getTerrainHeightAverage(float xPos, float range, out float min, out float max)
	{
		min = float.PositiveInfinity;
		max = float.NegativeInfinity;
		
		terrainTemp.Clear();
		terrainMgr.Terrain.GetPoints(terrainTemp, xPos - range, xPos + range);

		float val = 0f;
		for (int i = 0; i < terrainTemp.Count; i++)
		{
			max = Mathf.Max(max, terrainTemp[i].y);
			min = Mathf.Min(min, terrainTemp[i].y);
			val += terrainTemp[i].y;
		}
		return val / terrainTemp.Count;
	}

	/// <summary>
	/// Draws a 10-unit blue cross at the object in the editor view.
	/// </summary>
	private void DrawDebug(GameObject go)
	{
		Debug.DrawLine(go.transform.position + Vector3.up * 5f, go.transform.position + Vector3.down * 5f, Color.blue);
		Debug.DrawLine(go.transform.position + Vector3.left * 5f, go.transform.position + Vector3.right * 5f, Color.blue);
	}

	private void DrawCameraPoints()
	{
		DrawDebug(lookAheadTarget);
	}

	/// <summary>
	/// Draws the terrain as line segments whose red fades from full at the start toward black at
	/// the end.
	/// </summary>
	private void DrawTerrain()
	{
		terrainTemp.Clear();
        terrainMgr.Terrain.GetPoints(terrainTemp, float.NegativeInfinity, float.PositiveInfinity);
        for (int i = 1; i < terrainTemp.Count; i++)
        {
            Debug.DrawLine(terrainTemp[i-1], terrainTemp[i], new Color(1f - (float)i / terrainTemp.Count, 0f, 0f), 0f, false);
        }
	}

    /// <summary>
    /// Increments and saves the game count, decides on an ad, sends analytics and social progress,
    /// and saves the score when it beats the stored high score. It returns true only in that last
    /// case.
    /// </summary>
    private bool updateEndgameStats()
    {
        float maxHeight = tracker.GetMaxHeight();
        int totalScore = tracker.GetTotalScore();
        long oldHighScore;
        // A missing value counts as 0, and TryParse leaves 0 on a failed parse.
        string oldHighScoreStr = saveData["highScore"];
        if (string.IsNullOrEmpty(oldHighScoreStr))
            oldHighScore = 0;
        else
            long.TryParse(oldHighScoreStr, out oldHighScore);

        string gameCountStr = saveData["gameCount"];
        int gameCount = string.IsNullOrEmpty(gameCountStr) ? 0 : int.Parse(gameCountStr);
        gameCount++;
        saveData["gameCount"] = gameCount.ToString();

        // Ads play on games 5, 7, 9 and so on; games 6 and 8 skip them.
        shouldShowAd = gameCount >= 5 && (gameCount - 5) % 2 == 0;
        Debug.Log("count=" + gameCount + ", ad=" + shouldShowAd);

		// Analytics errors are caught and logged, so the progress reports and high-score save
		// below still run.
		try
		{
		AnalyticsEventLog.LogEvent ("Game", "game_complete", "Game complete 1 or crashed 0", player.IsCrashed ? 0 : 1);
		AnalyticsEventLog.LogEvent ("Game", "game_score", "Player Game Score", totalScore);

		// Unlock events are logged only for achievements not yet unlocked.
		if (Social.localUser.authenticated)
		{
			if (totalScore >= ScoreForAchievement)
			{
				if (!SocialPlatformMgr.Inst.IsAchievementUnlocked (AchievementTypes.GreatScore))
				{
					AnalyticsEventLog.LogEvent ("Game", "ach_unlocked", "Achievement Unlocked", 1);
				}
			}
			
			if (maxHeight >= HeightForAchievement)
			{
				if (!SocialPlatformMgr.Inst.IsAchievementUnlocked (AchievementTypes.BigAir))
				{
					AnalyticsEventLog.LogEvent ("Game", "ach_unlocked", "Achievement Unlocked", 0);
				}
			}
			
			if (tracker.GetMaxMultiplier () >= 10)
			{
				if (!SocialPlatformMgr.Inst.IsAchievementUnlocked (AchievementTypes.AllTricks))
				{
					AnalyticsEventLog.LogEvent ("Game", "ach_unlocked", "Achievement Unlocked", 2);
				}
			}
            
			if (gameCount >= 100)
			{
                if (!SocialPlatformMgr.Inst.IsAchievementUnlocked(AchievementTypes.Games100))
                {
					AnalyticsEventLog.LogEvent ("Game", "ach_unlocked", "Achievement Unlocked", 3);
				}
			}

            if (gameCount >= 1000)
			{
                if (!SocialPlatformMgr.Inst.IsAchievementUnlocked(AchievementTypes.Games1000))
                {
					AnalyticsEventLog.LogEvent ("Game", "ach_unlocked", "Achievement Unlocked", 4);
                }

			}
		}
		}
		catch (System.Exception e)
		{
			Debug.LogError ("An error occurred sending event data: " + e.Message);
		}

        if (Social.localUser.authenticated)
        {

            // Progress is a percentage: a score of 2500 with ScoreForAchievement 5000 reports 50.
            // Games100 reports gameCount directly, and Games1000 reports gameCount / 10, so each
            // reaches 100 at its count.
            SocialPlatformMgr.Inst.ReportAchievementUnlocked(AchievementTypes.GreatScore, 100f * totalScore / ScoreForAchievement);
            SocialPlatformMgr.Inst.ReportAchievementUnlocked(AchievementTypes.BigAir, 100f * maxHeight / HeightForAchievement);
            SocialPlatformMgr.Inst.ReportAchievementUnlocked(AchievementTypes.AllTricks, 100f * tracker.GetMaxMultiplier() / 10f);
            SocialPlatformMgr.Inst.ReportAchievementUnlocked(AchievementTypes.Games100, gameCount);
            SocialPlatformMgr.Inst.ReportAchievementUnlocked(AchievementTypes.Games1000, gameCount / 10f);

            SocialPlatformMgr.Inst.ReportLeaderboardScore(totalScore, LeaderboardTypes.HighScore);
        }
        
		// A tie with the old high score is not a new one.
		if (totalScore > oldHighScore)
        {
			saveData["highScore"] = totalScore.ToString();
			return true;
        }

		return false;
    }

	/// <summary>
	/// Seconds until vertical velocity reaches zero, -vy / gy. Upward speed 9.81 under gravity
	/// -9.81 gives 1 s, and a falling player gives 0.
	/// </summary>
	private float timeUntilJumpPeak()
	{
		Vector2 playerVelocity = player.MainRigidBody.velocity;
		Vector2 grav = Physics2D.gravity;

		return Mathf.Max(0f, (-playerVelocity.y) / grav.y);
	}

    /// <summary>
    /// Resets the shared state for a new run. The old player is destroyed and the terrain is reset
    /// before setupPlayer, because the start position comes from the terrain. The state is set to
    /// START before setupNextState so the start view is configured.
    /// </summary>
    private void createWorld()
    {
		if ((ssHelper = FindObjectOfType<ScreenshotHelper>()) == null)
		{
			Debug.LogWarning("No screenshotHelper found, screenshots cannot be taken.");
        }

		state = GamePlayStates.START;
		stateTime = 0;
		input.enabled = true;
		input.Reset();
        Time.timeScale = 1;
        PauseMenuRoot.SetActive(false);

		if (flags != null) flags.Reset();
		if (tracker != null) tracker.Reset();
		if (player != null) Destroy(player.gameObject);

		terrainMgr.Reset();
		setupPlayer();

		playerTerrainIndex = terrainMgr.Terrain.FindClosestPointIndex(player.transform.position.x);
		setupNextState();
		ResultsScreen.gameObject.SetActive(false);
	}

	/// <summary>
	/// The player is placed slightly behind and below the terrain's start point and made kinematic
	/// with zero velocity, which holds it still until the START tap releases it. The tracker, input
	/// and camera are given the new instance.
	/// </summary>
	private void setupPlayer()
	{
		player = Instantiate(PlayerPrefab.gameObject).GetComponent<Player>();
		input.Player = player;

        player.gameObject.SetActive(false);
		
		player.transform.position = terrainMgr.Terrain.GetPlayerStart() + new Vector2(-2f, -0.25f);

		player.MainRigidBody.isKinematic = true;
		player.MainRigidBody.velocity = Vector2.zero;
        player.gameObject.SetActive(true);
		
		tracker.PlayerToTrack = player;
		lookAheadTarget.transform.position = player.transform.position;
		cam.FixedCamTarget = player.GetComponentInChildren<Camera>(true).transform;
    }
}
