/*
 * Runs the in-game pause menu. Awake swaps UI camera slot 0 to the menu's camera and binds the
 * music, SFX and control toggles to the user settings. It also replaces the ambient light. Each
 * button handler uses UIManager.enabled as a latch: the first press disables it, and the follow-up
 * runs on IndependantClock after the exit animation or button press delay. Continue restores the
 * camera and light and reports PauseFinished. Restart and Quit ask for confirmation, then fade out
 * through StageStateMachine. OnFadeComplete then reloads the scene or sends a quit event and loads
 * the main menu.
 */
using UnityEngine;
using System.Collections.Generic;

public class Pause : MonoBehaviour
{
    [SerializeField]
    Toggle m_Music;
    [SerializeField]
    Toggle m_SFX;
    [SerializeField]
    Toggle m_Controls;
    [SerializeField]
    GameObject m_ControlsPopup;

    /// <summary>
    /// Set by the confirm handlers. It selects between reloading the current scene and the quit
    /// path in OnFadeComplete.
    /// </summary>
    private bool m_restarting;

    /// <summary>
    /// Ambient light from before the pause. It is restored by DoContinue and by OnFadeComplete.
    /// </summary>
    Color oldAmbient;

    [SerializeField]
    Color m_toggleOn;
    [SerializeField]
    Color m_toggleOff;
    [SerializeField]
    Renderer m_toggleObjectMusic;
    [SerializeField]
    Renderer m_toggleObjectSfx;

    /// <summary>
    /// The controls popup, created on first use in CreateControlPopup and destroyed by
    /// _destroyPopup; null when no popup exists.
    /// </summary>
    private GameObject m_popup;

    

    void Awake()
    {
        // DoContinue puts Camera.main back into slot 0 when the pause ends.
        UIManager.instance.ReplaceCamera(0, GetComponentInChildren<Camera>());
        IndependantClock.TrackAnimationRecursively(gameObject);

        if (m_Music != null)
        {
            m_Music.ToggleEvent += ToggleMusic;
            // The handler is attached before Set, so the stored setting is applied again and the
            // colour swatch follows it.
            m_Music.Set(GameManager.Instance.m_userData.m_Music, true);
        }
        if (m_SFX != null)
        {
            m_SFX.ToggleEvent += ToggleSFX;
            // As with music, the handler is attached first so the stored SFX setting also updates
            // the SFX swatch.
            m_SFX.Set(GameManager.Instance.m_userData.m_SFX, true);
        }
        if(m_Controls != null)
        {
            // Set runs before the handler is attached, so showing the stored scheme does not call
            // ToggleControlScheme. On means right-handed controls, hence the negation of
            // IsLeftyControls.
            m_Controls.Set(!GameManager.Instance.m_userData.IsLeftyControls, true);
            m_Controls.ToggleEvent += ToggleControlScheme;
        }

        BlurCamera(true);
        SetDisplayAudio();

        oldAmbient = RenderSettings.ambientLight;
        // The ambient light is replaced for as long as the pause screen is shown; the previous
        // value was saved just above.
        RenderSettings.ambientLight = new Color(0.3725490f, 0.3725490f, 0.3725490f, 1);

        m_restarting = false;
    }

    void ToggleMusic(bool state)
    {
        // The setting is saved first so that ApplySoundSettings and SetDisplayAudio both read the
        // new value.
        GameManager.Instance.m_userData.m_Music = state;
        LevelSoundManager.Instance.ApplySoundSettings();
        SetDisplayAudio();

        m_toggleObjectMusic.material.color = state ? m_toggleOn : m_toggleOff;
    }

    void ToggleSFX(bool state)
    {
        GameManager.Instance.m_userData.m_SFX = state;
        LevelSoundManager.Instance.ApplySoundSettings();
        SetDisplayAudio();

        m_toggleObjectSfx.material.color = state ? m_toggleOn : m_toggleOff;
    }

    void ToggleControlScheme(bool state)
    {
        // True maps to the right-handed scheme and false to the left-handed one, matching how
        // Awake shows the stored value.
        if (state == true)
            GameManager.Instance.m_userData.m_controlType = UserData.ControlSetting.eRight;
        else
            GameManager.Instance.m_userData.m_controlType = UserData.ControlSetting.eLeft;

        FingerWatcher.Instance.ToggleGestureScreenArea();
    }

    void SetDisplayAudio()
    {
        // Setting the listener volume to zero silences every source that obeys it. The menu's own
        // sources, and the popup's, ignore the listener volume. Each gets volume 1 or 0 from the
        // SFX setting, so only menu sounds remain, and only when SFX is on.
        AudioListener.volume = 0f;
        bool sfxEnabled = GameManager.Instance.m_userData.m_SFX;

        foreach(AudioSource source in GetComponentsInChildren<AudioSource>())
        {
            source.ignoreListenerVolume = true;
            source.volume = sfxEnabled ? 1f : 0f;
        }
        // The popup is created after Awake, so CreateControlPopup calls this again to include its
        // sources.
        if(m_popup != null)
        {
            foreach(AudioSource source in m_popup.GetComponentsInChildren<AudioSource>())
            {
                source.ignoreListenerVolume = true;
                source.volume = sfxEnabled ? 1f : 0f;
            }
        }
    }
    void Controls()
    {
        // Only the first press schedules the popup, which opens after the exit animation's length.
        // Later presses find UIManager disabled until CreateControlPopup enables it again.
        if (UIManager.instance.enabled)
            IndependantClock.DoInvoke(CreateControlPopup, PlayExitAnim());
        UIManager.instance.enabled = false;
        // Back buttons stay off while the popup is open; _destroyPopup turns them back on.
        SetBackButtonEnabled(false);
    }
    void CreateControlPopup()
    {
        if(m_popup == null)
        {
            // The popup is instantiated once and kept for reuse; SetDisplayAudio then applies the
            // SFX rule to its sources.
            m_popup = Instantiate(m_ControlsPopup, Vector3.up * 100, Quaternion.identity) as GameObject;
            IndependantClock.TrackAnimationRecursively(m_popup);
            SetDisplayAudio();
        }

        UIPage ui = m_popup.GetComponent<UIPage>();

        if (ui != null)
            ui.PlayClip(ui.EnterAnim);

        foreach (UIButton b in m_popup.GetComponentsInChildren<UIButton>())
        {
            // The popup's buttons call their methods on this Pause component.
            b.scriptWithMethodToInvoke = this;
        }

        foreach(Transform t in m_popup.GetComponentsInChildren<Transform>())
        {
            // Every object in the popup takes this menu's layer.
            t.gameObject.layer = gameObject.layer;
        }
        UIManager.instance.enabled = true;
    }
    void Restart()
    {
        if (UIManager.instance.enabled)
            IndependantClock.DoInvoke(_restart, UI.HandleButtonPress());
        UIManager.instance.enabled = false;
    }
    void Quit()
    {
        if (UIManager.instance.enabled)
            IndependantClock.DoInvoke(_quit, UI.HandleButtonPress());
        UIManager.instance.enabled = false;
    }

    void ClosePopup()
    {
        UIPage ui = m_popup.GetComponent<UIPage>();

        if (ui)
            ui.SendMessage("PlayExitAnimNoTransition");

        // The pause menu plays forward again. PlayEnterAnim re-enables UIManager once the clip has
        // finished.
        PlayEnterAnim();

        // The popup is destroyed only after its clip's length so its exit animation can finish.
        // Without a clip it is destroyed at once.
        if (m_popup.animation != null
            && m_popup.animation.clip != null)
            IndependantClock.DoInvoke(_destroyPopup, m_popup.animation.clip.length);
        else
            _destroyPopup();
    }

    void _destroyPopup()
    {
        Destroy(m_popup);
        SetBackButtonEnabled(true);
    }
    void SetBackButtonEnabled(bool enabled)
    {
        foreach (BackButton b in GetComponentsInChildren<BackButton>())
        {
            b.enabled = enabled;
        }
    }
    void _restart()
    {
        // Confirmation is asked only while a show is in progress; otherwise the restart is treated
        // as confirmed.
        if (GameManager.Instance.CurrentShow != null)
            DialogueManager.DisplayPopup("ConfirmRestart", _confirmRestart);
        else
            _confirmRestart(true);
    }
    void _quit()
    {
        DialogueManager.DisplayPopup("ConfirmQuit", _confirmQuit);
    }

    void _confirmQuit(bool val)
    {
        if(val == true)
        {
            // Clearing the flag sends OnFadeComplete down the quit path even if a restart was
            // confirmed earlier.
            m_restarting = false;
            UIManager.instance.enabled = false;
            IndependantClock.DoInvoke(_BeginFade, PlayExitAnim());
        }
    }

    void _confirmRestart(bool val)
    {
        if (val == true)
        {
            m_restarting = true;
            IndependantClock.DoInvoke(_BeginFade, PlayExitAnim());
        }

    }

    void _BeginFade()
    {
        // OnFadeComplete is the fade's callback and acts only when fadingIn is true.
        StageStateMachine.Instance.startFadeIn(OnFadeComplete);
    }

    void OnFadeComplete(bool fadingIn)
    {
        if (fadingIn)
        {
            RenderSettings.ambientLight = oldAmbient;

            if (m_restarting)
            {
                // Restarting resets the attempt count. During a show it also returns to the show's
                // qualifier level and regenerates contestants, then reloads the current scene.
                GameManager.Instance.CurrentLevel.m_numAttempts = 0;
                
                if(GameManager.Instance.CurrentShow != null)
                {
                    GameManager.Instance.SetCurrentLevel(GameManager.Instance.CurrentShow.m_qualifierLevelData.m_levelDataName);
                    GameManager.Instance.CurrentShow.GenerateContestants();
                }

                Application.LoadLevel(Application.loadedLevelName);
            }
            else
            {
                // Reset level attempts
                GameManager.Instance.CurrentLevel.m_numAttempts = 0;

                // Dispatch PAR_Quit Event
                StageStateMachine stageStateMachine = (FindObjectOfType(typeof(StageStateMachine))) as StageStateMachine;

                List<string> parameters = new List<string>();
                parameters.Add("RoundId");

                if (GameManager.Instance.IsTutorial)
                    parameters.Add("Tutorial");
                else
                    parameters.Add(GameManager.Instance.CurrentLevel.m_name);

                parameters.Add("ObstacleId");
                // The obstacle name comes from the ObstacleData under the current obstacle, or
                // "Start" before the first obstacle.
                parameters.Add((stageStateMachine.CurrentObstacle != null) ? stageStateMachine.CurrentObstacle.GetComponentInChildren<ObstacleData>().gameObject.name : "Start");
                parameters.Add("RoundTime");
                int roundTime = Mathf.RoundToInt((FindObjectOfType(typeof(MainHUD)) as MainHUD).RaceTime);
                // Rounds down to a multiple of 5 and caps at 249. For example, RaceTime 63.6
                // rounds to 64 and becomes 60, sent as "_060". A 300 second round is sent as
                // "_249".
                roundTime = Mathf.Min(roundTime - roundTime % 5, 249);
                parameters.Add("_" + roundTime.ToString("000"));   // Force as string since this value is used as a key and sorting keys is done alphabetically
                parameters.Add("RoundWipeouts");
                // Wipeouts are capped at 25, so 40 wipeouts are reported as "25".
                parameters.Add(Mathf.Min(stageStateMachine.m_numWipedout, 25).ToString());
                parameters.Add("GameMode");
                parameters.Add((GameManager.Instance.CurrentShow != null) ? "Play A Show" : "Play A Round");
                ApplicationEventManager.Instance.DispatchEvent(new AppEvent(AppEvent.Type.PAR_Quit, parameters));

                // The level's sound manager is destroyed before the main menu loads.
                Destroy(LevelSoundManager.Instance.gameObject);
                Application.LoadLevel("MainMenu");
            }
        }
    }

    void Continue()
    {
        if (UIManager.instance.enabled)
        {
            // Sound settings are reapplied before the game resumes.
            LevelSoundManager.Instance.ApplySoundSettings();
            IndependantClock.DoInvoke(DoContinue, PlayExitAnim());
        }
        UIManager.instance.enabled = false;
    }

    void DoContinue()
    {
        UIManager.instance.enabled = true;
        UIManager.instance.ReplaceCamera(0, Camera.main);
        StageEventManager.Instance.DispatchEvent(this, new StageEvent(EStageEvent.PauseFinished, null, null));

        RenderSettings.ambientLight = oldAmbient;

        BlurCamera(false);
    }

    /// <summary>
    /// Rewinds the clip to time 0 and forces its speed positive, so after PlayExitAnim the same
    /// clip plays forward again. It returns the clip length, or 0 with no clip.
    /// </summary>
    float PlayEnterAnim()
    {
        AnimationClip animClip = animation.clip;
        if (animClip)
        {
            animation[animClip.name].time = 0.0f;
            float speed = animation[animClip.name].speed;
            animation[animClip.name].speed = speed < 0 ? -speed : speed;

            animation.Play();
            IndependantClock.DoInvoke(ActivateUIManager, animClip.length);
            return animClip.length;
        }
        return 0.0f;
    }

    float PlayExitAnim()
    {
        AnimationClip animClip = animation.clip;
        if (animClip)
        {
            // The exit animation is the same clip played backward: it starts at the end and its
            // speed is made negative, so a speed of 1 becomes -1. The returned length is used as
            // the delay for the next step.
            animation[animClip.name].time = animClip.length;
            float speed = animation[animClip.name].speed;
            animation[animClip.name].speed = speed > 0 ? -speed : speed;


            animation.Play();
            return animClip.length;
        }
        return 0.0f;
    }

    void ActivateUIManager()
    {
        UIManager.instance.enabled = true;
    }

    void BlurCamera(bool val)
    {
    }
}
