// Stand-in for the leaderboard plugin (GameCenterBinding, GameCenterManager, GameCenterScore,
// GameCenterLeaderboardTimeScope): the service is not available and no player is signed in, so
// sign-in, scores and photos answer with failures and the rest is only logged.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum GameCenterLeaderboardTimeScope
{
    Today,
    Week,
    AllTime
}

public class GameCenterScore
{
    public string playerId;
    public string alias;
    public long value;
    public long context;
}

public static class GameCenterBinding
{
    const string NotSignedIn = "No player is signed in (the leaderboard service is not available)";

    /// <summary>
    /// In this stub it always gives false, where the plugin reports whether the leaderboard service
    /// can be used on the device.
    /// </summary>
    public static bool isGameCenterAvailable()
    {
        return false;
    }

    public static bool isPlayerAuthenticated()
    {
        return false;
    }

    public static string playerAlias()
    {
        return string.Empty;
    }

    public static string playerIdentifier()
    {
        return string.Empty;
    }

    /// <summary>
    /// In this stub it always answers with playerFailedToAuthenticate on a later frame, where the
    /// plugin signs the player in and can raise playerAuthenticated.
    /// </summary>
    public static void authenticateLocalPlayer()
    {
        Debug.Log("[leaderboard] authenticateLocalPlayer");
        PluginAnswers.Later(() => GameCenterManager.RaisePlayerFailedToAuthenticate(NotSignedIn));
    }

    public static void getAchievements()
    {
        Debug.Log("[leaderboard] getAchievements");
    }

    public static void loadProfilePhotoForLocalPlayer()
    {
        Debug.Log("[leaderboard] loadProfilePhotoForLocalPlayer");
        PluginAnswers.Later(() => GameCenterManager.RaiseProfilePhotoFailed(NotSignedIn));
    }

    /// <summary>
    /// This stub only logs the call, where the plugin submits the score to the leaderboard.
    /// </summary>
    public static void reportScore(long score, long context, string leaderboardId)
    {
        Debug.Log("[leaderboard] reportScore " + score + " (context " + context + ") to " + leaderboardId);
    }

    public static void retrieveScores(bool friendsOnly, GameCenterLeaderboardTimeScope timeScope, int start, int end, string leaderboardId)
    {
        Debug.Log("[leaderboard] retrieveScores " + leaderboardId + " " + timeScope + " " + start + "-" + end + (friendsOnly ? " (friends)" : ""));
        PluginAnswers.Later(() => GameCenterManager.RaiseRetrieveScoresFailed(NotSignedIn));
    }

    public static void showAchievements()
    {
        Debug.Log("[leaderboard] showAchievements");
    }

    public static void showLeaderboardWithTimeScope(GameCenterLeaderboardTimeScope timeScope)
    {
        Debug.Log("[leaderboard] showLeaderboardWithTimeScope " + timeScope);
    }
}

#pragma warning disable 67
public class GameCenterManager : MonoBehaviour
{
    public static event Action playerAuthenticated;
    public static event Action<string> playerFailedToAuthenticate;
    public static event Action<string> profilePhotoLoaded;
    public static event Action<string> profilePhotoFailed;
    public static event Action<List<GameCenterScore>> scoresLoaded;
    public static event Action<string> retrieveScoresFailed;

    internal static void RaisePlayerFailedToAuthenticate(string error)
    {
        if (playerFailedToAuthenticate != null)
        {
            playerFailedToAuthenticate(error);
        }
    }

    internal static void RaiseProfilePhotoFailed(string error)
    {
        if (profilePhotoFailed != null)
        {
            profilePhotoFailed(error);
        }
    }

    internal static void RaiseRetrieveScoresFailed(string error)
    {
        if (retrieveScoresFailed != null)
        {
            retrieveScoresFailed(error);
        }
    }
}
