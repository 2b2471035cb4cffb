/*
 * Drives a piston hinge that goes up and down on timers: it stays up for maxUpTime and then stays
 * down for a random time between maxDownMinTime and maxDownMaxTime. While the active player is a
 * ragdoll the cycle pauses, and the piston drops once timerBeforeUp has run out. After the ragdoll
 * ends, recoverTimer must elapse before cycling resumes. Each frame the up or down state is turned
 * into the hinge spring's target. Nothing changes during replay playback.
 */
using UnityEngine;

public class PistonPunchMovement : MonoBehaviour
{
	public bool activate;
	public float activateTime;
	private float timer;
	public float maxUpTime;
	public float maxDownMinTime;
	public float maxDownMaxTime;

	public float springForce;
	public float springUpPosition;
	public float springDownPosition;
	private float recoverTimerCountdown;
	public float recoverTimer;
	private float timerBeforeUpTimer;
	public float timerBeforeUp;

	// dog
	public bool dog;
	public float dogMin;
	public float dogMax;
    public AudioSource audioSource;

	// Use this for initialization
	void Start ()
	{
		// Picks dogMin or dogMax with equal chance as the first wait.
		if(dog)
			activateTime = Random.value > 0.5f ? dogMin : dogMax;

		timer = activateTime;

		if (!audioSource)
		{
			audioSource = audio ? audio : GetComponentInChildren<AudioSource>();
		}
	}

	// Update is called once per frame
	void Update () 
	{	
		if (Replay.Playing)
			return;

		if (RagdollBlend.activePlayer && RagdollBlend.activePlayer.mRagdoll)
		{
			if (timerBeforeUpTimer > 0.0f)
				timerBeforeUpTimer -= Time.deltaTime * ObstacleTimeManager.TimeScale;
			if (timerBeforeUpTimer < 0.0f)
				timerBeforeUpTimer = 0.0f;

			// Counts down only while the ragdoll lasts, since the other branch resets it every
			// frame.
			if (timerBeforeUpTimer == 0.0f)
				activate = false;

			// Keeps the cycle paused, so once recovery ends it starts with a full activateTime
			// wait.
			timer = activateTime;
			recoverTimerCountdown = recoverTimer;
		}

		else
		{
			timerBeforeUpTimer = timerBeforeUp;

			if(recoverTimerCountdown > 0.0f)
				recoverTimerCountdown -= Time.deltaTime * ObstacleTimeManager.TimeScale;
			if(recoverTimerCountdown < 0.0f)
				recoverTimerCountdown = 0.0f;
			
			if(recoverTimerCountdown == 0.0f)
			{
				// Bop bop bop bop bop bop
				if(timer > 0.0f)
					timer -= Time.deltaTime * ObstacleTimeManager.TimeScale;
				if(timer < 0.0f)
					timer = 0.0f;

				if(timer == 0.0f)
				{
					if(activate == true)
					{
						activate = false;
						timer = Random.Range(maxDownMinTime,maxDownMaxTime);
					}
					
					else
					{
						activate = true;
						timer = maxUpTime;

                        if (audioSource)
                        {
                            // The punch sound plays half a second after each rise.
                            Invoke("PlaySFX", 0.5f);
                        }
					}
				}   
			}
		}

		UpdateSpring();
	}
	
	void UpdateSpring()
	{
		if (activate)
		{
			JointSpring upSpring;
			upSpring = new JointSpring();
			upSpring.targetPosition = springUpPosition;
			upSpring.spring = springForce;
			hingeJoint.spring = upSpring;

		}
		
		else
		{
			JointSpring downSpring;
			downSpring = new JointSpring();
			downSpring.targetPosition = springDownPosition;
			downSpring.spring = springForce;
			hingeJoint.spring = downSpring;
		}
	}

	void PlaySFX()
	{		
		audioSource.Play();
	}
}
