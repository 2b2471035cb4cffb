using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The daily gift popup. Collect grants the gift's soft currency, moves the gift time in the
/// player's data to a day from now and saves; the popup then plays out, tells OnCollected and
/// goes.
/// </summary>
public class DailyGift : MonoBehaviour
{
    /// <summary>
    /// The gift for each day of a run of days collected: the first for the first day, the last
    /// once the run has reached it.
    /// </summary>
    public int[] m_gifts;

    public event Action OnCollected;

    private void Collect()
    {
        UIManager.instance.enabled = false;
        GameManager gm = GameManager.Instance;
        UserData userData = gm.m_userData;

        // A gift collected within a day of falling due carries on the run.
        userData.m_successiveGiftCollect = DateTime.Now < userData.m_giftTime2.AddDays(1) ? userData.m_successiveGiftCollect + 1 : 1;
        int gift = m_gifts[Mathf.Min(userData.m_successiveGiftCollect, m_gifts.Length) - 1];
        gm.IncrementSoftCurrency(gift);
        userData.m_giftTime2 = DateTime.Now.AddDays(1);
        gm.SaveGame();

        List<string> details = new List<string>();
        details.Add("Gift");
        details.Add(gift.ToString());
        details.Add("SuccessiveDays");
        details.Add(userData.m_successiveGiftCollect.ToString());
        ApplicationEventManager.Instance.DispatchEvent(new AppEvent(AppEvent.Type.DailyGift, details));

        Invoke("Collected", Anim.Reverse(gameObject));
    }

    private void Collected()
    {
        UIManager.instance.enabled = true;
        if (OnCollected != null)
        {
            OnCollected();
        }
        Destroy(gameObject);
    }
}
