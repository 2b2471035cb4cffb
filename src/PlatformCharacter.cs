/*
 * Drives a character's core control point as a kinematic body each physics step, and hands motion
 * to a ragdoll while one is active. FixedUpdate moves the point by mainVelocity plus the
 * displacement of any platform it stands on. It then raycasts down through RaycastToGround into
 * standingOn and updates the grounded and balance states on PlayerController. After that it either
 * snaps to the ground and adds gravity and a Z spring, or copies the ragdoll's physics centre and
 * velocity. Bounces that the ragdoll reports go through ApplyBounce, which reflects velocity with
 * a decaying restitution e and stores the bounce, so a jump reported through SetJumpTime just
 * before or after it earns an extra push. onGround and standingOn carry one step's result into the
 * next.
 */
using UnityEngine;

/// <summary>
/// Describes one surface contact: where it was hit, its normal and the incoming velocity. It also
/// holds the obstacle's bounce tuning, read through Max, Min and Fudge, which fall back to 0 when
/// no BounceProperties was set.
/// </summary>
public struct BounceInfo
{
	public Vector3 point;
	public Vector3 normal;
	public Vector3 velocity;

	/// <summary>
	/// Marks a bounce still waiting to be used; ApplyBounce stores a copy, and SetJumpTime or an
	/// input bounce clears it with Reset.
	/// </summary>
	public bool IsValid
	{
		get
		{
			return m_value;
		}

		set
		{
			m_value = value;
		}
	}
	public BounceProperties BouncyObst { set { m_bouncyObstacle = value; } }
	
	public float Max { get { return m_bouncyObstacle != null ? m_bouncyObstacle.MaxBounce : 0; } }
	public float Min { get { return m_bouncyObstacle != null ? m_bouncyObstacle.MinBounce : 0; } }
	public float Fudge { get { return m_bouncyObstacle != null ? m_bouncyObstacle.BounceFudge : 0; } }
	
	/// <summary>
	/// Clears both flags only; point, normal and velocity keep their old values.
	/// </summary>
	public void Reset()
	{
		m_value = false;
		hasFirstBounce=false;
	}
	
	private BounceProperties m_bouncyObstacle;
	private bool m_value;
	
	public bool hasFirstBounce;
}

public class PlatformCharacter : MonoBehaviour
{
	public Transform coreControlPoint; // this point is kept roughly at the same offset to the ground
	
	public Transform toeTransform;
	public Transform toeTransformParent;
	public float targetZ; // this is where we tend to push the Z position towards.
	
	public float desiredCoreHeight;
	public bool onGround;
	
	public float bounceFudge = 0;
	
	public LayerMask m_raycastLayerMask;
	
	public float playerMass = 3;
	
	public float unsteadyThreshold = 1.42f;
	
	public float m_inheritXVelFromMovingPlatforms = 0.5f;

	public float maxSlopeAngle = 45.0f;
	/// <summary>
	/// Value that e is reset to; ApplyBounce makes the outgoing normal speed e times the incoming
	/// one, so values above 1 gain speed.
	/// </summary>
	public float coefficientOfResitituion = 1.4f;
	public float bounceDecrease = 0.15f;
	public float bounceThreshold = 2;
	public float bounceMaxAngle = 75.0f;
	/// <summary>
	/// Seconds before a bounce within which a recorded jump still counts as a super bounce.
	/// </summary>
	public float preInputThreshold = 0.15f;
	public float maxBounceInput = 6;
	private Vector3 m_bounceDir = Vector3.zero;
	/// <summary>
	/// Current restitution used by ApplyBounce; Awake and PlayerInputBounce reset it to
	/// coefficientOfResitituion, and each bounce without a speed floor lowers it by bounceDecrease.
	/// </summary>
	private float e = 1.5f;
	
	public float friction = 0.6f;
	
	[HideInInspector]
	public float maxFrictionAngle = 0.707f;
	
	[HideInInspector]
	public float frictionVelThreshold = 10;
	
	/// <summary>
	/// Cosines cached in Awake, so slope tests compare a normal's y against them, and a smaller y
	/// means a steeper surface. Example: 45 degrees gives 0.707.
	/// </summary>
	private float m_cosSlopeAngle;
	private float m_cosBounceMax;
	/// <summary>
	/// Seconds left during which a freshly reached steep slope whose normal leans toward +x is
	/// treated as not ground.
	/// </summary>
	private float m_ResistSlopeTime;
	public Vector3 leftBounce = new Vector3( -1, 1, 0);
	public Vector3 upBounce = new Vector3( 0 , 1, 0);
	public Vector3 rightBounce = new Vector3( 1 , 1, 0);
	public float playerInputBounce = 12;
	public float bouncePercentageMax = 1.2f;
	/// <summary>
	/// Greatest distance along the bounce normal from the bounce point at which a late jump still
	/// gives a super bounce.
	/// </summary>
	public float postBounceDistance = 0.5f;
	public float velocityBounceMultiplier = 0.5f;
	
	
	/// <summary>
	/// Result of the latest ground raycast, kept between steps so the next step can follow the
	/// platform it hit.
	/// </summary>
	public RaycastResult standingOn;
	
	public Vector3 mainVelocity;

	private float m_bounceTime;
	private ParticlePool m_bounceImpactPool;
	[SerializeField]
	private GameObject m_bounceVFX;
	
	private class ImpactData : ReplaySystem.MiscEvent
	{
		public Vector3 position;
	}
	
	public void ResetBounceCoR()
	{
		e = coefficientOfResitituion;
	}
	
	/// <summary>
	/// Point velocity of the rigidbody stood on at the contact, or zero on static ground.
	/// </summary>
	public Vector3 movingPlatformVel
	{
		get
		{
			if(standingOn.otherBody == null)
				return Vector3.zero;
			else
				return standingOn.velocity;
		}
	}

	// the coreControlPoint should be at the 'core' of the player
	// when the player is rolling on the surface, it should be raised to
	// maintain the rolling footballer's shape.
	Vector3 m_oldCorePosition;
	float m_jumpTime;
	float m_gravMult = 1f;
	bool m_applyFriction = false;
	
	bool m_pushToLedge = false;
	float ledgePushSize=2f;
	float pushDuration = 1.0f; 
	
	float m_timeOnGround;
	public float TimeOnGround {get{return m_timeOnGround;}}
	
	PlayerController m_pController;
	RagdollBlend m_ragdoll;
	
	/// <summary>
	/// Last bounce, holding the fudged normal and the clamped incoming velocity, kept so
	/// PlayerInputBounce can size the extra push.
	/// </summary>
	BounceInfo m_prevBounceInfo;
	/// <summary>
	/// eUnsteady forces the unsteady state; eStable allows a return to stable, but only when the
	/// speed check does not already call for unsteady; eNone leaves it to speed.
	/// </summary>
	BalanceState m_overrideSteadiness = BalanceState.eNone;

	/// <summary>
	/// The cosines are computed only here, so later edits to maxSlopeAngle or bounceMaxAngle are
	/// not picked up.
	/// </summary>
	public void Awake()
	{
		if (coreControlPoint == null) {
			coreControlPoint = transform.Find("CoreControlPoint");
		}
	
		m_pController = GetComponent<PlayerController>();
		m_ragdoll = GetComponent<RagdollBlend>();
		m_oldCorePosition = coreControlPoint.position;
		targetZ = transform.position.z;
		m_cosSlopeAngle = Mathf.Cos(maxSlopeAngle*Mathf.Deg2Rad);
		m_cosBounceMax = Mathf.Cos(bounceMaxAngle*Mathf.Deg2Rad);
		m_jumpTime = 0;
		ResetBounceCoR();
		m_timeOnGround = 0f;
		m_prevBounceInfo.Reset();
		m_bounceImpactPool = ParticlePool.AddPool(m_bounceVFX, 1);	
	}

	/// <summary>
	/// Adds f to the character's velocity. When standing on a rigidbody, it also pushes that body
	/// with the opposite impulse, scaled by playerMass and divided by the time scale.
	/// </summary>
	public void Impulse(Vector3 f)
	{
		mainVelocity += f;
		if (onGround && standingOn.otherBody) {
			// Switching useGravity off and on leaves it enabled; FixedUpdate uses the same toggle
			// before pushing platforms.
			if (standingOn.otherBody.useGravity) {
				standingOn.otherBody.useGravity = false;
				standingOn.otherBody.useGravity = true;
			}
			standingOn.otherBody.AddForceAtPosition(f * -playerMass / TimeManager.TimeScale, standingOn.point, ForceMode.Impulse);
		}
	}
	
	/// <summary>
	/// Ground hit data; otherWorldToLocal maps world points into the hit body's frame as it was at
	/// raycast time, so the next step can tell how far the platform moved.
	/// </summary>
	public struct RaycastResult
	{
		public Vector3 normal;
		public Vector3 point;
		public Vector3 velocity;
		public float height;
		public Rigidbody otherBody;
		public Matrix4x4 otherWorldToLocal;
		public string tag;
	}

	// If this gets done before FixedUpdate, the results are undefined.
	// We cache the return in "standingOn".
	bool RaycastToGround(out RaycastResult info_out)
	{
		Vector3 Offset = Vector3.zero;
		// While airborne and not in ragdoll, the ray length changes by the toe's height relative
		// to its parent so it reaches the posed feet. Offset only ever has a y component, so the
		// ray is vertical.
		if(GetComponent<PlayerController>().GetState().AirborneState && ! GetComponent<RagdollBlend>().mRagdoll)
		{
			Offset.y = toeTransform.position.y - toeTransformParent.position.y;
		}
		
		RaycastHit hit = new RaycastHit();


		Offset.y -= 0.8f;
		
		// Example: toe 0.1 below its parent gives Offset.y = -0.9, len 0.9 and a cast of 0.96 with
		// the default pad.
		float len = Offset.magnitude;

		Ray ray = new Ray();
		ray.origin = coreControlPoint.position;
		ray.direction = Offset/len;
		
		float rayPad = 0.06f;
		// Longer reach when running right faster than 3 on a slope whose normal leans +x, so
		// ground falling away is not lost.
		if(onGround && standingOn.normal.x > 0.1f && GetComponent<PlatformCharacter>().mainVelocity.x > 3.0f)
			rayPad = 0.12f;

		float rayCastDist = len + rayPad;
		
		if(Physics.Raycast(ray, out hit, rayCastDist, m_raycastLayerMask))
		{
			info_out.normal = hit.normal;
			info_out.point = hit.point;
			// Vertical distance from the core point, since the ray is vertical.
			info_out.height = hit.distance * -ray.direction.y;
			info_out.velocity = Vector3.zero;
			info_out.otherBody = hit.rigidbody;
			info_out.tag = hit.collider.tag;
			if (info_out.otherBody) {
				// Normalized inverse rotation; TRS(q⁻¹·(-position), q⁻¹, 1) maps a world point p
				// to q⁻¹·(p - position), the body's local frame.
				var inverseRotation = Utils.Conjugate(info_out.otherBody.rotation);
				var invLength = 1f / Mathf.Sqrt (inverseRotation.x * inverseRotation.x + inverseRotation.y * inverseRotation.y + inverseRotation.z * inverseRotation.z + inverseRotation.w * inverseRotation.w);
				inverseRotation = new Quaternion (inverseRotation.x * invLength, inverseRotation.y * invLength, inverseRotation.z * invLength, inverseRotation.w * invLength);
				info_out.otherWorldToLocal = Matrix4x4.TRS (inverseRotation * -info_out.otherBody.position, inverseRotation, Vector3.one);
				info_out.velocity = info_out.otherBody.GetPointVelocity (hit.point);
			} else {
				info_out.otherWorldToLocal = Matrix4x4.identity;
			}
			return true;
		}
		// A miss gives a zero normal, a null body and height 0; the normal's sqrMagnitude check in
		// FixedUpdate guards against the zero normal.
		info_out = new RaycastResult();
		return false;
	}
	
	/// <summary>
	/// Looks for a ledge to the right. A cast from below the core and 0.2 left of it must hit a
	/// face pointing almost straight at -x (dot over 0.98, within about 11 degrees), and a second
	/// cast from 0.8 above the core must find nothing. ledgeTransform is set from the first hit
	/// even when the second cast rejects it.
	/// </summary>
	public bool CheckForledge(out Transform ledgeTransform, float lowerCastPosition = 0.4f)
	{
		ledgeTransform = null;
		Ray checkledgeRay = new Ray();
		Vector3 offsetPosition = coreControlPoint.position;
		offsetPosition.y -= lowerCastPosition;
		offsetPosition.x -= 0.2f;
		checkledgeRay.origin = offsetPosition;
		checkledgeRay.direction = Vector3.right;
		RaycastHit hit = new RaycastHit();
		float rayCastDist = 1.2f;
		if(Physics.Raycast(checkledgeRay, out hit, rayCastDist, m_raycastLayerMask) && Vector3.Dot( hit.normal, Vector3.left) > 0.98f)
		{
			ledgeTransform = hit.collider.transform;
			offsetPosition.y+= lowerCastPosition + 0.8f;
			checkledgeRay.origin = offsetPosition;
			checkledgeRay.direction = Vector3.right;
			return !Physics.Raycast(checkledgeRay, out hit, rayCastDist, m_raycastLayerMask);
		}
        return false;
	}
	
	/// <summary>
	/// The fraction runs from 0 just after a physics step toward 1 as the next one nears, using the
	/// position saved at the start of FixedUpdate.
	/// </summary>
	public Vector3 GetGroundPoint()
	{
		// returns a point 0.8f below the interpolated coreControlPoint
		return Vector3.Slerp(m_oldCorePosition, coreControlPoint.position, (Time.time - Time.fixedTime)/Time.fixedDeltaTime) + Vector3.down*0.8f;
	}
	
	public void SetSteadyState(BalanceState balState)
	{
		m_overrideSteadiness = balState;
	}
	
	void FixedUpdate()
	{
		// A zero-length step leaves position, velocity and timers untouched.
		if(Time.deltaTime <= Mathf.Epsilon)
			return;
		
		// Saved before moving so GetGroundPoint can interpolate between steps.
		m_oldCorePosition = coreControlPoint.position;
		
		// step 2: move the coreControlPoint based on the movement
		// first to be relative to the moving platform
		
		Vector3 movingPlatformMovement = Vector3.zero;
		if(onGround && !m_ragdoll.mRagdoll && standingOn.otherBody != null)
		{
			// Last step's contact point is taken into the platform's old local frame and back out
			// with its current pose; the difference is how far the platform carried that point.
			var localPoint = standingOn.otherWorldToLocal.MultiplyPoint(standingOn.point);
			movingPlatformMovement = standingOn.otherBody.rotation*localPoint+standingOn.otherBody.position-standingOn.point;
		}
		coreControlPoint.position = coreControlPoint.position + mainVelocity*Time.deltaTime + movingPlatformMovement;
	
		// step 3: raycast down to find the platform
		
		bool newOnGround = RaycastToGround(out standingOn);
		// Flat ground, or ground leaning toward -x, arms a 0.2 s window. While the window runs, a
		// slope steeper than maxSlopeAngle leaning +x is treated as air with an up normal. Being
		// airborne or off ground disarms it.
		if(!newOnGround || m_pController.GetState().AirborneState)
		{
			m_ResistSlopeTime = 0;
		}
		else if( standingOn.normal.x < 0.01f) 
		{
			m_ResistSlopeTime = 0.2f;
		}
		else
		{
			m_ResistSlopeTime = Mathf.Max(0, m_ResistSlopeTime - Time.deltaTime);
			if(m_ResistSlopeTime > 0 && m_cosSlopeAngle > standingOn.normal.y && standingOn.normal.x > 0)
			{
				newOnGround = false;
				standingOn.normal = Vector3.up;
			}
		}
		
		// these is the transition condition from falling into the air to diving into a ball
		if(newOnGround && ! onGround && m_pController.GetState() is JumpStartBehaviour && (m_pController.GetState() as JumpStartBehaviour).IsDiving)
		{
			if (standingOn.tag != "BouncyBalls") {
				(m_pController.GetState (PlayerBehaviour.eAirborne) as AirborneBehaviour).IsDiving = true;
			}
			m_pController.SetState(PlayerBehaviour.eAirborne);
		}

		// Ground events fire only on a change and never in ragdoll; landing on BouncyBalls also
		// switches to airborne.
		if(!m_ragdoll.mRagdoll && onGround != newOnGround)
		{
			if(newOnGround)
			{
				SendMessage("NowOnGround",standingOn.point,SendMessageOptions.DontRequireReceiver);
				if(standingOn.tag == "BouncyBalls")
				{
					m_pController.SetState(PlayerBehaviour.eAirborne);
				}
			}
			else
			{
				SendMessage("NowOffGround",SendMessageOptions.DontRequireReceiver);
			}
		}
		
		if (!m_pController.GetState().AirborneState)
		{
			// A too-steep surface sets airborne first. Example with threshold 1.42: unsteady above
			// a squared platform speed of 2.0464, stable again at or below 1.9864; the 0.03 gap
			// stops flicker near the threshold.
			if (standingOn.normal.sqrMagnitude > float.Epsilon && m_cosSlopeAngle > standingOn.normal.y && newOnGround)
			{
				m_pController.SetState(PlayerBehaviour.eAirborne, BalanceState.eStable);
			}
			else if ((m_overrideSteadiness == BalanceState.eUnsteady || standingOn.velocity.sqrMagnitude > unsteadyThreshold * unsteadyThreshold + 0.03f) && !m_pController.IsUnsteady)
			{
				m_pController.SetState(BalanceState.eUnsteady);
			}
			else if (m_overrideSteadiness == BalanceState.eStable || standingOn.velocity.sqrMagnitude <= unsteadyThreshold * unsteadyThreshold - 0.03f)
			{
				// Returning to stable also waits for the controller's unstable timer to reach 0.
				if (m_pController.IsUnsteady && m_pController.UnstableTimer == 0)
					m_pController.SetState(BalanceState.eStable);
			}
		}
		
		if (m_ragdoll.mRagdoll)
		{
			// The ragdoll owns motion here: a pending bounce is used once and cleared, then the
			// core point and velocity are copied from its physics.
			BounceInfo bi = m_ragdoll.bounceInfo;
			if (bi.IsValid)
			{
				newOnGround = false;
				ApplyBounce(bi);
				m_ragdoll.ClearBounce();
			}
			coreControlPoint.position = m_ragdoll.GetPhysicsCenter();
			mainVelocity = m_ragdoll.GetPhysicsVel();
		}
		else
		{
			// step 4: if we're within a certain distance of the ground when walking,
			// move coreControlPoint to be corrected coreheight above the surface,
			// move velocity up to move with the platform

			if(newOnGround && standingOn.height <= desiredCoreHeight + 0.1f)
			{
				Vector3 correction = Vector3.zero;
				if(mainVelocity.y <= movingPlatformVel.y || coreControlPoint.position.y < standingOn.point.y+desiredCoreHeight)
				{
					Vector3 new_position = coreControlPoint.position;
					new_position.y = standingOn.point.y+desiredCoreHeight;
					coreControlPoint.position = new_position;
				}
				
				// Catches up to the platform's vertical speed and pushes the platform with the
				// opposite of that velocity change times playerMass.
				if(mainVelocity.y < movingPlatformVel.y && !GetComponent<PlayerController>().GetState().AirborneState)
				{
					correction.y = movingPlatformVel.y - mainVelocity.y;
					mainVelocity.y = movingPlatformVel.y;
				}
				
				if(standingOn.otherBody != null)
				{
					if(standingOn.otherBody.useGravity)
					{
						standingOn.otherBody.useGravity = false;
						standingOn.otherBody.useGravity = true;
					}
					standingOn.otherBody.AddForceAtPosition(correction*-playerMass/TimeManager.TimeScale, standingOn.point, ForceMode.Impulse);
				}
			}
			// step 5: apply gravity
			
			mainVelocity = mainVelocity + m_gravMult * GravityHack.Instance.PlayerGravity * Time.deltaTime;
		
			// step 6: lerp the 'control point' z back to the target z
			float dz = 0;
			// Damped spring toward targetZ with damping 20 and stiffness 100. Example: at rest and
			// 0.1 short of targetZ, dz = 10, so 10·dt is added to z velocity.
			dz = -mainVelocity.z*20;
			dz += (targetZ - coreControlPoint.position.z)*100;
			
			mainVelocity = mainVelocity + Vector3.forward*dz*Time.deltaTime;
		}
		// Apply ground friction if m_applyFriction is true
		
		if(m_ragdoll.mRagdoll)
		{
			if(m_applyFriction)
			{
				// Friction ends on its own when not pushing to a ledge and the last step was
				// airborne or on ground steeper than maxFrictionAngle. Otherwise each step removes
				// friction times the ragdoll velocity, 60 percent at the default.
				if(!m_pushToLedge && (!onGround || Vector3.Dot(standingOn.normal, Vector3.up) < maxFrictionAngle))
				{
					m_applyFriction = false;
				}
				else
				{
					m_ragdoll.ApplyForceToAllBones(m_ragdoll.GetPhysicsVel() * -friction, ForceMode.VelocityChange);
				}
			}
			
			// Both lower arms are pushed toward +x while a ledge is still found at the lowered
			// cast height; once it is gone, the push and friction stop.
			if(m_pushToLedge)
			{
				Transform ledgeTransform;
				if(CheckForledge(out ledgeTransform, 0.25f))
				{
					BoneBlendData Arm = m_ragdoll.GetBoneFromLCType(LimbColliderType.LCLowerArm,0);
					Arm.physicsBody.AddForce(new Vector3(ledgePushSize,0,0),ForceMode.VelocityChange);
					Arm = m_ragdoll.GetBoneFromLCType(LimbColliderType.LCLowerArm,1);
					Arm.physicsBody.AddForce(new Vector3(ledgePushSize,0,0),ForceMode.VelocityChange);
				}
				else
					StopLedgePush();
			}			
		}
		
		// Committed last, so onGround inside this step still holds the previous result.
		onGround = newOnGround;
		if(onGround)
			m_timeOnGround += Time.deltaTime;
	}
	
	/// <summary>
	/// Starts friction and the ledge push together; Invoke ends both after pushDuration unless
	/// FixedUpdate stops them earlier.
	/// </summary>
	public void PushTowardsLedge()
	{
		m_applyFriction = true;
		m_pushToLedge = true;
		Invoke("StopLedgePush", pushDuration);
	}
	
	public void StopLedgePush()
	{
		m_pushToLedge = false;
		m_applyFriction = false;
	}
	
	void ApplyBounce(BounceInfo bi)
	{
		// Rejects surfaces more than bounceMaxAngle away from up.
		if(m_cosBounceMax > Vector3.Dot(bi.normal, Vector3.up)) 
			return; // don't bounce on vertical surfaces

		RagdollBlend rag = m_ragdoll;
		
		if(!rag.mRagdoll)
		{
			m_pController.SetState(PlayerBehaviour.eAirborne);
		}
		
		m_bounceTime = Time.time;
		
		// A jump recorded no more than preInputThreshold before this bounce counts as pressed in
		// time.
		bool inputBounce = m_jumpTime >= m_bounceTime - preInputThreshold;
		
		Vector3 n = bi.normal;

		// The obstacle's own fudge wins over bounceFudge, and it tilts the normal toward up by
		// that fraction.
		float fudge = (bi.Fudge > Mathf.Epsilon) ? bi.Fudge : bounceFudge;
		if(fudge > Mathf.Epsilon)
		{
			n = Vector3.Slerp(n, Vector3.up, fudge);
		}
		
		rag.EraseVel();
		
		m_prevBounceInfo = bi;
		m_prevBounceInfo.normal = n;
		
		// Raises the incoming speed to the obstacle's floor while keeping its direction.
		if(bi.Min > Mathf.Epsilon)
		{
			float mag = bi.velocity.magnitude;
			bi.velocity /= mag;
			mag = Mathf.Max(mag, bi.Min);
			bi.velocity *= mag;
		}
		
		// Reflects the velocity about n with restitution e. Example: v = (0,-5,0), n up, e = 1.5:
		// v·n = -5, so v - n·2.5·(-5) = (0,7.5,0).
		n = bi.velocity - n*(e + 1)*Vector3.Dot(bi.velocity,n);
		m_prevBounceInfo.velocity = bi.velocity;
		
		// Pressed in time: the extra push and effect happen now, and the stored bounce is cleared
		// so SetJumpTime cannot add it again. The replay event name must match
		// CreateBounceImpactEffect.
		if(inputBounce)
		{
			GetComponent<ImpactScores>().ScoreLoc("ScoreSuperBounce", "SCORE_SUPER_BOUNCE", 20, PowerupType.eAirPointBoost);
			n += PlayerInputBounce();
			m_prevBounceInfo.Reset();
			
			ImpactData data = new ImpactData();
			data.position = coreControlPoint.position;
			Replay rePlay = RagdollBlend.activePlayer.GetComponent<Replay>();
			rePlay.RegisterEvent(gameObject,"CreateBounceImpactEffect",data);
			m_bounceImpactPool.Create(coreControlPoint.position,Quaternion.identity);
		}
		else
		{
			GetComponent<ImpactScores>().ScoreLoc("ScoreBounce", "SCORE_BOUNCE", 5, PowerupType.eAirPointBoost);
		}
		// Only bounces without a speed floor fade; e stops at 0 rather than going negative.
		if (bi.Min < Mathf.Epsilon)
		{
			if(e < bounceDecrease)
			{
				e = 0;
			}
			else
			{
				e -= bounceDecrease;
			}
		}
		m_bounceDir = n;
		// Z is replaced by a pull back toward targetZ of 0.4 per unit of offset.
		m_bounceDir.z = -(coreControlPoint.position.z - targetZ)*0.4f;
		rag.ApplyForceToAllBones(m_bounceDir, ForceMode.VelocityChange);
		
		FingerWatcher.Instance.ClearAllGesture("Up");
		FingerWatcher.Instance.ClearAllGesture("RightUp");
		FingerWatcher.Instance.ClearAllGesture("LeftUp");
	}
	
	/// <summary>
	/// Called by name through the replay events registered in ApplyBounce and SetJumpTime.
	/// </summary>
	void CreateBounceImpactEffect(ImpactData d)
	{
		m_bounceImpactPool.Create(d.position,Quaternion.identity);
	}
	
	public void EditGravity(float m)
	{
		m_gravMult = m;
	}

	/// <summary>
	/// Ends an active float powerup only while gravity is scaled, then restores normal gravity.
	/// </summary>
	public void CancelFloating()
	{
		Powerup p = GetComponent<PlayerController>().CheckPowerup(PowerupType.eFloat);
		if(p && p.IsActive)
		{
			if(m_gravMult < 1 || m_gravMult > 1)
			{
				p.StopPower();
				p.Cooldown();
				m_gravMult = 1;
			}
		}
	}

	/// <summary>
	/// Late jump: while a bounce is stored, a jump after it that is still within postBounceDistance
	/// of the bounce point along its normal gives the super bounce. The stored bounce is cleared
	/// either way.
	/// </summary>
	public void SetJumpTime(float t)
	{
		m_jumpTime = t;
		if(m_prevBounceInfo.IsValid)
		{
			if(m_jumpTime > m_bounceTime && Vector3.Dot(coreControlPoint.position - m_prevBounceInfo.point, m_prevBounceInfo.normal) < postBounceDistance)
			{
				GetComponent<ImpactScores>().ScoreLoc("ScoreSuperBounce", "SCORE_SUPER_BOUNCE", 20, PowerupType.eAirPointBoost);
				m_ragdoll.ApplyForceToAllBones(PlayerInputBounce(), ForceMode.VelocityChange);
				
				ImpactData data = new ImpactData();
				data.position = coreControlPoint.position;
				Replay rePlay = RagdollBlend.activePlayer.GetComponent<Replay>();
				rePlay.RegisterEvent(gameObject,"CreateBounceImpactEffect",data);
				m_bounceImpactPool.Create(coreControlPoint.position,Quaternion.identity);
			}
			m_prevBounceInfo.Reset();
		}
	}
	
	/// <summary>
	/// Extra speed along the bounce normal in the XY plane, which also restores full restitution.
	/// Example: incoming speed 8 with the defaults gives min(12 - 8, 8·1.2 - 8) = 1.6; above
	/// playerInputBounce the first term is negative.
	/// </summary>
	Vector3 PlayerInputBounce()
	{
		float scale = m_prevBounceInfo.velocity.magnitude;
		ResetBounceCoR();
		Vector3 normalBounce = m_prevBounceInfo.normal;
		normalBounce.z = 0;
		normalBounce *= Mathf.Min(playerInputBounce - scale, scale*bouncePercentageMax - scale);
		return normalBounce;
	}
	
	/// <summary>
	/// FixedUpdate only applies this friction while in ragdoll.
	/// </summary>
	public void ApplyFriction(bool val)
	{
		m_applyFriction = val;
	}
}
