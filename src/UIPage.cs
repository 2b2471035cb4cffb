using UnityEngine;

/// <summary>
/// Base of the front-end and results pages. The page's owner creates it and sends it
/// PlayEnterAnim; UI input is off until the enter clip has played. ExitScreen plays the exit clip,
/// then cues the next screen and destroys this one (FrontendManager's DoTransition and DestroyPage
/// in the front end; a results page cues its results state instead).
/// </summary>
public class UIPage : MonoBehaviour
{
    public AnimationClip EnterAnim;
    public AnimationClip ExitAnim;
    /// <summary>
    /// The exit clip plays backwards, from its end; a page that leaves the way it came in has its
    /// enter clip as exit clip.
    /// </summary>
    public bool m_useReverseAnim;
    public SpriteText m_titleText;

    /// <summary>
    /// The front end's currency bar, set by the Frontend page.
    /// </summary>
    protected static Frontend s_CommonFrontend;

    private bool m_enterAnimFinished;

    public bool IsExiting { get; private set; }

    private void Awake()
    {
        OnAwake();
    }

    protected virtual void OnAwake()
    {
    }

    /// <summary>
    /// Also played again when a popup over the page closes; returns the clip's play time.
    /// </summary>
    public virtual float PlayEnterAnim()
    {
        UIManager.instance.enabled = false;
        float time = PlayClip(EnterAnim);
        Invoke("InternalEnterAnimComplete", time);
        return time;
    }

    /// <summary>
    /// Input comes back on; OnEnterAnimationFinished follows the first entrance only, OnEntered
    /// every one.
    /// </summary>
    protected void InternalEnterAnimComplete()
    {
        UIManager.instance.enabled = true;
        if (!m_enterAnimFinished)
        {
            m_enterAnimFinished = true;
            OnEnterAnimationFinished();
        }
        OnEntered();
    }

    protected virtual void OnEnterAnimationFinished()
    {
    }

    protected virtual void OnEntered()
    {
    }

    public virtual void ExitScreen()
    {
        IsExiting = true;
        Invoke("CueNewScreen", PlayExitAnimNoEvent());
    }

    /// <summary>
    /// Runs once the exit clip has played.
    /// </summary>
    public virtual void CueNewScreen()
    {
        FrontendManager.Instance.DoTransition();
        DestroyScreen();
    }

    public void DestroyScreen()
    {
        OnDestroyed();
        FrontendManager.Instance.DestroyPage(gameObject);
    }

    protected virtual void OnDestroyed()
    {
    }

    /// <summary>
    /// Plays the exit clip with input off, and nothing follows; returns the clip's play time.
    /// </summary>
    public virtual float PlayExitAnimNoEvent()
    {
        UIManager.instance.enabled = false;
        return PlayClip(ExitAnim, m_useReverseAnim);
    }

    /// <summary>
    /// Plays the exit clip alone, for a popup page whose owner goes on with its own screen.
    /// </summary>
    private void PlayExitAnimNoTransition()
    {
        PlayClip(ExitAnim, m_useReverseAnim);
    }

    /// <summary>
    /// Makes the clip the page's current one and plays it from its start, or from its end
    /// backwards; returns its play time (0 with no clip).
    /// </summary>
    public float PlayClip(AnimationClip clip, bool reverse = false)
    {
        if (clip == null)
        {
            return 0f;
        }
        animation.clip = clip;
        animation.Play();
        AnimationState state = animation[clip.name];
        state.time = reverse ? clip.length : 0f;
        state.speed = reverse ? -Mathf.Abs(state.speed) : Mathf.Abs(state.speed);
        return clip.length / Mathf.Abs(state.speed);
    }

    protected float HandleButtonPress()
    {
        return UI.HandleButtonPress();
    }

    /// <summary>
    /// Shows text that is ready to show; a missing label is skipped.
    /// </summary>
    protected void SetText(SpriteText label, string text)
    {
        if (label != null)
        {
            UI.SetText(label, text, false);
        }
    }

    protected void SetTitle(string title)
    {
        SetText(m_titleText, title);
    }

    protected void ShowBackButton(bool show, bool immediate = false)
    {
        FrontendManager.Instance.ShowBackButton(show, immediate);
    }

    /// <summary>
    /// For a page that offers the tutorial. No page does (the main menu asks before a show or a
    /// round), so nothing calls this.
    /// </summary>
    protected virtual void OnTutorialPopupYes()
    {
    }
}
