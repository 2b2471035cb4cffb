/*
 * At start, fills in the current level's display name and its round type text.
 */
using UnityEngine;
 
public class IntroLevelName : MonoBehaviour 
{
	public SpriteText m_levelName;
	public SpriteText m_roundName;
	
	// Use this for initialization
	void Start () 
	{
		m_levelName.Text = GameManager.Instance.CurrentLevel.DisplayName;
		m_roundName.Text = RoundInfo.GetRoundTypeString(GameManager.Instance.CurrentLevel);
	}
	

}
