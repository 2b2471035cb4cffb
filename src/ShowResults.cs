using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Results screen after a round: ranks the player among generated contestants, shows pass or fail,
/// sells retries, skips and hats, and listens to hat widgets coming into focus in the hat scroll
/// list.
/// </summary>
public class ShowResults : ResultsBase, FancyScrollElement.IListener
{
#region member variables
	public UIScrollList m_ScrollList;                   // scroll list containing all characters
	public GameObject m_ContestantPrefab;				// prefab to be instantiated (for each character) into scroll list 
	public SpriteText m_BestTimeText;					// text showing players' round best time
    public SpriteText m_RoundTitleText;                 // text at top of screen showing round type
	public GameObject m_QuitButton;						// quit button, returns to main menu
	public GameObject m_PlayButton;						// play button, either traps view, or progress
	public GameObject m_SkipButtonRoot;					// skip button
	public GameObject m_RetryButtonRoot;				// retry button
    public GameObject m_RetryText;                      // retry button text
    public GameObject m_SkipText;                       // skip button text
    public AnimationClip m_EnterHat;                    // animation to enter in hat select phase

    [SerializeField] protected AnimationClip m_panelEnterAnim;          // animation when panel appears
    [SerializeField] protected AnimationClip m_panelExitAnim;           // animation when panel disappears
    [SerializeField] protected GameObject m_SpacerPrefab;               // prefab object to space out hat widget 
    [SerializeField] protected GameObject m_HatPrefab;                  // prefab object to ceate instance of to be put in scrolllist
    [SerializeField] protected UIScrollList m_HatScrollList;            // scroll list of hats 
    [SerializeField] protected int m_Spacers;                           // number of spacers to space out hat scolllist
    [SerializeField] protected GameObject m_HatBuy;                     // hat buy button
    [SerializeField] protected GameObject m_HatBuyHC;                   // hat buy hard currency button
    [SerializeField] protected SpriteText m_HatName;                    // name of hat (in shop)
    [SerializeField] protected SpriteText m_HatDesc;                    // description of hat
    [SerializeField] protected Material m_unlockMaterial;				// materials to be applied to the button to the price
    [SerializeField] protected Material m_lockMaterial;					// materials to be applied to the button to the price
    [SerializeField] protected Material m_unlockPlayMaterial;           // material to be applied to play button when hat is valid
    [SerializeField] protected Material m_lockPlayMaterial;             // material to be applied to play button when hat is invalid
    [SerializeField] protected AudioClip m_validPurchaseSfx;
    [SerializeField] protected AudioClip m_invalidPurchaseSfx;

    protected bool m_populated;                                         // are the characters currently populated into the lists?
    protected static string s_HatIdent = "Hat:";                        // hat fancyScrollElement identifier string 
    protected bool m_isCurrentHatPanel;                                 // is this the hat select phase?
    protected ItemDataBank.ShopItem m_Hat;                              // current hat that is actively being selected
    protected ItemDataBank.ShopItem m_ScrollToHat;                      // hat that we want to scroll to in the results stage
    protected ItemDataBank m_ItemDB;                                    // databank object containing all shop item info (from xml)
    protected bool wasActiveHat;                                        // was the hat buy button active before switching to hat select stage
    protected bool m_HasComingSoonHat;                                  // does the player have the hat that is coming soon selected?
    protected bool m_HasValidHat;                                       // does the player have a valid hat selected?
    protected bool m_forceRetryRound;					                // flag force retry rounds, usually set true when player has failed the round
	protected bool m_useAlternativePurchase;
    protected bool m_wipeoutZone;

    [SerializeField] protected GameObject m_LoadingCircle;                              // loading circle to solve "blank-screen-on-opening" bug     

    protected bool m_continue;
    protected bool retry;
    protected bool m_popupWasClosed;
    #endregion

    #region fancy scroll listener
    float FancyScrollElement.IListener.Cutoff()
    {
        return 0.8f;
    }

    // called when a hat widget in the hat scroll list gets focused
    void FancyScrollElement.IListener.Callback(FancyScrollElement elem)
    {
        if (m_isCurrentHatPanel && elem.m_Reference.Contains(s_HatIdent))
        {
            // The listener reference is the identifier prefix followed by the hat reference, so
            // stripping the prefix leaves the key for GetHat.
            string reference = elem.m_Reference.Replace(s_HatIdent, string.Empty);
            m_Hat = m_ItemDB.GetHat(reference);
            // A hat can be bought while Count is not negative and still below MaxCount; a negative
            // Count blocks both buying and equipping.
            bool canBuy = m_Hat.Count >= 0 && m_Hat.Count < m_Hat.MaxCount;
            // The buy buttons are toggled only when buyability changes, so their show and hide
            // animations don't replay on every focus.
            if (canBuy != wasActiveHat)
            {
                CharacterSelectBuyButton.ShowBuyButton(m_HatBuy, canBuy);
                CharacterSelectBuyButton.ShowBuyButton(m_HatBuyHC, canBuy);
            }
            wasActiveHat = canBuy;

            if (m_Hat != null)
            {
                SetText(m_HatName, Language.Get(m_Hat.NameLoc));
                SetText(m_HatDesc, Language.Get(m_Hat.DescriptionLoc));
                if (canBuy)
                {
                    int cost = Number.Parse(m_Hat.CostPerQuantity);
                    SetCostColour(m_HatBuy, cost, m_Hat, false);
                    SetCostColour(m_HatBuyHC, Number.Parse(m_Hat.m_alternativePurchase.Cost), m_Hat, true);
                }
            }

            // MaxCount of zero or less marks a coming-soon hat, except the "HAT_NONE" entry, which
            // stays choosable.
            m_HasComingSoonHat = m_Hat.MaxCount <= 0 && m_Hat.NameLoc != "HAT_NONE";
            m_HasValidHat = !m_HasComingSoonHat && m_Hat.Count != 0;
            // Only a hat with a count of zero or more becomes the current hat; otherwise no hat is
            // worn.
            m_ItemDB.CurrentHat = m_Hat.Count >= 0 ? m_Hat : null;
            ShowPlayButton(m_HasValidHat);
        }
    }
    #endregion

    #region virtual functions
    protected override void OnStart()
    {
		UIManager.instance.ReplaceCamera(0,GetComponentInChildren<Camera>());
        GameManager gm = GameManager.Instance;
        m_ItemDB = gm.GetComponent<ItemDataBank>();
        LevelData ld = gm.CurrentLevel;
        ShowData sd = gm.CurrentShow;

        m_wipeoutZone = ld.m_type == ERoundType.WipeoutZone;
        sd.UpdateRoundTime(ld.m_type, ld.m_lastTime, StageStateMachine.Instance.m_showRoundSuccess, gm.CurrentCharacter,
            m_ItemDB.CurrentHat);

        float playerShowTime = ld.m_lastTime;
        RoundInfo.SetTime(m_BestTimeText.gameObject, playerShowTime);

        // we set round type text
        m_RoundTitleText.Text = m_RoundTitleText.Text;
        m_RoundTitleText.maxWidth = m_RoundTitleText.TotalWidth;
        m_RoundTitleText.Text = RoundInfo.GetRoundTypeString(ld);

        if (!sd.m_waitingForGameCenter)
            StartCoroutine("PopulateContestants");

        bool win = true;
        float roundCutoff = 0.0f;

        // appropriate win conditions
        int position = gm.CurrentShow.GetPlayerRankForRound(ld.m_lastTime, ld.m_type, ref win, ref roundCutoff);
        // A last time of zero means the round was not finished, so it counts as a fail whatever
        // the rank says.
        if(ld.m_lastTime == 0)
            win = false;

        // Wipeout zone is never a pass: it always shows retry and forces the round to be replayed
        // on continue.
        if(m_wipeoutZone)
        {
            win = false;
            m_forceRetryRound = true;
        }
		
        // switching button text per win condition
        if(m_wipeoutZone)
        {
            SetTitle("RETRY");
        }
        else if(win)
        {
            if (ld.m_type == ERoundType.Qualifiers)
                SetTitle(Language.Get("UI_RESULT_WIN_QUALIFIER"));
            else
                SetTitle(Language.Get("UI_RESULT_WIN_ELIMINATOR"));
        }
        else
        {
            SetTitle(Language.Get("UI_RESULT_FAILED"));
        }

        // set skip and retry per round costs
        m_SkipText.GetComponent<SpriteText>().Text = GameManager.Instance.m_SkipARoundPrice.ToString();
        m_RetryText.GetComponent<SpriteText>().Text = GameManager.Instance.m_RetryARoundPrice[(int)ld.m_type].ToString();

        // appropriate signs visibility
        m_SkipButtonRoot.SetActiveRecursively(false);

		m_ContinueButtonRoot.SetActiveRecursively(win || m_wipeoutZone);
		m_RetryButtonRoot.SetActiveRecursively(!win && !m_wipeoutZone);
		
		if(!win)
		{	
            // Only failed rounds add to the play count, which is then reported as TimesPlayed
            // below.
            sd.m_timesPlayed++;
            
			// analytics
			List<string> parameters = new List<string>();
			parameters.Add("ShowId");
			parameters.Add(GameManager.Instance.CurrentShow.id);
			parameters.Add("ContestantId");
			parameters.Add(GameManager.Instance.CurrentCharacter.id);
			parameters.Add("IsPersonnalBest");
			parameters.Add(((GameManager.Instance.CurrentLevel.m_type == ERoundType.WipeoutZone && sd.BestTotalTime>0.0f &&
                sd.LastTotalTime < sd.BestTotalTime)?true:false).ToString());
			parameters.Add("ShowPosition");
			parameters.Add(position.ToString());
			AnalyticsUtils.AddDeviceInfo(parameters);
			ApplicationEventManager.Instance.DispatchEvent(new AppEvent(AppEvent.Type.PAS_Finished, parameters));

			if(!win&&GameManager.Instance.CurrentLevel.m_type!=ERoundType.WipeoutZone)
			{
				parameters.Clear();
				parameters.Add("ShowId");
				parameters.Add(GameManager.Instance.CurrentShow.id);
				parameters.Add("RoundId");
				parameters.Add(GameManager.Instance.CurrentLevel.m_name);
				parameters.Add("FailureMargin");
				// Failure margin is whole seconds over the cutoff, capped at 250; e.g. 312.7 s
				// against a 300 s cutoff gives 12.
				parameters.Add((Mathf.Min((int)(ld.m_lastTime - roundCutoff), 250)).ToString());
				parameters.Add("ShowPosition");
				parameters.Add(position.ToString());
				parameters.Add("TimesPlayed");
                parameters.Add(sd.m_timesPlayed.ToString());
				AnalyticsUtils.AddDeviceInfo(parameters);
				ApplicationEventManager.Instance.DispatchEvent(new AppEvent(AppEvent.Type.PAS_Specific_Failed, parameters));
			}
		}

        // remove these dialogs once tutorial hat is unlocked
        m_Dialogues.Add("StylePoints");
        // The first hat in the data bank fills the shop name and description until a hat widget
        // takes focus.
        ItemDataBank.ShopItem si = m_ItemDB.Hats[0];
        SetText(m_HatName, Language.Get(si.NameLoc));
        SetText(m_HatDesc, Language.Get(si.DescriptionLoc));
        GameManager.Instance.SaveGame();
    }

    protected override void OnEnterAnimationFinished()
    {
        base.OnEnterAnimationFinished();
        UpdateScore(m_wipeoutZone);
        if (m_wipeoutZone)
        {
            UpdateCurrencies();
        }
    }
    #endregion

    #region hat functions
    // create all the hats that need to be populated into the scrolllist
    // which is every hat minus hats which are not suitable for the player depending on the player's progress
    // if wipeout zone is the latest round played 
    void CreateHats()
    {
        GameManager gm = GameManager.Instance;

        // first push on blank spacer prefabs
        for (int i = 0; i < m_Spacers; ++i)
        {
            m_HatScrollList.AddItem((GameObject)Instantiate(m_SpacerPrefab));
        }

        // Scroll target starts after the leading spacers and grows by one for each hat before the
        // current hat.
        int itemInScrollListIndex = m_Spacers;										// keep track of index of widget in scrollList, so we can scroll to it
        bool foundItemOrBefore = false;												// make sure the item we want to scroll to is the last valid hat before the INCOMING ONE hat label! dont include it!
        List<ItemDataBank.ShopItem> hats = m_ItemDB.Hats;
        for (int j = 0; j < hats.Count; ++j)
        {
            ItemDataBank.ShopItem hat = hats[j];
            // The phoenix hat is left out when no show is running.
            if (hat.Reference == "pheonix_hat" && gm.CurrentShow == null)
            {
                continue;
            }

            if (hat == m_ItemDB.CurrentHat)
            {
                foundItemOrBefore = true;
            }

            if (!foundItemOrBefore)
            {
                ++itemInScrollListIndex;
            }


            // create actual widget in the hat scrolllist
            GameObject newHat = (GameObject)Instantiate(m_HatPrefab);				// create and instaniate widget for hat to be scrolled
            ShopItemWidget hatWidget = newHat.GetComponent<ShopItemWidget>();		// get hat widget component in that widget

            hatWidget.Set(hat);														// set widgets hat data

            // custom scroll list operations
            FancyScrollElement hatScrollElem = newHat.GetComponent<FancyScrollElement>();
            if (hatScrollElem != null)
            {
                // register to receive notification about when this createed widget is focused etc
                hatScrollElem.RegisterListener(this, s_HatIdent + hat.Reference);
            }
            m_HatScrollList.AddItem(newHat);										// finally push on item prefab to the scroll list itself
        }

        for (int i = 0; i < m_Spacers; ++i)
        {
            m_HatScrollList.AddItem((GameObject)Instantiate(m_SpacerPrefab));
        }

        m_HatScrollList.ScrollListTo(0.6f);
        // Focus goes to the first hat after the spacers, not to the tracked current-hat index.
        m_HatScrollList.ScrollToItem(m_Spacers, 2.5f);
    }
    #endregion

    #region contestant functions

	// populates the character list according to overall character list (settings.xml) and player progress
    public IEnumerator PopulateContestants()
    {
        m_populated = true;
        GameManager game = GameManager.Instance;
        ShowData sd = game.CurrentShow;

        LevelData ld = game.CurrentLevel;
        
        ContestantShowData[] contestants = sd.GeneratedContestants;
        
        // player doesnt have any existing time in this level
        // so we record a very large time, as we want to know where the player ranked should he come last in the leaderboard
        bool playerHasTime = ld.m_lastTime > 0.0f;
        // 1e12 stands in for "no time" so the player sorts below every real contestant time.
        float playerShowTime = playerHasTime ? ld.m_lastTime : 1e12f;
        
        int prefabcounter = 0;
        bool hasPlayer = false;		// added player to contestants already?

        prefabcounter = contestants.Length;
        
        // manual ranking, we start from losing
        // because we consider that it is displayed in upwards vertical order
        int i = contestants.Length - 1;
        // Fills from the slowest contestant upward with a 0.25 s pause per row, since the list is
        // read bottom to top.
        while (i >= 0 && prefabcounter >= 0)
        {
            bool isKO;					// show ko in list?
            bool ignoreScore;			// all scores are ko scores?
            // The player row goes in just before the first contestant (walking from slowest up)
            // whose time the player beats; with no recorded time the player is held at 1e12 and so
            // is placed first, at the bottom.
            if (!hasPlayer && playerShowTime > contestants[i].RoundTime(ld.m_type))
            {
                yield return new WaitForSeconds(0.25f);
                // Rows whose counter is at or above the round cutoff are shown as knocked out; a
                // wipeout zone round never shows knockouts.
                isKO = prefabcounter >= game.GetContestantCutoff(ld.m_type) && ld.m_type != ERoundType.WipeoutZone;
                // In a knockout round a knocked-out row shows no time, so 0 is passed instead of
                // the real time.
                ignoreScore = ld.m_type == ERoundType.Knockout && isKO;
                ShowInfo.AddPlayerInfo(
                    m_ScrollList, m_ContestantPrefab, 
                    2, 
                    playerHasTime && !ignoreScore ? playerShowTime : 0.0f,
                    isKO, false, false);
                // The index counts up from the top as prefabcounter counts down, keeping the
                // newest row in view.
                m_ScrollList.ScrollToItem(contestants.Length - 1 - prefabcounter, 0.5f);
                
                --prefabcounter;
                hasPlayer = true;
            }
            isKO = prefabcounter >= game.GetContestantCutoff(ld.m_type) && ld.m_type != ERoundType.WipeoutZone;
            ignoreScore = ld.m_type == ERoundType.Knockout && isKO;

            yield return new WaitForSeconds(0.25f);


            ShowInfo.AddContestantInfo(
                m_ScrollList, m_ContestantPrefab, 
                prefabcounter % 2, 
                new ShowInfo.ContestantInfoData(
                contestants[i], 
                ignoreScore ? 0.0f : contestants[i].RoundTime(ld.m_type), 
                isKO, false), 
                false);
            m_ScrollList.ScrollToItem(contestants.Length - 1 - prefabcounter, 0.5f);
            --prefabcounter;

			--i;
				
        }
        
        
        // This catches a player faster than every contestant, who was never placed inside the
        // loop; a player with no time is never added here.
        if (!hasPlayer && playerShowTime < contestants[0].RoundTime(ld.m_type) && playerHasTime)
        {
            ShowInfo.AddPlayerInfo(
                m_ScrollList, m_ContestantPrefab, 
                2, playerShowTime, false, false, false);
            ++prefabcounter;
            hasPlayer = true;
        }

        // scroll the item a bit manually, sometimes we cant see the play button for some reason
        // this is the easiest fix
        yield return new WaitForSeconds(0.5f);
        // Scrolls to the last contestant once more after a pause so the bottom of the list stays
        // in view.
        m_ScrollList.ScrollToItem(contestants.Length - 1, 0.25f);
        m_LoadingCircle.SetActiveRecursively(false);
    
        // Hats are built only after the contestant list is done, so the hat list fills after the
        // ranking animation.
        CreateHats();
    }
    #endregion

    // call every frame to populate the contestants once game center is no longer awaited
    public void Update()
    {
        // dont update progress if we have not populated contestants
        if (!m_populated && !GameManager.Instance.CurrentShow.m_waitingForGameCenter)
        {
            StartCoroutine("PopulateContestants");
            return;
        }
    }

    // called when player presses the continue button
    public void Continue()
    {
        // Input stays off until the button press feedback finishes, then the real handler runs.
        UIManager.instance.enabled = false;
        Invoke("_Continue", HandleButtonPress());
    }

    private void HandlePopupClosed(bool result)
    {
        MessageDismissed(result);
        // Whichever of continue, retry or quit was pending when the popup opened runs once it
        // closes.
        if (m_continue)
        {
            _Continue();
        }
        else if (retry)
        {
            RetryRound();
        }
        else
        {
            _Quit();
        }
    }

    public void _Continue()
    {
        // A coming-soon hat or one with no count left is dropped, so the next round starts without
        // a hat.
        if (m_HasComingSoonHat || (m_Hat != null && m_Hat.Count <= 0))
        {
            m_Hat = null;
        }

        m_ItemDB.CurrentHat = m_Hat;
        // Pending popups go first; if any shows, continuing waits for HandlePopupClosed.
        if (DisplayPopups(HandlePopupClosed))
        {
            m_continue = true;
        }
        else
        {
            // Attempt count resets whether the level is retried or moved on from.
            GameManager.Instance.CurrentLevel.m_numAttempts = 0;
            if (m_forceRetryRound)
            {
                ResultsState.Retry();
            }
            else
            {
                ResultsState.Continue();
            }
        }
    }

    bool OpenDialogue(string n)
    {
        return DialogueManager.DisplayPopup(n);
    }

    void OnDestroy()
    {
        if (ItemDataBank.Instance != null)
        {
            ItemDataBank.Instance.UnloadHats();
        }
    }

    public void RetryRound()
    {
        if (!DisplayPopups(HandlePopupClosed))
        {
			GameManager.Instance.CurrentLevel.m_numAttempts = 0;
            ResultsState.Retry();
        }
        else
        {
            retry = true;
        }
    }
		
    public void Quit()
    {
        HandleButtonPress();
        DialogueManager.DisplayPopup("ConfirmQuit", PopupClosed);
    }

    private void PopupClosed(bool val)
    {
        if (val)
        {
            _Quit();
        }
    }
		
    public void _Quit()
    {
        if (!DisplayPopups(HandlePopupClosed))
        {
            ResultsState.GoToMainMenu();
        }
    }

    public void Replay()
    {
        ResultsState.Restart();
    }

    #region hat-specific functions

    void SwitchPanel()
    {
        UIManager.instance.enabled = false;
        Invoke("_SwitchPanel", HandleButtonPress());
    }

    void _SwitchPanel()
    {
        // The same method enters and leaves the hat panel, picking the clip from the state before
        // the flag flips.
        animation.clip = m_isCurrentHatPanel ? m_panelExitAnim : m_panelEnterAnim;
        animation.Play();
        m_isCurrentHatPanel = !m_isCurrentHatPanel;

        // Input comes back only when the panel animation has run its full length.
        Invoke("EnableInputs", animation.clip.length);

        // Leaving the hat panel never leaves the play button locked out.
        if (!m_isCurrentHatPanel && !m_HasValidHat)
        {
            m_HasValidHat = true;
            ShowPlayButton(m_HasValidHat);
        }
        if (m_HatBuy != null)
        {
            m_HatBuy.SetActiveRecursively(false);
            m_HatBuyHC.SetActiveRecursively(false);
        }
        if (m_isCurrentHatPanel)
        {
            m_ScrollToHat = m_Hat;
            m_HatScrollList.ScrollToItem(m_Spacers, 0.05f);
            // Jump to the first hat now, then scroll to the chosen hat a second later, once the
            // panel is in.
            Invoke("ScrollToHat", 1.0f);
        }
    }

    void ScrollToHat()
    {
        List<ItemDataBank.ShopItem> hats = m_ItemDB.Hats;
        for (int i = 0, idx = 0; i < hats.Count; ++i, ++idx)
        {
            if (m_ScrollToHat == hats[i])
            {
                m_HatScrollList.ScrollToItem(m_Spacers + idx, 1.5f);
            }
        }
    }

    void EnableInputs()
    {
        UIManager.instance.enabled = true;
    }


    void SetCostColour(GameObject go, int val, ItemDataBank.ShopItem si, bool hard)
    {
        if (go != null)
        {
            if (!go.active)
            {
                go.SetActiveRecursively(true);
            }
            Transform t = go.transform.FindChild("PriceText");
			SpriteText tObject = t == null? null:t.GetComponent<SpriteText>();
            SetText(tObject, Number.FormatThousand(val.ToString()));

            //set material
            bool newState = val <= (hard ? GameManager.Instance.HardCurrency.m_value : GameManager.Instance.SoftCurrency.m_value);
            go.renderer.material = (newState) ? m_unlockMaterial : m_lockMaterial;
            go.GetComponentInChildren<UIButton>().audio.clip = newState ? m_validPurchaseSfx : m_invalidPurchaseSfx;

            // colour the rest
            SpriteText[] su = go.GetComponentsInChildren<SpriteText>();
            for (int i = 0; i < su.Length; ++i)
            {
                SpriteText si2 = su[i];

                if (si2.name == "PriceText")
                {
                    si2.Color = (newState) ? new Color(49f / 255f, 92f / 255f, 179f / 255f) : new Color(204f / 255f, 51f / 255, 51f / 255);
                }
                else
                {
                    si2.Color = (newState) ? new Color(49f / 255f, 92f / 255f, 179f / 255f) : new Color(102f / 255f, 102f / 255, 102f / 255f);
                }
            }

            BuyButton but = go.GetComponent<BuyButton>();
            if (but != null)
            {
                but.SetAvailableAnims(newState);
            }

            CharacterSelectBuyButton csbb = go.GetComponent<CharacterSelectBuyButton>();
            if (csbb != null)
            {
                csbb.SetShopItem(si);
            }
        }
    }

    void ShowPlayButton(bool show)
    {
	}

    // buy a hat, either invoke the purchase function below or re-enable input
    public void BuyHat()
    {
        // Only hats with a count of zero or more can go to purchase; anything else turns input
        // straight back on.
        if (m_Hat != null && m_Hat.Count >= 0)
        {
            UIManager.instance.enabled = false;
            Invoke("_buyHat", HandleButtonPress());
        }
        else
        {
            UIManager.instance.enabled = true;
        }
    }

    public void BuyHatHC()
    {
        // The flag chooses the alternative price and currency and is cleared again when the
        // purchase ends or the currency popup closes.
        m_useAlternativePurchase = true;
        BuyHat();
    }

    // purchase hat, either selectif or progress phase
    public void _buyHat()
    {
        GameManager gm = GameManager.Instance;
        ItemDataBank.ShopItem hat = m_Hat;
		if (m_Hat != null && m_Hat.Count < m_Hat.MaxCount && m_Hat.Count >= 0)
        {
            ItemDataBank.Currency cost = m_useAlternativePurchase ? hat.m_alternativePurchase.CostType : hat.CostType;
            int costval = m_useAlternativePurchase ? Number.Parse(hat.m_alternativePurchase.Cost) : Number.Parse(hat.CostPerQuantity);
            // Soft currency can't be topped up from here, so falling short only flashes the
            // balance.
            if (cost == ItemDataBank.Currency.SoftCurrency)
                {
                    if (gm.SoftCurrency.m_value >= costval && m_Hat.Count < m_Hat.MaxCount && m_Hat.Count >= 0)
                    {
                        m_HasValidHat = true;
                        ShowPlayButton(m_HasValidHat);
                        m_ItemDB.CurrentHat = m_Hat;
                        gm.BuyHat(m_Hat, m_useAlternativePurchase);
                        audio.Play();
                        UpdateAffordability();
                        SetHatNum(hat.Reference);
                        if (hat.Count >= hat.MaxCount)
                        {
                            CharacterSelectBuyButton.HideBuyButton(m_HatBuy);
							CharacterSelectBuyButton.HideBuyButton(m_HatBuyHC);
                            wasActiveHat = false;
                        }
                    } 
                    else if(m_Hat.Count < m_Hat.MaxCount && m_Hat.Count >= 0)
                    {
                        FlashSoftCurrency();
                    }
                    
                    m_useAlternativePurchase = false;
                    UIManager.instance.enabled = true;
				} 
                else
                {
                    if (gm.HardCurrency.m_value >= costval && m_Hat.Count < m_Hat.MaxCount && m_Hat.Count >= 0)
                    {
                        m_HasValidHat = true;
                        ShowPlayButton(m_HasValidHat);
                        m_ItemDB.CurrentHat = m_Hat;
                        gm.BuyHat(m_Hat, m_useAlternativePurchase);
                        audio.Play();
                        UpdateAffordability();
                        SetHatNum(hat.Reference);
                        if (hat.Count >= hat.MaxCount)
                        {
                            CharacterSelectBuyButton.HideBuyButton(m_HatBuy);
							CharacterSelectBuyButton.HideBuyButton(m_HatBuyHC);
                            wasActiveHat = false;
                        }
						m_useAlternativePurchase = false;
						UIManager.instance.enabled = true;
                    }
                    else if(gm.HardCurrency.m_value < costval) 
                    {
                        // make sure we have network reachability,
                        // if not we show a popup
                        if (Application.internetReachability == NetworkReachability.NotReachable)
                        {
                            DialogueManager.DisplayPopup("NoNetPurchase");
                        }
                        else
                        {
                            BuyHardCurrency(m_Hat.id);
                        }
                    }  
            	}
        }
        else
        {
            UIManager.instance.enabled = true;
        }
        UpdateCurrencies();
    }

    protected override void OnCurrencyPopupClosed()
    {
        m_useAlternativePurchase = false;
        m_popupWasClosed = true;
        UpdateCurrencies();
        UpdateAffordability();
    }

    void SetHatNum(string reference)
    {
        if (m_Hat != null)
        {
            m_HatScrollList.BroadcastMessage("OnItemUpdated", m_Hat, SendMessageOptions.DontRequireReceiver);
        }
    }
		
    void UpdateAffordability()
    {
        if (m_Hat != null)
        {
            SetCostColour(m_HatBuy, Number.Parse(m_Hat.CostPerQuantity),m_Hat,false);
			SetCostColour(m_HatBuyHC, Number.Parse(m_Hat.m_alternativePurchase.Cost),m_Hat,true);
        }
    }
    #endregion

    #region skips and retry

    void Skip()
    {
        UIManager.instance.enabled = false;
        Invoke("_Skip", HandleButtonPress());
    }

    void Retry()
    {
        UIManager.instance.enabled = false;
        Invoke("_Retry", HandleButtonPress());
    }

    void FlashSoftCurrency()
    {
        FlashRenderer softCurrencyFlash = m_softCurrencyObject.GetComponentInChildren<FlashRenderer>();
        if (softCurrencyFlash != null)
        {
            softCurrencyFlash.StartFlashing(4, 0.2f);
        }
    }
	
    void _Retry()
    {
        // The price is read back from the button text, so that label must hold the plain number
        // set in OnStart.
        float val = Number.Parse(m_RetryText.GetComponent<SpriteText>().Text);
        if (GameManager.Instance.SoftCurrency.m_value >= val)
        {
            DialogueManager.DisplayPopup("ConfirmRetryRound", handleConfirmRetryRound);
        }
        else
        {
            UIManager.instance.enabled = true;
            FlashSoftCurrency();
        }
    }
	
    void _Skip()
    {
        float val = Number.Parse(m_SkipText.GetComponent<SpriteText>().Text);
		
		// A skip costs hard currency; not enough opens the currency store instead of the confirm
		// popup.
		if (GameManager.Instance.HardCurrency.m_value >= val)
		{
            DialogueManager.DisplayPopup("ConfirmSkipRound", handleConfirmSkipRound);
		}
        else
        {
			BuyHardCurrency();
        }
    }

    void handleConfirmSkipRound(bool result)
    {
        UIManager.instance.enabled = true;
        if (result)
        {
            float cost = Number.Parse(m_SkipText.GetComponent<SpriteText>().Text);
            GameManager.Instance.IncrementHardCurrency(-cost);
            // The spend counter keeps whole units, so a fractional cost is truncated.
            GameManager.Instance.m_userData.m_hardCurrencySpent += (int)cost;

            // Skipping marks the round as passed, so continuing goes forward.
            ResultsState.StateMachine.m_showRoundSuccess = true;

            // do skip code
            LevelData ld = GameManager.Instance.CurrentLevel;
            GameManager.Instance.CurrentShow.SkipRound(ld.m_type);
            m_SkipButtonRoot.GetComponent<BuyButton>().PlayExitAnim(false);             // skip will always be in bottom left corner
            
            m_RetryButtonRoot.GetComponent<BuyButton>().PlayExitAnim(true);             // a bit confusing, but we want the retry button to be inverted
            m_ContinueButtonRoot.SetActiveRecursively(true);
            m_ContinueButtonRoot.GetComponent<Button>().PlayEnterAnim();
            UpdateCurrencies();
        }
    }

    void handleConfirmRetryRound(bool result)
    {
        UIManager.instance.enabled = true;
        if (result)
        {
            float cost = Number.Parse(m_RetryText.GetComponent<SpriteText>().Text);
            GameManager.Instance.IncrementSoftCurrency(-cost);
            GameManager.Instance.m_userData.m_softCurrencySpent += (int)cost;
            // A paid retry makes continue replay the round instead of moving on.
            m_forceRetryRound = true;

            m_SkipButtonRoot.GetComponent<BuyButton>().PlayExitAnim(false);             // skip will always be in bottom left corner

			m_RetryButtonRoot.GetComponent<BuyButton>().PlayExitAnim(true);			// a bit confusing, but we want the retry button to be inverted
			m_ContinueButtonRoot.SetActiveRecursively(true);
			m_ContinueButtonRoot.GetComponent<Button>().PlayEnterAnim();
			m_ContinueButtonRoot.GetComponentInChildren<SpriteText>().Text = Language.Get("PHOENIX_RETRY");
			UpdateCurrencies();
		}
	}

    #endregion

#region show entrance to start off entering
   public override float PlayEnterAnim()
   {
        if (WantPopup && m_isCurrentHatPanel)
   		{
		if(animation!=null)
		{		
			// The panel is pushed far off screen before the hat entry clip plays from its start.
			Vector3 p = new Vector3(-100000.0f, transform.position.y, transform.position.z);
			transform.position = p;
			
			animation.clip = m_EnterHat;
			animation.Play();
			animation[m_EnterHat.name].time = 0.0f;
			// Speed is forced positive so the clip runs forward even after a reversed exit.
			animation[m_EnterHat.name].speed *= (animation[m_EnterHat.name].speed > 0)? 1:-1;
            // The enter counts as done at half the clip length.
            float e = animation[m_EnterHat.name].length / 2.0f;
            Invoke("InternalEnterAnimComplete", e);
            return e;
		}
          return 0.0f;
		}
        return base.PlayEnterAnim();
        
   }

    protected override void OnEntered()
    {
        base.OnEntered();
        // Buy buttons come back 1.5 s after re-entering if they were showing before the currency
        // popup.
        if (m_popupWasClosed && wasActiveHat)
        {
            Invoke("ActivateHatBuyButtons", 1.5f);
            m_popupWasClosed = false;
        }
    }

    void ActivateHatBuyButtons()
    {
        if (wasActiveHat)
        {
            CharacterSelectBuyButton.ShowBuyButton(m_HatBuy, true);
            CharacterSelectBuyButton.ShowBuyButton(m_HatBuyHC, true);
        }
    }

    public override float PlayExitAnimNoEvent()
    {
        if (WantPopup)
        {
            CharacterSelectBuyButton.HideBuyButton(m_HatBuy);
            CharacterSelectBuyButton.HideBuyButton(m_HatBuyHC);
        }
        if(WantPopup&&m_isCurrentHatPanel)
        {
			UIManager.instance.enabled = false;
            animation.clip = m_EnterHat;
            animation.Play();
            if (m_useReverseAnim)
            {
                animation[m_EnterHat.name].time = animation[m_EnterHat.name].length;
                // A reverse exit plays from the end with negative speed; the returned length is
                // divided by the speed's size.
                animation[m_EnterHat.name].speed *= (animation[m_EnterHat.name].speed > 0) ? -1 : 1;
            }
            return Mathf.Abs(animation.clip.length / animation[animation.clip.name].speed);
        }
        return base.PlayExitAnimNoEvent();
    }

   public override void ExitScreen()
   {
        base.ExitScreen(); 
		ShowInfo.UnloadPortraits();
   }
   #endregion
}
