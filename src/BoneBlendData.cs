/*
 * Keeps one bone in three parallel hierarchies (animated, physics ragdoll and final displayed) and
 * blends the final bone between the animated and simulated poses. The constructor copies the
 * animated local pose onto the other two bones and adds a LimbCollider. Setup has to run once
 * every bone object exists, because it finds the parent by matching the joint's connected body
 * across the whole array. FixedUpdate advances the blend weight and motor strength, and either
 * drives the joint toward the animation or moves the rigidbody onto the final pose. LateUpdate
 * estimates animation velocities and writes the blended pose to the final bone.
 */
using UnityEngine;

[System.Serializable]
public class BoneBlendData
{
	/// <summary>
	/// Previous-frame animated world pose; UpdateVelFromAnim differences against it, then
	/// overwrites it.
	/// </summary>
	private Vector3 oldAnimPos;
	private Quaternion oldAnimRot;

	/// <summary>
	/// Velocities estimated from animated motion (angular in radians per second), handed to the
	/// rigidbody when it is moved onto the final pose.
	/// </summary>
	private Vector3 angularVel;
	private Vector3 velocity;

	/// <summary>
	/// 1 is pure animation and 0 pure physics; FixedUpdate shifts it by blendRate per second and
	/// clamps it to 0..1.
	/// </summary>
	public float blendAnimWeight = 1f;	// Weight of blending bone towards the animation

	internal Transform animBone;
	internal Transform finalBone;

	internal Transform physicsBone;
	internal Rigidbody physicsBody;
	internal ConfigurableJoint physicsJoint;

	/// <summary>
	/// motorStrength mirrors the joint drive's maximum force, and driveRate ramps it per second.
	/// </summary>
	public float motorStrength;
	public float blendRate;
	public float driveRate;

	internal Quaternion mBindPose;	// Initial pose
	internal Quaternion mBindPoseLocal;	// Initial pose

	internal Vector3 mInitialLocalPos;

	public int id;
	internal BoneBlendData parentRagdollBone;

	internal LimbColliderType mLCType;

	internal bool useGravity;

	/// <summary>
	/// Static, so each constructor overwrites these with the same lookups; NameToLayer returns -1
	/// for a missing layer name.
	/// </summary>
	internal static int playerRagdollLayer;
	internal static int drivePoseLayer;

	public BoneBlendData(RagdollBlend parent, int id, Transform ab, Transform pb, Transform fb)
	{
		this.id = id;
		animBone = ab;
		physicsBone = pb;
		finalBone = fb;
		physicsBody = physicsBone.GetComponent<Rigidbody>();
		physicsJoint = physicsBone.GetComponent<ConfigurableJoint>();
		useGravity = true;

		mLCType = LimbColliderType.LCNotSpecified;

		playerRagdollLayer = LayerMask.NameToLayer("PlayerRagdoll");
		drivePoseLayer = LayerMask.NameToLayer("DrivePose");

		physicsBone.gameObject.layer = drivePoseLayer;

		oldAnimPos = animBone.position;
		oldAnimRot = animBone.rotation;

		// Chained assignment puts both the physics and final bones on the animated local pose, so
		// all three start aligned.
		finalBone.localRotation = 
			physicsBone.localRotation = animBone.localRotation;

		finalBone.localPosition = 
			physicsBone.localPosition = animBone.localPosition;
		
		// Built-in gravity is off because FixedUpdate adds gravity itself.
		if (physicsBody) {
			physicsBody.useGravity = false;
			physicsBody.interpolation = RigidbodyInterpolation.Interpolate;
			physicsBody.position = finalBone.position;
			LimbCollider lc = physicsBody.gameObject.AddComponent<LimbCollider>();
			lc.parentController = parent;
			lc.id = id;
		}
	}

	public string name {
		get {
			return finalBone.name;
		}
	}

	public void Setup(RagdollBlend parent, BoneBlendData[] allBones)
	{
		if (physicsJoint) {
			if (physicsJoint.connectedBody == null) {
				parentRagdollBone = null;
			} else {
				// Linear search where the first match wins; the throw below fires when the
				// connected body belongs to none of the bones.
				for (int i = 0;i<allBones.Length;i++) {
					if (allBones[i].physicsBody == physicsJoint.connectedBody) {
						parentRagdollBone =  allBones[i];
						break;
					}
				}
				if (parentRagdollBone == null) {
					throw new UnityException ("Unable to find parent bone for bone: " + name);
				}
			}
		}

		if (physicsBody) {
			// Relies on the LimbCollider that the constructor added.
			LimbCollider lc = physicsBody.gameObject.GetComponent<LimbCollider>();
			lc.reportCollisions = true;
			LimbColliderType type = parent.ResolveLimbColliderType(lc, this);
			lc.mType = type;
			mLCType = type;
		}

		mBindPose = animBone.rotation;
		mBindPoseLocal = animBone.localRotation;
		mInitialLocalPos = physicsBone.localPosition;
	}

	public void SetupDrive()
	{
		if (physicsJoint) {
			// A maximum force of 0 leaves the drive inert until SetDriveToAnimation raises it.
			JointDrive jd = new JointDrive();
			jd.maximumForce = 0;
			jd.mode = JointDriveMode.Position;
			jd.positionSpring = 10000;
			jd.positionDamper = 50;
			
			physicsJoint.rotationDriveMode = RotationDriveMode.XYAndZ;
			physicsJoint.angularXDrive = jd;
			physicsJoint.angularYZDrive = jd;
			physicsJoint.targetRotation = Quaternion.identity;
			// Only non-root joints get their linear motion locked, so the root can still
			// translate.
			if (parentRagdollBone != null) {
				physicsJoint.xMotion = ConfigurableJointMotion.Locked;
				physicsJoint.yMotion = ConfigurableJointMotion.Locked;
				physicsJoint.zMotion = ConfigurableJointMotion.Locked;
			}
		}
	}

	//	Free or limit the joint's angular motion
	public void SetConstraints(bool on)
	{
		// Joints with no connected body are left untouched.
		if (physicsJoint && physicsJoint.connectedBody) {
			if (!on) {
				physicsJoint.angularXMotion = ConfigurableJointMotion.Free;
				physicsJoint.angularYMotion = ConfigurableJointMotion.Free;
				physicsJoint.angularZMotion = ConfigurableJointMotion.Free;
			} else {
				physicsJoint.angularXMotion = ConfigurableJointMotion.Limited;
				physicsJoint.angularYMotion = ConfigurableJointMotion.Limited;
				physicsJoint.angularZMotion = ConfigurableJointMotion.Limited;
			}
		}
	}

	// Set the target rotation of the joint physics
	public void SetMotorToAnimation()
	{
		if (physicsJoint != null) {
			// targetAlignment has axis × secondaryAxis as forward and secondaryAxis as up; the
			// sandwich below expresses the target in that frame.
			Vector3 primaryAxis = physicsJoint.secondaryAxis;
			Vector3 secondaryAxis = Vector3.Cross(physicsJoint.axis, physicsJoint.secondaryAxis);
			
			Quaternion targetAlignment = Quaternion.LookRotation(secondaryAxis, primaryAxis);
	
			// Get local space target rotation
			Quaternion targetLocalRot = animBone.rotation;
			// The target becomes the animated rotation relative to the parent's animated rotation,
			// rebased on the parent's bind pose, then taken relative to this bone's own bind pose.
			if (parentRagdollBone != null) {
				Quaternion r = parentRagdollBone.mBindPose * Utils.Conjugate(parentRagdollBone.animBone.rotation); 
				targetLocalRot = r * targetLocalRot;
			}
			targetLocalRot = Utils.Conjugate(mBindPose) * targetLocalRot;
							
			// Rotate that by the alignment
			physicsJoint.targetRotation = Utils.Conjugate(targetAlignment)* Utils.Conjugate(targetLocalRot) * targetAlignment;;
		}
	}

	//	Set the max spring force for the motor
	public void SetDriveToAnimation(float maxForce = 0)
	{
		// Stored even without a joint, so the ramp in FixedUpdate keeps its value.
		motorStrength = maxForce; 

		if (physicsJoint != null) {
			JointDrive jd = physicsJoint.angularXDrive;
			jd.maximumForce = maxForce;

			// Zero or less sets mode None, which turns the drive off; only angularXDrive is read,
			// and both drives receive the result.
			if (maxForce > 0) {
				jd.mode = JointDriveMode.Position;
			} else {
				jd.mode = JointDriveMode.None;
			}

			physicsJoint.angularXDrive = jd;
			physicsJoint.angularYZDrive = jd;
		}
	}

	public void UpdatePhysicsPosFromFinal(Quaternion r)
	{
		if (physicsBody != null) {
			// r is an extra rotation applied in front of the final rotation; the animation
			// velocities keep the body moving when physics takes over.
			physicsBody.MovePosition(finalBone.position);
			physicsBody.MoveRotation(r*finalBone.rotation);
			physicsBody.angularVelocity = angularVel;
			physicsBody.velocity = velocity;
		}
	}

	public void SetVelFromAnim(float frac, Vector3 baseVel)
	{
		if (physicsBody != null) {
			// frac 0 keeps the current velocities and 1 replaces them; baseVel is added to the
			// linear part only.
			physicsBody.angularVelocity = Vector3.Lerp(physicsBody.angularVelocity, angularVel, frac);
			physicsBody.velocity = Vector3.Lerp(physicsBody.velocity, velocity + baseVel, frac);
		}
	}

	public void UpdateVelFromAnim(Vector3 mainVel, bool update)
	{
		Rigidbody rb = physicsBody;

		if (rb != null) {
			if (update) {
				// A move of 0.1 units in 0.02 s gives 5 units/s, plus mainVel.
				velocity = (animBone.position - oldAnimPos)/Time.deltaTime + mainVel;

				Quaternion deltaQ = animBone.rotation * Utils.Conjugate(oldAnimRot);

				// Negating gives the shorter arc; for example, 3 degrees in 0.02 s is 150 deg/s,
				// about 2.62 rad/s after Deg2Rad.
				if (deltaQ.w < 0) {
					deltaQ = new Quaternion(-deltaQ.x, -deltaQ.y, -deltaQ.z, -deltaQ.w);
				}

				float ang;
				Vector3 axis;
				deltaQ.ToAngleAxis(out ang, out axis);

				angularVel = axis * (ang /Time.deltaTime)*Mathf.Deg2Rad;
			} else {
				// The angular velocity keeps its previous value here.
				velocity = mainVel;
			}

			// Stored even when update is false, so the next update measures a single frame.
			oldAnimPos = animBone.position;
			oldAnimRot = animBone.rotation;
		}
	}

	// Control the bone from FixedUpdate
	public void FixedUpdate(Vector3 mainVel, Vector3 offset, Quaternion r)
	{
		if (physicsBody) {
			// Apply rate of change of animation blend
			blendAnimWeight = Mathf.Clamp01(blendAnimWeight + Time.deltaTime*blendRate);

			if (driveRate != 0) {
				// A negative rate ramps the strength down; at zero both are clamped and the ramp
				// stops. SetDriveToAnimation writes ms into motorStrength.
				float ms = motorStrength + driveRate * Time.deltaTime;
				if (ms <= 0) {
					ms = 0;
					driveRate = 0;
				}
				SetDriveToAnimation(ms);
			}

			if (motorStrength > 0) {
				// Reaching full animation resets the motor and all rates.
				if (blendAnimWeight == 1) {
					motorStrength = 0;
					blendRate = 0;
					driveRate = 0;
					SetDriveToAnimation(0);
				} else {
					SetMotorToAnimation();
				}
			}

			// With no motor, any animation weight moves the body onto the final pose each step;
			// weight 0 leaves it a free ragdoll.
			if (motorStrength == 0 && blendAnimWeight > 0) {
				UpdatePhysicsPosFromFinal(r);
			}
			
			if (useGravity) {
				physicsBody.AddForce(GravityHack.Instance.PlayerGravity, ForceMode.Acceleration);
			}
		}
	}

	// Controls the blend weights of the bone towards the physics or animation poses
	public void LateUpdate(Vector3 mainVel, Quaternion coreRotation, Vector3 mainPosition, bool updateVel)
	{
		// Runs first, so the differences use the previous frame's stored pose.
		UpdateVelFromAnim(mainVel, updateVel);
		
		// The root position comes from the animation
		if (blendAnimWeight == 1) {
			finalBone.localPosition = animBone.localPosition;
		}

		if (physicsBody) {	// We only blend if there's a rigidbody
			if (parentRagdollBone == null) {
				// Root component blends slightly towards animated position, to compensate for drift
				Vector3 p = physicsBone.position;
				if (blendAnimWeight > 0) {
					p = Vector3.Lerp(p, mainPosition, Mathf.SmoothStep(0.0f, 1.0f, blendAnimWeight*2));
				}

				finalBone.position = Vector3.Lerp(p, mainPosition, blendAnimWeight);
				finalBone.rotation = Quaternion.Slerp(physicsBone.rotation, animBone.rotation*coreRotation, blendAnimWeight);
			} else {
				// A direct child in the animated hierarchy only needs a slerp of local rotations.
				if (animBone.parent == parentRagdollBone.animBone) {
					finalBone.localRotation = Quaternion.Slerp(physicsBone.localRotation, animBone.localRotation, blendAnimWeight);
				} else if (mLCType == LimbColliderType.LCChest 
				           || mLCType == LimbColliderType.LCCalf 
				           || mLCType == LimbColliderType.LCHead) {
					// Chest, calf and head have an intermediate bone above them. Its local
					// rotation is blended from half the physics relative rotation toward the
					// animated one.
					Quaternion animDiff = Utils.Conjugate(parentRagdollBone.animBone.rotation) * animBone.rotation;
					Quaternion physicsDiff = Utils.Conjugate(parentRagdollBone.physicsBone.rotation) * physicsBone.rotation;

					// Blend the pre-parent to midway between the two bones

					Quaternion mid = Quaternion.Slerp(Quaternion.identity, physicsDiff, 0.5f);
					finalBone.parent.localRotation = Quaternion.Slerp(mid, animBone.parent.localRotation, blendAnimWeight);

					// Blend between physics joint angle and re-calculated animation angle
					finalBone.rotation = parentRagdollBone.finalBone.rotation * 
						Quaternion.Slerp(physicsDiff, animDiff, blendAnimWeight);
				} else {
					// Reads the parent's finalBone rotation as it stands at this moment, so the
					// parent's value for this frame has to be written first.
					Quaternion animDiff = Utils.Conjugate(parentRagdollBone.animBone.rotation) * animBone.rotation;
					Quaternion physicsDiff = Utils.Conjugate(parentRagdollBone.physicsBone.rotation) * physicsBone.rotation;

					finalBone.rotation = parentRagdollBone.finalBone.rotation * 
						Quaternion.Slerp(physicsDiff, animDiff, blendAnimWeight);
				}
			}
		} else {
			// Without a rigidbody, the bone simply follows the animation.
			finalBone.localRotation = animBone.localRotation;
		}
	}
}
