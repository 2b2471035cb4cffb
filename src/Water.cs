using UnityEngine;

/// <summary>
/// The course's water surface. The pools of the obstacles loaded after it show the same water:
/// PostLoad gives their renderers on the Water layer this surface's material.
/// </summary>
public class Water : MonoBehaviour
{
    public void PostLoad(GameObject loaded)
    {
        if (loaded == null)
        {
            return;
        }

        int waterLayer = LayerMask.NameToLayer("Water");
        foreach (Renderer r in loaded.GetComponentsInChildren<Renderer>())
        {
            if (r.gameObject.layer == waterLayer && r != renderer)
            {
                r.sharedMaterial = renderer.sharedMaterial;
            }
        }
    }
}
