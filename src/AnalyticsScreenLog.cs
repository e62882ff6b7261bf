using UnityEngine;

/// <summary>
/// Logs a GA screen whenever this object becomes active.
/// </summary>
public class AnalyticsScreenLog : MonoBehaviour
{
    /// <summary>
    /// The name of this screen.
    /// </summary>
    public string ScreenName;

    #region Public members

    /// <summary>
    /// Logs the given screen.
    /// </summary>
    public static void LogScreen(string screenName)
    {
        // A missing GoogleAnalyticsV4 instance only produces an error log; the screen is not
        // recorded.
        GoogleAnalyticsV4 ga = GoogleAnalyticsV4.getInstance();
        if (ga != null)
        {
            Debug.Log("Logging GA screen=" + screenName);
            ga.LogScreen(screenName);
        }
        else
        {
            Debug.LogError("GA was not setup!");
        }
    }

    /// <summary>
    /// Logs this screen.
    /// </summary>
    public void LogScreen()
    {
        LogScreen(ScreenName);
    }
    #endregion


    #region Unity functions

    /// <summary>
    /// Fires on every activation, not just the first, so reshowing a screen counts again.
    /// </summary>
    private void OnEnable()
    {
        this.LogScreen();
    }

    #endregion
}
