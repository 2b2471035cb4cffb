/*
 * Shows the current show's name, prizes, best time and grade, and fills a scroll list with
 * contestant rows: Game Center friends first, then the player, then AI. When the show is still
 * waiting for Game Center, Start shows a loader instead. Update then populates once scores have
 * arrived and the enter animation has finished, or forces population through ScoresFailed when
 * there is no network. Play works only after population. The static row helpers build rows for any
 * scroll list, and s_portraits is unloaded on exit.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShowInfo : UIPage {

    public SpriteText m_ShowName;
    public UIScrollList m_ScrollList;
    public GameObject m_ContestantPrefab;
    public SpriteText m_FriendTime;
    public SpriteText m_FriendName;
	public SpriteText m_FriendTitle;
    public GameObject m_GradeInfo;
    public SpriteText m_FirstPrizeText;
    public SpriteText m_SecondPrizeText;
    public SpriteText m_ThirdPrizeText;

    [System.Serializable]
    public class Grades
    {
        public Material m_GradeA;
        public Material m_GradeB;
        public Material m_GradeC;
        public Material m_GradeD;

        public Material GetMaterial(ShowData.Grade grade)
        {
            switch (grade)
            {
                case ShowData.Grade.A:
                    return m_GradeA;
                case ShowData.Grade.B:
                    return m_GradeB;
                case ShowData.Grade.C:
                    return m_GradeC;
                case ShowData.Grade.D:
                    return m_GradeD;
                default:
                    return null;
            }
        }
    }
    [SerializeField]
    private Grades m_Grades;
    
    /// <summary>
    /// Set by PopulateContestants. Play waits on it, and Update uses it to avoid populating again.
    /// </summary>
    private bool m_populated;

    /// <summary>
    /// Becomes true only after the enter animation finishes, so deferred population never starts
    /// mid-animation.
    /// </summary>
    private bool m_allowPopulate;

    [SerializeField]
    private GameObject m_loader;

    private int prefabcounter;
    private bool hasPlayer = false;

    private static List<Texture> s_portraits = new List<Texture>();

    /// <summary>
    /// A locked current character falls back to the first character. Contestants are regenerated
    /// only when arriving from the PlayAShow page.
    /// </summary>
    protected override void OnAwake(){
        m_loader.SetActiveRecursively(false);
        
        GameManager gm = GameManager.Instance;

        if (gm.CurrentCharacter != null && gm.CurrentCharacter.m_isLocked)
            gm.CurrentCharacter = gm.Characters[0];

        if (FrontendManager.Instance.PreviousPage == FrontendManager.ePages.PlayAShow)
            gm.CurrentShow.GenerateContestants();
			
		ShowBackButton(true);

        ShowData sd = gm.CurrentShow;
        UI.SetText(m_ShowName, sd.m_textId);

        m_FirstPrizeText.Text = sd.m_FirstPrize.ToString();
        m_SecondPrizeText.Text = sd.m_SecondPrize.ToString();
        m_ThirdPrizeText.Text = sd.m_ThirdPrize.ToString();
        
        // A BestShowTime of zero or less means no time has been recorded.
        m_FriendTime.Text = sd.BestShowTime > 0 ? TimeUtils.GetTimeString(sd.BestShowTime) : TimeUtils.NoTimeString;
        m_FriendName.Text =  string.Empty;
        m_FriendTitle.Text = Language.Get("UI_FASTEST_TIME");
    }

    void Start()
    {
        if (!GameManager.Instance.CurrentShow.m_waitingForGameCenter)
        {
            PopulateContestants();
        }
		else
		{
			m_loader.SetActiveRecursively(true);
		}
        
        if(m_GradeInfo)
        {
            m_GradeInfo.renderer.material = m_Grades.GetMaterial(GameManager.Instance.CurrentShow.m_currentShowGrade);
        }
    }

	/// <summary>
	/// Adds the player's row once. Colour index 2 sets it apart from the alternating 0 and 1 of
	/// other rows. Without a best time it passes time 0 with showBest false.
	/// </summary>
	private void AddPlayer()
	{
        if (!hasPlayer)
        {
            ShowData sd = GameManager.Instance.CurrentShow;

            bool showBest = sd.BestShowTime > 0.0f;
            float playerShowTime = showBest ? sd.BestShowTime : 100000000;

            // Player 
            AddPlayerInfo(m_ScrollList, m_ContestantPrefab, 2, showBest ? playerShowTime : 0, false, false, showBest);
            prefabcounter++;
            hasPlayer = true;
        }
    }

    /// <summary>
    /// Colours alternate through prefabcounter % 2. The player's row also advances the counter, so
    /// the alternation continues past it. Friends are shown with their best time and AI contestants
    /// are not.
    /// </summary>
    private void AddNonPlayer(ContestantShowData contestant, bool isAI)
    {
        AddContestantInfo(m_ScrollList, m_ContestantPrefab, prefabcounter % 2, new ContestantInfoData(contestant, contestant.m_showTime, false, false), !isAI);
        prefabcounter++;
    }

    public void PopulateContestants()
    {
        m_populated = true;
        m_loader.SetActiveRecursively(false);

        GameManager gm = GameManager.Instance;
        ShowData sd = gm.CurrentShow;

        // Contestants
        ContestantShowData[] contestants = sd.GeneratedContestants;

        // non-ai friends
        for (int i = 0; i < contestants.Length; ++i)
        {
            // A non-null Game Center id marks a friend. The null case is handled as AI in the
            // second loop.
            if(contestants[i].m_gcPlayerId != null)
            {
                AddNonPlayer(contestants[i], false);
            }
        }

        AddPlayer();


        // ai
        for (int i = 0; i < contestants.Length; ++i)
        {
            if(contestants[i].m_gcPlayerId == null)
            {
                AddNonPlayer(contestants[i], true);
            }
        }

        // fastest friend
        if(gm.CurrentShow.m_fastestFriend != null)
        {
            m_FriendTime.Text = TimeUtils.GetTimeString(gm.CurrentShow.m_fastestFriend.m_bestShowTime);
            m_FriendName.Text = gm.CurrentShow.m_fastestFriend.m_playerName;
        }


        // finally, init scroll position
        m_ScrollList.ScrollListTo(0.8f);
        m_ScrollList.ScrollToItem(0, 2);

    }

    /// <summary>
    /// Instantiates a row, adds it to the list, then fills its ContestantPanel with the data and
    /// colour index.
    /// </summary>
    public static void AddContestantInfo(UIScrollList scrollList, GameObject prefab, int colourIndex, ContestantInfoData contestant, bool showBest=false)
    {
        GameObject row = Instantiate(prefab) as GameObject;
        scrollList.AddItem(row);
        row.GetComponent<ContestantPanel>().Set(colourIndex, contestant, showBest);
    }

    /// <summary>
    /// Builds the player's row. With showBest, the portrait belongs to the character who set the
    /// best time, taken from the show or else from the current level, with the anonymous character
    /// as a fallback. Otherwise the current character's portrait is used. Hat ids come from the
    /// show's three round levels, or are 0 with no show. The name is the Game Center alias when
    /// authenticated.
    /// </summary>
    public static void AddPlayerInfo(UIScrollList scrollList, GameObject prefab, int colourIndex, float time, bool KO, bool qualified, bool showBest)
    {
        GameManager gm = GameManager.Instance;
        ShowData sd = gm.CurrentShow;
        LevelData ld = gm.CurrentLevel;

        CharacterSelectionData csd = null;

        if (showBest)
        {
            int charId = 0;
            if (sd != null)
            {
                charId = sd.BestShowTimeCharacterID;
            }
            else
            {
                charId = ld.BestTimeCharacterID;
            }

            csd = gm.GetCharacter(charId);
            if (csd == null)
                csd = gm.GetAnonCharacter();
        }

        Texture pic = csd != null ? csd.m_portrait : gm.CurrentCharacter.m_portrait;

        int hatQual = 0, hatKO = 0, hatWipeout = 0;
        if (sd != null)
        {
            hatQual = sd.m_qualifierLevelData.BestTimeHatID;
            hatKO = sd.m_knockoutLevelData.BestTimeHatID;
            hatWipeout = sd.m_wipeoutzoneLevelData.BestTimeHatID;
        }

        AddContestantInfo(scrollList, prefab, colourIndex, new ContestantInfoData(
            (GameCenterBinding.isPlayerAuthenticated() ? GameCenterBinding.playerAlias() : Language.Get("UI_DEFAULT_PLAYER_NAME"))
            , time, pic, new Color(0.0f, 0.0f, 0.0f, 0.0f), KO, qualified, 0,
             hatQual, hatKO, hatWipeout), showBest);
    }

    /// <summary>
    /// Unloads every texture in the static list and empties it.
    /// </summary>
    public static void UnloadPortraits()
    {
        for (int i = 0; i < s_portraits.Count; ++i)
        {
            Resources.UnloadAsset(s_portraits[i]);
        }

        s_portraits.Clear();
    }

    /// <summary>
    /// Populates once scores arrive after the enter animation. While still waiting with no network
    /// reachability, it marks the scores as failed and populates anyway.
    /// </summary>
    public void Update()
    {
        if (!m_populated &&
            !GameManager.Instance.CurrentShow.m_waitingForGameCenter && m_allowPopulate)
			{
				PopulateContestants();
			}
			else if (GameManager.Instance.CurrentShow.m_waitingForGameCenter && 
			   Application.internetReachability == NetworkReachability.NotReachable)
			{
				GameManager.Instance.CurrentShow.ScoresFailed(string.Empty);
				PopulateContestants();
			}
    }

    public void Play()
    {
        if (m_populated)
        {
			// UI input is switched off before the transition to character select starts.
			UIManager.instance.enabled = false;
            FrontendManager.Instance.Transition(FrontendManager.ePages.CharacterSelect, HandleButtonPress());
        }
    }

    protected override void OnEnterAnimationFinished()
    {
        // Once the tutorial has been ended, the show's tip is given.
        if (DialogueManager.PopupSeen("TutoEnd"))
        {
            DialogueManager.DisplayPopup("ShowInfo");
        }

        base.OnEnterAnimationFinished();
		// Set after the base call, so Update may populate only from here on.
		m_allowPopulate = true;
    }
	
	public override void ExitScreen()
	{
		base.ExitScreen();
        // Portraits are released after the base exit.
        UnloadPortraits();
	}

    /// <summary>
    /// Holds one row's display values. The first constructor copies them from generated contestant
    /// data.
    /// </summary>
    public class ContestantInfoData
    {
        public string Name;
        public float RoundTime;
        public Texture Portrait;
        public Color Colour;
        public bool IsKO;
        public bool IsQualified;
        public int CharacterID;
        public int QualifierHatID;
        public int KnockoutHatID;
        public int WipeoutHatID;

        public ContestantInfoData(ContestantShowData csd, float time, bool ko, bool qualified)
            : this(csd.m_name, time, csd.Portrait, csd.m_colour, ko, qualified, csd.m_characterID,
                 csd.m_qualifierHatID, csd.m_knockoutHatID, csd.m_wipeoutHatID)
        {

        }

        public ContestantInfoData(string name, float time, Texture portrait, Color flagCol, bool ko, bool qualified, int characterID, int qualifierHatID, int knockoutHatID, int wipeoutHatID)
        {
            Name = name;
            RoundTime = time;
            Portrait = portrait;
            Colour = flagCol;
            IsKO = ko;
            IsQualified = qualified;
            CharacterID = characterID;
            QualifierHatID = qualifierHatID;
            KnockoutHatID = knockoutHatID;
            WipeoutHatID = wipeoutHatID;
        }

        /// <summary>
        /// Returns the hat worn in the given round type, or 0 for any other type.
        /// </summary>
        public int GetHatID(ERoundType type)
        {
            switch (type)
            {
                case ERoundType.Qualifiers: return QualifierHatID;
                case ERoundType.Knockout: return KnockoutHatID;
                case ERoundType.WipeoutZone: return WipeoutHatID;
                default: return 0;
            }
        }
    }
}
