// Stand-in for the Google Play Games sign-in and leaderboards (GooglePlayGames,
// UnityEngine.SocialPlatforms): a local player signs in; each board keeps the scores posted to it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public enum UserScope { Global, FriendsOnly }
    public enum TimeScope { Today, Week, AllTime }

    public interface IUserProfile
    {
        string id { get; }
    }

    public interface IScore
    {
        int rank { get; }
        string formattedValue { get; }
        string userID { get; }
    }

    public interface ILeaderboard
    {
        string id { get; set; }
        UserScope userScope { get; set; }
        TimeScope timeScope { get; set; }
        IScore localUserScore { get; }
        void LoadScores(Action<bool> _callback);
    }
}

namespace UnityEngine
{
    public class LocalUser : IUserProfile
    {
        public string id => "local-player";
        /// <summary>
        /// Succeeds at once every time; the real sign-in can fail and answers later.
        /// </summary>
        public void Authenticate(Action<bool> _callback)
        {
            Debug.Log("[sign-in] " + id + " signed in");
            _callback(true);
        }
    }

    public static class Social
    {
        public static LocalUser localUser = new LocalUser();
        public static Dictionary<string, List<long>> scores = new Dictionary<string, List<long>>();

        public static void ReportScore(long _score, string _board, Action<bool> _callback)
        {
            if (!scores.ContainsKey(_board))
            {
                scores[_board] = new List<long>();
            }
            scores[_board].Add(_score);
            Debug.Log("[leaderboard] " + _board + " <- " + _score);
            _callback(true);
        }

        public static void ShowLeaderboardUI()
        {
            foreach (var board in scores)
            {
                Debug.Log("[leaderboard] " + board.Key + ": best " + board.Value.Max());
            }
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration();
        }
    }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public static bool DebugLogEnabled;
        public static PlayGamesPlatform Instance = new PlayGamesPlatform();

        public static void InitializeInstance(BasicApi.PlayGamesClientConfiguration _config) { }
        /// <summary>
        /// Empty: Google Play Games' Activate makes it the active Social platform.
        /// </summary>
        public static void Activate() { }

        public ILeaderboard CreateLeaderboard() => new Leaderboard();

        class Leaderboard : ILeaderboard, IScore
        {
            public string id { get; set; }
            public UserScope userScope { get; set; }
            public TimeScope timeScope { get; set; }
            public IScore localUserScore => this;
            /// <summary>
            /// Rank is 1 whenever the board holds any score and 0 otherwise, with no comparison
            /// between players as on the real board.
            /// </summary>
            public int rank => UnityEngine.Social.scores.ContainsKey(id) ? 1 : 0;
            public string formattedValue => rank == 0 ? "" : UnityEngine.Social.scores[id].Max().ToString();
            public string userID => UnityEngine.Social.localUser.id;

            public void LoadScores(Action<bool> _callback) => _callback(true);
        }
    }
}
