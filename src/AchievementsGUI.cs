/*
 * Builds the achievements page on Start. It adds one widget from m_listItemPrefab to the scroll
 * list for each achievement, then positions the items. It then shows the mean of all Percent
 * values as the overall figure.
 */
using UnityEngine;
using System.Collections.Generic;

public class AchievementsGUI : UIPage
{
    public UIScrollList m_scrollList;
    public GameObject m_listItemPrefab;
    public SpriteText m_overallText;

	// Use this for initialization
	private  void Start ()
    {
        ShowBackButton(true, false);

        AchievementManager manager = AchievementManager.Instance;
        float totalPercent = 0.0f;
        List<Achievement> achievements = manager.Achievements;
        for(int i = 0; i < achievements.Count; ++i)
        {
            GameObject widget = (GameObject)Object.Instantiate(m_listItemPrefab);
            AchievementWidget widgetScript = widget.GetComponent<AchievementWidget>();
            m_scrollList.AddItem(widget);

            Achievement achievement = achievements[i];
            // Even indices, meaning the first, third and later rows, get the alternate background.
            widgetScript.SetData(achievement, (i % 2) == 0 ? true : false);
            totalPercent += achievement.Percent;
        }

        m_scrollList.PositionItems();

        // Update overall totals
        totalPercent /= achievements.Count;
        m_overallText.Text = string.Format("{0}: {1}%", Language.Get("GUI_ACHIEVEMENTS_OVERALL"), (int)totalPercent);
	}
}
