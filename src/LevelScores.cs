using UnityEngine;

/// <summary>
/// The course's own scores, beside the character's scorers: each obstacle cleared, cleared without
/// a wipeout (dry run) and without a hit as well (perfect run), bounce combos from ball to ball and
/// the fold over a motivator; and whether the race ended in a dive. The race start adds it to the
/// course object. Instance stays readable after that object is destroyed, since the end-of-show
/// screen reads DiveFinish a frame later.
/// </summary>
public class LevelScores : MonoBehaviour
{
    static LevelScores s_instance;

    LevelScoreValue m_scores;
    int m_hitsTaken;
    int m_bounceCount;
    Collider m_lastBall;

    public static LevelScores Instance
    {
        get { return s_instance; }
    }

    public bool DiveFinish { get; private set; }

    void Awake()
    {
        s_instance = this;
        m_scores = GameManager.Instance.GetComponent<LevelScoreValue>();
    }

    void Start()
    {
        StageEventManager.Instance.onStageEvent += HandleStageEvent;
    }

    void OnDestroy()
    {
        StageEventManager manager = StageEventManager.Instance;
        if (manager != null)
        {
            manager.onStageEvent -= HandleStageEvent;
        }
    }

    void HandleStageEvent(MonoBehaviour sender, StageEvent stageEvent)
    {
        if (stageEvent.Type == EStageEvent.CharacterRaceFinished)
        {
            StateBehaviour state = StageStateMachine.Instance.Character.GetComponent<PlayerController>().GetState();
            JumpStartBehaviour jump = state as JumpStartBehaviour;
            AirborneBehaviour airborne = state as AirborneBehaviour;
            DiveFinish = (jump != null && jump.IsDiving) || (airborne != null && airborne.IsDiving);
        }
    }

    /// <summary>
    /// The sender is the finish trigger of the obstacle, a child of the obstacle's container. The
    /// hits taken count from here for the next obstacle.
    /// </summary>
    public void OnObstacleFinished(MonoBehaviour sender, StageEvent stageEvent)
    {
        StageStateMachine stage = StageStateMachine.Instance;
        stage.Score("ScoreObstacleCleared", "SCORE_OBSTACLE_CLEARED", m_scores.obstacleClearedScore);

        if (!sender.transform.parent.GetComponentInChildren<ObstacleData>().m_playedWipedOut)
        {
            stage.Score("ScoreDryRun", "SCORE_DRY_RUN", m_scores.dryRunScore);
            if (m_hitsTaken == 0)
            {
                stage.Score("ScorePerfectRun", "SCORE_PERFECT_RUN", m_scores.perfectRunScore);
            }
        }
        m_hitsTaken = 0;
    }

    public void TakenHit()
    {
        m_hitsTaken++;
    }

    /// <summary>
    /// Each bounce on another ball than the last one adds to the combo; from the second ball on
    /// the combo scores, multiplied by its length.
    /// </summary>
    public void UpdateBallBounce(Collider ball)
    {
        if (ball == m_lastBall)
        {
            return;
        }
        m_lastBall = ball;
        m_bounceCount++;
        if (m_bounceCount > 1)
        {
            StageStateMachine.Instance.Score("ScoreBounce", "SCORE_BOUNCE", m_scores.bounceComboScore, m_bounceCount);
        }
    }

    public void ResetBounceCount()
    {
        m_bounceCount = 0;
        m_lastBall = null;
    }

    /// <summary>
    /// The motivator's arm caught the character and folded it over.
    /// </summary>
    public void Motivated()
    {
        StageStateMachine.Instance.Score("ScoreFold", "SCORE_FOLD", m_scores.foldScore);
    }
}
