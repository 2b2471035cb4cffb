using UnityEngine;


public class AnimationCloneFootstepWrapper : MonoBehaviour {

    private FootStepController m_footStep;
    private AudioSource m_audio;

	// Use this for initialization
	private void Start () {
        m_footStep = GetComponentInChildren<FootStepController>();
        // The footstep sound plays through the audio source found under the first PlayerController
        // in the scene, not one on this object.
        m_audio = (FindObjectOfType(typeof(PlayerController)) as PlayerController).GetComponentInChildren<AudioSource>();
	}

	// Update is called once per frame
	private void Update () {
	}


	/// <summary>
	/// Called by name from the animation events that FootStepController adds to the cloned clips.
	/// </summary>
	private void OnFootstep() {
        m_footStep.PlayFootstep(m_audio);
	}
}
