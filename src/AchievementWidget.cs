/*
 * Displays one achievement. SetData stores the achievement and the background choice, then Refresh
 * writes the title, description, points, background animation, icon texture and percentage into
 * whichever display fields are assigned, skipping any that are null. Text comes from Language.Get,
 * with keys built from the achievement id. Refresh also runs on OnEnable and does nothing while no
 * achievement is set.
 */
using UnityEngine;

public class AchievementWidget : MonoBehaviour
{
    private Achievement m_achievement;
    private bool m_altBackground;

    public SpriteText m_title;
    public SpriteText m_description;
    public SpriteText m_points;
    public SpriteText m_percentage;
    public PackedSprite m_background;
    public Renderer m_icon;
    public bool m_alwaysShowIcon;

    public void SetData(Achievement achievement, bool altBackground)
    {
        m_achievement = achievement;
        m_altBackground = altBackground;

        Refresh();
    }

    private void Refresh()
    {
        if(m_achievement != null)
        {
            string id = m_achievement.id;

            if(m_title != null)
            {
                m_title.Text = Language.Get(id + "_title");
            }

            if (m_description != null)
            {
                // The key suffix follows completion, so the description switches to its earned
                // text once the achievement is completed.
                m_description.Text = Language.Get(id + ( m_achievement.isCompleted ? "_earned" : "_unearned" ) );
            }

            if (m_points != null)
            {
                m_points.Text = m_achievement.points.ToString();
            }

            if (m_background != null)
            {
                // altBackground selects animation 1 and otherwise 0, and that animation is also
                // made the default.
                m_background.defaultAnim = m_altBackground ? 1 : 0;
                m_background.PlayAnim(m_background.defaultAnim);
            }

            string percent = string.Empty;
            string icon = string.Empty;

            // If completed
            if (m_achievement.isCompleted || m_alwaysShowIcon)
            {
                icon = "Achievements/ico_ach_" + id;
            }

            // If not completed
            if (!m_achievement.isCompleted)
            {
                if (m_achievement.maxValue == 1)
                {
                    if(!m_alwaysShowIcon)
                    { 
                        icon = "Achievements/ico_LockedAch";
                    }
                }
                else
                {
                    percent = ((int)m_achievement.Percent).ToString() + "%";
                }
            }

            // An empty icon path leaves the current material and texture untouched.
            if (m_icon != null && icon.Length > 0)
            {
                // A copy of the material is made so changing the texture does not affect other
                // widgets sharing it; the copy made by the previous refresh is destroyed.
                Material previous = m_icon.material;
                m_icon.material = new Material(previous);
                Destroy(previous);
                m_icon.material.mainTexture = Resources.Load(icon) as Texture2D;
            }

            if(m_percentage != null)
            {
                // Set even when empty, which clears the text left by an earlier refresh.
                m_percentage.Text = percent;
            }
        }
    }

    /// <summary>
    /// Re-applies the data whenever the object is activated, so the toast refreshes again when it
    /// is activated right after SetData.
    /// </summary>
    private void OnEnable()
    {
        Refresh();
    }
}
