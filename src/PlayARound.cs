/*
 * Shows the round selection page for the current show. On awake it sets the show title and gives
 * each round's star display the material for that level's star count. A round button calls
 * GoToRound. GoToRound records the round type and level on GameManager, locks the UI and plays
 * that button's animation. After the clip it moves to the RoundInfo page. Accepting the tutorial
 * popup switches to the tutorial level and opens the loading screen.
 */
using UnityEngine;
using System;

public class PlayARound : UIPage
{
    [Serializable]
    public class RoundObject
    {
        public ERoundType round;
        public bool Unlocked { get; set; }
        public GameObject gameObject;
        public Animation button;
    }

    /// <summary>
    /// OnAwake reads entries 0, 1 and 2 as the qualifier, knockout and wipeout zone rounds by
    /// position. GoToRound matches entries by their round field.
    /// </summary>
    public RoundObject[] Rounds;

    public Material LockedMat;
    public Material UnlockedMat;

    public Material LockedTextMat;
    public Material UnlockedTextMat;

    public SpriteText m_showTitle;

    [SerializeField]
    Material[] m_stars;

    private bool m_isTransitionActive = false;

    public AudioClip SoundHammerIntro;
    public AudioClip SoundHammerOutro;

    protected override void OnAwake()
    {
        GameManager gameManager = GameManager.Instance;

        if (gameManager != null)
        {
            m_showTitle.Text = Language.Get(gameManager.CurrentShowPAR.NameLoc);

            // Each of the three indices maps to one of the show's level data names, and the
            // level's star count picks a material. For example, a level with 2 stars gets
            // m_stars[2], so m_stars needs an entry for every possible star count.
            for(int i = 0; i < 3; ++i)
            {
                // This child path must exist under each round's object for the star material to be
                // set.
                Transform starTransform = Rounds[i].gameObject.transform.FindChild("PadArm/Hammer/Pad/RoundInfoEmptyStars/stars");
                LevelData level = null;
                switch(i)
                {
                    case 0:
                        level = GameManager.Instance.FindLevelData(GameManager.Instance.CurrentShowPAR.m_qualifierLevelData.m_levelDataName);
                        break;
                    case 1:
                        level = GameManager.Instance.FindLevelData(GameManager.Instance.CurrentShowPAR.m_knockoutLevelData.m_levelDataName);
                        break;
                    case 2:
                        level = GameManager.Instance.FindLevelData(GameManager.Instance.CurrentShowPAR.m_wipeoutzoneLevelData.m_levelDataName);
                        break;
                }
                starTransform.renderer.material = m_stars[level.GetNumStars()];
            }
        }

        ShowBackButton(true, false);
    }

    protected override void OnEnterAnimationFinished()
    {
        base.OnEnterAnimationFinished();
    }

    public void Qualifiers()
    {
        GoToRound(ERoundType.Qualifiers);
    }

    public void Knockout()
    {
        GoToRound(ERoundType.Knockout);
    }

    public void Wipeout()
    {
        GoToRound(ERoundType.WipeoutZone);
    }

    //SOUND
    public void Sound_HammerIntro()
    {
        if (audio)
        {
            audio.PlayOneShot(SoundHammerIntro);
        }
    }
    public void Sound_HammerOutro()
    {
        if (audio)
        {
            audio.PlayOneShot(SoundHammerOutro);
        }
    }


    void GoToRound(ERoundType roundType)
    {
        // Ignores presses while a transition is already running or the page is leaving, so one
        // press leads to one transition.
        if (m_isTransitionActive || IsExiting == true) return;
        FrontendManager.Instance.EnableBackButton(false);

        // UIManager and the back button are disabled here and are not re-enabled by this page; the
        // page transition follows.
        UIManager.instance.enabled = false;
        m_isTransitionActive = true;

        GameManager.Instance.CurrentRoundType = roundType;

        // Only the three shown round types set a level; any other type keeps the previous current
        // level.
        switch (roundType)
        {
            case ERoundType.Qualifiers: GameManager.Instance.SetCurrentLevel(GameManager.Instance.CurrentShowPAR.m_qualifierLevelData.m_levelDataName); break;
            case ERoundType.Knockout: GameManager.Instance.SetCurrentLevel(GameManager.Instance.CurrentShowPAR.m_knockoutLevelData.m_levelDataName); break;
            case ERoundType.WipeoutZone: GameManager.Instance.SetCurrentLevel(GameManager.Instance.CurrentShowPAR.m_wipeoutzoneLevelData.m_levelDataName); break;
        }

        Animation targetAnim = null;

        // The loop does not stop at a match, so if two entries share a round type the last one's
        // animation is used.
        foreach (RoundObject roundObject in Rounds)
        {
            if (roundObject.round == roundType)
                targetAnim = roundObject.button;
        }

        targetAnim.Play();
        

        // The page changes after the button animation's length, or on the next Invoke tick when
        // the animation has no clip.
        Invoke("GoToSelectARoundScreen", (targetAnim.clip == null) ? 0 : targetAnim.clip.length);
    }

    void GoToSelectARoundScreen()
    {
        FrontendManager.Instance.Transition(FrontendManager.ePages.RoundInfo, 0);
    }

    protected override void OnTutorialPopupYes()
    {
        DialogueManager.Clear();

        GameManager gameManager = GameManager.Instance;
        gameManager.SetCurrentLevel("TutorialLevel");
        // The round type comes from the tutorial level itself rather than from a round button.
        gameManager.CurrentRoundType = gameManager.CurrentLevel.m_type;

        // Start the tutorial
        ApplicationEventManager.Instance.DispatchEvent(new AppEvent(AppEvent.Type.Tuto_Start, null));

        FrontendManager.Instance.DisplayLoadingScreen("game");
    }
}
