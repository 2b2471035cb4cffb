/*
 * Checks the game's small helpers directly, with no engine started since the class is not built on
 * GameTest. It covers reading and writing numbers with thousands separators, minute and second
 * strings, a picker that draws without repeats, and the fallback of the language lookup.
 */
using System.Collections.Generic;
using Xunit;

public class HelperTests
{
    [Fact]
    public void NumbersReadAndWriteWithThousandsSeparators()
    {
        // An empty string reads as 0 rather than failing.
        Assert.Equal(0, Number.Parse(""));
        Assert.Equal(12500, Number.Parse("12,500"));
        Assert.Equal(-40, Number.Parse("-40"));
        Assert.Equal("999", Number.FormatThousand(999));
        Assert.Equal("1,234,567", Number.FormatThousand(1234567));
        Assert.Equal("-1,234.5", Number.FormatThousand("-1234.5"));
    }

    [Fact]
    public void TimesShowMinutesSecondsAndHundredthsRoundedOrCut()
    {
        Assert.Equal("1:05:46", TimeUtils.GetTimeString(65.456f));
        Assert.Equal("1:05:45", TimeUtils.GetTimeString(65.456f, false));
        // Rounded, 59.996 becomes 60.00 seconds and carries into the minutes as "1:00:00"; cut
        // instead, it stays "0:59:99".
        Assert.Equal("1:00:00", TimeUtils.GetTimeString(59.996f));
        Assert.Equal("0:59:99", TimeUtils.GetTimeString(59.996f, false));
    }

    [Fact]
    public void RandomSelectionDrawsEachValueOnceUntilReset()
    {
        RandomSelection selection = new RandomSelection();
        // Both ends count, so the draws are 2, 3, 4 and 5, four in all, as the sorted list shows.
        selection.Init(2, 5);
        List<int> drawn = new List<int>();
        while (!selection.IsExhausted)
        {
            drawn.Add(selection.PickValue());
        }
        drawn.Sort();
        Assert.Equal(new[] { 2, 3, 4, 5 }, drawn);
        selection.Reset();
        Assert.False(selection.IsExhausted);
    }

    [Fact]
    public void LanguageGivesTheKeyItselfWithoutText()
    {
        Assert.Equal("UI_FASTEST_TIME", Language.Get("UI_FASTEST_TIME"));
    }
}
