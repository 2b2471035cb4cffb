using UnityEngine;
using System.Collections;
using Prime31;
using System.IO;

/// <summary>
/// Base of the screens that post to Facebook and Twitter (the replay screen and the race outro).
/// A Facebook picture post logs in when there is no session, takes a screenshot, asks in
/// SharePopup when the screen has one, uploads the picture with m_replayUpload and posts it with
/// the game's link; a Twitter post sends the round's message through Social. Each start method
/// returns false when nothing started, and then no callback will come.
/// </summary>
public class SocialPoster : MonoBehaviour
{
    private enum PictureState
    {
        None,
        LoggingIn,
        Capturing,
        Confirming,
        Uploading,
    }

    private const string c_screenshotFile = "SocialScreenshot.png";

    /// <summary>
    /// The popup asking whether to post the picture; a screen without one posts it at once.
    /// </summary>
    public GameObject SharePopup;

    [SerializeField]
    protected ReplayTransfer m_replayUpload;

    private PictureState m_pictureState = PictureState.None;
    private bool m_isPostingToFacebook = false;
    private bool m_isPostingToTwitter = false;

    protected virtual void Start()
    {
        if (SharePopup != null)
            SharePopup.SetActiveRecursively(false);

        FacebookManager.sessionOpenedEvent += OnFacebookLoggedIn;
        FacebookManager.loginFailedEvent += OnFacebookLoginFailed;
    }

    protected virtual void LateUpdate()
    {
        // The engine writes the screenshot at the end of a frame; the post goes on once the file
        // is there, and the stage flashes.
        if (m_pictureState == PictureState.Capturing && File.Exists(ScreenshotPath))
        {
            StageEventManager.Instance.DispatchEvent(this, new StageEvent(EStageEvent.ReplayScreenshotTaken, gameObject, null));

            m_pictureState = PictureState.Confirming;
            if (SharePopup != null)
                ShowSharePopup();
            else
                ValidPost();
        }
    }

    protected virtual void OnDestroy()
    {
        FacebookManager.sessionOpenedEvent -= OnFacebookLoggedIn;
        FacebookManager.loginFailedEvent -= OnFacebookLoginFailed;
    }

    /// <summary>
    /// Shows SharePopup; returns whether it was already showing.
    /// </summary>
    protected virtual bool ShowSharePopup()
    {
        bool wasShowing = SharePopup.active;
        SharePopup.SetActiveRecursively(true);
        return wasShowing;
    }

    /// <summary>
    /// The popup's No, and the end of a post it confirmed: hides the popup. A picture still waiting
    /// for the answer is dropped and reported as failed.
    /// </summary>
    protected virtual void CancelPost()
    {
        if (SharePopup != null)
            SharePopup.SetActiveRecursively(false);

        if (m_pictureState == PictureState.Confirming)
        {
            m_pictureState = PictureState.None;
            File.Delete(ScreenshotPath);
            OnFacebookPostFailed("User cancelled");
        }
    }

    /// <summary>
    /// The popup's Yes: uploads and posts the waiting picture. Returns false when none waits.
    /// </summary>
    protected virtual bool ValidPost()
    {
        if (m_pictureState != PictureState.Confirming)
            return false;

        m_pictureState = PictureState.Uploading;
        StartCoroutine(ProcessFacebookPictureUpload());
        return true;
    }

    private IEnumerator ProcessFacebookPictureUpload()
    {
        // The upload scales the screenshot, encodes it as JPEG and deletes the file; the server
        // answers with the picture's address.
        m_replayUpload.UploadPicture(ScreenshotPath);

        while (!m_replayUpload.IsDone)
            yield return null;

        m_pictureState = PictureState.None;
        if (m_replayUpload.Error == null)
        {
            SocialSettings.FacebookSettings settings = SocialSettings.Instance.Facebook;
            StartFacebookPost();
            Facebook.instance.postMessageWithLinkAndLinkToImage(GetPostMessage(SocialNetwork.Facebook), settings.LinkURL, settings.LinkTitle, m_replayUpload.ReplayId, settings.Caption, FacebookCompletionHandler);
        }
        else
        {
            OnFacebookPostFailed(m_replayUpload.Error);
        }

        CancelPost();
    }

    protected virtual bool CanTakeScreenshot
    {
        get { return m_pictureState == PictureState.None; }
    }

    protected virtual bool CanStartNewFacebookPost
    {
        get { return !m_isPostingToFacebook && m_pictureState == PictureState.None; }
    }

    /// <summary>
    /// False while a screenshot is being taken or waits for the popup's answer.
    /// </summary>
    protected bool IsScreenShotEnabled
    {
        get { return m_pictureState != PictureState.Capturing && m_pictureState != PictureState.Confirming; }
    }

    /// <summary>
    /// Starts the Facebook login; OnFacebookLoggedIn or OnFacebookLoginFailed follows. Returns
    /// false when nothing started.
    /// </summary>
    protected bool LoginToFacebook()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
            return false;

        FacebookAndroid.login();
        return true;
    }

    protected virtual void OnFacebookLoggedIn()
    {
        if (m_pictureState == PictureState.LoggingIn)
            TakeScreenshot();
    }

    protected virtual void OnFacebookLoginFailed(string _error)
    {
        if (m_pictureState == PictureState.LoggingIn)
        {
            m_pictureState = PictureState.None;
            OnFacebookPostFailed(_error);
        }
    }

    /// <summary>
    /// Marks a Facebook post as sent; FacebookCompletionHandler receives the plugin's answer.
    /// </summary>
    protected void StartFacebookPost()
    {
        m_isPostingToFacebook = true;
        OnFacebookPostStarted();
    }

    protected void FacebookCompletionHandler(string error, object result)
    {
        m_isPostingToFacebook = false;

        if (error != null)
            OnFacebookPostFailed(error);
        else
            OnFacebookPostSucceeded(result);
    }

    protected virtual void OnFacebookPostStarted()
    {
    }

    protected virtual void OnFacebookPostSucceeded(object _object)
    {
        GameManager.Instance.m_userData.m_HasBeenSocial = true;
    }

    protected virtual void OnFacebookPostFailed(string _error)
    {
        Debug.Log("Facebook post failed: " + _error);
    }

    /// <summary>
    /// Starts a Facebook post of a screenshot of the screen. Returns false when nothing started.
    /// </summary>
    protected bool PostFacebookPicture()
    {
        if (!CanStartNewFacebookPost || !CanTakeScreenshot)
            return false;

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            PlatformUtils.ShowNativeNoNet();
            return false;
        }

        if (FacebookAndroid.isSessionValid())
        {
            TakeScreenshot();
            return true;
        }

        // Set before the login starts, since its answer may come at once.
        m_pictureState = PictureState.LoggingIn;
        if (!LoginToFacebook())
        {
            m_pictureState = PictureState.None;
            return false;
        }
        return true;
    }

    private void TakeScreenshot()
    {
        File.Delete(ScreenshotPath);
        Application.CaptureScreenshot(c_screenshotFile);
        m_pictureState = PictureState.Capturing;
    }

    /// <summary>
    /// Where the engine writes a screenshot taken under a bare file name.
    /// </summary>
    private string ScreenshotPath
    {
        get { return Path.Combine(Application.persistentDataPath, c_screenshotFile); }
    }

    /// <summary>
    /// Starts a Twitter post of the round's message. Returns false when nothing started.
    /// </summary>
    protected bool PostTwitter()
    {
        if (m_isPostingToTwitter)
            return false;

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            PlatformUtils.ShowNativeNoNet();
            return false;
        }

        if (!Social.Instance.PostMessage(SocialNetwork.Twitter, GetPostMessage(SocialNetwork.Twitter), OnTwitterPostDone))
            return false;

        m_isPostingToTwitter = true;
        OnTwitterPostStarted();
        return true;
    }

    private void OnTwitterPostDone(bool posted)
    {
        m_isPostingToTwitter = false;

        if (posted)
            OnTwitterPostSucceeded();
        else
            OnTwitterPostFailed("Not posted");
    }

    protected virtual void OnTwitterPostStarted()
    {
    }

    protected virtual void OnTwitterPostSucceeded()
    {
    }

    protected virtual void OnTwitterPostFailed(string _error)
    {
        Debug.Log("Twitter post failed: " + _error);
    }

    /// <summary>
    /// The network's message about the current round, as the results screens word it.
    /// </summary>
    private string GetPostMessage(SocialNetwork network)
    {
        LevelData level = GameManager.Instance.CurrentLevel;
        return SocialSettings.Instance.GetMessage(network, true, Language.Get(level.m_localisedName), TimeUtils.GetTimeString(level.m_lastTime), RoundType.FromEnum(level.m_type));
    }
}
