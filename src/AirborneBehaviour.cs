/*
 * Runs the ragdoll state used when the player is knocked into the air or down. Each Update first
 * calls CheckStandUp, whose stand-up target TryToStandUp uses up on a press. It then runs the
 * dive, stuck-popup and ground-contact timers, lands into eJumpLand when allowed and checks for
 * falling out of the world. LimbCollided feeds the ground-contact timer that Update counts down.
 * ExitState restores the gesture sizes and score flag that this state changes.
 */
using UnityEngine;

public class AirborneBehaviour : StateBehaviour
{
	/// <summary>
	/// Velocity change added for each Left or Right input, but only while free of the ground and of
	/// every contact; airSpeedMax gates it, e.g. at x speed 4.8 a Right press reaches 5.2 and
	/// further presses add nothing.
	/// </summary>
	public float		airSpeed			= 0.4f;
	public float		airSpeedMax			= 5f;

	public static bool	EnableDragging		= false;
	public float		m_dragForceScale;
	public float		m_maxDragForce;

	public float 		m_timeToGetStuck	= 1f;
	public float		m_unStickImpulse	= 3f;

	/// <summary>
	/// TouchControl is a struct, so calls on touches[i] change the slot in place.
	/// </summary>
	private TouchControl[] touches = new TouchControl[5];
	Vector3 m_onGroundPos;
	/// <summary>
	/// Set to 0.1 by LimbCollided on a floor-like contact; Update keeps the animator stopped while
	/// it counts down.
	/// </summary>
	float m_onGroundTimer = 0f;
	float m_trappedTimer = 0f;
	/// <summary>
	/// After 2 s the popup is attempted and at 10 s an achievement counts; a new press resets it.
	/// </summary>
	float m_trappedPopupTimer = 0f;
	float m_divingTimer = 0f;
	
	/// <summary>
	/// Read by EnterState, so it must be set before switching into this state.
	/// </summary>
	internal bool	IsDiving = false;
	
	/// <summary>
	/// Starts at 1 so the first qualifying hit counts, drops to 0 on a count and climbs back by
	/// deltaTime, so at most one count per second.
	/// </summary>
	float m_freqFlyerDelay;
	
	float m_prevYSpeed;

	Vector3 m_standUpFloor;
	bool m_standUpClimb = false;
	bool m_canStandUp = false;

	public override void EnterState() {
		
		PlayerSounds sounds = Controller.GetComponent<PlayerSounds> ();
		if (sounds) {
			sounds.Hit();
		}
		m_Ragdoll.GetComponent<Replay> ().RegisterHit ();
		
		m_Animator.Stop();
		m_Ragdoll.BlendRagdoll(0f, 5f);
		
		// A dive holds Dive_Cycle still at full weight; otherwise the flailing clip plays at half
		// speed.
		if(IsDiving) {
			m_divingTimer = 0.6f;
			m_Animator.Play("Dive_Cycle");
			m_Animator["Dive_Cycle"].speed = 0f;
			m_Animator["Dive_Cycle"].weight = 1f;
		} else {
			m_Animator.Play("Falling_Flailing");
			m_Animator["Falling_Flailing"].speed = 0.5f;
		}

		SendMessageUpwards("NowOffGround", SendMessageOptions.DontRequireReceiver);
		SendMessageUpwards("StartedRagdolling", SendMessageOptions.DontRequireReceiver);
		
		m_onGroundTimer = 0f;
		m_trappedTimer = 0f;
		m_trappedPopupTimer = 0f;
		Controller.RunAnimOffset = 0f;
		
		m_canStandUp = false;
		
		FingerWatcher.Instance.SetGestureSize("LeftUp", 30.0f, 40.0f);
		FingerWatcher.Instance.SetGestureSize("RightUp", 30.0f, 40.0f);
		FingerWatcher.Instance.SetGestureSize("Up", 30.0f, 40.0f);
	
		m_freqFlyerDelay = 1f;
		m_prevYSpeed = 0f;
	}
	
	public override void ExitState() {
		base.ExitState();

		m_Platformer.GetComponent<ImpactScores>().disableScores = false;
		
		for(int i = 0; i < touches.Length; ++ i) {
			touches[i].EndTouch();
		}
		
		IsDiving = false;
		
		m_Platformer.ResetBounceCoR();
		m_Platformer.StopLedgePush();
		
		FingerWatcher.Instance.SetGestureSize("LeftUp", 112.0f, 120.0f);
		FingerWatcher.Instance.SetGestureSize("RightUp", 112.0f, 120.0f);
		FingerWatcher.Instance.SetGestureSize("Up", 112.0f, 120.0f);		
	}
	
	// direction:  -1 left,  1 right
	// height:  	-1 under,  1 over
	public override void OnWeakPhysicsHit(int direction, int height)
	{
		m_canStandUp = false;
		OnStrongPhysicsHit();
	}
	
	public override void OnStrongPhysicsHit()
	{
		// Skips the base version, so a hit here brings no state change and no scored hit; the
		// achievement needs the character airborne, off cooldown and the impact object not on
		// layer 13.
		m_canStandUp = false;
		if(!IsDiving) {
			m_Ragdoll.BlendRagdoll(0f, 5f);
		}
		if(!m_Platformer.onGround && m_freqFlyerDelay >= 1f && m_Ragdoll.m_lastImpactObject.layer != 13) {
			AchievementManager.Instance.UpdateProgress("frequent_flyer", 1);
			m_freqFlyerDelay = 0f;
		}
	}

	/// <summary>
	/// Needs at least one collision contact. Grounded and at rest relative to the surface, it
	/// targets the contact point shifted by StandUpRepel. Airborne and facing positive, a 0.5 unit
	/// downward ray from the lower arm onto the Platform layer finds a ledge to climb; a hit
	/// without a rigidbody counts as a still floor.
	/// </summary>
	public void CheckStandUp() {
		m_canStandUp = false;
		
		if(m_Ragdoll.m_numCollisionContacts == 0) {
			return;
		}
		
		if(m_Platformer.onGround && m_Ragdoll.CheckRagdollStopped(m_Platformer.standingOn.velocity)) {
			m_standUpFloor = m_Platformer.standingOn.point;
			if(m_Ragdoll.GetOnFloorFacing() > 0) {
				m_standUpFloor.x = StandUpRepel.Repel(m_standUpFloor.x, 1f, 1f);
			} else {
				m_standUpFloor.x = StandUpRepel.Repel(m_standUpFloor.x, 1f, 0.75f);
			}
			m_canStandUp = true;
			m_standUpClimb = false;
		} else if(!m_Platformer.onGround && m_Ragdoll.GetOnFloorFacing() > 0) {
			// Do a check to see if we're nearly standing up on a platform and we can blend into that position.
			BoneBlendData forearm = m_Ragdoll.GetBoneFromLCType(LimbColliderType.LCLowerArm, 0);
			Vector3 armPos = forearm.finalBone.position;
			int layerMask = 1 << LayerMask.NameToLayer("Platform");
			RaycastHit rch;
			if(Physics.Raycast(armPos, -Vector3.up, out rch, 0.5f, layerMask)) {
				Vector3 floorVel = rch.rigidbody ? rch.rigidbody.GetPointVelocity(rch.point) : Vector3.zero;
				if(m_Ragdoll.CheckRagdollStopped(floorVel)) {
					m_canStandUp = true;
					m_standUpClimb = true;
					m_standUpFloor = rch.point;
				}
			}
		}
	}

	/// <summary>
	/// The climb flag reaches GetupBehaviour before the state switch; the core control point goes
	/// 0.8 above the floor, e.g. floor y 2.0 gives 2.8.
	/// </summary>
	public bool TryToStandUp() {
		if(!m_canStandUp) {
			return false;
		}
		
		SendMessageUpwards("NowOnGround", m_standUpFloor, SendMessageOptions.DontRequireReceiver);
		
		GetComponent<GetupBehaviour>().m_climbUpEdge = m_standUpClimb;
		Controller.SetState(PlayerBehaviour.eGetup, BalanceState.eStable);
		
		Vector3 controlPointPos = m_standUpFloor;
		controlPointPos.y += 0.8f;
		m_Platformer.coreControlPoint.position = controlPointPos;
		return true;
	}
	
	public override void NotifyInput(string inputName)
	{
		if(!m_Platformer.onGround && m_Ragdoll.m_numCollisionContacts == 0) {
			if(inputName == "Right" && m_Ragdoll.GetPhysicsVel().x < airSpeedMax) {
				m_Ragdoll.ApplyForceToAllBones(Vector3.right*airSpeed, ForceMode.VelocityChange);
			}else if (inputName == "Left" && m_Ragdoll.GetPhysicsVel().x > -airSpeedMax) {
				m_Ragdoll.ApplyForceToAllBones(Vector3.left*airSpeed, ForceMode.VelocityChange);
			}
		}
		
		if (inputName == "RightUp" || inputName == "LeftUp" || inputName == "Up") {
			m_Platformer.SetJumpTime(Time.time);
		}
	}
	
	public void LimbCollided(LimbCollider lc, Collision c, bool newCollision) {
		// A normal with y above 0.7 is within about 45 degrees of straight up, so the contact
		// counts as floor.
		if(c.contacts[0].normal.y > 0.7f) {
			m_onGroundPos = c.contacts[0].point;
			m_onGroundTimer = 0.1f;
		}
		
		TimingScores ts = m_Platformer.GetComponent<TimingScores> ();
		if (ts) {
			ts.EndBigAir();
			// Big air restarts only when no floor contact is being timed.
			if(m_onGroundTimer == 0f) {
				ts.StartBigAir();
			}
		}
	}
	
	
	void EndOfPopup(bool result){	
		(FindObjectOfType(typeof(DebugInfo)) as DebugInfo).gameTimeScale=1f;
	}
	
	void Update()
	{
	// While the popup holds timeScale at 0, deltaTime is 0 and the whole update is skipped.
	if (UnityEngine.Time.deltaTime < float.Epsilon) { return; } 
		CheckStandUp();
		
		if (EnableDragging && UpdateDragging()) {
			return;
		}
		
		if(IsDiving) {
			if(m_Platformer.onGround || m_canStandUp) {
				m_divingTimer -= Time.deltaTime;
			}
			if(m_divingTimer < 0f) {
				m_Animator.Stop();
				m_Ragdoll.BlendRagdoll(0f, 0f);
				IsDiving = false;
			}
		}

		// With m_timeToGetStuck at 1, the popup is first tried after about 3 s stuck; until it
		// shows, scores stay off and the spin count resets every frame.
		if(m_trappedTimer > m_timeToGetStuck && m_Platformer.GetComponent<InputHandler> ().InputState)
		{
		m_trappedPopupTimer += Time.deltaTime;
			if(m_trappedPopupTimer > 2f) {
				
				// No scores while awaiting user input.
				m_Platformer.GetComponent<ImpactScores>().disableScores = true;
				m_Platformer.GetComponent<SpinScores>().ResetSpinCount();
				if( DialogueManager.DisplayPopup("Jiggle", EndOfPopup) )
				{						
					Replay.Playing = false;
					IndependantClock.Pause();

					(FindObjectOfType(typeof(DebugInfo)) as DebugInfo).gameTimeScale = 0f;
					Time.timeScale = 0;
				}
			}

			if(m_trappedPopupTimer >= 10f) {
				AchievementManager.Instance.UpdateProgress("free_lift", 1);
			}
		}
		else if (m_trappedPopupTimer>0){m_Platformer.GetComponent<ImpactScores>().disableScores = false;m_trappedPopupTimer=0;}
	
		// Only the newest touch is checked. Standing up returns at once because the state changed;
		// otherwise a character stuck long enough gets a random impulse.
		if(Input.anyKeyDown || Input.GetMouseButtonDown(0) || (Input.touchCount > 0 && Input.touches[Input.touchCount-1].phase == TouchPhase.Began)) {
			m_trappedPopupTimer = 0f;
			if(m_Platformer.GetComponent<InputHandler> ().InputState)
			{
				if(TryToStandUp()) {
					return;
				} else if(m_trappedTimer >= m_timeToGetStuck) {
					m_Ragdoll.ApplyRandomForceToAllBones(m_unStickImpulse);
				}
			}
		}
		
		if(m_onGroundTimer > 0f) {
			// Clamped so the zero test fires once: 0.1 s at 0.016 s per frame hits zero on the
			// seventh frame.
			m_onGroundTimer = Mathf.Max(0f, m_onGroundTimer - Time.deltaTime);
			if(m_onGroundTimer == 0f) {
				if(!IsDiving) {
					m_Ragdoll.BlendRagdoll(0f, 5f);
					m_Animator.Play("Falling_Flailing");
				}
				SendMessageUpwards("NowOffGround", SendMessageOptions.DontRequireReceiver);
			} else {
				if(!IsDiving) {
					m_Animator.Stop();
					m_Ragdoll.BlendRagdoll(0f, 0f);
				}
				if(m_Platformer.onGround && m_Ragdoll.CheckRagdollStopped(m_Ragdoll.GetPhysicsVel())) {
					SendMessageUpwards("NowOnGround", m_onGroundPos, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
		
		if(m_Ragdoll.m_numCollisionContacts > 0 && !m_canStandUp) {
			m_trappedTimer += Time.deltaTime;
		} else {
			m_trappedTimer = 0f;
		}
		
		// The remaining steps still run this frame after the switch.
		if(m_Platformer.onGround && m_Ragdoll.CanLand()) {
			m_Ragdoll.Ragdoll(false, 1f);
			SendMessageUpwards("FinishedRagdolling", SendMessageOptions.DontRequireReceiver);
			
			Controller.SetState(PlayerBehaviour.eJumpLand);
		}
		
		if (m_freqFlyerDelay < 1f ) {
			m_freqFlyerDelay += Time.deltaTime;
		}
		
		// Apex test: 0.3 last frame and -0.1 now fires once.
		if(m_prevYSpeed > 0f && m_Platformer.mainVelocity.y <= 0f) {
			Powerup float_powerup = Controller.CheckPowerup(PowerupType.eFloat);
			if(float_powerup && float_powerup.IsActive ) {
				MainHUD hud = StageStateMachine.Instance.HUD.GetComponent<MainHUD>();
				hud.TriggerPowerup();
			}
		}
		
		m_prevYSpeed = m_Platformer.mainVelocity.y;
		
		CheckForOutOfWorldWipeout();
	}
	
	int CountTouches() {
		int numTouches = 0;
		for(int i = 0; i < touches.Length; ++ i) {
			if(touches[i].touchingLimb) {
				++ numTouches;
			}
		}
		return numTouches;
	}
	
	bool StartTouch(int touchId, Vector2 pos) {
		if(TryToStandUp()) {
			return true;
		}
		
		if(touchId < touches.Length) {
			touches[touchId].owner = this;
			touches[touchId].StartTouch(pos);
		}
		return false;
	}
	
	void MoveTouch(int touchId, Vector2 newPos) {
		if(touchId >= touches.Length) {
			return;
		}
		touches[touchId].MoveTouch(newPos, CountTouches());
	}
	
	void EndTouch(int touchId) {
		if(touchId >= touches.Length) {
			return;
		}
		touches[touchId].EndTouch();
	}
	
	bool UpdateDragging() {
		// The mouse is touch 0 and fingers map by fingerId modulo 5, so finger 5 shares a slot
		// with finger 0. Returns true only when a press stood the character up.
		if(Input.GetMouseButtonDown(0)) {
			if(StartTouch(0, Input.mousePosition)) {
				return true;
			}
		} else if (Input.GetMouseButton(0)) {
			MoveTouch(0, Input.mousePosition);
		} else if (Input.GetMouseButtonUp(0)) {
			EndTouch(0);
		}
		
		foreach(Touch t in Input.touches) {
			int touchId = t.fingerId % touches.Length;
			if(t.phase == TouchPhase.Canceled || t.phase == TouchPhase.Ended) {
				EndTouch(touchId);
			} else if (t.phase == TouchPhase.Moved) {
				MoveTouch(touchId, t.position);
			} else if (t.phase == TouchPhase.Began) {
				if(StartTouch(touchId, t.position)) {
					return true;
				}
			}
		}
		
		return false;
	}
	
	struct TouchControl {
		bool active;
		public Rigidbody touchingLimb;
		public Vector3 touchPos;
		public Vector3 force;
		
		public Vector2 mousePos;
		public AirborneBehaviour owner;
		
		public void StartTouch(Vector2 pos) {
			active = true;
			Ray ray = Camera.main.ScreenPointToRay(pos);
			// NB. these dragging controls will be disabled for release, no need to make them require proper layerMask
			// Sphere cast to increase chances of success when grabbing the character.
			touchingLimb = null;
			// Radii run from 0.1 to 0.9 in steps of 0.2. The hit point is kept in the limb's local
			// space, so force keeps landing on the same spot as the limb moves.
			for(float sphereRadius = 0.1f; sphereRadius < 1; sphereRadius += 0.2f) {
				RaycastHit rch;
				if(Physics.SphereCast(ray, sphereRadius, out rch, 100f, 512)) {
					force = Vector3.zero;
					mousePos = pos;
					touchingLimb = rch.collider.attachedRigidbody;
					touchPos = touchingLimb.transform.worldToLocalMatrix.MultiplyPoint(rch.point);
					break;
				}
			}
		}
		
		/// <summary>
		/// Drag distance adds to force. At most deltaTime * m_maxDragForce / numTouches is applied
		/// per call and the rest is held, capped at half the max. For example, max 100, 0.02 s and
		/// two touches allow 1, so a held 3 applies 1 and keeps 2. numTouches includes this slot,
		/// so it is at least one.
		/// </summary>
		public void MoveTouch(Vector2 newPos, int numTouches) {
			if(!active) {
				return;
			}
			if(!touchingLimb) {
				StartTouch(newPos);
			} else {
				Vector2 vec = newPos-mousePos;
				force += new Vector3(vec.x, vec.y, 0)*owner.m_dragForceScale;
				Vector3 addForce = force;
				float forceLength = addForce.magnitude;
				float maxForce = Time.deltaTime * owner.m_maxDragForce/numTouches;
				if(forceLength > maxForce) {
					addForce *= maxForce/forceLength;
				}
				force -= addForce;
				if(force.magnitude > owner.m_maxDragForce*0.5f) {
					force /= force.magnitude/(owner.m_maxDragForce*0.5f);
				}
				touchingLimb.AddForceAtPosition(addForce, touchingLimb.transform.localToWorldMatrix.MultiplyPoint(touchPos), ForceMode.Impulse);
				mousePos = newPos;
			}
		}
		
		public void EndTouch() {
			touchingLimb = null;
			active = false;
		}
	}
}
