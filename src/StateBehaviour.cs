/*
 * Base for each player state. Resolve caches the controller, ragdoll, platformer, animation and
 * velocity components from the parent object, and EnableState stores the balance that selects
 * stable or unsteady clips. Subclasses register input transitions by name. Helpers play the clip
 * that matches balance and ground slope, keep slope clips in phase, detect falls and dispatch a
 * wipeout below y -4.
 */
using UnityEngine;
using System.Collections.Generic;
public class StateBehaviour : MonoBehaviour
{
	public BalanceState Balance
	{
		get;set;	
	}
	
	public string Name
	{
	  // Drops the first character of the enum name, e.g. eIdle gives Idle.
	  get {return StateName.ToString().Remove(0,1);}	
	}

	// Total time required to fall before the backgound falling animation kicks in. 
	public float FallDelay = 0.1f;
	public PlayerBehaviour StateName;

	public AnimationClip StableAnimation;
	public AnimationClip UnsteadyAnimation;
	public AnimationClip UpSlopeAnimation;
	public AnimationClip DownSlopeAnimation;

	public bool AirborneState;

	/// <summary>
	/// Stored so UpdateSlopeAnimation can reapply the scale while it is not 1.
	/// </summary>
	private float animationScale = 1;
	
	/// <summary>
	/// Maps an input name to a target state; DoTransition switches only on a stored key.
	/// </summary>
	private Dictionary<string, PlayerBehaviour> m_Transitions = new Dictionary<string, PlayerBehaviour>();

	protected Animation m_Animator;
	protected RagdollBlend m_Ragdoll;
	protected PlatformCharacter m_Platformer;
	protected GameObject m_Parent;
	protected PlayerController Controller;
	protected VelocityHandler VelHandler;
	
	//Check if character has been standing on the ground (and has not been jumping) for the FallDelay delay.
	protected float fallTime = 0;
	
	/// <summary>
	/// Set by EnableState; eUnsteady prefers UnsteadyAnimation when one is assigned.
	/// </summary>
	protected BalanceState m_BalanceState = BalanceState.eStable;

	public void ScaleAnimSpeed(float s)
	{
		animationScale = s;
		
		// Update the velocity of any active animation.
		if(StableAnimation)
		{
			m_Animator[StableAnimation.name].speed = s;
		}

		// Skipped when it is the stable clip, which was already set above.
		if(UnsteadyAnimation && UnsteadyAnimation != StableAnimation)
		{
			m_Animator[UnsteadyAnimation.name].speed = s;
		}

		if(UpSlopeAnimation)
		{
			m_Animator[UpSlopeAnimation.name].speed = s;
		}
		if(DownSlopeAnimation)
		{
			m_Animator[DownSlopeAnimation.name].speed = s;
		}
	}
	
	//Get references to what we need. This is different from Awake because Awake can be called before other game objects are visible, depending on the order things get initialised.
	public virtual void Resolve()
	{
		//We know that the player controller object is the parent of the StateMachine object (that is the parent of the state behaviour). It should be set before Resolve gets called.
		m_Parent = this.transform.parent.gameObject;
		Controller = m_Parent.GetComponent<PlayerController>();
		m_Ragdoll = Controller.GetComponent<RagdollBlend>();

		m_Platformer = Controller.GetComponent<PlatformCharacter>();

		if(m_Ragdoll)
		{ 
			// Without a RagdollBlend the animator stays unset.
			m_Animator = m_Ragdoll.animClone.animation;
		}
		VelHandler = Controller.GetComponent<VelocityHandler>();

	}

	public virtual void ExitState()
	{

	}
	
	public virtual void EnterState()
	{
		PlayStateAnimation(false);
	}
	
	public virtual void OnStrongPhysicsHit()
	{
		// Default strong hit: switches to airborne and unsteady, and counts as a hit;
		// AirborneBehaviour overrides this.
		Controller.SetState(PlayerBehaviour.eAirborne, BalanceState.eUnsteady);
		// Register hit in scoring.
		LevelScores.Instance.TakenHit();
	}
	
	// direction:  -1 left,  1 right
	// height:  	-1 under,  1 over
	public virtual void OnWeakPhysicsHit(int direction, int height)
	{
		
	}
	
	public virtual void NotifyInput(string inputName)
	{
	}

	/**
	 * Get the position the character is at within the relevant animation, as a value from zero to one. 
	 */
	public float GetAnimPositionNormalised () {
		// Reads the phase of whichever slope clip outweighs the balance clip, else of the balance
		// clip: time 0.3 of length 1.2 gives 0.25.
		AnimationClip chosenClip = m_BalanceState == BalanceState.eUnsteady && UnsteadyAnimation != null
			? UnsteadyAnimation
			: StableAnimation;

		if(UpSlopeAnimation != null && m_Animator[UpSlopeAnimation.name].weight > m_Animator[chosenClip.name].weight) {
			return m_Animator[UpSlopeAnimation.name].time / m_Animator[UpSlopeAnimation.name].length;
		} 
		else if (DownSlopeAnimation != null && m_Animator[DownSlopeAnimation.name].weight > m_Animator[chosenClip.name].weight) {
			return m_Animator[DownSlopeAnimation.name].time / m_Animator[DownSlopeAnimation.name].length;
		} 
		else {
			return m_Animator[chosenClip.name].time / m_Animator[chosenClip.name].length;
		}
	}

	public void SetAnimPositionNormalised (float t) {
		// Wraps into [0,1): 1.25 gives 0.25 and -0.25 gives 0.75.
		t -= Mathf.Floor (t);
		
		AnimationClip chosenClip = m_BalanceState == BalanceState.eUnsteady && UnsteadyAnimation != null
			? UnsteadyAnimation
			: StableAnimation;
		
		// Clips at 0.2 weight or more are left alone, so the visible clip never jumps.
		if(m_Animator[chosenClip.name].weight < 0.2f) {
			m_Animator[chosenClip.name].time = t * m_Animator[chosenClip.name].length;
		}
		if(UpSlopeAnimation != null && m_Animator[UpSlopeAnimation.name].weight < 0.2f) {
			m_Animator[UpSlopeAnimation.name].time = t*m_Animator[UpSlopeAnimation.name].length;
		}
		if(DownSlopeAnimation != null && m_Animator[DownSlopeAnimation.name].weight < 0.2f) {
			m_Animator[DownSlopeAnimation.name].time = t*m_Animator[DownSlopeAnimation.name].length;
		}	
	}
	
	public void UpdateSlopeAnimation() {

		if (animationScale != 1)
		{
			ScaleAnimSpeed(animationScale);
		}

		if(m_BalanceState == BalanceState.eUnsteady) {
			return;
		}

		// Missing slope clips are filled with the stable clip for good.
		if(UpSlopeAnimation == null) {
			UpSlopeAnimation = StableAnimation;
		}

		if(DownSlopeAnimation == null) {
			DownSlopeAnimation = StableAnimation;
		}
		
		float slopeAmount = 0;
		// A normal x below -0.1 plays the up-slope clip and one above 0.1 the down-slope clip;
		// e.g. normal (-0.2, 0.98) means up-slope.
		if(m_Platformer.onGround && m_Platformer.standingOn.normal.x < -0.1f) {
			slopeAmount = -1;
		}else if (m_Platformer.onGround && m_Platformer.standingOn.normal.x > 0.1f) {
			slopeAmount = 1;
		}
		
		if(slopeAmount < 0) {
			PlayAnim(UpSlopeAnimation, 0.2f);
		}else if(slopeAmount > 0) {
			PlayAnim(DownSlopeAnimation, 0.2f);
		}else {
			PlayAnim(m_BalanceState == BalanceState.eUnsteady && UnsteadyAnimation != null
			         ? UnsteadyAnimation
			         : StableAnimation
			         , 0.2f);
		}
		
		// Aligns clips under 0.2 weight to the dominant clip's phase, so a crossfade between them
		// keeps the stride.
		SetAnimPositionNormalised(GetAnimPositionNormalised());
	}
	
	/**
	 * Plays the slope-appropriate state animation.
	 */
	public void PlayStateAnimation(bool shoudForce) {
		
		// Tries unsteady, up-slope, down-slope, then stable; PlayAnim returns false for an
		// unassigned clip, so the next one is tried. Forcing uses Play, otherwise CrossFade.
		if(m_BalanceState == BalanceState.eUnsteady && PlayAnim(UnsteadyAnimation, shoudForce)) {
			return;
		}
		if(m_Platformer.onGround && m_Platformer.standingOn.normal.x < -0.1f && PlayAnim(UpSlopeAnimation, shoudForce)) {
			return;
		}
		if(m_Platformer.onGround && m_Platformer.standingOn.normal.x > 0.1f && PlayAnim(DownSlopeAnimation, shoudForce)) {
			return;
		}
		PlayAnim(StableAnimation, shoudForce);
	}
	/// <summary>
	/// Same order, with a fixed crossfade length.
	/// </summary>
	public void PlayStateAnimation(float blendLen) {
		
		if(m_BalanceState == BalanceState.eUnsteady && PlayAnim(UnsteadyAnimation, blendLen)) {
			return;
		}
		if(m_Platformer.onGround && m_Platformer.standingOn.normal.x < -0.1f && PlayAnim(UpSlopeAnimation, blendLen)) {
			return;
		}
		if(m_Platformer.onGround && m_Platformer.standingOn.normal.x > 0.1f && PlayAnim(DownSlopeAnimation, blendLen)) {
			return;
		}
		PlayAnim(StableAnimation, blendLen);
	}

	public AnimationClip StateAnim {
		get {
			return m_BalanceState == BalanceState.eUnsteady
				? UnsteadyAnimation
				: StableAnimation;
		}
	}

	/// <summary>
	/// Enabling the component lets its Update run.
	/// </summary>
	public void EnableState(BalanceState balState) {
		this.enabled = true;
		m_BalanceState = balState;
	}

	/// <summary>
	/// Off-ground time must exceed FallDelay: at 0.1 s and 60 fps the switch comes around the
	/// seventh airborne frame. The falling state, now current, then records this state's name to
	/// return to.
	/// </summary>
	public bool CheckForFalling() {
		if(!m_Platformer.onGround) {
			fallTime +=Time.deltaTime;
			if(fallTime > FallDelay) {
				Controller.SetState(PlayerBehaviour.eFalling);
				(Controller.GetState() as FallingBehaviour).m_prevState = this.StateName;
				return true;
			}
		}else {
			fallTime = 0;
		}
		return false;
	}

	public void AddTransition(string key, PlayerBehaviour stateChange) {
		// A duplicate key logs a warning, and the new target replaces the old one.
		if(m_Transitions.ContainsKey(key)) {
			Debug.LogWarning("Override transition with key: "+key);
		}
		m_Transitions[key]	= stateChange;
	}

	public bool DoTransition(string key) {
		if(m_Transitions.ContainsKey(key)) {
			Controller.SetState(m_Transitions[key]);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Replaces silently, unlike AddTransition.
	/// </summary>
	public void SetTransition(string key, PlayerBehaviour stateChange) {
		if(m_Transitions.ContainsKey(key)) {
			m_Transitions[key]	= stateChange;
		}else {
			AddTransition(key, stateChange);
		}
	}

	public bool HasTransition(string key) {
		return m_Transitions.ContainsKey(key);
	}

	public bool HasUnsteadyAnim {
		get {
			return UnsteadyAnimation != null;
		}
	}

	/// <summary>
	/// Returns whether a clip was given, which the state-animation fallbacks rely on.
	/// </summary>
	protected bool PlayAnim(AnimationClip a, bool shoudForce) {
		if(a)
		{
			if(shoudForce)
			{
				m_Animator.Play(a.name);
			}
			else
			{
				m_Animator.CrossFade(a.name);
			}
			return true;
		}
		return false;
	}

	protected bool PlayAnim(AnimationClip a, float fadeLength) {
		if(a)
		{
			m_Animator.CrossFade(a.name, fadeLength);
			return true;
		}
		return false;
	}

	protected void CheckForOutOfWorldWipeout() {
		// Fires on every call while below -4.
		if(m_Platformer.coreControlPoint.position.y < -4)
		{
			StageEventManager.Instance.DispatchEvent(this, new StageEvent(EStageEvent.CharacterWipedout, null, null));
		}
	}
	
}
