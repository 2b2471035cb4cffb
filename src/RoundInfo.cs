/*
 * Fills a round info page from the current level: best time, localized title with the round type,
 * the bronze, silver and gold target times, and each reward. For each medal, the tick and trophy
 * show, and the blank trophy hides, when the best time meets that target. The m_dolla object shows
 * only while gold is not met. Play locks input and moves to character select.
 */
using UnityEngine;

public class RoundInfo : UIPage
{
    public SpriteText m_BestTimeText;
    public SpriteText m_RoundTitleText;

    [System.Serializable]
    public class Medals
    {
        public GameObject m_Bronze;
        public GameObject m_Silver;
        public GameObject m_Gold;
    }
    public Medals m_TargetTimes;
    public Medals m_TargetTicks;
    public Medals m_TargetTrophy;
    public Medals m_TargetTrophyBlanks;
    public Medals m_Rewards;
    public GameObject m_dolla;
    public void Start()
    {
        GameManager gm = GameManager.Instance;
        float best = gm.CurrentLevel.BestTime;
        // A best time of 0 or less means none is recorded, so a placeholder is shown. best is then
        // replaced by a huge value, so Achieved fails for every target.
        m_BestTimeText.Text = best > 0 ? TimeUtils.GetTimeString(best) : "- - : - - : - -";
        best = best > 0 ? best : 1000000000000.0f; //1 trillion something bronze
        m_RoundTitleText.Text = Language.Get(gm.CurrentLevel.m_localisedName).ToUpper() + "\n" + GetRoundTypeString(gm.CurrentLevel);

        float bronze = gm.CurrentLevel.m_targetTimes.m_bronze;
        float silver = gm.CurrentLevel.m_targetTimes.m_silver;
        float gold = gm.CurrentLevel.m_targetTimes.m_gold;
        SetTime(m_TargetTimes.m_Bronze, bronze);
        SetTime(m_TargetTimes.m_Silver, silver);
        SetTime(m_TargetTimes.m_Gold, gold);

        SetRenderer(m_TargetTicks.m_Bronze, Achieved(bronze, best));
        SetRenderer(m_TargetTicks.m_Silver, Achieved(silver, best));
        SetRenderer(m_TargetTicks.m_Gold, Achieved(gold, best));
        SetRenderer(m_dolla, !Achieved(gold, best));

        SetRenderer(m_TargetTrophy.m_Bronze, Achieved(bronze, best));
        SetRenderer(m_TargetTrophy.m_Silver, Achieved(silver, best));
        SetRenderer(m_TargetTrophy.m_Gold, Achieved(gold, best));

        SetRenderer(m_TargetTrophyBlanks.m_Bronze, !Achieved(bronze, best));
        SetRenderer(m_TargetTrophyBlanks.m_Silver, !Achieved(silver, best));
        SetRenderer(m_TargetTrophyBlanks.m_Gold, !Achieved(gold, best));

        // The gold reward reads the hard currency field, while silver and bronze read their plain
        // reward fields.
        m_Rewards.m_Gold.GetComponent<SpriteText>().Text = "" + gm.CurrentLevel.m_goldRewardHardC;
        m_Rewards.m_Silver.GetComponent<SpriteText>().Text = "" + gm.CurrentLevel.m_silverReward;
        m_Rewards.m_Bronze.GetComponent<SpriteText>().Text = "" + gm.CurrentLevel.m_bronzeReward;
        ShowBackButton(true, false);

    }

    public void Play()
    {
        UIManager.instance.enabled = false;
        FrontendManager.Instance.Transition(FrontendManager.ePages.CharacterSelect, HandleButtonPress());
    }

    /// <summary>
    /// Only the time is rounded to hundredths, not the target. For example, 59.996 becomes 60.00
    /// and meets a 60.0 target, while 60.006 becomes 60.01 and misses it.
    /// </summary>
    public static bool Achieved(float target, float time)
    {
        time = Mathf.Round(time * 100.0f)/100.0f;
        return time <= target;
    }
    public static void SetTime(GameObject target, float time)
    {
        SpriteText spriteText = target.GetComponent<SpriteText>();
        if (spriteText)
        {
            spriteText.Text = TimeUtils.GetTimeString(time);
        }
    }
    /// <summary>
    /// A missing object or renderer is skipped without error.
    /// </summary>
    public static void SetRenderer(GameObject target, bool achieved)
    {
        if (target && target.renderer)
            target.renderer.enabled = achieved;
    }
    /// <summary>
    /// An unlisted round type returns an empty string, so the title ends with just the newline.
    /// </summary>
    public static string GetRoundTypeString(LevelData ld)
    {
        switch (ld.m_type)
        {
            case ERoundType.Qualifiers:
                return Language.Get("ROUND_TYPE_QUALIFIER");
            case ERoundType.Knockout:
                return Language.Get("ROUND_TYPE_ELIMINATOR");
            case ERoundType.WipeoutZone:
                return Language.Get("ROUND_TYPE_WIPEOUTZONE");
            default:
                return "";
        }
    }
}
