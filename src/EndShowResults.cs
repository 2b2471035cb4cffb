/*
 * Runs the end-of-show results screen: OnStart records the round time, ranks the player, sets
 * title, prize, grade change and achievements, sends two analytics events and saves. The
 * contestant list is filled once by PopulateContestants, either at start or later from Update once
 * the current show stops waiting for Game Center. Buttons schedule private handlers with Invoke
 * after the HandleButtonPress delay, and EnableContinue unlocks Continue one second after start.
 * Continue leads through _Continue to End, which pays the soft and hard rewards, saves, then shows
 * a grade popup or goes to the main menu, possibly after a rating prompt.
 */
using UnityEngine;
using System.Collections.Generic;


public class EndShowResults : ResultsBase 
{
    public SpriteText		m_ShowName;
    public UIScrollList		m_ScrollList;
    public GameObject		m_ContestantPrefab;
	public GameObject		m_ShowMedal;
	public SpriteText 		m_ShowTime;
	public GameObject 		m_GradeIcon;
	public SpriteText 		m_ShowPrice;
	public GameObject		m_RetryButtonRoot;
	public GameObject		m_RetryText;
	
	[SerializeField] private ShowInfo.Grades	m_Grades;
	
	public AnimationClip 	m_SharePlatformWithSkipAnim;
	public AnimationClip 	m_SharePlatformWithoutSkipAnim;
	
	/// <summary>
	/// Set by PopulateContestants so that Update fills the list only once.
	/// </summary>
	private bool m_populated;
	
	public GameObject 		m_LeaderboardObject;
	public AnimationClip 	m_LeaderboardIntro;
	public AnimationClip 	m_LeaderboardPress;
	
	[SerializeField] private GameObject m_LoadingCircle;
	

	private bool	m_feelgood;
	
	/// <summary>
	/// Soft currency prize for the player's position, paid in End.
	/// </summary>
	private int 	scGradeReward = 0;
	/// <summary>
	/// Hard currency paid in End for a grade rise; stays 0 when the grade is unchanged or
	/// m_GradeIcon is null.
	/// </summary>
	private int 	hcGradeReward = 0;
	private int 	currency;
	/// <summary>
	/// Popup name for a grade rise, e.g. "GradeA"; null means End goes straight to the main menu.
	/// </summary>
	private string	m_gradePopup = null;
	
	private bool	m_showingLeaderboards;
	private bool	m_retry;
	private bool	m_CanContinue;
	private bool	hasCollectedPrize = false;
	
	/// <summary>
	/// Set when a rating prompt interrupts the way to the main menu, so HandleAppRated goes there
	/// instead of restarting.
	/// </summary>
	private bool 	goToMainMainMenu = false;
	
	
	/// <summary>
	/// Gives the ordinal suffix; 11 to 13 in the last two digits are tested first so that 12 gives
	/// "12th" and 112 gives "112th", while 22 gives "22nd" and 101 gives "101st".
	/// </summary>
	private string GetPosString( int pos )
    {
        if( (pos % 100) >= 11 && (pos % 100) <= 13 ) return pos + "th";
        if( (pos % 10) == 1 ) return pos + "st";
        else if( (pos % 10) == 2 ) return pos + "nd";
        else if( (pos % 10) == 3 ) return pos + "rd";
                
        return pos + "th";
    }
	
	
	protected override void OnStart()
	{
		// Set camera scene/screen camera
		UIManager.instance.ReplaceCamera( 0, GetComponentInChildren<Camera>() );
		
		GameManager gm = GameManager.Instance;
		
		m_RetryText.GetComponent<SpriteText>().Text = gm.m_RetryARoundPrice[ 2 ].ToString();

		ShowData show = gm.CurrentShow;
		LevelData level = gm.CurrentLevel;
		
        // Read before UpdateRoundTime changes it, so the old best can be compared with the new one
        // for the social dialogue and the personal-best analytics.
        float bestTime = show.BestShowTime;
        show.UpdateRoundTime( level.m_type, level.m_lastTime, StageStateMachine.Instance.m_showRoundSuccess, gm.CurrentCharacter, gm.GetComponent<ItemDataBank>().CurrentHat );

        // The social dialogue is queued only if this run lowered the best show time, m_timePlayed
        // is over 15 * 60 and the user has not yet been social.
        bool getsocial = ( show.BestShowTime < bestTime && gm.m_userData.m_timePlayed > 15 * 60 && !gm.m_userData.m_HasBeenSocial );
		
		m_ShowName.Text = Language.Get( show.m_textId );
		m_ShowTime.Text = show.LastTotalTime == 0.0f ? TimeUtils.NoTimeString : TimeUtils.GetTimeString( show.LastTotalTime );
		
		// m_feelgood is filled through the ref argument and controls which share animation is
		// used, whether the retry button shows, the achievements and the grade rise.
		int position = show.GetPlayerRankForRound( level.m_lastTime, ERoundType.WipeoutZone, ref m_feelgood );
		
		DisplayShareScorePanel( m_feelgood ? m_SharePlatformWithoutSkipAnim : m_SharePlatformWithSkipAnim );
		
		m_RetryButtonRoot.SetActiveRecursively( !m_feelgood );

		if( m_feelgood )
		{
			AchievementManager.Instance.UpdateProgress( "wipeout_king", 1 );
			
			if( show.m_lastPosition > 1 )
			{
				AchievementManager.Instance.UpdateProgress( "lucky", 1 );
			}

			if( LevelScores.Instance.DiveFinish )
			{
				AchievementManager.Instance.UpdateProgress( "dive_finish", 1 );
			}
		}
		if( show.id == "show5" || show.id == "show6" )
		{
			if( gm.IsShowFinished( "show5" ) && gm.IsShowFinished( "show6" ) )
			{
				AchievementManager.Instance.UpdateProgress( "outer_space", 1 );
			}
		}
		
		// Any position after first hides the medal and uses the lost banner.
		if( position > 1 )
		{
			m_ShowMedal.active = false;
	
			SetTitle( Language.Get( "BANNER_SHOW_FINAL_LOST" ) );
		}
		else
		{
			SetTitle( Language.Get( "BANNER_SHOW_WIN" ) );
		}
		
		// While the show still waits for Game Center, the list is left empty and Update fills it
		// later.
		if( !gm.CurrentShow.m_waitingForGameCenter )
		{
        	PopulateContestants();
		}
		Invoke("EnableContinue", 1.0f);
		
		m_ShowPrice.Text = show.Prize( position ).ToString();
		
		int sp = gm.CurrentLevel.m_stylePoints;

		if( StylePointsText ) StylePointsText.Text = Number.FormatThousand( sp.ToString() );
		
		if( StylePointsMultiplierText ) 
		{
			StylePointsMultiplierText.Text = GameManager.Instance.ScoreMultiplier.ToString();
		}
		
		StylePointsMultiplierBonus.enabled =  GameManager.Instance.ScoreMultiplier > 1.0f;
		StylePointsMultiplierX.enabled = !StylePointsMultiplierBonus.enabled;
		
		// Cast truncates; e.g. 1500 style points with exchange 0.1 and multiplier 2 give 300,
		// awarded once the enter animation ends.
		currency = (int)( sp * gm.StylePointsExchange * GameManager.Instance.ScoreMultiplier );
		scGradeReward = show.Prize( position );
		m_ShowPrice.Text = Number.FormatThousand(  scGradeReward.ToString() );
		
		ShowData.Grade oldGrade = show.m_currentShowGrade;
		if(m_feelgood)
		{
			// The grade only moves to the win grade when m_feelgood is set; otherwise old and new
			// grade are equal and no reward follows.
			show.m_currentShowGrade = show.m_winThisShowGrade;
		}
		
		ShowData.Grade newGrade = show.m_currentShowGrade;
		
		if( m_GradeIcon != null )
		{
			m_GradeIcon.renderer.material = m_Grades.GetMaterial( oldGrade );
			
			if( oldGrade != newGrade )
			{
				m_gradePopup = "Grade" + newGrade.ToString();
				
				// The reward is the difference of the enum values; e.g. values 1 to 3 give 2, and
				// reaching A adds one more.
				hcGradeReward = (int)newGrade - (int)oldGrade;
				
				if( newGrade == ShowData.Grade.A )
				{
					hcGradeReward++; // extra one for A
				}
			}
		}

		if( getsocial )
		{
			// Set dialogue
			m_Dialogues.Add( "Social" );
		}

		// Counts finished shows among the first four and sets the progress, so it may be called
		// after any show.
		CheckForCompletionAchieveemnt();
		
		m_LeaderboardObject.SetActiveRecursively(false);
		
		// analytics
		
		show.m_timesPlayed++;
			
		
		// Event data is a flat list of alternating key and value strings.
		List<string> analytics = new List<string>();
		analytics.Add( "ShowId" );
		analytics.Add( GameManager.Instance.CurrentShow.id );
		
		analytics.Add( "ContestantId" );
		analytics.Add( GameManager.Instance.CurrentCharacter.id );
		
		analytics.Add( "IsPersonnalBest" );
		// A personal best needs an earlier recorded time, so a first play never counts.
		analytics.Add( (bestTime > 0 && show.LastTotalTime < bestTime).ToString() );
		
		analytics.Add( "ShowPosition" );
		analytics.Add( position.ToString() );
		
		analytics.Add( "TimesPlayed" );
		// The play count was incremented above, so it includes this run, and it is capped at 50.
		analytics.Add( Mathf.Min( 50, show.m_timesPlayed ).ToString() );
		
		analytics.Add( "ShowTime" );
		int showTime = (int)show.m_lastShowTime;
		// Rounds down to a multiple of 5 and caps at 500; e.g. 123.7 becomes 120, written as
		// "_120", and 47 becomes "_045".
		showTime = Mathf.Min( showTime - (showTime % 5), 500 );
		analytics.Add( showTime.ToString( "_000" ) );
		
		analytics.Add( "Class" );
		analytics.Add( show.m_currentShowGrade.ToString() );
		
		AnalyticsUtils.AddDeviceInfo( analytics );
		
		ApplicationEventManager.Instance.DispatchEvent( new AppEvent( AppEvent.Type.PAS_Specific_Finished, analytics ) );
		
		// The second event repeats only the first four pairs plus device info.
		analytics = new List<string>();
		analytics.Add( "ShowId" );
		analytics.Add( GameManager.Instance.CurrentShow.id );
		
		analytics.Add( "ContestantId" );
		analytics.Add( GameManager.Instance.CurrentCharacter.id );
		
		analytics.Add( "IsPersonnalBest" );
		analytics.Add( (bestTime > 0 && show.LastTotalTime < bestTime).ToString() );
		
		analytics.Add( "ShowPosition" );
		analytics.Add( position.ToString() );
		
		AnalyticsUtils.AddDeviceInfo( analytics );
		
		ApplicationEventManager.Instance.DispatchEvent( new AppEvent( AppEvent.Type.PAS_Finished, analytics ) );
		
		
		
		// End
		gm.SaveGame();
	}
	
	
	/// <summary>
	/// Awards the style-point currency once the enter animation is done, so the ticker runs where it
	/// can be seen.
	/// </summary>
	protected override void OnEnterAnimationFinished()
	{
		base.OnEnterAnimationFinished();
		
		// Add in points
		UpdateScore( currency );
	}
	
	
	protected override void StopAnim()
	{
		// Cuts the three currency tickers short so their labels jump to their target values.
		NumberTicker.StopTicker( TotalSoftCurrencyText );
		NumberTicker.StopTicker( TotalHardCurrencyText );
		NumberTicker.StopTicker( SoftCurrencyText );
	}
	
	
	/// <summary>
	/// Expects at least one generated contestant, since list[0] is read; Update and OnStart both
	/// call it, and m_populated stops a second fill.
	/// </summary>
	public void PopulateContestants()
	{
		m_populated = true;
		
		GameManager gm = GameManager.Instance;
		ShowData 	show = gm.CurrentShow;
        LevelData 	level = gm.CurrentLevel;
		
		
        ContestantShowData[] list = show.GeneratedContestants;
		
		
        bool gameisfinished = ( level.m_lastTime > 0.0f );
		
        // An unfinished run gets a huge time so the player row lands after every contestant.
        float playertime = ( gameisfinished ? level.m_lastTime : 1000000000000.0f );
		
		
		int pts = 0;
		
		bool placedplayer = false;
		
		// if player has beaten the first contestant
		if( playertime < list[ 0 ].RoundTime( level.m_type ) && gameisfinished )
		{
			ShowInfo.AddPlayerInfo( m_ScrollList, m_ContestantPrefab, 2, playertime, false, false, false );
			pts++;
			
			placedplayer = true;
		}
		
		for (int i = 0; i < list.Length; i++)
		{
			// Rows at or past the cutoff count are marked cut, except in WipeoutZone; in Knockout
			// a cut row shows a time of 0.
			bool cut = ( pts >= gm.GetContestantCutoff( level.m_type ) && level.m_type != ERoundType.WipeoutZone );
            bool knockedout = ( level.m_type == ERoundType.Knockout && cut );

            ShowInfo.AddContestantInfo( m_ScrollList, m_ContestantPrefab, (pts % 2), new ShowInfo.ContestantInfoData( list[i], (knockedout?0.0f:list[i].RoundTime( level.m_type )), cut, false ), false );
            pts++;

            if( !placedplayer )
            {
                // The player goes after contestant i when the next contestant is slower or this
                // was the last contestant, so an unplaced player always ends up in the list.
                if( i + 1 == list.Length || playertime < list[ i + 1 ].RoundTime( level.m_type ) )
                {			
					cut = ( pts >= gm.GetContestantCutoff( level.m_type ) && level.m_type != ERoundType.WipeoutZone );
                    knockedout = ( level.m_type == ERoundType.Knockout && cut );
                    ShowInfo.AddPlayerInfo( m_ScrollList, m_ContestantPrefab, 2, (gameisfinished && !knockedout)? playertime:0.0f, cut, false, false );
					pts++;

					placedplayer = true;
                }
            }
        }
		
		// Jumps the list towards its end, then scrolls back to the first row over 2 seconds.
		m_ScrollList.ScrollListTo( 0.8f );
		m_ScrollList.ScrollToItem( 0, 2.0f );
		
		m_LoadingCircle.SetActiveRecursively(false);
	}
	
	
    public void Update()
    {
		// Polls each frame until Game Center data is ready, then fills the list.
		if( !m_populated && !GameManager.Instance.CurrentShow.m_waitingForGameCenter )
		{
        	PopulateContestants();
		}
    }
	
	/// <summary>
	/// Without a network it shows "NoNet"; without an authenticated Game Center player it shows
	/// "GCLoginFail"; a second press while a call is pending is ignored.
	/// </summary>
	public void Leaderboards()
	{
		if( Application.internetReachability == NetworkReachability.NotReachable )
		{
			DialogueManager.DisplayPopup( "NoNet" );
		}
		else if( GameCenterBinding.isGameCenterAvailable() && GameCenterBinding.isPlayerAuthenticated() )
		{
			if( !m_showingLeaderboards && !IsInvoking( "_HandleLeaderboards" ) )
			{
				if( m_LeaderboardObject != null )
				{
					m_LeaderboardObject.animation.clip = m_LeaderboardPress;
				}
				Invoke( "_HandleLeaderboards", HandleButtonPress() );
			}
		}
		else
		{
			DialogueManager.DisplayPopup( "GCLoginFail" );
		}
	}
	
	public void Retry()
	{
		if( !m_retry )
		{
			// cancel any pending call of _retry before scheduling a new one
			CancelInvoke( "_retry" );
			Invoke( "_retry", HandleButtonPress() );
		}
	}

	/// <summary>
	/// If popups are pending, m_retry makes handlePopupClosed come back here after each one closes,
	/// until none are left and the show restarts.
	/// </summary>
	private void _retry()
	{
		if( DisplayPopups( handlePopupClosed ) ) 
		{
			m_retry = true;
		}
		else
		{
			ResultsState.Restart();
		}
	}
	
	/// <summary>
	/// Shared by retry and continue; m_retry decides which path resumes after the popup.
	/// </summary>
	private void handlePopupClosed( bool result )
	{
		MessageDismissed( result );
		
		if( m_retry ) _retry();
		else Continue();
	}
	
	public void RetryRound()
	{
		// m_CanContinue and the disabled UI block further presses until the purchase flow ends.
		if( m_CanContinue )
		{
			UIManager.instance.enabled = false;
			m_CanContinue = false;
			Invoke( "_retryRound", HandleButtonPress() );
		}
	}

	private void _retryRound()
	{
		GameManager gm = GameManager.Instance;
		int cost = gm.m_RetryARoundPrice[ 2 ];
		
		// With too little soft currency the currency label flashes 4 times at 0.2 and the buttons
		// are unlocked again.
		if( gm.SoftCurrency.m_value >= cost )
		{
			DialogueManager.DisplayPopup( "ConfirmRetryRound", _confirmRetryRound );
		}
		else
		{
			m_softCurrencyObject.GetComponentInChildren<FlashRenderer>().StartFlashing( 4, 0.2f );
			UIManager.instance.enabled = true;
			m_CanContinue = true;
		}
	}

	private void _confirmRetryRound( bool val )
	{
		UIManager.instance.enabled = true;
		if( val )
		{
			GameManager gm = GameManager.Instance;
			
			int cost = gm.m_RetryARoundPrice[ 2 ];
			// The cost is charged only after the player confirms.
			gm.IncrementSoftCurrency( -cost );
			
			// if there's a pending call of _Continue ( from  window cancel ) let's cancel it, to avoid some mismatch
			CancelInvoke();
			ResultsState.GoToRoundResults( 1.0f );
		}
		else
		{
			m_CanContinue = true;
		}
	}
	
	
	private void _HandleLeaderboards()
	{
	}
	
	public void Continue()
	{
		// hasCollectedPrize keeps End from paying out twice.
		if( m_CanContinue && !ButtonsLocked() && !hasCollectedPrize )
		{
			UIManager.instance.enabled = false;
			Invoke( "_Continue", HandleButtonPress() );
		}
	}

	private void _Continue()
	{
		// When popups are shown, handlePopupClosed later calls Continue again, which re-runs these
		// checks.
		if( !DisplayPopups( handlePopupClosed ) )
		{
			if( m_CanContinue && !ButtonsLocked() )
			{
				End( false );
			}
		}
	}
	
	public void HandleAppRated()
	{
		// Also reached from Replay, where the flag is false, so a rating there leads to a restart.
		if( goToMainMainMenu ) ResultsState.GoToMainMenu();
		else ResultsState.Restart();
	}

	public void Replay()
	{
		// PromptRate returning true means a prompt is shown and HandleAppRated will finish the
		// flow.
		if( !ButtonsLocked() && !Social.Instance.PromptRate( m_feelgood, HandleAppRated ) )
		{
			ResultsState.Restart();
		}
	}
	
	private void EnableContinue()
	{
		m_CanContinue = true;
	}
	
	
	// Sharing
	protected override string GetSocialString( SocialNetwork network )
	{
		GameManager gm = GameManager.Instance;
		
		ShowData show = gm.CurrentShow;
		
		string showName = Language.Get( show.NameLoc );
		string totalTime = TimeUtils.GetTimeString( show.LastTotalTime );
		return SocialSettings.Instance.GetMessage( network, true, showName, totalTime, string.Empty );
	}
	
	
	private void CheckForCompletionAchieveemnt()
	{
		List<ShowData>	shows = GameManager.Instance.ShowDataList;
		int				stop = Mathf.Min( 4, shows.Count );
		int				finished = 0;
		
		for( int i = 0; i < stop; i++ )
		{
			if( shows[i].HasFinished ) finished++;
		}
		
		AchievementManager.Instance.SetProgress( "thats_a_wrap", finished );
	}
	
	
	
	/// <summary>
	/// val is not used.
	/// </summary>
	private void End( bool val )
	{
		UIManager.instance.enabled = false;
		GameManager gm = GameManager.Instance;
		
		hasCollectedPrize = true;
		
		// Zero delay so the tickers below and the grade popup or menu change start at once.
		scoreTickerDelay = 0.0f;
		
		gm.IncrementSoftCurrency( scGradeReward );
		
		UpdateScore( 0, m_ShowPrice, scGradeReward );
		
		if( TotalHardCurrencyText )
		{
			// Ticks from the current hard currency to the rewarded amount before the increment,
			// since the start value is read from the not yet updated total.
			NumberTicker.TickNumber( TotalHardCurrencyText, (int)gm.HardCurrency.m_value, (int)gm.HardCurrency.m_value + hcGradeReward, 2.0f, scoreTickerDelay );
		}

		gm.IncrementHardCurrency( hcGradeReward );
		gm.SaveGame();
		
		if( m_gradePopup != null ) // if they got a grade bonus
		{
 	 		DialogueManager.DisplayPopup( m_gradePopup, handleGradePopupClosed, scoreTickerDelay );
		}
		else
		{
			Invoke( "_goToMainMenu", scoreTickerDelay );
		}
	}
	
	
    private void handleGradePopupClosed( bool result )
    {
		_goToMainMenu();
	}
	
	private void _goToMainMenu()
	{
		// If a rating prompt shows, the flag sends HandleAppRated to the main menu instead of a
		// restart.
		if( !Social.Instance.PromptRate( m_feelgood, HandleAppRated ) )
		{
			ResultsState.GoToMainMenu();
		}
		else goToMainMainMenu = true;
	}

	
	public override void ExitScreen()
	{
		base.ExitScreen();
		
		// Releases contestant portraits loaded for the list.
		ShowInfo.UnloadPortraits();
	}


    private void OnApplicationFocus( bool _focus )
    {
		if( _focus ) OnResumedApplication();
    }


    private void OnApplicationPause( bool _pause )
    {
		if( !_pause ) OnResumedApplication();
    }


    /// <summary>
    /// Clears the leaderboard flag when the app comes back, so the leaderboard button works again
    /// after returning from outside the app.
    /// </summary>
    private void OnResumedApplication()
    {
		m_showingLeaderboards = false;
    }
}
