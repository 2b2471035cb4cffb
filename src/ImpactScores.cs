using System;
using System.Collections.Generic;
using UnityEngine;

public class ImpactScores : MonoBehaviour
{
	private class OldCollision
	{
		public GameObject obj;

		public float time;

		public bool minor;
	}

	public float ignoreTime = 1f;

	public float maxSplatAngle = 10f;

	public float maxSplatWaterAngle = 30f;

	private List<OldCollision> m_oldCollisions = new List<OldCollision>();

	private int m_edgeOfWorldLayer;

	private bool m_hasSplatted;

	private bool m_hasScoredWipeout;

	private int m_impactCount;

	private RagdollBlend m_ragdoll;

	private LevelScoreValue m_scores;

	internal bool disableScores;

	private void Start()
	{
		m_edgeOfWorldLayer = LayerMask.NameToLayer("EdgeOfWorld");
		m_ragdoll = GetComponent<RagdollBlend>();
		m_scores = GameManager.Instance.GetComponent<LevelScoreValue>();
	}

	private void Update()
	{
		// Only the oldest entry is removed, and at most one per frame. Later entries can linger
		// past ignoreTime, but ScoreLoc already treats those as stale.
		if (m_oldCollisions.Count > 0 && m_oldCollisions[0].time < Time.time - ignoreTime)
		{
			m_oldCollisions.RemoveAt(0);
		}
	}

	public void ScoreLoc(string scoreId, string name, int score, PowerupType scoreMult)
	{
		if (!disableScores)
		{
			int multiplier = 1;
			Powerup powerup = GetComponent<PlayerController>().CheckPowerup(scoreMult);
			if ((bool)powerup)
			{
				multiplier = (int)powerup.Value;
				powerup.TriggerPower();
			}
			StageStateMachine.Instance.Score(scoreId, name, score, multiplier);
		}
	}

	private void ScoreLoc(string scoreId, string name, int score)
	{
		ScoreLoc(scoreId, name, score, PowerupType.eImpactPointBoost);
	}

	/// <summary>
	/// Only the first wipeout pose scores until FinishedRagdolling clears the flag. It also turns
	/// disableScores off so that this one pose always counts.
	/// </summary>
	private void ScoreWipeoutLoc(string scoreId, string name, int score)
	{
		if (!m_hasScoredWipeout)
		{
			m_hasScoredWipeout = true;
			disableScores = false;
			ScoreLoc(scoreId, name, score);
		}
	}

	/// <summary>
	/// Counts every impact toward the growing impact bonus and also awards the named score when one
	/// is given. A null name marks a minor, unnamed hit. Within ignoreTime of an earlier hit on the
	/// same object, a repeat is dropped, except that a named hit following a minor one still scores
	/// its name without a second impact bonus.
	/// </summary>
	private void ScoreLoc(GameObject collideObj, string scoreId, string name, int score)
	{
		if (!base.enabled)
		{
			return;
		}
		// Platform hits are all keyed under null, so any two platforms share one entry for the
		// repeat check.
		if (collideObj.layer == LayerMask.NameToLayer("Platform"))
		{
			collideObj = null;
		}
		bool found = false;
		bool newImpact = true;
		foreach (OldCollision collision in m_oldCollisions)
		{
			if (collision.obj != collideObj)
			{
				continue;
			}
			// A recent entry only lets a named hit through after a minor one, and then clears
			// minor so the object cannot score a name twice inside the window.
			if (collision.time >= Time.time - ignoreTime)
			{
				if (name == null || !collision.minor)
				{
					return;
				}
				newImpact = false;
				collision.minor = false;
			}
			else
			{
				// A stale entry is reused and refreshed as if new, and records whether this hit is
				// minor.
				collision.minor = name == null;
			}
			found = true;
			collision.time = Time.time;
			break;
		}
		if (!disableScores)
		{
			// The impact bonus grows per hit: with impactScore 10, the third counted hit gives 30.
			// The count resets on wipeout and when ragdolling finishes.
			m_impactCount++;
		}
		if (newImpact)
		{
			ScoreLoc("ScoreImpact", "SCORE_IMPACT_" + UnityEngine.Random.Range(1, 9), m_scores.impactScore * m_impactCount);
		}
		if (name != null)
		{
			ScoreLoc(scoreId, name, score);
		}
		if (!found)
		{
			OldCollision newColl = new OldCollision();
			newColl.obj = collideObj;
			newColl.time = Time.time;
			newColl.minor = name == null;
			m_oldCollisions.Add(newColl);
		}
	}

	private void DrawBox(Matrix4x4 t, float r)
	{
		float num = 2f;
		Color white = Color.green;
		Vector3 p = t.MultiplyPoint(Vector3.zero);
		Vector3 vector = t.MultiplyVector(Vector3.right).normalized;
		Vector3 vector2 = t.MultiplyVector(Vector3.up).normalized;
		Vector3 vector3 = t.MultiplyVector(Vector3.forward).normalized;
		for (int i = -1; i < 2; i += 2)
		{
			for (int j = -1; j < 2; j += 2)
			{
				Debug.DrawLine(p, p - vector2 * r + vector3 * r * i + vector * r * j, white, num);
				Debug.DrawLine(p - vector2 * r + vector3 * r * i + vector * r * j, p - vector2 * r - vector3 * r * j + vector * r * i, white, num);
			}
		}
	}

	/// <summary>
	/// Returns the largest angle, in radians, between the surface plane and the lines from the
	/// stomach to each calf and to the head. Zero means the body lies flat on that plane.
	/// </summary>
	public float GetMaxAngleToSurface(Vector3 surface)
	{
		BoneBlendData boneFromLCType = m_ragdoll.GetBoneFromLCType(LimbColliderType.LCStomach);
		BoneBlendData[] array = new BoneBlendData[3]
		{
			m_ragdoll.GetBoneFromLCType(LimbColliderType.LCCalf, 0),
			m_ragdoll.GetBoneFromLCType(LimbColliderType.LCCalf, 1),
			m_ragdoll.GetBoneFromLCType(LimbColliderType.LCHead)
		};
		float num = 0f;
		for (int i = 0; i < array.Length; i++)
		{
			Vector3 lhs = array[i].finalBone.position - boneFromLCType.physicsBody.position;
			lhs = lhs.normalized;
			// A dot product of a unit vector with the normal is the sine of the angle to the
			// plane, so Asin gives that angle.
			float num2 = Mathf.Asin(Vector3.Dot(lhs, surface));
			num = Mathf.Max(num, Mathf.Abs(num2));
		}
		return num;
	}

	private void LimbImpact(LimbImpactData i)
	{
		if (!base.enabled)
		{
			return;
		}
		GameObject gameObject = i.m_collision.gameObject;
		if (gameObject.CompareTag("BouncyBalls"))
		{
			return;
		}
		if (gameObject.CompareTag("Pad"))
		{
			gameObject = gameObject.transform.parent.gameObject;
		}
		if (m_ragdoll.CheckRagdollStopped(Vector3.zero) || gameObject.layer == m_edgeOfWorldLayer)
		{
			return;
		}
		Vector3 impactForceSum = i.m_collision.impactForceSum;
		if (i.m_limb == LimbColliderType.LCHead)
		{
			// The head frame is tilted by 45 degrees about its forward axis before contact and
			// force are tested in local space.
			Matrix4x4 matrix4x = Matrix4x4.TRS(i.m_limbPos.position, i.m_limbPos.rotation * Quaternion.AngleAxis(-45f, Vector3.forward), Vector3.one);
			Vector3 vector = matrix4x.inverse.MultiplyPoint(i.m_collision.contacts[0].point);
			Vector3 normalized = matrix4x.inverse.MultiplyVector(impactForceSum).normalized;
			if (Mathf.Abs(vector.normalized.z) < 0.7f)
			{
				if (vector.y < 0f && normalized.y > 0f)
				{
					ScoreLoc(gameObject, "ScoreFacePlant", "SCORE_FACE_PLANT", m_scores.facePlantScore);
					return;
				}
				if (vector.y > 0f && normalized.z < 0.7f && gameObject.layer != LayerMask.NameToLayer("Platform"))
				{
					ScoreLoc(gameObject, "ScoreHeadBanger", "SCORE_HEADBANGER", m_scores.headbangerScore);
					return;
				}
			}
		}
		// A splat needs a near-upward contact normal (y > 0.9) while in ragdoll, and happens once
		// per airborne spell; NowOffGround clears the flag.
		if (i.m_collision.contacts[0].normal.y > 0.9f && m_ragdoll.mRagdoll && !m_hasSplatted)
		{
			float num = GetMaxAngleToSurface(i.m_collision.contacts[0].normal);
			// maxSplatAngle is given in degrees: 10 becomes about 0.175 rad.
			if (num < maxSplatAngle * ((float)Math.PI / 180f))
			{
				m_hasSplatted = true;
				ScoreLoc(gameObject, "ScoreSplat", "SCORE_SPLAT", m_scores.splatScore);
				return;
			}
		}
		if (i.m_limb == LimbColliderType.LCStomach)
		{
			Vector3 vector2 = -i.m_limbPos.up;
			if (Vector3.Dot(impactForceSum.normalized, vector2) < -0.7f)
			{
				ScoreLoc(gameObject, "ScoreGutBuster", "SCORE_GUTBUSTER", m_scores.gutbusterScore);
				return;
			}
		}
		if (i.m_limb == LimbColliderType.LCThigh)
		{
			Vector3 from = -m_ragdoll.GetBoneFromLCType(LimbColliderType.LCStomach).finalBone.up;
			float num2 = Vector3.Distance(i.m_collision.contacts[0].point, i.m_limbPos.position);
			if (num2 < 0.3f && Vector3.Dot(impactForceSum.normalized, from) > 0.4f)
			{
				ScoreLoc(gameObject, "ScoreRearEnd", "SCORE_REAR_END", m_scores.rearendScore);
				return;
			}
			Vector3 lhs = -m_ragdoll.GetBoneFromLCType(LimbColliderType.LCThigh).finalBone.right;
			Vector3 rhs = m_ragdoll.GetBoneFromLCType(LimbColliderType.LCThigh, 1).finalBone.right;
			if (Vector3.Dot(lhs, rhs) < -0.7f)
			{
				ScoreLoc(gameObject, "ScoreSplits", "SCORE_SPLITS", m_scores.splitsScore);
				return;
			}
		}
		// Hits matching no named move still count as a minor impact for the impact bonus.
		ScoreLoc(gameObject, string.Empty, null, 0);
	}

	private void NowOffGround()
	{
		m_hasSplatted = false;
	}

	private void FinishedRagdolling()
	{
		m_impactCount = 0;
		m_hasScoredWipeout = false;
	}

	private void EnterWipeoutState()
	{
		if (!base.enabled)
		{
			return;
		}
		m_impactCount = 0;
		RagdollBlend ragdoll = m_ragdoll;
		Transform finalBone = ragdoll.GetBoneFromLCType(LimbColliderType.LCStomach).finalBone;
		Transform finalBone2 = ragdoll.GetBoneFromLCType(LimbColliderType.LCChest).finalBone;
		Transform finalBone3 = ragdoll.GetBoneFromLCType(LimbColliderType.LCThigh).finalBone;
		Transform finalBone4 = ragdoll.GetBoneFromLCType(LimbColliderType.LCThigh, 1).finalBone;
		// A pose test only runs when the chest and both thighs line up with the stomach axis,
		// meaning the body is straight.
		if (Mathf.Abs(Vector3.Dot(finalBone.up, finalBone2.up)) > 0.7f && Mathf.Abs(Vector3.Dot(finalBone.up, finalBone3.up)) > 0.6f && Mathf.Abs(Vector3.Dot(finalBone.up, finalBone4.up)) > 0.6f)
		{
			Vector3 vector = -finalBone.right;
			if (vector.y < -0.5f)
			{
				ScoreWipeoutLoc("ScoreSwanDive", "SCORE_SWAN_DIVE", m_scores.swandiveScore);
			}
			if (vector.y > 0.5f)
			{
				ScoreWipeoutLoc("ScoreFeetFirst", "SCORE_FEET_FIRST", m_scores.feetFirstScore);
			}
			Vector3 vector2 = -finalBone.up;
			if (vector2.y < -0.5f)
			{
				ScoreWipeoutLoc("ScoreBellyFlop", "SCORE_BELLY_FLOP", m_scores.bellyFlopScore);
			}
			if (vector2.y > 0.5f)
			{
				ScoreWipeoutLoc("ScoreBackBreaker", "SCORE_BACKBREAKER", m_scores.backbreakerScore);
			}
		}
		// A cannonball needs both thighs bent away from the stomach axis, with the chest and both
		// calves above the stomach.
		if (!m_hasScoredWipeout && Mathf.Abs(Vector3.Dot(finalBone.up, finalBone3.up)) < 0.6f && Mathf.Abs(Vector3.Dot(finalBone.up, finalBone4.up)) < 0.6f)
		{
			Transform finalBone5 = ragdoll.GetBoneFromLCType(LimbColliderType.LCCalf).finalBone;
			Transform finalBone6 = ragdoll.GetBoneFromLCType(LimbColliderType.LCCalf, 1).finalBone;
			if (finalBone2.position.y > finalBone.position.y && finalBone5.position.y > finalBone.position.y && finalBone6.position.y > finalBone.position.y)
			{
				ScoreWipeoutLoc("ScoreCannonBall", "SCORE_CANNONBALL", m_scores.cannonballScore);
			}
		}
		if (!m_hasScoredWipeout)
		{
			Vector3 from = -ragdoll.GetBoneFromLCType(LimbColliderType.LCThigh).finalBone.right;
			Vector3 to = ragdoll.GetBoneFromLCType(LimbColliderType.LCThigh, 1).finalBone.right;
			Vector3 from2 = -ragdoll.GetBoneFromLCType(LimbColliderType.LCUpperArm).finalBone.right;
			Vector3 to2 = ragdoll.GetBoneFromLCType(LimbColliderType.LCUpperArm, 1).finalBone.right;
			if (Vector3.Angle(from, to) > 40f && Vector3.Angle(from, from2) > 60f && Vector3.Angle(to, to2) > 60f && Vector3.Angle(from2, to2) > 90f && Vector3.Angle(from, to2) > 90f && Vector3.Angle(to, from2) > 90f)
			{
				ScoreWipeoutLoc("ScoreStarFish", "SCORE_STARFISH", m_scores.starfishScore);
			}
		}
		// Wipeout pose scoring happens once, because the component disables itself.
		base.enabled = false;
	}
}
