/*
 * Holds settings and counters for the whole player: audio flags, control side, rating-prompt and
 * gift state, and the last character. It saves them to fixed global PlayerPrefs keys and ignores
 * rootKey. Bools are stored as 0 or 1, the control enum as its int value and the gift time as
 * formatted text. Deserialize overwrites a field only when its key exists, so absent keys leave
 * the field defaults in place.
 */
using UnityEngine;

[System.Serializable]
public class UserData : ISerializable
{
	public bool m_Music = true;
	public bool m_SFX = true;

	/// <summary>
	/// Serialize and Deserialize both use this format; the two must match or ParseExact throws on
	/// the saved text.
	/// </summary>
	const string c_dateFormat = "dd-MM-yyyy HH-mm-ss";

	public string m_deviceType;
	public int m_numRoundStarted;
	public int m_softCurrencyCollected;
	public int m_softCurrencySpent;
	public int m_hardCurrencyCollected;
	public int m_hardCurrencySpent;
	public bool m_hasFinishedDefaultGame;
	public bool m_hasFinishedTutorial;
	public float m_timePlayed;
	public bool m_rateDisplayed;
	public float m_rateDelayTime;
	/// <summary>
	/// This default holds until a gift time is loaded; Serialize writes it as text in c_dateFormat.
	/// </summary>
	public System.DateTime m_giftTime2 = new System.DateTime(1970,1,1);
	public bool m_HasBeenSocial;
	public bool m_firstPlay = true;
	public int m_numRoundsPlayed;

	public float m_runningPlayTime;

	/// <summary>
	/// Stored as its int value, with eRight as 0 and eLeft as 1; reordering the members would
	/// change what older saves load as.
	/// </summary>
	public enum ControlSetting
	{
		eRight,
		eLeft,
	}
	public ControlSetting m_controlType = ControlSetting.eRight;

	public bool IsLeftyControls { get { return m_controlType == ControlSetting.eLeft; } }

	public int m_successiveGiftCollect;

	public string LastCharacter { get { return m_lastCharacterUsed; } set { m_lastCharacterUsed = value; } }

	string m_lastCharacterUsed = string.Empty;
	
	public void Serialize( string rootKey )
	{
		PlayerPrefs.SetInt( "TotalSoftCollected", m_softCurrencyCollected );
		PlayerPrefs.SetInt( "TotalSoftSpent", m_softCurrencySpent );
		PlayerPrefs.SetInt( "TotalHardCollected", m_hardCurrencyCollected );
		PlayerPrefs.SetInt( "TotalHardSpent", m_hardCurrencySpent );
		PlayerPrefs.SetInt( "GamesPlayed", m_numRoundStarted );
		PlayerPrefs.SetInt( "CompletedInitialEps", System.Convert.ToInt32( m_hasFinishedDefaultGame) );
		PlayerPrefs.SetInt( "CompletedTutorial", System.Convert.ToInt32( m_hasFinishedTutorial )  );
		PlayerPrefs.SetFloat( "TimePlayed", m_timePlayed );
		PlayerPrefs.SetInt( "Music",  System.Convert.ToInt32( m_Music ) );
		PlayerPrefs.SetInt( "SFX",  System.Convert.ToInt32( m_SFX ) );
		PlayerPrefs.SetFloat( "RateDelayTime", m_rateDelayTime);
		PlayerPrefs.SetInt( "RateDisplayed", System.Convert.ToInt32( m_rateDisplayed )  );
		PlayerPrefs.SetFloat( "RunningPlayTime"    , m_runningPlayTime );
        PlayerPrefs.SetInt("HasBeenSocial", System.Convert.ToInt32(m_HasBeenSocial));
		PlayerPrefs.SetInt( "ControlType", (int)m_controlType );
		PlayerPrefs.SetInt( "FirstPlay", System.Convert.ToInt32( m_firstPlay ));
		PlayerPrefs.SetString( "GiftTime2", m_giftTime2.ToString(c_dateFormat) );
		PlayerPrefs.SetInt( "GiftCollect", m_successiveGiftCollect );
		PlayerPrefs.SetInt( "TotalRoundsPlayed", m_numRoundsPlayed);
		PlayerPrefs.SetString( "LastCharacter", LastCharacter);
		
	}
	
	public void Deserialize(string rootKey)
	{
		// The TotalSoftCollected key gates the whole currency, progress and audio group. Those
		// keys are read without their own checks, so any one missing from the group reads as 0 or
		// false.
		if( PlayerPrefs.HasKey( "TotalSoftCollected" ) )
		{
			m_softCurrencyCollected = PlayerPrefs.GetInt( "TotalSoftCollected" );
			m_softCurrencySpent = PlayerPrefs.GetInt( "TotalSoftSpent" );
			m_hardCurrencyCollected = PlayerPrefs.GetInt( "TotalHardCollected" );
			m_hardCurrencySpent = PlayerPrefs.GetInt( "TotalHardSpent" );
			m_numRoundStarted = PlayerPrefs.GetInt( "GamesPlayed" );
			m_hasFinishedDefaultGame = System.Convert.ToBoolean( PlayerPrefs.GetInt( "CompletedInitialEps" ) );
			m_hasFinishedTutorial = System.Convert.ToBoolean( PlayerPrefs.GetInt( "CompletedTutorial" ) );
			m_Music = System.Convert.ToBoolean( PlayerPrefs.GetInt( "Music" ) );
			m_SFX = System.Convert.ToBoolean( PlayerPrefs.GetInt( "SFX" ) );
		}
		if( PlayerPrefs.HasKey( "TimePlayed" ) )
		{
			m_timePlayed = PlayerPrefs.GetFloat( "TimePlayed" );
		}
		// Music and SFX are read again under their own checks, so they still load when the
		// currency group is absent.
		if( PlayerPrefs.HasKey( "Music" ) )
		{
			m_Music = System.Convert.ToBoolean( PlayerPrefs.GetInt( "Music" ) );
		}
		if( PlayerPrefs.HasKey( "SFX" ) )
		{
			m_SFX = System.Convert.ToBoolean( PlayerPrefs.GetInt( "SFX" ) );
		}
		if( PlayerPrefs.HasKey( "RateDisplayed" ) )
		{
			m_rateDisplayed = System.Convert.ToBoolean( PlayerPrefs.GetInt( "RateDisplayed" ) );
		}
		if( PlayerPrefs.HasKey( "RateDelayTime" ) )
		{
			m_rateDelayTime = PlayerPrefs.GetFloat( "RateDelayTime" );
		}
		if( PlayerPrefs.HasKey( "RunningPlayTime" ) )
		{
			m_runningPlayTime = PlayerPrefs.GetFloat( "RunningPlayTime" );
		}
		if( PlayerPrefs.HasKey( "HasBeenSocial" ) )
		{
            m_HasBeenSocial = System.Convert.ToBoolean(PlayerPrefs.GetInt("HasBeenSocial"));
		}
		if( PlayerPrefs.HasKey( "ControlType" ) )
		{
			// The saved int is cast straight to ControlSetting, so 0 gives eRight and 1 gives
			// eLeft.
			m_controlType = (ControlSetting)PlayerPrefs.GetInt( "ControlType" );
		}
		if( PlayerPrefs.HasKey( "FirstPlay" ) )
		{
			m_firstPlay = System.Convert.ToBoolean( PlayerPrefs.GetInt( "FirstPlay") );
		}
		if( PlayerPrefs.HasKey( "GiftCollect" ) )
		{
			m_successiveGiftCollect = PlayerPrefs.GetInt( "GiftCollect" );
		}
		if( PlayerPrefs.HasKey( "GiftTime2" ) )
		{
			// ParseExact with a null provider uses the current culture, and it throws if the text
			// does not match c_dateFormat.
			string str = PlayerPrefs.GetString( "GiftTime2" );
			m_giftTime2 = System.DateTime.ParseExact( str, c_dateFormat, null );
		}
		if( PlayerPrefs.HasKey( "TotalRoundsPlayed" ) )
		{
			m_numRoundsPlayed = PlayerPrefs.GetInt( "TotalRoundsPlayed" );
		}
		if( PlayerPrefs.HasKey( "LastCharacter" ) )
		{
			LastCharacter = PlayerPrefs.GetString("LastCharacter");
		}
	}

	/// <summary>
	/// Resets the counters, progress flags, play times and gift streak, and turns music, SFX and
	/// first play back on. Control type, rating state, gift time, rounds played and last character
	/// keep their values. Nothing is written to PlayerPrefs until Serialize runs.
	/// </summary>
	public void EraseAllData()
	{
		m_softCurrencyCollected = 0;
		m_softCurrencySpent = 0;
		m_hardCurrencyCollected = 0;
		m_hardCurrencySpent = 0;
		m_numRoundStarted = 0;
		m_hasFinishedDefaultGame = false;
		m_hasFinishedTutorial = false;
		m_runningPlayTime = 0.0f;
		m_timePlayed = 0.0f;
		m_Music = true;
		m_SFX = true;
		m_firstPlay = true;
		m_successiveGiftCollect = 0;
	}
}
