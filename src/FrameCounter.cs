using UnityEngine; 


/// <summary>
/// Shows either a frames-per-second reading or a raw frame count in the attached GUI text.
/// </summary>
public class FrameCounter : MonoBehaviour
{
	/// <summary>
	/// The display cycles Fps, then Count, then None; ToggleDisplay does nothing while Count is
	/// running.
	/// </summary>
	enum DisplayType {eFps, eCount, eNone};
	
	private float updatePeriod = 0.5f;	
	
	const float COUNT_DUR = 10.0f;
	
	float nextUpdate 	= 0.0f;
	float frames 		= 0.0f;
	
	DisplayType type = DisplayType.eFps;
	
	float countStart = 0;

    public bool removeHead = false;
    
    void Start()
    {
		DontDestroyOnLoad(gameObject);
    }

    void Update()
    {        
		if(type == DisplayType.eCount)
		{
			// Counts frames for 10 real seconds, then hides the count, leaving the last value on
			// screen.
			if(Time.realtimeSinceStartup - countStart < COUNT_DUR)
			{
				this.guiText.text = "" + ++frames;
			}
			else
			{
				frames = 0.0f;
				type = DisplayType.eNone;
			}
		}
		else if(type == DisplayType.eFps)
		{
	        frames++;
	        float timeNow = Time.realtimeSinceStartup;
			// Carrying the overshoot into nextUpdate keeps each sample window near 0.5 s on
			// average; an overshoot of a whole window or more (a late start, a long frame) starts
			// the next window afresh.
			float delt = timeNow - nextUpdate;
			
	        if (delt >= 0)
	        {
	            // 30 frames in 0.5 s shows as 60.
	            guiText.text = (Mathf.Round(frames / updatePeriod) * 100.0f / 100.0f).ToString();
	            nextUpdate = timeNow + updatePeriod - (delt < updatePeriod ? delt : 0f);
	            frames = 0;
	        }
		}
    }
	
	public void ToggleDisplay()
	{
		frames = 0.0f;
		if(type == DisplayType.eFps)
		{
			type = DisplayType.eCount;
			countStart = Time.realtimeSinceStartup;
		}
		else if(type == DisplayType.eNone)
		{
			type = DisplayType.eFps;
	        nextUpdate = Time.realtimeSinceStartup + updatePeriod;
		}
	}
}
