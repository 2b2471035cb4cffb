/*
 * Fades and scales chosen child objects of a scroll-list item by how near the item is to the
 * centre of the list's viewable area, and moves it along z by the same factor. Start walks up the
 * parents to find the UIScrollList and stores each child's starting colour and scale. LateUpdate
 * then works out a factor each frame, 1 at the centre and 0 at the edge, applies it through
 * GetVal, and calls a registered listener once when the factor passes the listener's cutoff.
 */
using UnityEngine;

public class FancyScrollElement : MonoBehaviour 
{
    public interface IListener
    {
        void Callback( FancyScrollElement elem );

        float Cutoff();
    }

    [System.Serializable]
    public class child
    {
        public enum Mode
        {
            None = 0,
            Linear,
            Quadratic,
            SharpQuadratic
        }

        /// <summary>
        /// Needs a renderer when Alpha is used and a transform when Scale is used.
        /// </summary>
        public GameObject       Child; // actually, can be anything
        public Color            OrigColour { get; set; }
        public Mode             Alpha;
        public Vector3          OrigScale { get; set; }
        public Mode             Scale;

        /// <summary>
        /// Min and Max the curve value is mapped into before multiplying the original alpha or
        /// scale.
        /// </summary>
        public Range            AlphaRange; 
        public Range            ScaleRange;
    }

    [SerializeField] private float                  m_zOffset = 0;
    [SerializeField] private child[]				m_Children;

    [SerializeField] private AudioClip				m_SelectSound;
    [SerializeField] private float					m_volumeScale = 1.0f;
	
    private UIScrollList                            m_ScrollList;
    private Color                                   m_Colour;
    private IListener                               m_Listener;
    public string                                   m_Reference;

    /// <summary>
    /// Ensures the listener fires once per pass over the cutoff; reset when the factor drops below
    /// it again.
    /// </summary>
    private bool                                    m_HasNotified = false;


    private void Start()
    {
        Transform parent = transform;

        // Stops at the first ancestor with a UIScrollList or at the root; with no list found
        // LateUpdate does nothing.
        while( m_ScrollList == null ) // find the scroll list
        {
            parent = parent.parent;
            m_ScrollList = parent.GetComponent<UIScrollList>();

            if( m_ScrollList == null && parent.parent == null ) break;
        }

        for( int i = 0; i < m_Children.Length; i++ )
        {
            child c = m_Children[i];

            if( c.Alpha != child.Mode.None )
            {
                c.OrigColour = c.Child.renderer.material.color;
            }

            if( c.Scale != child.Mode.None )
            {
                Vector3 orig = c.Child.transform.localScale;
                c.OrigScale = new Vector3( orig.x, orig.y, orig.z );
            }
        }
    }


    private void LateUpdate()
    {
        if( m_ScrollList != null )
        {
            float val = 1.0f;
            Vector2 bounds = m_ScrollList.viewableArea;

            // Item position relative to the list, taken as its own local position plus its
            // parent's.
            Vector3 pos = transform.localPosition + transform.parent.localPosition;

            if( m_ScrollList.orientation == UIScrollList.ORIENTATION.VERTICAL ) // scrolling along y axis
            {
                float hheight = bounds.y / 2.0f;
                // E.g. a viewable height of 200 and y of 50 give (100 - 50) / 100 = 0.5; items
                // outside the area give negative values.
                float mag = hheight - Mathf.Abs( pos.y );

                val = mag / hheight;
            }
            else // scrolling along x axis
            {
                float hwidth = bounds.x / 2.0f;
                float mag = hwidth - Mathf.Abs( pos.x );

                val = mag / hwidth;
            }

            for( int i = 0; i < m_Children.Length; i++ )
            {
                child c = m_Children[i];

                if( c.Alpha != child.Mode.None )
                {
                    c.Child.renderer.material.color = new Color( c.OrigColour.r, c.OrigColour.g, c.OrigColour.b, GetVal( c.Alpha, val, c.OrigColour.a, c.AlphaRange ) );
                }

                if( c.Scale != child.Mode.None )
                {
                    c.Child.transform.localScale = new Vector3( GetVal( c.Scale, val, c.OrigScale.x, c.ScaleRange ), GetVal( c.Scale, val, c.OrigScale.y, c.ScaleRange ), GetVal( c.Scale, val, c.OrigScale.z, c.ScaleRange ) );
                }
            }

            if( m_Listener != null )
            {
                // A factor exactly equal to the cutoff neither fires nor re-arms.
                if( !m_HasNotified && val > m_Listener.Cutoff() )
                {
                    m_Listener.Callback( this );

                    m_HasNotified = true;

					// The sound plays only if this object has an AudioSource and a clip is set.
					if( audio && m_SelectSound != null ) {
						audio.PlayOneShot( m_SelectSound, m_volumeScale );
					}
                }
                else if( m_HasNotified && val < m_Listener.Cutoff() )
                {
                    m_HasNotified = false;
                }
            }

            // Items near the centre move by up to m_zOffset along z, and those at the edge sit at
            // 0.
            transform.localPosition = new Vector3( transform.localPosition.x, transform.localPosition.y, val * m_zOffset );
        }
    }

    
	public void RegisterListener( IListener listener, string reference )
    {
        m_Listener = listener;
        m_Reference = reference;
    }


    /// <summary>
    /// Shapes mul by the mode, clamps to 0..1, maps into range and scales val; e.g. SharpQuadratic
    /// with mul 0.9 gives 0.62, range 0.5 to 1 gives 0.81, times an original scale of 2 gives 1.62.
    /// </summary>
    private float GetVal( child.Mode mode, float mul, float val, Range range )
    {
        float ret = 1.0f;

        switch( mode )
        {
            case child.Mode.Linear:
            {
                ret = mul;
                break;
            }

            case child.Mode.Quadratic:
            {
                ret = mul * mul;
                break;
            }

            case child.Mode.SharpQuadratic:
            {
                // Falls to 0 or below, and so clamps to range.Min, once mul is under about 0.71.
                ret = 2 * mul * mul - 1;
                break;
            }

            case child.Mode.None:
            default:
            {
                ret = 1.0f;
                break;
            }
        }

        ret = range.Min + Mathf.Clamp( ret, 0.0f, 1.0f ) * ( range.Max - range.Min );

        return val * ret;
    }
}
