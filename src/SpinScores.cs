/*
 * Counts half-turns of the stomach bone while airborne and scores each as a spin, plus a reversal
 * score when the rotation direction flips mid-air. NowOffGround captures the bone and a baseline
 * rotation. Each Update turns the rotation change since the last frame into wrapped Euler deltas
 * and feeds six clamped accumulators, one positive and one negative per axis. Scores go through
 * ImpactScores' public ScoreLoc with the air powerup, so that component must be on the same
 * object.
 */
using UnityEngine;

public class SpinScores : MonoBehaviour
{
	public float reversalSpeedThreshold = 1f;

	private bool inAir;

	/// <summary>
	/// Index 2·axis holds positive rotation about X, Y, Z in turn, and 2·axis+1 negative; i ^ 1
	/// pairs each with its opposite.
	/// </summary>
	private int[] m_numSpins = new int[6];

	private float[] m_cumulativeAngle = new float[6];

	private RagdollBlend m_ragdoll;

	private Transform m_rootTransform;

	private Quaternion m_angle;

	private LevelScoreValue m_scores;

	/// <summary>
	/// Cooldown in seconds after a reversal; a new one can score only when it is exactly 0.
	/// </summary>
	private float m_reversalTime;

	private void Start()
	{
		m_ragdoll = GetComponent<RagdollBlend>();
		m_scores = GameManager.Instance.GetComponent<LevelScoreValue>();
	}

	private void Reset()
	{
		for (int i = 0; i < m_cumulativeAngle.Length; i++)
		{
			m_cumulativeAngle[i] = 0f;
			m_numSpins[i] = 0;
		}
	}

	/// <summary>
	/// Maps an Euler angle in degrees to radians in [−π, π]. For example, 350° is 6.109 rad, which
	/// is above π, so 2π is subtracted, giving −0.1745 (−10°).
	/// </summary>
	private static float WrappedToRad(float deg)
	{
		float rad = deg * Mathf.Deg2Rad;
		if (Mathf.Abs(rad) > Mathf.PI)
		{
			rad += ((!(rad > 0f)) ? (Mathf.PI * 2f) : (-Mathf.PI * 2f));
		}
		return rad;
	}

	private void ScoreLoc(string scoreId, string name, int score)
	{
		GetComponent<ImpactScores>().ScoreLoc(scoreId, name, score, PowerupType.eAirPointBoost);
	}

	private void CheckForReversal(float angleDelta, float sumPos, float sumNeg)
	{
		if (m_reversalTime == 0f)
		{
			// For example, −0.02 rad over a 0.02 s frame is about −57°/s. Scoring needs fast
			// motion against the dominant direction, with the dominant sum past 3π/8 (67.5°) and
			// the opposite sum past π/8 (22.5°), using sums from before this frame's update.
			float degreesPerSecond = angleDelta * Mathf.Rad2Deg / Time.deltaTime;
			if ((degreesPerSecond < 0f - reversalSpeedThreshold && sumPos > 3f * Mathf.PI / 8f && sumNeg > Mathf.PI / 8f) || (degreesPerSecond > reversalSpeedThreshold && sumNeg > 3f * Mathf.PI / 8f && sumPos > Mathf.PI / 8f))
			{
				m_reversalTime = 0.5f;
				ScoreLoc("ScoreReversal", "SCORE_REVERSAL", m_scores.reversalScore);
			}
		}
	}

	/// <summary>
	/// Clears the counts only, so a half-turn already in progress still completes.
	/// </summary>
	public void ResetSpinCount()
	{
		for (int i = 0; i < 6; i++)
		{
			m_numSpins[i] = 0;
		}
	}

	private void Update()
	{
		if (!inAir)
		{
			return;
		}
		if (m_reversalTime > 0f)
		{
			m_reversalTime = Mathf.Max(m_reversalTime - Time.deltaTime, 0f);
		}
		Quaternion rotation = m_rootTransform.rotation;
		// Measuring change since the last frame keeps each Euler component small, so the three
		// axes accumulate roughly independently.
		Quaternion frameRotation = Quaternion.Inverse(m_angle) * rotation;
		Vector3 eulerAngles = frameRotation.eulerAngles;
		float angleDeltaX = WrappedToRad(eulerAngles.x);
		float angleDeltaY = WrappedToRad(eulerAngles.y);
		float angleDeltaZ = WrappedToRad(eulerAngles.z);
		if (m_ragdoll.mRagdoll)
		{
			CheckForReversal(angleDeltaX, m_cumulativeAngle[0], m_cumulativeAngle[1]);
			CheckForReversal(angleDeltaY, m_cumulativeAngle[2], m_cumulativeAngle[3]);
			CheckForReversal(angleDeltaZ, m_cumulativeAngle[4], m_cumulativeAngle[5]);
		}
		m_cumulativeAngle[0] = Mathf.Max(0f, m_cumulativeAngle[0] + angleDeltaX);
		m_cumulativeAngle[1] = Mathf.Max(0f, m_cumulativeAngle[1] - angleDeltaX);
		m_cumulativeAngle[2] = Mathf.Max(0f, m_cumulativeAngle[2] + angleDeltaY);
		m_cumulativeAngle[3] = Mathf.Max(0f, m_cumulativeAngle[3] - angleDeltaY);
		m_cumulativeAngle[4] = Mathf.Max(0f, m_cumulativeAngle[4] + angleDeltaZ);
		m_cumulativeAngle[5] = Mathf.Max(0f, m_cumulativeAngle[5] - angleDeltaZ);
		for (int i = 0; i < 6; i++)
		{
			// Each π of one-way rotation counts one half-turn, keeps the remainder and zeroes the
			// opposite direction. The score grows with the count: the second X half-turn pays 2 ×
			// spinScore and advances the cartwheel achievement.
			if (m_cumulativeAngle[i] >= Mathf.PI && base.enabled)
			{
				m_cumulativeAngle[i] -= Mathf.PI;
				m_cumulativeAngle[i ^ 1] = 0f;
				m_numSpins[i]++;
				if (i / 2 == 0)
				{
					ScoreLoc("ScoreSpinX", "SCORE_SPIN_X", m_numSpins[i] * m_scores.spinScore);
					if (m_numSpins[i] == 2)
					{
						AchievementManager.Instance.UpdateProgress("cartwheel", 1);
					}
				}
				else if (i / 2 == 1)
				{
					ScoreLoc("ScoreSpinY", "SCORE_SPIN_Y", m_numSpins[i] * m_scores.spinScore);
				}
				else
				{
					ScoreLoc("ScoreSpinZ", "SCORE_SPIN_Z", m_numSpins[i] * m_scores.spinScore);
				}
			}
		}
		m_angle = rotation;
	}

	private void NowOnGround(Vector3 groundPos)
	{
		inAir = false;
	}

	private void NowOffGround()
	{
		if (!inAir && base.enabled)
		{
			inAir = true;
			m_reversalTime = 0f;
			if (m_rootTransform == null)
			{
				// The stomach bone is looked up once and then kept.
				m_rootTransform = m_ragdoll.GetBoneFromLCType(LimbColliderType.LCStomach).finalBone.transform;
			}
			Reset();
			m_angle = m_rootTransform.rotation;
		}
	}

	private void EnterWipeoutState()
	{
		Reset();
		base.enabled = false;
	}
}
