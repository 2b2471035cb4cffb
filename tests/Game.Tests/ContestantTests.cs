using System.Linq;
using UnityEngine;
using Xunit;
using static RaceTests;

// The contestant in a round, driven as a player does: keys (a key held keeps it going), swipes and
// taps, the HUD's buttons.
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

    static void Key(KeyCode key, int times = 1)
    {
        for (int i = 0; i < times; i++)
        {
            Input.QueueKey(key);
            Engine.RunFrames(3);
        }
    }

    [Fact]
    public void RightStepsTheContestantUpToARunLeftBackToBacktrackNotBehindTheStartAndWithNoInputItSkidsToAStop()
    {
        ToRound("QualifierButton");
        ToRacing();
        float start = Contestant.x;

        // A short right swipe walks; with a key held, the right arrow steps up to a jog and a run.
        Input.HoldKey(KeyCode.LeftShift, true);
        Input.QueueDrag(new Vector2(300, 400), new Vector2(360, 400), 5);
        Engine.RunFrames(8);
        Assert.Equal(PlayerBehaviour.eWalk, State);
        Key(KeyCode.RightArrow);
        Assert.Equal(PlayerBehaviour.eJog, State);
        Key(KeyCode.RightArrow);
        Assert.Equal(PlayerBehaviour.eRun, State);
        Wait(0.5f);
        Assert.True(Contestant.x > start + 2f);

        // Left steps down through walk to backtrack, which stops at the start.
        Key(KeyCode.LeftArrow, 2);
        Assert.Equal(PlayerBehaviour.eWalk, State);
        Key(KeyCode.LeftArrow);
        Assert.Equal(PlayerBehaviour.eBacktrack, State);
        Wait(4f);
        Assert.Equal(PlayerBehaviour.eIdle, State);
        Assert.InRange(Contestant.x, start - 0.55f, start - 0.45f);

        // No key held: the jog skids to a stop.
        Key(KeyCode.RightArrow, 2);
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
    }

    [Fact]
    public void TheContestantJumpsLandsDucksFallsIntoAGapItDoesNotJumpClearsItWithAJumpAndDivesOverTheFinish()
    {
        ToRound("WipeoutButton");
        ToRacing();
        Key(KeyCode.UpArrow);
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
        Run(2);
        WaitFor(() => State == PlayerBehaviour.eFalling);
        Assert.InRange(Contestant.x, 5f, 6f);
        WaitFor(() => Shown("WipeoutScreen(Clone)"));
        Assert.Equal(1, Stage.m_numWipedout);
        Key(KeyCode.Return);
        Wait(1f);
        Key(KeyCode.Return);
        WaitFor(() => In<StageStateRacing>() && Stage.Character.GetComponent<InputHandler>().InputState);

        // A jog jump from the ledge's edge lands beyond the gap, jogging on; a running jump and a
        // dive carry the contestant over the finish.
        Engine.RunFrames(2);
        Run(2);
        WaitFor(() => Contestant.x > 4.8f);
        Key(KeyCode.UpArrow);
        Assert.Equal(PlayerBehaviour.eJogJumpStart, State);
        WaitFor(() => State != PlayerBehaviour.eJogJumpStart, 2f);
        Assert.Equal(PlayerBehaviour.eJog, State);
        Assert.InRange(Contestant.x, 8f, 10.5f);
        Run();
        WaitFor(() => Contestant.x > 12f);
        Key(KeyCode.UpArrow);
        Key(KeyCode.DownArrow);
        Assert.Equal(PlayerBehaviour.eDiveJumpStart, State);
        Assert.True(Playing("Dive"));
        WaitFor(() => In<StageStateOutro>());
        Assert.True(LevelScores.Instance.DiveFinish);
        Assert.Equal(1, Stage.m_numWipedout);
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
    }
}
