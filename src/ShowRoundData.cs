/*
 * Tracks times for one level and derives the AI challenge time from them. OnTimeSet records each
 * run. Serialize and Deserialize keep the times and best-run ids in PlayerPrefs under rootKey plus
 * the level name. The ChallengeTime methods clamp the stored challenge time into ranges built from
 * m_fastestTime and m_slowestTime, and a time of 0 means none is recorded. PrizeRange maps a grade
 * to a prize amount.
 */
using UnityEngine;

[System.Serializable]
public class ShowRoundData : ISerializable
{
	public string m_levelDataName;
	public float m_slowestTime;
	public float m_fastestTime;

	float m_bestTime;
	float m_challengeTime;

	int m_bestTimeCharacterID;
	int m_bestTimeHatID;
	int m_bestTimeOutfitID;

	/// <summary>
	/// Until a positive best time exists, reports m_slowestTime instead.
	/// </summary>
	public float BestTime { get { return m_bestTime <= float.Epsilon ? m_slowestTime : m_bestTime; } }
	public float ActualBestTime { get { return m_bestTime; } }

	/// <summary>
	/// Last-run values are always overwritten. The challenge and best times only ever go down, with
	/// 0 treated as unset, and the best-run ids change along with the best time.
	/// </summary>
	public void OnTimeSet( float time, CharacterSelectionData character, ItemDataBank.ShopItem hat )
	{
		LastTime = time;
		LastTimeCharacterID = character != null ? character.m_uniqueID : 0;
		LastTimeHatID = hat != null ? hat.m_uniqueID : 0;
		LastTimeOutfitID = ( character != null && character.CurrentOutfit != null ) ? character.CurrentOutfit.m_uniqueID : 0;

		// is it the AIs best time?
		if( m_challengeTime == 0.0f || time < m_challengeTime ) {
			m_challengeTime = time;
		}


		// is it the current best time?
		if( m_bestTime == 0.0f || time < m_bestTime ) {
			m_bestTime = time;

			m_bestTimeCharacterID = LastTimeCharacterID;
			m_bestTimeHatID = LastTimeHatID;
			m_bestTimeOutfitID = LastTimeOutfitID;
		}
	}

	public float LastTime { get; set; }

	public float TimeRange { get { return m_slowestTime - m_fastestTime; } }

	public int BestTimeCharacterID { get { return m_bestTimeCharacterID; } }
	public int BestTimeHatID { get { return m_bestTimeHatID; } }
	public int BestTimeOutfitID { get { return m_bestTimeOutfitID; } }

	public int LastTimeCharacterID { get; set; }
	public int LastTimeHatID { get; set; }
	public int LastTimeOutfitID { get; set; }

	/// <summary>
	/// Example: with fastest 20, slowest 40, best 22 and challenge 30, the upper bound is
	/// max(22,20)*1.25 = 27.5. The result is therefore 27.5, which then stays inside 20..40.
	/// </summary>
	public float ChallengeTime()
	{
		if( m_challengeTime == 0.0f || m_bestTime == 0.0f ) {
			return m_slowestTime;
		}

		float sanitizedChallenge = m_challengeTime;

		// clamp so players never get a Gold from the AI
		float maxTimeFromBest = Mathf.Max( m_bestTime, m_fastestTime ) * 1.25f;
		sanitizedChallenge = Mathf.Clamp( sanitizedChallenge, m_bestTime, maxTimeFromBest );
		sanitizedChallenge = Mathf.Clamp( sanitizedChallenge, m_fastestTime, m_slowestTime );

		return sanitizedChallenge;
	}

	/// <summary>
	/// Grade bounds as fractions of the fastest..slowest span: C is 0.25..0.75, B is 0..0.25 and A
	/// is 0..0.1. Any other grade gives slowest for both bounds. With times of 20 and 40, B spans
	/// 20..25.
	/// </summary>
	public float ChallengeTimeMin( ShowData.Grade grade )
	{
		if( grade == ShowData.Grade.C ) {
			return Mathf.Lerp( m_fastestTime, m_slowestTime, 0.25f );
		}

		if( grade == ShowData.Grade.B ) {
			return m_fastestTime;
		}

		if( grade == ShowData.Grade.A ) {
			return m_fastestTime;
		}

		return m_slowestTime;
	}

	public float ChallengeTimeMax( ShowData.Grade grade )
	{
		if( grade == ShowData.Grade.C ) {
			return Mathf.Lerp( m_fastestTime, m_slowestTime, 0.75f );
		}

		if( grade == ShowData.Grade.B ) {
			return Mathf.Lerp( m_fastestTime, m_slowestTime, 0.25f );
		}

		if( grade == ShowData.Grade.A ) {
			return Mathf.Lerp( m_fastestTime, m_slowestTime, 0.1f );
		}

		return m_slowestTime;
	}

	/// <summary>
	/// Raises the challenge time to at least the best time, then clamps it into the grade's range;
	/// best 22, challenge 30 and grade B (20..25) return 25. When either time is unset, or for
	/// grade D, the grade's maximum is used.
	/// </summary>
	public float ChallengeTime( ShowData.Grade grade )
	{
		if( m_challengeTime == 0.0f || m_bestTime == 0.0f || grade == ShowData.Grade.D ) {
			return ChallengeTimeMax( grade );
		}

		float sanitizedTime = m_challengeTime;
		sanitizedTime = Mathf.Max( m_bestTime, sanitizedTime );

		float minTime = ChallengeTimeMin( grade );
		float maxTime = ChallengeTimeMax( grade );
		return Mathf.Clamp( sanitizedTime, minTime, maxTime );
	}

	/// <summary>
	/// Keys are rootKey plus m_levelDataName plus a suffix, so "R" and "L" give "RL.best";
	/// Deserialize reads only the keys that exist.
	/// </summary>
	public void Serialize( string rootKey )
	{
		rootKey += m_levelDataName;
		PlayerPrefs.SetFloat( rootKey + ".best", m_bestTime );
		PlayerPrefs.SetFloat( rootKey + ".last", LastTime );
		PlayerPrefs.SetFloat( rootKey + ".ai", m_challengeTime );
		PlayerPrefs.SetInt( rootKey + ".bestCharacterID", m_bestTimeCharacterID );
		PlayerPrefs.SetInt( rootKey + ".bestHatID", m_bestTimeHatID );
		PlayerPrefs.SetInt( rootKey + ".bestOutfitID", m_bestTimeOutfitID );
	}

	public void Deserialize( string rootKey )
	{
		rootKey += m_levelDataName;
		if( PlayerPrefs.HasKey( rootKey + ".best" ) ) {
			m_bestTime = PlayerPrefs.GetFloat( rootKey + ".best" );
		}
		if( PlayerPrefs.HasKey( rootKey + ".last" ) ) {
			LastTime = PlayerPrefs.GetFloat( rootKey + ".last" );
		}
		if( PlayerPrefs.HasKey( rootKey + ".ai" ) ) {
			m_challengeTime = PlayerPrefs.GetFloat( rootKey + ".ai" );
		}
		if( PlayerPrefs.HasKey( rootKey + ".bestCharacterID" ) ) {
			m_bestTimeCharacterID = PlayerPrefs.GetInt( rootKey + ".bestCharacterID" );
		}
		if( PlayerPrefs.HasKey( rootKey + ".bestHatID" ) ) {
			m_bestTimeHatID = PlayerPrefs.GetInt( rootKey + ".bestHatID" );
		}
		if( PlayerPrefs.HasKey( rootKey + ".bestOutfitID" ) ) {
			m_bestTimeOutfitID = PlayerPrefs.GetInt( rootKey + ".bestOutfitID" );
		}
	}

	/// <summary>
	/// Scales the challenge time by 0.9 here and by 1.1 in MakeAIEasier (30 becomes 27 or 33),
	/// bounded by the fastest or slowest time; an unset 0 stays 0.
	/// </summary>
	public void MakeAIHarder()
	{
		if( m_challengeTime != 0.0f ) {
			m_challengeTime = Mathf.Max( m_fastestTime, m_challengeTime * 0.9f );
		}
	}

	public void MakeAIEasier()
	{
		if( m_challengeTime != 0.0f ) {
			m_challengeTime = Mathf.Min( m_slowestTime, m_challengeTime * 1.1f );
		}
	}

	/// <summary>
	/// Clears the best and last times; the challenge time and best-run ids keep their values.
	/// </summary>
	public void EraseAllData()
	{
		m_bestTime = 0.0f;
		LastTime = 0.0f;
	}
}

[System.Serializable]
public class PrizeRange
{
	public int min = 250;
	public int gradeC = 500;
	public int gradeB = 750;
	public int max = 1000;

	/// <summary>
	/// A maps to max, B to gradeB and C to gradeC; D and any other grade get min.
	/// </summary>
	public int GetForGrade( ShowData.Grade grade )
	{
		switch( grade ) 
		{
			case ShowData.Grade.A: return max;
			case ShowData.Grade.B: return gradeB;
			case ShowData.Grade.C: return gradeC;
			default:
			case ShowData.Grade.D: return min;
		}
	}
}
