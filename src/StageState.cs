/*
 * Base for stage states. Unity's Start, Update and OnDestroy are routed to the abstract OnStarted,
 * OnUpdate and OnExit. Start resets AllowPause to false before OnStarted, so a state can turn
 * pausing on there.
 */
using UnityEngine;

public abstract class StageState : MonoBehaviour
{
	StageStateMachine m_stateMachine;
    
    public StageStateMachine StateMachine
	{
		get 
		{
			return m_stateMachine;
		}
		set 
		{
			m_stateMachine = value;
		}
	}

    protected abstract void OnStarted();
    protected abstract void OnUpdate();
    protected abstract void OnExit();
    protected abstract void OnStageEvent(StageEvent stageEvent);

	virtual public void OnFadeInFinished() { }
	virtual public void OnFadeOutFinished() { }

    private void Start()
    {
        AllowPause = false;
        OnStarted();
    }

    private void Update()
    {
        OnUpdate();
    }

    private void OnDestroy()
    {
        OnExit();
    }

    public bool AllowPause { get; set; }
}
