/*
 * Checks hats' powers on their own, outside a race: each hat prefab is instantiated and its
 * PowerupEvent routed to Told, which logs every start and end and answers with m_used, so each
 * test decides whether the power is taken up.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class PowerupTests : GameTest
{
    readonly List<string> m_told = new List<string>();
    bool m_used;

    // The controller (PlayerController) told of each start and end, answering whether the power is used.
    bool Told(PowerupType type, bool start, float value, float secondaryValue)
    {
        m_told.Add(type + (start ? " starts at " : " ends at ") + value);
        // With m_used false, the timed hat's TriggerPower returns false and it neither runs nor
        // cools down.
        return m_used;
    }

    // A hat put on in the race, as CharacterMoodData.CreateHat and PlayerController.SetPowerup do.
    Powerup PutOn(string hat)
    {
        Powerup power = (Object.Instantiate(Resources.Load(hat)) as GameObject).GetComponent<Powerup>();
        power.PowerupEvent += Told;
        power.Setup(true);
        return power;
    }

    [Fact]
    public void ATimedPowerLastsItsTimeThenCoolsDownEvenOnTheNextHat()
    {
        m_used = true;
        Powerup hat = PutOn("Hats/SlowTimeHat");
        Assert.True(hat.TriggerPower());
        Assert.True(hat.IsActive);
        Wait(4.9f);
        Assert.Equal(new[] { "eSlowTime starts at 0.5" }, m_told);

        Wait(0.2f);
        Assert.Equal("eSlowTime ends at 0.5", m_told[1]);
        Assert.False(hat.IsActive);
        Assert.True(hat.IsCoolingDown);
        Assert.False(hat.TriggerPower());

        // The character respawns with a new hat: the cooldown goes on.
        Object.Destroy(hat.gameObject);
        // The cooldown began about 5.1 s in, so it is still on at 10.1 s and over by 15.2 s.
        Wait(5f);
        Powerup next = PutOn("Hats/SlowTimeHat");
        Assert.False(next.TriggerPower());
        Wait(5.1f);
        Assert.False(next.IsCoolingDown);
        Assert.True(next.TriggerPower());
        // The first hat's start and end, then the next hat's start.
        Assert.Equal(3, m_told.Count);
    }

    [Fact]
    public void APowerNotUsedStaysReadyAndAPassiveOneAlwaysApplies()
    {
        Powerup timed = PutOn("Hats/SlowTimeHat");
        Assert.False(timed.TriggerPower());
        Wait(6f);
        Assert.False(timed.IsActive);
        Assert.False(timed.IsCoolingDown);

        Powerup passive = PutOn("Hats/ImpactBoostHat");
        Assert.True(passive.TriggerPower());
        passive.Cooldown();
        Assert.True(passive.TriggerPower());
        Assert.Equal(2f, passive.Value);
        // The unused timed hat still told its start once; the passive hat's triggers told nothing.
        Assert.Equal(new[] { "eSlowTime starts at 0.5" }, m_told);
    }
}
