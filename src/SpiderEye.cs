/*
 * Moves a spider's eye pivot: it tilts on X against the pivot's vertical motion and drifts on Y
 * toward a random target. A coroutine picks a new random target at random intervals of up to a
 * second, and Update eases toward it. Both angles stay within plus or minus LimitAngle.
 */
using UnityEngine;
using System.Collections;

public class SpiderEye : MonoBehaviour
{
    public GameObject Pivot;
	private Vector3 mAngles;
    
    private Vector3 mLastPivotPosition;
    public float LimitAngle = 20f;
    private float mRandomGoggle;

    // Use this for initialization
    void Start()
    {
        mAngles = Pivot.transform.localEulerAngles;
        mLastPivotPosition = Pivot.transform.position;
        StartCoroutine(RandomGoggle());
    }

    // Update is called once per frame
    void Update()
    {        
        Vector3 pivotPosition = Pivot.transform.position;
        Vector3 pivotVelocity = pivotPosition - mLastPivotPosition;
        
        // Tilts at 100 degrees per second opposite to the vertical motion; Mathf.Sign returns 1
        // for zero, so a still pivot tilts toward the positive limit.
        mAngles.x += 100 * Time.deltaTime * Mathf.Sign(- pivotVelocity.y);
        // Lerping by deltaTime covers about that fraction of the remaining gap each frame, which
        // gives an easing approach.
        mAngles.y = Mathf.Lerp(mAngles.y, mRandomGoggle, Time.deltaTime);
        mAngles = new Vector3(Mathf.Clamp(mAngles.x, -LimitAngle, LimitAngle),

                  Mathf.Clamp(mAngles.y, -LimitAngle, LimitAngle), 0f);
        
        Pivot.transform.localEulerAngles = mAngles;
        
        mLastPivotPosition = pivotPosition;
    }

    IEnumerator RandomGoggle()
    {
        while (true)
        {
            // Chooses a uniform random target between -LimitAngle and LimitAngle.
            mRandomGoggle = Mathf.Lerp(-LimitAngle, LimitAngle, Random.value);
            yield return new WaitForSeconds(Random.value);
        }   
    }
}
