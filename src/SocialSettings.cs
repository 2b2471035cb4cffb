using UnityEngine;

/// <summary>
/// What the game posts to each social network: the prompt a share popup shows, the message
/// template, and Facebook's link settings. Loaded once from the Misc/SocialSettings prefab and
/// kept across scene loads.
/// </summary>
public class SocialSettings : MonoBehaviour
{
    [System.Serializable]
    public class NetworkSettings
    {
        public string m_prompt;
        /// <summary>
        /// A format string: {0}, {1} and {2} are the three values GetMessage is given.
        /// </summary>
        public string m_message;
    }

    [System.Serializable]
    public class FacebookSettings : NetworkSettings
    {
        // Store pages, set from the remote link resources by Analytics.
        public string m_amazonLinkURL;
        public string m_googleLinkURL;
        public string m_iosLinkURL;
        public string m_linkTitle;
        public string m_caption;

        /// <summary>
        /// The store page of the platform the game runs on; the Android build is the Google one.
        /// </summary>
        public string LinkURL
        {
            get { return Application.platform == RuntimePlatform.IPhonePlayer ? m_iosLinkURL : m_googleLinkURL; }
        }

        public string LinkTitle { get { return Language.Get(m_linkTitle); } }

        public string Caption { get { return Language.Get(m_caption); } }
    }

    public FacebookSettings Facebook;
    public NetworkSettings Twitter;

    private static SocialSettings s_instance;

    public static SocialSettings Instance
    {
        get
        {
            if (s_instance == null)
            {
                GameObject go = Instantiate(Resources.Load("Misc/SocialSettings")) as GameObject;
                if (go)
                {
                    s_instance = go.GetComponent<SocialSettings>();
                    DontDestroyOnLoad(go);
                }
            }
            return s_instance;
        }
    }

    /// <summary>
    /// The question a share popup asks before posting to the network.
    /// </summary>
    public string GetPrompt(SocialNetwork network)
    {
        return Language.Get(Settings(network).m_prompt);
    }

    /// <summary>
    /// The network's message with the three values put in; the template is a text key looked up
    /// in the language when localise is set.
    /// </summary>
    public string GetMessage(SocialNetwork network, bool localise, string arg0, string arg1, string arg2)
    {
        string template = Settings(network).m_message;
        return string.Format(localise ? Language.Get(template) : template, arg0, arg1, arg2);
    }

    private NetworkSettings Settings(SocialNetwork network)
    {
        return network == SocialNetwork.Facebook ? Facebook : Twitter;
    }
}
