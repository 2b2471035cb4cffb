/*
 * Outfit shop item whose hair prefab is loaded from Resources by path on first access and cached;
 * a null or empty path gives null.
 */
using UnityEngine;
using System;


[System.Serializable]
public class CharacterOutfitData : ItemDataBank.ShopItem
{
	public string PrefabHairPath;
	GameObject m_prefabHair;
	public GameObject PrefabHair { get { if ( m_prefabHair == null && PrefabHairPath != null && PrefabHairPath != String.Empty ) { m_prefabHair = Resources.Load(PrefabHairPath) as GameObject; } return m_prefabHair; } }
}
