/*
 * Runs the show-selection screen, one TV screen per show. Start maps each used screen, and the buy
 * buttons of shows that are not ComingSoon, to that show's ShowData and disables unused screens.
 * PlayLevel and BuyShow store the chosen show in m_sd and, after the button-press delay, _buyShow
 * buys it if locked or starts it otherwise. PlayShow sets the current show and level, then moves
 * to ShowInfo or SelectARound.
 */
using UnityEngine;
using System.Collections.Generic;

public class SelectAShow : SelectionScreen
{
    [SerializeField] private ShowInfo.Grades m_Grades;
    [SerializeField] private Material m_BlankRosette;

    /// <summary>
    /// These dictionaries are keyed by screen or buy-button GameObject, so the focused transform
    /// resolves directly to its show.
    /// </summary>
    Dictionary<GameObject, ShowData> m_Lookup = new Dictionary<GameObject, ShowData> ();
    Dictionary<GameObject, ShowData> m_BuyHCLookup = new Dictionary<GameObject, ShowData> ();
    Dictionary<GameObject, ShowData> m_BuySCLookup = new Dictionary<GameObject, ShowData> ();

    void Start()
    {
        if (GameManager.Instance == null) {
            return;
        }
        Setup ();

        GameManager gm = GameManager.Instance;

        List<ShowData> showDataList = gm.ShowDataList;
        // Screen child i shows show i, and screens beyond the show count are disabled.
        for (int i = 0; i < m_screens.transform.GetChildCount (); i++) {
            if (i < showDataList.Count) {
                m_Lookup.Add (EnableScreen (i, true), showDataList [i]);
                // ComingSoon shows get no buy-button entries, so BuyShow ignores their buttons.
                if (showDataList [i].CostType != ItemDataBank.Currency.ComingSoon) {
                    m_BuyHCLookup.Add (GetBuyButton (i, true), showDataList [i]);
                    m_BuySCLookup.Add (GetBuyButton (i, false), showDataList [i]);
                }
                UpdateTVContent (i);
            } else {
                EnableScreen (i, false);
            }
        }
        // The conveyor sound starts after 0.38 seconds, and OnEnterAnimationFinished stops it.
        Invoke ("Sound_ConveyorStart", 0.38f);
    }

    protected override void OnEnterAnimationFinished ()
    {
        base.OnEnterAnimationFinished ();
        if (!DialogueManager.PopupState ("TutoEnd"))
        {
            DialogueManager.DisplayPopup("ShowInfo");
        }
        
        GameManager gm = GameManager.Instance;
        List<ShowData> showDataList = gm.ShowDataList;
        for (int i = 0; i < m_screens.transform.GetChildCount (); i++)
        {
            if (i < showDataList.Count)
            {
                int cost = Number.Parse (showDataList [i].Cost);
                // Shows the "Show" popup once if any locked show has a positive cost the player
                // can already pay in soft currency.
                if (cost > 0 && cost <= gm.SoftCurrency.m_value && showDataList[i].m_isLocked)
                {
                    DialogueManager.DisplayPopup ("Show");
                    break;
                }
            }
        }
        Sound_ConveyorStop ();
    }

    protected override void UpdateTVContent ()
    {
        // Bounded by both the child count and the show count, so neither list is overrun.
        for (int i=0; i < m_screens.transform.childCount && i < GameManager.Instance.ShowDataList.Count; i++)
        {
            UpdateTVContent(i);
        }
    }

    protected override void UpdateTVContent (int i)
    {
        List<ShowData> showDataList = GameManager.Instance.ShowDataList;
        UpdateTVContent(i, showDataList [i].m_isLocked, showDataList[i],
                        showDataList[i].Icon, showDataList [i].m_textId);
    }

    public void PlayLevel()
    {
        // Ignored while a show is about to play, the screen is exiting or a purchase is in
        // progress.
        if (m_isWaitingToPlay || IsExiting || buying) {
            return;
        }

        Transform t = UIManager.instance.FocusTransform;
        if (t != null)
        {
            if (m_Lookup.ContainsKey (t.gameObject))
            {
                m_sd = m_Lookup [t.gameObject];
                if (!m_sd.m_isLocked && m_sd.CostType != ItemDataBank.Currency.ComingSoon)
                {
                    UIManager.instance.enabled = false;
                    Invoke ("_buyShow", HandleButtonPress ());
                }
                else
                {
                    // Code for locked shows
                    Transform buyStarTransform = t.parent.FindChild("BuyStarButton");
                    if (buyStarTransform != null)
                    {
                        Transform buyStarHitbox = buyStarTransform.FindChild("HitBox");
                        if (buyStarHitbox != null)
                            UIManager.instance.FocusTransform = buyStarHitbox;
                    }

                    UIManager.instance.enabled = false;
                    Invoke ("_buyShow", HandleButtonPress ());
                }
            }
        }
    }

    private ShowData m_sd;
    private bool m_useHardCurrency;

    //For when the player presses the buy button instead of playing a show
    public void BuyShow()
    {
        if (buying) {
            return;
        } 
        UIManager.instance.enabled = false;
        Transform t = UIManager.instance.FocusTransform;
        // A hard-currency button is checked first; otherwise the soft-currency lookup is used.
        // Input is re-enabled if the focus matches neither.
        m_useHardCurrency = t != null && m_BuyHCLookup.ContainsKey (t.gameObject);
        if (t != null && (m_useHardCurrency || m_BuySCLookup.ContainsKey (t.gameObject)))
        {
            m_sd = m_useHardCurrency ? m_BuyHCLookup [t.gameObject] : m_BuySCLookup[t.gameObject];
            Invoke ("_buyShow", HandleButtonPress ());
        }
        else
        {
            UIManager.instance.enabled = true;
        }
    }

    public void _buyShow()
    {
        // The check is made when the invoke fires, using the show's current lock state.
        if (m_sd.m_isLocked)
        {
            BuyShow (m_sd, m_useHardCurrency);
        }
        else
        {
            PlayShow (m_sd);
        }
    }

    //-----------------------------------------------------------------
    // This happens when the player plays the show (no gold medal)
    // or when the player presses the 'confirm' button for buying the show
    //-----------------------------------------------------------------
    public void PlayShow (ShowData sd)
    {
        GameManager gm = GameManager.Instance;
        m_isWaitingToPlay = true;

        // The attempt count is reset on the level that is current before switching.
        gm.CurrentLevel.m_numAttempts = 0;

        // m_isPlayAShow picks CurrentShow and ShowInfo, or CurrentShowPAR and SelectARound.
        if (GameManager.Instance.m_isPlayAShow)
        {
            gm.CurrentShow = sd;
            gm.SetCurrentLevel (gm.CurrentShow.m_qualifierLevelData.m_levelDataName);
        }
        else
        {
            gm.CurrentShowPAR = sd;
            gm.SetCurrentLevel (gm.CurrentShowPAR.m_qualifierLevelData.m_levelDataName);
        }

        if (GameManager.Instance.m_isPlayAShow) {
            FrontendManager.Instance.Transition (FrontendManager.ePages.ShowInfo, 0);
        }
        else {
            FrontendManager.Instance.Transition (FrontendManager.ePages.SelectARound, 0);
        }
    }

    protected override bool SetTrophyIcon (GameObject obj, ItemDataBank.ShopItem si)
    {
        ShowData showData = si as ShowData;
        // Unlocked shows return true and show their grade material if finished, or the blank
        // rosette with the glow child hidden if not. Locked shows return false without touching
        // the renderer.
        if (showData.m_isLocked == false)
        {
            obj.renderer.enabled = true;
            obj.renderer.material = showData.HasFinished ? m_Grades.GetMaterial (showData.m_currentShowGrade) : m_BlankRosette;
            if (!showData.HasFinished)
            {
                obj.transform.FindChild ("TVButtonLabelPlaneMedalGlow").gameObject.SetActiveRecursively (false);
            }
            return true;
        }
        else
        {
            return false;
        }
    }

    protected override void OnTutorialPopupYes ()
    {
    }

    void OnDestroy()
    {
        // Show resources are kept when this screen is destroyed on the way to ShowInfo.
        if (GameManager.Instance && FrontendManager.Instance.GetCurrentState () != FrontendManager.ePages.ShowInfo)
        {
            GameManager.Instance.UnloadShowResources ();
        }
    }
}
