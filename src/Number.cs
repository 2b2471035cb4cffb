using System.Globalization;
using System.Text;

/// <summary>
/// Whole numbers as the game writes them: with a comma between thousands ("12,500").
/// </summary>
public static class Number
{
    /// <summary>
    /// Reads a whole number, with or without thousands separators; an empty string reads as 0.
    /// </summary>
    public static int Parse(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return 0;
        }
        return int.Parse(text, NumberStyles.AllowThousands | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
    }

    public static string FormatThousand(int value)
    {
        return FormatThousand(value.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Puts a comma between each three digits of the whole part: "1234567" gives "1,234,567",
    /// "-1234.5" gives "-1,234.5".
    /// </summary>
    public static string FormatThousand(string number)
    {
        int start = number.StartsWith("-") ? 1 : 0;
        int end = number.IndexOf('.');
        StringBuilder text = new StringBuilder(number);
        for (int i = (end < 0 ? number.Length : end) - 3; i > start; i -= 3)
        {
            text.Insert(i, ',');
        }
        return text.ToString();
    }

    public static bool IsEven(int value)
    {
        return value % 2 == 0;
    }
}
