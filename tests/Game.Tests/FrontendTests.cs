/*
 * Drives the front end through the engine as a player would: from the splash into the main menu,
 * across its pages and popups, through buying, choosing a show or round and a character, and on
 * into the race scene. Each press or scroll is followed by engine time, so the page change or
 * popup has happened before anything is checked. Labels are found by the tail of their scene path,
 * built from the root down. Restart starts the engine again over the same save folder, so checks
 * made after it read what the game saved.
 */
using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

// The front end from the start: the splash, the main menu scene, its pages and popups.
public partial class FrontendTests : GameTest
{
    /// <summary>
    /// Seven seconds of engine time take the game from the splash scene to the main menu, which the
    /// first test then checks by the loaded scene's name.
    /// </summary>
    static void ToMainMenu()
    {
        Engine.Start("Splash");
        Wait(7f);
    }

    /// <summary>
    /// Fails with the button's name when no such button exists; otherwise runs the engine for the
    /// wait, 1.5 seconds unless given (0.1 for toggles that only flip a setting).
    /// </summary>
    static void Press(string button, float wait = 1.5f)
    {
        Assert.True(Engine.PressButton(button), "no button " + button);
        Wait(wait);
    }

    /// <summary>
    /// Fails with the list's name when the drag is refused; the half second lets the list settle on
    /// the item before the selected name is read.
    /// </summary>
    static void Scroll(string list, int item)
    {
        Assert.True(UIScrollList.Drag(list, item), "list " + list + " takes no input");
        Wait(0.5f);
    }

    static FrontendManager.ePages Page
    {
        get { return FrontendManager.Instance.GetCurrentState(); }
    }

    /// The text of the shown label whose path ends with the one given.
    static string Text(string path)
    {
        // Inactive objects are skipped, and First throws when no label matches, so a missing label
        // fails the test. The leading slash makes the match whole names only: "Targets/Gold"
        // matches ".../Targets/Gold" but not ".../Targets/OldGold".
        return Object.FindObjectsOfType(typeof(SpriteText)).Cast<SpriteText>().First(t => t.gameObject.active && Path(t.transform).EndsWith("/" + path)).Text;
    }

    static string Path(Transform t)
    {
        // A null parent ends the recursion with an empty string, so a root "Frontend" with a child
        // "Options(Clone)" gives "/Frontend/Options(Clone)", each path starting with a slash.
        return t == null ? string.Empty : Path(t.parent) + "/" + t.name;
    }

    /// The dialogue popup's message, or null when none is open.
    static string Popup
    {
        get { return DialogueManager.PopupOpen() ? Text("Message") : null; }
    }

    static GameManager Game
    {
        get { return GameManager.Instance; }
    }

    /// Main menu, Play A Show (the first-time tutorial offer declined), the show affordable offer.
    static void ToShows()
    {
        ToMainMenu();
        Press("PlayAShowButton");
        // The tutorial offer comes first and must be answered before the show affordable offer
        // appears.
        Assert.Equal("FIRST_TIME_MESSAGE", Popup);
        Press("NoButton");
        Assert.Equal("SHOW_AFFORDABLE_MESSAGE", Popup);
        Press("YesButton");
        Assert.Equal(FrontendManager.ePages.PlayAShow, Page);
    }

    [Fact]
    public void TheMainMenuFollowsTheSplashAndEachPageOpensByItsButtonAndLeavesByBackOrEscape()
    {
        ToMainMenu();
        Assert.Equal("MainMenu", Application.loadedLevelName);
        Assert.Equal(FrontendManager.ePages.MainMenu, Page);
        Assert.Equal("400", Text("SoftCurrency"));
        // The intro clip's sound cues.
        Assert.Contains("[audio] one-shot IntroBase on MainMenu(Clone)", Log);
        Assert.Contains("[audio] one-shot IntroArms on MainMenu(Clone)", Log);

        // No player signed in to the leaderboards, then no network.
        Press("LeaderboardsButton");
        Assert.Equal("GC_LOGIN_FAIL_MESSAGE", Popup);
        Press("YesButton");
        // The network goes only after the first leaderboard press, so that press shows the sign-in
        // failure; it is put back afterwards so the rest of the test has a network.
        Application.internetReachability = NetworkReachability.NotReachable;
        Press("LeaderboardsButton");
        Assert.Equal("NO_NET_MESSAGE", Popup);
        Press("YesButton");
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

        Press("OptionsButton");
        Assert.Equal(FrontendManager.ePages.Options, Page);
        Press("LegalButton");
        Assert.Equal(FrontendManager.ePages.Legal, Page);
        Press("BackButton");
        Assert.Equal(FrontendManager.ePages.Options, Page);
        // Escape acts as Back from Options; on the main menu the Back button is hidden.
        Input.QueueKey(KeyCode.Escape);
        Wait(1f);
        Assert.Equal(FrontendManager.ePages.MainMenu, Page);
        Assert.False(FrontendManager.Instance.BackButton.active);

        Press("AchievementsButton");
        Assert.Equal(FrontendManager.ePages.Achievements, Page);
        Press("BackButton");
        Assert.Equal(FrontendManager.ePages.MainMenu, Page);

        // Escape on the main menu only asks; No keeps the game running.
        Input.QueueKey(KeyCode.Escape);
        Wait(0.5f);
        Assert.Equal("CONFIRM_APP_QUIT_MESSAGE", Popup);
        Press("NoButton");
        Assert.Null(Popup);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(FrontendManager.ePages.MainMenu, Page);
    }

    [Fact]
    public void APopupAskedForWhileAnotherIsOpenShowsOnceThatOneCloses()
    {
        ToMainMenu();
        Application.internetReachability = NetworkReachability.NotReachable;
        Press("LeaderboardsButton");
        Assert.Equal("NO_NET_MESSAGE", Popup);
        // The gift box is pressed while the no-network popup is open: that popup stays, and the
        // gift's message waits its turn.
        Press("ClosedGiftBox");
        Assert.Equal("NO_NET_MESSAGE", Popup);
        Press("YesButton");
        Assert.Equal("GIFT_PLAY_GAME_MESSAGE", Popup);
        Press("YesButton");
        Assert.Null(Popup);
    }

    [Fact]
    public void OptionsAreSavedOnLeavingAndKeptAfterARestartAndTheLegalPageListsItsText()
    {
        ToMainMenu();
        Press("OptionsButton");
        Press("MusicToggle", 0.1f);
        Press("ControlsToggle", 0.1f);
        Assert.Equal(0f, FrontendManager.Instance.LoopPlayer.audio.volume);

        Press("LegalButton");
        string legal = string.Join("|", Object.FindObjectsOfType(typeof(SpriteText)).Cast<SpriteText>().Select(t => t.Text));
        Assert.Contains("LEGAL_TITLE", legal);
        Assert.Contains("LEGAL_PARAGRAPH_1\n\nLEGAL_PARAGRAPH_2", legal);

        // A second Back before the first has acted goes back one page only.
        Engine.PressButton("BackButton");
        Engine.PressButton("BackButton");
        Wait(1f);
        Assert.Equal(FrontendManager.ePages.Options, Page);
        Press("BackButton");
        Assert.Equal(FrontendManager.ePages.MainMenu, Page);

        // The main menu after a fresh start shows what leaving Options saved: music off, sound
        // effects untouched, left-handed controls on.
        Restart();
        ToMainMenu();
        Assert.False(Game.m_userData.m_Music);
        Assert.True(Game.m_userData.m_SFX);
        Assert.True(Game.m_userData.IsLeftyControls);
        Assert.Equal(0f, FrontendManager.Instance.LoopPlayer.audio.volume);
        Press("OptionsButton");
        // The music toggle's light is read after the restart, with music saved off.
        Assert.Equal(new Color(0.4f, 0.4f, 0.4f), GameObject.Find("Frontend/Options(Clone)/MusicToggle/Light").renderer.material.color);
    }

    [Fact]
    public void TheAchievementsPageListsEachAchievementWithItsProgressAndTheOverallPercentage()
    {
        ToMainMenu();
        // As the race awards it: five wipe-outs of ten.
        AchievementManager.Instance.UpdateProgress("wipeout_king", 5);
        Wait(0.1f);
        // The page below is built after a fresh start, so its progress must come from what the
        // game kept across the quit and restart.
        Engine.Quit();

        Restart();
        ToMainMenu();
        Press("AchievementsButton");
        // Only the row clones are kept, one per achievement.
        AchievementWidget[] rows = Object.FindObjectsOfType(typeof(AchievementWidget)).Cast<AchievementWidget>().Where(w => w.name == "AchievementItem(Clone)").ToArray();
        Assert.Equal(AchievementManager.Instance.Achievements.Count, rows.Length);
        AchievementWidget king = rows.Single(w => w.m_title.Text == "wipeout_king_title");
        // Five of the achievement's ten steps.
        Assert.Equal("50%", king.m_percentage.Text);
        Assert.Equal("wipeout_king_unearned", king.m_description.Text);
        // One step to go: no percentage, the lock instead.
        Assert.Equal(string.Empty, rows.Single(w => w.m_title.Text == "lucky_title").m_percentage.Text);
        Assert.Equal("GUI_ACHIEVEMENTS_OVERALL: 3%", Text("Overall"));
    }

    [Fact]
    public void BuyingWithGameCurrencyLowersTheBalanceOwnsTheItemAndIsSaved()
    {
        ToShows();
        Press("Slot2/TV/BuyStarButton/SC_IconParent/HitBox");
        Assert.Equal("SHOW2_NAME", Text("Title"));
        Press("PopupBuyButton");
        // The balance starts at 400, as the first test shows; show 2's price leaves 100. The list
        // is zero-based, so index 1 is the second show.
        Assert.Equal(100f, Game.SoftCurrency.m_value);
        Assert.False(Game.ShowDataList[1].m_isLocked);

        Press("Slot1/TV/HitBox");
        Press("PlayButton");
        Assert.Equal(FrontendManager.ePages.CharacterSelect, Page);
        Assert.Equal("HAT_AFFORDABLE_SHOW_MESSAGE", Popup);
        // The longer wait lets the hat offer's purchase finish before the hard currency is read.
        Press("YesButton", 2.5f);
        Assert.Equal(8f, Game.HardCurrency.m_value);

        // Too little hard currency for the character: the currency shop opens instead.
        Scroll("CharacterList", 3);
        Assert.Equal("CHAR2_NAME", Text("CharacterName"));
        // The stats view shows the character's ratings.
        Assert.Equal("High Low Medium", Text("Speed") + " " + Text("Agility") + " " + Text("Stamina"));
        // Scrolling to the locked character must not have logged a character change.
        Assert.DoesNotContain(Log, line => line.Contains("OnCharacterChange"));
        Press("CharacterBuyHC");
        Assert.True(GameObject.Find("BuyCurrencyPopup(Clone)").active);
        Assert.True(Game.GetCharacter("char_Child").m_isLocked);
        Press("CloseButton");
        Assert.Null(GameObject.Find("BuyCurrencyPopup(Clone)"));

        Scroll("HatList", 3);
        Assert.Equal("HAT_IMPACTBOOST", Text("HatName"));
        Press("HatBuySC");
        // The hat takes the last 100 of soft currency.
        Assert.Equal(0f, Game.SoftCurrency.m_value);
        Assert.Equal(1f, ItemDataBank.Instance.GetHat("ImpactBoostHat").Count);

        Restart();
        ToMainMenu();
        Assert.Equal(0f, Game.SoftCurrency.m_value);
        Assert.False(Game.ShowDataList[1].m_isLocked);
        Assert.Equal(1f, ItemDataBank.Instance.GetHat("ImpactBoostHat").Count);
    }

    [Fact]
    public void ChoosingAShowOrARoundThenACharacterLoadsTheRaceWithThem()
    {
        ToShows();
        Press("Slot1/TV/HitBox");
        Assert.Equal(FrontendManager.ePages.ShowInfo, Page);
        Assert.Equal("SHOW1_NAME", Text("ShowName"));
        // The show's page builds one panel per contestant.
        Assert.Equal(12, Object.FindObjectsOfType(typeof(ContestantPanel)).Length);

        Press("PlayButton");
        Press("YesButton", 2.5f);
        // A locked character cannot play.
        Scroll("CharacterList", 3);
        Press("PlayButton");
        Assert.Equal("NO_CHARACTER_MESSAGE", Popup);
        Press("YesButton");
        Scroll("CharacterList", 2);
        // The short wait catches the loading screen still up; a second later the race scene is
        // loaded.
        Press("PlayButton", 0.4f);
        Assert.True(GameObject.FindWithTag("LoadingScreen").active);
        Wait(1f);
        Assert.Equal("game", Application.loadedLevelName);
        Assert.Equal("Qualifier", Game.CurrentLevel.m_name);
        Assert.Equal("char_WhiteFemale", Game.CurrentCharacter.id);
        Assert.Equal("Show1", Game.CurrentShow.id);

        // The second half starts from a fresh engine over the same save, with the show's round
        // counted as played.
        Engine.Quit();
        Restart();
        ToMainMenu();
        Press("PlayARoundButton");
        Press("Slot1/TV/HitBox");
        Assert.Equal(FrontendManager.ePages.SelectARound, Page);
        Press("KnockoutButton", 1.5f);
        Assert.Equal(FrontendManager.ePages.RoundInfo, Page);
        // The round page's hammer clips cue their sounds as it comes and goes.
        Assert.Contains("[audio] one-shot HammerIntro on PlayARound(Clone)", Log);
        Assert.Contains("[audio] one-shot HammerOutro on PlayARound(Clone)", Log);
        Assert.Equal("0:30:00", Text("Targets/Gold"));
        Press("PlayButton", 3f);
        // With a round played, the character page offers free hard currency first, then shows the
        // character to spend it on.
        Assert.Equal("FREE_HC_MESSAGE", Popup);
        Press("YesButton");
        Assert.Equal("CHAR2_NAME", Text("CharacterName"));
        Scroll("CharacterList", 2);
        Press("PlayButton", 2f);
        Assert.Equal("game", Application.loadedLevelName);
        Assert.Equal("Knockout", Game.CurrentLevel.m_name);
        // A round played alone has no show.
        Assert.Null(Game.CurrentShow);
        // A knockout round shows the attempt the player is on.
        Assert.Equal("GUI_INGAME_ATTEMPT_1", Text("KnockoutStartObstacle(Clone)/Attempts"));
    }

    // The show's page makes its rivals; the leaderboard's scores then put a real player in the
    // place of the fastest, whose round times add up to the player's show time.
    [Fact]
    public void ALeaderboardPlayerInAShowGetsRoundTimesThatAddUpToItsShowTime()
    {
        ToShows();
        Press("Slot1/TV/HitBox");
        ShowData show = Game.CurrentShow;
        // Scores are read as hundredths: a generated show time of 90.0 gives 9450, and the
        // leaderboard player's show time becomes 94.5.
        long score = (long)(show.GeneratedContestants[0].m_showTime * 105);
        show.ScoresLoaded(new System.Collections.Generic.List<GameCenterScore> { new GameCenterScore { playerId = "G:7", alias = "Seven", value = score, context = 1 } });

        // Single throws unless exactly one contestant took the leaderboard player's id.
        ContestantShowData real = show.GeneratedContestants.Single(c => c.m_gcPlayerId == "G:7");
        Assert.Equal(score / 100f, real.m_showTime, 2);
        // The three round times must sum to the show time to two decimal places.
        Assert.Equal(real.m_showTime, real.m_qualifierTime + real.m_knockoutTime + real.m_wipeoutzoneTime, 2);
    }

    [Fact]
    public void TheDailyGiftIsCollectedOnceAfterAShowAndItsNextTimeIsSaved()
    {
        ToMainMenu();
        // Due, but no show played yet this session: the box stays closed.
        Press("ClosedGiftBox");
        Assert.Equal("GIFT_PLAY_GAME_MESSAGE", Popup);
        Press("YesButton");

        // Back from a show, as the race leaves it.
        Game.m_hasPlayedShowThisSession = true;
        Application.LoadLevel("MainMenu");
        Wait(1f);
        Press("OpenGiftBox");
        Press("CollectButton");
        // The gift adds 100 to the starting 400.
        Assert.Equal(500f, Game.SoftCurrency.m_value);
        Assert.Null(GameObject.Find("DailyGift(Clone)"));

        // A second open the same day only shows the wait message and pays nothing.
        Press("OpenGiftBox");
        Assert.Equal("GIFT_WAIT_MESSAGE", Popup);
        Assert.Equal(500f, Game.SoftCurrency.m_value);

        Restart();
        ToMainMenu();
        // The next gift time, more than 23 hours ahead, survived the restart.
        Assert.True(Game.m_userData.m_giftTime2 > DateTime.Now.AddHours(23));
        Assert.False(UI.IsDailyGiftActive());
        Assert.Equal(500f, Game.SoftCurrency.m_value);
    }
}
