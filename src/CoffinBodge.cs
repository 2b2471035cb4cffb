using UnityEngine;

public class CoffinBodge : MonoBehaviour
{
    Vector3 mLocalPosition;
    Vector3 mLocalAngles;

    // Initialization - All these class vars are set here
    private void Awake()
    {
        // The starting local pose is captured once and restored every frame.
        mLocalPosition = transform.localPosition;
        mLocalAngles = transform.localRotation.eulerAngles;
    }

    // LateUpdate - Do the work of resetting the orientation
    private void LateUpdate()
    {
        // LateUpdate runs after animation and physics each frame, so this undoes their changes to
        // position and x/z tilt. Rotation about y is kept.
        transform.localPosition = mLocalPosition;
        Vector3 euler = transform.localRotation.eulerAngles;
        euler = new Vector3(mLocalAngles.x, euler.y, mLocalAngles.z);
        transform.localRotation = Quaternion.Euler(euler);
    }
}
