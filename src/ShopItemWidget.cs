/*
 * Displays one shop item's icon, its "count/max" or "MAX!" label, a slider position looked up from
 * m_values by count, and a max marker. Set must be called with the item before anything is drawn.
 * Start, one frame later, and OnEnable redraw instantly, and OnItemUpdated redraws with animation
 * only for the same item.
 */
using UnityEngine;
using System.Collections;

public class ShopItemWidget : MonoBehaviour
{
    private ItemDataBank.ShopItem m_item;
    public SpriteText m_countText;
    public Renderer m_maxRenderer;
    public float m_sliderAnimTime = 0.5f;

	public UISlider m_slider;
    public float[] m_values;

    /// <summary>
    /// Waiting one frame gives Set a chance to run before the first draw.
    /// </summary>
    private IEnumerator Start()
    {
        yield return null;
        if (m_item != null)
        {
            Refresh(false);
        }
    }

    private void OnEnable()
    {
        if(m_item != null)
        {
            Refresh(false);
        }
    }

    public void Set(ItemDataBank.ShopItem item)
    {
        m_item = item;
    }

    /// <summary>
    /// Dereferences m_item, so callers check it for null first.
    /// </summary>
    private void Refresh(bool animated)
    {
        Refresh(animated, m_item.Count, m_item.MaxCount);
    }

    private void Refresh(bool animated, float count, float max)
	{
        // Stops any slider animation still running so that two animations never drive the slider
        // at once.
        StopAllCoroutines();

        // icon
		if(m_item != null)
		{
            if(m_item.IconMaterial != null)
            {
                renderer.material = m_item.IconMaterial;
            }
            else
            {
                Debug.LogWarning("Using texture, can a material be supplied instead?");
                renderer.material.mainTexture = m_item.Icon;
            }
		}

        // count
        if (m_countText != null)
        {
            // Uses exact equality, so 5 of 5 shows "MAX!" and 3 of 5 shows "3/5".
            m_countText.Text = (count == max ? "MAX!" : string.Format("{0}/{1}", count, max));
        }

        // update buybar
        if (m_slider != null)
        {
            if(count >= 0 && m_values.Length > 0)
            {
                // Count is truncated and clamped into m_values. For example, with 5 values a count
                // of 2.9 reads index 2 and a count of 7 reads index 4. A negative count hides the
                // slider.
                var val = m_values[Mathf.Clamp((int)count, 0, m_values.Length-1)];
                m_slider.gameObject.SetActiveRecursively(true);
                if(animated)
                {
                    StartCoroutine(AnimateSlider(val, m_sliderAnimTime));
                }
                else
                {
                    m_slider.Value = val;
                }
            }
            else
            {
                m_slider.gameObject.SetActiveRecursively(false);
            }
        }


        if (m_maxRenderer != null)
        {
            var isMax = count == max;
            m_maxRenderer.enabled = isMax;
            // When the item reaches max with animation, the marker fades in from transparent to
            // its original colour and gets a scale punch.
            if(animated && isMax)
            {
                var maxText = m_maxRenderer.GetComponent<SpriteText>();
                Color col = maxText.Color;
                col.a = 0.0f;
                Color orig = maxText.Color;
                maxText.Color = col;

                FadeTextAlpha.Do(maxText, EZAnimation.ANIM_MODE.To, orig, EZAnimation.cubicInOut, 0.1f, m_sliderAnimTime);
                PunchScale.Do(maxText.gameObject, Vector3.one * 0.2f, 1.5f, m_sliderAnimTime);
            }
        }




	}

    /// <summary>
    /// Moves the slider linearly by a per-second rate, then snaps to the target to remove any frame
    /// overshoot. For example, going from 0.2 to 0.8 over 0.5 s moves 1.2 per second.
    /// </summary>
    private IEnumerator AnimateSlider(float targetValue, float time)
    {
        float val = m_slider.Value;
        float diff = targetValue - val;
        float distPerSecond = diff / time;

        while (time > 0)
        {
            yield return null;
            val += distPerSecond * Time.deltaTime;
            m_slider.Value = val;
            time -= Time.deltaTime;
        }
        m_slider.Value = targetValue;
    }

    private void OnItemUpdated(ItemDataBank.ShopItem item)
    {
        if(m_item != null && m_item == item)
        {
            Refresh(true);
        }
    }
}
