/*
 * Queues achievements reported by AchievementManager's completed event and shows them one at a
 * time as a toast. Update takes the oldest pending entry only while no toast is showing and starts
 * the ShowToast coroutine, which holds m_toastShowing for its whole run. ShowToast waits a frame
 * and m_toastDelay, fills the widget, animates in, plays the attached audio, holds for
 * m_onScreenTime, animates out and deactivates the toast. Start subscribes to the event and
 * OnDestroy unsubscribes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AchievementToastManager : MonoBehaviour
{
    public GameObject m_toast;
	public float m_toastDelay;
    public float m_onScreenTime;
    
    private AchievementWidget m_toastWidget;
    private ToastAnimator m_animator;

    /// <summary>
    /// Set for the whole ShowToast run, so Update never starts a second toast over the first one.
    /// </summary>
    private bool m_toastShowing;
    /// <summary>
    /// First in, first out: the event appends, and Update removes from index 0.
    /// </summary>
    private List<Achievement> m_pending = new List<Achievement>();

    private void Awake()
    {
        // Looked up in Awake, before Start deactivates the toast object.
        m_toastWidget = m_toast.GetComponentInChildren<AchievementWidget>();
        m_animator = m_toast.GetComponentInChildren<ToastAnimator>();
    }

    // Use this for initialization
    private void Start()
    {
        m_toast.SetActiveRecursively(false);

        AchievementManager.Instance.OnAchievementCompleted += OnAchievementCompleted;
    }

    private void OnDestroy()
    {
        AchievementManager.Instance.OnAchievementCompleted -= OnAchievementCompleted;
    }

    // Update is called once per frame
    private void Update()
    {
        if(m_pending.Count > 0 && !m_toastShowing)
        {
            Achievement achievement = m_pending[0];
            m_pending.RemoveAt(0);

            StartCoroutine(ShowToast(achievement));
        }
    }

    private void OnAchievementCompleted(Achievement achievement)
    {
        m_pending.Add(achievement);
    }

	/// <summary>
	/// Uses the real-time clock, so waits still run when Time.timeScale is 0. For example, seconds
	/// 2 at clock 10.0 ends on the first frame at or after 12.0; zero or negative seconds end
	/// without waiting a frame.
	/// </summary>
	private IEnumerator WaitFor(float seconds)
	{
        float finishTime = Time.realtimeSinceStartup + seconds;

        while (Time.realtimeSinceStartup < finishTime)
		{
			yield return null;
		}
	}

    private IEnumerator ShowToast(Achievement achievement)
    {
        m_toastShowing = true;
        yield return null; // need to wait until the end of frame, otherwise the isCompleted flag won't have been saved

        yield return StartCoroutine(WaitFor(m_toastDelay)); // extra delay before popping

        m_toastWidget.SetData(achievement, false);
        m_toast.SetActiveRecursively(true);

        // Make sure we're hidden before we animate
        m_animator.HideImmediate();

        // Show and Hide return how long their animation takes, and that value is used as the wait.
        float delay = m_animator.Show();

        yield return StartCoroutine(WaitFor(delay));

        audio.Play();

        yield return StartCoroutine(WaitFor(m_onScreenTime));

        delay = m_animator.Hide();

        yield return StartCoroutine(WaitFor(delay));

        m_toast.SetActiveRecursively(false);
        yield return null; // Allow deactivation to take affect

        // Cleared only after the extra frame, so the next toast starts after the deactivation has
        // applied.
        m_toastShowing = false;
    }
}
