using UnityEngine;

/// <summary>
/// One row of a contestant list: name, time, portrait, flag colour, the knocked-out, qualified and
/// best-time marks, on the background of its colour index (0 and 1 alternate, 2 is the player).
/// </summary>
public class ContestantPanel : MonoBehaviour
{
    public SpriteText m_name;
    public SpriteText m_time;
    public Renderer m_portrait;
    public Renderer m_flag;
    public GameObject m_knockedOut;
    public GameObject m_qualified;
    public GameObject m_best;
    public Renderer m_background;
    public Material[] m_backgrounds;

    /// <summary>
    /// A time of 0 is no time: not run yet, or knocked out.
    /// </summary>
    public void Set(int colourIndex, ShowInfo.ContestantInfoData contestant, bool showBest)
    {
        m_name.Text = contestant.Name;
        m_time.Text = contestant.RoundTime > 0f ? TimeUtils.GetTimeString(contestant.RoundTime) : TimeUtils.NoTimeString;
        m_portrait.material.mainTexture = contestant.Portrait;
        m_flag.material.color = contestant.Colour;
        m_knockedOut.SetActiveRecursively(contestant.IsKO);
        m_qualified.SetActiveRecursively(contestant.IsQualified);
        m_best.SetActiveRecursively(showBest);
        m_background.material = m_backgrounds[colourIndex];
    }
}
