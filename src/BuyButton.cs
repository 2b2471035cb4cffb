using UnityEngine;

/// <summary>
/// Buy button that loops an idle animation and now and then plays an attention grab.
/// </summary>
public class BuyButton : Button
{
    public AnimationClip loopAnim;
    public AnimationClip attentionGrabAnim;

    public Animation animator;
    public Renderer buttonOverlay;

    public float grabMinDelay = 10.0f;
    public float grabMaxDelay = 15.0f;

    public bool enableLoopAnim = true;
    public bool enableGrabAnim = true;

    public override void Awake() 
    {
        base.Awake();

        if(!animator)
        {
            animator = animation;
        }

        // if we don't have a custom overlay assigned
        // try to generate a default one
        if(!buttonOverlay)
        {
            // Needs a child named "BuyButtonOverlay" when no overlay is set, or Awake fails.
            buttonOverlay = transform.FindChild("BuyButtonOverlay").renderer;      
        }

        PlayButtonLoop();
    }

    public override float PlayPress()
    {
        float time = base.PlayPress();
        // Loop resumes once the press animation's length has passed, on an available button only;
        // the timers of the cycle running before the press are cancelled first.
        CancelInvoke("PlayAttentionGrab");
        CancelInvoke("PlayButtonLoop");
        if (this.enabled)
        {
            Invoke("PlayButtonLoop", time);
        }

        // A disabled button means the item cannot be bought, so a press plays the need-more-money
        // sound instead.
        if (this.enabled == false)
        {
            AudioSource moneySound = GetComponentInChildren<AudioSource>();
            if (moneySound != null) 
            {
                moneySound.Stop();
                moneySound.PlayOneShot(GameManager.Instance.m_needMoreDollaSound);
            }
        }

        return time;
    }

    public void SetAvailableAnims(bool val)
    {
        // Both pending timers are cancelled first so an old cycle cannot restart animations after
        // a change.
        CancelInvoke("PlayAttentionGrab");
        CancelInvoke("PlayButtonLoop");

        buttonOverlay.enabled = val; // show the buy button overlay?
        
        if(val)
        {
            PlayButtonLoop();
        }
        else
        {
            animator.Stop();
        }

        // The enabled flag records availability, which PlayPress reads to choose the sound.
        this.enabled = val;
    }

    private void PlayButtonLoop()
    {
        if(enableLoopAnim)
            animator.Play(loopAnim.name);
  
        if(enableGrabAnim)
            Invoke("PlayAttentionGrab", Random.Range(grabMinDelay, grabMaxDelay));
    }

    private void PlayAttentionGrab()
    {
        animator.Play(attentionGrabAnim.name);
        Invoke("PlayButtonLoop", attentionGrabAnim.length);
    }
}
