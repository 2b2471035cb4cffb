/*
 * Registers itself as FingerWatcher.Instance.Values on Start and clears that reference on destroy
 * only if it still points here.
 */
using UnityEngine;

public class GestureValues : MonoBehaviour {

	public bool AllowMultipleGesture;
	public bool DecelerateWithNoGesture;
    public bool IsTouchPad;

	// Use this for initialization
	void Start () {
        FingerWatcher.Instance.Values = this;
	}

    void OnDestroy()
    {
        if (FingerWatcher.Instance.Values == this)
        {
            FingerWatcher.Instance.Values = null;
        }
    }
}
