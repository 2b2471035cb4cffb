using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System;

public class LevelCreator : MonoBehaviour
{
    // Prefabs
    [SerializeField]
    private GameObject m_RaceCamera;

    [SerializeField]
    private GameObject m_Stage;

    [SerializeField]
    private GameObject m_QualityManager;

    [SerializeField]
    private GameObject m_Gesture;

    [SerializeField]
    private GameObject m_GameManager;

    private bool m_hasStarted = false;

    private Camera m_camera;

    /// <summary>
    /// Camera.main must exist here; it is cleared and memory collected before the level is built.
    /// </summary>
    void Awake()
    {
        m_camera = Camera.main;
        m_camera.DoClear();
        GC.Collect();

        //see if there is gamemanager in the scene, if not create one
        if (GameManager.Instance == null)
        {
            Instantiate(m_GameManager);
            // Awake is sent by hand right after instantiation so GameManager state is ready for
            // CreateLevel below.
            GameManager.Instance.SendMessage("Awake");    
        }
        
        Instantiate(m_QualityManager);

        CreateLevel();
    }

    void Update()
    {
        // The game starts once, on the first frame the CourseDescriptor reports its course loaded,
        // which may be later than Awake.
        if(!m_hasStarted)
        {
            CourseDescriptor desc = FindObjectOfType(typeof(CourseDescriptor)) as CourseDescriptor;
            if(desc != null && desc.m_isCourseLoaded)
            {
                m_hasStarted = true;
                StartGame();
            }
        }
    }

    private void CreateLevel() 
    {
        Resources.UnloadUnusedAssets();

        //load current level xml data from resources
        TextAsset textAsset = Resources.Load(GameManager.Instance.CurrentLevel.m_filePath) as TextAsset;
        
        // The course XML comes from a TextAsset in Resources at CurrentLevel.m_filePath; a missing
        // asset makes textAsset null and this line throws.
        XmlTextReader xml = new XmlTextReader(new MemoryStream(textAsset.bytes));
        // A null resolver stops the reader fetching external entities or DTDs.
        xml.XmlResolver = null;

        //create an empty gameobject and load course from Xml file
        GameObject level = new GameObject("RoundObstacles");
        CourseDescriptor desc = level.AddComponent<CourseDescriptor>();
        desc.LoadCourse(xml);
        
        xml.Close();

        //set the round or show to played
        GameManager gameManager = GameManager.Instance;
        // The level is marked played on load, before play starts, so leaving early still counts.
        gameManager.CurrentLevel.m_isPlayed = true;
        if (gameManager.CurrentShow != null)
        {
            gameManager.CurrentShow.m_isPlayed = true;
            gameManager.m_hasPlayedShowThisSession = true;
        }

        if (gameManager.CurrentLevel.m_type == ERoundType.Qualifiers)
        {
            // Starting a qualifier level resets the per-show wipe-out flag.
            gameManager.HasWipedOutThisShow = false;
        }
    }
    
    private void StartGame()
    {
        Destroy(GameObject.FindGameObjectWithTag("LoadingScreen"));

        // Stats
        GameManager.Instance.m_userData.m_numRoundStarted ++;
        // The round-start counter is saved before anything else in the level is set up.
        GameManager.Instance.SaveGame();
        ApplicationEventManager.Instance.DispatchEvent(new AppEvent(AppEvent.Type.User_Round_Started, null));

        EnvData env = FindObjectOfType(typeof(EnvData)) as EnvData;
        if (env != null)
        {
            env.ApplyRenderSettings();
        }
        // Clear flags follow the skybox set just above by ApplyRenderSettings; without an EnvData
        // the existing RenderSettings are used.
        m_camera.clearFlags = RenderSettings.skybox != null ? CameraClearFlags.Skybox : CameraClearFlags.SolidColor;
        m_camera.GetComponent<CameraFogSetting>().enableFog = RenderSettings.fog;

        //instantiate the player gesture controller
        Instantiate(m_Gesture);

        //start the level
        CourseDescriptor desc = FindObjectOfType(typeof(CourseDescriptor)) as CourseDescriptor;
        // The level is started before the stage prefab is instantiated and before LOD materials
        // and scores are added.
        desc.StartLevel();

        //instantiate the race stage
        Instantiate(m_Stage);

        // Update LOD material on all the children
        CourseDescriptor.UpdateMaterials(desc.gameObject);

        //add the level score component
        desc.gameObject.AddComponent<LevelScores>();

        // Clean memory again
        Resources.UnloadUnusedAssets();

        // Equip HAT
        if (!GameManager.Instance.LoadingReplay) {
            // Count >= 0 holds for any count, so only a null hat skips this.
            if (ItemDataBank.Instance.CurrentHat != null && ItemDataBank.Instance.CurrentHat.Count >= 0)
            {
                // Check HAT recommendation if we're racing a show or round 1
                if (GameManager.Instance.CurrentShow != null || GameManager.Instance.CurrentLevel.m_type == ERoundType.Qualifiers)
                {
                    List<string> parameters = new List<string>();
                    parameters.Add("HatId");
                    parameters.Add(ItemDataBank.Instance.CurrentHat.id);
                    ApplicationEventManager.Instance.DispatchEvent(new AppEvent(AppEvent.Type.PAR_StartWithHat, parameters));
                }
            }
        }

        LevelSoundManager.Instance.EnterLevel();

        
        // Add obstacletimemanager
        desc.gameObject.AddComponent<ObstacleTimeManager>();
    }
}
