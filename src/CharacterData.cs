/*
 * Describes a selectable character: tuning values, portrait assets loaded on first use, lock state
 * and the chosen outfit, all saved to PlayerPrefs under a root key that the caller supplies.
 * CharacterSelectionData's save and load overrides pass the numbers to CharacterAttributes and
 * each outfit to its own serializer. The current outfit is stored only as an id and is resolved by
 * searching m_outfits.
 */
using System;
using UnityEngine;

[System.Serializable]
public class CharacterAttributes
{
	public StatRating m_speedRating;
	public StatRating m_agilityRating;
	public StatRating m_staminaRating;
	public float m_jumpHeight = 1.0f;
	public float m_jumpDistance = 1.0f;
	public float m_jogSpeed = 1.0f;
	public float m_sprintSpeed = 1.0f;
	public float m_acceleration = 1.0f;
	public float m_grip = 1.0f;
	public float m_stability = 1.0f;
	public float m_recovery = 1.0f;
	public float m_agility = 1.0f;
	public float m_diveHeight = 1.0f;
	public float m_diveDistance = 1.0f;

	/// <summary>
	/// Each value gets its own key made of rootKey plus a fixed suffix; rootKey "hero" stores jump
	/// height under "hero.jumpHeight".
	/// </summary>
	public void Serialize( string rootKey )
	{
		PlayerPrefs.SetFloat( rootKey + ".jumpHeight", m_jumpHeight );
		PlayerPrefs.SetFloat( rootKey + ".jumpDist", m_jumpDistance );
		PlayerPrefs.SetFloat( rootKey + ".jogSpeed", m_jogSpeed );
		PlayerPrefs.SetFloat( rootKey + ".sprintSpeed", m_sprintSpeed );
		PlayerPrefs.SetFloat( rootKey + ".acc", m_acceleration );
		PlayerPrefs.SetFloat( rootKey + ".grip", m_grip );
		PlayerPrefs.SetFloat( rootKey + ".stab", m_stability );
		PlayerPrefs.SetFloat( rootKey + ".agi", m_agility );
		PlayerPrefs.SetFloat( rootKey + ".reco", m_recovery );
	}

	/// <summary>
	/// The current field value is the fallback, so a missing key leaves that field unchanged.
	/// </summary>
	public void Deserialize( string rootKey )
	{
		m_jumpHeight = PlayerPrefs.GetFloat( rootKey + ".jumpHeight", m_jumpHeight );
		m_jumpDistance = PlayerPrefs.GetFloat( rootKey + ".jumpDist", m_jumpDistance );
		m_jogSpeed = PlayerPrefs.GetFloat( rootKey + ".jogSpeed", m_jogSpeed );
		m_sprintSpeed = PlayerPrefs.GetFloat( rootKey + ".sprintSpeed", m_sprintSpeed );
		m_acceleration = PlayerPrefs.GetFloat( rootKey + ".acc", m_acceleration );
		m_grip = PlayerPrefs.GetFloat( rootKey + ".grip", m_grip );
		m_stability = PlayerPrefs.GetFloat( rootKey + ".stab", m_stability );
		m_agility = PlayerPrefs.GetFloat( rootKey + ".agi", m_agility );
		m_recovery = PlayerPrefs.GetFloat( rootKey + ".reco", m_recovery );
	}
}


[System.Serializable]
public class CharacterSelectionData : ItemDataBank.ShopItem
{
	public CharacterAttributes m_attributes;
	public string m_portraitPath;
	Texture m_portraitTexture;
	/// <summary>
	/// Loads from Resources on first access and caches the result; a null or empty path, or an
	/// asset that is not a Texture, yields null.
	/// </summary>
	public Texture m_portrait
	{
		get
		{
			if ( m_portraitTexture == null && m_portraitPath != null && m_portraitPath != String.Empty )
			{
				m_portraitTexture = Resources.Load(m_portraitPath) as Texture;
			}
			return m_portraitTexture;
		}
	}
	public string m_portraitLargePath;
	Texture m_portraitLargeTexture;

	public Texture m_portraitLarge
	{
		get
		{
			if ( m_portraitLargeTexture == null && m_portraitLargePath != null && m_portraitLargePath != String.Empty )
			{
				m_portraitLargeTexture = Resources.Load(m_portraitLargePath) as Texture;
			}
			return m_portraitLargeTexture;
		}
	}

	Material m_portraitLargeMaterial;

	/// <summary>
	/// Loads the large-portrait path again, this time as a Material, and caches it apart from the
	/// texture.
	/// </summary>
	public Material portraitLargeMaterial
	{
		get
		{
			if ( m_portraitLargeMaterial == null && m_portraitLargePath != null && m_portraitLargePath != String.Empty )
			{
				m_portraitLargeMaterial = Resources.Load(m_portraitLargePath) as Material;
			}
			return m_portraitLargeMaterial;
		}
	}

	public bool m_isLocked;
	public CharacterOutfitData[] m_outfits;

	string m_currentOutfit = string.Empty;

	/// <summary>
	/// Falls back to the first outfit and remembers its id; returns null when there are no outfits
	/// or when the stored id matches none of them.
	/// </summary>
	public CharacterOutfitData CurrentOutfit
	{
		get
		{
			if ( string.IsNullOrEmpty( m_currentOutfit ) )
			{
				if ( m_outfits != null && m_outfits.Length > 0 )
				{
					m_currentOutfit = m_outfits[0].id;
				}
				else
				{
					return null;
				}
			}
			return GetOutfit( m_currentOutfit );
		}
		set
		{
			m_currentOutfit = value.id;
		}
	}

	protected override void OnUnloadingResources()
	{
		if ( m_portraitTexture != null )
		{
			Resources.UnloadAsset( m_portraitTexture );
		}
		if ( m_portraitLargeTexture != null )
		{
			Resources.UnloadAsset( m_portraitLargeTexture );
		}
	}

	/// <summary>
	/// The lock flag is stored as 0 or 1, and outfits are saved under an empty root key, so their
	/// keys do not depend on this character's key. m_attributes and m_outfits must be non-null.
	/// </summary>
	protected override void OnSerialize( string rootKey )
	{
		PlayerPrefs.SetInt( rootKey + ".locked", Convert.ToInt32( m_isLocked ) );
		m_attributes.Serialize( rootKey );
		foreach ( var outfit in m_outfits )
		{
			outfit.Serialize( string.Empty );
		}
		PlayerPrefs.SetString( rootKey + ".currentOutfit", m_currentOutfit );
	}

	/// <summary>
	/// A missing lock key reads as 0, which means unlocked; the outfit id is replaced only if one
	/// was saved.
	/// </summary>
	protected override void OnDeserialize( string rootKey )
	{
		m_isLocked = Convert.ToBoolean( PlayerPrefs.GetInt( rootKey + ".locked" ) );
		m_attributes.Deserialize( rootKey );
		foreach ( var outfit in m_outfits )
		{
			outfit.Deserialize( string.Empty );
		}
		if ( PlayerPrefs.HasKey( rootKey + ".currentOutfit" ) )
		{
			m_currentOutfit = PlayerPrefs.GetString( rootKey + ".currentOutfit" );
		}
	}

	/// <summary>
	/// Returns the first outfit whose id matches, or null.
	/// </summary>
	public CharacterOutfitData GetOutfit( string outfitName )
	{
		foreach ( var o in m_outfits )
		{
			if ( o.id == outfitName ) return o;
		}
		return null;
	}
}
