/*
 * Drives a results page: on start it counts the round, refreshes the currency totals, runs the
 * subclass setup and prepares a hidden purchase popup. Once the enter animation ends, it spawns
 * the soft and hard currency counters. UpdateScore turns the level's style points into soft
 * currency, saves, animates the counters and schedules DisplayPopups after the built-up ticker
 * delay. DisplayPopups opens the first queued dialogue that DialogueManager accepts; if a social
 * popup is open, the request waits until OnSocialPopupClosed. The share buttons lock UIManager
 * input, open one social popup per network, and reward the first successful post on each network.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
public class ResultsBase : UIPage
{
	public GameObject 	ShareScorePrefab;
	public GameObject 	ShareTransformPosition;
	public GameObject 	SoftCurrencyAnchor;
    public GameObject SoftCurrencyPrefab;
    public GameObject HardCurrencyPrefab;
    public GameObject HardCurrencyAnchor;
    public GameObject m_ContinueButtonRoot;
    public GameObject MTXPopup;
    public UnityEngine.Renderer StylePointsMultiplierX;
    public UnityEngine.Renderer StylePointsMultiplierBonus;
    public SpriteText StylePointsText;
	public SpriteText StylePointsMultiplierText;
	public SpriteText SoftCurrencyText;
	/// <summary>
	/// Assigned only in OnEnterAnimationFinished, so it is null before then; that is why
	/// UpdateCurrencies and UpdateScore check it before writing.
	/// </summary>
	protected  SpriteText TotalSoftCurrencyText;
	protected  SpriteText TotalHardCurrencyText;
	public GameObject SocialPopupPrefab;
	protected GameObject m_softCurrencyObject;
	protected GameObject m_hardCurrencyObject;
    GameObject m_currencyPopup;
	[SerializeField]
	private Transform m_currencyPopupAnchor;
	[SerializeField]
	private int	 m_numCoinsToEarn = 0;
	[SerializeField]
	private AudioSource  m_coinsAudio;
	/// <summary>
	/// True from the first BuyHardCurrency press until _popupClose; while set, further presses only
	/// refresh the open popup.
	/// </summary>
	protected bool WantPopup;
	/// <summary>
	/// Seconds before the next ticker stage starts. Each stage adds 2.5, and the final total is
	/// when DisplayPopups fires.
	/// </summary>
	protected float scoreTickerDelay = 2.5f;
	
    public StageStateResults ResultsState { get; set; }
	private bool m_isPostingScoreToFacebook = false;
	private bool m_isPostingScoreToTwitter = false;
	private bool m_hasPostedScoreToFacebook = false;
	private bool m_hasPostedScoreToTwitter = false;
	/// <summary>
	/// False while a post is in flight or after one has succeeded. This keeps a second popup from
	/// opening for the same network.
	/// </summary>
	private bool CanPostScoreToFacebook
	{
		get
		{
			return !m_isPostingScoreToFacebook && !m_hasPostedScoreToFacebook;	
		}
	}
	
	private bool CanPostScoreToTwitter
	{
		get
		{
			return !m_isPostingScoreToTwitter && !m_hasPostedScoreToTwitter;	
		}
	}

	/// <summary>
	/// With an anchor, each counter sits at the anchor's origin and its buttons call methods on
	/// this page. Without an anchor, it is parented under the page and its buttons are left alone.
	/// </summary>
	protected override void OnEnterAnimationFinished()
	{
		//instantiate the global currency counters
		m_softCurrencyObject = Instantiate(SoftCurrencyPrefab) as GameObject;
		if(SoftCurrencyAnchor != null)
		{
			m_softCurrencyObject.transform.parent = SoftCurrencyAnchor.transform;
			m_softCurrencyObject.transform.localPosition = Vector3.zero;
			UIButton[] buttons = m_softCurrencyObject.GetComponentsInChildren<UIButton>();
			foreach (UIButton button in buttons)
			{
				button.scriptWithMethodToInvoke = this;
			}
		}
		else
		{
			m_softCurrencyObject.transform.parent = transform;			
		}
		
		// The first SpriteText in the counter's hierarchy is taken as the total label that
		// UpdateCurrencies and the tickers write to.
		TotalSoftCurrencyText = m_softCurrencyObject.GetComponentInChildren<SpriteText>();
		
		m_hardCurrencyObject = Instantiate(HardCurrencyPrefab) as GameObject;
		if(HardCurrencyAnchor != null)
		{
			m_hardCurrencyObject.transform.parent = HardCurrencyAnchor.transform;
			m_hardCurrencyObject.transform.localPosition = Vector3.zero;
			UIButton[] buttons = m_hardCurrencyObject.GetComponentsInChildren<UIButton>();
			foreach (UIButton button in buttons)
			{
				button.scriptWithMethodToInvoke = this;
			}
		}
		else
		{
			m_hardCurrencyObject.transform.parent = transform;			
		}

		TotalHardCurrencyText = m_hardCurrencyObject.GetComponentInChildren<SpriteText>();
	}
	/// <summary>
	/// Runs once per page instance, so each results page adds exactly one round played. m_Dialogues
	/// must exist before any DisplayPopups call walks it. The purchase popup starts inactive until
	/// _buyCurrency shows it.
	/// </summary>
	private void Start()
	{
		GameManager.Instance.m_userData.m_numRoundsPlayed++;

	    m_Dialogues = new List<string>();
		UpdateCurrencies();

		OnStart ();
		if(MTXPopup)
		{
            m_currencyPopup = Instantiate(MTXPopup) as GameObject;
            m_currencyPopup.SetActiveRecursively(false);
			if (m_currencyPopupAnchor != null)
			{
				m_currencyPopup.transform.parent = m_currencyPopupAnchor;
				m_currencyPopup.transform.localPosition = Vector3.zero;	
			}
			BuyCurrencyPopup b = m_currencyPopup.GetComponent<BuyCurrencyPopup>();
			if(b)
			{
				// Closing the purchase popup runs the exit flow, and a completed purchase
				// refreshes the totals.
				b.closeCallback += CloseCurrencyPopup;
				b.buyCompleteCallback += UpdateCurrencies;
			}
		}
		}
	protected void UpdateCurrencies()
	{
		if (TotalSoftCurrencyText){
			TotalSoftCurrencyText.Text = Number.FormatThousand(((int)GameManager.Instance.SoftCurrency.m_value));
		}
		if (TotalHardCurrencyText){
			TotalHardCurrencyText.Text = Number.FormatThousand(((int)GameManager.Instance.HardCurrency.m_value));
		}	
	}
	protected void UpdateScore()
	{
		UpdateScore(false);	
	}
	/// <summary>
	/// The earned amount is stylePoints × StylePointsExchange × ScoreMultiplier, truncated to int;
	/// for example, 1250 × 2 × 1.5 gives 3750. With justDisplay, the amount is only shown and
	/// nothing is credited or saved.
	/// </summary>
	protected void UpdateScore(bool justDisplay)
	{
		GameManager gameManager = GameManager.Instance;
		//update the score text
		int stylePoints = gameManager.CurrentLevel.m_stylePoints ;
		int score = (int)(stylePoints * gameManager.StylePointsExchange * GameManager.Instance.ScoreMultiplier);
		if (StylePointsText)
		{
			StylePointsText.Text = Number.FormatThousand(stylePoints.ToString());
		}
		if (StylePointsMultiplierText)
		{
			StylePointsMultiplierText.Text = GameManager.Instance.ScoreMultiplier.ToString();
		}
		if(!justDisplay)
		{
			UpdateScore(score);
		}
		else if (SoftCurrencyText)
		{
			SoftCurrencyText.Text = Number.FormatThousand(score.ToString());	
		}
		if (TotalHardCurrencyText){
			TotalHardCurrencyText.Text = Number.FormatThousand(gameManager.HardCurrency.m_value.ToString());	
		}

		// Exactly one of the two renderers is on: the bonus one when the multiplier is above 1,
		// the plain X otherwise.
		StylePointsMultiplierBonus.enabled = GameManager.Instance.ScoreMultiplier > 1;
		StylePointsMultiplierX.enabled = !StylePointsMultiplierBonus.enabled;
	}
	protected void UpdateScore(int currency)
	{
		UpdateScore(currency, null, 0);
	}
	/// <summary>
	/// Credits currency + otherCurrency in one increment and save, then plays up to two ticker
	/// stages. Example: total 500, currency 100, otherCurrency 50. The total becomes 650. Stage one
	/// ticks 500→600 at delay 2.5 while SoftCurrencyText counts down 100. Stage two ticks 600→650
	/// at 5.0 while secondTickDown counts down 50. Popups then open at 7.5. When currency is 0,
	/// nothing is credited and stage one is skipped.
	/// </summary>
	protected void UpdateScore(int currency, SpriteText secondTickDown, int otherCurrency)
	{
		GameManager gameManager = GameManager.Instance;
		//update the score text
		if (currency != 0)
		{
			if (SoftCurrencyText)
			{
				SoftCurrencyText.Text = Number.FormatThousand(currency.ToString());	
			}
			float startValue = gameManager.SoftCurrency.m_value ;
			gameManager.IncrementSoftCurrency(currency+otherCurrency);
			gameManager.SaveGame();
			
			NumberTicker.TickNumber(TotalSoftCurrencyText, (int)startValue, (int)gameManager.SoftCurrency.m_value-otherCurrency, 2, scoreTickerDelay);
			NumberTicker.TickDown(SoftCurrencyText, currency, 2, scoreTickerDelay);
			scoreTickerDelay += 2.5f;			
		}
		if (secondTickDown != null)
		{
			NumberTicker.TickNumber(TotalSoftCurrencyText, (int)gameManager.SoftCurrency.m_value-otherCurrency, ((int)gameManager.SoftCurrency.m_value), 2, scoreTickerDelay);
			NumberTicker.TickDown(secondTickDown, otherCurrency, 2, scoreTickerDelay);
			scoreTickerDelay += 2.5f;		
		}
		if (TotalHardCurrencyText){
			TotalHardCurrencyText.Text = Number.FormatThousand(gameManager.HardCurrency.m_value.ToString());	
			}
		// Cancelling first means repeated calls leave a single pending DisplayPopups, timed to the
		// latest total delay.
		CancelInvoke("DisplayPopups");
		Invoke("DisplayPopups", scoreTickerDelay);
	}
	
	protected void DisplayShareScorePanel()
	{
		DisplayShareScorePanel(null);
	}
	/// <summary>
	/// A given clip replaces the panel's enter animation, and also its exit animation when the
	/// panel uses reverse animation. Routing its buttons here lets OnFacebookShare and
	/// OnTwitterShare reach this page.
	/// </summary>
	protected  void DisplayShareScorePanel(AnimationClip clip)
	{
		if (ShareScorePrefab != null)
		{
			sharePlatform = Instantiate(ShareScorePrefab) as GameObject;
			if (ShareTransformPosition != null)
				sharePlatform.transform.parent = ShareTransformPosition.transform;
			if(clip != null)
			{
				sharePlatform.GetComponent<UIPage>().EnterAnim = clip;
				if(sharePlatform.GetComponent<UIPage>().m_useReverseAnim)
					sharePlatform.GetComponent<UIPage>().ExitAnim = clip;
			}
			
			if(sharePlatform)
			{
				sharePlatform.SendMessage("PlayEnterAnim");
			}
			UIButton[] buttons = sharePlatform.GetComponentsInChildren<UIButton>();
			
			foreach (UIButton button in buttons)
			{
				button.scriptWithMethodToInvoke = this;
			}	
		}
		
	}
	protected List<string> m_Dialogues;
	
	/// <summary>
	/// Returns true only when a dialogue actually opened. It stops at the first one and removes it,
	/// so each queued dialogue appears at most once. While a social popup is open, the callback is
	/// stored and the request is deferred, returning false.
	/// </summary>
	protected bool DisplayPopups(Action<bool> callback)
	{
		bool res = false;
		if(IsInvoking("DisplayPopups"))
		{
			CancelInvoke("DisplayPopups");
		}
		if(m_socialPopupObject != null)
		{
			
			isWaitingToDisplayPopup = true;
			m_tempCallback = callback;
			return res;

		}
		
		string key = null;
		foreach (var item in m_Dialogues)
		{
			if(OpenMessage(item, callback))
			{
				res = true;
				key = item;
				break;
			}
		}
		if(res)
			m_Dialogues.Remove(key);
		return res;
	}
	
	protected GameObject sharePlatform;
	bool isWaitingToDisplayPopup = false;
	private Action<bool> m_tempCallback ;
	bool OpenMessage(string n, Action<bool> callback)
	{
		return DialogueManager.DisplayPopup(n, callback);
	}
	protected void MessageDismissed(bool val)
	{
		
	}

	
	public override void CueNewScreen(){
		ResultsState.DoTransition();
	}
	GameObject m_socialPopupObject;
    /// <summary>
    /// Input is disabled at once and Share runs after the delay returned by HandleButtonPress.
    /// Every branch of Share restores input, either right away or after the popup's animation.
    /// </summary>
    public void OnFacebookShare()
    {
        UIManager.instance.enabled = false;
        Invoke("_OnFacebookShare", HandleButtonPress());
    }
    
    public void OnTwitterShare()
    {
        UIManager.instance.enabled = false;
        Invoke("_OnTwitterShare", HandleButtonPress());
    }
    
    private void _OnTwitterShare()
    {
        Share(SocialNetwork.Twitter);
    }
    
    private void _OnFacebookShare()
    {
        Share(SocialNetwork.Facebook);
    }
	/// <summary>
	/// The share panel and the purchase popup are separate instantiated objects, so they are
	/// destroyed explicitly along with this page.
	/// </summary>
	void OnDestroy()
	{
		if(sharePlatform != null)
		{
			GameObject.Destroy(sharePlatform);
		}
		if(m_currencyPopup != null)
		{
			GameObject.Destroy(m_currencyPopup);
		}
	}
	
    private void Share(SocialNetwork network)
    {
         // Only one social popup at a time; pending popups are cancelled so they do not appear
         // over the share flow, and shown once its popup closes.
         if(m_socialPopupObject == null)
			{
				if(IsInvoking("DisplayPopups"))
				{
					CancelInvoke("DisplayPopups");
					isWaitingToDisplayPopup = true;
				}
				// With no network, the NoNet dialogue is shown, and closing it resumes the
				// deferred popups through handleNoNetworkPopupClosed.
				if(Application.internetReachability == NetworkReachability.NotReachable)
				{
					DialogueManager.DisplayPopup("NoNet", handleNoNetworkPopupClosed);
					ReEnableInputs();
				}
				else if ((network == SocialNetwork.Facebook && CanPostScoreToFacebook) || (network == SocialNetwork.Twitter && CanPostScoreToTwitter))
				{
					m_socialPopupObject = Instantiate(SocialPopupPrefab) as GameObject;

					SocialPopup socialPopup = m_socialPopupObject.GetComponent<SocialPopup>();
					if (socialPopup)
					{
						socialPopup.popupClosed += OnSocialPopupClosed;
						socialPopup.SetPostCompletion(OnPostCompletion);
						socialPopup.SetMessage(network, GetSocialString(network));
						if (network == SocialNetwork.Facebook)
						{
							m_isPostingScoreToFacebook = true;	
						}
						if (network == SocialNetwork.Twitter)
						{
							m_isPostingScoreToTwitter = true;	
						}
					}
					// StopAnim is a subclass hook for halting page animation while the social
					// popup is up.
					StopAnim();
					// Input returns after the popup's default animation clip, so the prefab needs
					// an animation with a clip.
					Invoke("ReEnableInputs", m_socialPopupObject.animation.clip.length);

				}
				else 
				{
					ReEnableInputs();
				}
			}
			else 
			{
				ReEnableInputs();
			}
    }

    void ReEnableInputs()
    {
        UIManager.instance.enabled = true;
    }

    /// <summary>
    /// Clears the wait flag and retries the queued dialogues with no callback.
    /// </summary>
    void handleNoNetworkPopupClosed(bool result)
    {
        isWaitingToDisplayPopup = false;
        DisplayPopups();
    }

	void DisplayPopups()
	{
		DisplayPopups(null);	
	}
	/// <summary>
	/// Subclasses can use this to ignore button presses while a social popup is open.
	/// </summary>
	protected bool ButtonsLocked()
	{ 
		return m_socialPopupObject != null;	
	}

	/// <summary>
	/// Subclasses supply the post text; the base returns an empty string.
	/// </summary>
	protected virtual string GetSocialString(SocialNetwork network)
	{
		return string.Empty;
	}

	protected virtual void StopAnim(){}
	
	protected virtual void OnStart(){}
	
	/// <summary>
	/// Clearing m_socialPopupObject unlocks buttons and lets a deferred DisplayPopups run with its
	/// stored callback.
	/// </summary>
	void OnSocialPopupClosed(bool yes, SocialNetwork network)
	{
		m_socialPopupObject = null;
		if (yes)
		{
			DialogueManager.CountPopupAsSeen("Social");

			// The event parameters alternate key and value after the network name: GameMode, then
			// Level, then TotalRoundsPlayed.
			List<string> eventParams = new List<string>();
			eventParams.Add(network.ToString());
			eventParams.Add("GameMode");
			eventParams.Add(GameManager.Instance.CurrentShow != null ? "Show" : "TimeTrial");
			eventParams.Add("Level");
			eventParams.Add(GameManager.Instance.CurrentLevel.m_name);
			eventParams.Add("TotalRoundsPlayed");
			eventParams.Add(GameManager.Instance.m_userData.m_numRoundsPlayed.ToString());
			ApplicationEventManager.Instance.DispatchEvent(new AppEvent( (AppEvent.Type.Meta_Social_Post), eventParams));
		}
		
		if(isWaitingToDisplayPopup)
		{
			isWaitingToDisplayPopup = false;
			DisplayPopups(m_tempCallback);
			m_tempCallback = null;
		}
	}
	
	/// <summary>
	/// The in-flight flag is cleared whether or not the post succeeded, so a failed post can be
	/// tried again. Coins and the achievement are given only on the first success per network.
	/// </summary>
	void OnPostCompletion(bool _success, SocialNetwork _network)
	{ 
		switch (_network)
		{
			case SocialNetwork.Facebook:
			{
				m_isPostingScoreToFacebook = false;
				if (_success)
				{
					if (!m_hasPostedScoreToFacebook)
					{
						AwardCoins();
						AwardAchievement();
						m_hasPostedScoreToFacebook = true;	
					}
				}
			}
			break;
			
			case SocialNetwork.Twitter:
			{
				m_isPostingScoreToTwitter = false;
				if(_success)
				{
					if (!m_hasPostedScoreToTwitter)
					{
						AwardCoins();
						AwardAchievement();
						m_hasPostedScoreToTwitter = true;	
					}
				}
			}
			break;
		}
	}
	
	protected virtual void BuyHardCurrency()
	{ 
		BuyHardCurrency("none");
	}

	/// <summary>
	/// On the first press, the popup is configured, this page plays its exit animation, and
	/// _buyCurrency runs when that animation ends; the share panel exits too. While the popup is
	/// already open, it is set up again only if ShowHard returns true. When offline, only the
	/// NoNetPurchase dialogue appears.
	/// </summary>
	protected void BuyHardCurrency(string wantedItemId)
	{
        audio.Play();
		if(Application.internetReachability != NetworkReachability.NotReachable)
		{
			if (!WantPopup)
			{
				WantPopup = true;
				m_currencyPopup.GetComponent<BuyCurrencyPopup>().ShowHard(true, wantedItemId);
				Invoke("_buyCurrency", PlayExitAnimNoEvent());
				if(sharePlatform)
				{
					sharePlatform.GetComponent<UIPage>().PlayExitAnimNoEvent();
				}			
			}
			else if(m_currencyPopup.GetComponent<BuyCurrencyPopup>().ShowHard(true, wantedItemId))
			{
				m_currencyPopup.GetComponent<BuyCurrencyPopup>().Setup();
			}
		}
		else
		{
			DialogueManager.DisplayPopup("NoNetPurchase");	
		}
	}
	
	protected void BuySoftCurrency()
	{
	}
    /// <summary>
    /// Activates the popup, plays its intro, and restores input once the intro clip's length has
    /// passed.
    /// </summary>
    private void _buyCurrency()
    {
        if (m_currencyPopup != null)
        {
            m_currencyPopup.SetActiveRecursively(true);
            m_currencyPopup.animation.Play("BuyCurrencyPopUp_intro");
            m_currencyPopup.GetComponent<BuyCurrencyPopup>().Setup();

            float waitTime = m_currencyPopup.animation["BuyCurrencyPopUp_intro"].length;

            Invoke("_enableInput", waitTime);

        }
        else
        {
            _enableInput();
        }
    }

    private void _enableInput()
    {
        UIManager.instance.enabled = true;
    }
    /// <summary>
    /// Plays the exit clip and runs _popupClose after it; with no popup, _popupClose runs at once.
    /// </summary>
    private void CloseCurrencyPopup()
    {
        if (m_currencyPopup != null)
        {
            m_currencyPopup.animation.Play("BuyCurrencyPopUp_exit");

            float waitTime = m_currencyPopup.animation["BuyCurrencyPopUp_exit"].length;

            Invoke("_popupClose", waitTime);
        }
        else
        {
            _popupClose();
        }
    }

    /// <summary>
    /// Brings the page and share panel back, hides the popup, runs the subclass hook, and clears
    /// WantPopup so the next purchase press runs the full exit flow again.
    /// </summary>
    private void _popupClose()
    {
        PlayEnterAnim();
        if (m_currencyPopup != null)
        {
            m_currencyPopup.SetActiveRecursively(false);
        }
        OnCurrencyPopupClosed();
		WantPopup = false;

        if (sharePlatform)
        {
            sharePlatform.GetComponent<UIPage>().PlayEnterAnim();
        }
    }

    protected virtual void OnCurrencyPopupClosed() { }

	/// <summary>
	/// Refreshes the total labels after crediting, so the award shows up right away.
	/// </summary>
	private void AwardCoins()
	{
		GameManager.Instance.IncrementSoftCurrency(m_numCoinsToEarn);
		
		if (m_coinsAudio != null)
		{
			m_coinsAudio.Play(22050);
		}
		
		UpdateCurrencies();
	}

	private void AwardAchievement()
	{
		AchievementManager achievementManager = AchievementManager.Instance;
		if (achievementManager != null)
		{
			achievementManager.UpdateProgress("bragging_rights", 1);	
		}
	}
}
