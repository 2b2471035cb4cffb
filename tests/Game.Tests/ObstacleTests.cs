using System.Linq;
using UnityEngine;
using Xunit;
using static ContestantTests;
using static RaceTests;

// The knockout round's obstacles, from the menu: their parts moved by the game's behaviours, the
// contestant knocked down by them through the engine stand-in's contacts.
public class ObstacleTests : GameTest
{
    static Transform Part(string name)
    {
        return GameObject.Find(name).transform;
    }

    /// A point on the part, which its moves and turns both carry.
    static Vector3 Place(string name)
    {
        return Part(name).TransformPoint(Vector3.up);
    }

    int Played(string clip)
    {
        return Log.Count(l => l.StartsWith("[audio] one-shot " + clip + " "));
    }

    /// Once the knocked-down contestant rests, a key gets it up.
    static void GetUp()
    {
        for (int i = 0; i < 10 && RagdollBlend.activePlayer.mRagdoll; i++)
        {
            Wait(0.5f);
            Key(KeyCode.RightArrow);
        }
        Assert.False(RagdollBlend.activePlayer.mRagdoll);
    }

    [Fact]
    public void TheKnockoutsObstaclesAreBuiltInTheLevelsOrderTheirPartsMoveAndTheSweeperKnocksTheContestantDown()
    {
        ToRound("KnockoutButton");
        ToRacing();
        Assert.Equal(new[] { "0) Bridge(Clone)", "1) Bridge(Clone)", "2) MovingPlatforms(Clone)", "3) ToppleTowers(Clone)", "4) Sweepers(Clone)", "5) Hurdles(Clone)" },
            Stage.CourseDescriptor.Obstacles.Select(obstacle => obstacle.name));
        string[] parts = { "HorizontalPlatform", "VerticalPlatform", "PathPlatform", "Ball", "Sweeper", "Weight", "Spider", "Pendulum", "Cog1" };
        Vector3[] before = parts.Select(Place).ToArray();
        Wait(1f);
        for (int i = 0; i < parts.Length; i++)
        {
            Assert.NotEqual(before[i], Place(parts[i]));
        }

        // Raced into, the sweeper knocks the contestant down: a ragdoll with the pain face and an
        // impact score.
        Key(KeyCode.RightArrow, 3);
        WaitFor(() => RagdollBlend.activePlayer.mRagdoll);
        Assert.Equal("Sweeper", RagdollBlend.activePlayer.m_lastImpactObject.name);
        CharacterMoodData face = Stage.Character.GetComponentInChildren<CharacterMoodData>();
        WaitFor(() => face.GetMood() == ECharacterMood.Pain, 0.5f);
        WaitFor(() => Splash("SCORE_IMPACT_"), 1f);
    }

    [Fact]
    public void ThePuncherPunchesWhileItsWeightIsDownAndUnderTheSlowTimeHatTheObstaclesMoveAtHalfSpeed()
    {
        ToRound("KnockoutButton", () =>
        {
            Assert.True(UIScrollList.Drag("HatList", 4));
            Wait(0.5f);
            Press("HatBuySC");
        });
        ToRacing();

        // The weight up, the puncher rests back; the weight down (more than yy below the puncher),
        // it punches out to its distance, once, with its clip, stays out, and goes back once the
        // weight is up again.
        Transform puncher = Part("Puncher");
        Transform weight = Part("Weight");
        WaitFor(() => weight.position.y > 2.5f && puncher.rigidbody.velocity == Vector3.zero, 5f);
        Assert.Equal(1.6f, puncher.position.z, 1);
        int punches = Played("Punch");
        WaitFor(() => weight.position.y < 2.5f, 3f);
        WaitFor(() => puncher.position.z <= -0.6f, 0.5f);
        Wait(1f);
        Assert.Equal(-0.6f, puncher.position.z, 1);
        Assert.Equal(punches + 1, Played("Punch"));
        WaitFor(() => weight.position.y > 2.5f, 2f);
        WaitFor(() => puncher.position.z >= 1.6f, 2f);
        Assert.Equal(Vector3.zero, puncher.rigidbody.velocity);

        // Under the hat's slow time the sweeper sweeps at half its speed, and the rolling ball's
        // animation plays at half speed.
        Assert.Equal(2.5f, Part("Sweeper").rigidbody.velocity.magnitude, 3);
        Press("PowerButton", 1f);
        Assert.Equal(0.5f, TimeManager.TimeScale);
        Wait(0.1f);
        Assert.Equal(1.25f, Part("Sweeper").rigidbody.velocity.magnitude, 3);
        Assert.Equal(0.5f, Part("Ball").animation["BallRoll"].speed);
    }

    [Fact]
    public void TheLiftRisesWhileTheContestantIsOnItAndThePathPlatformGoesRoundItsPointsSolidOnlyAboveTheWater()
    {
        ToRound("KnockoutButton");
        ToRacing();

        // Round its four points: right along the bottom, up, left along the top, down; a dynamic
        // object above the water's level, part of the scenery below it.
        Transform path = Part("PathPlatform");
        WaitFor(() => path.position.y < 0f && path.rigidbody.velocity.x > 0f, 7f);
        Assert.Equal(LayerMask.NameToLayer("Environment"), path.gameObject.layer);
        WaitFor(() => path.rigidbody.velocity.y > 0f, 3f);
        WaitFor(() => path.position.y >= 0f, 1f);
        Assert.Equal(LayerMask.NameToLayer("DynamicObject"), path.gameObject.layer);
        WaitFor(() => path.rigidbody.velocity.x < 0f, 2f);
        Assert.Equal(0.6f, path.position.y, 1);

        // The lift rises while the contestant is in its trigger, up to its distance at most, and
        // sinks back once it has gone.
        Transform lift = Part("Lift");
        float bottom = lift.position.y;
        Key(KeyCode.RightArrow, 2);
        WaitFor(() => Part("LiftTrigger").GetComponent<TutorialContains>().containsPlayer);
        Wait(0.2f);
        Assert.Equal(1f, lift.rigidbody.velocity.y);
        Assert.True(Contestant.y > 0.85f);
        WaitFor(() => !Part("LiftTrigger").GetComponent<TutorialContains>().containsPlayer, 2f);
        Assert.Equal(0.4f, lift.position.y - bottom, 1);
        Assert.Equal(-1f, lift.rigidbody.velocity.y);
        WaitFor(() => lift.rigidbody.velocity.y == 0f, 1f);
        Assert.InRange(lift.position.y, bottom - 0.05f, bottom);
    }

    [Fact]
    public void OnALiftRisingFasterThanTheUnsteadySpeedTheContestantStaysUnsteadyTillItStops()
    {
        ToRound("KnockoutButton");
        ToRacing();
        Transform lift = Part("Lift");
        lift.GetComponent<Lift>().speed = 2f;
        PlayerController player = Stage.Character.GetComponent<PlayerController>();
        Key(KeyCode.RightArrow);
        WaitFor(() => lift.rigidbody.velocity.y > 0f);
        WaitFor(() => player.IsUnsteady, 0.2f);

        // Unsteady while it rises; it does not go back to stable until the lift stops.
        int frames = 0;
        while (lift.rigidbody.velocity.y > 0f)
        {
            Assert.True(player.IsUnsteady);
            Engine.Frame();
            frames++;
        }
        Assert.True(frames > 3);
    }

    [Fact]
    public void TheToppleTowersFallOnceTheContestantReachesTheLastSoAWalkerWipesOutAndItsSkipStartsTheNextAttempt()
    {
        ToRound("KnockoutButton");
        ToRacing();

        // The rolling ball's roll plays from its loop's start until it splashes into the water.
        AudioSource ball = Part("Ball").audio;
        WaitFor(() => ball.isPlaying, 5f);
        Assert.Equal("BallRoll", ball.clip.name);
        int splashes = Played("BallSplash");
        WaitFor(() => Played("BallSplash") > splashes, 5f);
        Assert.False(ball.isPlaying);

        // The towers hold until the contestant enters the last one's trigger; then they fall, with
        // one hit sound, and splash into the water. Walking, the contestant falls with them.
        Transform[] pads = { Part("Pad1"), Part("Pad2"), Part("Pad3"), Part("Pad4") };
        Key(KeyCode.RightArrow);
        WaitFor(() => Contestant.x > pads[2].position.x);
        Assert.All(pads, pad => Assert.True(pad.rigidbody.isKinematic));
        Assert.Equal(0, Played("TowerHit"));
        WaitFor(() => !pads[3].rigidbody.isKinematic, 3f);
        Assert.All(pads, pad => Assert.False(pad.rigidbody.isKinematic));
        Assert.Equal(1, Played("TowerHit"));
        WaitFor(() => pads.All(pad => pad.audio.isPlaying), 1f);
        Assert.All(pads, pad => Assert.Equal("TowerSplash", pad.audio.clip.name));
        WaitFor(() => Shown("WipeoutScreen(Clone)"));
        // The contestant fell through the pool's water: a big splash, with its sound, and the
        // water's surface splash.
        Assert.True(Shown("PooledParticles/BigSplash(Clone)") && Shown("PooledParticles/WaterSurfaceSplash(Clone)"));
        Assert.Equal(1, Played("BigSplash"));
        Assert.Equal(1, Stage.m_numWipedout);

        // A knockout's wipe-out skipped: the round starts again, at its second attempt.
        Press("SkipHammer", 3f);
        WaitFor(() => In<StageStateRacing>());
        Assert.Equal("GUI_INGAME_ATTEMPT_2", Text("KnockoutStartObstacle(Clone)/Attempts"));
    }

    [Fact]
    public void KnockedDownAtAHurdleTheRagdollPassesItsCogsAndTheContestantGetsUpClearOfIt()
    {
        ToRound("KnockoutButton");
        ToRacing();
        Key(KeyCode.RightArrow, 3);
        WaitFor(() => RagdollBlend.activePlayer.mRagdoll);
        GetUp();

        // Walking into the first cog: knocked down beside it. Half a second into the ragdoll the
        // cogs let it through; a second up, they stop the contestant again.
        Key(KeyCode.LeftArrow, 2);
        Transform cog = Part("Cog1");
        Transform[] cogs = { cog, Part("Cog2") };
        WaitFor(() => RagdollBlend.activePlayer.mRagdoll);
        Assert.Equal("Cog1", RagdollBlend.activePlayer.m_lastImpactObject.name);
        Wait(0.4f);
        Assert.Equal(16, cog.gameObject.layer);
        Wait(0.2f);
        Assert.All(cogs, c => Assert.Equal(LayerMask.NameToLayer("Environment"), c.gameObject.layer));

        // It gets up clear of the cog: its radius and about a metre from it.
        Assert.InRange(Contestant.x, cog.position.x - 1f, cog.position.x + 1f);
        GetUp();
        Input.HoldKey(KeyCode.LeftShift, false);
        Assert.False(Contestant.x > cog.position.x - 1.35f && Contestant.x < cog.position.x + 1.1f);
        Wait(0.9f);
        Assert.Equal(LayerMask.NameToLayer("Environment"), cog.gameObject.layer);
        Wait(0.2f);
        Assert.All(cogs, c => Assert.Equal(16, c.gameObject.layer));
    }
}
