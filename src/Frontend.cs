/*
 * Common front-end header that keeps the soft and hard currency labels current and opens the hard
 * currency shop. Start registers the instance as s_CommonFrontend. Update rewrites the labels each
 * frame and runs a ticker when soft currency changes. ShowCurrencyLabels plays intro or exit
 * animations only when a label's shown state changes.
 */
using UnityEngine;

public class Frontend : UIPage 
{
    [SerializeField] private AudioClip              m_purchaseSound;

    [SerializeField] private SpriteText				m_SoftCurrency;
    [SerializeField] private SpriteText				m_HardCurrency;

    [SerializeField] private AnimationClip			m_scIntro;
    [SerializeField] private AnimationClip			m_scExit;
    [SerializeField] private AnimationClip			m_hcIntro;
    [SerializeField] private AnimationClip			m_hcExit;


    private bool									    softCStatus;
    private bool									    hardCStatus;

    /// <summary>
    /// Negative means no value seen yet, so the first Update sets the text directly instead of
    /// ticking from it.
    /// </summary>
    private float									    m_oldSoftCurrency = -1.0f;



	private void Start()
	{
		s_CommonFrontend = this;
	}


    private void Update()
    {
        GameManager gameManager = GameManager.Instance;

        if( m_SoftCurrency != null )
        {
            if( m_oldSoftCurrency < 0.0f )
            {
                m_SoftCurrency.Text = Number.FormatThousand(  gameManager.SoftCurrency.m_value.ToString() );
            }
            else if( m_oldSoftCurrency != gameManager.SoftCurrency.m_value )
            {
                // Ticks from the last seen amount to the new one over 1.5 seconds.
                NumberTicker.TickNumber( m_SoftCurrency, (int)m_oldSoftCurrency, (int)gameManager.SoftCurrency.m_value, 1.5f, 0.0f );
            }
            m_oldSoftCurrency = gameManager.SoftCurrency.m_value;
        }

        if( m_HardCurrency != null )
        {
            m_HardCurrency.Text = Number.FormatThousand( gameManager.HardCurrency.m_value.ToString() );
        }
    }


    public void ShowCurrencyLabels( bool showsoft, bool showhard )
    {
        if( m_SoftCurrency != null && softCStatus != showsoft )
        {
            m_SoftCurrency.transform.parent.animation.Play( showsoft ? m_scIntro.name : m_scExit.name );
            softCStatus = showsoft;
        }

        if( m_HardCurrency != null && hardCStatus != showhard )
        {
            m_HardCurrency.transform.parent.animation.Play( showhard ? m_hcIntro.name : m_hcExit.name );
            hardCStatus = showhard;
			UIButton hcTransformButton = m_HardCurrency.transform.parent.gameObject.GetComponentInChildren<UIButton>();
			// The hard currency button is usable only while its label is shown.
			hcTransformButton.controlIsEnabled = showhard;
        }
    }


    public GameObject SoftCurrency
    {
        get { return m_SoftCurrency.gameObject; }
    }


    public GameObject HardCurrency
    {
        get { return m_HardCurrency.gameObject; }
    }


    public void BuySoftCurrency()
    {
    }


    public void BuyHardCurrency()
    {
		// Ignored while a popup or the currency display is open.
		if( DialogueManager.PopupOpen() || FrontendManager.Instance.m_mtxDisplay ) return;

		FrontendManager.Instance.EffectPlayer.audio.PlayOneShot( m_purchaseSound );
		// The UI stays disabled until the delayed call opens the currency purchase screen.
		UIManager.instance.enabled = false;
		Invoke( "_BuyHardCurrency", HandleButtonPress() );
    }


	private void _BuyHardCurrency()
	{
		FrontendManager.Instance.DisplayCurrencyBuy( true, true, true, "non" );
	}
}
