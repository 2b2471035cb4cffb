using UnityEngine;

public static class UI
{
    /// <summary>
    /// Plays the press of the button just tapped (the UI kit's focus, or the control it sits on)
    /// and returns how long that takes: the wait before acting on the press, 0 for a control with
    /// no press to play.
    /// </summary>
    public static float HandleButtonPress()
    {
        for (Transform t = UIManager.instance.FocusTransform; t != null; t = t.parent)
        {
            Button button = t.GetComponent<Button>();
            if (button != null)
            {
                return button.PlayPress();
            }
        }
        return 0f;
    }

    /// <summary>
    /// The daily gift is due once the gift time in the player's data has come.
    /// </summary>
    public static bool IsDailyGiftActive()
    {
        return System.DateTime.Now >= GameManager.Instance.m_userData.m_giftTime2;
    }

    /// <summary>
    /// Shows the text for a key (or the text itself when localise is false), in capitals when
    /// upperCase is set.
    /// </summary>
    public static void SetText(SpriteText label, string text, bool localise = true, bool upperCase = false)
    {
        text = localise ? Language.Get(text) : text;
        label.Text = upperCase ? text.ToUpper() : text;
    }
}
