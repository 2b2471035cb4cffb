/*
 * Shows a popup of currency packs and runs Android in-app purchases for them. ShowHard picks hard
 * or soft packs and marks the popup dirty. Setup then fills each BuyPanel from that list,
 * subscribes to the GoogleIABManager events and starts billing. The billing-supported handler
 * queries inventory for the packs' IAP ids, and the inventory handler fills in prices and enables
 * buying. Buy defers to BuyInternal, which maps the focused button back to its item and starts a
 * store purchase; success, after consumption for consumables, ends in HandlePurchase, which
 * credits the player and restores input. Cancel reports the exit, unbinds the handlers and unloads
 * pack resources.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using UnityEngine;

public class BuyCurrencyPopup : MonoBehaviour
{
	/// <summary>
	/// One on-screen pack slot. Setup toggles the icons and texts under menuPanel by child name,
	/// BuyInternal matches buyButton against the UI focus, and the button's parent is hidden once
	/// the item's MaxCount is reached. shopItem is filled at run time by Setup, not in the
	/// Inspector.
	/// </summary>
	[Serializable]
	public class BuyPanel
	{
		public GameObject menuPanel;
		public GameObject buyButton;
		
		[HideInInspector]
		public ItemDataBank.ShopItem shopItem;
	}

	// Variables

	[SerializeField]
	private List<BuyPanel> m_buyPanels;
	[SerializeField]
	private GameObject m_loader;
	
	/// <summary>
	/// True shows hard-currency packs and false shows soft ones; Setup reads it to choose both the
	/// item list and the icons.
	/// </summary>
	public bool m_displayHard;
	/// <summary>
	/// Item the current purchase was started for; BuyInternal sets it and VerifyReceipt reads its
	/// IAP id for event data and comparison.
	/// </summary>
	private ItemDataBank.ShopItem m_SelectedItem;

	/// <summary>
	/// Pack list chosen in Setup; the id lookup, the inventory query and the resource unload all
	/// walk this list, so Setup must have run first.
	/// </summary>
	private List<ItemDataBank.ShopItem> m_shopItemList;

	public event Action buyCompleteCallback;
	public event Action closeCallback;

	private List<GoogleSkuInfo> m_googleSKUs;
	/// <summary>
	/// Owned purchases from the last successful inventory query; BuyInternal aborts when the chosen
	/// product id appears here.
	/// </summary>
	private List<GooglePurchase> m_googlePurchases;

	/// <summary>
	/// Gates Buy: it is set only by a successful inventory query, and is cleared by every Setup and
	/// by any billing or query failure.
	/// </summary>
	private bool m_enableBuy = false;

	/// <summary>
	/// Set by HandlePurchase and reported in the exit event sent by Cancel.
	/// </summary>
	private bool m_hasBoughtSomething = false;

	/// <summary>
	/// Starts true so the first ShowHard and Setup go through; ShowHard sets it again whenever it
	/// accepts a change.
	/// </summary>
	private bool m_dirty = true;
	
	/// <summary>
	/// Returns false and does nothing when the requested kind already matches and the popup is not
	/// dirty. Otherwise it records the kind, marks the popup dirty so Setup will rebuild, and
	/// dispatches the popup-entered event with null data.
	/// </summary>
	public bool ShowHard( bool val, string wantedItemId )
	{
		if ( m_displayHard == val && !m_dirty )
		{
			return false;
		}

		m_displayHard = val;
		m_dirty = true;

		List<string> details = new List<string>();
		details.Add( "wantedItem" );
		details.Add( wantedItemId );
		ApplicationEventManager.Instance.DispatchEvent( new AppEvent( AppEvent.Type.UI_CurrencyPopupEntered, null ) );

		return true;
	}

	private void Start()
	{
		// resize text if the localized language is larger than what the text panel will allow.
		foreach (SpriteText text in GetComponentsInChildren<SpriteText>() )
		{
			// Children whose userData is empty keep the text they already have.
			if ( text.userData != string.Empty )
			{
				UI.SetText( text, text.userData );
			}
		}
	}

	private void OnDestroy()
	{
		UnbindHandlers();
	}

	/// <summary>
	/// Tells UnbindHandlers whether there is anything to detach, so OnDestroy after Cancel does not
	/// unsubscribe or unbind the service a second time.
	/// </summary>
	private bool m_handlersBound = false;
	
	/// <summary>
	/// Cleared by Close so the next opening can run Setup again.
	/// </summary>
	private bool m_isSetup = false;	// guard to prevent setting up too many times
	
	/// <summary>
	/// Call after ShowHard, which picks the list. Returns early when the popup is not dirty or is
	/// already set up, so the panels are built once per opening.
	/// </summary>
	public void Setup()
	{
		if ( m_dirty == false || m_isSetup )
		{
			return;
		}

		m_isSetup = true;

		// These two pack slots are hidden on every setup, whichever list is shown.
		transform.FindChild("PlinthLeft/CurrencyPack05").gameObject.SetActiveRecursively(false);
		transform.FindChild("PlinthRight/CurrencyPack06").gameObject.SetActiveRecursively(false);

		// Buying stays off until HandleIABQueryInventorySucceededEvent turns it on.
		m_enableBuy = false;
		
		m_loader.SetActiveRecursively(false);

		m_shopItemList = m_displayHard ? ItemDataBank.Instance.HardCurrencyPacks : ItemDataBank.Instance.SoftCurrencyPacks;
		
		int len = m_shopItemList.Count;
		
		// When the counts differ, only the first min(items, panels) panels get items; for example,
		// 6 packs and 4 panels fill panels 0 to 3. Any panel beyond the item count keeps its
		// earlier shopItem, which the loop below still reads.
		if ( m_shopItemList.Count != m_buyPanels.Count )
		{
			Debug.LogWarning( "shopitems number is different than what can be display" );
			len = Mathf.Min( m_shopItemList.Count, m_buyPanels.Count );
		}

		for (int i = 0; i < len; i++ )
		{
			m_buyPanels[i].shopItem = m_shopItemList[i];
		}
		
		foreach ( BuyPanel buyPanel in m_buyPanels )
		{
			GameObject panel = buyPanel.menuPanel;
			
			_show( panel, "CurrencyIcon", m_displayHard );
			_show( panel, "SCCurrencyIcon", !m_displayHard );

			GameObject go = panel.transform.FindChild("ItemDescriptionText").gameObject;
			go.GetComponent<SpriteText>().Text = Language.Get(buyPanel.shopItem.DescriptionLoc);
			
			go = buyPanel.menuPanel.transform.FindChild("BuyButtonAnimParent/BuyStarButtonMTX/ItemTitleText").gameObject;
			// Placeholder label until the inventory handler writes each item's store price.
			go.GetComponent<SpriteText>().Text = "$--,--";
			
			bool bestValue = false;
			bool goodValue = false;
			bool favourite = false;
			
			// At most one badge shows: Favourite takes priority over BestValue, which takes
			// priority over GoodValue.
			if ( buyPanel.shopItem.Favourite ) 
			{			
				favourite = true;
			}
			else if ( buyPanel.shopItem.BestValue )
			{
				bestValue = true;
			}
			else if ( buyPanel.shopItem.GoodValue )
			{
				goodValue = true;
			}
			
			_show( panel, "FavouriteIcon", favourite );
			_show( panel, "BestValueIcon", bestValue );
			_show( panel, "GoodValueIcon", goodValue );
	
			// check for owned currency too as it does not reset
			//In the case of currency packs, no buy button will be shown.
			bool maxReached = ( buyPanel.shopItem.MaxCount != 0 && buyPanel.shopItem.Count >= buyPanel.shopItem.MaxCount );
			// A MaxCount of 0 means no cap. With MaxCount 1 and Count 1, the button row is hidden
			// and the owned overlay is shown.
			if ( maxReached )
			{
				buyPanel.buyButton.transform.parent.gameObject.SetActiveRecursively(false);
			}
			_show( panel, "OwnedOvelay", maxReached );
		}

		// Set before subscribing so that UnbindHandlers detaches these handlers on Cancel or
		// destroy.
		m_handlersBound = true;

		GoogleIABManager.billingSupportedEvent += HandleIABBillingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent += HandleIABBillingNotSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent += HandleIABQueryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent += HandleIABQueryInventoryFailedEvent;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += HandleIABPurchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseSucceededEvent += HandleIABPurchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent += HandleIABPurchaseFailedEvent;
		GoogleIABManager.consumePurchaseSucceededEvent += HandleIABConsumePurchaseSucceededEvent;
		GoogleIABManager.consumePurchaseFailedEvent += HandleIABConsumePurchaseFailedEvent;
		// init runs after all subscriptions so the billing-supported or not-supported callback
		// finds its handler already attached.
		GoogleIAB.init( AppSettings.AndroidPublicKey );
	}

	/// <summary>
	/// Toggles the named child of pan. A null panel or a missing child is skipped without error, so
	/// panels that lack some icon still work.
	/// </summary>
	private void _show(GameObject pan, string name, bool display )
	{
		if ( pan == null )
		{
			return;
		}
		Transform currencyIcon  = pan.transform.FindChild(name);
		if ( currencyIcon == null )
		{
			return;
		}
		currencyIcon.gameObject.SetActiveRecursively(display);
	}
	/// <summary>
	/// Enables or disables the whole UI manager, which blocks every button while a purchase is
	/// under way.
	/// </summary>
	void EnableInputs(bool val)
	{
		UIManager.instance.enabled = val;
	}
	
	/// <summary>
	/// Button handler. Until an inventory query has succeeded, it only shows the
	/// purchasing-disabled popup. Otherwise it locks input and runs BuyInternal after the delay
	/// that UI.HandleButtonPress returns.
	/// </summary>
	private void Buy()
	{
		if ( m_enableBuy == false )
		{
			DialogueManager.DisplayPopup( "PurchasingDisabled");
			return;
		}
		
		EnableInputs(false);
		
		Invoke("BuyInternal", UI.HandleButtonPress( ));
	}
	
	/// <summary>
	/// Finds the item by comparing the focused transform's object with each panel's buyButton, so
	/// focus must still be on the pressed button when the delay ends.
	/// </summary>
	private void BuyInternal()
	{
		Transform t = UIManager.instance.FocusTransform;
		
		m_SelectedItem = null;
		
		foreach ( BuyPanel buyPanel in m_buyPanels )
		{
			if ( buyPanel.buyButton == t.gameObject ) 
			{
				m_SelectedItem = buyPanel.shopItem;
				break;
			}
		}
		
		if ( m_SelectedItem != null )
		{
			// Continues only for items that are uncapped or under their cap, that cost cash, and
			// only on Android; every other case falls through to restore input without buying.
			if ( m_SelectedItem.Count < m_SelectedItem.MaxCount || m_SelectedItem.MaxCount == 0 )
			{
				bool isCurrency = ( m_SelectedItem.CostType == ItemDataBank.Currency.Cash) ;
				if ( isCurrency && Application.platform == RuntimePlatform.Android )
				{
					// A product id already in the owned purchases list aborts the purchase and
					// restores input.
					foreach ( GooglePurchase item in m_googlePurchases )
					{
						if ( m_SelectedItem.IAPId == item.productId )
						{
							Log( "IAB: Trying to purchase an already owned product: " + m_SelectedItem.IAPId + ", aborting" );
							EnableInputs(true);
							return;
						}
					}
					
					// _loaderVisibles
					m_loader.SetActiveRecursively(true);
					
					Log( "IAB: Trying to purchase product: " + m_SelectedItem.IAPId );
					// Input stays locked and the loader stays visible until a purchase or consume
					// handler completes or fails.
					GoogleIAB.purchaseProduct( m_SelectedItem.IAPId );
					m_isPurchasing = true;
					
					return;
				}
			}
		}
		
		EnableInputs(true);
	}

	/// <summary>
	/// Set while a store purchase is open; HandlePurchase and both failure handlers clear it.
	/// </summary>
	private bool m_isPurchasing = false;
	
	private void Update()
	{
		if ( m_isPurchasing ) 
		{
		}
	}
	
	/// <summary>
	/// Case-sensitive match on IAP id. Returns the first matching item in m_shopItemList, or null
	/// when none matches.
	/// </summary>
	private ItemDataBank.ShopItem FindShopItemFromInAppId( string inAppId )
	{
		foreach ( ItemDataBank.ShopItem item in m_shopItemList )
		{
			if ( string.Compare( item.IAPId, inAppId ) == 0 )
			{
				return item;
			}
		}
		return null;
	}

	/// <summary>
	/// Button handler: locks input, runs Cancel after the press delay, and clears m_isSetup so a
	/// later Setup rebuilds the panels.
	/// </summary>
	private void Close()
	{
		UIManager.instance.enabled = false;

		Invoke( "Cancel", UI.HandleButtonPress( ) );
		
		m_isSetup = false;
	}

	/// <summary>
	/// Detaches every handler that Setup attached and unbinds the billing service; the flag makes
	/// any repeat call do nothing.
	/// </summary>
	private void UnbindHandlers()
	{		
		if ( m_handlersBound )
		{	
			GoogleIABManager.billingSupportedEvent -= HandleIABBillingSupportedEvent;
			GoogleIABManager.billingNotSupportedEvent -= HandleIABBillingNotSupportedEvent;
			GoogleIABManager.queryInventorySucceededEvent -= HandleIABQueryInventorySucceededEvent;
			GoogleIABManager.queryInventoryFailedEvent -= HandleIABQueryInventoryFailedEvent;
			GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= HandleIABPurchaseCompleteAwaitingVerificationEvent;
			GoogleIABManager.purchaseSucceededEvent -= HandleIABPurchaseSucceededEvent;
			GoogleIABManager.purchaseFailedEvent -= HandleIABPurchaseFailedEvent;
			GoogleIABManager.consumePurchaseSucceededEvent -= HandleIABConsumePurchaseSucceededEvent;
			GoogleIABManager.consumePurchaseFailedEvent -= HandleIABConsumePurchaseFailedEvent;
			
			GoogleIAB.unbindService();

			m_handlersBound = false;
		}
	}
	
	/// <summary>
	/// Leaves input disabled, so whoever handles closeCallback decides what happens next. The exit
	/// event carries "Purchase" and the bought flag as text, for example "True".
	/// </summary>
	private void Cancel()
	{
		UIManager.instance.enabled = false;
		if ( closeCallback != null )
		{
			closeCallback();
		}

		List<string> appEventData = new List<string>();
		appEventData.Add( "Purchase" );
		appEventData.Add( m_hasBoughtSomething.ToString() );
		ApplicationEventManager.Instance.DispatchEvent( new AppEvent( AppEvent.Type.UI_CurrencyPopupExited, appEventData ) );

		UnbindHandlers();

		// garbage collect all resources of shop preview items
		foreach ( ItemDataBank.ShopItem item in m_shopItemList )
		{
			item.UnloadResources( );
		}
	}

	private bool IsInAppItemRetrieved( string inAppItemId )
	{
		return true;
	}
	
	/// <summary>
	/// Common end of every purchase. Event data is id, Value, price and currency code, and each
	/// type then appends a currency name. Hard and soft packs add Value to the balance and the
	/// collected total, then save; StyleBonus sets Count to Value. Any other type credits nothing
	/// but still refreshes its panel and ends the purchase.
	/// </summary>
	private void HandlePurchase( ItemDataBank.ShopItem shopItem, string price,  string currencyCode )
	{
		List<string> appEventData = new List<string>();
		appEventData.Add( shopItem.id );
		appEventData.Add( shopItem.Value.ToString() );
		
		appEventData.Add( price );
		appEventData.Add( currencyCode );

		switch( shopItem.Type )
		{
			case ItemDataBank.ShopItem.ItemType.HardCurrency:
				GameManager.Instance.m_userData.m_hardCurrencyCollected += (int)shopItem.Value;
				
				GameManager.Instance.IncrementHardCurrency( shopItem.Value );
				GameManager.Instance.SaveGame();
				//announce iap purchase
				
				appEventData.Add( GameManager.Instance.HardCurrency.m_name );
				
				ApplicationEventManager.Instance.DispatchEvent( new AppEvent(AppEvent.Type.Shop_CurrencyPurchased, appEventData));

				break;
			case ItemDataBank.ShopItem.ItemType.SoftCurrency:
				GameManager.Instance.IncrementSoftCurrency( shopItem.Value );
				GameManager.Instance.m_userData.m_softCurrencyCollected += (int)shopItem.Value;
				GameManager.Instance.SaveGame();

				appEventData.Add( GameManager.Instance.SoftCurrency.m_name );
				
				ApplicationEventManager.Instance.DispatchEvent( new AppEvent(AppEvent.Type.Shop_CurrencyPurchased, appEventData) );
				break;
			case ItemDataBank.ShopItem.ItemType.StyleBonus:
				shopItem.Count = shopItem.Value;
				GameManager.Instance.SaveGame();

				appEventData.Add( GameManager.Instance.SoftCurrency.m_name );
				
				ApplicationEventManager.Instance.DispatchEvent( new AppEvent(AppEvent.Type.Shop_CurrencyPurchased, appEventData) );
				break;
		}
		
		// disable buy button if owned
		foreach ( BuyPanel buyPanel in m_buyPanels )
		{
			// Only the panel holding this same item object is refreshed.
			if ( buyPanel.shopItem == shopItem ) 
			{
				bool maxReached = ( shopItem.MaxCount != 0 && shopItem.Count >= shopItem.MaxCount );
				if ( maxReached )
				{
					buyPanel.buyButton.transform.parent.gameObject.SetActiveRecursively(false);
				}
				_show( buyPanel.menuPanel, "OwnedOvelay", maxReached );
				
				break;
			}
		}
		
		// The remaining steps close out the state that Buy set: loader off, input back, purchasing
		// flag cleared, and then the caller is notified.
		m_hasBoughtSomething = true;
		
		audio.Play();
		m_loader.SetActiveRecursively(false);
		EnableInputs(true);
		m_isPurchasing = false;
		
		if ( buyCompleteCallback != null )
		{
			buyCompleteCallback();
		}
	}

	private void StoreLog( string msg )
	{
	}
	
	/// <summary>
	/// Decodes Base64 and reads the bytes as UTF-8. Malformed input makes Convert.FromBase64String
	/// throw a FormatException.
	/// </summary>
	private string DecodeStringBase64( string encoded )
	{
		byte[] bytes = Convert.FromBase64String(encoded);
		string replyValue = System.Text.Encoding.UTF8.GetString(bytes);
		return replyValue;
	}

	/// <summary>
	/// Encodes with ASCII, so each non-ASCII character becomes '?' before Base64 encoding.
	/// </summary>
	private string EncodeStringBase64( string toencode )
	{
		System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
		byte[] toEncodeAsBytes = encoding.GetBytes(toencode);
		string replyValue  = System.Convert.ToBase64String(toEncodeAsBytes);
		
		return replyValue;
	}
	
	/// <summary>
	/// When the setting lists several servers separated by ';', one is picked at random and empty
	/// entries are skipped. For example, three entries give each a 1 in 3 chance, because the int
	/// overload of Random.Range excludes its max.
	/// </summary>
	private string GetReceiptVerificationURL()
	{
		string serverURL = m_receiptVerificationServerURI;
		
		if ( serverURL.Contains(";") ) 
		{
			char[] delimiter = {';'};
			string[] uris = serverURL.Split( delimiter, StringSplitOptions.RemoveEmptyEntries );
			serverURL = uris[UnityEngine.Random.Range( 0, uris.Length )];
		}
		
		StoreLog( "server to post to: " + serverURL );
		return serverURL;
	}
	
	
	
	
	
	private string m_receiptVerificationServerURI = "http://receipt-verify.example/;http://receipt-verify-01.example/;http://receipt-verify-02.example/";

	#region Android billing event handlers

	/// <summary>
	/// Queries inventory for every pack with a non-empty IAP id; items without an id are left out
	/// of the query.
	/// </summary>
	private void HandleIABBillingSupportedEvent ()
	{
		Log( "IAB: Billing supported" );
		
		List<string> skusList = new List<string>();
		
		foreach ( ItemDataBank.ShopItem item in m_shopItemList )
		{
			if ( string.IsNullOrEmpty( item.IAPId ) == false )
			{
				skusList.Add( item.IAPId);
			}
		}
		
		GoogleIAB.queryInventory( skusList.ToArray() );
	}


	private void HandleIABBillingNotSupportedEvent (string reason)
	{
		Log( "IAB: Billing NOT supported: " + reason );
		
		m_enableBuy = false;
	}
	
	
	/// <summary>
	/// Stores the purchases and SKUs, copies each store price string into the Cost of the matching
	/// item, then writes every panel's Cost as its price label. Items with no SKU keep their
	/// previous Cost.
	/// </summary>
	private void HandleIABQueryInventorySucceededEvent ( List<GooglePurchase> purchases, List<GoogleSkuInfo> skus )
	{
		Log ( "IAB: Query inventory succeeded, #purchases: " + purchases.Count + " #skus: " + skus.Count );
		
		m_enableBuy = true;
		
		m_googlePurchases = purchases;
		m_googleSKUs = skus;
		foreach ( GoogleSkuInfo item in m_googleSKUs )
		{
			ItemDataBank.ShopItem shopItem = FindShopItemFromInAppId( item.productId );
			if ( shopItem != null )
			{
				shopItem.Cost = item.price;
			}
		}
		
		
		foreach ( BuyPanel buyPanel in m_buyPanels )
		{
			// display price according to shopitem
			GameObject go = buyPanel.menuPanel.transform.FindChild("BuyButtonAnimParent/BuyStarButtonMTX/ItemTitleText").gameObject;
			go.GetComponent<SpriteText>().Text = buyPanel.shopItem.Cost.ToString();
		}
		
		m_enableBuy = true;
	}
	
	
	private void HandleIABQueryInventoryFailedEvent ( string reason )
	{
		Log ( "IAB: Failed product query: " + reason );
		
		m_enableBuy = false;
	}
	
	void HandleIABPurchaseCompleteAwaitingVerificationEvent ( string purchaseData, string signature )
	{
	}

	
	/// <summary>
	/// Consumables are consumed first and credited only in the consume-success handler;
	/// non-consumables are credited here straight away.
	/// </summary>
	private void HandleIABPurchaseSucceededEvent( GooglePurchase purchase )
	{
		Log ( "IAB: Purchase succeeded: " + purchase.productId );
		
		ItemDataBank.ShopItem shopItem = FindShopItemFromInAppId( purchase.productId );
		
		if ( shopItem.IsConsumable )
		{
			GoogleIAB.consumeProduct ( purchase.productId );
		}
		else
		{
			// disable Buy button and make note in the item that it has been bought
			// so that app knows it has to check so to not show the Buy button next time it boots.
		
			string priceValue = string.Empty;
			string currencyCode = string.Empty;
			
			// The result of ParsePrice is ignored; if parsing fails, the price sent is "0" with an
			// empty currency code.
			ParsePrice( shopItem.Cost, out priceValue, out currencyCode );

			HandlePurchase( shopItem, priceValue, currencyCode );
		}
	}
	
	private void HandleIABPurchaseFailedEvent ( string reason )
	{
		Log ( "IAB: Purchase failed: " + reason );
		m_loader.SetActiveRecursively(false);
		EnableInputs(true);
		m_isPurchasing = false;
		//display popup of error
		DialogueManager.DisplayPopup( "PurchaseFailed");
	}
	
	
	/// <summary>
	/// Credits the consumed product, using the price parsed from the store string that the
	/// inventory query put into Cost.
	/// </summary>
	private void HandleIABConsumePurchaseSucceededEvent ( GooglePurchase purchase )
	{
		Log ( "IAB: Consume Purchase successful: " + purchase.productId );

		ItemDataBank.ShopItem shopItem = FindShopItemFromInAppId( purchase.productId );
		
		// disable Buy button and make note in the item that it has been bought
		// so that app knows it has to check so to not show the Buy button next time it boots.
		
		string priceValue = string.Empty;
		string currencyCode = string.Empty;
		
		ParsePrice( shopItem.Cost, out priceValue, out currencyCode );
		
		HandlePurchase( shopItem, priceValue, currencyCode );
	}
	
	/// <summary>
	/// Resets the purchase state but, unlike a failed purchase, shows no popup.
	/// </summary>
	private void HandleIABConsumePurchaseFailedEvent ( string reason )
	{
		Log ( "IAB: Consume Purchase failed: " + reason );
	
		m_loader.SetActiveRecursively(false);
		EnableInputs(true);
		m_isPurchasing = false;
	}
	
	
	/// <summary>
	/// Coroutine. With no network it ends after one frame. Otherwise it Base64-encodes the JSON of
	/// hashed, posts it as the receipt form field to a randomly chosen server, and polls once per
	/// frame until the request is done. It then dispatches success when a 200 response decodes to
	/// the selected item's IAP id, failure when the decoded text differs, and error for any other
	/// response. It reads m_SelectedItem, so BuyInternal must have set it.
	/// </summary>
	IEnumerator VerifyReceipt( Hashtable hashed )
	{
		if ( Application.internetReachability == NetworkReachability.NotReachable )
		{
			yield return null;
		}
		else 
		{		
			
			string serverURL = GetReceiptVerificationURL();
						
			// make these into JSON and encode
			string encodedtext = EncodeStringBase64( hashed.toJson());
			
			string postFields = string.Format( "receipt={0}", encodedtext ); 
		
			System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
			byte[] postData = encoding.GetBytes( postFields );
		
			HTTP.Request verifyReq = new HTTP.Request( "post" , serverURL, postData );		
			verifyReq.AddHeader( "content-type", "application/x-www-form-urlencoded" );
			
			verifyReq.Send();
			
			while( !verifyReq.isDone )
			{
				yield return null;
			}
		
			List<string> appEventData = new List<string>();
			appEventData.Add( "Product" );
			appEventData.Add( m_SelectedItem.IAPId );
			
			if ( verifyReq.response != null && verifyReq.response.status == 200 )
			{
				StoreLog( "Encoded: " + verifyReq.response.Text );
				string decodedText = DecodeStringBase64( verifyReq.response.Text );
				
			StoreLog( "Decoded: " + decodedText );
			if ( decodedText.Equals( m_SelectedItem.IAPId ) )
			{
				ApplicationEventManager.Instance.DispatchEvent( new AppEvent(AppEvent.Type.Shop_ReceiptVerify_Success, appEventData) ) ;
			}
			else
			{
				ApplicationEventManager.Instance.DispatchEvent( new AppEvent(AppEvent.Type.Shop_ReceiptVerify_Failure, appEventData) );
			}
		}
		else
		{
				StoreLog( "ERROR: Invalid response received from verification server" );
				ApplicationEventManager.Instance.DispatchEvent( new AppEvent(AppEvent.Type.Shop_ReceiptVerify_Error, appEventData) );
		}
		}
	}
	
	#endregion
	
	/// <summary>
	/// Parses with the device's current culture currency rules, and o_currencySymbol is that
	/// culture's symbol rather than one read from the string. For example, in en-US "$0.99" gives
	/// "0.99" and "$"; a string that does not parse gives "0", an empty symbol and false.
	/// </summary>
	private static bool ParsePrice( string _price, out string o_priceValue, out string o_currencySymbol ) 
	{
		NumberFormatInfo nfi = NumberFormatInfo.CurrentInfo;
		
		decimal parsedValue;
		if ( decimal.TryParse( _price, NumberStyles.Currency, nfi, out parsedValue) )
		{
			o_priceValue = parsedValue.ToString();
			o_currencySymbol = nfi.CurrencySymbol;
			
			return true;
		}
		
		o_priceValue = "0";
		o_currencySymbol = string.Empty;
		
		return false;
	}
	
	
	private void Log( string str )
	{
	}
}

public class StoreKitProduct
{
	public StoreKitProduct(){}
}
