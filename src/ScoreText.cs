/*
 * Places floating score text on screen and drifts it each frame. On start it picks a screen point:
 * a random offset around m_StartPos, or, in world-position mode, a slot from a grid shared by
 * every instance. In world mode that point is projected onto the start line's depth so the text
 * follows it. It renders through the first orthographic camera found and keeps an optional flavour
 * text object at a fixed offset. Update moves the point along m_FloatDirection and reapplies it.
 * OnStop returns the grid slot to the shared pool.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScoreText : TextTimer
{
    /// <summary>
    /// m_StartPos and the ranges are screen-relative and are made absolute by
    /// ScreenUtils.ScreenRelativeToAbsolute. m_FlavourOffset's x and y are fractions of screen
    /// width and height.
    /// </summary>
    [SerializeField] private Vector2     m_StartPos;
    [SerializeField] private Vector3     m_FloatDirection;
    [SerializeField] private Range       HorizontalSpace;
    [SerializeField] private Range       VerticalSpace;
    [SerializeField] private Vector2     GridSize;
    [SerializeField] private Vector3     m_FlavourOffset;
    [SerializeField] private bool        m_GridOffset;
    [SerializeField] private bool        m_useWorldPos=false;

    public  GameObject dummyHackDBatch;

    private Vector3         m_ScreenPos;
    private Vector3         m_WorldPos;
    private Vector3         m_RunFlavourOffset;
    private Camera          m_RenderCamera;

    //NOTE this component has a reference to another game object and sets that
    //to have the right properties.

    private GameObject m_flavourText;
    public GameObject FlavourText
    {
        get
        {
            return m_flavourText;
        }
        // Assigning requires the object to have a TextTimer and copies this object's lifetime to
        // it; SetLifetime keeps the two in step afterwards.
        set
        {
            m_flavourText = value;
            TextTimer tt = m_flavourText.GetComponent<TextTimer> ();
            tt.SetLifetime (LifeTime);
        }
    }

    public override void SetLifetime (float t)
    {
        base.SetLifetime (t);
        if (m_flavourText)
        {
            TextTimer tt = m_flavourText.GetComponent<TextTimer> ();
            tt.SetLifetime (t);
        }
    }

    public override void OnStart()
    {
        //Layout the position of the text.  The states and stuff where too annoying for this
        //this way it's all in the component, which made more sense.

        base.OnStart();
        
        m_ScreenPos = PickPosition();

        if(m_useWorldPos)
        {
            float zPos = StageStateMachine.Instance.CourseDescriptor.StartRacePosition.position.z;
            Ray r = Camera.main.ScreenPointToRay(m_ScreenPos);
            // Intersects the ray with the plane z = zPos. For example, with origin z = -10 and
            // direction z = 0.5, zPos 0 gives a distance of 20. m_ScreenPos then becomes a zero
            // offset added to the world point's projection each frame.
            m_WorldPos = r.origin + r.direction * ((zPos - r.origin.z) / r.direction.z);
            m_ScreenPos = Vector3.zero;
        }

        // An offset of (0.1, 0.05) on a 1000×800 screen gives (100, 40) pixels.
        m_RunFlavourOffset = new Vector3(m_FlavourOffset.x*Screen.width, m_FlavourOffset.y*Screen.height, m_FlavourOffset.z);

        // Keeps the text field's render camera when no orthographic camera exists.
        m_RenderCamera = m_TextField.renderCamera;
        foreach(Camera c in Camera.allCameras)
        {
            if(c.orthographic)
            {
                m_RenderCamera = c;
                break;
            }
        }

        ApplyPosition();

        if (m_flavourText)
        {
            m_flavourText.GetComponent<TextTimer> ().OnStart ();
        }
    }

    public override void OnStop()
    {
        // Slot release and the base stop run only while the game object is active.
        if(gameObject.active)
        {
            ClearPosition();
            if (m_flavourText)
            {
                m_flavourText.GetComponent<TextTimer> ().OnStop ();
            }
            base.OnStop();
        }
    }

    private void ApplyPosition()
    {
        
        Vector3 pos = m_useWorldPos ? (Camera.main.WorldToScreenPoint(m_WorldPos) + m_ScreenPos) : m_ScreenPos;
        Vector3 worldpos = m_RenderCamera.ScreenToWorldPoint(pos);
        // Depth is set 20 units short of the render camera's far plane, and the flavour text uses
        // the same depth.
        worldpos.z = m_RenderCamera.transform.position.z + m_RenderCamera.farClipPlane - 20f;
        transform.position = worldpos;
        if (dummyHackDBatch != null) {
            dummyHackDBatch.transform.position = worldpos;
        }

        if (m_flavourText)
        {
            Vector3 ftWorld = m_RenderCamera.ScreenToWorldPoint (pos + m_RunFlavourOffset);
            ftWorld.z = worldpos.z;
            m_flavourText.transform.position = ftWorld;
        }
    }

    private void Update()
    {
        if (m_RenderCamera == null) { return; }
        
        // In world mode this drifts the offset from the tracked point, not an absolute position.
        m_ScreenPos += m_FloatDirection * Time.deltaTime;
        ApplyPosition();
    }

    private Vector3 PickPosition()
    {
        if (m_useWorldPos)
        {
            GenGrid();
        }
        // Picks a random position unless world mode is on and open grid slots remain.
        if (m_OpenSlots == null || m_OpenSlots.Count == 0 || !m_useWorldPos)
        {
            Vector2 pos = new Vector2(m_StartPos.x + HorizontalSpace.RandomValue, m_StartPos.y + VerticalSpace.RandomValue);
            return ScreenUtils.ScreenRelativeToAbsolute(pos);
        }

        m_Slot = m_OpenSlots[0];
        if (m_useWorldPos)
        {
            // Takes the first open slot with x of at least 0.5, otherwise the first slot. The list
            // starts sorted by distance from m_StartPos, but returned slots are appended to its
            // end.
            for (int i = 0; i < m_OpenSlots.Count; i++)
            {
                if (m_OpenSlots[i].Position.x >= 0.5f)
                {
                    m_Slot = m_OpenSlots[i];
                    break;
                }
            }
        }
        m_OpenSlots.Remove(m_Slot);

        return ScreenUtils.ScreenRelativeToAbsolute(m_Slot.Position);
    }

    private void ClearPosition()
    {
        if (m_Slot != null)
        {
            m_OpenSlots.Add(m_Slot);
            m_Slot = null;
            // Once every slot is open again, the list is rebuilt from m_Slots, which restores the
            // sorted order.
            if (m_OpenSlots.Count == m_Slots.Count)
            {
                m_OpenSlots.Clear();
                foreach (var slot in m_Slots)
                {
                    m_OpenSlots.Add(slot);
                }
            }
        }
    }

    /// <summary>
    /// Slots sort by distance from the shared static Center, which GenGrid sets to m_StartPos.
    /// </summary>
    private class GridSlot : System.IComparable
    {
        public Vector2 Position;
        public static Vector2 Center;
        public int CompareTo(object obj)
        {
            if (obj is GridSlot)
            {
                GridSlot that = obj as GridSlot;
                Vector2 a = Position - Center;
                Vector2 b = that.Position - Center;

                float am = a.magnitude;
                float bm = b.magnitude;
                return am.CompareTo(bm);
            }
            return -1;
        }
    }

    /// <summary>
    /// These lists are static, so all instances share one grid, built by the first GenGrid call.
    /// </summary>
    static List<GridSlot> m_Slots;
    static List<GridSlot> m_OpenSlots;
    GridSlot m_Slot;

    void GenGrid()
    {
        if (m_OpenSlots == null)
        {
            float hMin = m_StartPos.x + HorizontalSpace.Min;
            float vMin = m_StartPos.y + VerticalSpace.Min;
            float hMax = m_StartPos.x + HorizontalSpace.Max;
            float vMax = m_StartPos.y + VerticalSpace.Max;
            float hrange = hMax - hMin;
            float vrange = vMax - vMin;
            // Dividing by count minus one puts the first and last columns on min and max. A range
            // of 0.4 with 5 columns gives a step of 0.1.
            float hStep = hrange/(GridSize.x-1);
            float vStep = vrange/(GridSize.y-1);
            m_Slots = new List<GridSlot>();
            m_OpenSlots = new List<GridSlot>();
            GridSlot.Center = m_StartPos;
            for (int v = 0; v < GridSize.y; v++)
            {
                float GridX = GridSize.x;
                float startX = hMin;
                // With m_GridOffset set, rows where Number.IsEven(v + 1) holds get one fewer slot
                // and are shifted by half a step.
                bool uneven = (m_GridOffset && Number.IsEven(v+1));
                //uneven means one less item
                //uneven means shift it by half a gap
                if (uneven)
                {
                    GridX--;
                    startX += hStep * 0.5f;
                }

                for (int h = 0; h < GridX; h++)
                {
                    GridSlot slot = new GridSlot();
                    slot.Position = new Vector2(startX + hStep * h, vMin + vStep * v);
                    m_Slots.Add(slot);
                }
            }
            // Sorts by distance from the centre before filling the open list, so nearer slots come
            // first.
            m_Slots.Sort();
            foreach (var slot in m_Slots)
            {
                m_OpenSlots.Add(slot);
            }
        }
    }
}
