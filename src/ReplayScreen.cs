/*
 * Runs the replay screen overlay and posts replays to Facebook. It localizes texts keyed by
 * userData and moves a progress bar and cursor with the replay position. It also changes the title
 * on replay stage events. A replay post checks the network, logs in if needed and asks the Graph
 * API for the user id. A coroutine then creates the replay entry, serializes and uploads the
 * replay, and posts a link carrying the replay id. m_creatingReplayEntry spans this whole flow. It
 * blocks screenshots and new posts, and each failure clears it and reports through
 * OnFacebookPostFailed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Prime31;

public class ReplayScreen : SocialPoster
{
    private Replay m_replay;

    [SerializeField]
    private PackedSprite m_fillbar;
    [SerializeField]
    float m_fillbarMaxWidth;
    [SerializeField]
    float m_fillbarMinWidth;

    [SerializeField]
    private Transform m_cursor;
    [SerializeField]
    float m_cursorMinPosition;
    [SerializeField]
    float m_cursorMaxPosition;

    [SerializeField]
    private SpriteText m_title;

    [SerializeField]
    private GameObject m_replayContent;

    /// <summary>
    /// True from the start of PostReplay or CreateReplayEntry until the upload flow ends or fails.
    /// It is read through IsUploadingReplay.
    /// </summary>
    private bool m_creatingReplayEntry = false;
    /// <summary>
    /// Set on the first accepted skip press and never cleared here, so later skip presses are
    /// ignored.
    /// </summary>
    private bool m_isSkipping = false;

    /// <summary>
    /// Facebook user id from the "me" graph request, passed to UploadReplay.
    /// </summary>
    private string m_userId;

    protected override void Start()
    {
        base.Start();

        foreach (SpriteText entry in GetComponentsInChildren<SpriteText>())
        {
            // A SpriteText with non-empty userData treats it as a localization key and replaces
            // its text.
            if (entry.userData.Length > 0)
                entry.Text = Language.Get(entry.userData);
        }

        m_replay = FindObjectOfType(typeof(Replay)) as Replay;

        // OnDestroy removes this handler with an equal delegate so the manager does not keep
        // calling a destroyed screen.
        StageEventManager.Instance.onStageEvent += new StageEventManager.EventDelegate(HandleStageEventManagerInstanceonStageEvent);
        ShowPlayButton(false);

        // When a stored replay is being watched, the posting, screenshot and skip controls are
        // deactivated.
        if (GameManager.Instance.LoadingReplay)
        {
            Transform t;

            if ((t = transform.Find("PostReplay")) != null)
                t.gameObject.SetActiveRecursively(false);
            if ((t = transform.Find("PostTwitter")) != null)
                t.gameObject.SetActiveRecursively(false);
            if ((t = transform.Find("PostFacebook")) != null)
                t.gameObject.SetActiveRecursively(false);
            if ((t = transform.Find("Screenshot")) != null)
                t.gameObject.SetActiveRecursively(false);
            if ((t = transform.Find("SkipHammer")) != null)
                t.gameObject.SetActiveRecursively(false);
        }
    }

    private void HandleStageEventManagerInstanceonStageEvent(MonoBehaviour sender, StageEvent stageEvent)
    {
        if (stageEvent.Type == EStageEvent.ReplayStartControl)
        {
            m_title.Text = "Ready!";
        }
        else if (stageEvent.Type == EStageEvent.ReplayStartEdit)
        {
            m_title.Text = "Edit";
            m_fillbar.renderer.enabled = false;
            m_cursor.renderer.enabled = false;
        }
    }

    public void ShowPlayButton(bool show)
    {
        Transform t = transform.Find("Play");
        
        if (t)
        {
            t.gameObject.SetActiveRecursively(show);
        }
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();

        // The fraction reaches 1 at 3.3 seconds before the end and never divides by less than 0.5.
        // For example, a 13.3 second replay at position 5 gives 5 / 10 = 0.5, so the bar and
        // cursor sit halfway between their min and max.
        float f = Mathf.Clamp01(m_replay.Position / (Mathf.Max(0.5f, m_replay.ReplayLength - 3.3f)));

        m_fillbar.SetSize(m_fillbarMinWidth + (m_fillbarMaxWidth - m_fillbarMinWidth) * f, m_fillbar.height);
        m_cursor.localPosition = new Vector3(m_cursorMinPosition + (m_cursorMaxPosition - m_cursorMinPosition) * f, m_cursor.localPosition.y, m_cursor.localPosition.z);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if(StageEventManager.Instance)
            StageEventManager.Instance.onStageEvent -= new StageEventManager.EventDelegate(HandleStageEventManagerInstanceonStageEvent);
    }

    private void ResumeFromPause()
    {
        StageStateMachine.Instance.Character.BroadcastMessage("ResumeFromReplayPause");
    }

    protected override bool ShowSharePopup()
    {
        // The title is replaced only when the base call returns false. In every case the replay
        // content is hidden while the share popup is open.
        if (!base.ShowSharePopup())
            // Change the title
            SharePopup.transform.Find("Title").GetComponent<SpriteText>().Text = Language.Get("POST_REPLAY_FB_TITLE");

        m_replayContent.SetActiveRecursively(false);

        return true;
    }

    protected override void CancelPost()
    {
        base.CancelPost();

        // Shows the replay content that ShowSharePopup hid.
        m_replayContent.SetActiveRecursively(true);

        // Cancelling while a replay entry is being created ends that flow and reports it as a
        // failed post.
        if(m_creatingReplayEntry == true)
        {
            m_creatingReplayEntry = false;
            OnFacebookPostFailed("User cancelled");
        }
    }

    protected override bool ValidPost()
    {
        if (base.ValidPost())
            return true;

        // When the base rejects the post but a replay entry is in progress, a busy indicator is
        // shown and the upload coroutine started, and the post counts as valid.
        if(m_creatingReplayEntry == true)
        {
            PlatformUtils.ShowBusy();
            StartCoroutine(ProcessFacebookReplayUpload());

            return true;
        }

        return false;
    }

    private void OnSkipPressed()
    {
        if (!IsScreenShotEnabled || m_isSkipping)
            return;

        m_isSkipping = true;

        // The hammer press goes to this object's own components before the character is told to
        // skip.
        SendMessage("OnHammerPressed");

        if (StageStateMachine.Instance.Character)
            StageStateMachine.Instance.Character.BroadcastMessage("OnSkipWipeoutPressed", SendMessageOptions.DontRequireReceiver);
    }

    private IEnumerator ProcessFacebookReplayUpload()
    {
        m_replayUpload.CreateReplayEntry();

        // Polls once per frame until the entry request finishes; m_replayUpload comes from the
        // base class.
        while (!m_replayUpload.IsDone)
            yield return null;

        if (m_replayUpload.Error == null)
        {
            string replayId = m_replayUpload.ReplayId;

            // The replay is saved into memory and copied into a byte array for the upload.
            MemoryStream memStream = new MemoryStream();
            m_replay.mReplaySystem.Save(memStream, false);
            memStream.Position = 0;
            byte[] byteArray = new byte[memStream.Length];
            memStream.Read(byteArray, 0, (int)memStream.Length);
            m_replayUpload.UploadReplay(m_userId, byteArray);
            memStream.Close();
            memStream.Dispose();

            while (!m_replayUpload.IsDone)
                yield return null;

            // The upload flag is cleared before posting so CanStartNewFacebookPost is no longer
            // blocked; a failed upload posts nothing.
            m_creatingReplayEntry = false;
            if (m_replayUpload.Error != null)
            {
                OnFacebookPostFailed(m_replayUpload.Error);
            }
            else
            {
                StartFacebookPost();
                // The link is the configured LinkURL plus "index.php?id=" and the new replay id.
                Facebook.instance.postMessageWithLinkAndLinkToImage("msg", SocialSettings.Instance.Facebook.LinkURL + "index.php?id=" + replayId, SocialSettings.Instance.Facebook.LinkTitle, GameManager.Instance.WipeoutIconLink, SocialSettings.Instance.Facebook.Caption, FacebookCompletionHandler);
            }
        }
        else
        {
            m_creatingReplayEntry = false;
            OnFacebookPostFailed(m_replayUpload.Error);
        }

        // Runs in every branch to show the replay content again. The flag is already false, so
        // CancelPost reports no second failure.
        CancelPost();
    }

    private bool IsUploadingReplay
    {
        get { return m_creatingReplayEntry; }
    }

    protected override bool CanTakeScreenshot
    {
        get { return base.CanTakeScreenshot && !IsUploadingReplay; }
    }

    protected override bool CanStartNewFacebookPost
    {
        get { return base.CanStartNewFacebookPost && !IsUploadingReplay; }
    }

    private void PostReplay()
    {
        // No new replay post starts while another Facebook post or a replay upload is running.
        if (CanStartNewFacebookPost)
        {
            if(Application.internetReachability == NetworkReachability.NotReachable)
                PlatformUtils.ShowNativeNoNet();
            else if (!FacebookAndroid.isSessionValid())
            {
                // The flag keeps the result of LoginToFacebook. OnFacebookLoggedIn continues with
                // CreateReplayEntry when it is set, and OnFacebookLoginFailed clears it.
                m_creatingReplayEntry = LoginToFacebook();
            }
            else
            {
                CreateReplayEntry();
            }
        }
    }

    private void CreateReplayEntry()
    {
        // The flag is set before the asynchronous request so repeat presses are blocked by
        // CanStartNewFacebookPost while it runs.
        m_creatingReplayEntry = true;

        Facebook.instance.graphRequest("me", HTTPVerb.GET, delegate(string error, object result)
        {
            if(error != null)
            {
                m_creatingReplayEntry = false;
                OnFacebookPostFailed(error);

                return;
            }

            Hashtable data = result as Hashtable;
            // The "id" field of the graph result is kept for the upload call.
            m_userId = data["id"].ToString();

            StartCoroutine(ProcessFacebookReplayUpload());
        });
    }

    protected override void OnFacebookLoginFailed(string _error)
    {
        base.OnFacebookLoginFailed(_error);

        if(m_creatingReplayEntry == true)
        {
            m_creatingReplayEntry = false;
            OnFacebookPostFailed(_error);
        }
    }

    protected override void OnFacebookLoggedIn()
    {
        base.OnFacebookLoggedIn();

        if(m_creatingReplayEntry == true)
            CreateReplayEntry();
    }


    void ToggleShare()
    {
    }
}
