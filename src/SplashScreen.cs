/*
 * Shows two splash images, loaded from Resources as raw image bytes, for three seconds each, then
 * loads the MainMenu scene. Timed steps run through Invoke: Start schedules SwitchSplash, which
 * schedules GoMainMenu. A tap or click skips the current step, but only once AllowSkip has
 * re-armed skipping, one second into each image. OnGUI draws the current texture centered, scaled
 * to fit when its shrink flag is set.
 */
using UnityEngine;

public class SplashScreen : MonoBehaviour {
    Texture2D m_splash;
    public string m_splashImage1;
    public bool shrinkSplash1;
    Texture2D m_splash2;
    public string m_splashImage2;
    public bool shrinkSplash2;
	
    public GameObject[] m_iPhonePrefabs;
    public GameObject[] m_androidPrefabs;
    public GameObject[] m_amazonPrefabs;
	
	Texture m_tex;
	bool m_allowSkip;
    // Use this for initialization
    void Start () {
        CreatePrefabs(m_androidPrefabs);
        Social.EnsureFacebookManager();
        AutoRotation.Init();

        TextAsset file1, file2;
        file1 = Resources.Load(m_splashImage1) as TextAsset;
        file2  = Resources.Load(m_splashImage2) as TextAsset;
        // The 4x4 size is a placeholder, since LoadImage resizes the texture to the decoded image.
        // Both resources must load as TextAsset, or the as-cast gives null and .bytes throws.
        m_splash = new Texture2D(4, 4);
        m_splash2 = new Texture2D(4, 4);
        m_splash.LoadImage(file1.bytes);
        m_splash2.LoadImage(file2.bytes);
		m_tex = m_splash;
        Invoke("SwitchSplash",3); 
		Invoke("AllowSkip", 1);
        
        EtceteraBinding.setBadgeCount(0);
    }

	void Update()
	{
        if(m_allowSkip)
		{
			if (Input.GetMouseButtonDown(0) || (Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Began))
			{
                // Cleared so one press skips a single step; IsInvoking tells which step is
                // pending.
                m_allowSkip = false;
				if(IsInvoking("SwitchSplash"))
				{
            		CancelInvoke("SwitchSplash");
					SwitchSplash();
				}
				else if(IsInvoking("GoMainMenu"))
				{
					CancelInvoke("GoMainMenu");
					GoMainMenu();
				}
        	}
		}
    }
    
    void SwitchSplash() {
		m_tex = m_splash2;
		m_allowSkip = false;
        Invoke("AllowSkip", 1);
        Invoke("GoMainMenu",3);
    }

    void AllowSkip() {
        m_allowSkip = true;
    }
    
    void GoMainMenu() {
        Application.LoadLevel("MainMenu");
    }

    void OnGUI() {
        int newWidth = Screen.width;
        int newHeight = Screen.height;

        bool shrink = m_tex == m_splash ? shrinkSplash1 : shrinkSplash2;

        if (shrink)
        {
            // Integer math picks the limiting side. Example: a 1024x768 screen with a 512x512
            // texture gives 768*512 < 1024*512, so the height stays 768 and the width becomes 768,
            // leaving equal bars left and right.
            if (Screen.height * m_tex.width < Screen.width * m_tex.height)
            {
                newHeight = Screen.height;
                newWidth = newHeight * m_tex.width / m_tex.height;
            }
            else
            {
                newWidth = Screen.width;
                newHeight = newWidth * m_tex.height / m_tex.width;
            }
        }
        GUI.DrawTexture(new Rect((Screen.width - newWidth) / 2, (Screen.height - newHeight) / 2, newWidth, newHeight), m_tex);
    }
    
    void CreatePrefabs(GameObject[] prefabs)
    {
        if (prefabs != null) foreach(GameObject prefab in prefabs) Instantiate(prefab);
    }
}
