/*
 * Per-contestant record for a show: round times, appearance, hat and outfit ids, and portrait.
 * Setting Character also caches the character's unique id and its current outfit's unique id,
 * using 0 when either is absent.
 */
using UnityEngine;

public class ContestantShowData
{
	public string m_name;
	public string m_gcPlayerId;

	public float m_showTime;
	public float m_qualifierTime;
	public float m_knockoutTime;
	public float m_wipeoutzoneTime;

	public bool m_male;
	public Color m_colour;

	CharacterSelectionData m_character;

	public int m_characterID;
	public int m_qualifierHatID;
	public int m_knockoutHatID;
	public int m_wipeoutHatID;
	public int m_outfitID;

	public Texture m_gcPortrait;

	/// <summary>
	/// Round types other than the three listed fall back to the qualifier time.
	/// </summary>
	public float RoundTime( ERoundType i )
	{
		switch( i )
		{
			case ERoundType.Qualifiers: return m_qualifierTime;
			case ERoundType.Knockout: return m_knockoutTime;
			case ERoundType.WipeoutZone: return m_wipeoutzoneTime;
		}
		return m_qualifierTime;
	}

	public CharacterSelectionData Character
	{
		get
		{
			return m_character;
		}
		set
		{
			m_character = value;
			m_characterID = ( ( m_character != null ) ? m_character.m_uniqueID : 0 );
			m_outfitID = ( m_character != null && m_character.CurrentOutfit != null ) ? m_character.CurrentOutfit.m_uniqueID : 0;
		}
	}

	/// <summary>
	/// Prefers m_gcPortrait; otherwise it reads the character's portrait, so Character must be set.
	/// </summary>
	public Texture Portrait
	{
		get
		{
			if ( m_gcPortrait != null )
			{
				return m_gcPortrait;
			}
			return m_character.m_portrait;
		}
	}
}
