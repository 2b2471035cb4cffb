/*
 * ControlMessage picks a left-hand or right-hand localisation id from the user's control setting.
 * TutorialBase records whether a tutorial step was triggered and reports it as a Tuto_Step
 * application event carrying "StepId" and m_stepId.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ControlMessage
{
  [SerializeField] private string m_rightHandLocId;
  [SerializeField] private string m_lefthandLocId;

  public string LocId
  {
	  get
	  {
	    // The left-hand id is used only when lefty controls are on and that id is non-empty.
	    // Otherwise the right-hand id is returned, even if it is empty.
	    return GameManager.Instance.m_userData.IsLeftyControls && !string.IsNullOrEmpty(m_lefthandLocId) ?
		   m_lefthandLocId : m_rightHandLocId;
	  }
  }
}

public class TutorialBase : MonoBehaviour
{
  [SerializeField] private string m_stepId;
  private bool m_hasTriggeredOnce;
  public bool hasTriggeredOnced
  {
    get
    {
      return m_hasTriggeredOnce;
    }
    set
    {
      // Dispatches only on a false-to-true change. Setting false resets it, so a later true
      // reports again.
      if (!m_hasTriggeredOnce && value)
      {
        List<string> paramList = new List<string>();
        paramList.Add("StepId");
        paramList.Add(m_stepId);

        ApplicationEventManager.Instance.DispatchEvent(new AppEvent(AppEvent.Type.Tuto_Step, paramList));
      }
      m_hasTriggeredOnce = value;
    }
  }
}
