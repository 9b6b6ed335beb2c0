using UnityEngine;

using UnityEngine.SocialPlatforms;

using GooglePlayGames;
using GooglePlayGames.BasicApi;

using UnityEngine.Analytics;
using UnityEngine.UI;

public class GooglePlayManager : MonoBehaviour
{
    public bool isUserAuthenticated;
    public Text surviveModeRankText;
    public Text classicModeRankText;

    // Auth steps: https://developers.google.com/games/services/unity/signin

    void Awake()
    {
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().Build();

        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.DebugLogEnabled = false; // debugging
        PlayGamesPlatform.Activate();
    }

    // Use this for initialization
    void Start()
    {
        if (PlayerPrefs.GetInt("isUserCancelledLogin") == 0)
        {
            AuthenticateUser();
        }
    }

    public void AuthenticateUser(bool showLeaderboardAfterAuth = false)
    {
        // authenticate user:
        Social.localUser.Authenticate((bool success) => {
            // handle success or failure
            if (success)
            {
                isUserAuthenticated = true;

                if (showLeaderboardAfterAuth)
                {
                    PostScore(GameManager.instance.GetSumScore(), GameManager.instance.levelCompleted);
                    ShowLeaderboard();
                }


                PlayerPrefs.SetInt("isUserCancelledLogin", 0);
            }
            else
            {
                PlayerPrefs.SetInt("isUserCancelledLogin", 1);
            }
        });
    }

    void GetRankForClassicScore()
    {
        #if UNITY_ANDROID
            ILeaderboard lb = PlayGamesPlatform.Instance.CreateLeaderboard();
            lb.id = "CLASSIC_LEADERBOARD_ID";
            lb.userScope = UserScope.Global;
            lb.timeScope = TimeScope.AllTime;
            lb.LoadScores(ok => {
                if (ok)
                {
                    Debug.Log("lb.localUserScore.rank:" + lb.localUserScore.rank);
                    Debug.Log("lb.localUserScore.formattedValue:" + lb.localUserScore.formattedValue);
                    Debug.Log("lb.localUserScore.userID:" + lb.localUserScore.userID);

                    if (lb.localUserScore.rank != 0)
                    {
                        classicModeRankText.text = "Score rank: " + lb.localUserScore.rank;
                    }
                }
                else
                {
                    Debug.Log("Error retrieving leaderboardi");
                }
            });
        #endif
    }

    void GetRankForSurvive()
    {
        #if UNITY_ANDROID
            ILeaderboard lb = PlayGamesPlatform.Instance.CreateLeaderboard();
            lb.id = "SURVIVE_LEADERBOARD_ID";
            lb.userScope = UserScope.Global;
            lb.timeScope = TimeScope.AllTime;
            lb.LoadScores(ok => {
                if (ok)
                {
                    Debug.Log("lb.localUserScore.rank:" + lb.localUserScore.rank);
                    Debug.Log("lb.localUserScore.formattedValue:" + lb.localUserScore.formattedValue);
                    Debug.Log("lb.localUserScore.userID:" + lb.localUserScore.userID);

                    if (lb.localUserScore.rank != 0)
                    {
                        surviveModeRankText.text = "Rank: " + lb.localUserScore.rank;
                    }


                }
                else
                {
                    Debug.Log("Error retrieving leaderboardi");
                }
            });
        #endif
    }

    IUserProfile FindUser(IUserProfile[] users, string userid)
    {
        foreach (IUserProfile user in users)
        {
            if (user.id == userid)
            {
                return user;
            }
        }
        return null;
    }

    public void PostScore(int _score, int _levelCompleted)
    {
        #if UNITY_ANDROID
            string generalLeaderboardId = "GENERAL_LEADERBOARD_ID";
            string classicLeaderboardId = "CLASSIC_LEADERBOARD_ID";

            // post score to Classic leaderboard
            Social.ReportScore(_score, classicLeaderboardId, (bool success) => {
            });
            // post completed levels to general leaderboard
            Social.ReportScore(_levelCompleted, generalLeaderboardId, (bool success) => {
            });
        #endif
    }

    public void PostSurvivalScore(int _bricksDestroyed)
    {
        #if UNITY_ANDROID
            // post score to Survive mode leaderboard
            Social.ReportScore(_bricksDestroyed, "SURVIVE_LEADERBOARD_ID", (bool success) => {
            });
        #endif
    }

    public void ShowLeaderboard()
    {
        #if UNITY_ANDROID
            Analytics.CustomEvent("showLeaderboard");
            if (isUserAuthenticated)
            {
                PostScore(GameManager.instance.GetSumScore(), GameManager.instance.levelCompleted);
                Social.ShowLeaderboardUI();
            }
            else
            {
                AuthenticateUser(true);
            }
        #endif
    }
}
