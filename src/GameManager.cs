/*
 * Acts as the persistent, scene-spanning hub for game-wide state: the show, level and character
 * lists, the two currencies, user data and replay bytes. Awake picks a default level and
 * character, loads every saved store through LoadGame, then copies each show's lock flag onto its
 * three round levels. Purchases, unlocks and character changes change this shared state and then
 * save it, either through SaveGame or by serializing user data directly. Show progress moves from
 * qualifier to knockout to wipeout zone through SetNextRoundShow, keyed on level names. The class
 * also hands out random contestant names, characters and colours, and schedules reminder
 * notifications when the app is paused.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

public class GameManager : MonoBehaviour {

    /// <summary>
    /// One entry in the list returned by MoreGames; AddMoreGames fills all four fields.
    /// </summary>
    public struct MoreGamesData
    {
        public string name;
        public string descr;
        public string url;
        public string icon;
    }

    private const string kTimerKey = "TimerName";

    private static GameManager s_instance;
    /// <summary>
    /// When true, OnReplayLoaded drops the held replay bytes even after a successful load.
    /// </summary>
    private bool m_clearReplayDataAfterLoad;
    /// <summary>
    /// Replay bytes waiting to be loaded; non-null only after they passed the version check in
    /// SetLoadReplayData.
    /// </summary>
    private byte[] m_loadReplayData;

    public bool m_isPlayAShow;

    [SerializeField] private List<ShowData>                 m_shows = null;
    [SerializeField] private List<LevelData>                m_levels = null;
    [SerializeField] private List<CharacterSelectionData>   m_characters = null;
    /// <summary>
    /// Returned as is by GetAnonCharacter; it is not part of m_characters, so lookups, cycling and
    /// random picks never return it.
    /// </summary>
    [SerializeField] private CharacterSelectionData         m_anonCharacter = new CharacterSelectionData();

    /// <summary>
    /// Read by GetContestantCutoff for qualifier rounds; the next field serves knockout rounds.
    /// </summary>
    [SerializeField] private int            m_QualifierCutoffContestants;
    [SerializeField] private int            m_EliminatorCutoffContestants;
    
    [SerializeField] private string[] m_MaleFirstNames;
    [SerializeField] private string[] m_FemaleFirstNames;
    [SerializeField] private string[] m_Surnames;

    [SerializeField] private string[] m_MaleDevNames;
    [SerializeField] private string[] m_FemaleDevNames;

    /// <summary>
    /// Probability from 0 to 1, compared against UnityEngine.Random.value; for example, 0.1 makes
    /// roughly one random name in ten a dev name, provided the matching dev list is not empty.
    /// </summary>
    [SerializeField] private float m_DevNameChance;

    public int m_maxEliminatorAttempts = 5; 
    
    [SerializeField]
    private float m_StylePointsExchange;

    [SerializeField]
    private CurrencyData m_softCurrency;
    [SerializeField]
    private CurrencyData m_hardCurrency;

    [SerializeField]
    private GameObject m_analyticPrefab;
    
	RandomSelection m_characterSelection = new RandomSelection();
	/// <summary>
	/// Indices into m_MaleFirstNames not yet handed out. RandomMaleName removes from this list and
	/// RefreshPortraitSelection refills it; the female list works the same way.
	/// </summary>
	List<int> m_availMaleNames = new List<int>();
	List<int> m_availFemaleNames = new List<int>();

    [SerializeField]
    private string m_itemMultiplier;

    public UserData         m_userData;

    public Texture2D        m_localPlayerPortrait;

    public string FaceBookWebLink;
    public string TwitterWebLink;
    public string AppStoreRate;
    public string WipeoutIconLink;
    public string WipeoutFacebookAppLink;
    public string WipeoutTwitterAppLink;
    public string WipeoutWebLink;

    [SerializeField]
    private Color[]             m_ContestantColours = null;	
    /// <summary>
    /// Index of the next colour NextColour returns; it only moves forward until InitColours sets it
    /// back to 0.
    /// </summary>
    private int                 m_iColour = 0;
    
    public int m_SkipARoundPrice;
    public int[] m_RetryARoundPrice;
    public List<string> m_ticker = new List<string>();
    private CharacterSelectionData      m_currentCharacter;
    private List<MoreGamesData>         m_moreGames = new List<MoreGamesData>();
    public string                       MoreGamesLink = string.Empty;

    public AudioClip m_startLevelSound;
    public AudioClip m_endLevelSound;
    public AudioClip m_purchaseSound;
    public AudioClip m_needMoreDollaSound;

    public static GameManager Instance
    {
        get
        {
            // Lazily finds the first GameManager in the scene and caches it; Awake never assigns
            // s_instance, so the first access performs the search.
            if( s_instance == null )
            {
                s_instance = FindObjectOfType( typeof( GameManager ) ) as GameManager;
            }

            return s_instance;
        }
    }

    public byte[] LoadReplayData
    {
        get { return m_loadReplayData; }
    }

    /// <summary>
    /// Checks the replay version on a temporary stream over the bytes and stores the bytes and the
    /// clear flag only when the check passes. On failure, any earlier pending replay is left
    /// untouched, and the caller gets false.
    /// </summary>
    public bool SetLoadReplayData(byte[] _replayData, bool _clearReplayDataAfterLoad)
    {
        MemoryStream mem = new MemoryStream(_replayData);
        bool result = ReplaySystem.IsReplayVersionOK(mem);
        mem.Close();
        if (result)
        {
            m_clearReplayDataAfterLoad = _clearReplayDataAfterLoad;
            m_loadReplayData = _replayData;
        }
        return result;
    }

    public void OnReplayLoaded(bool _success)
    {
        // A failed load always discards the bytes; a successful one keeps them for another load
        // unless the clear flag was set.
        if (!_success || m_clearReplayDataAfterLoad)
        {
            m_clearReplayDataAfterLoad = false;
            m_loadReplayData = null;
        }
    }
    
    public bool LoadingReplay
    {
        // True from a successful SetLoadReplayData until OnReplayLoaded discards the bytes.
        get { return m_loadReplayData != null; }
    }

    public List<CharacterSelectionData> Characters
    {
        get 
        {
            // Sorts the stored list in place on every read, by m_selectionIndex. After the first
            // read, CycleCharacter and RandomCharacter index into this sorted order.
            m_characters.Sort( delegate ( CharacterSelectionData p1, CharacterSelectionData p2)
            {
                return p1.m_selectionIndex.CompareTo(p2.m_selectionIndex);
            });
            return m_characters; 
        }
    }

	public CharacterSelectionData GetCharacter( string name )
	{
		foreach ( CharacterSelectionData character in Characters )
		{
			// Returns the first character whose id matches, or null when none does.
			if ( character.id == name )
			{
				return character;
			}
		}
		return null;
	}

    public CharacterSelectionData GetCharacter(int uniqueID)
    {
        // A unique id of 0 is treated as no character and always yields null.
        if (uniqueID != 0)
        {
            foreach (CharacterSelectionData character in Characters)
            {
                if (character.m_uniqueID == uniqueID)
                {
                    return character;
                }
            }
        }
        return null;
    }

    public CharacterSelectionData GetAnonCharacter()
    {
        return m_anonCharacter;
    }

    public float RunningPlayTime
    {
        get { return m_userData.m_runningPlayTime; }
    }

    public FrontendManager.ePages ForcedScreen{ get; set; }
    public float StylePointsExchange
    {
        get
        {
            return m_StylePointsExchange;
        }
    }


    public CurrencyData SoftCurrency
    {
        get
        {
            return m_softCurrency;
        }
    }

    public void IncrementSoftCurrency( float v )
    {
        // No lower bound is applied, so a negative v can take the balance below zero.
        m_softCurrency.m_value += v;
    }

    public CurrencyData HardCurrency
    {
        get
        {
            return m_hardCurrency;
        }
    }

    public void IncrementHardCurrency( float v )
    {
        m_hardCurrency.m_value += v;

        // Only gains report achievement progress, and the amount is truncated to an int, so a gain
        // of 2.7 counts as 2.
        if (v > 0.0f)
        {
            AchievementManager.Instance.UpdateProgress("having_a_ballsy", (int)v);
        }
    }

    public float ScoreMultiplier
    {
        get
        {
            // FindShopItem is not checked for null here, unlike in LoadGame.
            return ItemDataBank.Instance.FindShopItem( m_itemMultiplier ).Count;
        }
    }
    
    private void Awake()
    {
        // Defaults are set before LoadGame: the first level, and the first character until the
        // saved last character, if any, replaces it.
        CurrentLevel = m_levels[0];
        // Keeps this object alive across scene loads, so Instance keeps pointing at the same
        // manager.
        GameObject.DontDestroyOnLoad( gameObject );
        
        m_currentCharacter = m_characters[0];
        LoadGame();

        // Runs after LoadGame because LastCharacter is only restored by m_userData.Deserialize
        // inside it. An id that no longer matches a character leaves the default in place.
        if ( m_userData.LastCharacter.Length > 0 )
        {
            var character = GetCharacter( m_userData.LastCharacter );
            if ( character != null )
            {
                m_currentCharacter = character;
            }
        }

        // Authentication finishes asynchronously; the handlers subscribed here go on to request
        // the local player's photo and achievements.
        if (GameCenterBinding.isGameCenterAvailable())
        {
            GameCenterManager.playerFailedToAuthenticate += HandleGameCenterManagerplayerFailedToAuthenticate;
            GameCenterManager.playerAuthenticated += HandleGameCenterManagerplayerAuthenticated;
            GameCenterManager.profilePhotoLoaded += PhotoLoaded;
            GameCenterManager.profilePhotoFailed += PhotoFailed;
    
            GameCenterBinding.authenticateLocalPlayer();
        }

        // Creates the analytics object from the prefab only when none exists in the scene yet.
        if (FindObjectOfType(typeof(Analytics)) == null && m_analyticPrefab != null)
        {
            GameObject analytics = Instantiate(m_analyticPrefab) as GameObject;
            analytics.name = "Bedrock";
        }

		//patch up level lock data from Show lock data
		// these values are serialised per show data, but cached in the level datas
		foreach ( ShowData showEntry in m_shows )
		{
			// Round types 0 through 2 are the three rounds of a show. This pass must follow
			// LoadGame, since the show lock flags it copies come from deserialization.
			for ( int iRound = 0 ; iRound < 3 ; ++iRound )
			{
				var levelData = FindLevelData( showEntry.GetRound( (ERoundType)iRound ).m_levelDataName );
				if ( levelData != null )
				{
	                levelData.m_isLocked = showEntry.m_isLocked;
                }
			}
		}

        if (ShowFrameCounter)
            Instantiate( Resources.Load("Misc/FrameCounter"));

    }

    /// <summary>
    /// Runs after Awake, so purchase restoration sees the loaded shop and currency data.
    /// </summary>
    private void Start()
    {
        AmazonPurchaseRestore.Restore();
        GoogleIABPurchaseRestore.Restore();
    }
    
	public void CycleCharacter() 
	{
		for ( int i = 0 ; i < m_characters.Count ; ++ i )
		{
			// Matches by reference and wraps around: with 4 characters and the current one at
			// index 3, (3 + 1) % 4 selects index 0.
			if ( m_currentCharacter == m_characters[ i ] )
			{
				m_currentCharacter = m_characters[ ( i + 1 ) % m_characters.Count ];
				return;
			}
		}
		
		// Reached when the current character is not in the list; the first character is chosen.
		m_currentCharacter = m_characters[ 0 ];
	}

	public void SetCharacter( string name ) 
	{
		foreach ( var character in m_characters )
		{
			if ( character.id == name )
			{
				// Goes through the CurrentCharacter setter, so the choice is saved as the last
				// character right away.
				CurrentCharacter = character;
				break;
			}
		}
	}

    /// <summary>
    /// Charges the full cost, adds the purchase amount, clamps the count to MaxCount, reports the
    /// purchase, saves, and returns the whole-number increase in count. For example, with Count 8,
    /// a Value of 5 and a MaxCount of 10, 13 is clamped to 10, so the result is 2.
    /// </summary>
    public int BuyItem( ItemDataBank.ShopItem shopItem, bool useAlternativePurchase = false )
    {
		if (FrontendManager.Instance != null && 
		    FrontendManager.Instance.EffectPlayer != null)
		{
			FrontendManager.Instance.EffectPlayer.audio.PlayOneShot(m_purchaseSound);
		}

        int origQuantity = (int)shopItem.Count;
        ItemDataBank.Currency costType = useAlternativePurchase ? shopItem.m_alternativePurchase.CostType : shopItem.CostType;
        int cost = Number.Parse( useAlternativePurchase ? shopItem.m_alternativePurchase.Cost : shopItem.CostPerQuantity );
        
        // Every cost type other than SoftCurrency is charged to the hard currency. The balance is
        // not checked first, so the caller must ensure it is sufficient.
        if ( costType == ItemDataBank.Currency.SoftCurrency )
        {
            m_softCurrency.m_value -= cost;
        }
        else
        {
            m_hardCurrency.m_value -= cost;
        }


		float newCount = shopItem.Count;
		newCount += (useAlternativePurchase) ? shopItem.m_alternativePurchase.BaseValue : shopItem.Value;
        shopItem.Count = Mathf.Min( newCount, shopItem.MaxCount );
        
        List<string> itemPurchased = new List<string>();
        itemPurchased.Add(shopItem.id);
        itemPurchased.Add(cost.ToString());
        itemPurchased.Add(costType == ItemDataBank.Currency.SoftCurrency ? SoftCurrency.m_name : HardCurrency.m_name);
        // The event payload is the item id, the cost, and the name of the currency charged, in
        // that order.
        ApplicationEventManager.Instance.DispatchEvent(new AppEvent(AppEvent.Type.Shop_ItemPurchased, itemPurchased));
        
        SaveGame();
        
        return (int)( shopItem.Count ) - origQuantity;
    }
    
    public void BuyHat( ItemDataBank.ShopItem shopItem, bool useAlternativePurchase = false )
    {
        // The actual number of charges added after clamping, not the purchase amount, drives the
        // achievement progress below.
        int addedCharges =  BuyItem( shopItem, useAlternativePurchase );
        
        List<string> itemPurchased = new List<string>();
        itemPurchased.Add("Hat");
        itemPurchased.Add(shopItem.id);
        itemPurchased.Add("Charges");
        // Key/value pairs; the value is the item's count after the purchase.
        itemPurchased.Add(shopItem.Count.ToString());
        
        AppEvent.Type purchaseType; 
        // An alternative purchase is reported as a hard-currency hat and a normal one as soft,
        // regardless of the actual cost types.
        purchaseType = (useAlternativePurchase ? AppEvent.Type.Purchasing_HatBoughtHard : AppEvent.Type.Purchasing_HatBoughtSoft);
        ApplicationEventManager.Instance.DispatchEvent(new AppEvent(purchaseType, itemPurchased));
        
        AchievementManager.Instance.UpdateProgress("tin_top", addedCharges);
        Debug.Log("Update tintop progress " + addedCharges);
    }
    
    private void HandleGameCenterManagerplayerFailedToAuthenticate(string error)
    {
        Debug.Log("Unable to authenticate player " + error);
    }
    
    private void HandleGameCenterManagerplayerAuthenticated()
    {
        //photo onLoaded/failed will be reported asynchronously
        //note, will fail cross platform, as this is local only
        GameCenterBinding.loadProfilePhotoForLocalPlayer();
        ApplicationEventManager.Instance.DispatchEvent(new AppEvent(AppEvent.Type.Meta_GCConnected, null));
        GameCenterBinding.getAchievements();
    }

    public void SetCurrentLevel( string levelDataName )
    {
        // An unknown name leaves CurrentLevel unchanged without any error.
        foreach ( LevelData levelData in m_levels )
        {
            if ( levelData.m_name == levelDataName )
            {
                CurrentLevel = levelData;
                return;
            }
        }
    }

    void Update()
    {
        // Accumulated every frame into user data, so the running play time is saved whenever the
        // user data is serialized.
        m_userData.m_runningPlayTime += Time.deltaTime;
    }

    /// <summary>
    /// Returns a new list of the levels whose round type matches, in the same order as m_levels.
    /// </summary>
    public List<LevelData> ListLevelData( ERoundType roundType )
    {
        List<LevelData> resultData = new List<LevelData>();
        foreach ( LevelData levelData in m_levels )
        {
            if ( levelData.m_type == roundType ) 
            {
                resultData.Add( levelData );
            }
        }
        return resultData;
    }

    public LevelData FindLevelData( string levelName )
    {
        foreach ( LevelData levelData in m_levels )
        {
            if ( levelData.m_name == levelName ) 
            {
                return levelData;
            }
        }
        // Logs an error and returns null on a miss. Callers such as GetShowStarCount and
        // UnlockShow use the result without checking it.
        Debug.LogError( "Unable to find level " + levelName );
        return null;
    }

    /// <summary>
    /// Deserializes each store in the same order SaveGame serializes them.
    /// </summary>
    public void LoadGame()
    {
        foreach ( LevelData levelData in m_levels )
        {
            levelData.Deserialize(string.Empty);
        }
        
        foreach ( ShowData showData in m_shows )
        {
            showData.Deserialize(string.Empty);
        }
        
        m_softCurrency.Deserialize(string.Empty);
        m_hardCurrency.Deserialize(string.Empty);
        
        m_userData.Deserialize(string.Empty);
        
        foreach (CharacterSelectionData characterSelection in m_characters)
        {
            characterSelection.Deserialize(string.Empty);
        }

        ItemDataBank.Instance.Deserialize(string.Empty);
        AchievementManager.Instance.Deserialize(string.Empty);
        StatsManager.Instance.Deserialize(string.Empty);
        DialogueManager.Instance.Deserialize(string.Empty);
        PowerupDataBank.Instance.Deserialize(string.Empty);
        
        ItemDataBank.ShopItem scoreMultiplier = ItemDataBank.Instance.FindShopItem(m_itemMultiplier);
        if( scoreMultiplier != null )
        {
            // Raises the score multiplier to at least 1 after loading, so a missing or zero saved
            // count never shrinks scores.
            if( scoreMultiplier.Count < 1.0f)
            {
                scoreMultiplier.Count = 1.0f;
            }
        }

        // The ticker is replaced only when a saved count exists; otherwise the list set up on the
        // component is kept.
        if (PlayerPrefs.HasKey("newsCount"))
        {
            m_ticker.Clear();
            int count = PlayerPrefs.GetInt("newsCount");
            
            for (int i=0; i<count; ++i)
            {
                m_ticker.Add(PlayerPrefs.GetString("news_"+i));
            }
        }
    }

    public void SaveGame()
    {
        foreach ( LevelData levelData in m_levels )
        {
            levelData.Serialize(string.Empty);
        }
        
        foreach ( ShowData showData in m_shows )
        {
            showData.Serialize(string.Empty);
        }
        
        m_softCurrency.Serialize(string.Empty);
        m_hardCurrency.Serialize(string.Empty);
        
        m_userData.Serialize(string.Empty);
        
        foreach (CharacterSelectionData characterSelection in m_characters)
        {
            characterSelection.Serialize(string.Empty);
        }
        
        ItemDataBank.Instance.Serialize(string.Empty);
        AchievementManager.Instance.Serialize(string.Empty);
        StatsManager.Instance.Serialize(string.Empty);
        DialogueManager.Instance.Serialize(string.Empty);
        PowerupDataBank.Instance.Serialize(string.Empty);
        
        // Stored as a count plus one key per entry; LoadGame reads back exactly count entries.
        PlayerPrefs.SetInt("newsCount", m_ticker.Count);
        for (int i=0; i<m_ticker.Count; ++i)
        {
            PlayerPrefs.SetString("news_"+i, m_ticker[i]);
        }

        PlayerPrefs.Save();
    }

    /// <summary>
    /// Resets currencies, user data, shop items, levels and shows in memory, and does not call
    /// SaveGame itself.
    /// </summary>
    public void EraseAllData()
    {
        HardCurrency.m_value = 0.0f;
        SoftCurrency.m_value = 0.0f;
        
        m_userData.EraseAllData();

        ItemDataBank.Instance.EraseAllData();
        ItemDataBank.Instance.FindShopItem(m_itemMultiplier).Count=1.0f;

        foreach ( LevelData levelData in m_levels )
        {
            levelData.EraseAllData();
        }

        foreach ( ShowData showData in m_shows )
        {
            showData.EraseAllData();
        }

        foreach (CharacterSelectionData characterSelection in m_characters)
        {
            // Every character except the one with id char_WhiteFemale is relocked; that one keeps
            // whatever lock state it had.
            if (characterSelection.id != "char_WhiteFemale")
            {
                characterSelection.m_isLocked = true;
            }
        }

        // The first show and its three round levels are left unlocked, so a fresh game has
        // something playable.
        m_shows[0].m_isLocked = false;
		for ( int iRound = 0 ; iRound < 3 ; ++iRound )
		{
			var levelData = FindLevelData( m_shows[0].GetRound( (ERoundType)iRound ).m_levelDataName );
			if ( levelData != null )
			{
				levelData.m_isLocked = m_shows[ 0 ].m_isLocked;
			}
		}
    }
    
    public bool HasCurrentShowNextRound
    {
        get
        {
            // False only when the current level is the show's wipeout zone, the last of its three
            // rounds.
            return CurrentShow.m_wipeoutzoneLevelData.m_levelDataName != CurrentLevel.m_name;
        }
    }
    
    public void SetNextRoundShow()
    {
        // Contestants are trimmed before the level switch, qualifier to knockout and knockout to
        // wipeout zone; any other level is left unchanged.
        if ( CurrentLevel.m_name == CurrentShow.m_qualifierLevelData.m_levelDataName )
        {
            CurrentShow.TrimContestantsForKnockout();
            SetCurrentLevel( CurrentShow.m_knockoutLevelData.m_levelDataName );
        }
        else if ( CurrentLevel.m_name == CurrentShow.m_knockoutLevelData.m_levelDataName )
        {
            CurrentShow.TrimContestantsForWipeout();
            SetCurrentLevel( CurrentShow.m_wipeoutzoneLevelData.m_levelDataName );
        }
    }
    
    /// <summary>
    /// Returns the first show that uses the level as any of its three rounds, or null if none does.
    /// </summary>
    public ShowData GetShowFromRound(LevelData level)
    {
        foreach (ShowData showData in m_shows)
        {
            if (level.m_name == showData.m_qualifierLevelData.m_levelDataName)
            {
                return showData;
            }
            
            if (level.m_name == showData.m_knockoutLevelData.m_levelDataName)
            {
                return showData;
            }
            
            if (level.m_name == showData.m_wipeoutzoneLevelData.m_levelDataName)
            {
                return showData;
            }
        }
        return null;
    }
    
    /// <summary>
    /// Sums the stars of the show's three round levels.
    /// </summary>
    public int GetShowStarCount(ShowData showData)
    {
        int count=0;
        LevelData level = null;
        
        level = FindLevelData(showData.m_qualifierLevelData.m_levelDataName);
        count += level.GetNumStars();
        
        level = FindLevelData(showData.m_knockoutLevelData.m_levelDataName);
        count += level.GetNumStars();
        
        level = FindLevelData(showData.m_wipeoutzoneLevelData.m_levelDataName);
        count += level.GetNumStars();
        
        return count;
    }

    /// <summary>
    /// Only increments the counters, so the caller must zero them first. Levels count only when
    /// they belong to a show whose cost type is not ComingSoon.
    /// </summary>
    public void CountTrophies(ref int bronze, ref int silver, ref int gold, ref int levels, ref int numShows1st, ref int numShowsA, ref int numShowsB, ref int numShows)
    {
        foreach (LevelData level in m_levels)
        {
            // GetShowFromRound runs twice per level; the first call guards against null for the
            // second.
            if ( GetShowFromRound(level) != null && GetShowFromRound(level).CostType != ItemDataBank.Currency.ComingSoon )
            {
                ++levels;
                
                if (level.HasBronzeTrophy)
                {
                    ++bronze;
                }
                if (level.HasSilverTrophy)
                {
                    ++silver;
                }
                if (level.HasGoldTrophy)
                {
                    ++gold;
                }
            }
        }

        // show trophies
        foreach (ShowData showData in m_shows)
        {
            if (showData.CostType != ItemDataBank.Currency.ComingSoon)
            {
                ++numShows;

                if (showData.m_BestPosition == 1)
                {
                    ++numShows1st;
                }
                // The two grade checks overlap: grade 3 or higher increments both the A and the B
                // counters, while grade 2 increments only B.
                if ((int)showData.m_currentShowGrade >= 3)
                {
                    ++numShowsA;
                }
                if ((int)showData.m_currentShowGrade >= 2)
                {
                    ++numShowsB;
                }
            }
        }
    }
    
    /// <summary>
    /// Unlocks the show and its three levels, saves, and then reports how many shows are now
    /// unlocked, with this one included.
    /// </summary>
    public void UnlockShow(ShowData showData)
    {
        showData.m_isLocked = false;
        showData.Count = 1;
        LevelData level = null;
        
        level = FindLevelData(showData.m_qualifierLevelData.m_levelDataName);
        level.m_isLocked = false;
        
        level = FindLevelData(showData.m_knockoutLevelData.m_levelDataName);
        level.m_isLocked = false;
        
        level = FindLevelData(showData.m_wipeoutzoneLevelData.m_levelDataName);
        level.m_isLocked = false;

        SaveGame();
        
        int showsUnlocked = 0;
        foreach (ShowData shData in m_shows) 
        {
            // A show counts as unlocked only when its lock is off and its Count is above 0.
            if (!shData.m_isLocked && shData.Count > 0.0f)
            {
                ++showsUnlocked;
            }
        }
        
        List<string> unlockValues = new List<string>();
        unlockValues.Add("ShowId");
        unlockValues.Add(showData.id);        
        unlockValues.Add("ShowsUnlocked");
        unlockValues.Add(showsUnlocked.ToString());
        ApplicationEventManager.Instance.DispatchEvent(new AppEvent(AppEvent.Type.Show_Unlocked, unlockValues));
    }

    /// <summary>
    /// Unlocks the character and sets its Count to 1 before counting, so the reported total
    /// includes it.
    /// </summary>
    public void UnlockCharacter(CharacterSelectionData csd)
    {
        csd.m_isLocked = false;
        csd.Count = 1;
        
        int charsUnlocked = 0;
        foreach (CharacterSelectionData character in m_characters) 
        {
            if (!character.m_isLocked && character.Count > 0.0f)
            {
                ++charsUnlocked;
            }
        }
        
        SaveGame();

        List<string> unlockCharacter = new List<string>();
        unlockCharacter.Add("ContestantId");
        unlockCharacter.Add(csd.id);
        unlockCharacter.Add("CharactersUnlocked");
        unlockCharacter.Add(charsUnlocked.ToString());
        ApplicationEventManager.Instance.DispatchEvent(new AppEvent(AppEvent.Type.Char_Unlocked, unlockCharacter));
    }

    /// <summary>
    /// Unlocks each locked show of the given season. Every UnlockShow call saves and dispatches its
    /// own event before the final save.
    /// </summary>
    public void UnlockSeason(int season)
    {
        foreach (ShowData show in m_shows)
        {
            if (show.m_isLocked && show.m_season == season)
            {
                show.Count = 1;
                UnlockShow(show);
            }
        }
        SaveGame();
    }

    public bool             m_hasPlayedShowThisSession;
    
    public void PhotoLoaded(string path)
    {
        // Forwards the photo path by method name to LoadPhoto on this object.
        SendMessage("LoadPhoto", path);
    }
    
    public void PhotoFailed(string error)
    {
    }

    /// <summary>
    /// Loads a profile photo file and copies it into either the local player's portrait or the
    /// matching contestant's portrait.
    /// </summary>
    IEnumerator LoadPhoto(string path)
    {
        int lastSlash = path.LastIndexOf("/");
        int lastDot = path.LastIndexOf(".");
        
        // The player id is the file name without its extension: for "/a/b/G12.png", the text
        // between the last slash and the last dot gives "G12".
        string photoPlayerId = path.Substring(lastSlash+1, lastDot-lastSlash-1);
        
        WWW www = new WWW ("file://" + path);
        
        yield return www;
        
        // assign texture
        if ( www.error == null )
        {
            Debug.Log ("Loaded texture: " + www.url + " (" + www.bytes.Length + " bytes)");
            
            if (photoPlayerId == GameCenterBinding.playerIdentifier())
            {
                if (m_localPlayerPortrait == null)
                {
                    // A small placeholder texture is created once; LoadImageIntoTexture resizes it
                    // to the image's size.
                    m_localPlayerPortrait = new Texture2D(4, 4);
                }
                www.LoadImageIntoTexture(m_localPlayerPortrait);
            }
            else if (CurrentShow != null)
            {
                // Only contestants in the current show are searched, and the first matching player
                // id receives the image.
                foreach (ContestantShowData contestant in CurrentShow.GeneratedContestants)
                {
                    if (contestant.m_gcPlayerId == photoPlayerId)
                    {
                        www.LoadImageIntoTexture(contestant.m_gcPortrait as Texture2D);
                        break;
                    }
                }
            }
        }
        else
        {
            Debug.Log ("Failed to load: " + www.url + " (" + www.error + ")");
        }
    }

    public void UnloadLevelResources()
    {
        foreach (LevelData data in m_levels)
        {
            data.UnloadResources();
        }
    }

    public void UnloadShowResources()
    {
        foreach (ShowData data in m_shows)
        {
            data.UnloadResources();
        }
    }

    public void UnloadCharacterResources()
    {
        foreach (CharacterSelectionData data in m_characters)
        {
            data.UnloadResources();
        }
    }

    public Color NextColour
    {
        get
        {
            // Returns the colour at the index and then advances the index. Call InitColours before
            // handing out colours to a new set of contestants.
            return m_ContestantColours[m_iColour++];
        }
    }

    public void InitColours()
    {
        m_iColour = 0;
    }

	public void RefreshPortraitSelection()
	{
		// Starts a new random character selection over indices 0 to Count - 1, then refills both
		// first-name pools with every index.
		m_characterSelection.Init(0, m_characters.Count - 1);
		
		m_availMaleNames.Clear();
		m_availFemaleNames.Clear();
		
		for (int i = 0; i < m_MaleFirstNames.Length; i++)
		{
			m_availMaleNames.Add(i);
		}

		for (int i = 0; i < m_FemaleFirstNames.Length; i++)
		{
			m_availFemaleNames.Add(i);
		}
	}
	
	
	public string RandomMaleName
	{
		get
		{
			// Picks a dev name with probability m_DevNameChance when any dev names exist.
			// Otherwise it draws without repeats from the remaining pool, which
			// RefreshPortraitSelection refills.
			var useDevName = m_MaleDevNames.Length > 0 && UnityEngine.Random.value < m_DevNameChance;
			
			// Returns a fixed placeholder name when the pool is empty or there are no surnames.
			if ( ( !useDevName && m_availMaleNames.Count == 0 ) || m_Surnames.Length == 0 )
			{
				return "John Smith";
			}
			
			if ( useDevName )
			{
				return m_MaleDevNames[ UnityEngine.Random.Range( 0, m_MaleDevNames.Length ) ] ;
			}

			// Random.Range with int bounds excludes the upper bound, so iRand always indexes the
			// pool. Removing it means the name is not handed out again until the next refresh.
			int iRand = UnityEngine.Random.Range( 0, m_availMaleNames.Count );			
			string name = m_MaleFirstNames[ m_availMaleNames[ iRand ] ];
			m_availMaleNames.RemoveAt( iRand );
			return name;
		}
	}
	
	
	public CharacterSelectionData RandomCharacter
	{
		get
		{
			// Starts a fresh round of picks once every value has been used, so the picks repeat
			// only across rounds.
			if ( m_characterSelection.IsExhausted )
			{
				m_characterSelection.Reset();
			}
			
			return m_characters[ m_characterSelection.PickValue() ];
		}
	}
	
	
	public string RandomFemaleName
	{
		get
		{
			// Works the same way as RandomMaleName, using the female name lists.
			var useDevName = m_FemaleDevNames.Length > 0 && UnityEngine.Random.value < m_DevNameChance;
			
			if ( ( !useDevName && m_availFemaleNames.Count == 0 ) || m_Surnames.Length == 0 )
			{
				return "Joan Smith";
			}
			
			if ( useDevName )
			{
				return m_FemaleDevNames[ UnityEngine.Random.Range( 0, m_FemaleDevNames.Length ) ] ;
			}
			
			int iRand = UnityEngine.Random.Range( 0, m_availFemaleNames.Count );
			string name = m_FemaleFirstNames[ m_availFemaleNames[ iRand ] ];
			m_availFemaleNames.RemoveAt( iRand );
			return name;
		}
	}
	
	public int GetContestantCutoff( ERoundType type )
	{
		switch ( type )
		{
		case ERoundType.Qualifiers: 	return m_QualifierCutoffContestants;
		case ERoundType.Knockout: 		return m_EliminatorCutoffContestants;
		// A wipeout zone always cuts to one contestant; any round type not listed, such as the
		// tutorial, returns 0.
		case ERoundType.WipeoutZone: 	return 1;
		}
		
		return 0;
	}
	
	public CharacterSelectionData CurrentCharacter
	{
		get
		{
			return m_currentCharacter;
		}
		set
		{
			// A non-null character is written to user data and serialized at once, so it becomes
			// Awake's starting character on the next launch. Null is stored here but not saved.
			m_currentCharacter = value;
			if ( m_currentCharacter != null )
			{
				m_userData.LastCharacter = m_currentCharacter.id;
				m_userData.Serialize(string.Empty);
			}
		}
	}
    
    public List<ShowData> ShowDataList
    {
        get { return m_shows; }
    }
    
    public List<LevelData> LevelDataList
    {
        get { return m_levels; }
    }
    
    public bool IsShowFinished(string showId)
    {
        foreach (ShowData showData in m_shows)
        {
            // True if any show with the given id has finished.
            if (showData.id == showId && showData.HasFinished)
            {
                return true;
            }
        }
        return false;
    }
    
    public LevelData CurrentLevel { get; set; }
    
    public ShowData CurrentShow { get; set; }
    
    public ShowData CurrentShowPAR { get; set; }
    
    public ERoundType CurrentRoundType { get; set; }
    
    public bool IsTutorial
    {
        get  { return CurrentRoundType == ERoundType.Tutorial; }
    }

    public bool HasWipedOutThisShow { get; set; }

    public GameObject CreateCharacter()
    {        
        // Assumes a current character is set, and returns null when it has no prefab.
        if ( CurrentCharacter.Prefab == null ) return null;
        
        return Instantiate( CurrentCharacter.Prefab ) as GameObject;
    }
    
    [SerializeField]
    public bool ShowFrameCounter{ get { return false; } }

    public bool FromTutorial { get; set; }
    
    public void AddMoreGames(string gameName, string description, string url, string icon)
    {
        MoreGamesData mgd;
        mgd = new MoreGamesData();
        mgd.name = gameName;
        mgd.descr = description;
        mgd.url = url;
        mgd.icon = icon;
        m_moreGames.Add(mgd);
    }
    
    public List<MoreGamesData> MoreGames
    {
        get { return m_moreGames; }
    }
    
    //=========================================
    //=========== Notifications ===============
    //=========================================

    private void ScheduleNotification(string LocMessage, DateTime WhenToNotify, string NotifyTag)
    {
    }

    private void CancelNotification(string NotifyTag)
    {
    }
    
    
    // nagging reminder
    private const string kNagReminderTag = "NagReminder";
    public void ScheduleRetentionNotification(int nDaysFromNow)
    {
        // Uses local time, nDaysFromNow days ahead.
        DateTime WhenToNotify = System.DateTime.Now.AddDays(nDaysFromNow);
        string[] msgs = new string[] { "RETENTION_NOTIFICATION_MESSAGE_1", "RETENTION_NOTIFICATION_MESSAGE_2", "RETENTION_NOTIFICATION_MESSAGE_3", "RETENTION_NOTIFICATION_MESSAGE_4", "RETENTION_NOTIFICATION_MESSAGE_5", "RETENTION_NOTIFICATION_MESSAGE_6" };
        // Random.Range excludes the upper bound, so each of the six message keys can be chosen.
        string chosen = msgs[UnityEngine.Random.Range(0, msgs.Length)];
        ScheduleNotification(chosen, WhenToNotify, kNagReminderTag);
    }
    
    void OnApplicationFocus(bool focus)
    {
        // Collects garbage whenever the app loses focus.
        if (!focus)
        {
            System.GC.Collect();
        }
    }
    void OnApplicationPause(bool paused)
    {
        // Pausing schedules a reminder five days out and collects garbage; resuming clears the app
        // badge count.
        if (paused)
        {
            ScheduleRetentionNotification(5);
            System.GC.Collect();

        }
        else
        {
            // clear badge
            EtceteraBinding.setBadgeCount(0);
        }
    }

    private const string kGiftTag = "DailyGift";
    public void ScheduleNextGiftNotification()
    {
        // The gift reminder is set one day ahead with a randomly chosen message key, under the tag
        // that CancelGiftNotification uses.
        DateTime WhenToNotify = System.DateTime.Now.AddDays(1);
        string[] msgs = new string[] { "DAILY_GIFT_NOTIFICATION_MESSAGE_1", "DAILY_GIFT_NOTIFICATION_MESSAGE_2", "DAILY_GIFT_NOTIFICATION_MESSAGE_3", "DAILY_GIFT_NOTIFICATION_MESSAGE_4", "DAILY_GIFT_NOTIFICATION_MESSAGE_5", "DAILY_GIFT_NOTIFICATION_MESSAGE_6" };
        string chosen = msgs[UnityEngine.Random.Range(0, msgs.Length)];
        ScheduleNotification(chosen, WhenToNotify, kGiftTag);
    }
    
    public void CancelGiftNotification()
    {
        CancelNotification(kGiftTag);
    }
}
