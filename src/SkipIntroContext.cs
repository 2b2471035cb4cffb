/*
 * Shows the intro objects and a skip label when OnShowStart is called, then swaps to the outro
 * objects and a next label on OnShowEnd.
 */
using UnityEngine;

public class SkipIntroContext : MonoBehaviour
{
    public GameObject m_introObjects, m_outroObjects;

    public SpriteText m_skipText;

    void OnShowStart()
    {
        m_introObjects.SetActiveRecursively(true);
        m_outroObjects.SetActiveRecursively(false);

        m_skipText.Text = Language.Get("GUI_INGAME_SKIP");
    }
    void OnShowEnd()
    {
        m_introObjects.SetActiveRecursively(false);
        m_outroObjects.SetActiveRecursively(true);

        m_skipText.Text = Language.Get("GUI_INGAME_NEXT");
    }

}
