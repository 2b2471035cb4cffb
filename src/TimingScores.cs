/*
 * Awards distance and airtime scores. While the character is not ragdolling, each new furthest x
 * of the first bone adds to a running distance, which the HUD shows as a pending survivor score.
 * FinishProgressScore banks it into the level, stats and achievements, then resets it. Leaving and
 * touching the ground bracket an airtime that scores as big air on landing, and a wipeout banks
 * both before disabling the component.
 */
using UnityEngine;

public class TimingScores : MonoBehaviour
{
	private LevelScoreValue m_scores;

	/// <summary>
	/// Time the current airtime began; 0 means not airborne.
	/// </summary>
	private float m_airStartTime;

	private float m_cumulativeProgress;

	/// <summary>
	/// Only movement past this furthest x counts, so backing up and returning earns nothing twice.
	/// </summary>
	private float m_furthestProgress;

	private RagdollBlend m_ragdollBlend;

	private bool m_fallingOver;

	private void Start()
	{
		m_ragdollBlend = GetComponent<RagdollBlend>();
		m_furthestProgress = GetProgress();
		m_scores = GameManager.Instance.GetComponent<LevelScoreValue>();
	}

	private float GetProgress()
	{
		return m_ragdollBlend.bones[0].finalBone.position.x;
	}

	private void Update()
	{
		if (!m_ragdollBlend.mRagdoll)
		{
			float x = m_ragdollBlend.bones[0].finalBone.position.x;
			if (x > m_furthestProgress)
			{
				m_cumulativeProgress += x - m_furthestProgress;
				m_furthestProgress = x;
				int score = StageStateMachine.Instance.AdjustScore(m_scores.GetProgressScore(m_cumulativeProgress));
				if (score > 0)
				{
					MainHUD hud = StageStateMachine.Instance.HUD.GetComponent<MainHUD>();
					if (hud)
					{
						hud.AddStationaryScore("SCORE_SURVIVOR", score, 1);
					}
				}
			}
		}
		if (m_airStartTime > float.Epsilon)
		{
			// The result is discarded; only EndBigAir awards airtime.
			CheckForAirtime();
		}
	}

	public void EndBigAir()
	{
		if (m_airStartTime > float.Epsilon)
		{
			int airtimeScore = CheckForAirtime();
			if (airtimeScore > 0)
			{
				int multiplier = 1;
				// Unlike ImpactScores.ScoreLoc, this reads the powerup but does not trigger it.
				Powerup powerup = GetComponent<PlayerController>().CheckPowerup(PowerupType.eAirPointBoost);
				if (powerup)
				{
					multiplier = (int)powerup.Value;
				}
				StageStateMachine.Instance.Score("ScoreBigAir", "SCORE_BIG_AIR", airtimeScore, multiplier);
			}
			m_airStartTime = 0f;
		}
	}

	private void NowOnGround(Vector3 groundPos)
	{
		EndBigAir();
	}

	private void NowOffGround()
	{
		StartBigAir();
	}

	public void StartBigAir()
	{
		// Repeated calls while airborne keep the first start time.
		if (m_airStartTime == 0f)
		{
			m_airStartTime = Time.time;
		}
	}

	private void EnterWipeoutState()
	{
		// Airtime is ended first because CheckForAirtime returns 0 once the component is disabled.
		NowOnGround(GetComponent<PlatformCharacter>().coreControlPoint.position);
		StartedRagdolling();
		base.enabled = false;
	}

	public void FinishProgressScore()
	{
		int score = StageStateMachine.Instance.AdjustScore(m_scores.GetProgressScore(m_cumulativeProgress));
		if (score > 0)
		{
			GameManager.Instance.CurrentLevel.m_stylePoints += score;
			StatsManager.Instance.totalScore += score;
			AchievementManager.Instance.UpdateProgress("big_score", score);
		}
		MainHUD hud = StageStateMachine.Instance.HUD.GetComponent<MainHUD>();
		if (hud)
		{
			hud.RemoveStationaryScore("SCORE_SURVIVOR");
		}
		// Distance is truncated to whole units for the achievement and the stats.
		AchievementManager.Instance.UpdateProgress("marathon", (int)m_cumulativeProgress);
		StatsManager.Instance.totalDistance += (int)m_cumulativeProgress;
		m_cumulativeProgress = 0f;
	}

	private void StartedRagdolling()
	{
		FinishProgressScore();
	}

	private void FinishedRagdolling()
	{
		// Rebases at the current position, so ground covered while ragdolled is not counted.
		m_furthestProgress = GetProgress();
		m_cumulativeProgress = 0f;
	}

	private int CheckForAirtime()
	{
		int result = 0;
		if (base.enabled)
		{
			result = m_scores.GetAirtimeScore(Time.time - m_airStartTime);
		}
		return result;
	}
}
