/*
 * Signs the local user into Unity's Social API on startup unless a PlayerPrefs key records an
 * earlier failure. Success loads achievements and scores and clears that key. Failure sets the
 * key, so later launches skip the automatic sign-in and only ShowLeaderboards retries it.
 * PostScore reports only for a signed-in user and logs the result.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class Leaderboards : MonoSingleton<Leaderboards>
{
    public string leaderboardID;
    void Awake()
    {
        if (PlayerPrefs.HasKey("GameCenterFailedAuth"))
            return;
        Social.localUser.Authenticate(ProcessAuthentication);
    }
 
    void ProcessAuthentication(bool _success, string _text)
    {
        if (_success)
        {
            Debug.Log("Authenticated, checking achievements");
            Social.LoadAchievements(ProcessLoadedAchievements);
            Social.LoadScores(leaderboardID, null);
            PlayerPrefs.DeleteKey("GameCenterFailedAuth");
        }
        else
        {
            Debug.Log("Failed to authenticate: " + _text);
            PlayerPrefs.SetInt("GameCenterFailedAuth", 1);
        }
    }
 
    void ProcessLoadedAchievements(IAchievement[] _achievements)
    {
        // Only logs the count; the achievements are not kept.
        if (_achievements.Length == 0)
            Debug.Log("Error: no achievements found");
        else
            Debug.Log("Got " + _achievements.Length + " achievements");
    }
 
    public void ShowLeaderboards()
    {
        Debug.Log("Showing leaderboards - Authentication status: " + Social.localUser.authenticated);
        if (Social.localUser.authenticated)
        {
            Social.ShowLeaderboardUI();
        }
        else
        {
            // When the user is not signed in, opening the leaderboard tries to sign in instead of
            // showing the UI.
            Social.localUser.Authenticate(ProcessAuthentication);
        }
    }
 
    public void PostScore(int _score)
    {
        // Scores posted while signed out are dropped, not queued.
        if (Social.localUser.authenticated)
        {
            Social.ReportScore(_score, leaderboardID, HighScoreCheck);
        }
    }
 
    static void HighScoreCheck(bool _result)
    {
        if (_result)
            Debug.Log("score submission successful");
        else
            Debug.Log("score submission failed");
    }
}
