using UnityEngine;

/// <summary>
/// Drives a hinge spring between two target angles; a player inside the trigger volume raises it,
/// and it drops again once the timer runs out.
/// </summary>
public class NanasHousePistonPunch : MonoBehaviour
{
    public bool activate;
    private float timer;
    public float timeBeforeDown;
    public float springForce;
    public float springUpPosition;
    public float springDownPosition;
	public GameObject trigger;
    public AudioSource audioSource;

    // Use this for initialization
    void Start()
    {
        if (!audioSource)
        {
            audioSource = audio ? audio : GetComponentInChildren<AudioSource>();
        }
    }


    // Update is called once per frame
    void Update()
    {
		if (trigger.GetComponent<TutorialContains>().containsPlayer){
			// The punch's sound is played half a second after each rise.
			if (audioSource && !activate)
			{
				Invoke("PlaySFX", 0.5f);
			}
			activate = true;}
        if (Replay.Playing)
            return;
        // The countdown runs only while raised and scales with obstacle time, so slowed time keeps
        // the piston up longer.
        if (timer > 0.0f && activate)
            timer -= Time.deltaTime * ObstacleTimeManager.TimeScale;
        if (timer < 0.0f)
            timer = 0.0f;
        // Zero marks expiry: the piston drops and the timer is re-armed to timeBeforeDown for the
        // next activation.
        if (timer == 0.0f)
        {
            activate = false;
            timer = timeBeforeDown;
            
        }

        // Not reached during replay playback (the return above), so the spring keeps its last
        // target while replaying.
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
