using System;
using UnityEngine;

public class MainHUD : MonoBehaviour
{
	public bool PressOverButton( Vector2 pos )
	{
		return CheckButtonArea( SkipButton, pos ) ||
			   CheckButtonArea( PowerupButton, pos ) ||
			   CheckButtonArea( m_pauseButton, pos );
	}
	
	private GameObject SkipButton => GameManager.Instance.m_userData.IsLeftyControls ? m_skipButtonLeft : m_skipButton;
	private GameObject PowerupButton
	{
		get
		{
			if (GameManager.Instance.m_userData.IsLeftyControls)
			{
				return IsIPad ? m_powerupButtonPadLeft : m_powerupButtonPhoneLeft;
			}
			return IsIPad ? m_powerupButtonPad : m_powerupButtonPhone;
		}
	}

	private bool CheckButtonArea( GameObject button, Vector2 pos )
	{
		UIButton btn = button.GetComponentInChildren<UIButton>();
		if( !btn )
		{
			return false;
		}

		Vector3 wMin = m_Camera.camera.WorldToScreenPoint( btn.collider.bounds.min );
		Vector3 wMax = m_Camera.camera.WorldToScreenPoint( btn.collider.bounds.max );
		
		return pos.x >= wMin.x && pos.x <= wMax.x && pos.y >= wMin.y && pos.y <= wMax.y;
	}

	[SerializeField]
	private SpriteText m_raceTimeText;
	[SerializeField]
	private SpriteText m_bestTimeText;
	[SerializeField]
	private SpriteText m_sylePointsText;

	private float m_raceTime;
	private int m_shownStylePoints;
	private bool m_isRunning = true;
	
	[SerializeField]
	private GameObject m_RightSplash;
	[SerializeField]
	private GameObject m_LeftTimeSplash;
	[SerializeField]
	private GameObject m_Camera;
	[SerializeField]
	private GameObject m_scoreSplashPrefab;
	[SerializeField]
	private GameObject m_scoreFlavourSplashPrefab;
	[SerializeField]
	private GameObject m_timePenaltySplash;
	[SerializeField]
	private GameObject m_skipButton;
	[SerializeField]
	private GameObject m_skipButtonLeft;
	[SerializeField]
	private GameObject m_powerupButtonPhone;
	[SerializeField]
	private GameObject m_powerupButtonPad;
	[SerializeField]
	private GameObject m_powerupButtonPhoneLeft;
	[SerializeField]
	private GameObject m_powerupButtonPadLeft;
	[SerializeField]
	private GameObject m_pauseButton;
	private SpriteText m_hatCounter;
	private bool m_skipObstacleEnabled = false;

	// Targets
	[SerializeField]
	private GameObject m_trophies;
	[SerializeField]
	private GameObject m_gold;
	[SerializeField]
	private GameObject m_silver;
	[SerializeField]
	private GameObject m_bronze;
	[SerializeField]
	private GameObject m_personnal;

	public GameObject m_survivorText;
	public GameObject m_survivorScore;

	public int m_scorePoolSize;
	private ScoreText[] m_scorePool;
	private int m_nextPoolID = 0;

	private bool m_tutorial = false;

	private GameObject m_TimePenalty;

	public float RaceTime
	{
		get { return m_raceTime; }
	}

	public string RaceText
	{
		get { return m_raceTimeText.text; }
	}
	
	[System.Serializable]
	public class ScoreColour : IComparable
	{
		public float Score;
		public Color Colour;

		public int CompareTo( object obj )
		{
			if( obj is ScoreColour )
			{
				var other = obj as ScoreColour;
				return Score.CompareTo( other.Score );
			}
			else
			{
				return -1;
			}
		}
	}

	[SerializeField]
	ScoreColour[] Scores;

	[SerializeField]
	private float m_minimumScoreSize;
	[SerializeField]
	private float m_maximumScoreSize;
	[SerializeField]
	private int m_scoreForMaxSize;
	[SerializeField]
	private int m_scoreForMinSize;
	[SerializeField]
	private Color m_hatCooldownColour;
	[SerializeField]
	private Shader m_iconShader;

	private static float s_lastHatTrigger = 0f;

	private void Awake()
	{
		EnableSkipOsbstacle( m_skipObstacleEnabled );
	}

	void Start()
	{
		if( m_sylePointsText )
		{
			m_sylePointsText.Text = GameManager.Instance.CurrentLevel.m_stylePoints.ToString();
			m_shownStylePoints = GameManager.Instance.CurrentLevel.m_stylePoints;
		}

		ScreenResolutionManager.Instance.Layout( gameObject );

		Array.Sort( Scores );

		m_survivorText.GetComponent<SpriteText>().Text = Language.Get( "SCORE_SURVIVOR" ).ToUpper();
		m_survivorScore.GetComponent<ScoreText>().FlavourText = m_survivorText;

		PreRenderer.Instance.PreRender( m_survivorScore );
		PreRenderer.Instance.PreRender( m_survivorText );

		// Spawn enough score splashes for a short pool.
		m_scorePool = new ScoreText[m_scorePoolSize];
		for( int i = 0; i < m_scorePoolSize; ++i )
		{
			// Two splashes per text - one for the score value,
			// the other for the flavour text.
			GameObject splash = Instantiate( m_scoreSplashPrefab ) as GameObject;
			GameObject flavourSplash = Instantiate( m_scoreFlavourSplashPrefab ) as GameObject;
			m_scorePool[i] = splash.GetComponent<ScoreText>();
			m_scorePool[i].FlavourText = flavourSplash;

			// Add as children
			splash.transform.parent = transform;
			flavourSplash.transform.parent = transform;

			// disabled renderers to save on culling cost
			splash.renderer.enabled = false;
			flavourSplash.renderer.enabled = false;
		}

		m_timePenaltySplash.SetActiveRecursively( false );

		PreRenderer.Instance.PreRender( gameObject );
	}

	private void UpdateTargetRoundTimes( bool forceUpdate )
	{
		m_gold.active = false;
		m_silver.active = false;
		m_bronze.active = false;
		m_personnal.active = false;

		if( m_tutorial ) return;
		
		bool updateBestTimeText = false;
		LevelData levelData = GameManager.Instance.CurrentLevel;
		float time = levelData.BestTime > 0 ? levelData.BestTime : 1e+09f;
		if( time > levelData.m_targetTimes.m_gold && m_raceTime <= levelData.m_targetTimes.m_gold )
		{
			time = levelData.m_targetTimes.m_gold;
			m_gold.active = true;
			updateBestTimeText = true;
		}
		else if( time > levelData.m_targetTimes.m_silver && m_raceTime <= levelData.m_targetTimes.m_silver )
		{
			time = levelData.m_targetTimes.m_silver;
			m_silver.active = true;
			updateBestTimeText = true;
		}
		else if( time > levelData.m_targetTimes.m_bronze && m_raceTime <= levelData.m_targetTimes.m_bronze )
		{
			time = levelData.m_targetTimes.m_bronze;
			m_bronze.active = true;
			updateBestTimeText = true;
		}
		else // no time beaten
		{
			m_personnal.active = true;
			if( levelData.BestTime < float.Epsilon ) time = 0;
		}
		
		if( updateBestTimeText || forceUpdate )
		{
			SetTime( m_bestTimeText, time, false );
		}
	}

	void OnEnable()
	{
		// SetActive() was not getting called.
		SetActive( true );
	}

	void Pause()
	{
		StageEventManager.Instance.DispatchEvent( this, new StageEvent( EStageEvent.PauseStart, gameObject ) );
	}

	public void ClearScoreNumbers()
	{
		if( m_survivorScore.active )
		{
			m_survivorScore.GetComponent<ScoreText>().OnStop();
		}

		foreach( var scoreText in m_scorePool )
		{
			if( scoreText.gameObject.active )
			{
				scoreText.GetComponent<ScoreText>().OnStop();
			}
		}
	}

	public void SetActive( bool show )
	{
		m_LeftTimeSplash.SetActiveRecursively( show && !m_tutorial );
	
		if( m_tutorial )
		{
			m_LeftTimeSplash.active = true;
			// Get the black box to not show.
			m_LeftTimeSplash.renderer.enabled = false;

			Transform pause_active = m_LeftTimeSplash.transform.Find( "Pause" );
			Transform pause_resting = m_LeftTimeSplash.transform.Find( "Pause_Tutorial" );
			pause_active.gameObject.SetActiveRecursively( show );
			pause_active.localPosition = pause_resting.localPosition;
			
			// Stop the pause button from moving in and out.
			animation.Stop();
		}

		m_RightSplash.SetActiveRecursively( show && !m_tutorial );
		m_Camera.SetActiveRecursively( show );

		if( show )
		{
			UIManager.instance.ReplaceCamera( 0, GetComponentInChildren<Camera>() );
		}

		if( show && !m_tutorial )
		{
			// Enable these features. Must be down here 
			// because the player might not be created when we call SetActive.
			EnableSkipOsbstacle( m_skipObstacleEnabled );
			
			m_gold.active = false;
			m_silver.active = false;
			m_bronze.active = false;
			m_personnal.active = false;

			if( GameManager.Instance.CurrentShow != null )
			{
				// use the target time for this round
				var targetTime = GameManager.Instance.CurrentShow.GetTargetTimeForRound( GameManager.Instance.CurrentLevel.m_type );

				SetTime( m_bestTimeText, targetTime, false );

				// hide the trophy bg
				m_trophies.SetActiveRecursively( false );
			}
			else
			{
				// working out which target time it is is expensive
				// and would have to be done every update, so we do it
				// manually only when needed. It could definitely be 
				// cached but I don't want to risk forgetting to update
				// the cached value.
				UpdateTargetRoundTimes( true );
			}
		}

		m_powerupButtonPhone.SetActiveRecursively( false );
		m_powerupButtonPad.SetActiveRecursively( false );
		m_powerupButtonPhoneLeft.SetActiveRecursively( false );
		m_powerupButtonPadLeft.SetActiveRecursively( false );

		// If the player hasn't been created yet, we can't run this.
		if( StageStateMachine.Instance.Character )
		{
			PlayerController player = StageStateMachine.Instance.Character.GetComponent<PlayerController>();

			if( show && player.CheckPowerupType( PowerActiveMode.eTimed ) && ItemDataBank.Instance.CurrentHat.Count != 0 )
			{
				// Get the correct button.
				GameObject button = PowerupButton;
				button.active = true;
				button.transform.Find( "PowerButton" ).gameObject.active = true;

				// Get Hat Icon
				Transform icon = button.transform.Find( "Icon" );
				icon.gameObject.active = true;
				icon.renderer.material = new Material( player.HatPowerup.IconMaterial );
				icon.renderer.material.shader = m_iconShader;
				GameObject counter = button.transform.Find( "HatCounter" ).gameObject;
				counter.active = true;
				m_hatCounter = counter.GetComponent<SpriteText>();
				m_hatCounter.Text = ItemDataBank.Instance.CurrentHat.Count.ToString();

				EnablePowerupButton( !player.HatPowerup.IsCoolingDown );
			}
		}
	}

	public void SetTutorial()
	{
		if( !m_tutorial )
		{
			m_tutorial = true;
			SetActive( m_LeftTimeSplash.active );
		}
	}

	private void SkipObstacle()
	{
		if( !m_skipObstacleEnabled ) return;

		StageEventManager.Instance.DispatchEvent( this, new StageEvent( EStageEvent.SkipObstacle, gameObject ) );

		// it might not go away if the level has changed
		if( m_TimePenalty )
		{
			m_TimePenalty.SetActiveRecursively( false );
			m_TimePenalty = null;
		}
	}

	private void EnableSkipOsbstacle( bool value )
	{
		if( m_tutorial )
		{
			value = false;
		}

		m_skipObstacleEnabled = value;

		// toggle button activation
		SetSkipButtonActive( value );

		// set the penalty text
		Transform penaltyText = SkipButton.transform.Find( "PenaltyText" );
		if( penaltyText )
		{
			penaltyText.GetComponent<SpriteText>().Text = string.Format( "+{0}s", StageStateMachine.Instance.m_timePenalty );
		}

		// if player is around, toggle button placings
		if( RagdollBlend.activePlayer )
		{
			PlayerController player = StageStateMachine.Instance.Character.GetComponent<PlayerController>();

			// this means the powerup button isn't present, so we can move the skip button down.
			if( IsIPad || !player.CheckPowerupType( PowerActiveMode.eTimed ) || ( ItemDataBank.Instance.CurrentHat != null && ItemDataBank.Instance.CurrentHat.Count == 0 ) )
			{
				Vector3 loc = SkipButton.transform.localPosition;
				loc.y = GameManager.Instance.m_userData.IsLeftyControls ? -86.82451f : -24.81718f;
				SkipButton.transform.localPosition = loc;
			}
		}
	}

	public void TriggerPowerup()
	{
		PlayerController player = StageStateMachine.Instance.Character.GetComponent<PlayerController>();

		// we have checked it, decrement counter
		if( player.HatPowerup.TriggerPower() && ItemDataBank.Instance.CurrentHat.Count > 0 )
		{
			// For some reason, this can get called 4 times. Must be a click detection issue.
			// HACK: only decrement if long enough has passed
			if( Time.realtimeSinceStartup - s_lastHatTrigger < 0.5f )
			{
				Debug.Log("Powerup: Caught double triggering on object " + GetInstanceID());
			}
			else
			{
				Debug.Log( "Powerup: triggered powerup on object " + GetInstanceID() );

				ItemDataBank.Instance.CurrentHat.Count--;
				s_lastHatTrigger = Time.realtimeSinceStartup;
			}
		}

		// update counter
		if( m_hatCounter != null )
		{
			m_hatCounter.Text = ItemDataBank.Instance.CurrentHat.Count.ToString();
		}

		// disable until recooled
		EnablePowerupButton( false );

		// play out animation if out
		if( ItemDataBank.Instance.CurrentHat.Count == 0 )
		{
			PowerupButton.animation.Play();
			Invoke( "HidePowerupButton", PowerupButton.animation.clip.length );

			// NOTE: assuming this is only shown on phone
			if( !IsIPad && m_skipObstacleEnabled )
			{
				SkipButton.animation.Play();
			}
		}
	}

	private void SetSkipButtonActive( bool show )
	{
		GameObject toDisable = GameManager.Instance.m_userData.IsLeftyControls ? m_skipButton : m_skipButtonLeft;
		toDisable.SetActiveRecursively( false );
		SkipButton.SetActiveRecursively( show );
	}

	public void EnablePowerupButton( bool enable )
	{
		var uiButtons = PowerupButton.GetComponentsInChildren<UIActionBtn>( true );
		if( uiButtons.Length <= 0 )
		{
			return;
		}
		
		UIActionBtn actionBtn = uiButtons[0];

		actionBtn.controlIsEnabled = enable;

		// this is bad but I'm preddy sure it'll work
		if( StageStateMachine.Instance.Character )
		{
			Renderer hatRenderer = PowerupButton.transform.Find( "Icon" ).renderer;
			hatRenderer.material.color = enable ? Color.white : m_hatCooldownColour;
		}
	}

	private void HidePowerupButton()
	{
		PowerupButton.SetActiveRecursively( false );
	}

	// Returns a float between 0 and 1 used to scale text up and down based on its score.
	private float GetScoreScale( int score )
	{
		if( score < 0 )
		{
			score = -score;
		}

		float percentage = m_minimumScoreSize;
		if( score > m_scoreForMinSize && m_scoreForMaxSize > m_scoreForMinSize )
		{
			float scorePercentage = (float)(score - m_scoreForMinSize) / (float)(m_scoreForMaxSize - m_scoreForMinSize);
			percentage = m_minimumScoreSize + (m_maximumScoreSize - m_minimumScoreSize) * Mathf.Sqrt( scorePercentage );
		}

		return percentage;
	}
	
	public class ScoreEvent : ReplaySystem.MiscEvent
	{
		public string text;
		public int points;
		public int multiplier;
		
		public override void Write( ReplaySystem.Writer stream, int version )
		{
			base.Write( stream, version );
			
			stream.Write( text );
			stream.Write7BitEncodedInt( points );
			stream.Write7BitEncodedInt( multiplier );
		}
		
		public override void Read( ReplaySystem.Reader stream, int version )
		{
			base.Read( stream, version );
			
			text = stream.ReadString();
			points = stream.Read7BitEncodedInt();
			multiplier = stream.Read7BitEncodedInt();
		}
	}

	private void AddScoreSplashReplay( ScoreEvent scoreEvent )
	{
		AddScoreSplash( scoreEvent.text, scoreEvent.points, scoreEvent.multiplier );
	}

	// optional scoreMultiplier parameter; if passed, this score splash will be show differently.
	public void AddScoreSplash( string name, int score, int scoreMultiplier = 1, bool showInTutorial = false )
	{
		if (m_tutorial && !showInTutorial) return;
		
		if (!Replay.Playing)
		{
			// We're not playing back a replay, so register this a replay event for possible future playback
			ScoreEvent scoreEvent = new ScoreEvent();
			scoreEvent.text = name;
			scoreEvent.points = score;
			scoreEvent.multiplier = scoreMultiplier;
			ReplaySystem.activeReplay.RegisterEvent(gameObject, "AddScoreSplashReplay", scoreEvent);
		}
		
		// Get next element in pool.
		m_nextPoolID = ( m_nextPoolID + 1 ) % m_scorePoolSize;
		ScoreText score_text = m_scorePool[m_nextPoolID];

		// If it's still in use, get rid of its old data.
		if( score_text.renderer.enabled )
		{
			score_text.OnStop();
		}

		// Change the flavour text (the little skateboards over it).
		GameObject flavourText = score_text.FlavourText;
		flavourText.GetComponent<SpriteText>().Text = name.ToUpper();

		// Change the text itself.
		SpriteText text = score_text.GetComponent<SpriteText>();

		// Color of Scores
		if( Scores.Length > 1 )
		{
			ScoreColour botColour = Scores[0];
			ScoreColour topColour = Scores[Scores.Length - 1];

			foreach( ScoreColour c in Scores )
			{
				if( c.Score < topColour.Score && c.Score > score )
				{
					topColour = c;
				}
				if( c.Score > botColour.Score && c.Score < score )
				{
					botColour = c;
				}
			}

			float totalScoreRange = topColour.Score - botColour.Score;
			float currentScorePoint = score - botColour.Score;
			float percTop = currentScorePoint / totalScoreRange;
			// case where botColour and topColour have same Score
			if( totalScoreRange == 0 ) percTop = 0;
			Color bot = botColour.Colour;
			Color top = topColour.Colour;
			Color colour = new Color( 
				bot.r + ( top.r - bot.r ) * percTop, 
				bot.g + ( top.g - bot.g ) * percTop, 
				bot.b + ( top.b - bot.b ) * percTop,
				bot.a + ( top.a - bot.a ) * percTop
			);

			// change scorecolour
			text.SetColor( colour );
		}

		string scoreText = score > 0 ? "+" + score : score.ToString();
		if ( m_tutorial ) scoreText = string.Empty;
		text.Text = scoreText;
		score_text.transform.localScale = Vector3.one * GetScoreScale( score );
		score_text.dummyHackDBatch.transform.localScale = score_text.transform.localScale;
		score_text.OnStart();

		// enable renderers if multiplier
		if( scoreMultiplier > 1 )
		{
			foreach( Renderer rend in score_text.GetComponentsInChildren<Renderer>() )
			{
				rend.enabled = true;
			}
		}
	}

	public void AddStationaryScore( string name, int score, int scoreMultiplier = 1 )
	{
		// update text
		if (m_tutorial) return;
		
		SpriteText text = m_survivorScore.GetComponent<SpriteText>();
		ScoreText scoreText = m_survivorScore.GetComponent<ScoreText>();

		string multiplierStr = scoreMultiplier > 1 ? " x" + scoreMultiplier : string.Empty;
		text.Text = ( score > 0 ? "+" + score : score.ToString() ) + multiplierStr;

		// don't change flavour yet

		text.transform.localScale = Vector3.one * GetScoreScale( score );
		text.GetComponent<ScoreText>().dummyHackDBatch.transform.localScale = text.transform.localScale;
		scoreText.OnStart();
	}

	public void RemoveStationaryScore( string name )
	{
		if( m_survivorScore.active )
		{
			m_survivorScore.GetComponent<ScoreText>().SetLifetime( 1f );
		}
	}

	private void RemoveTimePenalty()
	{
		if( m_TimePenalty != null )
		{
			m_TimePenalty.SetActiveRecursively( false );
		}
		m_TimePenalty = null;
	}

	public void AddTimePenalty( float penalty )
	{
		CancelInvoke( "RemoveTimePenalty" );
		
		if( m_TimePenalty != null )
		{
			m_TimePenalty.SetActiveRecursively( false );
		}

		m_TimePenalty = m_timePenaltySplash;
		m_TimePenalty.SetActiveRecursively( true );
		m_TimePenalty.GetComponent<SpriteText>().Text = "+" + penalty + "s";
		m_TimePenalty.GetComponent<SpriteText>().RenderCamera = GetComponentInChildren<Camera>();
		m_raceTime += penalty;

		m_TimePenalty.animation.Play( m_TimePenalty.animation.clip.name );

		Invoke( "RemoveTimePenalty", m_TimePenalty.animation.clip.length );
	}

	void Update()
	{
		if( !m_isRunning ) return;

		// Update pretimer
		m_raceTime += TimeManager.TimeScale * Time.deltaTime;

		// convert time to string
		SetTime( m_raceTimeText, m_raceTime, true );

		// Update if beaten new best time.
		if( GameManager.Instance.CurrentShow == null )
		{
			UpdateTargetRoundTimes( false );
		}

		// if style points and there's the thing we're displaying them with
		if( GameManager.Instance.CurrentLevel.m_stylePoints != m_shownStylePoints && m_sylePointsText )
		{
			int current = GameManager.Instance.CurrentLevel.m_stylePoints;
			int shown = m_shownStylePoints;
			float time = Mathf.Min( Mathf.Abs( current - shown ) / 20f, 1f );
			NumberTicker.TickNumber( m_sylePointsText, shown, current, time, 0.0f );
			m_shownStylePoints = GameManager.Instance.CurrentLevel.m_stylePoints;
		}
	}


	private void SetTime( SpriteText display, float time, bool shouldRound )
	{
		if( time > float.Epsilon )
		{
			display.Text = TimeUtils.GetTimeString( time, shouldRound );
		}
		else
		{
			display.Text = "-:--:--";
		}
	}

	public void StopTimer()
	{
		m_isRunning = false;

		SetTime( m_raceTimeText, m_raceTime, false );
	}

	public void StartTimer()
	{
		m_isRunning = true;
	}
	
	bool IsIPad
	{
		get
		{
			#if UNITY_IPHONE
			return iPhoneSettings.generation == iPhoneGeneration.iPad1Gen ||
				iPhoneSettings.generation == iPhoneGeneration.iPad2Gen ||
				iPhoneSettings.generation == iPhoneGeneration.iPad3Gen ||
				iPhoneSettings.generation == iPhoneGeneration.iPhone5;
			#else
			return true;
			#endif
		}
	}
}
