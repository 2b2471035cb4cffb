using UnityEngine;

public class BackButton : MonoBehaviour 
{
	private UIButton m_button;
	private bool m_escapeDown = false;

	void Start()
	{
		m_button = GetComponent<UIButton>();
		// Disabling here keeps Update from running without a UIButton, so m_button is never null
		// there.
		enabled = (m_button != null);
	}

	void Update () 
	{
		if (UIManager.instance.blockInput || !UIManager.instance.enabled)
			return;
		
		// we can't access activeCamera because its protected
		// instead we'll search the uiCameras setting for a camera with the same name
		if (m_button.renderCamera == null || m_button.controlIsEnabled == false)
			return;

		bool down	= Input.GetKeyDown(KeyCode.Escape);
		// True only on the first frame the key is found released after this button took a press,
		// so one release is sent per press.
		bool up		= m_escapeDown && !Input.GetKey(KeyCode.Escape);

		// If the escape key is pressed
		if (down || up)
		{
			// We first need to look for the highest priority active camera
			// Since this is what the raycasting system will use.
			int layerMask	= 0;
			foreach (EZCameraSettings camSettings in UIManager.instance.uiCameras)
			{
				if(camSettings.camera.gameObject.active && camSettings.camera == m_button.renderCamera)
				{
					// The camera's mask doubles as the raycast layer mask; 0 means no active
					// camera in uiCameras renders this button.
					layerMask = (int)camSettings.mask;
					break;
				}
			}
	
			// Invalid camera, get out
			if(layerMask == 0)
				return;
			
			// Can't use the raycast function of Manager due to this is set for use with HUD cameras.  
			// So we'll do a quick raycast here ourselves instead.
			bool raycastHit		= true;
			// Orthographic cameras skip the raycast, so raycastHit stays true and the key always
			// reaches the button.
			if(m_button.renderCamera.orthographic == false)
			{				
				// project point to raycast from camera position to the button collider
				Vector3 start	= m_button.renderCamera.transform.position;
				Ray RaycastRay	= new Ray(start, (collider.transform.position - start).normalized);
				RaycastHit Hit;	
				raycastHit 		= Physics.Raycast(RaycastRay,out Hit, float.MaxValue, layerMask);
				// Something else hit first sits in front of this button, so the key counts as off
				// the button.
				if(Hit.collider != collider) raycastHit = false;
			}
						
			// if we're over the object when we press down, then set InputEvent to press
			// to show that we've pressed down on the button
			POINTER_INFO ptr = new POINTER_INFO();
			
			if(raycastHit && down)
			{
				m_escapeDown = true;
				ptr.evt = POINTER_INFO.INPUT_EVENT.PRESS;
			}
			else if(raycastHit && up)
			{
				m_escapeDown = false;
				ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
			}
			else if(up)
			{
				m_escapeDown = false;
				ptr.evt = POINTER_INFO.INPUT_EVENT.RELEASE_OFF;
			}	
			
			// Input is only sent when a branch above set an event; a press that misses the button
			// sends nothing.
			if(ptr.evt != POINTER_INFO.INPUT_EVENT.NO_CHANGE)
			{
				UIManager.instance.FocusTransform = transform;
				m_button.OnInput
				(
					ptr
				);
			}
		}

	}
}
