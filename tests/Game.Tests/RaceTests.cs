using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

// A round from the start: the menu's choice loads scene game, the course is built from its XML and
// the contestant is raced with the arrow keys, as a player on a keyboard does.
public partial class RaceTests : GameTest
{
    internal static void Press(string button, float wait = 1.5f)
    {
        Assert.True(Engine.PressButton(button), "no button " + button);
        Wait(wait);
    }

    /// Presses the key while another is held all along (LeftShift): the contestant keeps its pace
    /// only while a key is held (or a finger is on the screen) and skids to a stop otherwise.
    internal static void Key(KeyCode key, int times = 1)
    {
        Input.HoldKey(KeyCode.LeftShift, true);
        Engine.Frame();
        for (int i = 0; i < times; i++)
        {
            Input.QueueKey(key);
            Engine.RunFrames(2);
        }
    }

    /// Runs frames until the condition holds (at most the given seconds).
    internal static void WaitFor(Func<bool> condition, float seconds = 20f)
    {
        for (int i = 0; i < seconds * 50 && !condition(); i++)
        {
            Engine.Frame();
        }
        Assert.True(condition(), "waited " + seconds + " s");
    }

    internal static StageStateMachine Stage
    {
        get { return StageStateMachine.Instance; }
    }

    internal static bool In<T>() where T : StageState
    {
        return Stage != null && Stage.GetComponent<T>() != null;
    }

    internal static GameManager Game
    {
        get { return GameManager.Instance; }
    }

    internal static Vector3 Contestant
    {
        get { return Stage.Character.GetComponent<PlatformCharacter>().coreControlPoint.position; }
    }

    /// The text of the active label whose path ends with the one given.
    internal static string Text(string path)
    {
        return Object.FindObjectsOfType(typeof(SpriteText)).Cast<SpriteText>().First(t => t.gameObject.active && Path(t.transform).EndsWith("/" + path)).Text;
    }

    static string Path(Transform t)
    {
        return t == null ? string.Empty : Path(t.parent) + "/" + t.name;
    }

    internal static bool Shown(string name)
    {
        GameObject go = GameObject.Find(name);
        return go != null && go.active;
    }

    /// Main menu, Play A Round (the tutorial offer declined), the first show's round, a character
    /// (and what else is chosen on its page).
    internal static void ToRound(string roundButton, Action onCharacterPage = null)
    {
        Engine.Start("Splash");
        Wait(7f);
        Press("PlayARoundButton");
        Press("NoButton");
        Press("YesButton");
        Press("Slot1/TV/HitBox");
        Press(roundButton);
        Press("PlayButton", 3f);
        Press("YesButton", 2.5f);
        if (onCharacterPage != null)
        {
            onCharacterPage();
        }
        Press("PlayButton", 0f);
    }

    /// Races on over the course as a player who keeps going does, until the condition holds: a
    /// wipe-out's screen and its obstacle (where offered) skipped, the stuck popup answered, the
    /// keys that step the contestant up to a run also getting a ragdoll up.
    internal static void RaceOn(Func<bool> until)
    {
        for (int i = 0; i < 100 && !until(); i++)
        {
            if (Shown("WipeoutScreen(Clone)"))
            {
                Press("SkipHammer", 2f);
                Engine.PressButton("SkipButton");
            }
            else if (DialogueManager.PopupOpen())
            {
                Press("YesButton", 0.5f);
            }
            Key(KeyCode.RightArrow, 3);
            Wait(0.5f);
        }
        Assert.True(until(), "raced on");
    }

    internal static void ToRacing()
    {
        WaitFor(() => In<StageStateRacing>());
        Engine.RunFrames(2);
    }

    [Fact]
    public void TheChosenLevelsCourseIsBuiltInOrderAndTheRoundStartsOnceItIsLoaded()
    {
        ToRound("QualifierButton");
        WaitFor(() => Application.loadedLevelName == "game");
        CourseDescriptor course = (CourseDescriptor)Object.FindObjectOfType(typeof(CourseDescriptor));
        Assert.False(course.m_isCourseLoaded);
        Assert.True(Stage == null);

        WaitFor(() => Stage != null);
        Assert.True(course.m_isCourseLoaded);
        Assert.Equal(ECourseType.Qualifier, course.CourseType);
        Transform[] parts = { course.StartObstacle.transform, course.Obstacles[0].transform, course.Obstacles[1].transform, course.EndObstacle.transform };
        Assert.Equal(new[] { "StartObstacle(Clone)", "0) Bridge(Clone)", "1) Bridge(Clone)", "EndObstacle(Clone)" }, parts.Select(p => p.name));
        Assert.Equal(new[] { -10f, -6f, 3.5f, 13f }, parts.Select(p => p.position.x));
        Assert.Equal(2, course.transform.Find("Transitions").childCount);

        // The round begins: the contestant stands on the start platform.
        Assert.True(In<StageStateIntro>());
        WaitFor(() => Stage.Character != null);
        Assert.Equal(new Vector3(-8f, 0.75f, 0f), Contestant);
    }

    [Fact]
    public void ARoundRunsFromItsIntroToTheResultsWhichAwardCoinsAndSaveTheTimeAndStars()
    {
        ToRound("QualifierButton");
        WaitFor(() => Shown("Countdown(Clone)"));
        Assert.Equal("LEVEL_QUALIFIER", Text("Intro/LevelName"));
        Assert.Equal("GUI_INGAME_YOURBEST " + TimeUtils.NoTimeString, Text("Intro/PlayerDetails/Label"));
        Assert.False(Shown("HUD(Clone)/LeftTimeSplash"));
        ToRacing();
        Assert.Null(GameObject.Find("Countdown(Clone)"));
        Wait(1f);
        Assert.Equal("0:01:04", Text("LeftTimeSplash/RaceTime"));
        Key(KeyCode.RightArrow, 3);
        Assert.Equal(PlayerBehaviour.eRun, Stage.Character.GetComponent<PlayerController>().CurrentState);

        // Past the end trigger: the outro, with the finish's fireworks and their sound, then the
        // results with the time and the three trophies.
        Assert.False(Shown("RoundObstacles/EndObstacle(Clone)/Finish/Fireworks"));
        WaitFor(() => In<StageStateOutro>());
        Assert.True(GameObject.Find("RoundObstacles/EndObstacle(Clone)/Finish/Fireworks").audio.isPlaying);
        string time = TimeUtils.GetTimeString(Stage.HUD.GetComponent<MainHUD>().RaceTime);
        Assert.Equal(Game.CurrentLevel.m_lastTime, Stage.HUD.GetComponent<MainHUD>().RaceTime);
        WaitFor(() => Shown("SkipIntro(Clone)/Outro"));
        Wait(0.1f);
        Assert.Equal("GUI_INGAME_YOURTIME " + time, Text("Outro/PlayerDetails/Time"));
        Assert.True(GameObject.Find("SkipIntro(Clone)/Outro/PlayerDetails/IsBest").renderer.enabled);
        WaitFor(() => Shown("RoundResults(Clone)"));
        Wait(4f);
        Assert.Equal(time, Text("RoundResults(Clone)/Time"));
        Assert.Equal(time, Text("RoundResults(Clone)/BestTime"));
        Assert.Equal(3, Game.CurrentLevel.m_numStars);
        Assert.Equal("1,721", Text("StylePoints/Points"));
        Assert.Equal(400f + 250 + 1000, Game.SoftCurrency.m_value);
        // Once the trophies have been shown, the style points' coins.
        Wait(3f);
        Assert.Equal(1650f + 172, Game.SoftCurrency.m_value);
        // Saved as they are credited, so a quit right after keeps them.
        Assert.Equal(1650f + 172, PlayerPrefs.GetFloat("SoftCurrency.value"));

        // Continue asks once for a rating and goes back to the main menu.
        Press("ContinueButton");
        Assert.Equal("RATE_MESSAGE", Text("Message"));
        Press("NoButton", 3f);
        Assert.Equal("MainMenu", Application.loadedLevelName);

        Restart();
        Engine.Start("Splash");
        Wait(7f);
        Assert.Equal(time, TimeUtils.GetTimeString(Game.FindLevelData("Qualifier").BestTime));
        Assert.Equal(3, Game.FindLevelData("Qualifier").m_numStars);
    }

    [Fact]
    public void AContestantWhoFallsBelowTheCourseWipesOutAndAfterTheReplayRacesOnAndASkipCostsTime()
    {
        ToRound("WipeoutButton");
        ToRacing();
        Key(KeyCode.RightArrow, 2);

        // The second obstacle has a gap the contestant runs into; falling into it, its slide
        // volume throws the contestant into the air, a ragdoll.
        PlayerController controller = Stage.Character.GetComponent<PlayerController>();
        WaitFor(() => controller.CurrentState == PlayerBehaviour.eFalling);
        WaitFor(() => controller.CurrentState == PlayerBehaviour.eAirborne, 1f);
        Assert.True(Contestant.y < 0.75f && Contestant.x > -6.5f);
        Assert.True(RagdollBlend.activePlayer.mRagdoll);
        WaitFor(() => Shown("WipeoutScreen(Clone)"));
        Assert.Equal(1, Stage.m_numWipedout);
        Assert.True(Contestant.y < -4f);
        WaitFor(() => Shown("ReplayHUD(Clone)"));
        Assert.Equal(0.5f, Time.timeScale);

        // After the replay the contestant is back at the start of the obstacle, offered a skip.
        ToRacing();
        Assert.Equal(new Vector3(-8f, 0.75f, 0f), Contestant);
        Assert.False(Shown("ReplayHUD(Clone)"));
        Assert.True(Stage.HUD.transform.Find("SkipButton").gameObject.active);
        float time = Stage.HUD.GetComponent<MainHUD>().RaceTime;
        Press("SkipButton", 0.1f);
        Assert.Equal(time + 5f + 0.1f, Stage.HUD.GetComponent<MainHUD>().RaceTime, 2);
        // The penalty's splash shows for its clip.
        Assert.Equal("+5s", Text("HUD(Clone)/TimePenalty"));
        Wait(1f);
        Assert.False(Shown("HUD(Clone)/TimePenalty"));
        // The skip puts the contestant at the start of the next obstacle.
        Assert.Equal(1.5f, Contestant.x);

        RaceOn(() => In<StageStateOutro>());
        Assert.True(Game.CurrentLevel.m_lastTime > 5f);
    }

    [Fact]
    public void PauseStopsTheGameContinueResumesRestartReloadsAndQuitGoesToTheMainMenu()
    {
        ToRound("QualifierButton");
        ToRacing();
        Key(KeyCode.RightArrow);
        Press("Pause", 0.5f);
        Assert.Equal(0f, Time.timeScale);
        float x = Contestant.x;
        Wait(1f);
        Assert.Equal(x, Contestant.x);

        Press("MusicToggle", 0.2f);
        Press("SFXToggle", 0.2f);
        Assert.False(Game.m_userData.m_Music);
        Assert.False(Game.m_userData.m_SFX);
        Assert.Equal(0f, LevelSoundManager.Instance.transform.Find("Music").audio.volume);
        Press("ContinueButton", 0.5f);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(0f, AudioListener.volume);
        Assert.True(Contestant.x > x);

        Press("Pause", 0.5f);
        Press("RestartButton", 1f);
        Assert.Equal(2, Engine.LevelRequests.Count(l => l == "game"));
        Assert.True(In<StageStateIntro>());
        ToRacing();

        Press("Pause", 0.5f);
        Press("QuitButton", 0.5f);
        Assert.Equal("CONFIRM_QUIT_MESSAGE", Text("Message"));
        Press("YesButton", 2f);
        Assert.Equal("MainMenu", Application.loadedLevelName);
        Assert.Equal(1f, Time.timeScale);
    }

    /// Main menu, Play A Show (the tutorial offer declined), the first show, its first character.
    static void ToShow()
    {
        Engine.Start("Splash");
        Wait(7f);
        Press("PlayAShowButton");
        Press("NoButton");
        Press("YesButton");
        Press("Slot1/TV/HitBox");
        Press("PlayButton");
        Press("YesButton", 2.5f);
        Press("PlayButton", 0.5f);
    }

    /// The round's results after a finish in a show (the results list the contestants one by one).
    /// Knocked down on the way (the knockout's obstacles), a key gets the resting contestant up.
    static void FinishShowRound(int rightKeys)
    {
        ToRacing();
        Key(KeyCode.RightArrow, rightKeys);
        for (int i = 0; i < 30 && !Shown("ShowRoundResults(Clone)"); i++)
        {
            Wait(1f);
            if (RagdollBlend.activePlayer != null && RagdollBlend.activePlayer.mRagdoll)
            {
                Key(KeyCode.RightArrow);
            }
        }
        Assert.True(Shown("ShowRoundResults(Clone)"));
        Wait(5f);
    }

    [Fact]
    public void AShowGoesThroughItsThreeRoundsRankingThePlayerAmongTheContestantsThenPaysItsPrize()
    {
        ToShow();

        // Walked, the qualifier is too slow: out, with a retry for coins.
        FinishShowRound(1);
        Assert.Equal("UI_RESULT_FAILED", Text("ShowRoundResults(Clone)/Title"));
        Assert.Equal(12, Object.FindObjectsOfType(typeof(ContestantPanel)).Length);
        Assert.False(Shown("ShowRoundResults(Clone)/ContinueButton"));
        float coins = Game.SoftCurrency.m_value;
        Press("RetryButton");
        Assert.Equal("CONFIRM_RETRY_ROUND_MESSAGE", Text("Message"));
        Press("YesButton");
        Assert.Equal(coins - 1, Game.SoftCurrency.m_value);
        Press("ContinueButton", 1f);

        // Run, it qualifies, and so does the knockout.
        FinishShowRound(3);
        Assert.Equal("Qualifier", Game.CurrentLevel.m_name);
        float showTime = Game.CurrentLevel.m_lastTime;
        Assert.Equal("UI_RESULT_WIN_QUALIFIER", Text("ShowRoundResults(Clone)/Title"));
        // Between rounds the hat panel slides in, a hat is bought there, and the panel slides out.
        Animation results = GameObject.Find("ShowRoundResults(Clone)").animation;
        Press("HatPanelButton", 0.3f);
        Assert.True(results.IsPlaying("HatPanelEnter"));
        Wait(1.5f);
        Assert.True(UIScrollList.Drag("HatList", 2));
        Wait(0.5f);
        Assert.Equal("HAT_IMPACTBOOST", Text("ShowRoundResults(Clone)/HatName"));
        coins = Game.SoftCurrency.m_value;
        Press("HatBuySC");
        Assert.Equal(coins - 100, Game.SoftCurrency.m_value);
        Assert.Equal(1f, ItemDataBank.Instance.GetHat("ImpactBoostHat").Count);
        Press("HatPanelButton", 0.3f);
        Assert.True(results.IsPlaying("HatPanelExit"));
        Wait(1f);
        Press("ContinueButton", 1f);
        FinishShowRound(3);
        Assert.Equal("Knockout", Game.CurrentLevel.m_name);
        showTime += Game.CurrentLevel.m_lastTime;
        Assert.Equal("UI_RESULT_WIN_ELIMINATOR", Text("ShowRoundResults(Clone)/Title"));
        Press("ContinueButton", 1f);

        // The final: a wipe-out skipped, the obstacle skipped, the finish, the show won.
        ToRacing();
        Assert.Equal("WipeoutZone", Game.CurrentLevel.m_name);
        coins = Game.SoftCurrency.m_value;
        Key(KeyCode.RightArrow, 2);
        WaitFor(() => Shown("WipeoutScreen(Clone)"));
        Press("SkipHammer", 2f);
        Press("SkipButton", 0.5f);
        RaceOn(() => In<StageStateOutro>());
        WaitFor(() => Shown("ShowResults(Clone)"));
        Wait(2f);
        Assert.Equal("BANNER_SHOW_WIN", Text("ShowResults(Clone)/Title"));
        Assert.Equal("300", Text("ShowResults(Clone)/Prize"));
        Assert.Equal("UI_CONTINUE", Text("ShowResults(Clone)/ContinueButton/Label"));
        // The grade icon shows the grade the show was played at.
        Assert.Equal("GradeD", GameObject.Find("ShowResults(Clone)/GradeIcon").renderer.sharedMaterial.name);
        Assert.Equal(TimeUtils.GetTimeString(showTime + Game.CurrentLevel.m_lastTime), Text("ShowResults(Clone)/ShowTime"));
        // The style points' coins are credited once; Continue adds the prize.
        int styleCoins = (int)(Game.CurrentLevel.m_stylePoints * Game.StylePointsExchange);
        Assert.True(styleCoins > 0);
        Assert.Equal(coins + styleCoins, Game.SoftCurrency.m_value);
        // Continue pays the prize, and the win's better grade its reward, with its popup.
        float gems = Game.HardCurrency.m_value;
        Press("ContinueButton", 4f);
        Assert.Equal("GRADE_C_MESSAGE", Text("Message"));
        Assert.Equal(gems + 1, Game.HardCurrency.m_value);
        // The prize is saved as it is paid, before the popup is closed.
        Assert.Equal(coins + styleCoins + 300, PlayerPrefs.GetFloat("SoftCurrency.value"));
        Press("YesButton");
        Press("NoButton", 3f);
        Assert.Equal("MainMenu", Application.loadedLevelName);
        Assert.Equal(coins + styleCoins + 300, Game.SoftCurrency.m_value);
        Assert.True(Game.ShowDataList[0].HasFinished);
    }

    [Fact]
    public void TheTutorialShowsItsMessagesRestartsAtItsRestartPointAndEndsWithItsPopup()
    {
        PlayTutorial(false);
        // Played again on the same save, after a restart of the game: its end popup shows again.
        Restart();
        PlayTutorial(true);
    }

    static void PlayTutorial(bool jogIntoTheDiveGap)
    {
        Engine.Start("Splash");
        Wait(7f);
        Press("TutorialButton");
        Press("YesButton", 2f);
        WaitFor(() => In<StageStateTutorial>() && Stage.Character != null);
        WaitFor(() => Shown("TutorialMessage(Clone)"));
        Assert.Equal("TUTO_WELCOME", Text("TutorialMessage(Clone)/Text"));
        WaitFor(() => Tip("TUTO_RUN"));
        Key(KeyCode.RightArrow, 2);
        WaitFor(() => Tip("TUTO_KEEP_RUNNING"));

        // Jogging on into the jump's gap: a fall, a wipe-out, and the contestant restarts at the
        // jump's restart point; there the jump's tip, and a jump clears the gap.
        RestartsAt(1);
        Key(KeyCode.RightArrow, 2);
        WaitFor(() => Tip("TUTO_JUMP"));
        WaitFor(() => Contestant.x > Step(1) + 2f);
        Key(KeyCode.UpArrow);
        WaitFor(() => Contestant.x > Step(1) + 5f && Stage.Character.GetComponent<PlatformCharacter>().onGround);

        // Stopped under the sweeper's way: held down, the contestant ducks as it passes over, then
        // runs on behind it.
        StopAt(Step(2) + 1.5f, "TUTO_DUCK");
        HorizontalSweeper sweeper = (HorizontalSweeper)Object.FindObjectOfType(typeof(HorizontalSweeper));
        Input.HoldKey(KeyCode.DownArrow, true);
        WaitFor(() => !sweeper.directionRight && sweeper.transform.position.x < Contestant.x - 0.5f);
        Input.HoldKey(KeyCode.DownArrow, false);
        Assert.False(RagdollBlend.activePlayer.mRagdoll);

        // A jump and a dive under the ceiling: a ragdoll on the landing, the tip to get up, a tap.
        Key(KeyCode.RightArrow, 2);
        StopAt(Step(3) + 1.5f, "TUTO_DIVE");
        if (jogIntoTheDiveGap)
        {
            // Jogging on falls into the gap under the ceiling: the contestant restarts.
            Key(KeyCode.RightArrow, 2);
            RestartsAt(3);
        }
        Key(KeyCode.RightArrow, 2);
        WaitFor(() => Contestant.x > Step(3) + 2.6f);
        Key(KeyCode.UpArrow);
        Key(KeyCode.DownArrow);
        GetUp(Step(3) + 4f);

        // A jump onto the big ball: it bounces the ragdoll over the water onto the landing.
        Key(KeyCode.RightArrow, 2);
        StopAt(Step(4) + 0.5f, "TUTO_BIG_BALLS");
        Key(KeyCode.RightArrow, 2);
        WaitFor(() => Contestant.x > Step(4) + 0.8f);
        Key(KeyCode.UpArrow);
        WaitFor(() => Contestant.y > 4f, 3f);
        GetUp(Step(4) + 13f);

        // Up again on the landing, the super big ball: a jump as the ragdoll lands on it bounces it
        // higher, far enough for the landing beyond.
        Key(KeyCode.RightArrow, 2);
        StopAt(Step(5) - 3f, "TUTO_SUPER_BOUNCE");
        Key(KeyCode.RightArrow, 2);
        WaitFor(() => Contestant.x > Step(5) - 2f);
        Key(KeyCode.UpArrow);
        WaitFor(() => RagdollBlend.activePlayer.mRagdoll);
        Key(KeyCode.UpArrow);
        WaitFor(() => Splash("SCORE_SUPER_BOUNCE"), 1f);
        GetUp(Step(5) + 13f, null);

        Key(KeyCode.RightArrow, 2);
        WaitFor(() => Tip("TUTO_WELL_DONE"));
        WaitFor(() => DialogueManager.PopupOpen());
        Wait(0.5f);
        Assert.Equal("TUTORIAL_END_MESSAGE", Text("Message"));
        Press("YesButton", 3f);
        Assert.Equal("MainMenu", Application.loadedLevelName);
        Assert.Equal(FrontendManager.ePages.ShowInfo, FrontendManager.Instance.GetCurrentState());
        Assert.Equal("Show1", Game.CurrentShow.id);
        // The show after the tutorial gives its tip.
        WaitFor(() => DialogueManager.PopupOpen(), 1f);
        Assert.Equal("SHOW_INFO_MESSAGE", Text("Message"));
    }

    /// The tutorial's message shows this text id.
    static bool Tip(string id)
    {
        return Shown("TutorialMessage(Clone)") && Text("TutorialMessage(Clone)/Text") == id;
    }

    /// Where the course's obstacle of that index starts.
    static float Step(int obstacle)
    {
        return ((CourseDescriptor)Object.FindObjectOfType(typeof(CourseDescriptor))).Obstacles[obstacle].transform.position.x;
    }

    /// After a fall, the wipe-out screen, then the contestant stands ready at the restart point of
    /// the course's obstacle of that index.
    static void RestartsAt(int obstacle)
    {
        WaitFor(() => Shown("WipeoutScreen(Clone)"));
        WaitFor(() => Stage.Character.GetComponent<InputHandler>().InputState);
        Assert.Equal(new Vector3(Step(obstacle) + 0.5f, 0.75f, 0f), Contestant);
    }

    /// Lets go of the keys past x, so the contestant skids to a stop there, and waits for the tip.
    static void StopAt(float x, string tip)
    {
        WaitFor(() => Contestant.x > x);
        Input.HoldKey(KeyCode.LeftShift, false);
        WaitFor(() => Tip(tip));
    }

    /// A ragdoll come to rest beyond x (with the tip to get up, if one is given), up again on a tap.
    static void GetUp(float x, string tip = "TUTO_GET_UP")
    {
        WaitFor(() => RagdollBlend.activePlayer.mRagdoll && Contestant.x > x && Stage.Character.GetComponent<PlatformCharacter>().onGround, 5f);
        Input.HoldKey(KeyCode.LeftShift, false);
        Wait(1f);
        WaitFor(() => tip == null || Tip(tip));
        Tap(700, 400);
        WaitFor(() => Stage.Character.GetComponent<PlayerController>().CurrentState == PlayerBehaviour.eIdle, 2f);
    }

    /// A score splash shows this text.
    internal static bool Splash(string text)
    {
        return Object.FindObjectsOfType(typeof(SpriteText)).Cast<SpriteText>().Any(t => t.gameObject.active && t.Text.StartsWith(text));
    }

    [Fact]
    public void AchievementsEarnedInTheRaceRaiseTheirProgressShowTheirToastAndAreSaved()
    {
        ToShow();
        FinishShowRound(3);
        Press("ContinueButton", 1f);
        FinishShowRound(3);

        // Through to the final: "qualified" is earned and its toast shows.
        Assert.False(Shown("AchievementManager(Clone)/Toast"));
        Press("ContinueButton", 1f);
        Assert.True(Shown("AchievementManager(Clone)/Toast"));
        Assert.Equal("qualified_title", Text("Toast/Title"));
        Achievement[] earned = AchievementManager.Instance.Achievements.Where(a => a.currentValue > 0).ToArray();
        Assert.Equal(new[] { "qualified", "big_score", "marathon" }, earned.Select(a => a.id).Take(3));
        int score = earned[1].currentValue;
        Assert.True(score > 3000);
        Wait(1f);
        Engine.Quit();

        Restart();
        Engine.Start("Splash");
        Wait(7f);
        Assert.Equal(1, AchievementManager.Instance.Achievements.Single(a => a.id == "qualified").currentValue);
        Assert.Equal(score, AchievementManager.Instance.Achievements.Single(a => a.id == "big_score").currentValue);
    }
}
