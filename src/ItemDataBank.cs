/*
 * Holds four lists of shop items set in the Inspector: general items, hard currency packs, soft
 * currency packs and hats. Instance finds this component in the scene. Each ShopItem loads its
 * icon, material, prefab or texture from Resources on first access and caches it, and
 * UnloadResources drops some of those caches. Serialize and Deserialize walk every list and save
 * or restore each item's Count in PlayerPrefs, under keys built from the caller's root key, a
 * fixed prefix, a per-list tag and the item id. The list properties sort their backing list in
 * place on every read.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class ItemDataBank : MonoBehaviour, ISerializable {
	
	#region Nested classes
	[System.Serializable]
	public class AlternativePurchase {
		public Currency CostType;
		public float BaseValue;
		public string Cost;
	}
	
	public enum Currency {
		Cash,
		HardCurrency,
		SoftCurrency,
		ComingSoon
	}
		
	/// <summary>
	/// One shop entry. Of its fields, only Count (plus a presence marker) is written to
	/// PlayerPrefs; everything else comes from the serialized asset data.
	/// </summary>
	[System.Serializable]
	public class ShopItem : ISerializable {
		public string id;

        public int m_uniqueID;

		public string NameLoc;
		public string DescriptionLoc;

		// Used to sort these in an order different from the order they were defined in the databank list
		public int m_selectionIndex;

        [SerializeField]
		private string InAppItemId;

        [SerializeField]
        private string AndroidIAPId;

        [SerializeField]
        private string AmazonIAPId;


		public string IconPath;

		private Texture2D m_icon;
		private Material m_iconMaterial;
        private Texture2D m_resourceTexture;

		public Currency CostType;
		public string Cost;

		// used to set individual purchase costs based on quantity selected, overrides Cost
		public int[] m_extraPriceForQuantity;
		/// <summary>
		/// Count is used as a 1-based index into the per-quantity prices. For example, with prices
		/// {100, 180, 250}, a Count of 2 gives "180". A Count of 0 or 4 falls back to Cost, and so
		/// does an empty or null array.
		/// </summary>
		public string CostPerQuantity
		{
			get
			{
				if(m_extraPriceForQuantity == null || m_extraPriceForQuantity.Length == 0 || Count == 0 || Count > m_extraPriceForQuantity.Length)
				{
					return Cost;
				}
				return m_extraPriceForQuantity[(int)Count - 1].ToString();
			}
		}

		public float BaseValue;
		public float Extra;
		/// <summary>
		/// Adds the bonus to the base amount, so a BaseValue of 100 and an Extra of 20 give 120.
		/// </summary>
		public float Value {
			get { return BaseValue + Extra; }
		}

		public ItemType Type;

		public enum ItemType {
			HardCurrency,
			SoftCurrency,
            HatPack,
            SeasonPass1,
            StyleBonus,
            PowerUp,
            Character,
            Show,
            SeasonPass2,
            CharacterOutfitTexture,
            CharacterOutfitModel
		}

		public string Reference;
		public string PrefabPath;
		/// <summary>
		/// Returns the Android store id on every platform.
		/// </summary>
		public string IAPId
		{
		    get 
		    { 
		        return AndroidIAPId;
		    }
		}

		// This property should be used to check for whether an item can be consumed in the shop if a non-consumable reaches its max 
		public bool IsConsumable { get { return Type == ItemType.HardCurrency; } }

		private GameObject m_prefab;
		
		/// <summary>
		/// A null or empty IconPath yields null. A load that fails or returns a non-texture also
		/// leaves the cache null, so the load is attempted again on the next access.
		/// </summary>
		public Texture2D Icon {
			get {
				if (m_icon == null && IconPath != null && IconPath != string.Empty) {
					m_icon = Resources.Load(IconPath) as Texture2D;
				}
				return m_icon;
			}
		}

		/// <summary>
		/// Loads from the same IconPath as Icon, but casts the result to Material, so it is null
		/// unless the asset at that path is a material.
		/// </summary>
		public Material IconMaterial {
			get {
				if (m_iconMaterial == null && IconPath != null && IconPath != string.Empty) {
					m_iconMaterial = Resources.Load(IconPath) as Material ;
				}
				return m_iconMaterial;
			}
		}

		public GameObject Prefab {
			get {
				if (m_prefab == null && PrefabPath != null && PrefabPath != string.Empty) {
					m_prefab = Resources.Load(PrefabPath) as GameObject;
				}
				return m_prefab;
			}
		}
		
		/// <summary>
		/// Reads PrefabPath, not IconPath, and casts the result to Texture2D. This serves items
		/// whose resource is a texture rather than a prefab.
		/// </summary>
		public Texture2D TextureResource {
			get {
				if (m_resourceTexture == null && PrefabPath != null && PrefabPath != string.Empty) {
					m_resourceTexture = Resources.Load(PrefabPath) as Texture2D;
				}
				return m_resourceTexture;
			}
		}
		
		/// <summary>
		/// Textures are released with Resources.UnloadAsset. The prefab reference is only cleared,
		/// because UnloadAsset works on individual assets and cannot unload GameObjects. A later
		/// access to a property reloads its asset.
		/// </summary>
		public void UnloadResources()
		{
			m_prefab = null;

			if (m_icon != null)
			{
				Resources.UnloadAsset(m_icon);
			}

			m_icon = null;

			if (m_resourceTexture != null)
			{
				Resources.UnloadAsset(m_resourceTexture);
			}

			m_resourceTexture = null;
		}
		
		/// <summary>
		/// Owned quantity. It is the value persisted by Serialize, and CostPerQuantity uses it as
		/// an index.
		/// </summary>
		public float Count;
		public float MaxCount;
		public AlternativePurchase m_alternativePurchase;

		public bool BestValue;
		public bool GoodValue;
		public bool Favourite;
#region ISerializable implementation
		/// <summary>
		/// For example, with root "P.Items.HCItems.", id "gem1" and Reference "gems", the id is
		/// stored under "P.Items.HCItems.gem1" as a marker, and Count is stored under
		/// "P.Items.HCItems.gem1gems". OnSerialize receives the id-extended key.
		/// </summary>
		public void Serialize(string rootKey) {
			rootKey = rootKey + id;
			PlayerPrefs.SetString(rootKey, id);
			PlayerPrefs.SetFloat(rootKey + Reference, Count);
			OnSerialize(rootKey);
		}

		/// <summary>
		/// If the marker key is absent, Count keeps its current value and OnDeserialize is not
		/// called.
		/// </summary>
		public void Deserialize(string rootKey) {
			rootKey = rootKey + id;
			if (PlayerPrefs.HasKey(rootKey)) {
				Count = PlayerPrefs.GetFloat(rootKey + Reference);
				OnDeserialize(rootKey);
			}
		}
#endregion
		/// <summary>
		/// Virtual no-op hooks for subclasses. OnSerialize and OnDeserialize run after Count has
		/// been written or read.
		/// </summary>
		protected virtual void OnUnloadingResources() {}

		protected virtual void OnSerialize(string rootKey) {}

		protected virtual void OnDeserialize(string rootKey) {}
	}
	#endregion
	
	
#region Serializable members
	[SerializeField]
	private List<ShopItem> m_Items;
    [SerializeField]
    private List<ShopItem> m_HardCurrencyPacks;
    [SerializeField]
    private List<ShopItem> m_SoftCurrencyPacks;

    [SerializeField]
    private List<ShopItem> m_hats;
    [SerializeField]
    private int m_selectedHatIndex;
#endregion

    private static ItemDataBank s_instance;
	/// <summary>
	/// Prepended to the caller's root key before each list's tag.
	/// </summary>
	private static string s_key = "Items.";

	/// <summary>
	/// Sorts the backing list in place and returns that same list, so edits to the result change
	/// the bank. List.Sort is unstable, so items with equal m_selectionIndex may swap order between
	/// reads.
	/// </summary>
	public List<ShopItem> ShopItems
    {
        get
        {
            return SortItemList(m_Items);
        }
	}
	
	public List<ShopItem> HardCurrencyPacks {
		get { return SortItemList(m_HardCurrencyPacks); }
	}

    public List<ShopItem> SoftCurrencyPacks
    {
        get { return SortItemList(m_SoftCurrencyPacks); }
    }

    public List<ShopItem> Hats
    {
        get { return SortItemList(m_hats); }
    }

    /// <summary>
    /// Returns the first hat whose Reference equals the name, or null if none matches.
    /// </summary>
    public ShopItem GetHat(string name)
    {
        foreach (var hat in m_hats)
        {
            if (hat.Reference == name)
            {
                return hat;
            }
        }
        return null;
    }

    public ShopItem GetHat(int uniqueID)
    {
        foreach(var hat in m_hats)
        {
            if(hat.m_uniqueID == uniqueID)
            {
                return hat;
            }
        }
        return null;
    }

	/// <summary>
	/// Only searches the loaded scene and never creates an instance, so it returns null when no
	/// ItemDataBank exists.
	/// </summary>
	public static ItemDataBank Instance {
		get {
			if (s_instance == null) {
				s_instance = FindObjectOfType(typeof(ItemDataBank)) as ItemDataBank;
			}
			return s_instance;
		}
	}

    /// <summary>
    /// A negative or out-of-range index leaves no hat selected. For example, index 2 with two hats
    /// gives null.
    /// </summary>
    void Awake()
    {
        CurrentHat = m_selectedHatIndex >= 0 && m_selectedHatIndex < m_hats.Count ? m_hats[m_selectedHatIndex] : null;
    }

    public GameObject CurrentHatPrefab
    {
        get
        {
            return CurrentHat != null ? CurrentHat.Prefab : null;
        }
    }

    /// <summary>
    /// Searches only the hard currency packs, not the other lists.
    /// </summary>
    public ShopItem FindShopItem(string id) {
		foreach (ShopItem item in m_HardCurrencyPacks) {
			if (item.id == id)
				return item;
		}
		return null;
	}

	/// <summary>
	/// Matches against IAPId, which is the Android id. string.Compare treats two nulls as equal, so
	/// a null inAppId matches the first pack with no Android id.
	/// </summary>
	public ShopItem FindShopItemFromInAppId(string inAppId) {
		foreach (ShopItem item in m_HardCurrencyPacks) {
			if (string.Compare(item.IAPId, inAppId) == 0)
				return item;
		}
		return null;
	}

    public ShopItem CurrentHat { get; set; }

    #region Implement ISerializable

    /// <summary>
    /// Keys take the form root + "Items." + list tag + item id. For example, a root of "P." gives
    /// "P.Items.Hats.&lt;id&gt;" for hats. Deserialize must build the same keys.
    /// </summary>
    public void Serialize(string rootKey) {
		rootKey = rootKey + s_key;
		foreach (ShopItem item in m_Items) {
			item.Serialize(rootKey + "Items.");
		}
		foreach (ShopItem item in m_HardCurrencyPacks) {
			item.Serialize(rootKey + "HCItems.");
		}
		foreach (ShopItem item in m_SoftCurrencyPacks) {
			item.Serialize(rootKey + "SCItems.");
		}
        foreach (ShopItem item in m_hats)
        {
            item.Serialize(rootKey + "Hats.");
        }
	}

	public void Deserialize(string rootKey) {
		rootKey = rootKey + s_key;
		foreach (ShopItem item in m_Items) {
			item.Deserialize(rootKey + "Items.");
		}
		foreach (ShopItem item in m_HardCurrencyPacks) {
			item.Deserialize(rootKey + "HCItems.");
		}
		foreach (ShopItem item in m_SoftCurrencyPacks) {
			item.Deserialize(rootKey + "SCItems.");
		}
        foreach (ShopItem item in m_hats)
        {
            item.Deserialize(rootKey + "Hats.");
        }
	}
#endregion
	/// <summary>
	/// Only resets Count in memory; stored PlayerPrefs values stay until the next Serialize. Counts
	/// that are zero or negative are left unchanged.
	/// </summary>
	public void EraseAllData () {
		foreach (ShopItem item in m_Items) {
			if (item.Count > 0 ) {
				item.Count = 0;
			}
		}
		foreach (ShopItem item in m_HardCurrencyPacks) {
			if (item.Count > 0 ) {
				item.Count = 0;
			}
		}
		foreach (ShopItem item in m_SoftCurrencyPacks) {
			if (item.Count > 0 ) {
				item.Count = 0;
			}
		}
	    foreach (ShopItem item in m_hats)
	    {
	        if (item.Count > 0 )
	        {
	            item.Count = 0;
	        }
	    }
	}

    /// <summary>
    /// Unloads resources of the general item list only; currency packs and hats keep their caches.
    /// </summary>
    public void UnloadMTXItems()
    {
        foreach (ShopItem item in m_Items)
        {
            item.UnloadResources();
        }
    }

    public void UnloadHats()
    {
        foreach (ShopItem hat in m_hats)
        {
            hat.UnloadResources();
        }
    }

    private List<ShopItem> SortItemList(List<ShopItem> itemList)
    {
        itemList.Sort((p1, p2) => p1.m_selectionIndex.CompareTo(p2.m_selectionIndex));
       
		return itemList;
    }
}
