/*
 * Runs a front-end page for choosing a character, hat and outfit, previewing the model, buying
 * locked items with currency and starting a game. OnAwake instantiates and hides the character and
 * hat models, keyed by id. Start fills the scroll lists between spacers, and scroll elements
 * report focus to Callback, which routes on the "Character:", "Hat:" or "Outfit:" prefix of their
 * reference. Most selection work waits for m_selectionEnable, which EnableSelection sets two
 * seconds after the enter animation. Buy and play entry points defer their work by the button
 * press time, and affordable character buys open a popup whose close handler refreshes the buttons
 * and the model.
 */
using UnityEngine;
using System.Collections.Generic;
using Prime31;


public class CharacterSelect: UIPage, FancyScrollElement.IListener
{
    #region editorPrefs
    [SerializeField] private GameObject m_CharacterPrefab;	// reference to prefab for a element in the scrolling lists
    [SerializeField] private GameObject m_HatPrefab;
    [SerializeField] private GameObject m_SpacerPrefab;		// referemce to the prefab to be used to add spacer objects to the end of the scrolling lists
    /// <summary>
    /// Start and UpdateOutfitsPanel add this many spacers both before and after the real items, so
    /// every item's list index is offset by this count.
    /// </summary>
    [SerializeField] private int m_Spacers;					// the number of spacers to be added to the end of the lists

    /// <summary>
    /// The list to display all the playable characters
    /// </summary>
    [SerializeField] private UIScrollList m_CharacterScrollList;
    /// <summary>
    /// The list to display all the hats
    /// </summary>
    [SerializeField] private UIScrollList m_HatScrollList;
    /// <summary>
    /// The list used to display all the available character costumes
    /// </summary>
    [SerializeField] private UIScrollList m_OutfitScrollList;

    /// <summary>
    /// The text object that should display the name for the currently chosen character
    /// </summary>
    [SerializeField] private SpriteText m_CharacterName;
    /// <summary>
    /// The text object that should display the description for the currently chosen character
    /// </summary>
    [SerializeField] private SpriteText m_CharacterDesc;
    /// <summary>
    /// The text object that should display the name for the currently chosen item
    /// </summary>
    [SerializeField] private SpriteText m_HatName;
    /// <summary>
    /// The text object that should display the description for the currently chosen item
    /// </summary>
    [SerializeField] private SpriteText m_HatDesc;

    /// <summary>
    /// This should be the game object of the Outfit name text under the Outfits list.
    /// </summary>
    [SerializeField] private SpriteText m_CostumeName;
    /// <summary>
    /// This should be the game object of the Outfit description text under the Outfits list.
    /// </summary>
    [SerializeField] private SpriteText m_CostumeDesc;

    /// <summary>
    /// The purchase button for the character prefab.
    /// </summary>
    [SerializeField] private GameObject m_CharacterBuy;

    /// <summary>
    /// Second character buy button; it is priced from the character's own Cost and CostType, while
    /// m_CharacterBuy is priced from m_alternativePurchase.
    /// </summary>
    [SerializeField] private GameObject m_CharacterBuyHC;

    /// <summary>
    /// the purchase button for the hat item.
    /// </summary>
    [SerializeField] private GameObject m_HatBuy;

    /// <summary>
    /// Second hat buy button; it is priced from the hat's m_alternativePurchase cost, while
    /// m_HatBuy uses CostPerQuantity.
    /// </summary>
    [SerializeField] private GameObject m_HatBuyHC;

    /// <summary>
    /// Parent transform that ShowCharacterModel attaches the previewed model to, at zero local
    /// position and identity rotation.
    /// </summary>
    [SerializeField] private GameObject m_CharacterPosition;

    /// <summary>
    /// Pose clip played when a model is shown or re-outfitted, and queued after each signature
    /// animation in PlaySigAnim.
    /// </summary>
    [SerializeField] AnimationClip m_PoseAnim;

    /// <summary>
    /// The material used to indicate character or hat is purchaseable the affordable colour
    /// </summary>
    [SerializeField] Material m_unlockMaterial;

    /// <summary>
    /// The material used to indicate character or hat is purchaseable in un Affordable colour
    /// </summary>
    [SerializeField] Material m_lockMaterial;

    /// <summary>
    /// The material used by the locked character in preview
    /// </summary>
    [SerializeField] Material m_SilhouetteMaterial;

    /// <summary>
    /// The buy popup for purchasable hats and characters.
    /// </summary>
    [SerializeField] GameObject m_buyPopupPrefab;

    /// <summary>
    /// Lock and unlock icons that SetCostColour toggles for a character price that is not in soft
    /// currency.
    /// </summary>
    [SerializeField] GameObject m_lockIcon;
    [SerializeField] GameObject m_unlockIcon;

    /// <summary>
    /// Soft-currency counterparts of the icons above, toggled only for character prices in soft
    /// currency.
    /// </summary>
    [SerializeField] GameObject m_lockIconSC;
    [SerializeField] GameObject m_unlockIconSC;

    /// <summary>
    /// The game object that holds the play button
    /// </summary>
    [SerializeField] GameObject m_playButton;

    /// <summary>
    /// Assigned to a buy button's audio source by SetCostColour and FormatBuyCostumeButton,
    /// depending on whether the price is affordable.
    /// </summary>
    [SerializeField] private AudioClip m_validPurchaseSfx;
    [SerializeField] private AudioClip m_invalidPurchaseSfx;

    /// <summary>
    /// Badge texts holding the counts computed by UpdateNumAvailableOutfits and
    /// UpdateNumAvailableCharacters; they are hidden when the count is zero.
    /// </summary>
    [SerializeField] private SpriteText m_AvailableCostumes;
    [SerializeField] private SpriteText m_AvailableCharacters;   
    /// <summary>
    /// When set, OnAwake instantiates this prefab under m_statsAnchor; the anchor is then shown by
    /// ShowCharacterModel and hidden when there is no model.
    /// </summary>
    [SerializeField] GameObject m_statsPrefab;
    [SerializeField] GameObject m_statsAnchor;
    #endregion
    /// <summary>
    /// Model currently shown in the preview, taken from m_CharacterModels; it is null while no
    /// model is shown.
    /// </summary>
    private GameObject m_CharacterModel;
    private ItemDataBank m_ItemDB;	// reference to the item data bank, this is used to populate both scroll lists
    /// <summary>
    /// Models keyed by character id, created in OnAwake only for characters with a prefab path,
    /// reused on every selection and destroyed in OnDestroy.
    /// </summary>
    private Dictionary<string, GameObject> m_CharacterModels = new Dictionary<string, GameObject>();
    /// <summary>
    /// Hat models keyed by hat id, created in OnAwake for hats with a prefab path; later code
    /// indexes this directly by m_Hat.id whenever the hat's Count is above zero.
    /// </summary>
    private Dictionary<string, GameObject> m_HatModels = new Dictionary<string, GameObject>();

    /// <summary>
    /// Hat focused in the hat list. Start sets it to the "hatNone" entry, and Callback replaces it
    /// only once selection is enabled.
    /// </summary>
    private ItemDataBank.ShopItem m_Hat;
    /// <summary>
    /// Outfit focused in the outfit list, or the character's current outfit after
    /// ShowCharacterModel.
    /// </summary>
    private CharacterOutfitData m_Outfit;
    /// <summary>
    /// True when Start managed to open the free hard currency dialogue; OnEnterAnimationFinished
    /// then skips the buy hat dialogue.
    /// </summary>
    private bool noMorePopups = false;
    /// <summary>
    /// List index of the current character, spacers included, that OnEnterAnimationFinished scrolls
    /// to.
    /// </summary>
    private int initialCharScrollPos;

    /// <summary>
    /// Last buy button visibility computed for the character; comparing with it keeps the show
    /// animations to real state changes.
    /// </summary>
    private bool m_IsShowingCharBuy = false;
    /// <summary>
    /// Set when the focused character, or hat, has MaxCount of zero or less; PlayGame uses these to
    /// choose its dialogue.
    /// </summary>
    private bool m_HasComingSoonChar = false;
    private bool m_HasComingSoonHat = false;
    /// <summary>
    /// When true, the next ShowCharacterModel call only clears this flag and returns without
    /// changing the model.
    /// </summary>
    private bool m_charPreloaded = false;
    /// <summary>
    /// False until EnableSelection runs; most of Callback, EnableBuyButtons and UpdateBuyButtons do
    /// nothing while it is false.
    /// </summary>
    private bool m_selectionEnable = false;
    /// <summary>
    /// Chooses the item's m_alternativePurchase cost over its main cost; the Buy*SC and Buy*HC
    /// entry points set it, and each purchase path resets it to false.
    /// </summary>
    private bool m_useAlternativePurchase;

    /// <summary>
    /// Set by Play so that scroll callbacks are ignored while the game is launching; PlayGame
    /// clears it when validation fails.
    /// </summary>
    private bool m_blockChar = false;
    /// <summary>
    /// List index, spacers included, of the "char_Child" entry; with no such entry it ends up as
    /// the index of the first trailing spacer. _freeHCCallback scrolls here.
    /// </summary>
    private int cody;

    /// <summary>
    /// Easing used by the scroll-in in OnEnterAnimationFinished.
    /// </summary>
    public EZAnimation.EASING_TYPE ease;

    /// <summary>
    /// Validity of the focused hat, character and costume, combined by PlayGame to decide whether
    /// the game can start.
    /// </summary>
    private bool m_HasValidHat = true;
    private bool m_HasValidChar = true;
    private bool m_HasValidCostume = true;

    /// <summary>
    /// Holds the character id, not a display name: it is set from CurrentCharacter.id or from a
    /// scroll reference with the "Character:" prefix removed.
    /// </summary>
    private string m_CurrentCharacterName;

    // when deselecting a hat, need to keep a copy of previously selected for this
    bool wasActiveHat = false;
    /// <summary>
    /// When true, ShowPopup builds the popup for m_Hat instead of the character; OnPopupClosed
    /// resets it.
    /// </summary>
    bool m_buyHat = false;

    /// <summary>
    /// x and y are the minimum and maximum delay, in seconds, before the next signature animation
    /// in PlaySigAnim.
    /// </summary>
    [SerializeField] private Vector2 m_animPlay;

    /// <summary>
    /// Prefixes joined to ids when elements register with this listener; Callback matches them with
    /// Contains to tell the three lists apart.
    /// </summary>
    static string s_CharacterIdent = "Character:";
    static string s_OutfitIdent = "Outfit:";
    static string s_HatIdent = "Hat:";
    #region review

    /// <summary>
    /// Callback for when an element of the FancyScrollList is selected
    /// should handle both characters and hats lists
    /// </summary>
    /// <param name="elem"></param>
    void FancyScrollElement.IListener.Callback( FancyScrollElement elem )
    {
        // Play has started launching the game, so focus changes are ignored.
        if( m_blockChar )
        {
            return;
        }

        GameManager gm = GameManager.Instance;
        CharacterSelectionData character = gm.GetCharacter( m_CurrentCharacterName );

        // Character references are tested first, then hats, then outfits; a reference matching
        // none of the prefixes does nothing.
        if( elem.m_Reference.Contains( s_CharacterIdent ) )
        {
            m_CurrentCharacterName = elem.m_Reference.Replace( s_CharacterIdent, string.Empty );
            character = gm.GetCharacter( m_CurrentCharacterName );

            // Before selection is enabled the preview does not follow the list; EnableSelection
            // shows the model for whichever character is focused by then.
            if( m_selectionEnable )
            {
                ShowCharacterModel();
            }

            if( character != null )
            {
                // entered is set in OnEntered, so buy buttons are only animated after the page has
                // finished entering.
                if ( entered && m_selectionEnable )
                {
                    if (m_IsShowingCharBuy != ((character.MaxCount >= 0) && character.m_isLocked))
                    {
                        // so animations are only played when visible state changes    
                        if ( m_selectionEnable )
                        {
                            CharacterSelectBuyButton.ShowBuyButton(m_CharacterBuy, character.m_isLocked && character.MaxCount > 0);
                            CharacterSelectBuyButton.ShowBuyButton(m_CharacterBuyHC, character.m_isLocked && character.MaxCount > 0);
                        }
                    }

                }

                // m_CharacterBuy carries the alternative price and m_CharacterBuyHC the main
                // price, matching BuyCharacterSC and BuyCharacterHC.
                if( character.m_isLocked && character.MaxCount > 0 && m_selectionEnable )
                {
                    SetCostColour( m_CharacterBuy, Number.Parse( character.m_alternativePurchase.Cost ), character.m_alternativePurchase.CostType == ItemDataBank.Currency.SoftCurrency, true, character );
                    SetCostColour( m_CharacterBuyHC, Number.Parse( character.Cost ), character.CostType == ItemDataBank.Currency.SoftCurrency, true, character );
                }

                // Example: locked with MaxCount 1 gives buy showing, not coming soon and not
                // valid; unlocked with MaxCount 1 gives valid; MaxCount 0 gives coming soon and
                // never valid.
                m_IsShowingCharBuy = (character.MaxCount >= 0) && character.m_isLocked;
                m_HasComingSoonChar = character.MaxCount <= 0;
                m_HasValidChar = !character.m_isLocked && !m_HasComingSoonChar;

                ShowPlayButton( m_HasValidChar && m_HasValidHat );

                // set the text
                SetText( m_CharacterName, Language.Get( character.NameLoc ) );
                SetText( m_CharacterDesc, Language.Get( character.DescriptionLoc ) );
                // The outfit list is rebuilt for each newly focused character, but only once the
                // page has entered and selection is enabled.
                if( entered && m_selectionEnable )
                {
                    UpdateOutfitsPanel( character );
                    if( m_Outfit != null )
                    {
                        SetText( m_CostumeName, Language.Get( m_Outfit.NameLoc ) );
                        SetText( m_CostumeDesc, Language.Get( m_Outfit.DescriptionLoc ) );
                    }
                }
            }
            
        }
        else if( elem.m_Reference.Contains( s_HatIdent ) )
        {
            // The remainder is the hat's Reference, as registered in Start, which GetHat looks up.
            string hatRef = elem.m_Reference.Replace( s_HatIdent, string.Empty );
            if( m_selectionEnable )
            {
                m_Hat = m_ItemDB.GetHat( hatRef );
            }

            // A hat is buyable while its Count is not negative and below MaxCount; for example
            // Count 0 with MaxCount 1 is buyable, and Count 1 with MaxCount 1 is not.
            bool isActiveHat = ( m_Hat.Count >= 0 ) && ( m_Hat.Count < m_Hat.MaxCount );

            // Buy buttons are animated only when buyability differs from the previously focused
            // hat.
            if( isActiveHat != wasActiveHat && m_selectionEnable )
            {
                CharacterSelectBuyButton.ShowBuyButton( m_HatBuy, isActiveHat);
                CharacterSelectBuyButton.ShowBuyButton(m_HatBuyHC, isActiveHat);
            }

            wasActiveHat = isActiveHat;

            // set the text
            if( m_Hat != null )
            {
                SetText( m_HatName, Language.Get( m_Hat.NameLoc ) );
                SetText( m_HatDesc, Language.Get( m_Hat.DescriptionLoc ) );
                if( isActiveHat && m_selectionEnable )
                {
                    int Cost = Number.Parse( m_Hat.CostPerQuantity );
                    SetCostColour( m_HatBuy, Cost, m_Hat.CostType == ItemDataBank.Currency.SoftCurrency, false, m_Hat );
                    SetCostColour( m_HatBuyHC, Number.Parse( m_Hat.m_alternativePurchase.Cost ), m_Hat.m_alternativePurchase.CostType == ItemDataBank.Currency.SoftCurrency, false, m_Hat );
                }
            }


            // A hat with MaxCount of zero or less counts as coming soon, except the "HAT_NONE"
            // entry, which always stays valid.
            m_HasComingSoonHat = m_Hat.MaxCount <= 0 && m_Hat.NameLoc != "HAT_NONE";
            m_HasValidHat = !m_HasComingSoonHat;

			// Hats are only put on unlocked characters; locked ones stay as silhouettes without a
			// hat.
			if( m_CharacterModel != null && !gm.CurrentCharacter.m_isLocked)
			{
	            CharacterMoodData data = m_CharacterModel.GetComponentInChildren<CharacterMoodData>();
	            if( data != null )
	            {
					// The hat model is worn only when the hat is owned (Count above zero);
					// otherwise null removes any worn hat.
					data.SetCharacterSelectHat( m_Hat == null ? null : m_Hat.Count > 0 ? m_HatModels[m_Hat.id] : null, true );
	            }	
			}

            // set this as the hat for the character
            m_ItemDB.CurrentHat = m_Hat.Count >= 0 ? m_Hat : null;
            
            ShowPlayButton( m_HasValidChar && m_HasValidHat );
        }
        else if( elem.m_Reference.Contains( s_OutfitIdent ) )
        {
            // outfit refs start with their ShopItem id field (should be animal+coutume uses reference)
            string shopID = elem.m_Reference.Replace( s_OutfitIdent, string.Empty );

            // if we are in the middle of a scene transistion then we dont want to find another character
            character = gm.GetCharacter( m_CurrentCharacterName );

            // Outfits cannot be changed for a locked character.
            if( character != null && character.m_isLocked )
            {
                return;
            }

            CharacterOutfitData prevOutfit = m_Outfit;
            if( m_selectionEnable )
            {
                m_Outfit = character.GetOutfit( shopID );	// should handle default outfit key for no current

                // A costume is valid only when it is owned, that is with Count of at least one.
                m_HasValidCostume = ( ( m_Outfit != null ) && ( m_Outfit.Count >= 1 ) );

                ShowCostumeBuyButton( !m_HasValidCostume );

                if ( m_HasValidCostume )
                {
                    // Only an owned outfit becomes the character's current outfit; unowned ones
                    // are just previewed.
                    character.CurrentOutfit = m_Outfit;
                }

                // avoids duplicate button press bugs
                if( prevOutfit == m_Outfit )
                {
                    return;
                }

                if( m_Outfit != null )
                {
                    // The previous outfit is passed so SetCurrentOutfit can restore the base mesh
                    // or unload textures that are being replaced.
                    SetCurrentOutfit( m_Outfit, prevOutfit );
                    SetText( m_CostumeName, Language.Get( m_Outfit.NameLoc ) );
                    SetText( m_CostumeDesc, Language.Get( m_Outfit.DescriptionLoc ) );

                    // Count 0 means not owned. Example: Cost "500" in soft currency with a soft
                    // balance of 400 gives canAfford false, so the button is formatted as locked.
                    if( m_Outfit.Count == 0 )
                    {
                        bool canAfford = (Number.Parse( m_Outfit.Cost ) <= gm.SoftCurrency.m_value && m_Outfit.CostType == ItemDataBank.Currency.SoftCurrency) ||
                                         (Number.Parse( m_Outfit.Cost ) <= gm.HardCurrency.m_value && m_Outfit.CostType == ItemDataBank.Currency.HardCurrency);

                        FormatBuyCostumeButton( canAfford, m_Outfit.Cost, m_Outfit.CostType );
                    }
                }
            }
        }
    }

    float FancyScrollElement.IListener.Cutoff()
    {
        return 0.8f;
    }

    protected override void OnAwake()
    {
        // The stats panel is parented to m_statsAnchor with its local transform reset so it sits
        // exactly on the anchor.
        if ( m_statsPrefab != null )
        {
            GameObject stats = Instantiate(m_statsPrefab) as GameObject;
            stats.transform.parent = m_statsAnchor.transform;
            stats.transform.localPosition = Vector3.zero;
            stats.transform.localRotation = Quaternion.identity;
            stats.transform.localScale = Vector3.one;
            if( GameManager.Instance != null )
            {
                // The anchor stays hidden until ShowCharacterModel finds a model.
                m_statsAnchor.SetActiveRecursively( false );
            }

        }
        // Both lists stay unresponsive until EnableSelection turns them on after the enter scroll.
        m_CharacterScrollList.controlIsEnabled = false;
        m_HatScrollList.controlIsEnabled = false;

        // go through all the characters and their respective models are loaded and instantiated into the correct dictionaries
        foreach( CharacterSelectionData character in GameManager.Instance.Characters )
        {
            Material mat = character.IconMaterial;
            if( character.PrefabPath != string.Empty )
            {
                // Loads the "_select" variant of the character prefab; characters with an empty
                // PrefabPath get no model, and ShowCharacterModel handles that case.
                GameObject prefab = Resources.Load( character.PrefabPath + "_select", typeof( GameObject ) ) as GameObject;
                GameObject model = Instantiate( prefab ) as GameObject;

                if( model.GetComponent<CharacterMoodData>() )
                {
                    // Hair is created before the model is hidden and pre-rendered, so the stored
                    // model already carries it.
                    model.GetComponent<CharacterMoodData>().CreateHair( true );
                }

                model.SetActiveRecursively( false );
                PreRenderer.Instance.PreRender( model );
                m_CharacterModels[character.id] = model;
            }
        }

        // store all the hats in a dictionary of models
        foreach( ItemDataBank.ShopItem hat in ItemDataBank.Instance.Hats )
        {
            Material mat = hat.IconMaterial;
            if( hat.PrefabPath != string.Empty )
            {
                m_HatModels[hat.id] = Instantiate( hat.Prefab ) as GameObject;
                m_HatModels[hat.id].SetActiveRecursively( false );
                PreRenderer.Instance.PreRender( m_HatModels[hat.id] );
            }
        }

        // Starts on the current character when it is unlocked, otherwise on the first character in
        // the list.
        if( GameManager.Instance.CurrentCharacter != null && !GameManager.Instance.CurrentCharacter.m_isLocked )
        {
            m_CurrentCharacterName = GameManager.Instance.CurrentCharacter.id;
        }
        else
        {
            m_CurrentCharacterName = GameManager.Instance.Characters[0].id;
        }

        PreRenderer.Instance.PreRender( m_CharacterModel );

        // The costume buy button starts hidden; Callback shows it when an unowned outfit is
        // focused.
        ShowCostumeBuyButton( false );
    }

    private void Start()
    {
        EnvData.UpdateLighting();

        GameManager gm = GameManager.Instance;

        // get a reference to the item databank component
        m_ItemDB = gm.GetComponent<ItemDataBank>();

        // this is to avoid a residual hat
        m_ItemDB.CurrentHat = null;

        ShowBackButton( true, false );
        // The costume switch stays hidden until ShowCostumeSwitch runs after OnEntered.
        m_costumeSwitch.SetActiveRecursively( false );

        // add a few spacer GameObjects at the start of each list
        for( int i = 0; i < m_Spacers; i++ )
        {
            m_CharacterScrollList.AddItem( Instantiate( m_SpacerPrefab ) as GameObject );
        }

        // Buy buttons stay hidden until EnableBuyButtons shows those that apply.
        m_CharacterBuy.SetActiveRecursively( false );
        m_CharacterBuyHC.SetActiveRecursively( false );
        m_HatBuy.SetActiveRecursively( false );
        m_HatBuyHC.SetActiveRecursively( false );

        // itemNum starts after the leading spacers and grows for each character before the current
        // one; with 2 spacers and the current character third, it ends at 4.
        int itemNum = m_Spacers;
        bool currentFound = false;

        cody = m_Spacers;
        bool childFound = false;

        // go through all the characters and add a list item with their icon on it
        foreach( CharacterSelectionData cs in gm.Characters )
        {
            // The check comes before the increment, so cody stops at the index of "char_Child"
            // itself rather than one past it.
            if( cs.id == "char_Child" )
            {
                childFound = true;
            }

            if( !childFound )
            {
                cody++;
            }

            if( cs == gm.CurrentCharacter )
            {
                currentFound = true;
            }

            if( !currentFound )
            {
                itemNum++;
            }

            GameObject scrollItemObj = Instantiate( m_CharacterPrefab ) as GameObject;
            FancyScrollElement listener = scrollItemObj.GetComponent<FancyScrollElement>();
            if( listener != null )
            {
                // Each tile reports back through Callback with "Character:" plus the character id.
                listener.RegisterListener( this, s_CharacterIdent + cs.id );
            }

            if( cs.portraitLargeMaterial != null )			// use the material for atlassing 
            {
                scrollItemObj.renderer.material = cs.portraitLargeMaterial;
            }
            else											// legacy
            {
                // if a texture was assigned, apply it to a material
                Debug.LogWarning( "Using texture, can a material be supplied instead?" );
                scrollItemObj.renderer.material.mainTexture = cs.m_portraitLarge;
            }

            m_CharacterScrollList.AddItem( scrollItemObj );

            // Character tiles hide their "Count" child.
            Transform CountPanel = scrollItemObj.transform.FindChild( "Count" );
            if( CountPanel != null )
            {
                CountPanel.gameObject.renderer.enabled = false;
            }
        }

        initialCharScrollPos = itemNum;

        for( int i = 0; i < m_Spacers; i++ )
        {
            m_CharacterScrollList.AddItem( Instantiate( m_SpacerPrefab ) as GameObject );
        }
        // Sets a starting point for the eased scroll in OnEnterAnimationFinished. Example: 2
        // spacers and 6 characters give Count 10; a current index of 3 is below 5, so the list
        // first jumps to item 7.
        if( initialCharScrollPos <  m_CharacterScrollList.Count/2)
        {
            m_CharacterScrollList.ScrollToItem( m_CharacterScrollList.Count - 3, 0 );
        }
        else
        {
            m_CharacterScrollList.ScrollToItem( 2, 0 );
        }

        // do exactly the same for the hats
        for( int i = 0; i < m_Spacers; i++ )
        {
            m_HatScrollList.AddItem( Instantiate( m_SpacerPrefab ) as GameObject );
        }

        itemNum = m_Spacers;
        currentFound = false;

        foreach( ItemDataBank.ShopItem hat in m_ItemDB.Hats )
        {
            if( hat == m_ItemDB.CurrentHat )
            {
                currentFound = true;
            }

            if( !currentFound )
            {
                itemNum++;
            }

            GameObject go = Instantiate( m_HatPrefab ) as GameObject;
            ShopItemWidget item = go.GetComponent<ShopItemWidget>();

            // The widget is filled from the hat data, and SetHatNum later refreshes it through
            // OnItemUpdated.
            item.Set( hat );
            FancyScrollElement listener = go.GetComponent<FancyScrollElement>();
            if( listener != null )
            {
                // Hats register with their Reference rather than their id, and Callback passes
                // that to GetHat.
                listener.RegisterListener( this, s_HatIdent + hat.Reference );
            }

            m_HatScrollList.AddItem( go );
        }

        for( int i = 0; i < m_Spacers; i++ )
        {
            m_HatScrollList.AddItem( Instantiate( m_SpacerPrefab ) as GameObject );
        }

        // The hat list starts near its end and is scrolled to item 2 in OnEnterAnimationFinished.
        m_HatScrollList.ScrollToItem( m_HatScrollList.Count - 3, 0 );

        // The free hard currency dialogue is offered only after at least one round has been
        // started; if it opens, the hat dialogue is skipped.
        if (GameManager.Instance.m_userData.m_numRoundStarted > 0)
        {
            noMorePopups = OpenDialogue("FreeHC", _freeHCCallback);
        }
        // Gives Callback and EnableBuyButtons a hat to work with before any hat is focused.
        m_Hat = m_ItemDB.GetHat("hatNone");

        // The costume panel shows its title and description until an outfit is chosen.
        SetText( m_CostumeName, Language.Get( "COSTUME_PANEL_TITLE" ) );
        SetText( m_CostumeDesc, Language.Get( "COSTUME_PANEL_DESC" ) );
    }

    private void _freeHCCallback(bool val)
    {
        // Re-enables the play button, grants 5 hard currency, then scrolls the character list to
        // index cody over one second.
        DialogueClosed(val);
        GameManager.Instance.IncrementHardCurrency(5);
        m_CharacterScrollList.ScrollToItem(cody, 1f);
    }

    /// <summary>
    /// Enables the ui scroll lists and the character model
    /// </summary>
    private void EnableSelection()
    {
        // The flag is set first because ShowCharacterModel callers, EnableBuyButtons and
        // UpdateOutfitsPanel's callers all check it.
        m_selectionEnable = true;
        m_CharacterScrollList.controlIsEnabled = true;
        m_HatScrollList.controlIsEnabled =  true;
        ShowCharacterModel();
        ShowPlayButton(m_HasValidChar && m_HasValidHat);
        // Invoked two seconds after the enter animation, which matches the scroll duration in
        // OnEnterAnimationFinished.
        EnableBuyButtons();
        CharacterSelectionData character = GameManager.Instance.GetCharacter(m_CurrentCharacterName);
        UpdateOutfitsPanel(character);
        if ( m_Outfit != null )
        {
            SetText( m_CostumeName, Language.Get( m_Outfit.NameLoc ) );
            SetText( m_CostumeDesc, Language.Get( m_Outfit.DescriptionLoc ) );
        }
    }

    private void EnableBuyButtons()
    {
        if ( !m_selectionEnable )
        {
            return;
        }
        CharacterSelectionData character = GameManager.Instance.GetCharacter(m_CurrentCharacterName);
        // Character buy buttons appear only for locked characters with MaxCount above zero, one
        // for each price.
        if ( character.m_isLocked && character.MaxCount > 0 )
        {
            CharacterSelectBuyButton.ShowBuyButton(m_CharacterBuy, true);

			SetCostColour(m_CharacterBuy, Number.Parse(character.m_alternativePurchase.Cost), character.m_alternativePurchase.CostType == ItemDataBank.Currency.SoftCurrency, true, character);
            CharacterSelectBuyButton.ShowBuyButton(m_CharacterBuyHC, true);
            SetCostColour(m_CharacterBuyHC, Number.Parse(character.Cost), character.CostType == ItemDataBank.Currency.SoftCurrency, true, character);
        }
        // The hat is buyable when MaxCount is above zero and Count is below it; this also seeds
        // wasActiveHat for later change checks in Callback.
        wasActiveHat = m_Hat != null && m_Hat.MaxCount > 0 && (m_Hat.Count < m_Hat.MaxCount);
        CharacterSelectBuyButton.ShowBuyButton( m_HatBuy, wasActiveHat, true );
        CharacterSelectBuyButton.ShowBuyButton(m_HatBuyHC, wasActiveHat, true );
        if( wasActiveHat )
        {
            int Cost = Number.Parse( m_Hat.CostPerQuantity );
            SetCostColour( m_HatBuy, Cost, m_Hat.CostType == ItemDataBank.Currency.SoftCurrency, false, m_Hat );
            SetCostColour( m_HatBuyHC, Number.Parse( m_Hat.m_alternativePurchase.Cost ), m_Hat.m_alternativePurchase.CostType == ItemDataBank.Currency.SoftCurrency, false, m_Hat);

        }
    }

    protected override void OnEnterAnimationFinished()
    {
        // Both lists scroll over 2 seconds, and selection is enabled when those scrolls end.
        m_CharacterScrollList.ScrollToItem( initialCharScrollPos, 2.0f, ease );
        m_HatScrollList.ScrollToItem( 2, 2.0f, ease );
        Invoke( "EnableSelection", 2.0f );

        // if no popup has been shown, lets have a look at other conditions
        if( noMorePopups )
        {
            return;
        }

        bool gotAHat = false;

        // Only the first hat with a positive cost within the soft balance triggers a dialogue;
        // gotAHat stops any further ones.
        foreach( ItemDataBank.ShopItem hat in m_ItemDB.Hats )
        {
            int cost = Number.Parse( hat.Cost );
            if( cost <= GameManager.Instance.SoftCurrency.m_value && cost > 0 && !gotAHat ) // Buy Hat
            {
                // Without a current show the "Hat" popup opens and "HatShow" is marked seen, and
                // the other way round otherwise, so at most one of the pair appears.
                if ( GameManager.Instance.CurrentShow == null )
                {
                    if ( OpenDialogue( "Hat", BuyHatPopupClosed ) )
                        {
                        DialogueManager.CountPopupAsSeen( "HatShow" );
                    }
                }
                else
                {
                    if( OpenDialogue( "HatShow", BuyHatPopupClosed ) )
                    {
                        DialogueManager.CountPopupAsSeen("Hat");
                    }
                }

                gotAHat = true;
            }
        }
    }

    public void Play()
    {
        // Focus callbacks and all UI input are blocked while the play button press plays out;
        // PlayGame runs after the delay returned by HandleButtonPress.
        m_blockChar = true;
        UIManager.instance.enabled = false;
        Invoke( "PlayGame", HandleButtonPress() );
    }

    void PlayGame()
    {
        // Check signal is valid
        if( !m_selectionEnable || (m_HasValidChar && (m_HasValidHat || m_HasComingSoonHat) && m_HasValidCostume) )
        {
            // Stops a pending EnableSelection from turning the lists back on during the exit.
            CancelInvoke( "EnableSelection" );
            // Coming-soon or unowned hats are dropped so the game starts without a hat.
            if( m_HasComingSoonHat || ( m_Hat != null && m_Hat.Count <= 0 ) )
            {
                m_Hat = null;
                m_ItemDB.CurrentHat = null;
            }

            GameManager.Instance.CurrentRoundType = GameManager.Instance.CurrentLevel.m_type;

            FrontendManager.Instance.EnableBackButton( false );
            ShowBackButton( false, false );
            s_CommonFrontend.ShowCurrencyLabels( true, true );

            // PlayExitAnimNoEvent isnt saving the Exit animation to use for the _playGame callback
            PlayExitAnimNoEvent();
            s_CommonFrontend.ShowCurrencyLabels( false, false );
            // The loading screen is requested once the exit animation has had its full length to
            // play.
            Invoke( "_playGame", base.animation[ExitAnim.name].length );
        }
        else
        {
            // Only the first failing reason is reported, checked in the order coming soon,
            // character, hat, costume.
            if( m_HasComingSoonChar )
            {
                OpenDialogue( "ComingSoonContent" );
            }
            else if( !m_HasValidChar )
            {
                OpenDialogue( "NoCharacter" );
            }
            else if( !m_HasValidHat )
            {
                OpenDialogue( "NoHat" );
            }
            else if( !m_HasValidCostume )
            {
                OpenDialogue( "NoCostume" );
            }
            m_blockChar = false;
        }
    }

    private void _playGame()
    {
        FrontendManager.Instance.DisplayLoadingScreen( "game" );
    }

    /// <summary>
    /// Opens the  popup that corresponds to n in the dialogue manager.
    /// </summary>
    /// <param name="n">The key into the popup list</param>
    /// <returns></returns>
    private bool OpenDialogue( string n )
    {
        // DialogueClosed is the default close callback, and it re-enables the play button.
        return OpenDialogue( n, DialogueClosed );
    }

    private bool OpenDialogue( string n, System.Action<bool> callback )
    {
        bool success = DialogueManager.DisplayPopup( n, callback );
        UIButton buttonComponent = m_playButton.GetComponentInChildren<UIButton>();
        // The play button is disabled only when the popup was actually displayed, so a refused
        // popup never leaves it locked.
        if( success && buttonComponent != null )
        {
            buttonComponent.controlIsEnabled = false;
        }

        return success;
    }

    void DialogueClosed( bool val )
    {
        UIButton buttonComponent = m_playButton.GetComponentInChildren<UIButton>();
        if( buttonComponent )
        {
            buttonComponent.controlIsEnabled = true;
        }
    }

    void BuyHatPopupClosed(bool val)
    {
        DialogueClosed(val);
        // Closing the buy hat dialogue grants 3 hard currency.
        GameManager.Instance.IncrementHardCurrency( 3 );
    }

    /// <summary>
    /// Repaints the prices of the current character and hat against the present balances, for
    /// example after a purchase.
    /// </summary>
    void UpdateAffordability()
    {
        CharacterSelectionData character = GameManager.Instance.GetCharacter(m_CurrentCharacterName);
        if( character != null && character.m_isLocked && character.MaxCount > 0 )
        {
            SetCostColour(m_CharacterBuy, Number.Parse(character.m_alternativePurchase.Cost), character.m_alternativePurchase.CostType == ItemDataBank.Currency.SoftCurrency, true, character);
            SetCostColour(m_CharacterBuyHC, Number.Parse(character.Cost), character.CostType == ItemDataBank.Currency.SoftCurrency, true, character);
        }

        if( m_Hat != null && m_selectionEnable )
        {
            int Cost = Number.Parse(m_Hat.CostPerQuantity);
            SetCostColour(m_HatBuy, Cost, m_Hat.CostType == ItemDataBank.Currency.SoftCurrency, false, m_Hat);
            SetCostColour(m_HatBuyHC, Number.Parse(m_Hat.m_alternativePurchase.Cost), m_Hat.m_alternativePurchase.CostType == ItemDataBank.Currency.SoftCurrency, false, m_Hat);
        }
    }

    public void BuyCharacter()
    {
        GameManager gm = GameManager.Instance;

        // if we are in the middle of a scene transistion then we dont want to find another character
        CharacterSelectionData character = gm.GetCharacter( m_CurrentCharacterName );

        // Only characters with MaxCount above zero proceed; input and the back button are disabled
        // until _buyCharacter or the popup re-enables them.
        if( character != null && character.MaxCount > 0 )
        {
            UIManager.instance.enabled = false;

            FrontendManager.Instance.EnableBackButton( false );

            Invoke("_buyCharacter", HandleButtonPress());
        }
        else
        {
            UIManager.instance.enabled = true;
        }
    }

    public void BuyCharacterSC()
    {
        // The SC entry point sets the alternative purchase flag and the HC entry point clears it;
        // BuyCharacter itself leaves it unchanged.
        m_useAlternativePurchase = true;
        BuyCharacter();
    }

    public void BuyCharacterHC()
    {
        m_useAlternativePurchase = false;
        BuyCharacter();
    }

    public void BuyHat()
    {   
        if( m_Hat!=null && m_Hat.Count >= 0 )
        {
            UIManager.instance.enabled = false;
            Invoke( "_buyHat", HandleButtonPress() );
        }
        else
        {
            UIManager.instance.enabled = true;
        }
    }

     public void BuyHatSC()
    {
        // For hats the SC entry point clears the alternative purchase flag and the HC entry point
        // sets it.
        m_useAlternativePurchase = false;
        BuyHat();
    }

    public void BuyHatHC()
    {
        m_useAlternativePurchase = true;
        BuyHat();
    }


    void _buyCharacter()
    {
        GameManager gm = GameManager.Instance;
        CharacterSelectionData character = gm.GetCharacter( m_CurrentCharacterName );

        // The flag picks which cost and currency apply, so the same code serves both buy buttons.
        var currencyType = m_useAlternativePurchase ? character.m_alternativePurchase.CostType : character.CostType;
        var purchaseCost = m_useAlternativePurchase ? Number.Parse( character.m_alternativePurchase.Cost ) : Number.Parse( character.Cost );

        // Proceeds only for a character that is still locked, purchasable and not coming soon in
        // the chosen currency.
        if( character != null && currencyType != ItemDataBank.Currency.ComingSoon && character.MaxCount > 0 && character.m_isLocked )
        {
            if( currencyType == ItemDataBank.Currency.HardCurrency )
            {
                // With enough hard currency the purchase goes on through the buy popup.
                if ( gm.HardCurrency.m_value >= purchaseCost )
                {
                    ShowBackButton(false, false);
                    ShowPopup();
                }
                else
                {
                    // On a hard currency shortfall the flag is reset, then a no-network popup or
                    // the currency store opens, depending on reachability.
                    m_useAlternativePurchase = false;
                    if ( Application.internetReachability == NetworkReachability.NotReachable )
                    {
                        // show internet warning
                        DialogueManager.DisplayPopup( "NoNetPurchase" );
                    }
                    else
                    {
                        // show hard currency popup menu.
                        FrontendManager.Instance.DisplayCurrencyBuy( true, true, false, character.id );
                    }
                }
            }
            else
            {
                if( gm.SoftCurrency.m_value >= purchaseCost )
                {
                    ShowBackButton(false, false);
                    ShowPopup();
                }
                else
                {
                    // On a soft currency shortfall the soft currency label flashes 4 times at 0.2
                    // second intervals and input is restored.
                    s_CommonFrontend.SoftCurrency.GetComponent<FlashRenderer>().StartFlashing( 4, 0.2f );
                    m_useAlternativePurchase = false;
                    EnableInputs();
                }
            }
        }
        else
        {
            // character not buyable because they are unlocked, clean up
            EnableInputs();
        }
    }

    public void _buyHat()
    {
        GameManager gm = GameManager.Instance;

        // Hats use CostPerQuantity as their main cost, or the alternative cost when the flag is
        // set.
        var purchaseCost = m_useAlternativePurchase ? Number.Parse( m_Hat.m_alternativePurchase.Cost ) : Number.Parse( m_Hat.CostPerQuantity );
        var currencyType = m_useAlternativePurchase ? m_Hat.m_alternativePurchase.CostType : m_Hat.CostType;

        if( m_Hat != null && currencyType != ItemDataBank.Currency.ComingSoon )
        {
            if( currencyType == ItemDataBank.Currency.SoftCurrency )	             
            {
                // Hats are bought directly without a popup. Example: a soft balance of 300, cost
                // 200, Count 0 and MaxCount 1 passes all three checks.
                if( gm.SoftCurrency.m_value >= purchaseCost && m_Hat.Count < m_Hat.MaxCount && m_Hat.Count >= 0 )
                {
                    m_HasValidHat = true;
                    ShowPlayButton( m_HasValidChar && m_HasValidHat );

                    if( m_CharacterModel != null )
                    {
                        CharacterMoodData data = m_CharacterModel.GetComponentInChildren<CharacterMoodData>();
                        if( data != null && !gm.CurrentCharacter.m_isLocked )
                        {
                            // The bought hat is put on the preview model unless the current
                            // character is locked.
                            data.SetCharacterSelectHat( m_HatModels[m_Hat.id], true );
                        }
                    }

                    // set this as the hat for the character
                    m_ItemDB.CurrentHat = m_Hat;

					// The buy button check below reads Count after gm.BuyHat, so it reflects the
					// purchase.
					gm.BuyHat( m_Hat, m_useAlternativePurchase );
                    UpdateAffordability();
                    SetHatNum( m_Hat.Reference );

                    if( m_Hat.Count >= m_Hat.MaxCount )
                    {
                        CharacterSelectBuyButton.HideBuyButton( m_HatBuy );
                        CharacterSelectBuyButton.HideBuyButton(m_HatBuyHC);
                        wasActiveHat = false;
                    }
                    UpdateNumAvailableOutfits(gm.CurrentCharacter);
                }
                else
                {
                    // The flash appears only when the hat was still buyable, meaning the currency
                    // was what fell short.
                    if( m_Hat.Count < m_Hat.MaxCount && m_Hat.Count >= 0 )
                    {
                        s_CommonFrontend.SoftCurrency.GetComponent<FlashRenderer>().StartFlashing( 4, 0.2f );
                    }
                }

                // The soft path resets the flag and restores input whether or not the hat was
                // bought.
                m_useAlternativePurchase = false;
                UIManager.instance.enabled = true;

            }
            else
            {
                if( gm.HardCurrency.m_value >= purchaseCost && m_Hat.Count < m_Hat.MaxCount && m_Hat.Count >= 0 )
                {
                    m_HasValidHat = true;
                    ShowPlayButton(m_HasValidChar && m_HasValidHat);

                    if (m_CharacterModel != null)
                    {
                        CharacterMoodData data = m_CharacterModel.GetComponentInChildren<CharacterMoodData>();
                        if (data != null && !gm.CurrentCharacter.m_isLocked)
                        {
                            data.SetCharacterSelectHat(m_HatModels[m_Hat.id], true);
                        }
                    }

                    // set this as the hat for the character
                    m_ItemDB.CurrentHat = m_Hat;

                    gm.BuyHat(m_Hat, m_useAlternativePurchase);

                    UpdateAffordability();
                    SetHatNum(m_Hat.Reference);
                    UpdateNumAvailableOutfits(gm.CurrentCharacter);
                    if ( m_Hat.Count >= m_Hat.MaxCount )
                    {
                        CharacterSelectBuyButton.HideBuyButton(m_HatBuy);
                        CharacterSelectBuyButton.HideBuyButton(m_HatBuyHC);
                        wasActiveHat = false;
                    }

                    m_useAlternativePurchase = false;
                    UIManager.instance.enabled = true;
                }
                else if ( gm.HardCurrency.m_value < purchaseCost)
                {
                    if ( Application.internetReachability == NetworkReachability.NotReachable )
                    {
                        // show internet warning
                        DialogueManager.DisplayPopup( "NoNetPurchase" );
                        m_useAlternativePurchase = false;
                    }
                    else
                    {
                        // show hard currency popup menu.
                        FrontendManager.Instance.DisplayCurrencyBuy( true, true, false, m_Hat.id );
                    }

                }
            }
        }
        else
        {
            // hat not buyable because they are unlocked, clean up
            EnableInputs();
        }
    }

    /// <summary>
    /// Displays the character in its spot in front of the Character Panel
    /// </summary>
    private void ShowCharacterModel()
    {
		// One-shot skip: a set flag consumes exactly one call.
		if(m_charPreloaded)
		{
			m_charPreloaded = false;
			return;
		}
        GameManager gm = GameManager.Instance;
        // Setting the character first makes gm.CurrentCharacter below refer to the focused
        // character.
        gm.SetCharacter( m_CurrentCharacterName ); // for the animations in mainmenu

        // are we actually changing a character
        CharacterSelectionData character = gm.CurrentCharacter;

        if( m_CharacterModel )
        {
            m_CharacterModel.SetActiveRecursively( false );
            m_CharacterModel = null;
        }

        // Character model missing, need to promt user
        if( !m_CharacterModels.ContainsKey( m_CurrentCharacterName ) )
        {
            m_statsAnchor.SetActiveRecursively( false );
            UpdateCostumePanelEnabled(false);
            return;
        }

        m_CharacterModel = m_CharacterModels[m_CurrentCharacterName];

        m_CharacterModel.SetActiveRecursively( true );
        CharacterMoodData data = m_CharacterModel.GetComponentInChildren<CharacterMoodData>();
        if( data != null )
        {
            // Locked characters get the silhouette material on their hair; unlocked ones clear the
            // override.
            data.OverrideHairMaterial = ( m_CharacterModel != null && character.m_isLocked ) ? m_SilhouetteMaterial : null;
        }
    

        if( !character.m_isLocked )
        {
            if( data != null )
            {
                data.SetCharacterSelectHat( m_Hat == null ? null : m_Hat.Count > 0 ? m_HatModels[m_Hat.id] : null, true );
            }
        }

        // fixup for child scaling
        Vector3 scale = m_CharacterPosition.transform.localScale;
        m_CharacterPosition.transform.localScale = Vector3.one;
        m_CharacterModel.transform.parent = m_CharacterPosition.transform;
        m_CharacterPosition.transform.localScale = scale;

        m_CharacterModel.transform.localPosition = Vector3.zero;
        m_CharacterModel.transform.localRotation = Quaternion.identity;

        // Restarts the signature animation timer with a random delay between m_animPlay.x and
        // m_animPlay.y, dropping any pending call for the previous model.
        CancelInvoke("PlaySigAnim");
        Invoke( "PlaySigAnim", Random.Range( m_animPlay.x, m_animPlay.y ) );

        Utils.SetLayerRecursively( m_CharacterModel.transform, LayerMask.NameToLayer( "Player" ) );

        CopyRig rigData = m_CharacterModel.GetComponent<CopyRig>();
        if( rigData != null )
        {
            rigData.UpdateMaterials( null );
        }

        // Locked characters are drawn entirely in the silhouette material; unlocked ones with
        // outfits get their current outfit applied.
        if( m_CharacterModel != null && character.m_isLocked )
        {
            foreach( Renderer r in m_CharacterModel.GetComponentsInChildren<Renderer>() )
            {
                r.materials = new Material[] { m_SilhouetteMaterial };
            }
        }
        else if( !character.m_isLocked && ( character.m_outfits != null ) && ( character.m_outfits.Length > 0 ) )
        {
            m_Outfit = character.CurrentOutfit;
            SetCurrentOutfit( m_Outfit );
        }

        // The pose is played only when the model has a clip with that name.
        if( m_CharacterModel != null && m_CharacterModel.animation.GetClip( m_PoseAnim.name ) != null )
        {
            m_CharacterModel.animation.Play( m_PoseAnim.name );
        }

        // The costume panel is available only for unlocked characters, which are also the only
        // ones that get an outfit count.
        UpdateCostumePanelEnabled( !character.m_isLocked );

        if( !character.m_isLocked )
        {
            UpdateNumAvailableOutfits( character );
        }

        if ( m_CharacterModel != null )
        {
            // Stats components are told about the new character through an OnCharacterChange
            // message.
            m_statsAnchor.SetActiveRecursively( true );
            m_statsAnchor.BroadcastMessage( "OnCharacterChange" );
        }
    }

    void PlaySigAnim()
    {
        // what happens if we destroyed the character model somehow
        // note that we play whatever animation we last had this is so hats dont mess with the anim
        if( m_CharacterModel == null )
        {
            // Without a model the loop keeps polling with a fresh random delay.
            Invoke( "PlaySigAnim", Random.Range( m_animPlay.x, m_animPlay.y ) );
            return;
        }

        AnimationClip sigAnim = m_CharacterModel.animation.GetClip( "Transition_Cycle" );

        if( sigAnim != null )
        {
            // The next call is scheduled after the clip length plus the random delay; a 2 second
            // clip with m_animPlay (3, 6) gives 5 to 8 seconds. Without a "Transition_Cycle" clip
            // the loop stops.
            Invoke( "PlaySigAnim", Random.Range( sigAnim.length + m_animPlay.x, sigAnim.length + m_animPlay.y ) );
            m_CharacterModel.animation.Play( sigAnim.name );
            m_CharacterModel.animation.PlayQueued( m_PoseAnim.name );
        }
    }

    private void ShowPlayButton( bool show )
    {
    }

    private void SetHatNum( string reference )
    {
        if ( m_Hat != null )
        {
            // Every object under the hat list receives OnItemUpdated with m_Hat, and objects
            // without a handler are skipped.
            m_HatScrollList.BroadcastMessage( "OnItemUpdated", m_Hat, SendMessageOptions.DontRequireReceiver );
        }

    }

    /// <summary>
    /// Shows the button, writes val formatted with thousands separators into its "PriceText" child,
    /// and styles the button by comparing val with the soft or hard balance.
    /// </summary>
    private void SetCostColour( GameObject go, int val, bool isSoftCurrency, bool isCharacter, ItemDataBank.ShopItem si )
    {
        if( go != null )
        {
            if( !go.active )
            {
                go.SetActiveRecursively(true);
            }
            Transform t = go.transform.FindChild( "PriceText" );
            SpriteText text = ( t == null ) ? null : t.GetComponent<SpriteText>();
            SetText( text, Number.FormatThousand(val.ToString()) );

            // Example: val 1500 against a soft balance of 1200 gives canAfford false, selecting
            // the lock material, the locked colours and the invalid sound.
            bool canAfford = ( val <= ( isSoftCurrency ? GameManager.Instance.SoftCurrency.m_value : GameManager.Instance.HardCurrency.m_value ) );
            go.renderer.material = canAfford ? m_unlockMaterial : m_lockMaterial;
            // When affordable all labels share one colour; when not, the price text and the other
            // labels each take their own colour.
            foreach( SpriteText spriteText in go.GetComponentsInChildren<SpriteText>() )
            {
                // special case for cost text
                if( spriteText.name == "PriceText" )
                {
                    spriteText.Color = canAfford ? new Color(0.192f, 0.361f, 0.702f, 1.0f) : new Color(0.8f, 0.2f, 0.2f, 1.0f);
                }
                else
                {
                    spriteText.Color = canAfford ? new Color(0.192f, 0.361f, 0.702f, 1.0f) : new Color(0.4f, 0.4f, 0.4f, 1.0f);
                }
            }

            go.GetComponentInChildren<UIButton>().audio.clip = canAfford ? m_validPurchaseSfx : m_invalidPurchaseSfx ;

            // Only character buttons toggle lock icons, the SC pair for soft currency prices and
            // the plain pair otherwise.
            if( isCharacter )
            {
                if( isSoftCurrency )
                    { 
                    m_lockIconSC.active = !canAfford;
                    m_unlockIconSC.active = canAfford;
                    }
                else
                {
                    m_lockIcon.active = !canAfford;
                    m_unlockIcon.active = canAfford;
                }
            }


            BuyButton bb = go.GetComponent<BuyButton>();
            if ( bb != null )
            {
                bb.SetAvailableAnims( canAfford );
            }

            CharacterSelectBuyButton csbb = go.GetComponent<CharacterSelectBuyButton>();
            if (csbb)
            {
                // The button is given the item it sells.
                csbb.SetShopItem(si);
            }

        }
    }

    /// <summary>
    /// Buy popup instantiated by ShowPopup.
    /// </summary>
    GameObject m_popup;

    void ShowPopup()
    {
        // All buy buttons are hidden while the popup is up; OnPopupClosed brings back those that
        // apply.
        m_CharacterBuy.SetActiveRecursively( false );
        m_CharacterBuyHC.SetActiveRecursively(false);
        m_HatBuy.SetActiveRecursively( false );
        m_HatBuyHC.SetActiveRecursively(false);
		if ( m_buyHat )
		{
            // Currency purchasing is blocked while the popup is open, and OnPopupClosed allows it
            // again.
            FrontendManager.Instance.CanBuyCurrency = false;
			m_popup = Instantiate( m_buyPopupPrefab, Vector3.up * 100, Quaternion.identity ) as GameObject;

			// The static close event is subscribed here and unsubscribed in OnPopupClosed, so each
			// popup triggers one handler call.
			BuyPopup.popupClosed += OnPopupClosed;
			m_popup.GetComponent <BuyPopup>().SetItem(m_Hat, string.Empty, m_useAlternativePurchase);
			// Input comes back after the length of the popup's default animation clip.
			Invoke("EnableInputs",m_popup.animation[m_popup.animation.clip.name].length);
		}
		else if ( GameManager.Instance.CurrentCharacter.m_isLocked )
		{
            FrontendManager.Instance.CanBuyCurrency = false;
			m_popup = Instantiate( m_buyPopupPrefab, Vector3.up * 100, Quaternion.identity ) as GameObject;

	        BuyPopup.popupClosed += OnPopupClosed;
			m_popup.GetComponent <BuyPopup>().SetItem(GameManager.Instance.CurrentCharacter, string.Empty, m_useAlternativePurchase);
			Invoke("EnableInputs",m_popup.animation[m_popup.animation.clip.name].length);
			UIButton buttonComponent = m_playButton.GetComponentInChildren<UIButton>();
	        if (buttonComponent != null)
	        {
	            buttonComponent.controlIsEnabled = false;
	        }
			// The lists are frozen while the character popup is up and re-enabled in
			// OnPopupClosed.
			m_CharacterScrollList.controlIsEnabled =  false;
			m_HatScrollList.controlIsEnabled = false;
		}
		else
		{
	        // closed before purchase
	        OnPopupClosed();
		}
    }

    void EnableInputs()
    {
        UIManager.instance.enabled = true;
        FrontendManager.Instance.EnableBackButton(true);
    }

    void OnPopupClosed()
    {
		m_buyHat = false;
		m_useAlternativePurchase = false;
        FrontendManager.Instance.CanBuyCurrency = true;

        ShowBackButton( true, false );
        EnableInputs();
        // Rebuilding the model lets a character that has just been unlocked lose its silhouette.
        ShowCharacterModel();

        UpdateBuyButtons();
        UpdateAffordability();

        BuyPopup.popupClosed -= OnPopupClosed;

        // All buy buttons are hidden, then EnableBuyButtons shows again only those that still
        // apply.
        m_CharacterBuy.SetActiveRecursively( false );
        m_CharacterBuyHC.SetActiveRecursively( false );
        m_HatBuy.SetActiveRecursively( false );
        m_HatBuyHC.SetActiveRecursively( false );
        // The character is valid once the purchase has unlocked it.
        m_HasValidChar = !GameManager.Instance.CurrentCharacter.m_isLocked;
        ShowPlayButton( m_HasValidChar && m_HasValidHat );
        ShowPlayButton( m_HasValidChar && m_HasValidHat );
        UIButton buttonComponent = m_playButton.GetComponentInChildren<UIButton>();
        if (buttonComponent != null)
        {
            buttonComponent.controlIsEnabled = true;
        }

        EnableBuyButtons();

        m_CharacterScrollList.controlIsEnabled = true;
        m_HatScrollList.controlIsEnabled = true;

        UpdateCostumePanelEnabled( m_HasValidChar );
    }

    void UpdateBuyButtons()
    {
        if ( !m_selectionEnable )
        {
            return;
        }
        CharacterSelectionData character = GameManager.Instance.CurrentCharacter;

        // Button animations run only when the visibility state has changed since the last check.
        if (m_IsShowingCharBuy != ((character.MaxCount >= 0) && character.m_isLocked))
        {
            // so animations are only played when visible state changes
            CharacterSelectBuyButton.ShowBuyButton(m_CharacterBuy, (character.MaxCount >= 0) && character.m_isLocked, true);
            CharacterSelectBuyButton.ShowBuyButton(m_CharacterBuyHC, (character.MaxCount >= 0) && character.m_isLocked, true);
        }
        m_HasValidChar = !character.m_isLocked;
        m_IsShowingCharBuy = (character.MaxCount >= 0) && character.m_isLocked;

        // Here buyability depends only on MaxCount being above zero, without the Count check used
        // in EnableBuyButtons.
        wasActiveHat = m_Hat != null && (m_Hat.MaxCount > 0) ;
        CharacterSelectBuyButton.ShowBuyButton(m_HatBuy, wasActiveHat, true);
        CharacterSelectBuyButton.ShowBuyButton(m_HatBuyHC, wasActiveHat, true);
    }

    void OnDestroy()
    {

        // Shared hat and character resources are unloaded before the model instances are
        // destroyed.
        m_ItemDB.UnloadHats();
        if( GameManager.Instance )
        {
            GameManager.Instance.UnloadCharacterResources();
        }

        foreach( var character in m_CharacterModels.Values )
        {
            if( character )
            {
                GameObject.Destroy( character );
            }
        }

        foreach( var hat in m_HatModels.Values )
        {
            if( hat )
            {
                GameObject.Destroy( hat );
            }
        }

        // Stops the self-rescheduling signature animation loop.
        CancelInvoke( "PlaySigAnim" );
    }
    public override float PlayEnterAnim()
    {
        // Buy buttons are hidden during the enter animation; EnableBuyButtons shows them later.
        m_CharacterBuy.SetActiveRecursively( false );
        m_CharacterBuyHC.SetActiveRecursively( false );
        m_HatBuy.SetActiveRecursively( false );
        m_HatBuyHC.SetActiveRecursively( false );
        return base.PlayEnterAnim();

    }

    /// <summary>
    /// Set in OnEntered; Callback rebuilds the outfit list and animates buy buttons only after
    /// this.
    /// </summary>
    bool entered = false;

    protected override  void OnEntered()
    {
        // EnableBuyButtons does nothing here unless selection has already been enabled.
        EnableBuyButtons();
        entered = true;

        if( m_HasValidChar )
        {
            // The costume switch appears after 0.2 seconds, and only when the focused character is
            // valid.
            Invoke( "ShowCostumeSwitch", 0.2f );
        }

        base.OnEntered();
    }

    public override float PlayExitAnimNoEvent()
    {
        // The exit clip depends on whether the costume panel is open.
        ExitAnim = m_inCostumeSelect ? ExitAnimCostume : ExitAnimCharacter;

        if( m_inCostumeSelect && !m_HasValidCostume )
        {
            // An unowned costume focus is scrolled back to item 2 before leaving.
            m_OutfitScrollList.ScrollToItem( 2, 0 );
        }

        m_inCostumeSelect = false;

        return base.PlayExitAnimNoEvent();
    }

    void CostumeSwitch()
    {
        // Switches to the costume panel; DisplayCharSwitch runs once the pillar box exit clip has
        // played.
        animation.Play( "CharacterPillarBox_Exit" );

        float animLength = animation["CharacterPillarBox_Exit"].length;
        Invoke( "DisplayCharSwitch", animLength );

        m_characterSwitch.SetActiveRecursively( false );
        UpdateCostumePanelEnabled( false );
        m_inCostumeSelect = true;

        UpdateNumAvailableOutfits( GameManager.Instance.GetCharacter( m_CurrentCharacterName ) );
        // UI input stays off until DisplayCharSwitch turns it back on.
        UIManager.instance.enabled = false;

        // The event carries the parameter pair "CharacterId" and the focused character's id.
        List<string> pars = new List<string>();
        pars.Add( "CharacterId" );

        pars.Add( GameManager.Instance.GetCharacter( m_CurrentCharacterName ).id );
        ApplicationEventManager.Instance.DispatchEvent( new AppEvent( AppEvent.Type.UI_CostumePanelSelected, pars ) );
    }

    void CharacterSwitch()
    {
        // Switches back to the character panel; the costume switch returns after this animation
        // and DisableCharSwitch after the character switch's exit animation.
        animation.Play( "CustomisePillarBox_Exit_to_characterPillarBox" );

        float animLength = animation["CustomisePillarBox_Exit_to_characterPillarBox"].length;
        Invoke( "ShowCostumeSwitch", animLength );

        Button charButton = m_characterSwitch.GetComponent<Button>();
        Invoke( "DisableCharSwitch", charButton.PlayExitAnim(false) );

        Transform hitBoxTransform = m_costumeSwitch.transform.FindChild( "HitBox" );
        UIButton uiButton = hitBoxTransform.GetComponent<UIButton>();
        // The costume switch hit box stays disabled until ShowCostumeSwitch enables it again.
        uiButton.controlIsEnabled = false;

        m_inCostumeSelect = false;

        UpdateNumAvailableCharacters();

        if( !m_HasValidCostume )
        {
            // An unowned costume focus is reset to item 2 when leaving the costume panel.
            m_OutfitScrollList.ScrollToItem( 2, 0 );
        }

        // Input is off until DisableCharSwitch turns it back on.
        UIManager.instance.enabled = false;
    }

    void UpdateCostumePanelEnabled( bool enable )
    {
        // Does nothing when the switch is already in the requested state, so enter and exit
        // animations play only on change.
        if( m_costumeSwitch.active != enable )
        {
            Button switchButton = m_costumeSwitch.GetComponent<Button>();
            Transform hitBoxTransform = m_costumeSwitch.transform.FindChild( "HitBox" );
            UIButton uiButton = hitBoxTransform.GetComponent<UIButton>();

            uiButton.controlIsEnabled = enable;

            if( enable )
            {
                m_costumeSwitch.SetActiveRecursively( enable );
                switchButton.PlayEnterAnim();

                if( m_Outfit != null )
                {
                    SetText( m_CostumeName, Language.Get( m_Outfit.NameLoc ) );
                    SetText( m_CostumeDesc, Language.Get( m_Outfit.DescriptionLoc ) );
                }
            }
            else
            {
                // The switch is deactivated only after the exit animation duration returned by
                // PlayExitAnim.
                Invoke( "DisableCostumeSwitch", switchButton.PlayExitAnim(false) );
            }
        }
    }

    void ShowCostumeSwitch()
    {
        UpdateCostumePanelEnabled( true );
    }

    void DisableCostumeSwitch()
    {
        m_costumeSwitch.SetActiveRecursively( false );
    }

    void DisplayCharSwitch()
    {
        m_characterSwitch.SetActiveRecursively( true );
        Button switchButton = m_characterSwitch.GetComponent<Button>();
        switchButton.PlayEnterAnim();

        Transform hitBoxTransform = m_costumeSwitch.transform.FindChild( "HitBox" );
        UIButton uiButton = hitBoxTransform.GetComponent<UIButton>();
        uiButton.controlIsEnabled = true;

        UpdateNumAvailableCharacters();

        // fixup for existing hat or couume
        SetCurrentOutfit( m_Outfit );

        // Input comes back after the costume panel has been shown.
        UIManager.instance.enabled = true;
    }

    void DisableCharSwitch()
    {
        m_characterSwitch.SetActiveRecursively( false );
        UIManager.instance.enabled = true;
    }

    void UpdateOutfitsPanel( CharacterSelectionData ch )
    {
        // The outfit list is rebuilt from scratch each time: leading spacers, one tile per outfit,
        // then trailing spacers.
        m_OutfitScrollList.ClearList( true );

        bool currentFound = false;
        int itemNum = m_Spacers;

        for( int i = 0; i < m_Spacers; i++ )
        {
            m_OutfitScrollList.AddItem( Instantiate( m_SpacerPrefab ) as GameObject );
        }

        foreach( ItemDataBank.ShopItem outfit in ch.m_outfits )
        {
            GameObject scrollItemObj = Instantiate( m_CharacterPrefab ) as GameObject;

            FancyScrollElement listener = scrollItemObj.GetComponent<FancyScrollElement>();
            if( listener != null )
            {
                // Each outfit tile reports back through Callback with "Outfit:" plus the outfit
                // id.
                listener.RegisterListener( this, s_OutfitIdent + outfit.id );
            }

            if( outfit.IconMaterial != null )			// use the material for atlassing 
            {
                scrollItemObj.renderer.material = outfit.IconMaterial;
            }
            else										// legacy
            {
                // if a texture was assigned, apply it to a material
                Debug.LogWarning( "Using texture, can a material be supplied instead?" );
                scrollItemObj.renderer.material.mainTexture = outfit.Icon;
            }

            m_OutfitScrollList.AddItem( scrollItemObj );

            Transform CountPanel = scrollItemObj.transform.FindChild( "Count" );
            if( CountPanel != null )
            {
                CountPanel.gameObject.renderer.enabled = false;
            }

            if( ch.CurrentOutfit == outfit )
            {
                currentFound = true;
            }

            // itemNum ends at the current outfit's index, spacers included; with 2 spacers and the
            // current outfit first, it is 2.
            if( !currentFound )
            {
                itemNum++;
            }
        }

        for( int i = 0; i < m_Spacers; i++ )
        {
            m_OutfitScrollList.AddItem( Instantiate( m_SpacerPrefab ) as GameObject );
        }

        // Without a current outfit in the list the scroll position is left as it is.
        if( currentFound )
        {
            m_OutfitScrollList.ScrollToItem( itemNum, 0 );
        }
    }

    void SetCurrentOutfit( CharacterOutfitData currentOutfit, CharacterOutfitData lastOutfit = null )
    {
        // Texture outfits only change textures on the existing mesh; other outfits replace the
        // mesh through CopyRig.SwitchFbx.
        if( m_Outfit.Type == ItemDataBank.ShopItem.ItemType.CharacterOutfitTexture )
        {
            // switch back to the base model if needed
            if( lastOutfit != null && lastOutfit.Type == ItemDataBank.ShopItem.ItemType.CharacterOutfitModel )
            {
                // Coming from a model outfit, the base mesh is restored, and default hair is
                // recreated when no owned hat is worn.
                m_CharacterModel.GetComponentInChildren<CopyRig>().SwitchFbx( null );

                if( m_Hat == null || m_Hat.Count <= 0 )
                {
                    if( lastOutfit.PrefabHair != null )
                    {
                        m_CharacterModel.GetComponentInChildren<CharacterMoodData>().CreateHair( m_CharacterModel.GetComponentInChildren<CharacterMoodData>().m_defaultHairPrefab );
                    }
                }
            }
            // switch in the different texture
            else if( lastOutfit != null && !( lastOutfit.id.Contains( "tex0" ) ) )
            {
                foreach( var smr in m_CharacterModel.GetComponentsInChildren<SkinnedMeshRenderer>() )
                {
                    if( smr.name.Contains("body") )
                    {
                        foreach( var material in smr.materials )
                        {
                            Resources.UnloadAsset( material.mainTexture );
                        }
                    }
                }
            }


            // The outfit texture goes on every material of every skinned mesh, and the hair
            // material is matched to it.
            foreach( var smr in m_CharacterModel.GetComponentsInChildren<SkinnedMeshRenderer>() )
            {
                foreach( var material in smr.materials )
                {
                    material.mainTexture = m_Outfit.TextureResource;
                }
            }

            m_CharacterModel.GetComponent<CharacterMoodData>().UpdateHairMaterial( m_Outfit.TextureResource );
        }
        else
        {
            // remove the current textures
            if( lastOutfit != null && lastOutfit.Type != ItemDataBank.ShopItem.ItemType.CharacterOutfitModel && !( lastOutfit.id.Contains( "tex0" ) ) )
            {
                foreach( var smr in m_CharacterModel.GetComponentsInChildren<SkinnedMeshRenderer>() )
                {
                    if( smr.name.Contains( "body" ) )
                    {
                        foreach( var material in smr.materials )
                        {
                            Resources.UnloadAsset( material.mainTexture );
                        }
                    }
                }
            }

            m_CharacterModel.GetComponentInChildren<CopyRig>().SwitchFbx( m_Outfit.Prefab );

            //check if there is a hair mesh on the outfit, and create a hair
            if( ( m_Hat == null || m_Hat.Count <= 0 ) && currentOutfit.PrefabHair != null )
            {
                m_CharacterModel.GetComponentInChildren<CharacterMoodData>().CreateHair( currentOutfit.PrefabHair );
            }
            else
            {
                SkinnedMeshRenderer smr = m_CharacterModel.GetComponentInChildren<SkinnedMeshRenderer>();
                m_CharacterModel.GetComponent<CharacterMoodData>().UpdateHairMaterial( smr.material.mainTexture );
            }
        }

        // The model is cycled off and on before the hat and pose are reapplied.
        m_CharacterModel.SetActiveRecursively( false );
        m_CharacterModel.SetActiveRecursively( true );

        m_CharacterModel.GetComponent<CharacterMoodData>().SetCharacterSelectHat( m_Hat == null ? null : m_Hat.Count > 0 ? m_HatModels[m_Hat.id] : null, false );

        m_CharacterModel.animation.Play( m_PoseAnim.name );
    }

    void ShowCostumeBuyButton( bool show )
    {
        UIButton button = m_costumeBuyButton.GetComponentInChildren<UIButton>();
        // The button's controlIsEnabled doubles as its visibility state, so repeated calls with
        // the same value skip the animations.
        if( button.controlIsEnabled == show )
        {
            return;
        }

        button.controlIsEnabled = show;

        if( show )
        {
            m_costumeBuyButton.PlayEnterAnim();
        }
        else
        {
            m_costumeBuyButton.PlayExitAnim(false);
        }
    }

    void FormatBuyCostumeButton( bool canAfford, string cost, ItemDataBank.Currency currencyType )
    {
        // cost
        SpriteText costDisp = m_costumeBuyButton.GetComponentInChildren<SpriteText>();
        // The cost string is shown as given, without the thousands formatting used in
        // SetCostColour.
        costDisp.Text = cost;
        costDisp.Color = canAfford ? new Color( 0.192f, 0.361f, 0.702f, 1.0f ) : new Color( 0.8f, 0.2f, 0.2f, 1.0f );

        // currency icons
        Transform t = m_costumeBuyButton.transform.FindChild( "SCIcon" );
        // Only the icon matching the cost currency is shown.
        t.gameObject.SetActiveRecursively( currencyType == ItemDataBank.Currency.SoftCurrency);
        t = m_costumeBuyButton.transform.FindChild( "HCIcon" );
        t.gameObject.SetActiveRecursively( currencyType == ItemDataBank.Currency.HardCurrency );

        // lock / unlocked
        t = m_costumeBuyButton.transform.FindChild( "LockIcon" );
        t.gameObject.SetActiveRecursively( !canAfford );
        t = m_costumeBuyButton.transform.FindChild( "UnlockedIcon" );
        t.gameObject.SetActiveRecursively( canAfford );

        m_costumeBuyButton.renderer.material = canAfford ? m_unlockMaterial : m_lockMaterial;

        BuyButton bb = m_costumeBuyButton.GetComponent<BuyButton>();
        if( bb != null )
        {
            bb.SetAvailableAnims( canAfford );
        }

        m_costumeBuyButton.GetComponentInChildren<UIButton>().audio.clip = canAfford ? m_validPurchaseSfx : m_invalidPurchaseSfx;
    }

    void BuyCostume()
    {
        // Cancelling first means repeated presses schedule only one purchase, after the press
        // animation time.
        CancelInvoke( "BuyCostumeInternal" );
        Invoke( "BuyCostumeInternal", m_costumeBuyButton.PlayPress() );
    }

    void BuyCostumeInternal()
    {
        if( m_Outfit != null )
        {
            // Buys only when the balance of the outfit's own currency covers its cost; otherwise
            // nothing happens.
            if( ( m_Outfit.CostType == ItemDataBank.Currency.SoftCurrency && GameManager.Instance.SoftCurrency.m_value >= Number.Parse( m_Outfit.Cost ) ) ||
                ( m_Outfit.CostType == ItemDataBank.Currency.HardCurrency && GameManager.Instance.HardCurrency.m_value >= Number.Parse( m_Outfit.Cost ) ) )
            {
                // The outfit is marked fully owned and made current before GameManager.BuyItem
                // records the purchase.
                m_Outfit.Count = m_Outfit.MaxCount;
                CharacterSelectionData character = GameManager.Instance.GetCharacter( m_CurrentCharacterName );
                character.CurrentOutfit = m_Outfit;
                ShowCostumeBuyButton( false );

                GameManager.Instance.BuyItem( m_Outfit, false );
                // Recounts the character badge, since the balances have changed.
                UpdateNumAvailableCharacters();

                m_HasValidCostume = true;
            }
        }
    }

    void UpdateNumAvailableOutfits( CharacterSelectionData csd )
    {
        int numAvailableOutfits = 0;

        foreach( CharacterOutfitData outfit in csd.m_outfits )
        {
            // Counts outfits that are not owned (Count 0), purchasable (MaxCount above zero) and
            // affordable in their own currency. Example: costs of 100 soft and 50 hard with
            // balances of 80 soft and 60 hard give 1.
            if( outfit.Count == 0 && outfit.MaxCount > 0 )
            {
                if( ( Number.Parse( outfit.Cost ) <= GameManager.Instance.SoftCurrency.m_value && outfit.CostType == ItemDataBank.Currency.SoftCurrency ) ||
                    ( Number.Parse( outfit.Cost ) <= GameManager.Instance.HardCurrency.m_value && outfit.CostType == ItemDataBank.Currency.HardCurrency ) )
                {
                    ++numAvailableOutfits;
                }
            }
        }

        m_AvailableCostumes.Text = numAvailableOutfits.ToString();
        // The badge and its background are hidden when nothing is affordable.
        m_AvailableCostumes.renderer.enabled = numAvailableOutfits > 0;
        m_AvailableCostumeBG.renderer.enabled = numAvailableOutfits > 0;
    }

    void UpdateNumAvailableCharacters()
    {
        GameManager gm = GameManager.Instance;
        int numAvailableChars = 0;

        foreach( CharacterSelectionData character in gm.Characters )
        {
            // Counts locked characters that are not coming soon whose main Cost fits the hard
            // balance or whose alternative cost fits the soft balance, whatever their cost types.
            if( character.CostType != ItemDataBank.Currency.ComingSoon && character.m_isLocked )
            {
                if( ( Number.Parse( character.Cost ) <= gm.HardCurrency.m_value || Number.Parse( character.m_alternativePurchase.Cost ) <= gm.SoftCurrency.m_value ) )
                {
                    ++numAvailableChars;
                }
            }
        }

        m_AvailableCharacters.Text = numAvailableChars.ToString();
        m_AvailableCharacters.renderer.enabled = numAvailableChars > 0;
        m_AvailableCharBG.renderer.enabled = numAvailableChars > 0;
    }

    #endregion

    /// <summary>
    /// Switch objects for moving into the costume panel and back to the character panel.
    /// </summary>
    public GameObject m_costumeSwitch;
    public GameObject m_characterSwitch;
    /// <summary>
    /// Exit clips chosen by PlayExitAnimNoEvent according to m_inCostumeSelect.
    /// </summary>
    public AnimationClip ExitAnimCharacter;
    public AnimationClip ExitAnimCostume;
    public BuyButton m_costumeBuyButton;
    /// <summary>
    /// True between CostumeSwitch and either CharacterSwitch or the exit animation.
    /// </summary>
    private bool m_inCostumeSelect;

    /// <summary>
    /// Backgrounds shown and hidden together with the count badges.
    /// </summary>
    public GameObject m_AvailableCostumeBG;
    public GameObject m_AvailableCharBG;
}
