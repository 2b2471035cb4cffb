/*
 * Shows the player's best time and character portrait for the current round. Tutorials hide the
 * widget. Inside a show, the show round's best is used; otherwise the level's best is used.
 */
using UnityEngine;
 
public class IntroPlayerDetails : MonoBehaviour 
{
	public SpriteText m_label;
	public Renderer m_icon;
	
	// Use this for initialization
	void Start () 
	{
		GameManager gameManager = GameManager.Instance;
		if (gameManager!=null)
		{
			LevelData level = gameManager.CurrentLevel;
			if (level.m_type != ERoundType.Tutorial)
			{
				if (gameManager.CurrentShow != null)
				{
					// show text rather than actual times
					ShowRoundData showRound = gameManager.CurrentShow.GetRound(level.m_type);
					// Uses the round's character id and time in place of the level's.
					SetData(showRound.BestTimeCharacterID, showRound.ActualBestTime);
				}
				else
				{
					SetData(level.BestTimeCharacterID, level.BestTime);
				}
			}
			else
			{
				gameObject.SetActiveRecursively(false);
			}

		}
	}
	
	private void SetData(int characterID, float bestTime)
	{
		GameManager gameManager = GameManager.Instance;
		
		// Portrait fallback order: the recorded character, then the anonymous character, then the
		// current character.
		CharacterSelectionData characterData = gameManager.GetCharacter(characterID);
		if (characterData==null)
		{
			characterData = gameManager.GetAnonCharacter();
		}
		
		Texture portrait = (characterData!=null)?characterData.m_portrait:gameManager.CurrentCharacter.m_portrait;
		
		m_icon.material.mainTexture = portrait;
		// A time of zero or less shows the no-time text.
		m_label.Text = Language.Get("GUI_INGAME_YOURBEST") + " " + ((bestTime>0)?TimeUtils.GetTimeString(bestTime):TimeUtils.NoTimeString);		
	}
}
