/*
 * Stretches an object to the screen's aspect ratio at start. A SpriteRoot is resized to its height
 * times the aspect; any other renderer has its local z scale adjusted by the ratio of screen
 * aspect to the object's projected aspect.
 */
using UnityEngine;
 
public class FullScreen : MonoBehaviour 
{
	public Camera m_Camera;
	// Use this for initialization
	void Start () 
	{
		// Example: 1920x1080 gives about 1.778, so a SpriteRoot of height 10 becomes about 17.78
		// wide.
		float screenAspect = (float)Screen.width / (float)Screen.height;
		
		SpriteRoot root = GetComponent<SpriteRoot>();
		if (root!=null)
		{
			root.SetSize(root.height * screenAspect, root.height);
		}
		else
		{
			Camera camera = (m_Camera)?m_Camera:Camera.mainCamera;
			Bounds bounds = renderer.bounds;
			Vector3 min = camera.WorldToScreenPoint(bounds.min);
			Vector3 max = camera.WorldToScreenPoint(bounds.max);
			float screenWidth = max.x - min.x;
			float screenHeight = max.y - min.y;
			float aspect = screenWidth / screenHeight;  
			
			// Example: if the bounds project square (aspect 1) on a 1.778 screen, z scale is
			// multiplied by 1.778.
			transform.localScale = new Vector3(transform.localScale.x,transform.localScale.y,(transform.localScale.z / aspect) * screenAspect);
		}
	}
}
