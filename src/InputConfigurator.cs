using System;
using UnityEngine;

public class InputConfigurator : MonoBehaviour {

    [SerializeField]
    private Texture buttonTexture;
    [SerializeField]
    private GUIStyle labelStyle;

    /// <summary>
    /// A Input preference
    /// </summary>
	[Serializable]
	public class InputConfiguration
	{
		public string Reference;
		public string InputHandler;
		public string Description;
	}
	
	/// <summary>
	/// Which Input configuration should this use
	/// </summary>
	public InputConfiguration[] Configurations;

    /// <summary>
    /// Current Config
    /// </summary>
    public InputConfiguration CurrentConfig
    {
        // Throws when Configurations is empty.
        get { return Configurations[m_Index]; }
    }

    /// <summary>
    /// Which config index to use
    /// </summary>
    private int m_Index;
    
	// Use this for initialization
	public void Start () {
		// A missing key returns 0, so the first configuration is the default.
		int index = PlayerPrefs.GetInt("InputControlIndex");
		
		// Check for out of range and reset if required
		if (index >= Configurations.Length)
		{
			PlayerPrefs.SetInt("InputControlIndex", 0);
			index = 0;
		}
		m_Index = index;

		SetConfiguration();
	}

    public bool IsControlScheme(string type)
    {
        return Configurations[m_Index].Reference == type;
    }

	/// <summary>
	/// Set the configuration to use
	/// </summary>
	private void SetConfiguration()
	{
		// Set the input handler
		if (Configurations.Length > 0)
		{
			InputHandler inputHandler = GetComponent<InputHandler>();
			if (inputHandler != null)
			{
				inputHandler.SetHandler(Configurations[m_Index].InputHandler);
			}
		}
	}

	public void ToggleConfiguration()
	{
		// Cycles through the schemes, wrapping to 0 after the last.
		m_Index++;
		
		if (m_Index >= Configurations.Length)
		{
			m_Index = 0;
		}

		// Stored right away so the choice survives a restart; OnApplicationQuit flushes it to
		// disk.
		PlayerPrefs.SetInt("InputControlIndex", m_Index);
		
		SetConfiguration();
	}

    private void OnApplicationQuit()
    {
        PlayerPrefs.Save();
    }
}
