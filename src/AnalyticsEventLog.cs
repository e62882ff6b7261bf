/*
 * Sends an analytics event built from four inspector fields whenever the component is enabled,
 * through a static helper other code can call directly; with no GoogleAnalyticsV4 instance, the
 * event is dropped and an error logged.
 */
using UnityEngine;

/// <summary>
/// Logs a Google Analytics event when this object becomes active.
/// </summary>
public class AnalyticsEventLog : MonoBehaviour
{
    public string Category, Action, Label;
    public long Value;


    public static void LogEvent(string category, string action, string label, long value = 0)
    {
        var ga = GoogleAnalyticsV4.getInstance();
        if (ga != null)
        {
            Debug.Log("Logging GA event=" + category + "," + action + "," + label + "," + value);
            ga.LogEvent(category, action, label, value);
        }
        else
        {
            Debug.LogError("GA was not setup!  Failed to log event.");
        }
    }


    public void LogEvent()
    {
        LogEvent(Category, Action, Label, Value);
    }


    /// <summary>
    /// Runs on every enable, so each reactivation logs again.
    /// </summary>
    private void OnEnable()
    {
        this.LogEvent();
    }
}
