/*
 * Turns ragdoll limb collisions and the body pose at wipeout into named style scores for the
 * stage. LimbImpact sorts each contact by limb, contact point and force direction, then passes it
 * to the collision-aware ScoreLoc. That overload drops repeat hits on the same object inside
 * ignoreTime, adds an escalating impact score, and forwards any named trick to the public
 * ScoreLoc, where a powerup may multiply it. EnterWipeoutState reads the pose once, awards at most
 * one wipeout trick and disables the component. NowOffGround and FinishedRagdolling clear the
 * flags that limit splat and wipeout scoring.
 */
using System.Collections.Generic;
using UnityEngine;

public class ImpactScores : MonoBehaviour
{
	/// <summary>
	/// One remembered contact: the object hit (null for any Platform-layer object), when it was
	/// last refreshed, and whether it was a minor hit with no named trick, which a later named
	/// trick on the same object may still upgrade.
	/// </summary>
	private class OldCollision
	{
		public GameObject obj;

		public float time;

		public bool minor;
	}

	public float ignoreTime = 1f;

	public float maxSplatAngle = 10f;

	public float maxSplatWaterAngle = 30f;

	/// <summary>
	/// ScoreLoc refreshes entries in place and appends unknown objects; Update trims from the
	/// front.
	/// </summary>
	private List<OldCollision> m_oldCollisions = new List<OldCollision>();

	private int m_edgeOfWorldLayer;

	/// <summary>
	/// Set by a splat so that only one splat scores until NowOffGround clears it.
	/// </summary>
	private bool m_hasSplatted;

	/// <summary>
	/// Latches the first wipeout trick; FinishedRagdolling clears it.
	/// </summary>
	private bool m_hasScoredWipeout;

	/// <summary>
	/// Impacts counted this ragdoll; it multiplies impactScore, so each further hit pays more.
	/// </summary>
	private int m_impactCount;

	private RagdollBlend m_ragdoll;

	private LevelScoreValue m_scores;

	/// <summary>
	/// When set, ScoreLoc sends nothing to the stage and impacts stop counting; ScoreWipeoutLoc
	/// clears it.
	/// </summary>
	internal bool disableScores;

	private void Start()
	{
		m_edgeOfWorldLayer = LayerMask.NameToLayer("EdgeOfWorld");
		m_ragdoll = GetComponent<RagdollBlend>();
		m_scores = GameManager.Instance.GetComponent<LevelScoreValue>();
	}

	private void Update()
	{
		// Removes at most one entry per frame, and only when the first entry is older than
		// ignoreTime; entries further back stay until they reach the front.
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
			// The powerup's Value is truncated to an int multiplier, so a value of 2.5 gives ×2,
			// and TriggerPower is called for each event it boosts.
			Powerup powerup = GetComponent<PlayerController>().CheckPowerup(scoreMult);
			if (powerup)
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

	private void ScoreWipeoutLoc(string scoreId, string name, int score)
	{
		// Only the first wipeout trick after FinishedRagdolling scores; clearing disableScores
		// first lets it score even if scoring had been turned off.
		if (!m_hasScoredWipeout)
		{
			m_hasScoredWipeout = true;
			disableScores = false;
			ScoreLoc(scoreId, name, score);
		}
	}

	private void ScoreLoc(GameObject collideObj, string scoreId, string name, int score)
	{
		if (!base.enabled)
		{
			return;
		}
		// All Platform-layer objects share one null-keyed record, so hitting two different
		// platforms within ignoreTime counts as hitting one object.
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
			// Within the window, a repeat minor hit, or any hit after a named one, is dropped
			// entirely; a named trick after a minor hit is upgraded, so it scores the trick but
			// not a second impact.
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
				// Outside the window the record is reused as a fresh hit.
				collision.minor = name == null;
			}
			found = true;
			collision.time = Time.time;
			break;
		}
		if (!disableScores)
		{
			// This also counts for an upgrade, so the next new impact pays one step more.
			m_impactCount++;
		}
		if (newImpact)
		{
			// Random.Range with ints excludes the upper bound, so the text key ends in 1 to 8. For
			// example, impactScore 10 on the third counted impact gives 30.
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

	private void DrawBox(Matrix4x4 matrix, float size)
	{
		float duration = 2f;
		Color colour = Color.green;
		// Draws a pyramid for two seconds, with its apex at the matrix origin and a square base of
		// half-width size, one size unit along the matrix's down axis; the second line joins
		// corner (i, j) to (−j, i), which traces the four base edges.
		Vector3 centre = matrix.MultiplyPoint(Vector3.zero);
		Vector3 right = matrix.MultiplyVector(Vector3.right).normalized;
		Vector3 up = matrix.MultiplyVector(Vector3.up).normalized;
		Vector3 forward = matrix.MultiplyVector(Vector3.forward).normalized;
		for (int i = -1; i < 2; i += 2)
		{
			for (int j = -1; j < 2; j += 2)
			{
				Debug.DrawLine(centre, centre - up * size + forward * size * i + right * size * j, colour, duration);
				Debug.DrawLine(centre - up * size + forward * size * i + right * size * j, centre - up * size - forward * size * j + right * size * i, colour, duration);
			}
		}
	}

	public float GetMaxAngleToSurface(Vector3 surface)
	{
		// Returns, in radians, the largest elevation of the two calves and the head above the
		// plane whose normal is surface, measured from the stomach body as asin of the dot with a
		// unit direction. A body lying flat gives about 0; a limb along the normal gives π/2.
		BoneBlendData stomach = m_ragdoll.GetBoneFromLCType(LimbColliderType.LCStomach);
		BoneBlendData[] limbs = new BoneBlendData[3]
		{
			m_ragdoll.GetBoneFromLCType(LimbColliderType.LCCalf, 0),
			m_ragdoll.GetBoneFromLCType(LimbColliderType.LCCalf, 1),
			m_ragdoll.GetBoneFromLCType(LimbColliderType.LCHead)
		};
		float maxAngle = 0f;
		for (int i = 0; i < limbs.Length; i++)
		{
			Vector3 direction = limbs[i].finalBone.position - stomach.physicsBody.position;
			direction = direction.normalized;
			float angle = Mathf.Asin(Vector3.Dot(direction, surface));
			maxAngle = Mathf.Max(maxAngle, Mathf.Abs(angle));
		}
		return maxAngle;
	}

	private void LimbImpact(LimbImpactData impact)
	{
		if (!base.enabled)
		{
			return;
		}
		GameObject hitObject = impact.m_collision.gameObject;
		if (hitObject.CompareTag("BouncyBalls"))
		{
			return;
		}
		if (hitObject.CompareTag("Pad"))
		{
			// Pad hits are keyed to the pad's parent, so they share its repeat-hit record.
			hitObject = hitObject.transform.parent.gameObject;
		}
		// Nothing scores once the ragdoll has come to rest, or for edge-of-world geometry.
		if (m_ragdoll.CheckRagdollStopped(Vector3.zero) || hitObject.layer == m_edgeOfWorldLayer)
		{
			return;
		}
		Vector3 impactForceSum = impact.m_collision.impactForceSum;
		if (impact.m_limb == LimbColliderType.LCHead)
		{
			// The head frame is tilted −45° about forward. Contacts lying mostly along its local z
			// (|z| ≥ 0.7 of the unit offset) count as neither face nor crown hits.
			Matrix4x4 headFrame = Matrix4x4.TRS(impact.m_limbPos.position, impact.m_limbPos.rotation * Quaternion.AngleAxis(-45f, Vector3.forward), Vector3.one);
			Vector3 localContact = headFrame.inverse.MultiplyPoint(impact.m_collision.contacts[0].point);
			Vector3 localForce = headFrame.inverse.MultiplyVector(impactForceSum).normalized;
			if (Mathf.Abs(localContact.normalized.z) < 0.7f)
			{
				// A face plant needs contact below the head origin with force pushing up along
				// local y; a headbanger needs contact above, force not mostly along local z, and a
				// non-platform object.
				if (localContact.y < 0f && localForce.y > 0f)
				{
					ScoreLoc(hitObject, "ScoreFacePlant", "SCORE_FACE_PLANT", m_scores.facePlantScore);
					return;
				}
				if (localContact.y > 0f && localForce.z < 0.7f && hitObject.layer != LayerMask.NameToLayer("Platform"))
				{
					ScoreLoc(hitObject, "ScoreHeadBanger", "SCORE_HEADBANGER", m_scores.headbangerScore);
					return;
				}
			}
		}
		// A splat needs a near-level floor (normal y > 0.9, within about 26° of up), an active
		// ragdoll and no splat since leaving the ground. With maxSplatAngle 10, every checked limb
		// must lie within 0.1745 rad of the plane.
		if (impact.m_collision.contacts[0].normal.y > 0.9f && m_ragdoll.mRagdoll && !m_hasSplatted)
		{
			float maxAngle = GetMaxAngleToSurface(impact.m_collision.contacts[0].normal);
			if (maxAngle < maxSplatAngle * Mathf.Deg2Rad)
			{
				m_hasSplatted = true;
				ScoreLoc(hitObject, "ScoreSplat", "SCORE_SPLAT", m_scores.splatScore);
				return;
			}
		}
		if (impact.m_limb == LimbColliderType.LCStomach)
		{
			Vector3 bellyDirection = -impact.m_limbPos.up;
			// The belly faces the stomach's −up. A dot below −0.7 means the force points within
			// about 46° of the opposite of the belly direction.
			if (Vector3.Dot(impactForceSum.normalized, bellyDirection) < -0.7f)
			{
				ScoreLoc(hitObject, "ScoreGutBuster", "SCORE_GUTBUSTER", m_scores.gutbusterScore);
				return;
			}
		}
		if (impact.m_limb == LimbColliderType.LCThigh)
		{
			Vector3 bellyDirection = -m_ragdoll.GetBoneFromLCType(LimbColliderType.LCStomach).finalBone.up;
			float contactDistance = Vector3.Distance(impact.m_collision.contacts[0].point, impact.m_limbPos.position);
			// A rear end needs contact within 0.3 units of the thigh origin and force along the
			// belly direction (dot > 0.4, within about 66°).
			if (contactDistance < 0.3f && Vector3.Dot(impactForceSum.normalized, bellyDirection) > 0.4f)
			{
				ScoreLoc(hitObject, "ScoreRearEnd", "SCORE_REAR_END", m_scores.rearendScore);
				return;
			}
			Vector3 thighDirection = -m_ragdoll.GetBoneFromLCType(LimbColliderType.LCThigh).finalBone.right;
			Vector3 otherThighDirection = m_ragdoll.GetBoneFromLCType(LimbColliderType.LCThigh, 1).finalBone.right;
			// Splits: the two thigh directions are more than about 134° apart.
			if (Vector3.Dot(thighDirection, otherThighDirection) < -0.7f)
			{
				ScoreLoc(hitObject, "ScoreSplits", "SCORE_SPLITS", m_scores.splitsScore);
				return;
			}
		}
		// Anything else is a minor hit: the null name records it as minor and scores only the
		// escalating impact.
		ScoreLoc(hitObject, string.Empty, null, 0);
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
		Transform stomach = ragdoll.GetBoneFromLCType(LimbColliderType.LCStomach).finalBone;
		Transform chest = ragdoll.GetBoneFromLCType(LimbColliderType.LCChest).finalBone;
		Transform thigh = ragdoll.GetBoneFromLCType(LimbColliderType.LCThigh).finalBone;
		Transform otherThigh = ragdoll.GetBoneFromLCType(LimbColliderType.LCThigh, 1).finalBone;
		// A straight body has the chest and both thighs roughly parallel to the stomach's up axis.
		// ScoreWipeoutLoc latches the first trick, so a head-direction match wins over any
		// belly-direction match.
		if (Mathf.Abs(Vector3.Dot(stomach.up, chest.up)) > 0.7f && Mathf.Abs(Vector3.Dot(stomach.up, thigh.up)) > 0.6f && Mathf.Abs(Vector3.Dot(stomach.up, otherThigh.up)) > 0.6f)
		{
			Vector3 headDirection = -stomach.right;
			if (headDirection.y < -0.5f)
			{
				ScoreWipeoutLoc("ScoreSwanDive", "SCORE_SWAN_DIVE", m_scores.swandiveScore);
			}
			if (headDirection.y > 0.5f)
			{
				ScoreWipeoutLoc("ScoreFeetFirst", "SCORE_FEET_FIRST", m_scores.feetFirstScore);
			}
			Vector3 bellyDirection = -stomach.up;
			if (bellyDirection.y < -0.5f)
			{
				ScoreWipeoutLoc("ScoreBellyFlop", "SCORE_BELLY_FLOP", m_scores.bellyFlopScore);
			}
			if (bellyDirection.y > 0.5f)
			{
				ScoreWipeoutLoc("ScoreBackBreaker", "SCORE_BACKBREAKER", m_scores.backbreakerScore);
			}
		}
		// Cannonball: both thighs are bent well away from the stomach axis, with the chest and
		// both calves above the stomach.
		if (!m_hasScoredWipeout && Mathf.Abs(Vector3.Dot(stomach.up, thigh.up)) < 0.6f && Mathf.Abs(Vector3.Dot(stomach.up, otherThigh.up)) < 0.6f)
		{
			Transform calf = ragdoll.GetBoneFromLCType(LimbColliderType.LCCalf).finalBone;
			Transform otherCalf = ragdoll.GetBoneFromLCType(LimbColliderType.LCCalf, 1).finalBone;
			if (chest.position.y > stomach.position.y && calf.position.y > stomach.position.y && otherCalf.position.y > stomach.position.y)
			{
				ScoreWipeoutLoc("ScoreCannonBall", "SCORE_CANNONBALL", m_scores.cannonballScore);
			}
		}
		if (!m_hasScoredWipeout)
		{
			Vector3 thighDirection = -ragdoll.GetBoneFromLCType(LimbColliderType.LCThigh).finalBone.right;
			Vector3 otherThighDirection = ragdoll.GetBoneFromLCType(LimbColliderType.LCThigh, 1).finalBone.right;
			Vector3 armDirection = -ragdoll.GetBoneFromLCType(LimbColliderType.LCUpperArm).finalBone.right;
			Vector3 otherArmDirection = ragdoll.GetBoneFromLCType(LimbColliderType.LCUpperArm, 1).finalBone.right;
			// Starfish: thighs more than 40° apart, each thigh more than 60° from its same-side
			// arm, and the arms and the cross pairs more than 90° apart.
			if (Vector3.Angle(thighDirection, otherThighDirection) > 40f && Vector3.Angle(thighDirection, armDirection) > 60f && Vector3.Angle(otherThighDirection, otherArmDirection) > 60f && Vector3.Angle(armDirection, otherArmDirection) > 90f && Vector3.Angle(thighDirection, otherArmDirection) > 90f && Vector3.Angle(otherThighDirection, armDirection) > 90f)
			{
				ScoreWipeoutLoc("ScoreStarFish", "SCORE_STARFISH", m_scores.starfishScore);
			}
		}
		// Disabled whether or not a trick scored, so LimbImpact and EnterWipeoutState return at
		// once while it stays disabled.
		base.enabled = false;
	}
}
