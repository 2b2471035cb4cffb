/*
 * Saves a currency's value under rootKey plus its name, and writes the name itself as a marker
 * key; loading keeps the current value unless that marker exists.
 */
using UnityEngine;

[System.Serializable]
public class CurrencyData : ISerializable
{
	public string m_name;
	public string m_stringId;
	public float m_value;
	
	public string Name { get{ return Language.Get(m_stringId); } }
	
	public void Serialize(string rootKey)
	{
		rootKey += m_name;
		PlayerPrefs.SetString( rootKey, m_name );
		PlayerPrefs.SetFloat( rootKey + ".value", m_value );
	}
	
	public void Deserialize(string rootKey)
	{
		rootKey += m_name;
		if( !PlayerPrefs.HasKey( rootKey ) )
		{
			return;
		}
		m_value = PlayerPrefs.GetFloat( rootKey + ".value" );
	}
}
