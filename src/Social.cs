using UnityEngine;
using System;
using System.Collections;
using Prime31;

public enum SocialNetwork
{
    Facebook,
    Twitter,
}

/// <summary>
/// The game's front to the social networks.
/// </summary>
public class Social : MonoBehaviour
{
    /// <summary>
    /// Play time, in seconds, before the rating prompt is offered again after the player declined.
    /// </summary>
    private const float c_rateDelay = 15 * 60;

    private static Social s_instance;

    private bool m_facebookPending = false;
    private string m_pendingFacebookMessage;
    private Action<bool> m_pendingFacebookDone;
    private Action m_rateDone;

    /// <summary>
    /// Created on first use and kept across scene loads.
    /// </summary>
    public static Social Instance
    {
        get
        {
            if (s_instance == null)
            {
                GameObject go = new GameObject("Social");
                s_instance = go.AddComponent<Social>();
                DontDestroyOnLoad(go);
            }
            return s_instance;
        }
    }

    private void Awake()
    {
        FacebookManager.sessionOpenedEvent += OnFacebookSessionOpened;
        FacebookManager.loginFailedEvent += OnFacebookLoginFailed;
    }

    private void OnDestroy()
    {
        FacebookManager.sessionOpenedEvent -= OnFacebookSessionOpened;
        FacebookManager.loginFailedEvent -= OnFacebookLoginFailed;
    }

    /// <summary>
    /// Makes sure the social plugin's manager object, which receives the plugin's results, exists
    /// and outlives scene loads.
    /// </summary>
    public static void EnsureFacebookManager()
    {
        if (FindObjectOfType(typeof(FacebookManager)) == null)
        {
            GameObject manager = new GameObject("FacebookManager");
            manager.AddComponent<FacebookManager>();
            DontDestroyOnLoad(manager);
        }
    }

    /// <summary>
    /// Starts posting the message, logging in to Facebook first when there is no session. Returns
    /// false when nothing started; otherwise onDone, if given, is later told whether it was posted.
    /// </summary>
    public bool PostMessage(SocialNetwork network, string message, Action<bool> onDone)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
            return false;

        if (network == SocialNetwork.Twitter)
        {
            // Twitter's share page takes the text; the player sends it from there.
            Application.OpenURL("https://twitter.com/intent/tweet?text=" + Uri.EscapeDataString(message));
            StartCoroutine(FinishNextFrame(onDone));
            return true;
        }

        // One Facebook post at a time may wait for the login.
        if (m_facebookPending)
            return false;

        m_facebookPending = true;
        m_pendingFacebookMessage = message;
        m_pendingFacebookDone = onDone;

        if (FacebookAndroid.isSessionValid())
            PostPendingFacebookMessage();
        else
            FacebookAndroid.login();

        return true;
    }

    /// <summary>
    /// Asks a player who feels good about the game to rate it, unless they already have or asked
    /// to wait. Returns false when no prompt is shown; otherwise onDone is called once it closes.
    /// </summary>
    public bool PromptRate(bool feelgood, Action onDone)
    {
        UserData userData = GameManager.Instance.m_userData;
        if (!feelgood || userData.m_rateDisplayed || userData.m_timePlayed < userData.m_rateDelayTime)
            return false;

        if (!DialogueManager.DisplayPopup("Rate", OnRatePopupClosed))
            return false;

        m_rateDone = onDone;
        return true;
    }

    private void OnRatePopupClosed(bool rate)
    {
        UserData userData = GameManager.Instance.m_userData;
        if (rate)
        {
            userData.m_rateDisplayed = true;
            Application.OpenURL(GameManager.Instance.AppStoreRate);
        }
        else
        {
            userData.m_rateDelayTime = userData.m_timePlayed + c_rateDelay;
        }
        GameManager.Instance.SaveGame();

        Action onDone = m_rateDone;
        m_rateDone = null;
        if (onDone != null)
            onDone();
    }

    private void OnFacebookSessionOpened()
    {
        if (m_facebookPending)
            PostPendingFacebookMessage();
    }

    private void OnFacebookLoginFailed(string error)
    {
        if (m_facebookPending)
        {
            m_facebookPending = false;
            Finish(false, m_pendingFacebookDone);
        }
    }

    private void PostPendingFacebookMessage()
    {
        SocialSettings.FacebookSettings settings = SocialSettings.Instance.Facebook;
        Action<bool> onDone = m_pendingFacebookDone;

        m_facebookPending = false;
        Facebook.instance.postMessageWithLinkAndLinkToImage(m_pendingFacebookMessage, settings.LinkURL, settings.LinkTitle, GameManager.Instance.WipeoutIconLink, settings.Caption, delegate(string error, object result)
        {
            Finish(error == null, onDone);
        });
    }

    private IEnumerator FinishNextFrame(Action<bool> onDone)
    {
        yield return null;
        Finish(true, onDone);
    }

    private void Finish(bool posted, Action<bool> onDone)
    {
        if (posted)
            GameManager.Instance.m_userData.m_HasBeenSocial = true;
        if (onDone != null)
            onDone(posted);
    }
}
