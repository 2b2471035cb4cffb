/*
 * Fills in a friend's name, best show time and character portrait from the current show. It
 * prefers the closest faster friend, falls back to the fastest friend, and leaves the widgets
 * unchanged if neither exists.
 */
using UnityEngine;
 
public class IntroFriendDetails : MonoBehaviour 
{
	public SpriteText m_label;
	public Renderer m_icon;
	
	// Use this for initialization
	void Start () 
	{
		GameManager gameManager = GameManager.Instance;
		if (gameManager!=null && gameManager.CurrentShow!=null)
		{
			ShowData showData = gameManager.CurrentShow;
			ShowData.FriendData friendData = (showData.m_closestFasterFriend!=null)?showData.m_closestFasterFriend:showData.m_fastestFriend;

			if (friendData != null)
			{
				// The label reads as the name, a colon, then the formatted time.
				m_label.Text = friendData.m_playerName + ": " + TimeUtils.GetTimeString(friendData.m_bestShowTime);
				CharacterSelectionData character = GameManager.Instance.GetCharacter(friendData.m_characterID);
				if (character != null)
				{
					m_icon.material.mainTexture = character.m_portrait;
				}
			}
		}
	}
}
