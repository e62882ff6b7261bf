// Stand-in for Unity's social API (UnityEngine.Social, UnityEngine.SocialPlatforms) and the Google Play Games
// plug-in (GooglePlayGames.PlayGamesPlatform): a local game-services platform that signs a local player in,
// keeps achievement progress and best scores (in DataFolder/social.json when a data folder is set) and prints
// what its UIs would show.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using MiniJSON;

namespace UnityEngine.SocialPlatforms
{
    /// <summary>
    /// Unity's ILocalUser extends IUserProfile and also has friends, underage, LoadFriends and an
    /// Authenticate overload that reports an error message; this stub keeps only these three
    /// members.
    /// </summary>
    public interface ILocalUser
    {
        bool authenticated { get; }
        string userName { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface IAchievement
    {
        string id { get; }
        double percentCompleted { get; }
        bool completed { get; }
    }

    public interface IAchievementDescription
    {
        string id { get; }
        string title { get; }
    }

    /// <summary>
    /// Unity's ISocialPlatform also has members to load users and scores, create achievements and
    /// leaderboards, and authenticate or load friends for a user; this stub has only these.
    /// </summary>
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ReportScore(long score, string board, Action<bool> callback);
        void LoadAchievements(Action<IAchievement[]> callback);
        void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }

    /// <summary>
    /// The local platform. The signed-in state belongs to the platform object; the achievements and scores
    /// are the app's data, shared by every platform object and loaded again after Host.Reset.
    /// </summary>
    public class Local : ISocialPlatform
    {
        public const string LocalPlayerName = "Local Player";

        // Achievement id -> highest progress reported, and board id -> best score, in the order first reported.
        private static Dictionary<string, double> progress;
        private static Dictionary<string, long> bestScores;

        private readonly LocalUser user = new LocalUser();

        static Local()
        {
            Host.Resetting += () => { progress = null; bestScores = null; };
        }

        public ILocalUser localUser { get { return user; } }

        public void ReportProgress(string achievementID, double percent, Action<bool> callback)
        {
            if (!user.authenticated || string.IsNullOrEmpty(achievementID))
            {
                call(callback, false);
                return;
            }
            load();
            double old;
            if (!progress.TryGetValue(achievementID, out old) || percent > old)
            {
                progress[achievementID] = percent;
                save();
            }
            call(callback, true);
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (!user.authenticated || string.IsNullOrEmpty(board))
            {
                call(callback, false);
                return;
            }
            load();
            long old;
            if (!bestScores.TryGetValue(board, out old) || score > old)
            {
                bestScores[board] = score;
                save();
            }
            call(callback, true);
        }

        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            List<IAchievement> list = new List<IAchievement>();
            if (user.authenticated)
            {
                load();
                foreach (KeyValuePair<string, double> p in progress)
                {
                    list.Add(new Achievement(p.Key, p.Value));
                }
            }
            if (callback != null)
            {
                callback(list.ToArray());
            }
        }

        public void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback)
        {
            List<IAchievementDescription> list = new List<IAchievementDescription>();
            if (user.authenticated)
            {
                load();
                foreach (string id in progress.Keys)
                {
                    list.Add(new AchievementDescription(id));
                }
            }
            if (callback != null)
            {
                callback(list.ToArray());
            }
        }

        /// <summary>Prints "Social achievements UI: ID 50%, ID 100% (completed)" ("(none)" when empty).</summary>
        public void ShowAchievementsUI()
        {
            if (!user.authenticated)
            {
                Host.Print("Social achievements UI: not signed in");
                return;
            }
            load();
            List<string> items = new List<string>();
            foreach (KeyValuePair<string, double> p in progress)
            {
                items.Add(new Achievement(p.Key, p.Value).ToString());
            }
            Host.Print("Social achievements UI: " + (items.Count == 0 ? "(none)" : string.Join(", ", items)));
        }

        /// <summary>Prints every board: "Social leaderboard UI: BOARD: Local Player 1234; BOARD2: ..." ("(none)" when empty).</summary>
        public void ShowLeaderboardUI()
        {
            if (!user.authenticated)
            {
                Host.Print("Social leaderboard UI: not signed in");
                return;
            }
            load();
            List<string> boards = new List<string>();
            foreach (string board in bestScores.Keys)
            {
                boards.Add(boardText(board));
            }
            Host.Print("Social leaderboard UI: " + (boards.Count == 0 ? "(none)" : string.Join("; ", boards)));
        }

        /// <summary>Prints one board: "Social leaderboard UI: BOARD: Local Player 1234" ("BOARD: (no scores)").</summary>
        protected void ShowBoard(string board)
        {
            if (!user.authenticated)
            {
                Host.Print("Social leaderboard UI: not signed in");
                return;
            }
            load();
            Host.Print("Social leaderboard UI: " + boardText(board));
        }

        protected void SignOutUser()
        {
            user.SignOut();
        }

        private static string boardText(string board)
        {
            long best;
            return board + ": " + (bestScores.TryGetValue(board, out best)
                ? LocalPlayerName + " " + best.ToString(CultureInfo.InvariantCulture)
                : "(no scores)");
        }

        private static void call(Action<bool> callback, bool success)
        {
            if (callback != null)
            {
                callback(success);
            }
        }

        private static string dataFile
        {
            get { return string.IsNullOrEmpty(Host.DataFolder) ? null : Path.Combine(Host.DataFolder, "social.json"); }
        }

        /// <summary>Reads social.json once (after each reset); a missing or unreadable file means no data yet.</summary>
        private static void load()
        {
            if (progress != null)
            {
                return;
            }
            progress = new Dictionary<string, double>();
            bestScores = new Dictionary<string, long>();
            string file = dataFile;
            if (file == null || !File.Exists(file))
            {
                return;
            }
            Dictionary<string, object> json = Json.Deserialize(File.ReadAllText(file)) as Dictionary<string, object>;
            if (json == null)
            {
                Debug.LogWarning("social.json is not valid JSON; starting with no achievements or scores.");
                return;
            }
            object section;
            if (json.TryGetValue("achievements", out section) && section is Dictionary<string, object>)
            {
                foreach (KeyValuePair<string, object> p in (Dictionary<string, object>)section)
                {
                    if (p.Value is long || p.Value is double)
                    {
                        progress[p.Key] = Convert.ToDouble(p.Value);
                    }
                }
            }
            if (json.TryGetValue("scores", out section) && section is Dictionary<string, object>)
            {
                foreach (KeyValuePair<string, object> p in (Dictionary<string, object>)section)
                {
                    if (p.Value is long)
                    {
                        bestScores[p.Key] = (long)p.Value;
                    }
                }
            }
        }

        /// <summary>Writes {"achievements":{ID:percent,...},"scores":{BOARD:best,...}} when a data folder is set.</summary>
        private static void save()
        {
            string file = dataFile;
            if (file == null)
            {
                return;
            }
            // Unity's Local platform keeps achievements and scores in memory only; writing them to
            // social.json, so that they are read back after a reset, belongs to this stub alone.
            Dictionary<string, object> json = new Dictionary<string, object>();
            json["achievements"] = progress;
            json["scores"] = bestScores;
            Directory.CreateDirectory(Host.DataFolder);
            File.WriteAllText(file, Json.Serialize(json));
        }

        public override string ToString()
        {
            return "Local social platform";
        }

        private class LocalUser : ILocalUser
        {
            public bool authenticated { get; private set; }

            /// <summary>Empty until signed in, as for a player nobody has signed in yet.</summary>
            public string userName { get { return authenticated ? LocalPlayerName : string.Empty; } }

            public void Authenticate(Action<bool> callback)
            {
                authenticated = true;
                if (callback != null)
                {
                    callback(true);
                }
            }

            public void SignOut()
            {
                authenticated = false;
            }
        }

        private class Achievement : IAchievement
        {
            public Achievement(string id, double percent)
            {
                this.id = id;
                percentCompleted = percent;
            }

            public string id { get; private set; }
            public double percentCompleted { get; private set; }
            public bool completed { get { return percentCompleted >= 100; } }

            public override string ToString()
            {
                return id + " " + percentCompleted.ToString("0.##", CultureInfo.InvariantCulture) + "%" + (completed ? " (completed)" : "");
            }
        }

        private class AchievementDescription : IAchievementDescription
        {
            public AchievementDescription(string id)
            {
                this.id = id;
            }

            public string id { get; private set; }
            public string title { get { return id; } }

            public override string ToString()
            {
                return title;
            }
        }
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    /// <summary>The game's door to the active social platform (a Local one unless another is set).</summary>
    public static class Social
    {
        private static ISocialPlatform active;

        static Social()
        {
            Host.Resetting += () => { active = null; };
        }

        public static ISocialPlatform Active
        {
            get
            {
                if (active == null)
                {
                    active = new Local();
                }
                return active;
            }
            set { active = value; }
        }

        public static ILocalUser localUser { get { return Active.localUser; } }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Active.ReportProgress(achievementID, progress, callback);
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            Active.ReportScore(score, board, callback);
        }

        public static void LoadAchievements(Action<IAchievement[]> callback)
        {
            Active.LoadAchievements(callback);
        }

        public static void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback)
        {
            Active.LoadAchievementDescriptions(callback);
        }

        public static void ShowAchievementsUI()
        {
            Active.ShowAchievementsUI();
        }

        public static void ShowLeaderboardUI()
        {
            Active.ShowLeaderboardUI();
        }
    }
}

namespace GooglePlayGames
{
    using UnityEngine;
    using UnityEngine.SocialPlatforms;

    /// <summary>The Play Games platform: the local platform plus a single-board leaderboard UI and sign-out.</summary>
    public class PlayGamesPlatform : Local
    {
        private static PlayGamesPlatform instance;

        static PlayGamesPlatform()
        {
            Host.Resetting += () => { instance = null; };
        }

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PlayGamesPlatform();
                }
                return instance;
            }
        }

        /// <summary>Makes Instance the active social platform.</summary>
        public static void Activate()
        {
            // In the Play Games plug-in, Activate also returns the platform it activates; this
            // stub returns nothing.
            Social.Active = Instance;
        }

        public void ShowLeaderboardUI(string leaderboardId)
        {
            ShowBoard(leaderboardId);
        }

        public void SignOut()
        {
            SignOutUser();
        }

        public override string ToString()
        {
            return "Google Play Games platform";
        }
    }
}
