/*
 * Runs the options page. Three toggles are bound to the user's music, sound-effects and
 * control-hand settings, each change is applied at once through FrontendManager, and the game is
 * saved when the page is destroyed. Button handlers turn off input and act after
 * HandleButtonPress's delay: they move to other pages, open a controls popup whose buttons call
 * back into this page, or show a restore-purchase prompt. Closing the popup replays this page's
 * enter animation and restores input when that animation ends.
 */
using UnityEngine;

public class Options : UIPage
{
    [SerializeField]
    private Toggle m_Music;
    [SerializeField]
    private Toggle m_SFX;
    [SerializeField]
    private Toggle m_Controls;
	
	[SerializeField]
	private GameObject m_ControlsPopup;
    [SerializeField]
    private AnimationClip m_ExitForPopup;

    [SerializeField]
    private GameObject m_loader;

    [SerializeField]
	private Color m_toggleOn;
	[SerializeField]
	private Color m_toggleOff;
	
    [SerializeField]
	private Renderer m_toggleObjectMusic;
    [SerializeField]
	private Renderer m_toggleObjectSfx;
	
    [SerializeField]
	private GameObject m_restorePurchasesButton;

    [SerializeField]
    private GameObject m_controlsIconDefault;

    [SerializeField]
    private GameObject m_controlsIconAndroid;

	GameObject m_popup;

    void Start()
    {
        m_loader.SetActiveRecursively(false);

        // The default controls icon is destroyed and the Android one is kept.
        Destroy(m_controlsIconDefault);
        m_controlsIconDefault = null;

        if (m_Music != null)
        {
	        m_Music.ToggleEvent += ToggleMusic;
	        m_Music.Set(GameManager.Instance.m_userData.m_Music, true);
		}

        if (m_SFX != null)
        {
	        m_SFX.ToggleEvent += ToggleSFX;
	        m_SFX.Set(GameManager.Instance.m_userData.m_SFX, true);
		}

        if (m_Controls != null)
        {
	        m_Controls.ToggleEvent += ToggleControlScheme;
	        // Inverted from IsLeftyControls because on means right-handed in ToggleControlScheme,
	        // so the displayed state and the stored setting agree.
	        m_Controls.Set(!GameManager.Instance.m_userData.IsLeftyControls, true);
		}
		
		ShowBackButton(true, false);
		
		m_restorePurchasesButton.SetActiveRecursively(false);
    }

    void ToggleMusic(bool state)
    {
        GameManager.Instance.m_userData.m_Music = state;
		FrontendManager.Instance.SetMusic(state);
		// Tints the toggle's object to the on or off color so it matches the saved state.
		m_toggleObjectMusic.material.color = state ? m_toggleOn : m_toggleOff;
    }

    void ToggleSFX(bool state)
    {
        GameManager.Instance.m_userData.m_SFX = state;
		FrontendManager.Instance.SetSFX(state);
		m_toggleObjectSfx.material.color = state ? m_toggleOn : m_toggleOff;
    }	
	
    void ToggleControlScheme(bool state)
    {
        if(state)
            GameManager.Instance.m_userData.m_controlType = UserData.ControlSetting.eRight;
        else
            GameManager.Instance.m_userData.m_controlType = UserData.ControlSetting.eLeft;
    }

    void Controls()
    {
        UIManager.instance.enabled = false;
        Invoke("_controls", HandleButtonPress());
		// The popup step is already scheduled, so the exit animation plays during the button
		// delay, and the back button stays hidden until ClosePopup.
		PlayExitAnimNoEvent();
        ShowBackButton(false, false);
    }

    void Credits()
    {
        UIManager.instance.enabled = false;
        FrontendManager.Instance.Transition(FrontendManager.ePages.Credits, HandleButtonPress());
    }

    void Legal()
    {
        UIManager.instance.enabled = false;
        FrontendManager.Instance.Transition(FrontendManager.ePages.Legal, HandleButtonPress());
    }

    void RestorePurchases()
    {
        UIManager.instance.enabled = false;
        Invoke("_restorePurchases", HandleButtonPress());
    }

    void _controls()
    {
        // The popup is created only once, 100 units up, and reused afterwards. Input returns after
        // the length of the popup's default animation clip.
        if(m_popup == null)
		    m_popup = Instantiate(m_ControlsPopup,Vector3.up*100, Quaternion.identity) as GameObject;
        Invoke("EnableInputs", m_popup.animation[m_popup.animation.clip.name].length);

        //pass buttons a call for back
        foreach (UIButton b in m_popup.GetComponentsInChildren<UIButton>())
            b.scriptWithMethodToInvoke = this;
    }
    void EnableInputs()
    {
        UIManager.instance.enabled = true;
    }

    protected override void OnDestroyed()
    {
        // Settings changed by the toggles are saved once, when the page is torn down, before the
        // base cleanup.
        GameManager.Instance.SaveGame();
        base.OnDestroyed();
    }

    void ClosePopup()
    {
		// Uses SendMessage to tell the popup's page to animate out, then blocks input for the
		// length of this page's enter animation.
		UIPage popupPage = m_popup.GetComponent<UIPage>();
		if(popupPage)
			popupPage.SendMessage("PlayExitAnimNoTransition");
		UIManager.instance.enabled = false;
        ShowBackButton(true, false);
        Invoke("EnableInputs",  PlayEnterAnim());
    }

    void _restorePurchases()
    {
		DialogueManager.DisplayPopup("RestorePurchasePrompt", startRestore);
    }

    /// <summary>
    /// Whatever the answer, only input is restored here.
    /// </summary>
    void startRestore(bool v)
    {
        EnableInputs();
    }
}
