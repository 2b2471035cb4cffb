/*
 * Holds one show's saved progress and builds the rival field for its three rounds.
 * GenerateContestants creates random contestants from the time ratios and then either requests
 * leaderboard scores or calls ScoresFailed at once. ScoresLoaded swaps some rivals for real
 * leaderboard players. Either path shuffles round times, sorts by show time and clears
 * m_waitingForGameCenter. During play, GetPlayerRankForRound and the Trim methods sort the shared
 * m_generatedContestants array in place and cut it to five and then two. UpdateRoundTime collects
 * the player's round times, and after the wipeout zone it totals them, keeps the best and reports
 * the score.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Random = UnityEngine.Random;

[Serializable]
public class ShowData : ItemDataBank.ShopItem
{

	/// <summary>
	/// The numeric order D &lt; C &lt; B &lt; A matters, because GenerateContestants raises
	/// m_winThisShowGrade by incrementing it, capped at A.
	/// </summary>
	public enum Grade { D=0, C=1, B=2, A=3 }

	/// <summary>
	/// The three rounds of the show; the totals below sum these in qualifier, knockout,
	/// wipeout-zone order.
	/// </summary>
	public ShowRoundData m_qualifierLevelData;
	public ShowRoundData m_knockoutLevelData;
	public ShowRoundData m_wipeoutzoneLevelData;

	public int m_season = 1;

	public string BuyIconPath;
	private Texture m_BuyIcon;
	private Material m_BuyIconMaterial;
	
	/// <summary>
	/// Set while a leaderboard request is pending; ScoresLoaded and ScoresFailed both clear it, so
	/// contestants are final only once it is false.
	/// </summary>
	internal bool m_waitingForGameCenter;	

	public string m_textId	{ get { return NameLoc; } }
	
	
	public Texture BuyIcon
	{
		get
		{
			// Loads on first access only. If the asset at the path is not a Texture, the cache
			// stays null and the load is tried again on each access.
			if(m_BuyIcon == null && BuyIconPath != string.Empty)
			{
				m_BuyIcon = Resources.Load(BuyIconPath) as Texture;
			}
			return m_BuyIcon;
		}
	}
	public Material BuyIconMaterial
	{
		get
		{
			if(m_BuyIconMaterial == null && BuyIconPath != string.Empty)
			{
				// Loaded from the same path as BuyIcon but cached separately, so one path can
				// supply either asset type.
				m_BuyIconMaterial = Resources.Load(BuyIconPath) as Material;
			}
			return m_BuyIconMaterial;
		}
	}	
	
	private float m_bestShowTime;
	public float BestShowTime { get { return m_bestShowTime; } }
	private int m_bestShowTimeCharacterID;
	private int m_bestShowTimeOutfitID;
	
	internal float m_lastShowTime;
	internal Grade m_currentShowGrade;
	
	public bool m_isLocked;
	
	public bool m_isPlayed;

	public void OnTimeSet(float time, CharacterSelectionData character)
	{
		// Zero means no time yet, so the first time always sticks and later ones only when lower:
		// best 95.2, new 93.1 replaces it; new 97.0 is ignored. The IDs fall back to 0 when there
		// is no character or outfit.
		if(m_bestShowTime == 0 || time < m_bestShowTime)
		{
			m_bestShowTime = time;
			m_bestShowTimeCharacterID = character != null ? character.m_uniqueID : 0;
			m_bestShowTimeOutfitID = character != null && character.CurrentOutfit != null ? character.CurrentOutfit.m_uniqueID : 0;
		}
	}
	
	public int BestShowTimeCharacterID { get { return m_bestShowTimeCharacterID; } }
	public int BestShowTimeOutfitID { get { return m_bestShowTimeOutfitID; } }
	
	public string m_leaderboardId;
	
	/// <summary>
	/// One entry per generated contestant; each ratio scales a round's challenge time. Later code
	/// indexes [5] and Random.Range(5, n), so it needs at least six entries.
	/// </summary>
	public float[] m_desiredContestantTimeRatios;
	
	public PrizeRange FirstPrize;
	public PrizeRange SecondPrize;
	public PrizeRange ThirdPrize;
	
	internal int m_timesPlayed;
	internal int m_lastPosition;
	internal Grade m_winThisShowGrade;
	
	/// <summary>
	/// Prize amounts for the grade current when GenerateContestants ran; Prize returns them by
	/// finishing place.
	/// </summary>
	internal int m_FirstPrize;
	internal int m_SecondPrize;
	internal int m_ThirdPrize;
	
	internal int m_BestPosition;
	
	internal FriendData m_fastestFriend;
	internal FriendData m_closestFasterFriend;
	
	public int Prize(int pos)
	{
		m_lastPosition = pos;
		// Any position is stored when none is recorded yet; after that only a podium place better
		// than the best replaces it. Best 0 then 5 gives 5, then 2 gives 2, then 6 leaves 2.
		if( m_BestPosition == 0 || (pos >= 1 && pos <= 3 && pos < m_BestPosition ))
		{
			m_BestPosition = pos;
		}
		switch(pos)
		{
		case 1:
			return m_FirstPrize;
		case 2:
			return m_SecondPrize;
		case 3:
			return m_ThirdPrize;
		default:
			return 0;
		}
	}
	
	public bool HasFinished
	{
		// A stored best show time above zero marks the show as completed at least once.
		get { return BestShowTime > 0; }
	}
	
	public float SlowestTime
	{
		// Fastest and slowest totals bound the range that DistributeRoundTimes maps a show time
		// into.
		get { return m_qualifierLevelData.m_slowestTime + m_knockoutLevelData.m_slowestTime + m_wipeoutzoneLevelData.m_slowestTime; }
	}
	
	public float FastestTime
	{
		get { return m_qualifierLevelData.m_fastestTime + m_knockoutLevelData.m_fastestTime + m_wipeoutzoneLevelData.m_fastestTime; }
	}
	
	public float BestTotalTime
	{
		get { return m_qualifierLevelData.BestTime + m_knockoutLevelData.BestTime + m_wipeoutzoneLevelData.BestTime; }
	}
	
	public float LastTotalTime
	{
		get { return m_qualifierLevelData.LastTime + m_knockoutLevelData.LastTime + m_wipeoutzoneLevelData.LastTime; }
	}
	
	public void EraseAllData()
	{
		m_isLocked = true;
		m_isPlayed = false;
		
		m_bestShowTime = 0;
		m_timesPlayed = 0;
		m_lastPosition = 0;
		m_BestPosition = 0;
		m_qualifierLevelData.EraseAllData();
		m_knockoutLevelData.EraseAllData();
		m_wipeoutzoneLevelData.EraseAllData();
		
	}
	
	/// <summary>
	/// Booleans are stored as 0/1 ints. Each round is given rootKey plus a dot as its key prefix.
	/// </summary>
	protected override void OnSerialize(string rootKey)
	{
		PlayerPrefs.SetInt(rootKey + "locked", Convert.ToInt32(m_isLocked));
		PlayerPrefs.SetInt(rootKey + "played", Convert.ToInt32(m_isPlayed));
		PlayerPrefs.SetFloat(rootKey + "bestTime", m_bestShowTime);
		PlayerPrefs.SetInt(rootKey + "grade", (int)m_currentShowGrade);
		PlayerPrefs.SetInt(rootKey + "timesPlayed", m_timesPlayed);
		PlayerPrefs.SetInt(rootKey + "lastPosition", m_lastPosition);
		PlayerPrefs.SetInt(rootKey + "BestPosition", m_BestPosition);

		PlayerPrefs.SetInt(rootKey + "bestShowTimeCharacter", m_bestShowTimeCharacterID);
		PlayerPrefs.SetInt(rootKey + "bestShowTimeOutfit", m_bestShowTimeOutfitID);
		
		m_qualifierLevelData.Serialize(rootKey + ".");
		m_knockoutLevelData.Serialize(rootKey + ".");
		m_wipeoutzoneLevelData.Serialize(rootKey + ".");
	}
	
	protected override void OnDeserialize(string rootKey)
	{
		// Each value is read only when its key exists, so a missing key keeps the field's current
		// value.
		string key = rootKey + "locked";
		if(PlayerPrefs.HasKey(key))
		{
			m_isLocked = Convert.ToBoolean(PlayerPrefs.GetInt(key));
		}
		
		key = rootKey + "played";
		if(PlayerPrefs.HasKey(key))
		{
			m_isPlayed = Convert.ToBoolean(PlayerPrefs.GetInt(key));
		}
		
		key = rootKey + "bestTime";
		if(PlayerPrefs.HasKey(key))
		{
			m_bestShowTime = PlayerPrefs.GetFloat(key);			
		}
		
		key = rootKey + "grade";
		if(PlayerPrefs.HasKey(key))
		{
			m_currentShowGrade = (Grade)PlayerPrefs.GetInt(key);
		}
		
		key = rootKey + "timesPlayed";
		if(PlayerPrefs.HasKey(key))
		{
			m_timesPlayed = PlayerPrefs.GetInt(key);
		}

		key = rootKey + "lastPosition";
		if(PlayerPrefs.HasKey(key))
		{
			m_lastPosition = PlayerPrefs.GetInt(key);
		}

		key = rootKey + "BestPosition";
		if(PlayerPrefs.HasKey(key))
		{
			m_BestPosition = PlayerPrefs.GetInt(key);
		}

		key = rootKey + "bestShowTimeCharacter";
		if(PlayerPrefs.HasKey(key))
		{
			m_bestShowTimeCharacterID = PlayerPrefs.GetInt(key);			
		}
		
		key = rootKey + "bestShowTimeOutfit";
		if(PlayerPrefs.HasKey(key))
		{
			m_bestShowTimeOutfitID = PlayerPrefs.GetInt(key);			
		}
		
		m_qualifierLevelData.Deserialize(rootKey + ".");
		m_knockoutLevelData.Deserialize(rootKey + ".");
		m_wipeoutzoneLevelData.Deserialize(rootKey + ".");
	}
	
	protected override void OnUnloadingResources()
	{
		// Releases only the cached texture; the material cache is left as it is.
		if(m_BuyIcon != null)
		{
			Resources.UnloadAsset(m_BuyIcon);
		}
	}
	
	
	/// <summary>
	/// One value per ratio, basis × ratio rounded to two decimals; basis 30 and ratio 1.137 give
	/// 34.11.
	/// </summary>
	float[] GenerateSpread(float basis)
	{
		float[] vals = new float[m_desiredContestantTimeRatios.Length];
		for(int i = 0; i < m_desiredContestantTimeRatios.Length; i++)
		{	
			vals[i] = basis*m_desiredContestantTimeRatios[i];
			vals[i] = Mathf.Round(vals[i]*100)/100; // round to 2dp
		}
		return vals;
	}
	
	/// <summary>
	/// Splits c.m_showTime into three round times. At or above FastestTime, the first two rounds
	/// each get their fastest time plus their TimeRange share of the excess. Example: norm 40,
	/// qualifier range 10, knockout range 15, fastest times 20 and 30, show time 110 give dist 20,
	/// qualifier 25, knockout 37.5, wipeout 47.5. Below FastestTime, the fastest round times are
	/// scaled by showTime/FastestTime.
	/// </summary>
	void DistributeRoundTimes(ContestantShowData c, int forceRound = -1, float forceTime = 0)
	{
		float dist = c.m_showTime - FastestTime;
		float norm = SlowestTime - FastestTime;
		float qualScale = (m_qualifierLevelData.TimeRange)/norm;
		float knockScale = (m_knockoutLevelData.TimeRange)/norm;
		if(dist < 0)
		{
			c.m_qualifierTime = (c.m_showTime * m_qualifierLevelData.m_fastestTime) / FastestTime;
			c.m_knockoutTime = (c.m_showTime * m_knockoutLevelData.m_fastestTime) / FastestTime;
		}
		else
		{
			c.m_qualifierTime = m_qualifierLevelData.m_fastestTime + qualScale*dist;
			c.m_knockoutTime = m_knockoutLevelData.m_fastestTime + knockScale*dist;
		} 
		
		// The wipeout zone takes the remainder, so the three rounds add up to the show time.
		c.m_wipeoutzoneTime = c.m_showTime - c.m_qualifierTime - c.m_knockoutTime;
		
		c.m_showTime = Mathf.Round(c.m_showTime*100)/100;
		c.m_qualifierTime = Mathf.Round(c.m_qualifierTime*100)/100;
		c.m_knockoutTime = Mathf.Round(c.m_knockoutTime*100)/100;
		// Recomputed after rounding so the rounded round times still sum exactly to the rounded
		// show time.
		c.m_wipeoutzoneTime = c.m_showTime - c.m_qualifierTime - c.m_knockoutTime;
		
	}
	
	
	/// <summary>
	/// Null until GenerateContestants runs. Sorting and trimming replace or reorder it, so indexes
	/// mean different contestants at different stages.
	/// </summary>
	private ContestantShowData[] m_generatedContestants;
	public ContestantShowData[] GeneratedContestants { get { return m_generatedContestants; } }
	
	void SwapRoundTime(ContestantShowData a, ContestantShowData b, int round)
	{
		// Contestants taken from the leaderboard keep their reported times; only generated ones
		// trade round times.
		if(!string.IsNullOrEmpty(a.m_gcPlayerId) || !string.IsNullOrEmpty(b.m_gcPlayerId) )
		{
			return;
		}
		// Round 0 is the qualifier, 1 the knockout, and any other value the wipeout zone. Totals
		// are recomputed afterwards, so a swap can change the show-time order.
		if(round == 0)
		{
			float temp = a.m_qualifierTime;
			a.m_qualifierTime = b.m_qualifierTime;
			b.m_qualifierTime = temp;
		}
		else if(round == 1)
		{
			float temp = a.m_knockoutTime;
			a.m_knockoutTime = b.m_knockoutTime;
			b.m_knockoutTime = temp;
		}
		else
		{
			float temp = a.m_wipeoutzoneTime;
			a.m_wipeoutzoneTime = b.m_wipeoutzoneTime;
			b.m_wipeoutzoneTime = temp;
		}
		a.m_showTime = a.m_qualifierTime + a.m_knockoutTime + a.m_wipeoutzoneTime;
		b.m_showTime = b.m_qualifierTime + b.m_knockoutTime + b.m_wipeoutzoneTime;
	}
	
	/// <summary>
	/// Nine swap passes, each kept inside one index band: 5..n-1, 2..4 and 0..1 (the upper bound of
	/// Random.Range is exclusive for ints). Contestants stay roughly in their tier while single
	/// round results vary. Callers re-sort after this.
	/// </summary>
	void ShuffleRoundTimes()
	{
		int n = m_generatedContestants.Length;
		for(int j = 0; j < 3; j++)
		{
			for(int i = 0; i < 3; i++)
			{
				SwapRoundTime(m_generatedContestants[Random.Range(5, n)], m_generatedContestants[Random.Range(5, n)], i);
				SwapRoundTime(m_generatedContestants[Random.Range(2, 5)], m_generatedContestants[Random.Range(2, 5)], i);
				SwapRoundTime(m_generatedContestants[Random.Range(0, 2)], m_generatedContestants[Random.Range(0, 2)], i);
			}
		}
	}
	
	public void GenerateContestants()
	{
		m_generatedContestants = new ContestantShowData[m_desiredContestantTimeRatios.Length];
		float qualifierLevelTime = m_qualifierLevelData.ChallengeTime();
		float knockoutLevelTime = m_knockoutLevelData.ChallengeTime();
		float wipeoutzoneLevelTime = m_wipeoutzoneLevelData.ChallengeTime(m_currentShowGrade);
		float[] qualifier = GenerateSpread(qualifierLevelTime);
		float[] knockout = GenerateSpread(knockoutLevelTime);
		float[] wipeout = GenerateSpread(wipeoutzoneLevelTime);
		// The first contestant's wipeout-zone time is set to the grade's minimum rather than its
		// ratio value.
		wipeout[0] = m_wipeoutzoneLevelData.ChallengeTimeMin(m_currentShowGrade);
		
		// Set to true here, so the next branch raises the grade for a win whenever it is below A.
		bool canGetInvite = true;
		m_winThisShowGrade = m_currentShowGrade;
		
		if(canGetInvite && m_winThisShowGrade < Grade.A)
		{
			m_winThisShowGrade++;
		}
		
		m_FirstPrize = FirstPrize.GetForGrade(m_currentShowGrade);
		m_SecondPrize = SecondPrize.GetForGrade(m_currentShowGrade);
		m_ThirdPrize = ThirdPrize.GetForGrade(m_currentShowGrade);
		
		GameManager gm = GameManager.Instance;
		// Both are called before the loop below draws NextColour and RandomCharacter.
		gm.InitColours();
		gm.RefreshPortraitSelection();
		// generate completely random contestants
		for(int i = 0; i< m_generatedContestants.Length;i++)
		{
			m_generatedContestants[i] = new ContestantShowData();
			m_generatedContestants[i].m_male = Random.value > 0.5f;
			m_generatedContestants[i].m_name = m_generatedContestants[i].m_male ? gm.RandomMaleName : gm.RandomFemaleName;
			// Contestant i takes index i from all three spreads, so one ratio sets all of its
			// round times.
			m_generatedContestants[i].m_qualifierTime = qualifier[i];
			m_generatedContestants[i].m_knockoutTime = knockout[i];
			m_generatedContestants[i].m_wipeoutzoneTime = wipeout[i];
			m_generatedContestants[i].m_showTime = qualifier[i] + knockout[i] + wipeout[i];
			m_generatedContestants[i].m_colour = gm.NextColour;
			m_generatedContestants[i].Character = gm.RandomCharacter;
		}
		// Both handlers are subscribed before the request and unsubscribe themselves. Without a
		// leaderboard ID or an authenticated player, ScoresFailed runs synchronously, which gives
		// the same shuffle and sort.
		if(m_leaderboardId != null && m_leaderboardId != string.Empty && GameCenterBinding.isPlayerAuthenticated())
		{
			m_waitingForGameCenter = true;
			GameCenterManager.scoresLoaded += ScoresLoaded;						
			GameCenterManager.retrieveScoresFailed += ScoresFailed;
			GameCenterBinding.retrieveScores(true, GameCenterLeaderboardTimeScope.AllTime, 1, 100, m_leaderboardId);
		}
		else
		{
			ScoresFailed(null);
		}
		
	}
	
	void TrimContestants(int newCount)
	{
		// Keeps the first newCount entries, so callers sort first; does nothing when the array is
		// already that size or smaller.
		if(newCount < m_generatedContestants.Length)
		{
			ContestantShowData[] forRound = new ContestantShowData[newCount];
			for(int i = 0; i < newCount; i++)
			{
				forRound[i] = m_generatedContestants[i];
			}
			m_generatedContestants = forRound;
		}		
	}
	
	public void TrimContestantsForKnockout()
	{
		// The five best qualifier times go on to the knockout.
		Array.Sort(m_generatedContestants, SortQualifier);
		TrimContestants(5);
	}
	
	public void TrimContestantsForWipeout()
	{
		// The two best knockout times go on to the wipeout zone.
		Array.Sort(m_generatedContestants, SortKnockout);
		TrimContestants(2);
	}
	
	/// <summary>
	/// Score values are hundredths of a second, so min 45 and max 55 accept values 4500 to 5499.
	/// </summary>
	void ReplaceGenerated(int pos, List<GameCenterScore> scores, float min, float max, bool useFastest)
	{
		
		List<GameCenterScore> subset = new List<GameCenterScore>();
		foreach(GameCenterScore score in scores)
		{
			if(score.value >= 100*min && score.value < 100*max)
			{
				subset.Add(score);
			}
		}
		// With useFastest, every score ahead of the first match is removed from the shared list,
		// and only that first match is kept. Later calls cannot use the skipped scores.
		if(useFastest && subset.Count > 0)
		{
			while(scores[0] != subset[0])
			{
				scores.RemoveAt(0);
			}
			subset.RemoveRange(1, subset.Count-1);
		}
		if(subset.Count > 0)
		{
			GameCenterScore chosen = subset[Random.Range(0, subset.Count)];
			m_generatedContestants[pos].m_name = chosen.alias;
			m_generatedContestants[pos].m_gcPlayerId = chosen.playerId;
			m_generatedContestants[pos].m_showTime = chosen.value/100f;
			// Round times are derived from the leaderboard total, since only the total is
			// reported.
			DistributeRoundTimes(m_generatedContestants[pos]);
			int cid;
			int qhid;
			int khid;
			int whid;
			int oid;
			
			UnpackScoreContext(chosen.context, out cid, out qhid,out khid,out whid,out oid);
			CharacterSelectionData ch = GameManager.Instance.GetCharacter(cid);
			// A character ID that is unknown, or 0 from an unreadable context, falls back to the
			// anonymous character.
			if(ch == null)
			{ 
				ch = GameManager.Instance.GetAnonCharacter();
			}
			m_generatedContestants[pos].Character = ch;
			m_generatedContestants[pos].m_qualifierHatID = qhid;
			m_generatedContestants[pos].m_knockoutHatID = khid;
			m_generatedContestants[pos].m_wipeoutHatID = whid;
			// Removed so the same player is not placed twice.
			scores.Remove(chosen);
		}		
	}
	
	
	/// <summary>
	/// Converts a leaderboard score into FriendData, with the time in seconds and the IDs unpacked
	/// from its context.
	/// </summary>
	FriendData CreateFriendData(GameCenterScore score)
	{
		FriendData newFriend = new FriendData();
		newFriend.m_playerGCID = score.playerId;
		newFriend.m_playerName = score.alias;
		newFriend.m_bestShowTime = score.value/100f;
		UnpackScoreContext(score.context, out newFriend.m_characterID, out newFriend.m_qualifierHatID, out newFriend.m_knockoutHatID,out newFriend.m_wipeoutHatID,out newFriend.m_outfitID );
		return newFriend;
	}
	
	public void ScoresLoaded(List<GameCenterScore> scores)
	{			
		GameCenterManager.scoresLoaded -= ScoresLoaded;						
		GameCenterManager.retrieveScoresFailed -= ScoresFailed;		
		
		string playerId = GameCenterBinding.playerIdentifier();
		// Drops the local player's own entry (the first match only) so the player never faces
		// themselves.
		for(int i = 0; i < scores.Count; i++)
		{
			if(scores[i].playerId == playerId)
			{
				scores.RemoveAt(i);
				break;
			}
		}
		
		
		m_fastestFriend = null;
		m_closestFasterFriend = null;
		
		if(scores.Count > 0)
		{			
			// The first remaining score becomes the fastest friend, taken before ReplaceGenerated
			// shortens the list.
			m_fastestFriend = CreateFriendData(scores[0]);
			// Captured before the replacements, because replacing index 5 would change this time.
			float worst = m_generatedContestants[5].m_showTime;
			
			for(int j = 0; j < 6; j++)
			{			
				// The first six contestants are swapped for real players within ±10% of their
				// generated show time.
				ReplaceGenerated(j, scores, m_generatedContestants[j].m_showTime*0.9f, m_generatedContestants[j].m_showTime*1.1f, true);
			}		
			for(int j = 6; j < m_generatedContestants.Length; j++)
			{			
				// The rest take real scores at or above the captured sixth-place time.
				ReplaceGenerated(j, scores, worst, 999999f, true);
			}
			Array.Sort(m_generatedContestants, SortShowTime);
		}
		// Shuffling after the sort keeps the bands tied to show-time rank; the second sort
		// restores the order.
		ShuffleRoundTimes();
		Array.Sort(m_generatedContestants, SortShowTime);
		m_waitingForGameCenter = false;
	}
	
	public void ScoresFailed(string msg)
	{
		GameCenterManager.scoresLoaded -= ScoresLoaded;						
		GameCenterManager.retrieveScoresFailed -= ScoresFailed;		
		ShuffleRoundTimes();
		Array.Sort(m_generatedContestants, SortShowTime);		
		m_waitingForGameCenter = false;
	}
	
	static int SortQualifier(ContestantShowData a, ContestantShowData b)
	{
		return a.m_qualifierTime.CompareTo(b.m_qualifierTime);
	}
	
	static int SortKnockout(ContestantShowData a, ContestantShowData b)
	{
		return a.m_knockoutTime.CompareTo(b.m_knockoutTime);
	}
	
	static int SortWipeout(ContestantShowData a, ContestantShowData b)
	{
		return a.m_wipeoutzoneTime.CompareTo(b.m_wipeoutzoneTime);
	}
	
	static int SortShowTime(ContestantShowData a, ContestantShowData b)
	{
		return a.m_showTime.CompareTo(b.m_showTime);
	}
	
	public int GetPlayerRankForRound(float playerTime, ERoundType type, ref bool isQualified)
	{
		float timeForRank = 0;
		return GetPlayerRankForRound(playerTime, type, ref isQualified, ref timeForRank);
	}
	
	/// <summary>
	/// Sorts the shared array as a side effect. The rank is the index of the first rival slower
	/// than the player, plus one. Example: qualifier times 40, 42, 45, 47 and player 46 give rank
	/// 4, which qualifies because the top six advance. A time below float.Epsilon counts as no time
	/// and returns the last place for that round.
	/// </summary>
	public int GetPlayerRankForRound(float playerTime, ERoundType type, ref bool isQualified, ref float targetTime)
	{
		isQualified = false;
		int pos = 0;
		switch(type)
		{
		case ERoundType.Qualifiers: // need qualfierTime to survive
			
			Array.Sort(m_generatedContestants, SortQualifier);
			// The target is the time needed to finish sixth.
			targetTime = m_generatedContestants[5].m_qualifierTime;
			if(playerTime < float.Epsilon)
			{
				return 12;
			}				
			for(int i = 0; i < m_generatedContestants.Length; i++)
			{
				if(playerTime < m_generatedContestants[i].m_qualifierTime)
				{
					pos = i+1;
					isQualified = pos <= 6;
					return pos; 
				}
			}
			return m_generatedContestants.Length+1; // came last !
		case ERoundType.Knockout: // need KnockoutTime to survive
				
			Array.Sort(m_generatedContestants, SortKnockout);
			targetTime = m_generatedContestants[2].m_knockoutTime;
			
			if(playerTime < float.Epsilon)
			{
				return 6;
			}		
			
			// Only five rivals are checked, matching the field left by TrimContestantsForKnockout;
			// the top three advance.
			for(int i = 0; i < 5; i++)
			{
				if(playerTime < m_generatedContestants[i].m_knockoutTime)
				{
					pos = i+1;
					isQualified = pos <= 3;
					return pos; 
				}
			}
			return 6;
		case ERoundType.WipeoutZone:
			
			Array.Sort(m_generatedContestants, SortWipeout);
			targetTime = m_generatedContestants[0].m_wipeoutzoneTime;
			if(playerTime < float.Epsilon)
			{
				return 3;
			}		
			// Against the two finalists, only beating the fastest gives rank 1 and a win.
			for(int i = 0; i < 2; i++)
			{
				if(playerTime < m_generatedContestants[i].m_wipeoutzoneTime)
				{
					pos = i+1;
					isQualified = pos == 1;
					return pos; 
				}
			}
			return 3;
		}
		return -1;
	}
	
	/// <summary>
	/// Returns the same thresholds that GetPlayerRankForRound writes to targetTime, and also sorts
	/// the array.
	/// </summary>
	public float GetTargetTimeForRound(ERoundType type)
	{
		switch(type)
		{
		case ERoundType.Qualifiers: // need qualfierTime to survive
		
			Array.Sort(m_generatedContestants, SortQualifier);
			return m_generatedContestants[5].m_qualifierTime;
		case ERoundType.Knockout: // need KnockoutTime to survive
			
			Array.Sort(m_generatedContestants, SortKnockout);
			return m_generatedContestants[2].m_knockoutTime;
		case ERoundType.WipeoutZone:
			Array.Sort(m_generatedContestants, SortWipeout);
			return m_generatedContestants[0].m_wipeoutzoneTime;
		}
		return -1f;
	}
	
	public void SkipRound(ERoundType type)
	{
		switch(type)
		{
		case ERoundType.Qualifiers: 
			// A skipped round adds the level's slowest time to the final total.
			m_lastQualifierTime = m_qualifierLevelData.m_slowestTime;
			break;
		case ERoundType.Knockout: 
			m_lastKnockoutTime = m_knockoutLevelData.m_slowestTime;
			break;
		}
	}
	
	float m_lastQualifierTime;
	float m_lastKnockoutTime;
	
	/// <summary>
	/// A win makes that round's AI harder and a loss makes it easier. Qualifier and knockout times
	/// are passed to the level only on a win; wipeout-zone times always are. The wipeout zone must
	/// come last, after the earlier rounds have been updated or skipped.
	/// </summary>
	public void UpdateRoundTime(ERoundType type, float playerTime, bool winner, CharacterSelectionData character, ItemDataBank.ShopItem hat)
	{
		switch(type)
		{
		case ERoundType.Qualifiers: 
			if(winner)
			{
				m_qualifierLevelData.MakeAIHarder();
				m_qualifierLevelData.OnTimeSet(playerTime, character, hat);
			}
			else
			{
				m_qualifierLevelData.MakeAIEasier();
			}
			m_lastQualifierTime = playerTime;
			break;
		case ERoundType.Knockout: 
			if(winner)
			{
				m_knockoutLevelData.MakeAIHarder();
				m_knockoutLevelData.OnTimeSet(playerTime, character, hat);
			}
			else
			{
				m_knockoutLevelData.MakeAIEasier();
			}
			m_lastKnockoutTime = playerTime;
			break;
		case ERoundType.WipeoutZone: 
			
			if(winner)
			{
				m_wipeoutzoneLevelData.MakeAIHarder();
			}
			else
			{
				m_wipeoutzoneLevelData.MakeAIEasier();
			}
			m_wipeoutzoneLevelData.OnTimeSet(playerTime, character, hat);
			// Example: 31.2 + 40.5 + 52.34 = 124.04, reported as 12404.
			m_lastShowTime = m_lastQualifierTime + m_lastKnockoutTime + playerTime;

			OnTimeSet(m_lastShowTime, character);
			if(m_leaderboardId != null && m_leaderboardId != string.Empty && GameCenterBinding.isPlayerAuthenticated())
			{
				long context = PackScoreContext(character);
				GameCenterBinding.reportScore((long)Mathf.RoundToInt(m_lastShowTime*100), context, m_leaderboardId);
			}
			break;
		}
	}
	
	long PackScoreContext(CharacterSelectionData character)
	{
		// Byte 0 holds format 1. Bytes 1 to 5 hold the character, the qualifier, knockout and
		// wipeout hats, and the outfit, each masked to 8 bits. Character 7, hats 3, 0, 12 and
		// outfit 2 give 0x020C00030701.
		long context = 1;
		if(character != null)
		{
			context |= (character.m_uniqueID & 0xFFL) << 8;
		}
		context |= (m_qualifierLevelData.LastTimeHatID & 0xFFL) << 16;
		context |= (m_knockoutLevelData.LastTimeHatID & 0xFFL) << 24;
		context |= (m_wipeoutzoneLevelData.LastTimeHatID & 0xFFL) << 32;
		if(character != null && character.CurrentOutfit != null)
		{
			context |= (character.CurrentOutfit.m_uniqueID & 0xFFL) << 40;
		}
		return context;
	}
	
	void UnpackScoreContext(long context, out int characterID, out int qualifierHatID, out int knockoutHatID, out int wipeoutHatID, out int outfitID)
	{
		// Only format 1 is decoded. Any other format sets all IDs to zero, and only a nonzero one
		// logs a warning.
		int format = (int)(context & 0xFF);
		if(format == 1)
		{
			characterID = (int)(context >> 8 & 0xFF);
			qualifierHatID = (int)(context >> 16 & 0xFF);
			knockoutHatID = (int)(context >> 24 & 0xFF);
			wipeoutHatID = (int)(context >> 32 & 0xFF);
			outfitID = (int)(context >> 40 & 0xFF);
		}
		else
		{
			characterID = 0;
			knockoutHatID = 0;
			wipeoutHatID = 0;
			outfitID = 0;
			qualifierHatID = 0;
			if(format > 0)
			{
	    		Debug.LogWarning("Unrecognised context format, we will ignore");
			}
		}
	}
	
	/// <summary>
	/// Any other round type falls back to the qualifier.
	/// </summary>
	public ShowRoundData GetRound(ERoundType type)
	{
		switch(type)
		{
			case ERoundType.Qualifiers:
				return m_qualifierLevelData;
			case ERoundType.Knockout:
				return m_knockoutLevelData;
			case ERoundType.WipeoutZone:
				return m_wipeoutzoneLevelData;
			default:
				return m_qualifierLevelData;
		} 
	}
	
	/// <summary>
	/// Snapshot of a leaderboard player's best run, with the IDs decoded by UnpackScoreContext.
	/// </summary>
	internal class FriendData
	{
		public string m_playerGCID;
		public string m_playerName;
		public float m_bestShowTime;
		public int m_characterID;
		public int m_qualifierHatID;
		public int m_knockoutHatID;
		public int m_wipeoutHatID;
		public int m_outfitID;
		
	}
}
