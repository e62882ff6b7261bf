// Stand-in for the Unity Ads service (UnityEngine.Advertisements.Advertisement) and the Google Analytics
// plug-in (GoogleAnalyticsV4): they print, through Host.Print, the ad they show and the hits they send.
using UnityEngine;

namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        /// <summary>Prints "Ad shown".</summary>
        public static void Show()
        {
            Host.Print("Ad shown");
        }
    }
}

/// <summary>The analytics tracker component; the first one to wake while none is alive becomes the instance.</summary>
public class GoogleAnalyticsV4 : MonoBehaviour
{
    private static GoogleAnalyticsV4 instance;

    static GoogleAnalyticsV4()
    {
        Host.Resetting += () => { instance = null; };
    }

    /// <summary>The live instance, or null when none is alive (none woke yet, or it was destroyed).</summary>
    public static GoogleAnalyticsV4 getInstance()
    {
        return instance != null ? instance : null;
    }

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    /// <summary>Prints "GA event CATEGORY/ACTION/LABEL/VALUE".</summary>
    public void LogEvent(string category, string action, string label, long value)
    {
        Host.Print("GA event " + category + "/" + action + "/" + label + "/" + value);
    }

    /// <summary>Prints "GA screen NAME".</summary>
    public void LogScreen(string name)
    {
        Host.Print("GA screen " + name);
    }
}
