using UnityEngine;

/// <summary>
/// behaviour for when the char has just landed safely.
/// </summary>
public class JumpLandBehaviour : StateBehaviour {
	/// <summary>
	/// the state the character will transition to by the end
	/// </summary>
	private PlayerBehaviour m_nextState;

	/// <summary>
	/// specific animation to play on landing
	/// </summary>
	private AnimationClip m_overrideLandAnim;

	public JumpLandBehaviour()
	{
	}
	

	public override void EnterState()
	{
		float len;
		// An override from OverrideLanding wins over the state's own anim and is cleared on exit.
		if (m_overrideLandAnim != null)
		{
			PlayAnim(m_overrideLandAnim, 0.12f);
			len = m_overrideLandAnim.length;
		}
		else
		{
			PlayStateAnimation(true);
			len = StateAnim.length;
		}

		// Hands over at 80% of the clip, e.g. a 1 second land anim finishes after 0.8 seconds, so
		// the next state blends in before the anim ends.
		Invoke("FinishLand", len * 0.8f);
	}
	
	public override void ExitState()
	{
		base.ExitState();
		m_overrideLandAnim = null;
		// Resets to the default of idle so an override only lasts for one landing.
		m_nextState = PlayerBehaviour.eIdle;
		// Stops a pending handover if the state was left early.
		CancelInvoke("FinishLand");
	}
	
	public override void NotifyInput(string inputName)
	{
		// Input during a landing goes to the state that comes next, so it isn't lost.
		Controller.GetState(m_nextState).NotifyInput(inputName);
	}

	/// <summary>
	/// override the state it will transition to after this one is complete, and the anim to play
	/// </summary>
	/// <param name='nextState'>next state.</param>
	/// <param name='landAnim'>land anim.</param>
	public void OverrideLanding(PlayerBehaviour nextState, AnimationClip landAnim)
	{
		m_overrideLandAnim = landAnim;
		m_nextState = nextState;
	}

	private void FinishLand()
	{
		Controller.SetState(m_nextState);
	}
}
