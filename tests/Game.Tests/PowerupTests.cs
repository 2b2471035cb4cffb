using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class PowerupTests : GameTest
{
    readonly List<string> m_told = new List<string>();

    // A hat put on in the race (CharacterMoodData.CreateHat), its controller (PlayerController)
    // told of each start and end and answering whether the power is used.
    Powerup PutOn(string hat, bool used)
    {
        Powerup power = (Object.Instantiate(Resources.Load(hat)) as GameObject).GetComponent<Powerup>();
        power.Setup(true);
        power.PowerupEvent += (type, start, value, secondary) =>
        {
            m_told.Add(type + (start ? " starts at " : " ends at ") + value);
            return used;
        };
        return power;
    }

    [Fact]
    public void ATimedPowerLastsItsTimeThenCoolsDownEvenOnTheNextHat()
    {
        Powerup hat = PutOn("Hats/SlowTimeHat", true);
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
        Wait(5f);
        Powerup next = PutOn("Hats/SlowTimeHat", true);
        Assert.False(next.TriggerPower());
        Wait(5.1f);
        Assert.False(next.IsCoolingDown);
        Assert.True(next.TriggerPower());
        Assert.Equal(3, m_told.Count);
    }

    [Fact]
    public void APowerNotUsedStaysReadyAndAPassiveOneAlwaysApplies()
    {
        Powerup timed = PutOn("Hats/SlowTimeHat", false);
        Assert.False(timed.TriggerPower());
        Wait(6f);
        Assert.False(timed.IsActive);
        Assert.False(timed.IsCoolingDown);

        Powerup passive = PutOn("Hats/ImpactBoostHat", true);
        Assert.True(passive.TriggerPower());
        passive.Cooldown();
        Assert.True(passive.TriggerPower());
        Assert.Equal(2f, passive.Value);
        Assert.Equal(new[] { "eSlowTime starts at 0.5" }, m_told);
    }
}
