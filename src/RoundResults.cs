/*
 * Runs the end-of-round results screen. OnStart reads the level's last time and its previous best,
 * records the new time, and fills in the player name, portrait, target times and ticks. It also
 * sets award flags for each grade the new time beats for the first time, queues follow-up
 * dialogues and saves. When the enter animation ends, AwardTrophies pays each flagged reward and
 * builds a TrophyAnim list, which the ShowTrophies coroutine plays in order before showing popups.
 * StopAnim raises m_StopAnim so that coroutine snaps to final poses and skips its waits. Continue
 * and Replay act after a delayed invoke, showing pending popups before leaving for the main menu.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RoundResults : ResultsBase
{
    /// <summary>
    /// These are times in seconds: the wait before the first trophy, the length of each fly-in and
    /// currency tick, and the pause after each trophy's tick.
    /// </summary>
    private const float c_initialDelay = 0.5f;
    private const float c_animationTime = 0.5f;
    private const float c_gapTime = 1.2f;

    /// <summary>
    /// Holds the animation state for one trophy. currencyFrom and currencyTo are the currency total
    /// before and after this trophy's reward. origText and origTextPos let the time label be
    /// restored after ShowTrophies reuses it to count down the reward.
    /// </summary>
    private class TrophyAnim
    {
        public GameObject trophyIcon;
        public GameObject newIcon;
        public GameObject tick;
        public GameObject currencyIcon;
        public SpriteText timeText;
        public Vector3 origTextPos;
        public string origText;
        public int currencyFrom;
        public int currencyTo;
        public bool hardReward;
    }
    /// <summary>
    /// RewardTrophy fills this list in bronze, silver, gold order, and ShowTrophies plays it in
    /// that order.
    /// </summary>
    private List<TrophyAnim> anims = new List<TrophyAnim>();

    public SpriteText m_TimeText;
    public SpriteText m_BestTimeText;

    public SpriteText m_RoundTitleText;

    public SpriteText m_PlayerNameText;
    public Renderer m_PlayerPortrait;

    /// <summary>
    /// Each Medals group holds a bronze, silver and gold object for one part of the target row:
    /// times, trophy icons, ticks, currency icons and the "new" marker.
    /// </summary>
    public RoundInfo.Medals m_TargetTimes;
    public RoundInfo.Medals m_TargetIcons;
    public RoundInfo.Medals m_TargetTicks;
    public RoundInfo.Medals m_TargetSoftCurrencyIcon;
    public RoundInfo.Medals m_TargetHardCurrencyIcon;
    public RoundInfo.Medals m_TargetNew;

    /// <summary>
    /// StopAnim sets this flag; ShowTrophies checks it every frame and after each trophy.
    /// </summary>
    private bool m_StopAnim=false;

    /// <summary>
    /// OnStart sets these only for grades the new time reached and the previous best did not.
    /// AwardTrophies and CalculateScoreDelay read them.
    /// </summary>
    private bool m_awardBronze=false;
    private bool m_awardSilver=false;
    private bool m_awardGold=false;

    /// <summary>
    /// hasTrophy is passed to the rating prompt in _Continue. m_scoreUpdated makes UpdateScore run
    /// once across ShowTrophies, _Continue and _Replay after ShowTrophies clears it. m_continue
    /// records that a popup came from the Continue path, so closing it resumes Continue rather than
    /// Replay.
    /// </summary>
    private bool hasTrophy=false;
    private bool m_scoreUpdated = false;
    private bool m_continue = false;

    /// <summary>
    /// Switches the renderers of all three grade objects in a group together.
    /// </summary>
    public static void SetRenderer(RoundInfo.Medals rim, bool on)
    {
        RoundInfo.SetRenderer(rim.m_Bronze, on);
        RoundInfo.SetRenderer(rim.m_Silver, on);
        RoundInfo.SetRenderer(rim.m_Gold, on);
    }

    /// <summary>
    /// Currencies and score are refreshed first. AwardTrophies then grants rewards and builds the
    /// animation list, and only after that is the ShowTrophies message sent, so the coroutine reads
    /// a complete list.
    /// </summary>
    protected override void OnEnterAnimationFinished ()
    {
        base.OnEnterAnimationFinished ();

        UpdateCurrencies();
        UpdateScore(true);
        AwardTrophies();
        SendMessage("ShowTrophies");
    }

    protected override void OnStart()
    {
        UIManager.instance.ReplaceCamera(0, GetComponentInChildren<Camera>());
        GameManager gm = GameManager.Instance;

        // Uses the Game Center alias when the player is authenticated and a localised default
        // otherwise, upper-cased either way.
        m_PlayerNameText.Text = (GameCenterBinding.isPlayerAuthenticated() ? GameCenterBinding.playerAlias() : Language.Get("UI_DEFAULT_PLAYER_NAME")).ToUpper();

        // Prefers the local player's portrait texture and falls back to the current character's
        // portrait.
        if (GameManager.Instance.m_localPlayerPortrait)
        {
            m_PlayerPortrait.material.mainTexture = GameManager.Instance.m_localPlayerPortrait;
        }
        else
        {
            m_PlayerPortrait.material.mainTexture = GameManager.Instance.CurrentCharacter.m_portrait;
        }

        bool ShowSocial = false;
        float oldBest = gm.CurrentLevel.BestTime;
        // A best time of zero or less means there is no best yet. Turning it into infinity makes
        // `time < oldBest` true for any positive time.
        oldBest = oldBest > 0 ? oldBest : float.PositiveInfinity;

        float time = gm.CurrentLevel.m_lastTime;

        // The social prompt needs a positive time that beats the old best, more than 900 seconds
        // (15 * 60) of total play, and a user who has not been social yet. A newly earned gold
        // below also switches it on regardless.
        ShowSocial = (time > 0 && time < oldBest && (gm.m_userData.m_timePlayed > 15 * 60) && (!gm.m_userData.m_HasBeenSocial)); 

        // The time is recorded before BestTime is read again for the best-time label. oldBest
        // keeps the earlier value, so the award checks compare against the best from before this
        // round.
        gm.CurrentLevel.OnTimeSet(time, GameManager.Instance.CurrentCharacter, ItemDataBank.Instance.CurrentHat);
        UpdateScore(true);

        if (gm.CurrentLevel.m_lastTime > 0)
        {
            DisplayShareScorePanel();
        }

        RoundInfo.SetTime(m_BestTimeText.gameObject, gm.CurrentLevel.BestTime);
        RoundInfo.SetTime(m_TimeText.gameObject, time);

        m_RoundTitleText.Text = Language.Get(gm.CurrentLevel.m_localisedName).ToUpper() + "\n" + RoundInfo.GetRoundTypeString(gm.CurrentLevel);

        float bronze = gm.CurrentLevel.m_targetTimes.m_bronze;
        float silver = gm.CurrentLevel.m_targetTimes.m_silver;
        float gold = gm.CurrentLevel.m_targetTimes.m_gold;

        RoundInfo.SetTime(m_TargetTimes.m_Bronze, bronze);
        RoundInfo.SetTime(m_TargetTimes.m_Silver, silver);
        RoundInfo.SetTime(m_TargetTimes.m_Gold, gold);

        // Ticks show only for grades the old best had already reached. Grades earned this round
        // get theirs during ShowTrophies.
        RoundInfo.SetRenderer(m_TargetTicks.m_Bronze, RoundInfo.Achieved(bronze, oldBest));
        RoundInfo.SetRenderer(m_TargetTicks.m_Silver, RoundInfo.Achieved(silver, oldBest));
        RoundInfo.SetRenderer(m_TargetTicks.m_Gold, RoundInfo.Achieved(gold, oldBest));
        
        // The "new" markers and currency icons stay hidden until ShowTrophies reveals them per
        // trophy.
        SetRenderer(m_TargetNew, false);
        SetRenderer(m_TargetSoftCurrencyIcon, false);
        SetRenderer(m_TargetHardCurrencyIcon, false);

        m_awardBronze = false;
        m_awardSilver = false;
        m_awardGold = false;

        if (time > 0)
        {
            // Checks run bronze, silver, gold, so stars ends up as the highest newly reached
            // grade. For example, if the old best had bronze and the new time reaches gold, the
            // silver and gold flags are set and stars is 3.
            int stars = 0;

	        if (RoundInfo.Achieved(bronze, time) && !RoundInfo.Achieved(bronze, oldBest))
	        {
                stars = 1;
                m_awardBronze = true;
	        }

	        if (RoundInfo.Achieved(silver, time) && !RoundInfo.Achieved(silver, oldBest))
	        {
                stars = 2;
                m_awardSilver = true;
	        }

            if (RoundInfo.Achieved(gold, time) && !RoundInfo.Achieved(gold, oldBest))
            {
                stars = 3;
                m_awardGold = true;
                ShowSocial = true;
            }

            if (stars != 0)
            {
                // RewardStars is called once with the highest new grade, not once per grade.
                gm.CurrentLevel.RewardStars(stars);
            }
        }

        if (ShowSocial)
        {
            m_Dialogues.Add("Social");
        }

        // The same 15-minute threshold decides which of the two follow-up dialogues is queued.
        if (GameManager.Instance.m_userData.m_timePlayed > 15 * 60) //only if not new player
        {
            m_Dialogues.Add("PointsMultiplier");
        }
        else
        {
            m_Dialogues.Add("StylePoints");
        }
        // Saving comes after OnTimeSet and RewardStars, so the recorded time and stars go into
        // this save.
        GameManager.Instance.SaveGame();
    }

    protected override void BuyHardCurrency ()
    {
        // Stops the trophy and ticker animations before the base purchase flow runs.
        StopAnim();
        base.BuyHardCurrency();
    }

    private void AwardTrophies()
    {
        GameManager gm = GameManager.Instance;
        if (m_awardBronze)
        {
            // Bronze and silver pass 0 hard currency, so only gold can pay hard currency.
            RewardTrophy(m_TargetIcons.m_Bronze, m_TargetSoftCurrencyIcon.m_Bronze, m_TargetHardCurrencyIcon.m_Bronze, m_TargetNew.m_Bronze, m_TargetTicks.m_Bronze, m_TargetTimes.m_Bronze, gm.CurrentLevel.m_bronzeReward, 0);
        }

        if (m_awardSilver)
        {
            RewardTrophy(m_TargetIcons.m_Silver, m_TargetSoftCurrencyIcon.m_Silver, m_TargetHardCurrencyIcon.m_Silver, m_TargetNew.m_Silver, m_TargetTicks.m_Silver, m_TargetTimes.m_Silver, gm.CurrentLevel.m_silverReward, 0);
        }

        if (m_awardGold)
        {
            RewardTrophy(m_TargetIcons.m_Gold, m_TargetSoftCurrencyIcon.m_Gold, m_TargetHardCurrencyIcon.m_Gold, m_TargetNew.m_Gold, m_TargetTicks.m_Gold, m_TargetTimes.m_Gold, gm.CurrentLevel.m_goldReward, gm.CurrentLevel.m_goldRewardHardC);
        }
    }

    /// <summary>
    /// Grants the reward straight away and records the totals either side of it for the animation.
    /// A positive hardCurrency grants only hard currency and ignores currency. timeText must carry
    /// a SpriteText, because its text is read immediately.
    /// </summary>
    private void RewardTrophy(GameObject trophyIcon, GameObject softC, GameObject hardC, GameObject newIcon, GameObject tick, GameObject timeText, int currency, int hardCurrency)
    {
        GameManager gm = GameManager.Instance;
        TrophyAnim ta = new TrophyAnim();
        ta.trophyIcon = trophyIcon;
        ta.newIcon = newIcon;
        ta.tick = tick;
        ta.timeText = timeText.GetComponent<SpriteText>();  
        ta.origText = ta.timeText.Text;

        if (hardCurrency > 0)
        {
            ta.hardReward = true;
            ta.currencyIcon = hardC;
            // The snapshot is taken before the increment, so successive trophies chain. For
            // example, with soft currency at 100, a bronze reward of 20 and a silver reward of 30
            // tick 100→120, then 120→150.
            ta.currencyFrom = (int) gm.HardCurrency.m_value;
            ta.currencyTo = (int) gm.HardCurrency.m_value + hardCurrency;
            gm.IncrementHardCurrency(hardCurrency);
        }
        else
        {
            ta.hardReward = false;
            ta.currencyIcon = softC;
            ta.currencyFrom = (int) gm.SoftCurrency.m_value;
            ta.currencyTo = (int) gm.SoftCurrency.m_value + currency;
            gm.IncrementSoftCurrency(currency);
        }

        anims.Add(ta);
        hasTrophy = true;
    }

    protected override void StopAnim()
    {
        // Stops the total and per-round tickers and each trophy label's ticker before raising the
        // stop flag.
        NumberTicker.StopTicker(TotalSoftCurrencyText);
        NumberTicker.StopTicker(TotalHardCurrencyText);
        NumberTicker.StopTicker(SoftCurrencyText);
        foreach(var ta in anims)
        {
            NumberTicker.StopTicker(ta.timeText);
        }
        m_StopAnim = true;
    }

    private float CalculateScoreDelay()
    {
        int numberDelays = 0;
        numberDelays += m_awardBronze? 1 : 0;
        numberDelays += m_awardSilver? 1 : 0;
        numberDelays += m_awardGold? 1 : 0;
        // Gives the initial delay, plus one fly-in and gap per awarded trophy, plus 0.75. For two
        // trophies that is 0.5 + 2 × (0.5 + 1.2) + 0.75 = 4.65 seconds.
        return c_initialDelay + numberDelays*(c_animationTime + c_gapTime) + 0.75f;
    }

    private IEnumerator ShowTrophies()
    {
        m_scoreUpdated = false;
        // Cancels any pending DisplayPopups invoke; popups are shown directly at the end of this
        // sequence instead.
        CancelInvoke ("DisplayPopups");
        yield return new WaitForSeconds(c_initialDelay);

        // All label positions are saved before any label is shifted, so the final loop can restore
        // each one.
        foreach(var ta in anims)
        {
            ta.origTextPos = ta.timeText.transform.position;
        }

        foreach(var ta in anims)
        {
            Vector3 finalPos = ta.trophyIcon.transform.position;
            Vector3 finalScale = ta.trophyIcon.transform.localScale;
            Vector3 startScale = finalScale * 1;

            if (audio)
            {
                audio.Play();
            }

            // Each trophy flies in from the first camera's position.
            Vector3 camPos = Camera.allCameras[0].transform.position;

            ta.trophyIcon.active = true;
            float startTime = Time.time;
            while(Time.time < startTime + c_animationTime)
            {
                float frac = (Time.time - startTime) / c_animationTime;
                ta.trophyIcon.transform.localScale = Vector3.Lerp(startScale, finalScale, frac);
                // The eased fraction starts at 0.25 and follows a cubic, so the trophy appears a
                // quarter of the way along and speeds into its slot. At frac 0.5 the fraction is
                // 0.125 × 0.75 + 0.25 = 0.34375.
                ta.trophyIcon.transform.position = Vector3.Lerp(camPos, finalPos, Mathf.Pow(frac, 3) * 0.75f + 0.25f);
                yield return new WaitForEndOfFrame();

                if (m_StopAnim)
                {
                    ta.trophyIcon.transform.localScale = finalScale;
                    ta.trophyIcon.transform.position = finalPos;
                    break;
                }
            }
            // The last frame's fraction stops short of one, so the trophy is put at its final pose.
            ta.trophyIcon.transform.localScale = finalScale;
            ta.trophyIcon.transform.position = finalPos;

            // After a stop, the loop ends on the current trophy, so later trophies are left to the
            // final restore loop.
            if (m_StopAnim)
            {
                break;
            }

            // Shifts the time label right and anchors it right so it can count the reward beside
            // the currency icon. The final loop undoes both changes.
            ta.timeText.transform.position += ta.timeText.transform.right * 0.06f;
            ta.timeText.anchor = SpriteText.Anchor_Pos.Middle_Right;

            if (ta.currencyIcon)
            {
                RoundInfo.SetRenderer(ta.currencyIcon, true);
            }
            else
            {
                // A trophy without a currency icon shows its tick here instead.
                RoundInfo.SetRenderer(ta.tick, true);
            }

            RoundInfo.SetRenderer(ta.newIcon, true);

            if (ta.hardReward)
            {
                // Both branches tick a total from before to after the reward while the label
                // counts down the reward amount. They differ only in which total label ticks.
                NumberTicker.TickNumber(TotalHardCurrencyText, ta.currencyFrom, ta.currencyTo, 1f, c_animationTime);
                NumberTicker.TickDown(ta.timeText, ta.currencyTo - ta.currencyFrom, 1f, c_animationTime);
                yield return new WaitForSeconds(c_gapTime);
            }
            else
            {
                NumberTicker.TickNumber(TotalSoftCurrencyText, ta.currencyFrom, ta.currencyTo, 1f, c_animationTime);
                NumberTicker.TickDown(ta.timeText, ta.currencyTo - ta.currencyFrom, 1f, c_animationTime);
                yield return new WaitForSeconds(c_gapTime);
            }
        }

        // When stopped, the waits are skipped so the score and popups follow at once.
        if (!m_StopAnim)
        {
            yield return new WaitForSeconds(c_animationTime);
        }

        scoreTickerDelay = 0;
        // Skips UpdateScore if _Continue or _Replay already ran it during the sequence.
        if (!m_scoreUpdated)
        {
            UpdateScore();
            m_scoreUpdated = true;
        }

        if (!m_StopAnim)
        {
            yield return new WaitForSeconds(c_animationTime);
        }

        // Resets every trophy, including any skipped after a stop. The icon is made active, the
        // currency icon hidden and the tick shown. The label returns to its saved position, centre
        // anchor and original time text.
        foreach(var ta in anims)
        {
            ta.trophyIcon.active = true;
            RoundInfo.SetRenderer(ta.currencyIcon, false);
            RoundInfo.SetRenderer(ta.tick, true);
            ta.timeText.transform.position = ta.origTextPos;
            ta.timeText.anchor = SpriteText.Anchor_Pos.Middle_Center;
            ta.timeText.Text = ta.origText;
        }

        DisplayPopups(MessageDismissed);
    }

    private void Update()
    {
    }

    /// <summary>
    /// Callback given to the rating prompt. If a popup is shown, m_continue makes its close resume
    /// Continue; otherwise the game goes straight to the main menu.
    /// </summary>
    private void handleAppRated()
    {
        if (DisplayPopups(HandlePopupClosed))
            m_continue = true;
        else
            ResultsState.GoToMainMenu();
    }

    /// <summary>
    /// After a popup closes, reruns whichever of Continue or Replay led to it, so the next pending
    /// popup or the menu transition follows.
    /// </summary>
    private void HandlePopupClosed(bool result)
    {
        MessageDismissed(result);
        if (m_continue) {
            Continue();
        } else {
            Replay();
        }
    }

    public void Continue()
    {
        UIManager.instance.enabled = false;
        // Input stays disabled until _Continue runs after the delay that HandleButtonPress
        // returns.
        Invoke("_Continue", HandleButtonPress());
    }

    private void _Continue()
    {
        // When PromptRate returns true, nothing more happens here, and handleAppRated (passed as
        // its callback) carries on.
        if (!Social.Instance.PromptRate(hasTrophy, handleAppRated))
        {
            if (DisplayPopups(HandlePopupClosed))
            {
                m_continue = true;
                return;
            }
            else
            {
                if (ButtonsLocked())
                {
                    return;
                }

                // Applies the score before leaving if the trophy sequence has not done so.
                if (!m_scoreUpdated)
                {
                    UpdateScore();
                    m_scoreUpdated=true;
                }

                ResultsState.GoToMainMenu();
            }
        }
    }

    public void Replay()
    {
        UIManager.instance.enabled = false;
        Invoke("_Replay", HandleButtonPress());
    }

    /// <summary>
    /// Follows the same popup-then-lock order as _Continue without the rating prompt. It asks the
    /// front end to open RoundInfo, then restores input and normal time scale after starting the
    /// menu transition.
    /// </summary>
    private void _Replay()
    {
        if (DisplayPopups(HandlePopupClosed))
        {
            return;
        }

        if (ButtonsLocked())
        {
            return;
        }

        if (!m_scoreUpdated)
        {
            UpdateScore();
            m_scoreUpdated=true;
        }
        GameManager.Instance.ForcedScreen = FrontendManager.ePages.RoundInfo;

        ResultsState.GoToMainMenu();
        UIManager.instance.enabled = true;
        Time.timeScale = 1;
    }

    protected override string GetSocialString (SocialNetwork network)
    {
        GameManager gm = GameManager.Instance;
        LevelData l = gm.CurrentLevel;
        string levelString = Language.Get(l.m_localisedName);
        string timeString = TimeUtils.GetTimeString(l.m_lastTime);
        // Builds the share message from the localised level name, the formatted last time and the
        // round type.
        return SocialSettings.Instance.GetMessage(network, true, levelString, timeString, RoundType.FromEnum(l.m_type));
    }
}
