/*
 * Confirms the purchase of one shop item with in-game currency. SetItem must be called first; it
 * fills the title, cost, icon and currency marker from the item or from its alternative purchase.
 * BuyItem and Cancel defer to _buyItem and _cancel after the button-press delay. _buyItem charges
 * the player and grants the item by type, then both paths play the exit animation and destroy the
 * popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuyPopup : MonoBehaviour
{
	// Variables
	private ItemDataBank.ShopItem m_item;

	[SerializeField]
	private Collider m_NoInput;
	[SerializeField]
	private GameObject m_HCIcon;
	[SerializeField]
	private GameObject m_SCIcon;
	[SerializeField]
	private SpriteText m_title;
	[SerializeField]
	private SpriteText m_cost;
	[SerializeField]
	private SpriteText m_description;
	[SerializeField]
	private Renderer m_icon;
	[SerializeField]
	private Transform m_dofTransform;
	[SerializeField]
	private AnimationClip m_exitAnim;
	[SerializeField]
	private UIButton m_CancelButton;
	[SerializeField]
	private UIButton m_BuyButton;
	[SerializeField]
	private AudioClip m_buySfx;

	/// <summary>
	/// When true, cost and currency come from m_alternativePurchase instead of the item itself; set
	/// by SetItem.
	/// </summary>
	private bool m_useAlternativePurchase = false;
	
	// Events and Delegates
	public static event Action popupClosed;

	// Functions
	private void Awake()
	{
		// Both the intro and exit animations play at double speed. Input returns after half the
		// intro clip's length, which is the time the sped-up intro takes; for example, a 1 s clip
		// plays in 0.5 s.
		animation[animation.clip.name].speed *= 2;
		animation[m_exitAnim.name].speed *= 2;
		Invoke( "EnableInputs", animation[animation.clip.name].length / 2.0f );
	}

	public void SetItem(ItemDataBank.ShopItem item, string itemValues = "", bool useAlternativePurchase = false)
	{
		m_useAlternativePurchase = useAlternativePurchase;
		m_item = item;

		int cost = m_useAlternativePurchase ? Number.Parse( m_item.m_alternativePurchase.Cost ) : Number.Parse( m_item.Cost );

		m_title.Text = Language.Get( item.NameLoc );
		m_cost.Text = cost.ToString();

		// Shows and characters are cast to their data classes for their own icon material and
		// confirmation text. Other items use IconMaterial, or else put Icon onto the existing
		// material.
		if ( item.Type == ItemDataBank.ShopItem.ItemType.Show )
		{
			m_icon.material = ((ShowData)m_item).BuyIconMaterial;
			UI.SetText( m_description, "Do you want to unlock this show?" );
		}
		else if ( item.Type == ItemDataBank.ShopItem.ItemType.Character )
		{
			m_icon.material = ((CharacterSelectionData)m_item).portraitLargeMaterial;
			UI.SetText( m_description, "Do you want to unlock this character?" );
		}
		else if ( item.IconMaterial != null )
		{
			m_icon.material = item.IconMaterial;
		}
		else
		{
			Debug.LogWarning( "Using texture, can a material be supplied instead?" );
			m_icon.material.mainTexture = item.Icon;
		}

		m_HCIcon.active = false;
		m_SCIcon.active = false;
		
		ItemDataBank.Currency currencyType = useAlternativePurchase ? item.m_alternativePurchase.CostType : item.CostType;

		// Only hard and soft currency get a marker; any other cost type leaves both markers
		// hidden.
		switch ( currencyType )
		{
		case ItemDataBank.Currency.HardCurrency:
			m_HCIcon.active = true;
			break;
		case ItemDataBank.Currency.SoftCurrency:
			m_SCIcon.active = true;
			break;
		}
		
		// The extra item values text renders only when it is non-empty, and only if the popup has
		// this child.
		Transform tr = transform.FindChild("DescriptionPanel/Desc");
		if( tr )
		{
			tr.renderer.enabled = !String.IsNullOrEmpty( itemValues );
			SpriteText desc = tr.GetComponent<SpriteText>();
			desc.Text = itemValues;
		}

	}

	/// <summary>
	/// The buy button is disabled at once so a second press cannot start another purchase during
	/// the delay.
	/// </summary>
	private void BuyItem()
	{
		UIManager.instance.enabled = false;
		m_BuyButton.controlIsEnabled = false;

		Invoke( "_buyItem", UI.HandleButtonPress() );
	}

	private void Cancel()
	{
		UIManager.instance.enabled = false;

		Invoke( "_cancel", UI.HandleButtonPress() );
	}

	private void _buyItem()
	{
		int cost = m_useAlternativePurchase ? Number.Parse( m_item.m_alternativePurchase.Cost ) : Number.Parse( m_item.Cost );

		
		// Items whose own cost type is ComingSoon do nothing here.
		if ( m_item.CostType == ItemDataBank.Currency.ComingSoon )
		{
			return;
		}

		ItemDataBank.Currency currency = m_useAlternativePurchase ? m_item.m_alternativePurchase.CostType : m_item.CostType;
		
		m_CancelButton.controlIsEnabled = false;
		m_BuyButton.controlIsEnabled = false;
		
		// Hard currency is deducted here and the item granted by type, then announced with its
		// cost and the currency name. Soft currency only records the spend, unlocks characters and
		// shows, and passes the item to GameManager.BuyItem.
		switch ( currency )
		{
		case ItemDataBank.Currency.HardCurrency:
			
			GameManager.Instance.IncrementHardCurrency( -cost );
			GameManager.Instance.m_userData.m_hardCurrencySpent += cost;
			
			// purchase code thing
			switch ( m_item.Type )
			{
				case ItemDataBank.ShopItem.ItemType.SoftCurrency:
					GameManager.Instance.IncrementSoftCurrency( m_item.Value );
					GameManager.Instance.m_userData.m_softCurrencyCollected += (int)m_item.Value;
					GameManager.Instance.SaveGame();
					break;
				case ItemDataBank.ShopItem.ItemType.SeasonPass1:
					m_item.Count = m_item.Value;
					GameManager.Instance.UnlockSeason( 1 );
					break;
				case ItemDataBank.ShopItem.ItemType.SeasonPass2:
					m_item.Count = m_item.Value;
					GameManager.Instance.UnlockSeason( 2 );
					break;
				case ItemDataBank.ShopItem.ItemType.StyleBonus:
					m_item.Count += m_item.Value;
					GameManager.Instance.SaveGame();
					break;
				case ItemDataBank.ShopItem.ItemType.Character:
					GameManager.Instance.UnlockCharacter( (CharacterSelectionData)m_item );
					break;
				case ItemDataBank.ShopItem.ItemType.Show:
					GameManager.Instance.UnlockShow( (ShowData)m_item );
					break;
			}

			//announce event purchase
			List<string> appEventDataArray = new List<string>();
			appEventDataArray.Add( m_item.id );
			appEventDataArray.Add( cost.ToString() );
			appEventDataArray.Add( GameManager.Instance.HardCurrency.m_name );

			ApplicationEventManager.Instance.DispatchEvent( new AppEvent(AppEvent.Type.Shop_ItemPurchased, appEventDataArray));
			
			audio.PlayOneShot( m_buySfx );
			// Destruction waits at least as long as the purchase sound.
			_cancel( m_buySfx.length );
			break;
		case ItemDataBank.Currency.SoftCurrency:
				
			GameManager.Instance.m_userData.m_softCurrencySpent += cost;
			
			switch ( m_item.Type )
			{
				case ItemDataBank.ShopItem.ItemType.Character:
					GameManager.Instance.UnlockCharacter( (CharacterSelectionData)m_item );
					break;
				case ItemDataBank.ShopItem.ItemType.Show:
					GameManager.Instance.UnlockShow( (ShowData)m_item );
					break;
			}
		
			// then do the purchase
			GameManager.Instance.BuyItem( m_item, m_useAlternativePurchase );
			
			_cancel();

			break;
		}
	}
	
	private void _cancel()
	{
		_cancel( 0.0f );
	}
	
	/// <summary>
	/// Turns on the m_NoInput collider, plays the exit animation, and destroys the popup after
	/// minDelay or 0.4 s, whichever is longer. For example, a 1.2 s sound gives 1.2 s, and 0 gives
	/// 0.4 s.
	/// </summary>
	private void _cancel( float minDelay )
	{
		m_NoInput.enabled = true;
		
		animation.Play( m_exitAnim.name );
		
		m_CancelButton.controlIsEnabled = false;
		m_BuyButton.controlIsEnabled = false;
		
		Destroy( gameObject, Mathf.Max( minDelay, 0.4f ) );
	}

	/// <summary>
	/// Raises the static popupClosed event for any listeners.
	/// </summary>
	private void Close()
	{
		if ( popupClosed != null )
		{
			popupClosed();
		}
	}

	private void EnableInputs()
	{
		UIManager.instance.enabled = true;
	}
}
