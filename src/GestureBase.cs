using UnityEngine;

/// <summary>
/// Defines a predictable gesture.
/// Concrete classes need to override .GesturePredicted fallback function to implement gesture behaviour
/// </summary>
public abstract class GestureBase : MonoBehaviour {
	#region Properties
	public string PredictReference;
	public string ReleasedReference;
	
	public bool RequireUpdate { get; protected set; }
	/// <summary>
	/// Subclasses call this without a null check, so it must be set before any gesture callback
	/// runs.
	/// </summary>
	public IUserInput ResponseHandler { protected get; set; }
	public GestureInputType InputType { get; set; }

	public float MaxDuration;

	public GestureInput.GestureType OnType;
					   
	public GestureInput.ScreenPos TapArea = GestureInput.ScreenPos.eAll;
	
	public float SwipeCutoff;
	public float SwipeCutoffPad;
	
	private float m_scaledSize;
	/// size in pixels
	public float SwipeSize
	{
		// Cached cutoff (SwipeCutoffPad on a pad) times the shared globalScale: a cutoff of 40
		// gives 20 px.
		get { return m_scaledSize * GestureBase.globalScale; }
	}
	public float GestureCutoff;

	public int Priority;

	// nb: necessary for non-dynamic tracking
	public bool isEnabled;
	
	/// <summary>
	/// Static, so changing it rescales SwipeSize of every gesture at once.
	/// </summary>
	public static float globalScale = 0.5f;
				
	#endregion

	#region MonoBehaviour
	/// For any derived class. Must call base.Awake() in its Awake function
	public virtual void Awake()
	{
		// The area is taken from the screen size here and only recomputed by ToggleScreenArea.
		m_Area = GetScreenArea();
		
		SetGestureSize();
	}
	
	public abstract void GesturePredicted(FingerMovement fingerMovement);
	
	public virtual void GestureFinished(FingerMovement fingerMovement)
	{}
	
	public abstract void GestureReleased(FingerMovement fingerMovement);
	
	/// <summary>
	/// 0 means the finger does not match this gesture.
	/// </summary>
	public abstract float CalculateProbability(FingerMovement fingerMovement);

	public virtual bool Release(FingerMovement fingerMovement) { return true; }
	#endregion 	
	
	public bool HasExpired(float deltaTime)
	{
		// A MaxDuration of zero or less never expires.
		if (MaxDuration < float.Epsilon) // no need for last update
			return false;
		return deltaTime >= MaxDuration;
	}
	
	public bool CheckGestureType(GestureInput.GestureType type)
	{
		return OnType == type;
	}
	
	public bool IsEnabled
	{
		get { return isEnabled; }
		set { isEnabled = value; }
	}
	/// <summary>
	/// Edit how large or small swipes are.
	/// </summary>
	/// <param name='phoneSize'>
	/// Phone size cutoff.
	/// </param>
	/// <param name='padSize'>
	/// Pad size cutoff.
	/// </param>
	public void EditGestureSize(float phoneSize, float padSize)
	{
		SwipeCutoff = phoneSize;
		SwipeCutoffPad = padSize;
		
		// SwipeSize reads the cached value, so it must be refreshed after the cutoffs change.
		SetGestureSize();
	}
	
	public void ToggleScreenArea()
	{
		// eAll is left unchanged; only left and right swap.
		if (TapArea == GestureInput.ScreenPos.eLeft)
		{
			TapArea = GestureInput.ScreenPos.eRight;
		}
		else if (TapArea == GestureInput.ScreenPos.eRight)
		{
			TapArea = GestureInput.ScreenPos.eLeft;
		}
		
		m_Area = GetScreenArea();
	}

	public enum GestureInputType
	{
		eSwipe,
		eTap,
		eHold
	}
	
	protected bool CheckArea(Vector2 pos)
	{
		// Strict comparisons: points exactly on the area's edge fail.
		return (pos.x > m_Area.xMin && pos.x < m_Area.xMax &&
				pos.y > m_Area.yMin && pos.y < m_Area.yMax);
	}
	
	private Rect GetScreenArea()
	{
		if (TapArea == GestureInput.ScreenPos.eLeft)
		{
			// Integer division: a width of 1081 gives a left half 540 px wide.
			return new Rect(0, 0, Screen.width/2, Screen.height);
		}
		else if (TapArea == GestureInput.ScreenPos.eRight)
		{
			return new Rect(Screen.width/2, 0, Screen.width, Screen.height);
		}
		else
		{
			return new Rect(0, 0, Screen.width, Screen.height);
		}
	}
	
	private void SetGestureSize()
	{
		// A screen 1024 or more wide (a pad) takes the pad cutoff.
		m_scaledSize = Screen.width >= 1024 ? SwipeCutoffPad : SwipeCutoff;
	}
	
	private Rect m_Area;
}
