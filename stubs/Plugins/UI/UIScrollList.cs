// Stand-in for the UI kit's scroll list (UIScrollList): items become children of a mover object,
// are laid out one after another along the orientation, and scrolling (at once or eased over
// time) really moves the mover; no clipping or drawing. A finger drag is given by name (Drag, the
// host's `scroll` command): it brings an item to the middle when the list takes input.
using System.Collections.Generic;
using UnityEngine;

public class UIScrollList : MonoBehaviour
{
    public enum ORIENTATION
    {
        HORIZONTAL,
        VERTICAL
    }

    public ORIENTATION orientation = ORIENTATION.HORIZONTAL;
    public Vector2 viewableArea;
    public float itemSpacing;
    [SerializeField] bool m_controlIsEnabled = true;

    readonly List<GameObject> m_items = new List<GameObject>();
    Transform m_mover;
    float m_extent;
    float m_scrollPos;
    float m_scrollFrom, m_scrollTo, m_scrollTime, m_scrollElapsed;
    EZAnimation.EASING_TYPE m_easing;
    bool m_scrolling;

    public bool controlIsEnabled
    {
        get { return m_controlIsEnabled; }
        set { m_controlIsEnabled = value; }
    }

    void Awake()
    {
        // A copied list brings its laid-out items along under its mover.
        foreach (Transform item in Mover)
        {
            m_items.Add(item.gameObject);
        }
    }

    Transform Mover
    {
        get
        {
            if (m_mover == null)
            {
                m_mover = transform.Find("Mover");
            }
            if (m_mover == null)
            {
                m_mover = new GameObject("Mover").transform;
                m_mover.SetParentKeepLocal(transform);
                m_mover.gameObject.layer = gameObject.layer;
            }
            return m_mover;
        }
    }

    public int Count
    {
        get
        {
            m_items.RemoveAll(i => i == null);
            return m_items.Count;
        }
    }

    /// Length of all items and the spacing between them along the orientation.
    public float ContentExtents
    {
        get { return m_extent; }
    }

    public float ScrollPosition
    {
        get { return m_scrollPos; }
        set { ScrollListTo(value); }
    }

    public GameObject GetItem(int index)
    {
        return index >= 0 && index < Count ? m_items[index] : null;
    }

    public void AddItem(GameObject item)
    {
        item.transform.SetParentKeepLocal(Mover);
        m_items.Add(item);
        PositionItems();
    }

    public void ClearList(bool destroy)
    {
        foreach (GameObject item in m_items)
        {
            if (item == null)
            {
                continue;
            }
            if (destroy)
            {
                Destroy(item);
            }
            else
            {
                item.transform.parent = null;
            }
        }
        m_items.Clear();
        m_scrolling = false;
        m_scrollPos = 0f;
        PositionItems();
    }

    /// Lays the items out in the mover from the start edge of the viewable area (left, or top
    /// when vertical), centred across, keeping their depth; then re-applies the scroll position.
    public void PositionItems()
    {
        m_items.RemoveAll(i => i == null);
        bool vertical = orientation == ORIENTATION.VERTICAL;
        float cursor = 0f;
        for (int i = 0; i < m_items.Count; i++)
        {
            Transform t = m_items[i].transform;
            float size = Size(m_items[i]);
            float centre = cursor + size / 2f;
            Vector3 p = t.localPosition;
            t.localPosition = vertical
                ? new Vector3(0f, viewableArea.y / 2f - centre, p.z)
                : new Vector3(centre - viewableArea.x / 2f, 0f, p.z);
            cursor += size + (i + 1 < m_items.Count ? itemSpacing : 0f);
        }
        m_extent = cursor;
        ApplyScroll();
    }

    public void ScrollListTo(float pos)
    {
        m_scrolling = false;
        m_scrollPos = Mathf.Clamp01(pos);
        ApplyScroll();
    }

    public void ScrollToItem(int index, float scrollTime)
    {
        ScrollToItem(index, scrollTime, EZAnimation.EASING_TYPE.CubicOut);
    }

    /// Scrolls so that the item sits in the middle of the viewable area, as far as the content
    /// allows (the position is clamped to 0..1).
    public void ScrollToItem(int index, float scrollTime, EZAnimation.EASING_TYPE easing)
    {
        PositionItems();
        if (index < 0 || index >= m_items.Count)
        {
            return;
        }
        float range = ScrollRange();
        Vector3 p = m_items[index].transform.localPosition;
        float offset = orientation == ORIENTATION.VERTICAL ? -p.y : p.x;
        float target = range > 0f ? Mathf.Clamp01(offset / range) : 0f;
        if (scrollTime <= 0f)
        {
            ScrollListTo(target);
            return;
        }
        m_scrollFrom = m_scrollPos;
        m_scrollTo = target;
        m_scrollTime = scrollTime;
        m_scrollElapsed = 0f;
        m_easing = easing;
        m_scrolling = true;
    }

    public void ScrollToItem(GameObject item, float scrollTime)
    {
        ScrollToItem(m_items.IndexOf(item), scrollTime);
    }

    /// A drag on the active list of that name that leaves item index (spacers count) in the middle
    /// of the view; false when there is no such list or it takes no input now.
    public static bool Drag(string name, int index)
    {
        foreach (UIScrollList list in FindObjectsOfType(typeof(UIScrollList)))
        {
            if (list.name == name && list.gameObject.active)
            {
                if (!list.m_controlIsEnabled || !UIManager.instance.enabled || UIManager.instance.blockInput)
                {
                    return false;
                }
                list.ScrollToItem(index, 0.3f);
                return true;
            }
        }
        return false;
    }

    void Update()
    {
        if (!m_scrolling)
        {
            return;
        }
        m_scrollElapsed += Time.unscaledDeltaTime;
        float t = Mathf.Clamp01(m_scrollElapsed / m_scrollTime);
        m_scrollPos = m_scrollFrom + (m_scrollTo - m_scrollFrom) * EZAnimation.Ease(m_easing, t);
        m_scrolling = t < 1f;
        ApplyScroll();
    }

    float ScrollRange()
    {
        float view = orientation == ORIENTATION.VERTICAL ? viewableArea.y : viewableArea.x;
        return Mathf.Max(0f, m_extent - view);
    }

    void ApplyScroll()
    {
        float offset = m_scrollPos * ScrollRange();
        Vector3 p = Mover.localPosition;
        Mover.localPosition = orientation == ORIENTATION.VERTICAL
            ? new Vector3(0f, offset, p.z)
            : new Vector3(-offset, 0f, p.z);
    }

    /// An item's length along the orientation: its own sprite's size, else the largest sprite
    /// or label below it, times its scale.
    float Size(GameObject item)
    {
        bool vertical = orientation == ORIENTATION.VERTICAL;
        float scale = vertical ? item.transform.localScale.y : item.transform.localScale.x;
        SpriteRoot own = item.GetComponent<SpriteRoot>();
        if (own != null)
        {
            return (vertical ? own.height : own.width) * scale;
        }
        float size = 0f;
        foreach (SpriteRoot s in item.GetComponentsInChildren<SpriteRoot>(true))
        {
            size = Mathf.Max(size, vertical ? s.height : s.width);
        }
        foreach (SpriteText s in item.GetComponentsInChildren<SpriteText>(true))
        {
            size = Mathf.Max(size, vertical ? s.TotalHeight : s.TotalWidth);
        }
        return size * scale;
    }
}
