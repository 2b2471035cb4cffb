/*
 * Provides a debug overlay for a stage. Awake resets the cheat flag and listens for stage events.
 * It can also swap the environment. When the current level's file path contains "balanced", it
 * builds a list of obstacle entries by reading the three level XML files of every show. Update
 * applies a combined time scale each frame. DisplayDebugInfo2 draws an obstacle picker that swaps
 * in the chosen obstacle and respawns the character, plus sliders whose attribute values are
 * cached per character id in a static dictionary and written back to the character on every call.
 * DisplayDebugInfo3 draws buttons that cycle the backdrop, toggle the character and HUD, list
 * textures and unload unused assets.
 */
using System;
using System.Collections.Generic; 
using System.Xml;
using System.IO;

using UnityEngine;

public class DebugInfo : MonoBehaviour
{
    /// <summary>
    /// Static, so it outlives this component; every Awake resets it to false.
    /// </summary>
    public static bool s_hasUsedCheatDebug = false;
    
    // -----------------------------------
    // Structs and Classes
    // -----------------------------------
    private class DebugObstacle
    {
        /// <summary>
        /// Label shown on this entry's picker button.
        /// </summary>
        public string m_name;
        /// <summary>
        /// Obstacle file names handed to the course when this entry is picked; an eliminator entry
        /// holds all of that level's obstacles, other entries hold one.
        /// </summary>
        public List<string> m_filename = new List<string>();
    }
    
    private class DebugCharAttribute
    {
        /// <summary>
        /// Defaults of 1.0 are replaced by the character's real values when the entry is first
        /// captured.
        /// </summary>
        public float m_jumpHeight = 1.0f;
        public float m_jumpDistance = 1.0f;
        public float m_jogSpeed = 1.0f;
        public float m_sprintSpeed = 1.0f;
        public float m_acceleration = 1.0f;
        public float m_grip = 1.0f;
        public float m_stability = 1.0f;
        public float m_recovery = 1.0f;
        public float m_agility = 1.0f;
    }
    
    private float updatePeriod = 0.5f;
    /// <summary>
    /// Multiplied by gameTimeScale each frame: 0.5 and 2.0 give a Time.timeScale of 1.0.
    /// </summary>
    public float debugTimeScale = 1.0f;
    public float gameTimeScale = 1.0f;
    
    // -----------------------------------
    // Serialize Fields
    // -----------------------------------
    [SerializeField] private GUIStyle labelStyle;
    [SerializeField] private GUIStyle buttonStyle;

    // -----------------------------------
    // Private Fields
    // -----------------------------------
    private float nextUpdate = 0.0f;
    /// <summary>
    /// Frame count for the current window, reset every updatePeriod seconds.
    /// </summary>
    private float frames = 0.0f;
    private InputConfigurator inputConfig = null;
    /// <summary>
    /// Set the first time the character enters an obstacle whose parent is named with "Big Ball".
    /// </summary>
    bool m_hasShowBigBallInstructions = false;
    
    // second debug menu
    bool m_enableDebugInfo2 = false;
    /// <summary>
    /// Filled once in Awake; each entry is one row of the picker, and its index is what
    /// m_currentObstacle stores.
    /// </summary>
    List<DebugObstacle> m_listObs = new List<DebugObstacle>();
    int m_currentObstacle = 0;
    /// <summary>
    /// Scroll offset kept between GUI calls, so the picker remembers its position.
    /// </summary>
    Vector2 scrollPos = Vector2.zero;
    /// <summary>
    /// Static, so it holds across scene reloads; when false, Awake replaces the environment.
    /// </summary>
    static bool m_isDefaultEnv = true;
    /// <summary>
    /// Backdrop index that the BG button cycles through 0, 1 and 2.
    /// </summary>
    int currentBG = 0;
    /// <summary>
    /// Static, so slider edits for each character id persist across reloads and new instances.
    /// </summary>
    static Dictionary<string, DebugCharAttribute> s_charAttr = 
        new Dictionary<string, DebugCharAttribute>();
    
    // -----------------------------------
    // MonoBehaviour Methods
    // -----------------------------------
    void Awake()
    {
        s_hasUsedCheatDebug = false;
        
        // Stage events drive the big-ball flag in the handler.
        StageEventManager.Instance.onStageEvent += 
            new StageEventManager.EventDelegate(HandleStageEventManagerInstanceonStageEvent);
        
        // debug only, load central park
        if(!m_isDefaultEnv)
        {
            // The current environment root is removed before the replacement loads additively, so
            // the two do not stack.
            GameObject.Destroy(GameObject.Find("RootEnv"));
            Application.LoadLevelAdditiveAsync("CentralPark");
        }
        
        if(GameManager.Instance && GameManager.Instance.CurrentLevel != null)
        {
            // The obstacle picker is only built for levels whose file path contains "balanced".
            m_enableDebugInfo2 = GameManager.Instance.CurrentLevel.m_filePath.Contains("balanced");
        }
        
        if(m_enableDebugInfo2)
        {
            for(int i = 0; i < GameManager.Instance.ShowDataList.Count; ++i)
            {
                ShowData show = GameManager.Instance.ShowDataList[i];
                
                // Show index from one: the first show is "S1", the second "S2".
                string showPrefix = 
                    "S" + (i+1).ToString();
                
                // load level data
                string filePostfixKind = string.Empty;
                LevelData levelData = null;
                
                // Each show has three levels: pass 0 is the qualifier, 1 the knockout and 2 the
                // wipe-out zone, each with its own name fragment.
                for(int j = 0; j < 3; ++j)
                {
                    switch(j)
                    {
                    case 0:
                        {
                            levelData = GameManager.Instance.FindLevelData(
                                show.m_qualifierLevelData.m_levelDataName);
                            filePostfixKind = "Q_";
                            break;
                        }
                    case 1:
                        {
                            levelData = GameManager.Instance.FindLevelData(
                                show.m_knockoutLevelData.m_levelDataName);
                            filePostfixKind = "_Eliminator";
                            break;
                        }
                    case 2:
                        {
                            levelData = GameManager.Instance.FindLevelData(
                                show.m_wipeoutzoneLevelData.m_levelDataName);
                            filePostfixKind = "W_";
                            break;
                        }
                    }
                        
                    // The level file is loaded as a text asset from Resources and parsed from
                    // memory.
                    TextAsset xmlText = Resources.Load(levelData.m_filePath)
                        as TextAsset;

                    MemoryStream xmlData = new MemoryStream(xmlText.bytes);
                
                    XmlTextReader reader = new XmlTextReader(xmlData);
                    // A null resolver stops the reader from fetching any external references the
                    // XML names.
                    reader.XmlResolver = null;

                    // The knockout level becomes one entry holding all its obstacles, labelled
                    // like "S2_Eliminator".
                    if(j == 1) // elimination
                    {
                        DebugObstacle dbgObs = new DebugObstacle();
                        dbgObs.m_name = showPrefix + filePostfixKind;
                        
                        // Moves to the first Obstacle element; each loop pass reads one element's
                        // text as a file name.
                        reader.ReadToDescendant("Obstacle");
                        do
                        {
                            string fileName = reader.ReadElementString();
                            dbgObs.m_filename.Add(fileName);
                            UnityEngine.Debug.Log(dbgObs.m_name + " " + fileName);
                        }while(reader.ReadToNextSibling("Obstacle"));
                        
                        m_listObs.Add(dbgObs);
                    }
                    else
                    {
                        // Other levels get one entry per obstacle, named by the prefix, the kind
                        // and the last path segment: "Obstacles/Easy/Wall" in show 1's qualifier
                        // becomes "S1Q_Wall".
                        reader.ReadToDescendant("Obstacle");
                        do
                        {
                            DebugObstacle dbgObs = new DebugObstacle();
                            string fileName = reader.ReadElementString();
                            dbgObs.m_filename.Add(fileName);
                            string[] curColumns = fileName.Split('/');
                            dbgObs.m_name = showPrefix + filePostfixKind + 
                                curColumns[curColumns.Length - 1];
                            m_listObs.Add(dbgObs);
                            UnityEngine.Debug.Log(dbgObs.m_name + " " + fileName);
                        }while(reader.ReadToNextSibling("Obstacle"));
                    }
                        
                    // Only the name strings are kept, so the reader and the text asset are
                    // released right after parsing.
                    reader.Close();
                    Resources.UnloadAsset(xmlText);
                }
            }
        }
    }
    
    private void HandleStageEventManagerInstanceonStageEvent(MonoBehaviour sender, StageEvent stageEvent)
    {
        if(stageEvent.Type == EStageEvent.CharacterObstacleEntered)
        {
            if(sender.transform.parent.gameObject.name.Contains("Big Ball"))
            {
                if(m_hasShowBigBallInstructions == false)
                {
                    m_hasShowBigBallInstructions = true;
                }
            }
        }
    }

    private void Update()
    {
        UpdateFramerate();
    }

    private void UpdateFramerate()
    {
        // Set every frame, so a change to either factor takes effect on the next frame.
        Time.timeScale = debugTimeScale * gameTimeScale;
        
        frames++;
        // Each period the window restarts and the frame count drops to zero.
        if (Time.time > nextUpdate)
        {
            nextUpdate = Time.time + updatePeriod;
            frames = 0;
        }
    }
    
    private void DisplayDebugInfo2()
    {
        // Needs a StageStateMachine on the same object, with a live character.
        StageStateMachine machine = GetComponent<StageStateMachine>();
        
        InputHandler input = machine.Character.GetComponent<InputHandler>();
        // The toggle shows "locked" as the inverse of InputState, so ticking it turns the
        // character's input off.
        bool enable = GUI.Toggle(new Rect(320 + 120, 60, 128, 60), 
                    !input.InputState, "Lock Char", buttonStyle);
        
        input.InputState = !enable;
        
        // These change the shared GUI.skin, so every later GUI call also gets the larger
        // scrollbars and sliders.
        GUI.skin.verticalScrollbar.fixedWidth = 50;
        GUI.skin.verticalScrollbarThumb.fixedWidth = 50;
        GUI.skin.horizontalSlider.fixedHeight = 25;
        GUI.skin.horizontalSliderThumb.fixedHeight = 25;
        GUI.skin.horizontalSliderThumb.fixedWidth = 25;
       
        // Content height is 60 pixels per row, matching the button height: 10 entries make 600
        // pixels inside the 540-pixel view, so it scrolls.
        Rect scrollRect = new Rect(0, 0, 240, m_listObs.Count * 60);
        
        scrollPos = GUI.BeginScrollView(new Rect(0, 100, 300, 540), scrollPos, scrollRect);
        
        for(int i = 0; i < m_listObs.Count; ++i)
        {
            // The shared style's font is shrunk for each row and restored after it; with 30, rows
            // draw at 20, and without the restore the size would shrink again each time.
            int buttonFontSize = buttonStyle.fontSize;
            buttonStyle.fontSize = (int)(buttonFontSize/1.5f);
            
            if(GUI.Toggle(new Rect(0, i*60, 240, 60), 
                m_currentObstacle == i, m_listObs[i].m_name, buttonStyle))
            {
                // Only a change of selection acts, so a toggle that stays ticked does not respawn
                // the character on every GUI call.
                if(m_currentObstacle != i)
                {
                    m_currentObstacle = i;
                    
                    CourseDescriptor descrip = FindObjectOfType(
                        typeof(CourseDescriptor)) as CourseDescriptor;
                    
                    // The first obstacle is replaced with the chosen files, the character respawns
                    // at the start platform's spawn point, and input is switched back on.
                    machine.CurrentObstacle = descrip.DebugReplaceFirstObstacle(
                        m_listObs[i].m_filename.ToArray());
                    
                    Transform startTrans = 
                        descrip.StartObstacle.GetComponent<StartPlatform>().SpawnPosition; 
                    
                    machine.RecreateCharacter(
                        startTrans.position, startTrans.rotation);
                    
                    machine.Character.GetComponent<InputHandler>().InputState = true;
                }   
            }
            
            buttonStyle.fontSize = buttonFontSize;
        }
        
        GUI.EndScrollView();
        
        DebugCharAttribute dbgAttr;
        
        PlayerAttributes attr = machine.Character.GetComponentInChildren<PlayerAttributes>();
        
        // Without attributes on the character, no sliders are drawn.
        if(attr == null)
        {
            return;
        }
        
        // The first visit for a character id copies its current values; later visits reuse the
        // edited copy, so tweaks survive respawns.
        if(!s_charAttr.ContainsKey(
            GameManager.Instance.CurrentCharacter.id))
        {
            dbgAttr = new DebugCharAttribute();
            
            dbgAttr.m_acceleration = attr.m_acceleration;
            dbgAttr.m_agility = attr.m_agility;
            dbgAttr.m_grip = attr.m_grip;
            dbgAttr.m_jogSpeed = attr.m_jogSpeed;
            dbgAttr.m_jumpDistance = attr.m_jumpDistance;
            dbgAttr.m_jumpHeight = attr.m_jumpHeight;
            dbgAttr.m_recovery = attr.m_recovery;
            dbgAttr.m_sprintSpeed = attr.m_sprintSpeed;
            dbgAttr.m_stability = attr.m_stability;
            
            s_charAttr.Add(
                GameManager.Instance.CurrentCharacter.id, dbgAttr);
        }
        
        dbgAttr = s_charAttr[
            GameManager.Instance.CurrentCharacter.id];
        
        int labelFontSize = labelStyle.fontSize;
        // Same temporary shrink as the picker rows: the label font is restored once the sliders
        // are drawn.
        labelStyle.fontSize = (int)(labelFontSize/1.5f);
        
        // right side control
        GUILayout.BeginArea(new Rect(Screen.width - 300, 100, 400, 540));
        GUILayout.BeginVertical();
        
        // acc
        GUILayout.Label("Acc: " + dbgAttr.m_acceleration.ToString("0.00"), labelStyle);
        // Every slider runs from 0.1 to 3.0.
        dbgAttr.m_acceleration = GUILayout.HorizontalSlider(
            dbgAttr.m_acceleration, 0.1f, 3.0f);

        // agi
        GUILayout.Label("Agi: " + dbgAttr.m_agility.ToString("0.00"), labelStyle);
        dbgAttr.m_agility = GUILayout.HorizontalSlider(
            dbgAttr.m_agility, 0.1f, 3.0f);

        // grip
        GUILayout.Label("Grip: " + dbgAttr.m_grip.ToString("0.00"), labelStyle);
        dbgAttr.m_grip = GUILayout.HorizontalSlider(
            dbgAttr.m_grip, 0.1f, 3.0f);

        // jog
        GUILayout.Label("JogSpeed: " + dbgAttr.m_jogSpeed.ToString("0.00"), labelStyle);
        dbgAttr.m_jogSpeed = GUILayout.HorizontalSlider(
            dbgAttr.m_jogSpeed, 0.1f, 3.0f);

        // spr
        GUILayout.Label("RunSpeed: " + dbgAttr.m_sprintSpeed.ToString("0.00"), labelStyle);
        dbgAttr.m_sprintSpeed = GUILayout.HorizontalSlider(
            dbgAttr.m_sprintSpeed, 0.1f, 3.0f);

        // jum dis
        GUILayout.Label("JDist: " + dbgAttr.m_jumpDistance.ToString("0.00"), labelStyle);
        dbgAttr.m_jumpDistance = GUILayout.HorizontalSlider(
            dbgAttr.m_jumpDistance, 0.1f, 3.0f);

        // jum hei
        GUILayout.Label("JHeight: " + dbgAttr.m_jumpHeight.ToString("0.00"), labelStyle);
        dbgAttr.m_jumpHeight = GUILayout.HorizontalSlider(
            dbgAttr.m_jumpHeight, 0.1f, 3.0f);

        // recovery
        GUILayout.Label("Recov: " + dbgAttr.m_recovery.ToString("0.00"), labelStyle);
        dbgAttr.m_recovery = GUILayout.HorizontalSlider(
            dbgAttr.m_recovery, 0.1f, 3.0f);

        // sta
        GUILayout.Label("Stab: " + dbgAttr.m_stability.ToString("0.00"), labelStyle);
        dbgAttr.m_stability = GUILayout.HorizontalSlider(
            dbgAttr.m_stability, 0.1f, 3.0f);

        GUILayout.EndVertical();
        GUILayout.EndArea();
        
        labelStyle.fontSize = labelFontSize;
        
        // The edited values are written back on every call, and the controller is then told to
        // apply them.
        attr.m_acceleration = dbgAttr.m_acceleration;
        attr.m_agility = dbgAttr.m_agility;
        attr.m_grip = dbgAttr.m_grip;
        attr.m_jogSpeed = dbgAttr.m_jogSpeed;
        attr.m_jumpDistance = dbgAttr.m_jumpDistance;
        attr.m_jumpHeight = dbgAttr.m_jumpHeight;
        attr.m_recovery = dbgAttr.m_recovery;
        attr.m_sprintSpeed = dbgAttr.m_sprintSpeed;
        attr.m_stability = dbgAttr.m_stability;
        
        machine.Character.GetComponent<PlayerController>().UpdateAttributes(
            machine.CharacterPrefab);
    }
    
    private void DisplayDebugInfo3()
    {
        if(GUI.Button(new Rect(0, 100, 160, 75), "BG", buttonStyle) )
        {
            // The index steps 1, 2, 0 and repeats: 0 reloads the park, 1 leaves an empty scene and
            // 2 adds the default level.
            ++currentBG;
            
            if(currentBG > 2)
            {
                currentBG = 0;
            }
            
            switch(currentBG)
            {
            case 0: // cp
                GameObject.Destroy(GameObject.Find("RootEnv"));
                Application.LoadLevelAdditive("CentralPark");
                break;
            case 1: // empty
                GameObject.Destroy(GameObject.Find("RootEnv"));
                break;
            case 2: // default
                Application.LoadLevelAdditive("default");
                break;
            }
        }
        
        StageStateMachine machine = GetComponent<StageStateMachine>();
        
        if(GUI.Button(new Rect(0, 200, 160, 75), "Disable Char", buttonStyle) )
        {
            // Acts as a toggle: an existing character is destroyed, otherwise a new one is made,
            // both camera components are aimed at it and its input is enabled.
            if(machine.Character != null)
            {
                machine.DestroyCharacter();
            }
            else
            {
                machine.CreateCharacter();
                
                Camera.main.GetComponent<PlatformerCamera>().SetTarget(
                    machine.Character.GetComponent<PlatformCharacter>());
                Camera.main.GetComponent<CameraController>().SetTarget(
                    machine.Character.GetComponent<PlayerController>().CameraRoot);
                machine.Character.GetComponent<InputHandler>().InputState = true;
            }
        }
        
        if(GUI.Button(new Rect(0, 300, 160, 75), "Disable HUD", buttonStyle) )
        {
            // Flips the HUD to the opposite of its current active state.
            machine.HUD.SetActiveRecursively(!machine.HUD.active);
        }
        
        if (GUI.Button(new Rect(0, 400, 160, 75), "Dump", buttonStyle))
        {
            // Prints the texture count and then each name, including textures held only as assets.
            object[] objects = FindObjectsOfTypeIncludingAssets(typeof(Texture));
            
            print(objects.Length);

            foreach (Texture texture in objects)
            {
                Debug.Log(texture.name);   
            }
        }

        if (GUI.Button(new Rect(0, 500, 160, 75), "Clean", buttonStyle))
        {
            // Frees assets that no loaded object still references.
            Resources.UnloadUnusedAssets();
        }
    }
}
