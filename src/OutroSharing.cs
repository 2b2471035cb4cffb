/*
 * Runs the share buttons on the outro screen. A press on the Facebook or Twitter button plays that
 * button's hammer animation and sound. It then locks UI input and disables both buttons. After the
 * delay the button returns, it starts the post through the SocialPoster base. The base's started
 * and failed callbacks release the lock. The first started post on each network gives coins and
 * achievement progress, and once both networks have been used the share hint and icon are hidden.
 */
using UnityEngine;

public class OutroSharing : SocialPoster
{
    /// <summary>
    /// Set by the first started post on each network so that network's reward is given only once
    /// for this component; UpdateGUI reads both flags.
    /// </summary>
    private bool m_postedToTwitter = false;
    private bool m_postedToFacebook = false;
    /// <summary>
    /// True from OnStartPost until OnStopPost. While true, UIManager input is locked and both
    /// buttons are disabled. The guards in both methods keep LockInput and UnlockInput calls
    /// paired.
    /// </summary>
    private bool m_isPosting = false;
    /// <summary>
    /// Taken from under the serialized HammerButtons in Start. It stays null when the HammerButton
    /// is unassigned, so every use checks for null.
    /// </summary>
    private UIButton m_facebookUIButton;
    private UIButton m_twitterUIButton;

    [SerializeField]
    private HammerButton m_facebookButton;
    [SerializeField]
    private HammerButton m_twitterButton;

    public SpriteText m_shareHintText;
    public Renderer m_iconRenderer;

    /// <summary>
    /// Used both as the reward paid by AwardCoins and as the number shown in the share hint.
    /// </summary>
    public int m_numCoinsToEarn;

#region " Unity Functions "
    protected override void Start()
    {
        base.Start();

        if (m_facebookButton != null)
            m_facebookUIButton = m_facebookButton.GetComponentInChildren<UIButton>();
        if (m_twitterButton != null)
            m_twitterUIButton = m_twitterButton.GetComponentInChildren<UIButton>();

        // For example, with m_numCoinsToEarn at 50 the hint shows the localized share text
        // followed by " 50".
        m_shareHintText.Text = string.Format("{0} {1}", Language.Get("GUI_INGAME_SHAREEARN"), m_numCoinsToEarn);
    }

    private void OnDisable()
    {
        // Drops a pending FacebookShare or TwitterShare invoke. The lock is then released here,
        // because no post callback will come to do it.
        CancelInvoke();

        if (m_isPosting)
            OnStopPost();
    }

    private void OnStartPost()
    {
        if (m_isPosting == false)
        {
            UIManager.instance.LockInput();
            m_isPosting = true;
            if (m_facebookUIButton != null)
                m_facebookUIButton.controlIsEnabled = false;
            if (m_twitterUIButton != null)
                m_twitterUIButton.controlIsEnabled = false;

        }
    }

    private void OnStopPost()
    {
        if (m_isPosting == true)
        {
            if (m_facebookUIButton != null)
                m_facebookUIButton.controlIsEnabled = true;
            if (m_twitterUIButton != null)
                m_twitterUIButton.controlIsEnabled = true;
            UIManager.instance.UnlockInput();
            m_isPosting = false;
        }
    }

    private void OnSkippingScreen()
    {
        // Once disabled, OnFacebookShare and OnTwitterShare return at their first check, so no new
        // post can start.
        this.enabled = false;
    }

    private void OnFacebookShare()
    {
        if (this.enabled == false ||
            m_isPosting == true)
            return;

        // The post waits for the delay from HammerButton.OnClick so the hammer animation can play
        // first; without a button it starts on the next Invoke tick.
        float waitTime = 0.0f;
        if (m_facebookButton != null)
        {
            waitTime = m_facebookButton.OnClick();

            AudioSource source = m_facebookButton.GetComponentInChildren<AudioSource>();

            if (source != null)
            {
                // Stopping before Play restarts the click sound from its beginning on each press.
                source.Stop();
                source.Play();
            }
        }

        OnStartPost();
        // Invoke finds the method by its name string, so FacebookShare must keep that name.
        Invoke("FacebookShare", waitTime);
    }

    private void FacebookShare()
    {
        // When the post cannot be started, no started or failed callback follows, so the lock is
        // released here.
        if(PostFacebookPicture() == false)
            OnStopPost();
    }

    private void OnTwitterShare()
    {
        if (this.enabled == false ||
            m_isPosting == true)
            return;

        float waitTime = 0.0f;
        if (m_twitterButton != null)
        {
            waitTime = m_twitterButton.OnClick();

            AudioSource source = m_twitterButton.GetComponentInChildren<AudioSource>();

            if (source != null)
            {
                source.Stop();
                source.Play();
            }
        }
        OnStartPost();
        Invoke("TwitterShare", waitTime);
    }

    private void TwitterShare()
    {
        if(PostTwitter() == false)
            OnStopPost();
    }

    protected override void OnFacebookPostFailed(string _error)
    {
        base.OnFacebookPostFailed(_error);

        OnStopPost();
    }

    protected override void OnFacebookPostStarted()
    {
        base.OnFacebookPostStarted();

        // The reward is paid when the post starts, not when it succeeds. The lock is released at
        // the same point, which leaves the succeeded callback with only a log line.
        if(m_postedToFacebook == false)
        {
            AwardCoins();
            AwardAchievement();

            m_postedToFacebook = true;
        }

        UpdateGUI();

        OnStopPost();
    }

    protected override void OnFacebookPostSucceeded(object _object)
    {
        base.OnFacebookPostSucceeded(_object);
        Debug.Log("Posted to Facebook");
    }

    protected override void OnTwitterPostFailed(string _error)
    {
        base.OnTwitterPostFailed(_error);

        OnStopPost();
    }

    protected override void OnTwitterPostStarted()
    {
        base.OnTwitterPostStarted();

        // Same rule as Facebook: only the first started Twitter post pays coins and achievement
        // progress.
        if (m_postedToTwitter == false)
        {
            AwardCoins();
            AwardAchievement();

            m_postedToTwitter = true;
        }

        UpdateGUI();

        OnStopPost();

    }

    protected override void OnTwitterPostSucceeded()
    {
        base.OnTwitterPostSucceeded();
        Debug.Log("Posted to Twitter");
    }

#endregion

#region " × Awarding ×  "
    private void AwardCoins()
    {
        GameManager.Instance.IncrementSoftCurrency(m_numCoinsToEarn);

        if(audio != null)
            audio.Play(22050);
    }

    private void AwardAchievement()
    {
        AchievementManager achievementManager = AchievementManager.Instance;

        // Adds one step per network's first share, so at most two steps for each instance of this
        // screen.
        if (achievementManager != null)
            achievementManager.UpdateProgress("bragging_rights", 1);
    }
#endregion

#region " × GUI × "
    private void UpdateGUI()
    {
        // The hint and icon stay visible until both networks have been rewarded, for example after
        // Facebook alone they remain.
        if(m_postedToTwitter == true && m_postedToFacebook == true)
        {
            m_shareHintText.renderer.enabled = false;
            m_iconRenderer.enabled = false;
        }
    }
#endregion
}
