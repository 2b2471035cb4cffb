/*
 * Runs one stage of a race. On load it makes sure the managers exist, finds the course, picks the
 * opening state and pools the wipeout screens; after that it owns the character, HUD, cameras and
 * overlay screens that states create through it. The active StageState is a component on this
 * GameObject and is swapped by ChangeState. Stage events reach HandleStageEvent, which tracks the
 * current obstacle, pauses, starts screenshot flashes and forwards each event to the state. Update
 * drives a fade overlay on real time and reports each finished fade, and points are scaled by a
 * per-obstacle penalty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StageStateMachine : MonoBehaviour
{
    public delegate void RaceBeginDelegate();

    public delegate void WipeoutEndDelegate();

    public event RaceBeginDelegate RaceBegin;

    public event WipeoutEndDelegate WipeoutEnd;

    /// <summary>
    /// Set in Awake, so Instance is null until this stage has loaded, and a later stage's Awake
    /// overwrites it.
    /// </summary>
    static StageStateMachine s_instance;

    /// <summary>
    /// A component on this same GameObject, replaced only through ChangeState, which destroys the
    /// previous one.
    /// </summary>
    StageState m_currentState;

    // Character prefabs
    public bool m_useTestChar = false;
    [SerializeField]
    private GameObject m_characterPrefab;

    /// <summary>
    /// This test prefab is used only when m_useTestChar is set and this field is assigned;
    /// otherwise CreateCharacter falls back to m_characterPrefab.
    /// </summary>
    [SerializeField]
    private GameObject m_characterPrefabTest;

    [SerializeField]
    GameObject m_gameManagerPrefab;

    [SerializeField]
    GameObject m_achievementPrefab;

    // Used for the fading effect
    [SerializeField]
    Texture m_fadeTexture;

    /// <summary>
    /// Seconds a full fade takes in Update; alpha is elapsed time divided by this, so larger values
    /// give slower fades.
    /// </summary>
    [SerializeField]
    float m_fadingTime;

    /// <summary>
    /// Seconds a screenshot flash takes to ramp its overlay up before it is cleared.
    /// </summary>
    [SerializeField]
    float m_flashingTime;

    // HUD
    [SerializeField]
    GameObject m_HUDPrefab;

    GameObject m_HUD;

    [SerializeField]
    GameObject[] m_wipeoutScreenPrefabs;

    /// <summary>
    /// Instances made once in Awake, one per prefab, and kept inactive; CreateWipeoutScreen
    /// reactivates one of them instead of instantiating.
    /// </summary>
    GameObject[] m_wipeoutScreens;

    [SerializeField]
    string m_CountdownPath;

    GameObject m_CountdownPrefab;

    [SerializeField]
    string m_PausePath;

    GameObject m_PausePrefab;

    [SerializeField]
    string RoundResultPath;

    GameObject m_RoundResultsPrefab;

    [SerializeField]
    string m_ShowRoundResultsPath;

    GameObject m_ShowRoundResultsPrefab;

    [SerializeField]
    string m_ShowResultsPath;

    GameObject m_ShowResultsPrefab;

    [SerializeField]
    GameObject m_ReplayCameraPrefab;

    [SerializeField]
    GameObject m_ReplayHudPrefab;

    //the skip intro
    [SerializeField]
    private string m_skipIntroPath;
    GameObject m_skipIntroPrefab;
    GameObject m_skipIntro;

    [SerializeField]
    GameObject m_EndCourseBannerPrefab;

    [SerializeField]
    bool m_enterTutorial;

    /// <summary>
    /// Opacity of the fade overlay, from 0 (clear) to 1 (fully covering). It starts at 1 to match
    /// the opaque black set on the fade camera in Awake, so the stage opens hidden until a fade-out
    /// runs.
    /// </summary>
    float m_currentAlpha = 1.0f;
    /// <summary>
    /// Seconds elapsed in the running fade or flash. startFadeIn and startFadeOut leave it as is;
    /// it returns to zero only when a fade or flash completes or cancelFade runs.
    /// </summary>
    float m_currentFadingTime;

    /// <summary>
    /// Fading in raises alpha toward 1 (covering the screen) and fading out lowers it toward 0; the
    /// start methods set one flag and clear the other.
    /// </summary>
    bool m_isFadingIn;
    bool m_isFadingOut;

    GameObject m_oldCamera;
    GameObject m_replayCamera;

    GameObject m_character;
    GameObject m_characterModel;
    public bool m_hasCharacterWipedout = false;
    public int m_numWipedout = 0;
    public float m_timePenalty;

    public bool FirstTimeRoundFinished = false;
    public bool FirstTimeShowFinished = false;

    /// <summary>
    /// Multiplier applied by AdjustScore to every awarded score; it is reset to 1 whenever the
    /// current obstacle changes.
    /// </summary>
    internal float m_scorePenalty = 1.0f;
    public bool m_showRoundSuccess = true;

    /// <summary>
    /// Adjusted points per score id, summed across calls, without the multiplier that Score applies
    /// to the level and stats totals.
    /// </summary>
    public Dictionary<string, int> m_recordedScore = new Dictionary<string, int>();

    public static StageStateMachine Instance
    {
        get { return s_instance; }
    }

    /// <summary>
    /// Each of these cached properties loads its prefab from Resources on first use. If the path
    /// finds nothing, Resources.Load gives null, so nothing is cached and the load is retried on
    /// the next access.
    /// </summary>
    GameObject CountdownPrefab
    {
        get
        {
            if (m_CountdownPrefab == null)
            {
                m_CountdownPrefab = Resources.Load(m_CountdownPath) as GameObject;
            }
            return m_CountdownPrefab;
        }
    }

    GameObject PausePrefab
    {
        get
        {
            if (m_PausePrefab == null)
            {
                m_PausePrefab = Resources.Load(m_PausePath) as GameObject;
            }
            return m_PausePrefab;
        }
    }

    GameObject RoundResultsPrefab
    {
        get
        {
            if (m_RoundResultsPrefab == null)
            {
                m_RoundResultsPrefab = Resources.Load(RoundResultPath) as GameObject;
            }
            return m_RoundResultsPrefab;
        }
    }

    GameObject ShowRoundResultsPrefab
    {
        get
        {
            if (m_ShowRoundResultsPrefab == null)
            {
                m_ShowRoundResultsPrefab = Resources.Load(m_ShowRoundResultsPath) as GameObject;
            }
            return m_ShowRoundResultsPrefab;
        }
    }

    GameObject ShowResultsPrefab
    {
        get
        {
            if (m_ShowResultsPrefab == null)
            {
                m_ShowResultsPrefab = Resources.Load(m_ShowResultsPath) as GameObject;
            }
            return m_ShowResultsPrefab;
        }
    }

    GameObject SkipIntroPrefab
    {
        get
        {
            if (m_skipIntroPrefab == null)
            {
                m_skipIntroPrefab = Resources.Load(m_skipIntroPath) as GameObject;
            }
            return m_skipIntroPrefab;
        }
    }

    public GameObject Character
    {
        get { return m_character; }
    }

    public GameObject CharacterPrefab
    {
        get { return m_characterPrefab; }
    }

    public GameObject CharacterModel
    {
        get { return m_characterModel; }
    }

    public GameObject HUD
    {
        get { return m_HUD; }
    }

    public CourseDescriptor CourseDescriptor
    {
        get { return m_courseDescriptor; }
    }

    /// <summary>
    /// True once the overlay is fully opaque, for example right after Awake or at the end of a
    /// fade-in.
    /// </summary>
    public bool IsScreenFaded
    {
        get { return m_currentAlpha >= 1.0f; }
    }

    GameObject m_currentObstacle;
    public GameObject CurrentObstacle
    {
        get
        {
            return m_currentObstacle;
        }
        set
        {
            m_currentObstacle = value;
        }
    }
    /// <summary>
    /// Returns 0 when no obstacle is set, so a zero result does not by itself mean an obstacle is
    /// current.
    /// </summary>
    public int ObstacleIndex
    {
        get
        {
            if (m_currentObstacle)
            {
                return m_courseDescriptor.FindObstacleIndex(m_currentObstacle);
            }
            else
            {
                return 0;
            }
        }
    }

    // This function is called when the stage is first loaded.
    void Awake()
    {
        // Pre-create the dialog popup (if it hasnt been created elsewhere)
        DialogueManager.Instance.PreCreatePopup();
        // Instance is assigned before any state is created below, so states added during Awake can
        // already reach it.
        s_instance = this;

        // The achievement and game managers are instantiated from prefabs only when no instance
        // exists yet; GameManager must exist before the reads that follow.
        if (AchievementManager.Instance == null)
        {
            Instantiate(m_achievementPrefab);
        }

        // Make sure GameManager singleton exists before we use it
        if (GameManager.Instance == null)
        {
            Instantiate(m_gameManagerPrefab);
        }

        // Subscribed once here; the obstacle events handled there rely on m_courseDescriptor,
        // which is found just below.
        StageEventManager.Instance.onStageEvent += HandleStageEvent;

        // Takes the first CourseDescriptor found in the scene; if there is none, only an error is
        // logged and setup continues.
        m_courseDescriptor = FindObjectOfType(typeof(CourseDescriptor)) as CourseDescriptor;
        if (m_courseDescriptor == null)
        {
            Debug.LogError("Couldn't find any GameObject with a CourseDescriptor attached on it");
        }

        // if tutorial selected from main menu
        if (m_enterTutorial && GameManager.Instance.CurrentRoundType != ERoundType.Tutorial)
        {
            // The round type is copied from the newly set level so that it matches the level
            // GameManager now holds.
            GameManager.Instance.SetCurrentLevel("TutorialLevel");
            GameManager.Instance.CurrentRoundType = GameManager.Instance.CurrentLevel.m_type;
        }


        if (GameManager.Instance.CurrentLevel != null)
        {
            AudioClip loop = GameManager.Instance.CurrentLevel.m_resultsLoop;
            AudioClip winJingle = GameManager.Instance.CurrentLevel.m_outroJingle;
            AudioClip loseJingle = GameManager.Instance.CurrentLevel.m_outroFailJingle;
        }

        PreRenderer.Instance.PreRender(m_HUDPrefab);

        // Opening state is tutorial, replay or intro. The replay path builds a hidden HUD and the
        // character before entering StageStateReplay, then puts the player straight into the
        // wipeout behaviour.
        if (GameManager.Instance.IsTutorial)
        {
            ChangeState<StageStateTutorial>();
        }
        else if (GameManager.Instance.LoadingReplay)
        {
            CreateMainHUD();
            m_HUD.GetComponent<MainHUD>().SetActive(false);
            CreateCharacter();
            ChangeState<StageStateReplay>();
            m_character.GetComponent<PlayerController>().SetState(PlayerBehaviour.eWipeout);
        }
        else
        {
            ChangeState<StageStateIntro>();
        }

        // Create clones of wipeout screen for later usage
        m_wipeoutScreens = new GameObject[m_wipeoutScreenPrefabs.Length];
        // One instance per prefab: each child mesh is passed to PreRenderer with its material,
        // then the whole tree is deactivated until CreateWipeoutScreen shows it.
        for (int i = 0; i < m_wipeoutScreens.Length; ++i)
        {
            m_wipeoutScreens[i] = Instantiate(m_wipeoutScreenPrefabs[i]) as GameObject;
            var filters = m_wipeoutScreens[i].GetComponentsInChildren<MeshFilter>();
            foreach (var filter in filters)
            {
                PreRenderer.Instance.PreRender(filter.mesh, filter.renderer.material);
            }
            m_wipeoutScreens[i].SetActiveRecursively(false);
        }

        // Prepare the fade camera
        m_fadeCamera.renderer.material.color = new Color(0.0f, 0.0f, 0.0f, 1.0f);

        // Seeds Update's real-time delta so that its first frame measures from the end of Awake
        // rather than from application start.
        m_prevTime = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Does nothing when the obstacle is unchanged. On a change it reports the obstacle being left
    /// as an analytics event with name/value pairs: its ObstacleData object name without the
    /// "(Clone)" suffix, and "True" if it was passed without a wipeout or "False" otherwise. It
    /// then resets the score penalty and hides the skip button before switching.
    /// </summary>
    void SetCurrentObstacle(GameObject newObstacle)
    {
        if (m_currentObstacle != newObstacle)
        {
            if (m_currentObstacle != null)
            {
                List<string> parameters = new List<string>();
                parameters.Add("ObstacleAttemptId");
                parameters.Add(m_currentObstacle.GetComponentInChildren<ObstacleData>().gameObject.name.Replace("(Clone)", string.Empty));
                parameters.Add("ObstacleResult");

                parameters.Add((!m_currentObstacle.GetComponentInChildren<ObstacleData>().m_playedWipedOut).ToString());
                ApplicationEventManager.Instance.DispatchEvent(new AppEvent(AppEvent.Type.PAR_ObstaclePassed, parameters));
            }

            m_scorePenalty = 1.0f;
            DestroySkippableObstacle();
            m_currentObstacle = newObstacle;
        }
    }

    void HandleStageEvent(MonoBehaviour sender, StageEvent stageEvent)
    {
        // Finishing an obstacle advances to the one after the sender's parent in course order, or
        // to EndObstacle past the last regular one. With 5 obstacles, finishing index 4 gives
        // nextIndex 5, which is not below 5, so EndObstacle becomes current.
        if (stageEvent.Type == EStageEvent.CharacterObstacleFinished)
        {
            LevelScores.Instance.OnObstacleFinished(sender, stageEvent);

            // Move m_currentObstacle to the next obstacle
            int nextIndex = m_courseDescriptor.FindObstacleIndex(sender.transform.parent.gameObject) + 1;
            if (nextIndex < m_courseDescriptor.NumObstacles)
            {
                SetCurrentObstacle(m_courseDescriptor.Obstacles[nextIndex]);
            }
            else
            {
                SetCurrentObstacle(m_courseDescriptor.EndObstacle);
                
            }
        }

        if (stageEvent.Type == EStageEvent.CharacterObstacleEntered)
        {
            // Entering an obstacle sets it directly from the sender's parent, so the current
            // obstacle follows the player wherever they enter.
            SetCurrentObstacle(sender.transform.parent.gameObject);
        }
        else if (stageEvent.Type == EStageEvent.PauseStart && m_pauseMenu == null && m_currentState.AllowPause)
        {
            // A pause request is ignored while a menu is already open or the state forbids it.
            // CreatePauseMenu saves the time scale and UI camera that PauseFinished restores.
            IndependantClock.Pause();
            CreatePauseMenu();
        }
        else if(stageEvent.Type == EStageEvent.PauseFinished)
        {
            IndependantClock.Start();
            this.GetComponent<DebugInfo>().gameTimeScale = m_timeScaleBeforePause;
            DestroyPauseMenu();
        }
        else if(stageEvent.Type == EStageEvent.ReplayScreenshotTaken)
        {
            // Starts a flash from a clear overlay; Update ramps it up over m_flashingTime and then
            // clears it.
            m_isFlashing = true;
            m_currentAlpha = 0.0f;
        }

        // Every stage event, including those handled above, is also forwarded to the active state
        // as OnStageEvent.
        if (m_currentState != null)
        {
            m_currentState.SendMessage("OnStageEvent", stageEvent);
        }
    }

    public void CheckSkippableObstacle()
    {
        if (m_currentObstacle == null)
        {
            return;
        }
        // The skip button is offered only on WipeoutZone and Qualifier2 courses, and only on a
        // regular obstacle where the player has already wiped out.
        if (this.CourseDescriptor.CourseType == ECourseType.WipeoutZone ||
            this.CourseDescriptor.CourseType == ECourseType.Qualifier2)
        {
            if (m_currentObstacle != m_courseDescriptor.EndObstacle &&
                m_currentObstacle.GetComponentInChildren<ObstacleData>().m_playedWipedOut == true)
            {
                HUD.SendMessage("EnableSkipOsbstacle", true);
            }
        }
    }

    /// <summary>
    /// Hides the skip button; does nothing until the HUD has been created.
    /// </summary>
    public void DestroySkippableObstacle()
    {
        if (HUD != null)
        {
            HUD.SendMessage("EnableSkipOsbstacle", false);
        }
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so the old state may still run this frame.
    /// AddComponent runs the new state's Awake immediately, before StateMachine is assigned, so a
    /// state cannot use StateMachine in its Awake.
    /// </summary>
    public T ChangeState<T>() where T : StageState
    {
        // Destroy current state
        if (m_currentState != null)
        {
            Destroy(m_currentState);
        }

        // Add new state as a component & set is as the current state
        T result = gameObject.AddComponent<T>();
        result.StateMachine = this;
        SetCurrentState(result);

        return result;
    }

    void SetCurrentState(StageState state)
    {
        m_currentState = state;
        m_currentState.StateMachine = this;
    }

    /// <summary>
    /// Returns null when no prefab is assigned or no main camera exists, and returns the existing
    /// replay camera if one is already live. The gameplay camera is disabled, and its bounds and
    /// target copied, only when both cameras carry a CameraController; otherwise both stay active.
    /// </summary>
    public GameObject CreateReplayCamera()
    {
        if (!m_ReplayCameraPrefab)
            return null;
        if (m_replayCamera)
            return m_replayCamera;
        if (Camera.main)
        {
            m_oldCamera = Camera.main.gameObject;
            m_replayCamera = Instantiate(m_ReplayCameraPrefab) as GameObject;

            CameraController cam  = m_oldCamera.GetComponent<CameraController>();
            CameraController replay = m_replayCamera.GetComponent<CameraController>();
            if (cam && replay)
            {
                m_oldCamera.active = false;
                replay.m_levelBounds = cam.m_levelBounds;
                replay.SetTarget(cam.GetTarget().gameObject);
            }
        }

        return m_replayCamera;
    }

    /// <summary>
    /// Reverses CreateReplayCamera: it removes the replay camera and re-enables the camera it
    /// replaced. With no replay camera, it only re-enables that camera, if there is one.
    /// </summary>
    public void CancelReplayCamera()
    {
        if (m_replayCamera)
        {
            m_replayCamera.active = false;
            Destroy(m_replayCamera);
            m_replayCamera = null;
        }
        if (m_oldCamera)
        {
            m_oldCamera.active = true;
        }
    }

    /// <summary>
    /// Overload for the start position; CreateCharacterModelEnd does the same at the end position.
    /// Both add a hat.
    /// </summary>
    public GameObject CreateCharacterModel()
    {
        return CreateCharacterModel(m_courseDescriptor.StartRacePosition.position, m_courseDescriptor.StartRacePosition.rotation, true);
    }

    public GameObject CreateCharacterModelEnd()
    {
        return CreateCharacterModel(m_courseDescriptor.EndRacePosition.position, m_courseDescriptor.EndRacePosition.rotation, true);
    }

    /// <summary>
    /// Builds the display model through GameManager at the given pose and overwrites
    /// m_characterModel. A texture outfit replaces the main texture on every material of skinned
    /// meshes whose name contains "body". Other outfits swap the mesh through CopyRig and then
    /// refresh the hair from the first skinned mesh's texture.
    /// </summary>
    public GameObject CreateCharacterModel(Vector3 v, Quaternion q, bool createHat)
    {
        // Create character model at start
        m_characterModel = GameManager.Instance.CreateCharacter();
        m_characterModel.transform.position = v;
        m_characterModel.transform.rotation = q;

        // Equip hat if it's loaded
        if (createHat)
        {
            m_characterModel.GetComponentInChildren<CharacterMoodData>().CreateHat(ItemDataBank.Instance.CurrentHatPrefab, true);
        }

        if (GameManager.Instance.CurrentCharacter.CurrentOutfit != null)
        {
            ItemDataBank.ShopItem item = GameManager.Instance.CurrentCharacter.CurrentOutfit;
            if (item.Type == ItemDataBank.ShopItem.ItemType.CharacterOutfitTexture)
            {
                foreach (var smr in m_characterModel.GetComponentsInChildren<SkinnedMeshRenderer>())
                {
                    if (smr.name.Contains("body"))
                    {
                        foreach (var mat in smr.materials)
                        {
                            mat.mainTexture = item.TextureResource as Texture2D;
                        }
                    }
                }
            }
            else
            {
                m_characterModel.GetComponentInChildren<CopyRig>().SwitchFbx(item.Prefab);

                // Change hair color
                m_characterModel.GetComponentInChildren<CharacterMoodData>().UpdateHairMaterial(m_characterModel.GetComponentInChildren<SkinnedMeshRenderer>().material.mainTexture);
            }
        }
        return m_characterModel;
    }

    // created to redo the last obstacle, to play its intro
    public void RecreateCurrentObstacle()
    {
        CourseDescriptor.RecreateObstacle(m_currentObstacle);
    }

    public void AddTimePenalty()
    {
        // Sends m_timePenalty to the HUD, so the HUD must already exist.
        HUD.SendMessage("AddTimePenalty", m_timePenalty);
    }

    public GameObject CreateCharacter()
    {
        return CreateCharacter(m_courseDescriptor.StartRacePosition.position, m_courseDescriptor.StartRacePosition.rotation);
    }

    /// <summary>
    /// The visual model is created only when RagdollBlend is enabled, parented under the character
    /// without a hat, before RagdollBlend.FinishSetup runs. The hat is then made on the first
    /// CharacterMoodData in the character's hierarchy. If a hat is returned, its Powerup becomes
    /// the controller's powerup.
    /// </summary>
    public GameObject CreateCharacter(Vector3 v, Quaternion q)
    {
        // Create character at start
        m_character = Instantiate(m_useTestChar && m_characterPrefabTest ? m_characterPrefabTest : m_characterPrefab, v, q) as GameObject;

        // Only do copy rig setup if character is ragdolling
        GameObject characterModel = null;
        if (m_character.GetComponent<RagdollBlend>().enabled)
        {
            // Create character model at start
            characterModel = CreateCharacterModel(v, q, false);
            characterModel.transform.parent = m_character.transform;
        }

        m_character.GetComponent<RagdollBlend>().FinishSetup();

        // Finish setup for character controller
        PlayerController controller = m_character.GetComponent<PlayerController>();
        controller.FinishSetup(GameManager.Instance.CurrentCharacter.m_attributes);

        // Create hats in character model
        GameObject hatPrefab = m_character.GetComponentInChildren<CharacterMoodData>().CreateHat(ItemDataBank.Instance.CurrentHatPrefab, true);
        if (hatPrefab)
        {
            controller.SetPowerup(hatPrefab.GetComponent<Powerup>());
        }

        return m_character;
    }

    /// <summary>
    /// Respawns at an explicit pose and points both of the main camera's controllers at the new
    /// character.
    /// </summary>
    public void RecreateCharacter(Vector3 pos, Quaternion rot)
    {
        if (m_character)
        {
            DestroyCharacter();
        }

        CreateCharacter(pos, rot);

        Camera.main.GetComponent<CameraController>().SetTarget(m_character.GetComponent<PlayerController>().CameraRoot);
        Camera.main.GetComponent<PlatformerCamera>().SetTarget(m_character.GetComponent<PlatformCharacter>());
    }

    /// <summary>
    /// Respawn point, checked in this order: the start when useWipeoutPoint is false; the end
    /// transform of the last regular obstacle when at EndObstacle; the current obstacle's respawn
    /// transform; otherwise the start, with a warning. The main camera is then pointed at the new
    /// character, so it must carry both controllers.
    /// </summary>
    public void RecreateCharacter(bool useWipeoutPoint = true)
    {
        if (m_character)
        {
            DestroyCharacter();
        }

        if (!useWipeoutPoint)
        {
            CreateCharacter();
        }
        else if (m_currentObstacle == m_courseDescriptor.EndObstacle)
        {
            Transform restartTrans = m_courseDescriptor.Obstacles[m_courseDescriptor.NumObstacles - 1].GetComponentInChildren<ObstacleData>().EndObstacleTransform;
            CreateCharacter(restartTrans.position, restartTrans.rotation);
        }
        else if (m_currentObstacle)
        {
            Transform restartTrans = m_courseDescriptor.GetRespawnTransform(m_currentObstacle);
            CreateCharacter(restartTrans.position, restartTrans.rotation);
        }
        else
        {
            Debug.LogWarning("No wipeout area set; respawning at start.");
            CreateCharacter();
        }

        Camera.main.GetComponent<CameraController>().SetTarget(m_character.GetComponent<PlayerController>().CameraRoot);
        Camera.main.GetComponent<PlatformerCamera>().SetTarget(m_character.GetComponent<PlatformCharacter>());
    }

    /// <summary>
    /// Requires a live m_character, which callers check first. Powerups are stopped first, then the
    /// ragdoll's anim and physics clones are destroyed explicitly along with the character, and
    /// UnloadUnusedAssets frees what is no longer referenced.
    /// </summary>
    public void DestroyCharacter()
    {
        //Remove powerups
        foreach (var powerup in m_character.GetComponentsInChildren<Powerup>())
        {
            powerup.Cooldown();
            powerup.StopPower();
        }

        //Remove model
        GameObject animClone = m_character.GetComponent<RagdollBlend>().animClone;
        GameObject physicsClone = m_character.GetComponent<RagdollBlend>().physicsClone;
        Destroy(animClone);
        Destroy(physicsClone);

        Destroy(m_character);
        m_character = null;
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Uses the per-round results screen outside a show and the show's round results screen inside
    /// one.
    /// </summary>
    public GameObject CreateResultsScreen()
    {
        if (GameManager.Instance.CurrentShow == null)
        {
            return Instantiate(RoundResultsPrefab) as GameObject;
        }
        else
        {
            return Instantiate(ShowRoundResultsPrefab) as GameObject;
        }
    }
    public GameObject CreateShowResultsScreen()
    {
        return Instantiate(ShowResultsPrefab) as GameObject;
    }

    public GameObject CreateReplayScreen()
    {
        return Instantiate(m_ReplayHudPrefab) as GameObject;
    }

    public bool IsDisplayingPause
    {
        get
        {
            return m_pauseMenu != null;
        }
    }
    /// <summary>
    /// Saves the first UI camera and the debug time scale, then sets the time scale to 0; the
    /// PauseFinished event restores both.
    /// </summary>
    public GameObject CreatePauseMenu()
    {
        m_uiCamBeforePause = UIManager.instance.uiCameras[0].camera;
        m_timeScaleBeforePause = this.GetComponent<DebugInfo>().gameTimeScale;
        this.GetComponent<DebugInfo>().gameTimeScale = 0f;
        m_pauseMenu = Instantiate(PausePrefab) as GameObject;
        return m_pauseMenu;
    }

    /// <summary>
    /// Clearing m_PausePrefab makes the next pause load the prefab from Resources again.
    /// </summary>
    void DestroyPauseMenu()
    {
        Destroy(m_pauseMenu);
        m_PausePrefab = null;
        m_pauseMenu = null;
        UIManager.instance.ReplaceCamera(0, m_uiCamBeforePause);
    }

    /// <summary>
    /// Reuses one pooled screen chosen at random. Integer Random.Range excludes its upper bound, so
    /// the index runs from 0 to Length-1 and at least one prefab is needed. Because the same object
    /// can come back on a later pick, it is restarted rather than recreated.
    /// </summary>
    public GameObject CreateWipeoutScreen()
    {
        GameObject wipeoutScreen = m_wipeoutScreens[UnityEngine.Random.Range(0, m_wipeoutScreens.Length)];
        wipeoutScreen.SetActiveRecursively(true);
        wipeoutScreen.GetComponent<WipeoutScreen>().Restart();
        return wipeoutScreen;
    }

    public GameObject CreateCountdown()
    {
        return Instantiate(CountdownPrefab) as GameObject;
    }

    public GameObject CreateSkipIntro()
    {
        m_skipIntro = Instantiate(SkipIntroPrefab) as GameObject;
        return m_skipIntro;
    }

    /// <summary>
    /// Also hands UI camera slot 0 back to the main camera and drops the cached prefab, so the next
    /// CreateSkipIntro reloads it.
    /// </summary>
    public void DestroySkipIntro()
    {
        Destroy(m_skipIntro);
        UIManager.instance.ReplaceCamera(0, Camera.main);
        m_skipIntroPrefab = null;
    }
   
    public GameObject CreateEndBanner()
    {
        return Instantiate(m_EndCourseBannerPrefab) as GameObject;
    }

    public List<Transform> CameraNodes
    {
        get
        {
            return m_courseDescriptor.CameraNodes;
        }
    }

    public List<Transform> InGameCameraNodes
    {
        get
        {
            return m_courseDescriptor.InGameCameraNodes;
        }
    }

    public void CreateMainHUD()
    {
        m_HUD = Instantiate(m_HUDPrefab) as GameObject;
    }

    public void startFadeIn()
    {
        startFadeIn(null);
    }

    /// <summary>
    /// Fades toward an opaque overlay. A non-null fadeAction runs once with true when the fade
    /// ends, in place of the state's OnFadeInFinished. A fade already in progress keeps its elapsed
    /// time.
    /// </summary>
    public void startFadeIn(Action<bool> fadeAction)
    {
        m_isFadingIn = true;
        m_isFadingOut = false;

        m_fadeFinishedAction = fadeAction;
    }

    public void startFadeOut()
    {
        startFadeOut(null);
    }

    /// <summary>
    /// Fades toward a clear overlay. On completion the action gets false, or, if no action was
    /// given, the state's OnFadeOutFinished runs.
    /// </summary>
    public void startFadeOut(Action<bool> fadeAction)
    {
        m_isFadingIn = false;
        m_isFadingOut = true;

        m_fadeFinishedAction = fadeAction;
    }

    /// <summary>
    /// Stops any fade without calling its callback or the state, and clears the overlay at once.
    /// </summary>
    public void cancelFade()
    {
        m_isFadingIn = m_isFadingOut = false;
        m_currentAlpha = 0;
        m_currentFadingTime = 0;
        m_fadeCamera.active = false;
        m_fadeFinishedAction = null;
    }

    public bool IsFading
    {
        get { return m_isFadingIn || m_isFadingOut; }
    }

    /// <summary>
    /// Destroys the display model and the character, then recreates the character at the course
    /// start with input turned off.
    /// </summary>
    public void SwitchCharacterModel()
    {
        if (m_characterModel != null)
        {
            Destroy(m_characterModel);
        }
        if (m_character)
        {
            DestroyCharacter();
        }

        CreateCharacter().GetComponent<InputHandler>().InputState = false;
    }

    [SerializeField]
    GameObject m_fadeCamera;

    CourseDescriptor m_courseDescriptor;

    float m_prevTime;

    Action<bool> m_fadeFinishedAction;

    bool m_isFlashing = false;
    float m_timeScaleBeforePause;
    GameObject m_pauseMenu;
    Camera m_uiCamBeforePause;
    
    /// <summary>
    /// Uses real time rather than scaled time, so fades keep running while the time scale is 0
    /// during pause. The delta is clamped to Time.maximumDeltaTime, so a long stall advances a fade
    /// by at most that amount.
    /// </summary>
    void Update()
    {
        // Get delta
        float timeDelta = Mathf.Clamp(Time.realtimeSinceStartup - m_prevTime, 0, Time.maximumDeltaTime);
        m_prevTime = Time.realtimeSinceStartup;

        // If target alpha is reached, call the callbacks
        if (!(m_isFadingOut || m_isFadingIn || m_isFlashing))
        {
            return;
        }

        // A zero delta, as when two updates share a timestamp, leaves the fade untouched.
        if (timeDelta < Single.Epsilon)
        {
            return;
        }

        // Alpha is elapsed time over duration, inverted when fading out. With m_fadingTime 2 and
        // half-second frames, a fade-in reads 0.25, 0.5, 0.75 and then 1.0 and finishes, while a
        // fade-out reads 0.75 down to 0. A flash, starting at 0, ramps up the same way over
        // m_flashingTime.
        if (m_isFlashing)
        {
            m_currentFadingTime = Mathf.Min(m_flashingTime, m_currentFadingTime + timeDelta);
            m_currentAlpha = m_isFadingOut ? 1 - m_currentFadingTime / m_flashingTime : m_currentFadingTime / m_flashingTime;
        }
        else
        {
            m_currentFadingTime = Mathf.Min(m_fadingTime, m_currentFadingTime + timeDelta);
            m_currentAlpha = m_isFadingOut ? 1 - m_currentFadingTime / m_fadingTime : m_currentFadingTime / m_fadingTime;
        }

        // At either end of the range, a flash is reset to a clear overlay with no callback. A fade
        // clears its flags and elapsed time, then reports whether it was fading in to the one-shot
        // action, or, if there is none, to the state's matching handler.
        if (m_currentAlpha <= Single.Epsilon || m_currentAlpha >= 1.0f)
        {
            if (m_isFlashing)
            {
                m_currentFadingTime = 0.0f;
                m_isFlashing = false;

                m_currentAlpha = 0.0f;
                m_fadeCamera.renderer.sharedMaterial.color = new Color(0.0f, 0.0f, 0.0f, m_currentAlpha);
            }
            else
            {
                bool isFadingIn = m_isFadingIn;
                m_isFadingIn = false;
                m_isFadingOut = false;
                m_currentFadingTime = 0.0f;


                if (m_fadeFinishedAction != null)
                {
                    m_fadeFinishedAction(isFadingIn);
                    m_fadeFinishedAction = null;
                }
                else if (isFadingIn)
                {
                    m_currentState.OnFadeInFinished();
                }
                else
                {
                    m_currentState.OnFadeOutFinished();
                }
            }

        }

        // The overlay camera stays enabled only while some alpha remains, tinted for a flash or
        // black for a fade; at alpha 0 it is switched off.
        if (m_currentAlpha > Single.Epsilon)
        {
            m_fadeCamera.active = true;

            if (m_isFlashing)
            {
                m_fadeCamera.renderer.sharedMaterial.color = new Color(255.0f, 255.0f, 255.0f, m_currentAlpha);
            }
            else
            {
                m_fadeCamera.renderer.sharedMaterial.color = new Color(0.0f, 0.0f, 0.0f, m_currentAlpha);
            }
        }
        else
        {
            m_fadeCamera.active = false;
        }
    }

    /// <summary>
    /// Rounds up after scaling: a penalty of 0.5 turns 15 into 7.5 and then 8.
    /// </summary>
    public int AdjustScore(int score)
    {
        return Mathf.CeilToInt((score * m_scorePenalty));
    }

    public void Score(string scoreId, string loc_name, int score)
    {
        Score(scoreId, loc_name, score, 1);
    }

    /// <summary>
    /// With score 100, penalty 0.5 and multiplier 3, this records 50 under scoreId and adds 150 to
    /// the level's style points, the stats total and the big_score achievement. The HUD splash
    /// shows the localized name with 50 and the multiplier, flagged for SCORE_SUPER_BOUNCE.
    /// </summary>
    public void Score(string scoreId, string loc_name, int score, int scoreMultiplier)
    {
        score = AdjustScore(score);

        if (!m_recordedScore.ContainsKey(scoreId))
            m_recordedScore.Add(scoreId, score);
        else
            m_recordedScore[scoreId] += score;

        GameManager.Instance.CurrentLevel.m_stylePoints += score * scoreMultiplier;
        StatsManager.Instance.totalScore += (score * scoreMultiplier);

        AchievementManager.Instance.UpdateProgress("big_score", (score * scoreMultiplier));

        m_HUD.GetComponent<MainHUD>().AddScoreSplash(Language.Get(loc_name), score, scoreMultiplier, (loc_name == "SCORE_SUPER_BOUNCE") ? true : false);
    }
    /// <summary>
    /// Shows a splash with an already displayable name and no multiplier; nothing is recorded or
    /// added to any total.
    /// </summary>
    public void AddScoreSplash(string name, int score)
    {
        m_HUD.GetComponent<MainHUD>().AddScoreSplash(name, score, 1, false);
    }

    /// <summary>
    /// Both event raisers invoke their event only when something has subscribed.
    /// </summary>
    public void RaceBeginEvent()
    {
        if (RaceBegin != null)
        {
            RaceBegin();
        }
    }

    public void WipeoutFinishedEvent()
    {
        if (WipeoutEnd != null)
        {
            WipeoutEnd();
        }
    }
}
