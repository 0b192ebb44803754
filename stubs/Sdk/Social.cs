// Stand-in for Unity's Social API (UnityEngine.Social) and UnityEngine.SocialPlatforms
// (ILocalUser, IScore, IAchievement): a local game service. Sign-in succeeds at once unless the
// env var SOCIAL_SIGNIN_FAILS=1 is set or a test sets Social.SignInFails. Reported scores are kept
// in memory per leaderboard; there are no achievements.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        string userName { get; }
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
        void Authenticate(Action<bool, string> callback);
    }

    public interface IScore
    {
        string leaderboardID { get; }
        long value { get; }
        string userID { get; }
        DateTime date { get; }
        int rank { get; }
    }

    public interface IAchievement
    {
        string id { get; }
        double percentCompleted { get; }
        bool completed { get; }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        class LocalUser : ILocalUser
        {
            public string userName { get { return "LocalPlayer"; } }
            public bool authenticated { get; set; }
            public void Authenticate(Action<bool> callback) { Authenticate((ok, error) => { if (callback != null) callback(ok); }); }

            public void Authenticate(Action<bool, string> callback)
            {
                authenticated = !SignInFails;
                Debug.Log(authenticated ? "Social: signed in as " + userName : "Social: sign-in failed (stand-in setting)");
                if (callback != null) callback(authenticated, authenticated ? "" : "Sign-in failed");
            }
        }

        class Score : IScore
        {
            public string leaderboardID { get; set; }
            public long value { get; set; }
            public string userID { get; set; }
            public DateTime date { get; set; }
            public int rank { get; set; }
        }

        static LocalUser user = new LocalUser();
        static readonly Dictionary<string, List<Score>> scores = new Dictionary<string, List<Score>>();

        /// <summary>Stand-in setting: sign-in fails.</summary>
        public static bool SignInFails = Environment.GetEnvironmentVariable("SOCIAL_SIGNIN_FAILS") == "1";

        public static ILocalUser localUser { get { return user; } }

        /// <summary>Stand-in: the scores reported to a board, in report order.</summary>
        public static long[] GetReportedScores(string board)
        {
            List<Score> list;
            return scores.TryGetValue(board ?? "", out list) ? list.Select(s => s.value).ToArray() : new long[0];
        }

        /// <summary>Stand-in: signs out and forgets all scores (for tests).</summary>
        public static void Reset() { user = new LocalUser(); scores.Clear(); }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            bool ok = user.authenticated;
            if (ok)
            {
                List<Score> list;
                if (!scores.TryGetValue(board ?? "", out list)) scores[board ?? ""] = list = new List<Score>();
                list.Add(new Score { leaderboardID = board, value = score, userID = user.userName, date = DateTime.Now });
            }
            if (callback != null) callback(ok);
        }

        public static void LoadScores(string board, Action<IScore[]> callback)
        {
            List<Score> list;
            var sorted = scores.TryGetValue(board ?? "", out list) ? list.OrderByDescending(s => s.value).ToArray() : new Score[0];
            for (int i = 0; i < sorted.Length; i++) sorted[i].rank = i + 1;
            if (callback != null) callback(sorted);
        }

        public static void LoadAchievements(Action<IAchievement[]> callback)
        {
            if (callback != null) callback(new IAchievement[0]);
        }

        public static void ShowLeaderboardUI()
        {
            if (scores.Count == 0) Debug.Log("Leaderboard: no scores");
            foreach (var board in scores)
            {
                int rank = 1;
                Debug.Log("Leaderboard '" + board.Key + "': " + string.Join(", ", board.Value.OrderByDescending(s => s.value).Select(s => (rank++) + ". " + s.userID + " " + s.value)));
            }
        }
    }
}
