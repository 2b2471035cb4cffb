/*
 * Base button that plays its press, enter and exit clips on the object's Animation. Each play
 * method returns the clip length so callers can time against it. Exit can deactivate the object
 * once its clip ends, and a later enter cancels that pending deactivation.
 */
using UnityEngine;

public class Button : MonoBehaviour
{
    public AnimationClip anim;
    public AnimationClip exitAnim;
    public AnimationClip enterAnim;
	
	public virtual void Awake()
	{
		if(anim != null)
		{
			// The clip plays at double speed, but PlayPress still returns the clip's full length.
			animation[anim.name].speed *= 2.0f;
		}
	}
	
    public virtual float PlayPress()
    {
        animation.Play(anim.name);
        return anim.length;
    }

    public float PlayExitAnim(bool deactivate = false)
    {
        animation.Play(exitAnim.name);
        float animLength = exitAnim.length;

        if (deactivate)
        {
            Invoke("Deactivate", animLength);
        }

        return animLength;
    }

    public float PlayEnterAnim()
    {
        CancelInvoke("Deactivate");
        animation.Play(enterAnim.name);
        return enterAnim.length;
    }

    private void Deactivate()
    {
		gameObject.SetActiveRecursively(false);
    }
}
