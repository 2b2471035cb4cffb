/*
 * Eases a static time scale toward a target set through TargetTimeScale; other code reads the
 * static TimeScale property.
 */
using UnityEngine;

public class TimeManager : MonoBehaviour {

  public static TimeManager Instance {
		get {
			if (s_instance == null)
			{
                GameObject managerGameObject = new GameObject("TimeManager");
				s_instance = managerGameObject.AddComponent<TimeManager>();
			}
			return s_instance;
		}
	}

	private static TimeManager s_instance;
	
	private static float s_timeScale = 1.0f;
	public static float TimeScale {
		get { return s_timeScale; }
	}
	
	public float TargetTimeScale { set { m_targetTimeScale = value; } }
	
	private int m_distributor = 0;
	private float m_targetTimeScale = 1.0f;

	void Awake() {
    
    // A second instance logs an error but still replaces s_instance.
    if (s_instance != null) {
			Debug.LogError("Only one instance of ObstacleTimeManager allowed");
		}
		s_instance = this;
  }

  /// <summary>
  /// Only the current instance resets the scale to 1 when it is destroyed.
  /// </summary>
  void OnDestroy() {
		if (s_instance == this) {
			s_instance = null;
			s_timeScale = 1.0f;
		}
	}
	
	void FixedUpdate() {
		if (s_timeScale == m_targetTimeScale) {
			return;
		}
		
		//limit to 1/2 update rate
		m_distributor++;
    if ((m_distributor & 1) == 0) {
      return;
    }
		
		// Each active step closes 15% of the remaining gap, and the step count's parity check
		// means only every second fixed step moves it. For example, from 1 toward 0.5 the scale
		// goes 1, then 0.925, then 0.86125, and it snaps to the target once within 0.01.
		s_timeScale = Mathf.Lerp(s_timeScale, m_targetTimeScale, 0.15f);
		if (Mathf.Abs(s_timeScale - m_targetTimeScale) <= 0.01f) {
			s_timeScale = m_targetTimeScale;
		}
		
	}

}
