using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manages the display of dialog popups to the user. This component is loaded from a prefab, which in turn
/// loads the appropriate popup for the user. The manager will fire a callback once the popup is closed.
/// </summary>
/// <remarks>
/// This manager can show a sequence of popups, queuing them while another popup is open. Use the DisplayPopup()
/// method to initiate a popup and PopupState() to check if a popup can be shown.
/// </remarks>
public class DialogueManager : MonoBehaviour, ISerializable
{
    /// <summary>
    /// A page (or popup) consists of an id (or context), message, and options. Once displayed to the user, a popup
    /// fires a callback to indicate that it has closed.
    /// </summary>
    [System.Serializable]
    public class TutorialState
    {
        public string id;                                   // Popup id
        public string title;                                // Popup title
        public string message;                              // Popup message. This can be over written to utilize locale strings
        public string iconPath;                             // Icon string path per CommonIconSheet.cs
        /// <summary>
        /// Index into the instances built by PreCreatePopup, in the order of the Popups array. It
        /// must be below Popups.Length, and PreCreatePopup must have run before any page is shown.
        /// </summary>
        public int popupID;                                 // Popup resource offset, designated array in DialogueManager.
        public YesNo options;                               // Yes/No button labels
        public bool ingame;                                 // Set if this is an in-game popup, otherwise it's UI.
        public bool onlyOnce;                               // Set if this popup should only appear once.
        /// <summary>
        /// The gate is strict: lookups by _getState find this page only once RunningPlayTime is
        /// greater than this value.
        /// </summary>
        public float minDisplayTime;                        // Minimum game time (seconds) before popup displays. Allows gating of tutorial before it appears.

        /// <summary>
        /// Set when the page is pushed (shown at once, scheduled or queued), not when the player
        /// closes it.
        /// </summary>
        public bool seen { get; set; }                      // Set when the popup has been displayed.
        public event Action<bool> callback;                 // Callback after the user has closed the popup, with value of selected action.

        /// <summary>
        /// Handles the closing of a popup, firing its callback.
        /// </summary>
        /// <param name="val">if set to <c>true</c> val.</param>
        public void HandleClose(bool val)
        {
            if (callback != null)
                callback(val);
            // Subscribers are dropped after one call. Each callback passed to DisplayPopup fires
            // at most once, and a page shown again starts with none.
            callback = null;
        }
    }

    /// <summary>
    /// Simple class for initializing yes/no buttons labels in a TutorialState.
    /// </summary>
    [System.Serializable]
    public class YesNo
    {
        public string Yes;
        public string No;
    }

    [SerializeField]
    TutorialState[] Pages;              // List of available popups
    [SerializeField]
    GameObject[] Popups;                // Array of commonly used popup prefab objects

    /// <summary>
    /// Points at the instance for the most recently pushed page, even when that page was only
    /// queued. PopupOpen reports on this object.
    /// </summary>
    private GameObject m_Popup;                         // Instantiated popup to be displayed
    /// <summary>
    /// True from a close until the next page is displayed. While set, a push displays at once
    /// instead of queuing, even if the popup object is still active.
    /// </summary>
    private bool m_PopupClosing;                        // Any current popup closing flag
    private TutorialState m_CurrentState;               // Current popup being shown.
    static DialogueManager s_instance;                  // The dialogue manager instance
    private List<GameObject> m_InstantiatedPopups = new List<GameObject>();         // Array of pre-instantiated popup instances
    private List<TutorialState> m_Queue = new List<TutorialState>();                // Queue of pushed popup states

    /// <summary>
    /// Gets the dialogue manager singleton instance.
    /// </summary>
    /// <value>The instance.</value>
    public static DialogueManager Instance
    {
        get {
            // Every access retries creation. A manager that was destroyed is replaced, and the new
            // one has no popup instances until PreCreatePopup runs.
            EnsureCreated();
            return s_instance;
        }
    }

    // Serialization prefix
    private static string s_key = "Tutorial.";

    private event Action<bool> m_EndCallback;

    /// <summary>
    /// Displays the specified popup.
    /// </summary>
    /// <param name="id">Identifier.</param>
    /// <returns>True if popup successfully displayed</returns>
    public static bool DisplayPopup(string id)
    {
        // True means shown, scheduled or queued. False when the manager could not be created, the
        // id is unknown, its time gate has not passed, or it is an onlyOnce page already seen.
        if ( Instance )
            return Instance._pushPopup(id, null, 0);

        return false;
    }

    /// <summary>
    /// Displays the specified popup.
    /// </summary>
    /// <param name="id">Identifier.</param>
    /// <param name="delay">Popup delay time</param>
    /// <returns>True if popup successfully displayed</returns>
    public static bool DisplayPopup(string id, float delay)
    {
        if ( Instance )
            return Instance._pushPopup(id, null, delay);

        return false;
    }

    /// <summary>
    /// Displays the specified popup.
    /// </summary>
    /// <param name="id">Identifier.</param>
    /// <param name="callback">Callback fired when the popup has been closed by the user</param>
    /// <returns>True if popup successfully displayed</returns>
    public static bool DisplayPopup(string id, Action<bool> callback)
    {
        if ( Instance )
            return Instance._pushPopup(id, callback, 0);

        return false;
    }

    /// <summary>
    /// Displays the specified popup.
    /// </summary>
    /// <param name="id">Identifier.</param>
    /// <param name="callback">Callback fired when the popup has been closed by the user</param>
    /// <param name="delay">Popup delay time</param>
    /// <returns>True if popup successfully displayed</returns>
    public static bool DisplayPopup(string id, Action<bool> callback, float delay)
    {
        if (Instance)
            return Instance._pushPopup(id, callback, delay);

        return false;
    }

    /// <summary>
    /// Returns whether a popup can be shown, by identifier.
    /// </summary>
    /// <param name="id">Identifier.</param>
    /// <returns>True if popup can be shown, false otherwise.</returns>
    public static bool PopupState(string id) 
    {
        // Same test a push makes, without marking the page seen or showing anything.
        if ( Instance )
            return Instance._shouldShow(id);

        return false;
    }

    /// <summary>
    /// Returns whether a popup has been displayed, by identifier.
    /// </summary>
    /// <param name="id">Identifier.</param>
    public static bool PopupSeen(string id)
    {
        // Ignores the time gate, so a page that is still gated reports its stored seen flag.
        TutorialState state = Instance ? Instance._getStateIgnoreTime(id) : null;
        return state != null && state.seen;
    }

    /// <summary>
    /// Counts a popup as seen, explictly.
    /// </summary>
    /// <param name="id">The popup identifier.</param>
    public static void CountPopupAsSeen(string id)
    {
        // Also ignores the time gate, so an onlyOnce page can be suppressed before it would ever
        // appear.
        if ( Instance )
            Instance._countPopupAsSeen(id);
    }

    /// <summary>
    /// Returns true if a popup is open
    /// </summary>
    /// <returns><c>true</c>, if open, <c>false</c> otherwise.</returns>
    public static bool PopupOpen() 
    {
        if ( Instance && Instance.m_Popup )
            return Instance.m_Popup.active;

        return false;
    }

    /// <summary>
    /// Clear any outstanding popup requests
    /// </summary>
    public static void Clear()
    {
        // Only drops queued pages. They stay marked seen, and a page already showing or scheduled
        // with a delay is unaffected.
        if ( Instance )
            Instance._clear();
    }

    /// <summary>
    /// Resets seen popup state
    /// </summary>
    public static void ResetSeen()
    {
        if ( Instance )
            Instance._resetSeen();
    }
    
    /// <summary>
    /// Pre-creates the tutorial popups on scene preload.
    /// </summary>
	public void PreCreatePopup()
	{
        // Rebuilding keeps the list indices aligned with Popups, which popupID relies on.
        m_InstantiatedPopups.Clear();

        foreach(var template in Popups)
        {
            GameObject popup = Instantiate(template) as GameObject;
                
            // Instances start inactive, so the first push for each one displays at once rather
            // than queuing.
            popup.SetActiveRecursively(false);
            // Every template needs a TutorialPopup or this throws. Its close event drives the
            // queue.
            popup.GetComponent<TutorialPopup>().PopupClosed += HandlePopupClosed;
            m_InstantiatedPopups.Add(popup);
        }
	}

    public void Serialize(string rootKey)
    {
        // Keys are rootKey + "Tutorial." + id; e.g. rootKey "Slot1." and id "intro" give
        // "Slot1.Tutorial.intro". Pages with the same id share one key, so the last one written
        // wins.
        string prefix = rootKey + s_key;
        foreach (var item in Pages) {
            PlayerPrefs.SetInt(prefix + item.id, Convert.ToInt32(item.seen));
        }
    }

    public void Deserialize(string rootKey)
    {
        string prefix = rootKey + s_key;
        foreach (var item in Pages) {
            // A page with no stored key keeps its current seen value. Any non-zero stored value
            // reads as seen.
            if (PlayerPrefs.HasKey(prefix + item.id)) {
                item.seen = Convert.ToBoolean(PlayerPrefs.GetInt(prefix + item.id));
            }
        }
    }

    /// <summary>
    /// Ensures the dialogue manager is created.
    /// </summary>
    public static void EnsureCreated()
    {
        // Unity's overloaded == also treats a destroyed manager as null, which triggers
        // re-creation.
        if (s_instance == null)
        {
            GameObject go = Instantiate(Resources.Load("Misc/DialogueManager")) as GameObject;
            if (go)
            {
                s_instance = go.GetComponent<DialogueManager>();
                DontDestroyOnLoad(go);
            }
        }
    } 

    /// <summary>
    /// Handles the popup closed event by triggering the popup callback
    /// </summary>
    /// <param name="val">True for positive confirmation, false for negative.</param>
    private void HandlePopupClosed(bool val)
    {
        // Notify the game that we've seen a popup and should be serialized
        GameManager.Instance.SaveGame();

        if(m_CurrentState != null)
        {
            // The current page is cleared and the closing flag set before the callback runs. A
            // popup the callback requests then displays at once instead of queuing, and the queue
            // below waits for it.
            TutorialState state = m_CurrentState;
            m_CurrentState = null;
            m_PopupClosing = true;

            // Fire callback
            state.HandleClose(val);
        }

        // Only the queue head is shown, with no delay; a delay given when that page was pushed is
        // not kept. Nothing is shown here if the callback already displayed a page without delay.
        if(m_Queue.Count > 0 && m_CurrentState == null)
        {
            _displayPopup(m_Queue[0], 0);
            m_Queue.RemoveAt(0);
        }
    }

    /// <summary>
    /// Walks an object hierarchy, setting all audio volumes to the specified value
    /// </summary>
    /// <param name="obj">Object to set volume on, including its children.</param>
    /// <param name="val">Volume multiplier.</param>
    private static void _setAudioVolume(Transform obj, float val)
    {
        AudioSource source = obj.audio;
        if(source != null)
        {
            // Ignoring the listener volume makes the popup sounds follow only the SFX setting:
            // full volume or silent.
            source.ignoreListenerVolume = true;
            source.volume = val;
        }

        for (int i = obj.GetChildCount(), j = 0; j != i; ++j)
            _setAudioVolume(obj.GetChild(j), val);
    }

    /// <summary>
    /// Counts a popup as seen.
    /// </summary>
    /// <param name="id">The popup identifier.</param>
    private void _countPopupAsSeen(string id)
    {
        TutorialState state = _getStateIgnoreTime(id);
        if(state != null)
            state.seen = true;
    }

    /// <summary>
    /// Displays a popup.
    /// </summary>
    /// <returns><c>true</c>, if popup was successfully displayed, <c>false</c> otherwise.</returns>
    /// <param name="id">Popup identifier.</param>
    /// <param name="callback">Callback invoked when popup has been dismissed</param>
    /// <param name="delay">Popup display delay time</param>
    private bool _pushPopup(string id, Action<bool> callback, float delay)
    {
        // state is null only when _shouldShow below fails, so it is never dereferenced then.
        var state = _getState(id);
        if (_shouldShow(id))
        {
            // Callbacks attach to the shared page. If the same id is pushed twice before it
            // closes, both callbacks fire on the first close.
            if (callback != null)
                state.callback += callback;

            // m_Popup switches to this page's instance before the active check. Queuing therefore
            // happens only when that same instance is open; a page with another popupID is
            // displayed even while a different popup is showing.
            m_Popup = m_InstantiatedPopups[state.popupID];

            _setAudioVolume(m_Popup.transform, GameManager.Instance.m_userData.m_SFX ? 1 : 0);

            bool result = true;
            if (!m_Popup.active || m_PopupClosing)
                result = _displayPopup(state, delay);
            else
                m_Queue.Add(state);

            _setState(id, true);
            return result;
        }

        return false;
    }

    /// <summary>
    /// Performs the work of displaying a popup. 
    /// </summary>
    /// <returns><c>true</c>, if popup was displayed.</returns>
    /// <param name="s">State being displayed.</param>
    /// <param name="delay">Popup display delay time</param>
    private bool _displayPopup(TutorialState s, float delay)
    {
        // Any positive delay is scheduled, while zero or negative displays now. The result is
        // always true, even for a scheduled page that has not appeared yet.
        if (delay >= float.Epsilon)
            IndependantClock.DoInvoke(_doDisplayPopup, s, delay);
        else
            _doDisplayPopup(s);

        return true;
    }

    private void _doDisplayPopup(object s)
    {
        m_CurrentState = s as TutorialState;
        m_Popup = m_InstantiatedPopups[m_CurrentState.popupID];

        m_Popup.SetActiveRecursively(true);

        TutorialPopup tp = m_Popup.GetComponent<TutorialPopup>();
        if (tp)
        {
            tp.SetMessage(m_CurrentState.message, m_CurrentState.title);
            tp.SetButtonText(m_CurrentState.options.Yes, m_CurrentState.options.No);
            tp.SetIngame(m_CurrentState.ingame);
            tp.SetIcon(m_CurrentState.iconPath);

            // UI input stays off for the length of the popup's default animation clip. Without a
            // TutorialPopup the UI is left enabled.
            UIManager.instance.enabled = false;
            IndependantClock.DoInvoke(_enableInputs, tp.animation[tp.animation.clip.name].length);
        }

        // Cleared on display, so later pushes for this instance queue while it is active.
        m_PopupClosing = false;
    }

    private void _enableInputs()
    {
        UIManager.instance.enabled = true;
    }

    private void _clear()
    {
        m_Queue.Clear();
    }

    private void _resetSeen()
    {
        foreach(TutorialState state in Pages)
            state.seen = false;
    }

    private TutorialState _getState(string id)
    {
        // With duplicate ids, the first page past its gate is returned, which can differ from the
        // page _getStateIgnoreTime finds.
        foreach(TutorialState state in Pages)
            if(state.id == id && state.minDisplayTime < GameManager.Instance.RunningPlayTime)
                return state;

        return null;
    }

    //Allows a popup to count as seen, despite not having been presented to the player due to delayed popup time
    private TutorialState _getStateIgnoreTime(string id)
    {
        foreach (TutorialState state in Pages)
            if (state.id == id)
                return state;

        return null;
    }

    private string _getMessage(string id)
    {
        TutorialState state = _getState(id);
        if (state != null)
            return state.message;

        return string.Empty;
    }

    private void _setState(string id, bool state)
    {
        TutorialState tutState = _getState(id);
        if (tutState != null)
            tutState.seen = state;
    }

    private bool _shouldShow(string id)
    {
        TutorialState state = _getState(id);
        // Pages without onlyOnce show on every push; seen only blocks onlyOnce pages.
        if(state != null)
            return !state.seen || !state.onlyOnce;

        return false;
    }

    public static void DebugOnGUI(GUIStyle buttonStyle)
    {

    }
}
