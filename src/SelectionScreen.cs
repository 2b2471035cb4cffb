/*
 * Builds a row of TV slots from the first prefab in Screens and fills each slot with a show's
 * state: locked or unlocked, coming soon, price, stars and buy buttons. Each child index of
 * m_screens is one slot, holding a "TV" subtree and an "Empty" sibling. Subclasses override the
 * parameterless UpdateTVContent to call the per-slot overload, and PlayEnterAnim and OnPopupClosed
 * both run that refresh. BuyShow, ResetTVText and OnPopupClosed share _tv, _sd, buying and the two
 * highlight flags. A purchase either opens a BuyPopup and waits for its close event, or flashes
 * the cost when the player cannot pay. Setup must run after OnAwake, because it reparents the
 * instantiated m_screens.
 */
using System;
using UnityEngine;

public class SelectionScreen : UIPage
{

	public GameObject[] Screens;
	
	public AnimationClip	TVIntro;
	public AnimationClip	TVExit;
	
	protected GameObject m_screens;
	
	public SpriteText TitleBox;

	[SerializeField]
	protected GameObject m_buyPopupPrefab = null;
	[SerializeField]
	protected AnimationClip m_exitForPopup;
	
	[SerializeField]
	private Color m_unlockTextColor;
	[SerializeField]
	private Color m_lockTextColor;
	[SerializeField]
	private Material m_unlockMaterial = null;
	[SerializeField]
	private Material m_lockMaterial = null;
	[SerializeField]
	private AudioClip m_validPurchaseSfx;
	[SerializeField]
	private AudioClip m_invalidPurchaseSfx;
	
	protected bool m_isWaitingToPlay;
	protected bool buying;
	
	private Transform _tv;
	private ShowData _sd;
	private bool m_highlightCost = false;
	private bool m_highlightHC = false;

	GameObject m_popup = null;

	/// <summary>
	/// Shows either the TV subtree or the "Empty" placeholder of slot i. It returns the TV's HitBox
	/// only when the slot is enabled, and null otherwise.
	/// </summary>
	public GameObject EnableScreen(int i, bool isEnabled)
	{
            Transform objt = m_screens.transform.GetChild(i).gameObject.transform.Find("TV");
	
	    objt.gameObject.SetActiveRecursively(isEnabled);
	    objt.parent.Find("Empty").gameObject.SetActiveRecursively(!isEnabled);
            
	    if(!isEnabled)
            return null;
            
	    return objt.Find("HitBox").gameObject;

	}

	private void ShowCurrencyPopup()
	{
	    print("Hello");
	}

	/// <summary>
	/// Only Screens[0] is instantiated, so the array needs at least one prefab.
	/// </summary>
	protected override void OnAwake()
	{
		
        m_screens = GameObject.Instantiate(Screens[0]) as GameObject;
		PreRenderer.Instance.PreRender(m_screens);


		Animation anim;
		anim = m_screens.animation;
		if (anim != null)
		{
			// The intro plays at double speed. Update later copies this speed onto the page's own
			// animations.
			anim.Play(TVIntro.name);
			anim[TVIntro.name].speed *= 2.0f;
		}

		
	}


	/// <summary>
	/// Replays the TV intro forwards from the start and then refreshes every slot's content before
	/// the base page animation runs.
	/// </summary>
	public override float PlayEnterAnim()
	{

		Animation anim;
		anim = m_screens.animation;

		if (anim != null)
		{
			
			AnimationState state = anim[TVIntro.name];
			// PlayExitAnimNoEvent leaves this state with a negative speed. Flipping the sign keeps
			// the doubled magnitude but makes the clip run forwards again.
			state.speed =  (state.speed < 0 ? -state.speed :  state.speed);
			state.time = 0.0f;
			
			anim.clip = TVIntro;
			anim.Play();
		}
		
		
		UpdateTVContent();

		return base.PlayEnterAnim();
	}


/// <summary>
/// Parents the TV row under this page. It reuses the row's old world position as its local
/// position, so that offset now moves with the page.
/// </summary>
public void Setup()
	{
		
		
		Vector3 position = m_screens.transform.position;
		m_screens.transform.parent = gameObject.transform;
		m_screens.transform.localPosition = position;
		
		ShowBackButton(true);
	}


	/// <summary>
	/// Hook for subclasses to refresh every slot. It is empty here.
	/// </summary>
	protected virtual void UpdateTVContent()
	{

	}

    /// <summary>
    /// Hook for subclasses to refresh a single slot. It is empty here.
    /// </summary>
    protected virtual void UpdateTVContent(int i)
    {

    }

	/// <summary>
	/// Walks TV/BuyStarButton/{HC|SC}_IconParent/HitBox inside slot TV_ID. Null is returned only
	/// when that last HitBox is not found.
	/// </summary>
	protected GameObject GetBuyButton(int TV_ID, bool hardCurrency)
	{
        GameObject container = m_screens.transform.GetChild(TV_ID).gameObject;
		Transform TVfolder    = container.transform.Find("TV");
		GameObject TVbuystar  = TVfolder.Find("BuyStarButton").gameObject;
        string suffix = hardCurrency ? "HC_IconParent/HitBox" : "SC_IconParent/HitBox";
		Transform HitBox = TVbuystar.transform.Find(suffix);

        if(HitBox)
            return HitBox.gameObject;

        return null;
	}

    // function that update TV with the required content.
    protected void UpdateTVContent(int TV_ID, bool locked, ShowData shopItem, Texture icon, string textId)
    {

        // An item that is not coming soon and has an empty cost, or a cost that parses to 0,
        // counts as free. The item's own m_isLocked flag is cleared as well, so the unlock
        // persists beyond this call.
        if (shopItem.CostType != ItemDataBank.Currency.ComingSoon)
        {
            if (String.IsNullOrEmpty(shopItem.Cost) || Convert.ToInt32(shopItem.Cost) == 0)
            {
                locked = shopItem.m_isLocked = false;               
            }
        }

      GameObject container = m_screens.transform.GetChild(TV_ID).gameObject;
      Transform TVfolder   = container.transform.Find("TV");
      bool comingSoon = shopItem != null && shopItem.CostType == ItemDataBank.Currency.ComingSoon;
      // True when either currency covers the price. It picks the label plane material and the
      // price colour below.
      bool canAfford = CanAffordShow(shopItem, true) || CanAffordShow(shopItem, false);
      GameObject mainButton = TVfolder.Find("HitBox").gameObject;

      UIButton mainUIButton = mainButton.GetComponent<UIButton>();
      mainUIButton.scriptWithMethodToInvoke = this;
      if (comingSoon)
        mainUIButton.controlIsEnabled = false;

        // A soft-currency show counts as an achievement show when DisplayRosette is true, which in
        // the base class means it is locked. Every other soft-currency show is isScShow.
        bool isAchievementShow = shopItem.CostType == ItemDataBank.Currency.SoftCurrency && DisplayRosette(shopItem);
        bool isScShow = shopItem.CostType == ItemDataBank.Currency.SoftCurrency && !isAchievementShow;

      // update buystar button content
      GameObject TVbuystar = TVfolder.Find("BuyStarButton").gameObject;
      if (TVbuystar)
      {
          // Buy buttons appear only for locked, purchasable shows. Each currency icon gets its own
          // affordability check, so one can look active while the other is greyed out.
          if (comingSoon || !locked)
          {
              TVbuystar.SetActiveRecursively(false);
          }
          else
          {
              SetHitButton("HC", TVbuystar, CanAffordShow(shopItem, true));
              SetHitButton("SC", TVbuystar, CanAffordShow(shopItem, false));
          }

          Transform tvTextBackground = TVfolder.FindChild("TVButtonLabelPlane");
          if (tvTextBackground != null)
          {
              if (!locked || comingSoon)
                  tvTextBackground.gameObject.SetActiveRecursively(false);
              else
                  tvTextBackground.renderer.material = canAfford ? m_unlockMaterial : m_lockMaterial;
          }
      }



        Transform TVminipad = TVfolder.Find("MiniPad");
        if (TVminipad)
        {
            // MiniPad and the stars below use opposite m_isPlayAShow conditions. For an isScShow
            // slot exactly one of the two is visible.
            TVminipad.gameObject.SetActiveRecursively(isScShow && GameManager.Instance.m_isPlayAShow);

            Transform tvTextBackgroundB = TVminipad.FindChild("TVButtonLabelPlaneTrophies");
            if (tvTextBackgroundB != null)
            {
              SetTrophyIcon(tvTextBackgroundB.gameObject, shopItem);
            }
        }

        Transform TVstars = TVfolder.Find("stars");
        if (TVstars)
        {
            TVstars.gameObject.SetActiveRecursively(isScShow && !GameManager.Instance.m_isPlayAShow);

            Transform TVstars2 = TVstars.FindChild("stars");

            // Alpha cutoff drops by 0.1 per earned star. For example, 0 stars gives 0.91 and 3
            // stars gives 0.61, and the lower cutoff reveals more of the star texture.
            TVstars2.renderer.material.SetFloat(("_Cutoff"), 0.91f - (0.1f * GameManager.Instance.GetShowStarCount(shopItem)));
        }

      GameObject priceOverlay = TVfolder.Find("PriceOverlayCard").gameObject;
      if(priceOverlay) {
        // The price card shows only for locked soft-currency shows. Its text is blue when
        // affordable and red when not.
        priceOverlay.SetActiveRecursively(locked && shopItem.CostType == ItemDataBank.Currency.SoftCurrency);
        SpriteText priceText = priceOverlay.GetComponentInChildren<SpriteText>();
        if(priceText) {
          priceText.color = (canAfford) ? new Color(0.192f, 0.361f, 0.702f, 1) : new Color(0.8f, 0.2f, 0.2f);
          SetText(priceText, Number.FormatThousand(shopItem.Cost));
        }
      }

      // update on coming soon video
      Transform onComingSoon = TVfolder.Find("comingSoonOverlayCard");
      // The localized "coming soon" text is written only when the overlay is actually shown.
      if (onComingSoon)
      {
        onComingSoon.gameObject.SetActiveRecursively(comingSoon);
        if(comingSoon)
          onComingSoon.GetComponentInChildren<SpriteText>().Text = Language.Get ("UI_COURSE_COMING_SOON");
      }


      // video screen
      GameObject screen = TVfolder.Find("Screen").gameObject;
      if (screen)
      {
            // The slot's preview image comes from the icon texture passed in by the caller.
            screen.renderer.material.mainTexture = icon;
      }

      // name text in TV screen
      GameObject screenText = TVfolder.transform.Find("Text").gameObject;
      if (screenText)
      {
            SpriteText tvText = screenText.GetComponent<SpriteText>();
        // textId is a localization key and is resolved through Language.Get.
        string txt = Language.Get(textId);
            if (tvText)
        tvText.Text = txt;
      }
    }

    /// <summary>
    /// Configures one currency icon group, with prefix "HC" or "SC", under the buy-star container.
    /// It sets the hit box callback target, picks the valid or invalid purchase sound, sets the
    /// BuyButton animations, and shows either the coloured icon or the grey one.
    /// </summary>
    private void SetHitButton(string prefix, GameObject container, bool canAfford)
    {
      Transform iconContainer = container.transform.Find(prefix + "_IconParent");

      Transform hitBox = iconContainer.Find("HitBox");
      if(hitBox) {
        UIButton hitBtn = hitBox.GetComponent<UIButton>();
        hitBtn.scriptWithMethodToInvoke = this;
        hitBtn.audio.clip = (canAfford) ? m_validPurchaseSfx : m_invalidPurchaseSfx;
      }

      BuyButton button = iconContainer.GetComponent<BuyButton>();
      button.SetAvailableAnims(canAfford);

      hitBox = iconContainer.Find(prefix + "_Icon");
      hitBox.gameObject.SetActiveRecursively(canAfford);

      hitBox = iconContainer.Find(prefix + "_Icon_grey");
      hitBox.gameObject.SetActiveRecursively(!canAfford);
    }

    /// <summary>
    /// Buys the show.
    /// </summary>
    /// <param name='sd'>
    /// The ShowData to attempt to buy.
    /// </param>
    protected void BuyShow(ShowData sd, bool useHC)
    {
        // A cost highlight still in progress is cleared first. ResetTVText also cancels its
        // pending timed call.
        if (m_highlightCost)
            ResetTVText();

        // A hard-currency press on the same show right after a failed hard-currency attempt opens
        // the hard-currency store instead. m_highlightHC is cleared only here and is reassigned on
        // every failed attempt, so this holds even after the flash has ended.
        if (sd == _sd && m_highlightHC && useHC)
        {
            m_highlightHC = false;
            s_CommonFrontend.BuyHardCurrency();
            return;
        }

        // Walks up from the focused control to its "TV" ancestor, which is the root if no ancestor
        // has that name. ResetTVText later edits this slot's "Text".
        _tv = GetParentNamed(UIManager.instance.FocusTransform, "TV");
        _sd = sd;

        // The popup opens only for an affordable show while no purchase is open. Its flag is true
        // when paying with hard currency through a hard-currency alternative price.
        if(sd != null && CanAffordShow(sd, useHC) && !buying)
        {
            ShowBackButton(false);

            ShowPopup(useHC && sd.m_alternativePurchase.CostType == ItemDataBank.Currency.HardCurrency);
            buying = true;
        }

        // This branch runs on a failed attempt. It also runs when buying was already true from an
        // open popup, because nothing above reset the flag.
        if (!buying)
        {
            if (useHC)
            {
                s_CommonFrontend.HardCurrency.GetComponent<FlashRenderer>().StartFlashing(4, 0.3f);
            }
            else
            {
                s_CommonFrontend.SoftCurrency.GetComponent<FlashRenderer>().StartFlashing(4, 0.3f);
            }

            // Replaces the show name with the price in the chosen currency. ResetTVText restores
            // the name 1.2 seconds later.
            _tv.FindChild("Text").GetComponent<SpriteText>().Text = (useHC ? sd.m_alternativePurchase.Cost : sd.Cost);
            _tv.FindChild("Text").GetComponent<FlashRenderer>().StartFlashing(4, 0.3f);

            m_highlightCost = true;
            m_highlightHC = useHC;
            Invoke("ResetTVText", 1.2f);
            UIManager.instance.enabled = true;
        }
        else
        {
            UIManager.instance.enabled = true;
        }

    }

    /// <summary>
    /// Cancelling the timed call first means that an early call from BuyShow is not followed by a
    /// second, redundant restore.
    /// </summary>
    private void ResetTVText()
    {
        CancelInvoke("ResetTVText");
        m_highlightCost = false;
        if (_tv != null)
        {
            _tv.FindChild("Text").GetComponent<SpriteText>().Text = Language.Get(_sd.NameLoc);
            _tv.FindChild("Text").GetComponent<FlashRenderer>().StopFlashing();
        }
    }

    /// <summary>
    /// Determines if the player can afford the specified ShowData.
    /// </summary>
    /// <returns>
    /// True if the player can afford the show, otherwise false.
    /// </returns>
    /// <param name='sd'>
    /// The specified ShowData.
    /// </param>
    private bool CanAffordShow(ItemDataBank.ShopItem sd, bool useHC)
    {
        float cost = 0;
        float bank = 0;
        
        if (useHC == false)
        {
		cost = Number.Parse(sd.CostType == ItemDataBank.Currency.SoftCurrency ? sd.Cost : sd.m_alternativePurchase.Cost);
            bank = GameManager.Instance.SoftCurrency.m_value;
        }
	else
	{
		cost = Number.Parse(sd.CostType == ItemDataBank.Currency.HardCurrency ? sd.Cost : sd.m_alternativePurchase.Cost);
            bank = GameManager.Instance.HardCurrency.m_value;
        }
        return bank >= cost;
	}

    protected virtual bool SetTrophyIcon(GameObject obj,ItemDataBank.ShopItem si)
    {
       return false;
    }

    /// <summary>
    /// Base rule: a rosette is shown while the show is locked. The "as" cast yields null for a
    /// ShopItem that is not a ShowData.
    /// </summary>
    protected virtual bool DisplayRosette(ItemDataBank.ShopItem si)
    {
        return (si as ShowData).m_isLocked;
    }

    /// <summary>
    /// Blocks currency purchases and spawns the buy popup 100 units above the origin for _sd, so
    /// _sd must be set first. It then subscribes to the static close event, which OnPopupClosed
    /// removes.
    /// </summary>
    protected void ShowPopup(bool alternatPurchase)
    {
        FrontendManager.Instance.CanBuyCurrency = false;
        m_popup = GameObject.Instantiate(m_buyPopupPrefab, Vector3.up * 100.0f, Quaternion.identity) as GameObject;
        BuyPopup.popupClosed += OnPopupClosed;
        m_popup.GetComponent<BuyPopup>().SetItem(_sd, string.Empty, alternatPurchase);
    }

    /// <summary>
    /// Returns obj itself when it already has the name. If no ancestor matches, the hierarchy root
    /// is returned.
    /// </summary>
    protected Transform GetParentNamed(Transform obj, string name)
    {
        while (obj.gameObject.name != name && obj.parent != null)
        {
            obj = obj.parent;
        }
        return obj;
    }

    /// <summary>
    /// Undoes everything ShowPopup and BuyShow changed: currency buying, back buttons, UI input and
    /// the buying flag. It then refreshes every slot, since a purchase may have unlocked one.
    /// </summary>
    protected virtual void OnPopupClosed()
    {
        FrontendManager.Instance.CanBuyCurrency = true;
        BuyPopup.popupClosed -= OnPopupClosed;
        FrontendManager.Instance.EnableBackButton(true);
        ShowBackButton(true);
        UIManager.instance.enabled = true;
        buying = false;
        UpdateTVContent();
    }

    /// <summary>
    /// Keeps every animation state on this page at the same speed magnitude as the TV intro while
    /// preserving each state's direction. Page animations therefore stay in step with the doubled
    /// or reversed TV clip.
    /// </summary>
    void Update()
    {
        if (TVIntro)
        {
            foreach (AnimationState anim in animation)
            {
                anim.speed = Mathf.Sign(anim.speed) * Mathf.Abs(m_screens.animation[TVIntro.name].speed);
            }
        }
    }

    public AudioClip SoundConveyorIntro;
    
    ///<summary>
    ///Start PlayAShow related audio
    /// </summary>
    public void Sound_ConveyorStart()
    {

        if (audio)
        {
            audio.clip = SoundConveyorIntro;
            audio.Play();
        }
    }
    
    public void Sound_ConveyorStop()
    {
        
        if (audio)
        {
            audio.Stop();
        }
        
    }

	
	public override void ExitScreen()
	{

		
		base.ExitScreen();
	}
	
	/// <summary>
	/// Plays the TV intro backwards from its end. The ternary makes the speed negative whatever its
	/// current sign: a positive speed is multiplied by -1 and a negative one by 1.
	/// </summary>
	public override float PlayExitAnimNoEvent()
	{
		
		if (this.m_screens != null && m_screens.animation != null)
		{
            m_screens.animation.Play(TVIntro.name);
			
            m_screens.animation[TVIntro.name].time = m_screens.animation[TVIntro.name].length;
            m_screens.animation[TVIntro.name].speed *= m_screens.animation[TVIntro.name].speed > 0 ? -1 : 1;
		}
		
		return base.PlayExitAnimNoEvent();
	}
	

}
