/*
 * Shows the player's last time for the current round on a label and turns on a marker when that
 * time beats the stored best. The time comes from the current show's round, or from the current
 * level when no show is active. Tutorial rounds inside a show display nothing.
 */
using UnityEngine;

public class OutroPlayerDetails : MonoBehaviour {

	public SpriteText m_timeText;
	
	public Renderer m_isBestRenderer;
	
	void Start () {
		
		GameManager data = GameManager.Instance;
		if(data != null)
		{
			if(data.CurrentShow != null)
			{
				if(data.CurrentLevel.m_type != ERoundType.Tutorial)
				{
					ShowRoundData round = data.CurrentShow.GetRound(data.CurrentLevel.m_type);
					SetData(round.LastTime, round.BestTime);
				}
				else
				{
				}
			}
			else
			{
		    	LevelData iLevelData = data.CurrentLevel;
		    	SetData(iLevelData.m_lastTime, iLevelData.BestTime);
			}
		}
	}

	void SetData(float time, float bestTime) {
		m_timeText.Text = Language.Get("GUI_INGAME_YOURTIME") +" " + (time > 0f ? TimeUtils.GetTimeString(time) : TimeUtils.NoTimeString);
		
		// A time of 42.5 with best 45 lights the marker. A best of 0 means no best is recorded, so
		// any positive time counts, while a time of 0 shows NoTimeString and no marker.
		m_isBestRenderer.enabled =  (time > 0 && (bestTime == 0 || time < bestTime));
	}
}
