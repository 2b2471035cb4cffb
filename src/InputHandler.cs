/*
 * Routes named inputs to the player and manages device input handlers. HandleInput offers each
 * input to VelocityHandler first, then to PlayerController and PlatformCharacter2. SetHandler
 * instantiates the prefab for a named device handler and hands it this component. Update filters
 * the device rotation through a dead zone and broadcasts it each frame.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class InputHandler : MonoBehaviour, IUserInput {
    /// <summary>
    /// Read and possibly zeroed in Update; its source is outside this class.
    /// </summary>
    public float m_deviceRotation = 0;

    public float m_accelerometerDeadZone = 8;

    [Serializable]
    public class DeviceHandler
    {
        public string Name;
        public GameObject Handler;
    }

    public DeviceHandler[] DeviceInputHandlers;

    public GameObject PCInputHandler;

    /// <summary>
    /// Instantiated handler objects keyed by name; all are destroyed when this component is
    /// disabled or destroyed, or when another handler is set.
    /// </summary>
    private Dictionary<string, GameObject> m_Handlers = new Dictionary<string, GameObject>();
    public delegate void ControlChangeEvent(string id);
    public event ControlChangeEvent OnControlChanged;

    public delegate void RotationEvent(float rotation);
    public event RotationEvent OnDeviceRotation;

    private PlayerController m_Player;
    private PlatformCharacter2 m_NewPlatformer;
    private VelocityHandler m_VelHandler;

    private bool m_accelerometerDead = true;

    public void Start()
    {
        m_Player = GetComponent<PlayerController>();
        m_NewPlatformer = GetComponent<PlatformCharacter2>();
        m_VelHandler = GetComponent<VelocityHandler>();
    }
    public void OnDisable()
    {
        ClearHandlers();
    }
    public void OnDestroy()
    {
        ClearHandlers();
    }
    public void Update()
    {
        // Hysteresis example with a dead zone of 8: rotation becomes live once its magnitude
        // exceeds 8 and goes dead again only below 4, so values between 4 and 8 keep the previous
        // state.
        if (m_accelerometerDead && Mathf.Abs(m_deviceRotation) > m_accelerometerDeadZone)
        {
            m_accelerometerDead = false;
        }
        if (!m_accelerometerDead && Mathf.Abs(m_deviceRotation) < m_accelerometerDeadZone/2)
        {
            m_accelerometerDead = true;
        }


        

        if (m_accelerometerDead)
        {
            m_deviceRotation = 0;
        }

        if (OnDeviceRotation != null)
        {
            OnDeviceRotation(m_deviceRotation);
        }
    }


    /// <summary>
    /// Does nothing if the name is already active; otherwise clears every existing handler and
    /// instantiates each entry whose Name matches.
    /// </summary>
    public void SetHandler(string name)
    {
        // Remove current handler as required
        if (m_Handlers.ContainsKey(name) == false)
        {
            // Get rid of ALL device handlers in the scene
            ClearHandlers();

            foreach (DeviceHandler handler in DeviceInputHandlers)
            {
                if (handler.Name == name)
                {
                    CreateHandler(handler.Handler, name);
                }
            }
        }
    }

	#region IUserInput implementation
	public bool InputState {get;set;}
	public void HandleInput (string inputName, float value)
	{
		// Inputs are dropped while InputState is false or time is effectively paused.
		if(!InputState || Time.timeScale <= float.Epsilon)
		{
			return;
		}
		
        // The player controller and PlatformCharacter2 receive the input only when VelocityHandler
        // reports it as not handled.
        if (!m_VelHandler.NotifyInput(inputName))
        {
            m_Player.NotifyInput(inputName);

            if (m_NewPlatformer)
            {
                m_NewPlatformer.NotifyInput(inputName);
            }
        }
	}
	#endregion

    private GameObject CreateHandler(GameObject prefab, string id)
    {
        if (prefab != null)
        {
            GameObject handler = Instantiate(prefab) as GameObject;
            if (id != null)
            {
                m_Handlers[id] = handler;
            }
            // The instantiated prefab must carry an InputSystem; its InpHandler is how
            // KeyboardInput and GestureTap reach HandleInput.
            handler.GetComponent<InputSystem>().InpHandler = this;

            // Notify someone if we need
            if (OnControlChanged != null && !string.IsNullOrEmpty(id))
            {
                OnControlChanged(id);
            }
            return handler;
        }
        return null;
    }

    private void ClearHandlers()
    {
        foreach (var handler in m_Handlers)
        {
            Destroy(handler.Value);
        }
        m_Handlers.Clear();
    }
}
