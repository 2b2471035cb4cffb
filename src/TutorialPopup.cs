using System;
using UnityEngine;

/// <summary>
/// The popup DialogueManager shows: title, message, icon and Yes/No buttons. A button plays the
/// popup out, hides it and tells PopupClosed which was pressed.
/// </summary>
public class TutorialPopup : MonoBehaviour
{
    public SpriteText m_title;
    public SpriteText m_message;
    public SpriteText m_yesText;
    public SpriteText m_noText;
    /// <summary>
    /// Hidden when the popup has no No label, leaving Yes alone.
    /// </summary>
    public GameObject m_noButton;
    public Renderer m_icon;

    public event Action<bool> PopupClosed;

    private bool m_result;

    public void SetMessage(string message, string title)
    {
        UI.SetText(m_message, message);
        UI.SetText(m_title, title);
    }

    public void SetButtonText(string yes, string no)
    {
        UI.SetText(m_yesText, yes);
        bool hasNo = !string.IsNullOrEmpty(no);
        m_noButton.SetActiveRecursively(hasNo);
        if (hasNo)
        {
            UI.SetText(m_noText, no);
        }
    }

    /// <summary>
    /// An in-game popup may open while the race is paused, so its clips run on the clock that
    /// keeps going.
    /// </summary>
    public void SetIngame(bool ingame)
    {
        if (ingame)
        {
            IndependantClock.TrackAnimationRecursively(gameObject);
        }
    }

    /// <summary>
    /// The icon's texture, from Resources by its path; no path, no icon.
    /// </summary>
    public void SetIcon(string iconPath)
    {
        bool hasIcon = !string.IsNullOrEmpty(iconPath);
        m_icon.enabled = hasIcon;
        if (hasIcon)
        {
            m_icon.material.mainTexture = Resources.Load(iconPath) as Texture;
        }
    }

    private void Yes()
    {
        Close(true);
    }

    private void No()
    {
        Close(false);
    }

    private void Close(bool result)
    {
        m_result = result;
        UIManager.instance.enabled = false;
        IndependantClock.DoInvoke(Closed, Anim.Reverse(gameObject));
    }

    private void Closed()
    {
        gameObject.SetActiveRecursively(false);
        UIManager.instance.enabled = true;
        if (PopupClosed != null)
        {
            PopupClosed(m_result);
        }
    }
}
