using System.Linq;
using UnityEngine;
using Xunit;
using static RaceTests;

// The contestant in a round, driven as a player does: keys (a key held keeps it going), swipes and
// taps, the HUD's buttons. Blows, falls and rests come from the engine stand-in's contacts.
public class ContestantTests : GameTest
{
    static PlayerController Player
    {
        get { return Stage.Character.GetComponent<PlayerController>(); }
    }

    static PlayerBehaviour State
    {
        get { return Player.CurrentState; }
    }

    static bool Playing(string clip)
    {
        return RagdollBlend.activePlayer.animClone.animation.IsPlaying(clip);
    }

    /// A key press, without another held.
    static void KeyPress(KeyCode key, int times = 1)
    {
        for (int i = 0; i < times; i++)
        {
            Input.QueueKey(key);
            Engine.RunFrames(3);
        }
    }

    static Rigidbody Root
    {
        get { return RagdollBlend.activePlayer.physicsClone.GetComponentsInChildren<Rigidbody>()[0]; }
    }

    static int StylePoints
    {
        get { return Game.CurrentLevel.m_stylePoints; }
    }

    [Fact]
    public void RightStepsTheContestantUpToARunLeftBackToBacktrackNotBehindTheStartWithNoInputItSkidsToAStopAndADiveCarriesItOverTheFinish()
    {
        ToRound("QualifierButton");
        ToRacing();
        float start = Contestant.x;

        // A short right swipe walks; with a key held, the right arrow steps up to a jog and a run.
        Input.HoldKey(KeyCode.LeftShift, true);
        Swipe(300, 400, 60, 0);
        Assert.Equal(PlayerBehaviour.eWalk, State);
        KeyPress(KeyCode.RightArrow);
        Assert.Equal(PlayerBehaviour.eJog, State);
        KeyPress(KeyCode.RightArrow);
        Assert.Equal(PlayerBehaviour.eRun, State);
        Wait(0.5f);
        Assert.True(Contestant.x > start + 2f);

        // Down ends the run: a stop for the run-end's clip, a jog, then the held level runs again.
        KeyPress(KeyCode.DownArrow);
        Assert.Equal(PlayerBehaviour.eRunEnd, State);
        Assert.True(Playing("RunEnd"));
        Assert.Equal(0f, Stage.Character.GetComponent<VelocityHandler>().XSpeed);
        WaitFor(() => State != PlayerBehaviour.eRunEnd, 1f);
        Assert.Equal(PlayerBehaviour.eJog, State);
        Engine.RunFrames(2);
        Assert.Equal(PlayerBehaviour.eRun, State);

        // Left steps down through walk to backtrack, which stops at the start.
        KeyPress(KeyCode.LeftArrow, 2);
        Assert.Equal(PlayerBehaviour.eWalk, State);
        KeyPress(KeyCode.LeftArrow);
        Assert.Equal(PlayerBehaviour.eBacktrack, State);
        Wait(4f);
        Assert.Equal(PlayerBehaviour.eIdle, State);
        Assert.InRange(Contestant.x, start - 0.55f, start - 0.45f);

        // No key held: the jog skids to a stop.
        KeyPress(KeyCode.RightArrow, 2);
        Wait(1f);
        Assert.Equal(PlayerBehaviour.eJog, State);
        Input.HoldKey(KeyCode.LeftShift, false);
        Engine.RunFrames(2);
        Assert.Equal(PlayerBehaviour.eIdle, State);
        Assert.True(Playing("Jog_Sprint_To_Stop"));
        float x = Contestant.x;
        Wait(1f);
        Assert.InRange(Contestant.x, x + 0.3f, x + 1f);
        Assert.Equal(0f, Stage.Character.GetComponent<VelocityHandler>().XSpeed);

        // A running jump and a dive carry the contestant over the finish.
        Key(KeyCode.RightArrow, 3);
        WaitFor(() => Contestant.x > 12f);
        KeyPress(KeyCode.UpArrow);
        KeyPress(KeyCode.DownArrow);
        Assert.Equal(PlayerBehaviour.eDiveJumpStart, State);
        Assert.True(Playing("Dive"));
        WaitFor(() => In<StageStateOutro>());
        Assert.True(LevelScores.Instance.DiveFinish);
    }

    [Fact]
    public void TheContestantJumpsOnATapLandsDucksFallsIntoAGapItDoesNotJumpAndClearsItWithAJump()
    {
        ToRound("WipeoutButton");
        ToRacing();
        Tap(700, 400);
        Assert.Equal(PlayerBehaviour.eIdleJumpStart, State);
        Assert.True(Playing("Jump_Start"));
        Wait(0.5f);
        Assert.True(Contestant.y > 2f);
        WaitFor(() => State == PlayerBehaviour.eIdle, 2f);
        Assert.Equal(0.75f, Contestant.y, 2);

        // Held down ducks; let go, it stands up.
        Input.HoldKey(KeyCode.DownArrow, true);
        Engine.RunFrames(2);
        Assert.Equal(PlayerBehaviour.eCrouch, State);
        Assert.True(Playing("Crouch"));
        Input.HoldKey(KeyCode.DownArrow, false);
        Engine.RunFrames(2);
        Assert.Equal(PlayerBehaviour.eIdle, State);

        // Jogging off the ledge of the gap: a fall, below the course a wipe-out.
        Key(KeyCode.RightArrow, 2);
        WaitFor(() => State == PlayerBehaviour.eFalling);
        Assert.InRange(Contestant.x, -7f, -6f);
        WaitFor(() => Shown("WipeoutScreen(Clone)"));
        Assert.Equal(1, Stage.m_numWipedout);
        RaceAgain();

        // A jog jump from the ledge's edge lands beyond the gap, jogging on.
        Key(KeyCode.RightArrow, 2);
        WaitFor(() => Contestant.x > -7.2f);
        KeyPress(KeyCode.UpArrow);
        Assert.Equal(PlayerBehaviour.eJogJumpStart, State);
        WaitFor(() => State != PlayerBehaviour.eJogJumpStart, 2f);
        Assert.Equal(PlayerBehaviour.eJog, State);
        Assert.InRange(Contestant.x, -4f, -1.5f);
        Assert.Equal(1, Stage.m_numWipedout);
    }

    [Fact]
    public void ASkidGoesOnAtItsDecelerationWhenAKeyIsHeldAgainBeforeItStops()
    {
        ToRound("QualifierButton");
        ToRacing();
        Key(KeyCode.RightArrow, 2);
        Wait(1f);
        VelocityHandler velocity = Stage.Character.GetComponent<VelocityHandler>();
        Assert.Equal(4f, velocity.XSpeed, 2);

        // Let go, it skids; a key held again a few frames on leaves the skid at its pace (12 a
        // second), and a step up then jogs on.
        Input.HoldKey(KeyCode.LeftShift, false);
        Engine.RunFrames(3);
        Assert.Equal(PlayerBehaviour.eIdle, State);
        Input.HoldKey(KeyCode.LeftShift, true);
        Engine.RunFrames(2);
        float speed = velocity.XSpeed;
        Engine.RunFrames(5);
        Assert.Equal(speed - 12f * 0.1f, velocity.XSpeed, 2);
        KeyPress(KeyCode.RightArrow, 2);
        Wait(0.5f);
        Assert.Equal(PlayerBehaviour.eJog, State);
    }

    [Fact]
    public void TheHudsPowerButtonSlowsTimeForTheHatsTimeThenTheHatCoolsDownBeforeItCanBeUsedAgain()
    {
        ToRound("QualifierButton", () =>
        {
            Assert.True(UIScrollList.Drag("HatList", 4));
            Wait(0.5f);
            Assert.Equal("HAT_SLOWTIME", Text("HatName"));
            Press("HatBuySC");
            Press("HatBuySC");
        });
        ToRacing();
        Assert.Equal("2", Text("PowerupPad/HatCounter"));
        UIButton power = Stage.HUD.transform.Find("PowerupPad/PowerButton").GetComponent<UIButton>();
        Press("PowerButton", 1f);
        Assert.Equal("1", Text("PowerupPad/HatCounter"));
        Assert.False(power.controlIsEnabled);
        Assert.Equal(0.5f, TimeManager.TimeScale);
        Assert.Equal(0.25f, GravityHack.Instance.EnvMultiplier);

        // Five seconds on, time runs at its pace again; the hat cools down for ten more.
        Wait(5.5f);
        Assert.Equal(1f, TimeManager.TimeScale);
        Assert.Equal(1f, GravityHack.Instance.EnvMultiplier);
        Wait(8f);
        Assert.False(power.controlIsEnabled);
        Wait(1f);
        Assert.True(power.controlIsEnabled);
        // The last hat used, its button goes.
        Press("PowerButton", 1f);
        Assert.False(power.transform.parent.gameObject.active);
        Assert.Equal(0.25f, GravityHack.Instance.EnvMultiplier);
        Assert.Equal(0, ItemDataBank.Instance.GetHat("SlowTimeHat").Count);
        Wait(6.5f);
        Assert.Equal(1f, TimeManager.TimeScale);
    }

    [Fact]
    public void AStuckRagdollIsHelpedAHitRagdollsTheContestantWithThePainFaceAndAnImpactScoreARestingOneGetsUpOnATap()
    {
        ToRound("WipeoutButton");
        ToRacing();

        // A jog jump and a dive that lands on the landing's edge: stuck there, a popup shows what to
        // do and stops the time; a tap then shoves the ragdoll (into the gap).
        Key(KeyCode.RightArrow, 2);
        WaitFor(() => Contestant.x > -8f);
        KeyPress(KeyCode.UpArrow);
        KeyPress(KeyCode.DownArrow);
        WaitFor(() => State == PlayerBehaviour.eAirborne, 3f);
        WaitFor(DialogueManager.PopupOpen, 4f);
        Assert.InRange(Root.position.y, 0f, 0.5f);
        Assert.Equal("JIGGLE_MESSAGE", Text("Message"));
        Assert.Equal(0f, Time.timeScale);
        Wait(1f);
        Press("YesButton", 0.5f);
        Assert.Equal(1f, Time.timeScale);
        Input.QueueTap(600, 400);
        Engine.RunFrames(2);
        Assert.True(Root.velocity.magnitude > 1f);
        RaceAgain();

        // From the restart point on the ledge, the same dive falls short: the contestant strikes
        // the landing's wall, a ragdoll with the pain face, an impact score and the dive's air time.
        Key(KeyCode.RightArrow, 2);
        KeyPress(KeyCode.UpArrow);
        KeyPress(KeyCode.DownArrow);
        WaitFor(() => RagdollBlend.activePlayer.mRagdoll, 3f);
        Assert.Equal(PlayerBehaviour.eAirborne, State);
        Assert.True(Contestant.y < 0f);
        CharacterMoodData face = Stage.Character.GetComponentInChildren<CharacterMoodData>();
        WaitFor(() => face.GetMood() == ECharacterMood.Pain, 0.5f);
        Assert.Equal("FacePain", face.transform.Find("Head").GetComponent<SkinnedMeshRenderer>().sharedMesh.name);
        Assert.True(Splash("SCORE_IMPACT_") && Splash("SCORE_BIG_AIR"));
        RaceAgain();

        // A dive from the ledge's end onto the landing: the ragdoll comes to rest on it, and a tap
        // gets it up.
        Key(KeyCode.RightArrow, 2);
        WaitFor(() => Contestant.x > -7.05f);
        KeyPress(KeyCode.UpArrow);
        KeyPress(KeyCode.DownArrow);
        WaitFor(() => State == PlayerBehaviour.eAirborne, 3f);
        Input.HoldKey(KeyCode.LeftShift, false);
        Wait(1.5f);
        Assert.Equal(PlayerBehaviour.eAirborne, State);
        Assert.InRange(Root.position.y, 0f, 1f);
        Input.QueueTap(600, 400);
        Engine.RunFrames(2);
        Assert.Equal(PlayerBehaviour.eGetup, State);
        Assert.True(Playing("Getup_FaceUp"));
        Wait(1f);
        Assert.Equal(PlayerBehaviour.eIdle, State);
        Assert.False(RagdollBlend.activePlayer.mRagdoll);
        Assert.Equal(0.75f, Contestant.y, 2);
        Assert.Equal(2, Stage.m_numWipedout);
    }

    /// After a fall into the gap: the wipe-out screen and the replay skipped, racing again from the
    /// restart point.
    static void RaceAgain()
    {
        WaitFor(() => Shown("WipeoutScreen(Clone)"));
        KeyPress(KeyCode.Return);
        Wait(1f);
        KeyPress(KeyCode.Return);
        WaitFor(() => In<StageStateRacing>() && Stage.Character.GetComponent<InputHandler>().InputState);
        Engine.RunFrames(2);
    }

    [Fact]
    public void AirTimeSpinsAndImpactsScoreTheirStylePointsWithTheirSplashesAndTheImpactHatDoublesImpacts()
    {
        ToRound("QualifierButton", () =>
        {
            Assert.True(UIScrollList.Drag("HatList", 3));
            Wait(0.5f);
            Press("HatBuySC");
        });
        ToRacing();

        // A jump's air time.
        KeyPress(KeyCode.UpArrow);
        WaitFor(() => State == PlayerBehaviour.eIdle, 2f);
        Assert.True(Splash("SCORE_BIG_AIR") && Splash("+14"));
        Assert.Equal(14, StylePoints);

        // A dive lands the contestant a ragdoll: the floor's blow ends the dive's air time and is an
        // impact, doubled by the hat.
        Key(KeyCode.RightArrow, 2);
        Wait(0.5f);
        KeyPress(KeyCode.UpArrow);
        KeyPress(KeyCode.DownArrow);
        WaitFor(() => State == PlayerBehaviour.eAirborne, 3f);
        int points = StylePoints;
        WaitFor(() => Splash("SCORE_IMPACT_"), 2f);
        Assert.True(Splash("+10") && Splash("+7"));
        Assert.Equal(points + 7 + 20, StylePoints);

        // Thrown up spinning, as a big blow would, its turns in the air are spins.
        Wait(1f);
        Root.velocity = Vector3.up * 5f;
        Root.angularVelocity = new Vector3(0f, 0f, -7f);
        WaitFor(() => Splash("SCORE_SPIN_Z") && Splash("+50"), 1.5f);
        Assert.Equal(points + 7 + 20 + 25 + 50, StylePoints);

        // The HUD's total counts up to the round's style points.
        Wait(1.5f);
        Assert.Equal(StylePoints.ToString(), Text("RightSplash/StylePoints"));
    }

    static void Swipe(float x, float y, float dx, float dy)
    {
        Input.QueueDrag(new Vector2(x, y), new Vector2(x + dx, y + dy), 5);
        Engine.RunFrames(8);
    }

    [Fact]
    public void OnThePadSizedScreenSwipesTakeThePadCutoffsAlsoOnceARagdollIsUp()
    {
        ToRound("QualifierButton");
        ToRacing();

        // The screen is 1024 wide: an up swipe must be 60 px (the pad's 120), not 56.
        Swipe(300, 300, 0, 58);
        Assert.Equal(PlayerBehaviour.eIdle, State);
        Swipe(300, 300, 0, 64);
        Assert.Equal(PlayerBehaviour.eIdleJumpStart, State);
        WaitFor(() => State == PlayerBehaviour.eIdle, 2f);

        // A dive lands a ragdoll; up again, an up-left swipe too short for a jump does not jump.
        Key(KeyCode.RightArrow, 2);
        Wait(0.5f);
        KeyPress(KeyCode.UpArrow);
        KeyPress(KeyCode.DownArrow);
        WaitFor(() => State == PlayerBehaviour.eAirborne, 3f);
        Input.HoldKey(KeyCode.LeftShift, false);
        Wait(2.5f);
        Tap(700, 400);
        WaitFor(() => State == PlayerBehaviour.eIdle, 3f);
        Swipe(300, 300, -30, 30);
        Assert.Equal(PlayerBehaviour.eIdle, State);
        Swipe(300, 300, -45, 45);
        Assert.Equal(PlayerBehaviour.eIdleJumpStart, State);
    }

    [Fact]
    public void OnATouchPadAFingerThatTurnsBackStartsItsSwipeAgainFromWhereItTurned()
    {
        ToRound("QualifierButton");
        ToRacing();
        FingerWatcher.Instance.Values.IsTouchPad = true;

        // 100 px left, then back right 60: a right swipe of 60 from the turn, a walk.
        Input.QueueDrag(new[] { new Vector2(400, 400), new Vector2(300, 400), new Vector2(360, 400) }, 5);
        WaitFor(() => State == PlayerBehaviour.eWalk, 0.3f);
    }

    [Fact]
    public void LeftHandedControlsChosenInOptionsPutTheJumpTapOnTheLeftOfTheScreenInTheRace()
    {
        Engine.Start("Splash");
        Wait(7f);
        Press("OptionsButton");
        Press("ControlsToggle", 0.1f);
        Press("BackButton");
        Restart();
        ToRound("QualifierButton");
        ToRacing();

        // A tap on the right does nothing, one on the left jumps; keys and swipes work as before.
        Tap(700, 400);
        Engine.RunFrames(2);
        Assert.Equal(PlayerBehaviour.eIdle, State);
        Tap(300, 400);
        Assert.Equal(PlayerBehaviour.eIdleJumpStart, State);
        WaitFor(() => State == PlayerBehaviour.eIdle, 2f);
        Input.QueueDrag(new Vector2(600, 400), new Vector2(660, 400), 5);
        Engine.RunFrames(6);
        Assert.Equal(PlayerBehaviour.eWalk, State);
        KeyPress(KeyCode.UpArrow);
        Assert.Equal(PlayerBehaviour.eIdleJumpForward, State);
    }
}
