/*
 * Animates a SpriteText counting from one integer to another over a duration and formats each
 * frame's value with thousand separators. The static helpers add or reuse a ticker component on
 * the text's object and start it after an optional delay through Invoke. StopTicker jumps every
 * attached ticker to its final value. In the scale mode used by TickDown, the ticker also pulses
 * the text alpha and loops a tick sound that fades over the last half second, and it destroys
 * itself when it finishes.
 */
using UnityEngine;

public class NumberTicker : MonoBehaviour
{
	static public NumberTicker TickDown(SpriteText t, int fromValue, float duration, float initialDelay)
	{
		// From and to are the same here, so a new ticker only pulses and plays sound. Reusing a
		// running ticker changes that: one at 500 heading for 1000, called with 200 and no delay,
		// counts 500 down to 200.
		NumberTicker ticker = TickNumber(t, fromValue, fromValue, duration, initialDelay);
		if (ticker)
		{
			ticker.animateScale = true;
		}
		return ticker;
	}
	
	static public NumberTicker TickNumber(SpriteText t, int fromValue, int toValue, float duration, float initialDelay)
	{
		if (!t)
		{
			return null;
		}

		NumberTicker existing = t.GetComponent<NumberTicker>();
		NumberTicker ticker;
		// A ticker is reused only when there is no delay. A delayed call adds a second component,
		// which StopTicker also handles because it loops over all of them.
		if (existing && initialDelay == 0.0f)
		{
			// Use existing
			fromValue = existing.GetValue();
			ticker = existing;
		}
		else
		{
			// Create new and configure
			ticker = t.gameObject.AddComponent<NumberTicker>();
			ticker.scale = t.transform.localScale;
		}
		ticker.m_text = t;
		ticker.fromValue = fromValue;
		ticker.time = 0.0f;
		ticker.toValue = toValue;
		ticker.toTime = duration;
		ticker.Invoke("StartTicking", initialDelay);
		
		if (!existing)
		{
			t.Text = Number.FormatThousand(fromValue.ToString());
		}
		
		return ticker;
	}
	
	static public void StopTicker(SpriteText t)
	{
		NumberTicker[] tickers = t.GetComponents<NumberTicker>();
		foreach (NumberTicker ticker in tickers)
		{
			t.Text = Number.FormatThousand(ticker.toValue.ToString());
			if (ticker.animateScale)
			{
				// Restore scale
				Color c = ticker.m_text.color;
				c.a = 1.0f;
				ticker.m_text.color = c;
				t.transform.localScale = ticker.scale;
			}
			Destroy(ticker);
		}
	}

	int GetValue()
	{
		// Linear interpolation truncated toward zero. For example, from 100 to 200 with time 0.5
		// of toTime 2 gives 100 + (int)25 = 125.
		return fromValue + (int)((toValue - fromValue) * time / toTime);
	}
	
	void StartTicking()
	{
		m_active = true;
	}

	void OnDestroy()
	{
		AudioSource source = this.GetComponent<AudioSource>();
		if (source)
		{
			Destroy(source);
		}
	}
	
	// Update is called once per frame
	void Update()
	{
		if (m_active)
		{
			// Clamping to toTime makes the last frame land exactly on toValue and lets the
			// equality check below fire.
			time = Mathf.Min(toTime, time + Time.deltaTime);
			
			if (animateScale && LevelSoundManager.Instance)
			{
				AudioSource source = this.GetComponent<AudioSource>();
				if (!source)
				{
					source = gameObject.AddComponent<AudioSource>();
					source.loop = true;
					source.clip = LevelSoundManager.Instance.MoneyTickSound;
					source.Play();
				}

				if (source)
				{
					// Fade
					source.volume = Mathf.Clamp01((toTime - time) / 0.5f);
				}
			}

			string value = GetValue().ToString();
			if (animateScale)
			{
				Color c = m_text.color;
				// Alpha oscillates between 0.4 and 1.0.
				c.a = Mathf.Cos((toTime - time) * 40.0f) * 0.3f + 0.7f;
				m_text.color = c;
			}
			m_text.Text = Number.FormatThousand(value);
			if (time == toTime)
			{
				if (animateScale)
				{
					// Restore scale
					m_text.transform.localScale = scale;
				}
				Destroy(this);
			}
		}
	}
	

    /// <summary>
    /// Pauses the tick sound on suspend and resumes it only if ticking had started.
    /// </summary>
    void OnApplicationPause(bool _pause)
    {
		if(audio != null) {
	        if (_pause)
	            audio.Pause();
	        else if (m_active)
	            audio.Play();
		}
    }

	private SpriteText m_text;
	private int fromValue;
	private int toValue;
	private float time;
	private float toTime;
	private bool m_active = false;
	private Vector3 scale;
	private bool animateScale;
}
