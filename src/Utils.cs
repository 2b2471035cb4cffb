using UnityEngine;

public static class Utils
{
    /// <summary>
    /// The conjugate (-x, -y, -z, w): for a rotation, the rotation that undoes it.
    /// </summary>
    public static Quaternion Conjugate(Quaternion q)
    {
        return new Quaternion(-q.x, -q.y, -q.z, q.w);
    }

    public static void SetLayerRecursively(GameObject go, int layer)
    {
        SetLayerRecursively(go.transform, layer);
    }

    /// <summary>
    /// Puts the object and everything under it on the layer.
    /// </summary>
    public static void SetLayerRecursively(Transform root, int layer)
    {
        root.gameObject.layer = layer;
        foreach (Transform child in root)
        {
            SetLayerRecursively(child, layer);
        }
    }
}
