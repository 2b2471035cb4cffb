using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static RaceTests;
using Object = UnityEngine.Object;

// The wipe-out round's obstacles whose parts turn on hinges (motivator arms, rocking bridge and
// drum, swinging blade and log, flipping sticks, pistons, door), driven by their motors, springs and
// gravity through the engine stand-in, met by the contestant as a player runs it.
public class JointObstacleTests : GameTest
{
    static HingeJoint Hinge(string part)
    {
        return GameObject.Find(part).GetComponent<HingeJoint>();
    }

    static bool Ragdoll
    {
        get { return RagdollBlend.activePlayer.mRagdoll; }
    }

    /// After a fall into the gap (the second obstacle), the wipe-out screen and the obstacle
    /// skipped: the contestant stands at the start of the first hinged obstacle, the motivator.
    static void PastTheGap()
    {
        ToRound("WipeoutButton");
        ToRacing();
        Key(KeyCode.RightArrow, 2);
        WaitFor(() => Shown("WipeoutScreen(Clone)"));
        Press("SkipHammer", 2f);
        Press("SkipButton", 0.5f);
        Input.HoldKey(KeyCode.LeftShift, false);
    }

    [Fact]
    public void TheWipeoutRoundBuildsTheHingedObstaclesInTheirOrderTheirPartsTurnAndTheMotivatorKnocksDownAWalker()
    {
        PastTheGap();
        Assert.Equal(new[] { "0) Bridge(Clone)", "1) Gap(Clone)", "2) Motivator(Clone)", "3) Rockers(Clone)", "4) Swingers(Clone)", "5) Pistons(Clone)" },
            Stage.CourseDescriptor.Obstacles.Select(o => o.name));

        // Left alone, the drum turns, the blade and the log swing, the sticks flip, the piston
        // punches, the door opens and shuts.
        string[] parts = { "Drum", "Blade", "Log", "Flipsticks", "Punch", "Door" };
        float[] least = parts.Select(p => Hinge(p).angle).ToArray();
        float[] most = least.ToArray();
        for (int f = 0; f < 200; f++)
        {
            Engine.Frame();
            for (int i = 0; i < parts.Length; i++)
            {
                least[i] = Mathf.Min(least[i], Hinge(parts[i]).angle);
                most[i] = Mathf.Max(most[i], Hinge(parts[i]).angle);
            }
        }
        Assert.All(most.Zip(least, (a, b) => a - b), turned => Assert.True(turned > 5f));

        // Walking into the motivator, the contestant is swatted by its arm: a ragdoll with the pain
        // face and an impact score.
        Key(KeyCode.RightArrow);
        WaitFor(() => Ragdoll, 3f);
        CharacterMoodData face = Stage.Character.GetComponentInChildren<CharacterMoodData>();
        WaitFor(() => face.GetMood() == ECharacterMood.Pain, 0.5f);
        WaitFor(() => Object.FindObjectsOfType(typeof(SpriteText)).Cast<SpriteText>().Any(t => t.gameObject.active && t.Text.StartsWith("SCORE_IMPACT_")), 2f);
    }

    /// The part's hinge angle over the seconds' frames, the least or the most (by keep).
    static float Angle(string part, float seconds, Func<float, float, float> keep)
    {
        float kept = Hinge(part).angle;
        for (int f = 0; f < seconds * 50; f++)
        {
            Engine.Frame();
            kept = keep(kept, Hinge(part).angle);
        }
        return kept;
    }

    [Fact]
    public void TheMotivatorsArmsSwingAtAContestantWhoComesAndOneWhoLingersAndTheBridgeRocksUnderOne()
    {
        // The arm holds still until the contestant comes into its trigger, then swings down and
        // back up, and retracts to its rest.
        PastTheGap();
        Assert.Equal(0f, Angle("Arm", 1f, Mathf.Max));
        Key(KeyCode.RightArrow, 2);
        WaitFor(() => Contestant.x > 5.5f);
        Input.HoldKey(KeyCode.LeftShift, false);
        WaitFor(() => Hinge("Arm").angle > 135f, 2f);

        // Stopped at the edge of the lingering spot beyond the gap, the other arm stays up for
        // three seconds, then drives down to its limit, half a turn, and holds there; walked on,
        // the contestant meets it.
        Assert.True(Angle("Lingerer", 2f, Mathf.Min) > -5f);
        WaitFor(() => Mathf.Abs(Hinge("Lingerer").angle) > 179f, 3f);
        Wait(1f);
        Assert.True(Mathf.Abs(Hinge("Lingerer").angle) > 179f);
        Key(KeyCode.RightArrow);
        WaitFor(() => Ragdoll, 1f);
        WaitFor(() => Hinge("Arm").angle == 0f, 4f);

        // Up again and on, the bridge rocks both ways under the contestant, and levels once it
        // has gone.
        // Still until then, it was silent; each way it rocks, its seesaw's creak plays.
        Input.QueueTap(700, 400);
        Engine.RunFrames(2);
        Key(KeyCode.RightArrow);
        Assert.DoesNotContain(Log, l => l.StartsWith("[audio] one-shot Seesaw "));
        WaitFor(() => Contestant.x > 11.5f, 5f);
        Assert.True(Angle("Bridge", 0.5f, Mathf.Min) < -15f);
        Assert.True(Angle("Bridge", 0.5f, Mathf.Max) > 15f);
        Assert.True(Log.Count(l => l.StartsWith("[audio] one-shot Seesaw ")) >= 2);
        WaitFor(() => Contestant.x > 14f, 5f);
        WaitFor(() => Mathf.Abs(Hinge("Bridge").angle) < 1f, 3f);
        // The contestant gone, the lingering arm is back up.
        WaitFor(() => Hinge("Lingerer").angle == 0f, 1f);
    }

    [Fact]
    public void ThePistonPunchesUpForItsTimeThenDropsForARandomOneAndStaysDownWhileTheContestantIsARagdoll()
    {
        // Up (turned past 30 degrees) for a second, down for one and a half to two and a half.
        ToRound("WipeoutButton");
        ToRacing();
        WaitFor(() => Hinge("Punch").angle < 30f, 5f);
        WaitFor(() => Hinge("Punch").angle > 30f, 5f);
        float rose = Time.time;
        WaitFor(() => Hinge("Punch").angle < 30f, 2f);
        Assert.InRange(Time.time - rose, 0.9f, 1.2f);
        float fell = Time.time;
        WaitFor(() => Hinge("Punch").angle > 30f, 3f);
        Assert.InRange(Time.time - fell, 1.4f, 2.6f);
        // The Nana piston beside it, its trigger not reached, stays silent.
        Assert.False(GameObject.Find("Nana").audio.isPlaying);

        // While the contestant lies a ragdoll (from a dive), the piston drops and stays down; the
        // contestant up again, it waits its recover time and its first delay before it punches.
        Key(KeyCode.RightArrow, 2);
        Wait(0.5f);
        Key(KeyCode.UpArrow);
        Key(KeyCode.DownArrow);
        WaitFor(() => Ragdoll, 3f);
        Input.HoldKey(KeyCode.LeftShift, false);
        Wait(0.3f);
        Assert.True(Angle("Punch", 3f, Mathf.Max) < 15f);
        Input.QueueTap(700, 400);
        WaitFor(() => !Ragdoll, 1f);
        Assert.True(Angle("Punch", 1.8f, Mathf.Max) < 15f);
        WaitFor(() => Hinge("Punch").angle > 30f, 1f);
    }
}
