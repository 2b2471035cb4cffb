using UnityEngine;

/// <summary>
/// Class BigBallAnimator animates the big ball on the circus train when it is stood on by the player
/// </summary>
public class BigBallAnimator : BounceProperties
{
    public Transform m_bigBallTrans;			// reference to the big ball
    public float minAnimBounceModifier = 1.0f;	// minimum modifier for the animation effect
    public float maxAnimBounceModifier = 1.0f;	// maximum modifier
    AnimationCurve m_animCurve;
    float t = 0.0f;				// tracks the time for which the animation has run
    
    /// <summary>
    /// Assigns local variables to this game object. Creates the animation curve to act on the big ball object
    /// </summary>
    public void Awake()
    {
        // animation curve that moves the big ball squishy style
        m_animCurve = new AnimationCurve();
        // Keys run from 0.05 to 0.3 seconds, so length is 0.3 and the squash ends at scale 1. The
        // dips scale with the min modifier and the peak with the max.
        m_animCurve.AddKey(0.05f, 0.97f * minAnimBounceModifier);
        m_animCurve.AddKey(0.1f, 1f);
        m_animCurve.AddKey(0.15f, 1.03f * maxAnimBounceModifier);
        m_animCurve.AddKey(0.2f, 1f);
        m_animCurve.AddKey(0.25f, 0.985f * minAnimBounceModifier);
        m_animCurve.AddKey(0.3f, 1f);        

        // Falls back to a child named "bigBall" when none is assigned in the inspector.
        if (m_bigBallTrans == null) {
            m_bigBallTrans = transform.FindChild ("bigBall");
        }
    }
    
    /// <summary>
    /// Registers a simple event to replay system to play animation
    /// </summary>
    public class ReplayEvent : ReplaySystem.MiscEvent { }
    
    /// <summary>
    /// Sets the scale of the big ball visual. Begins the animation process.
    /// </summary>
    private void AnimateBigBalls()
    {    
        // Restarting at t = 0 lets a new landing cut short any squash still playing.
        SetScale(1.0f);
        t = 0.0f;
    }
        
    /// <summary>
    /// Runs the BounceEffect when player is on top of the big ball on circus train.
    /// </summary>
    public override void BounceEffect()
    {
        if (!Replay.Playing)
        {
            // Logs the animation for replays with a 0.03 delay, so during playback the replay
            // calls AnimateBigBalls and no new event is recorded.
            ReplaySystem.activeReplay.RegisterEvent(gameObject, "AnimateBigBalls", new ReplayEvent(), 0.03f);
            AnimateBigBalls();
            base.BounceEffect();
        }
    }
    
    /// <summary>
    /// Updates the m_bigBallTrans local scale every frame until animation is complete
    /// </summary>
    public void Update()
    {
        // Stops once t reaches the last key time, leaving the final scale of 1 in place.
        float end = m_animCurve[m_animCurve.length - 1].time;
        if ((m_bigBallTrans != null) && (t < end))
        {            
            // Uses the obstacle time scale so the squash slows or pauses with the obstacles.
            t += Time.deltaTime * ObstacleTimeManager.TimeScale;
            if (t >= end)
            {
                // Clamps so the last frame samples exactly the final key.
                t = end;
            }
            SetScale(m_animCurve.Evaluate(t));
        }
    }
    
    /// <summary>
    /// Sets the scale the specified y.
    /// </summary>
    /// <param name='y'>
    /// The desired modifier the scale of the big ball at this moment
    /// </param>
    private void SetScale(float y)
    {
        // Only y is changed, so the ball squashes vertically and keeps its x and z scale.
        Vector3 ballScale = m_bigBallTrans.localScale;
        ballScale.y = y;
        m_bigBallTrans.localScale = ballScale;
    }
}
