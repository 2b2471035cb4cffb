/*
 * Runs delayed callbacks and advances tracked Animation components on real time
 * (Time.realtimeSinceStartup), independent of Time.timeScale. The static methods forward to a
 * lazily created singleton, which also instantiates a helper GameObject from Resources. Each
 * Update call measures the real time since the previous call and counts down the pending invokes
 * by it. While Paused is set, it also advances the tracked animations by the same amount.
 */
using UnityEngine;
using System.Collections.Generic;

public class IndependantClock
{
	//--------------------
	// Public Interface
	//--------------------
	
	public static void DoInvoke(System.Action callback, float time)
	{
		if(Instance != null)
		{
			Instance._doInvoke(callback, time);
		}
	}

	public static void DoInvoke(System.Action<object> callback, object p, float time)
	{
		if(Instance != null)
		{
			Instance._doInvoke(callback, p, time);
		}
	}

	public static void Pause()
	{
		if(Instance != null)
		{
			Instance._pause();
		}
	}

	public static void Start()
	{
		if(Instance != null)
		{
			Instance._start();
		}
	}

	/// <summary>
	/// GetComponentsInChildren also returns go's own Animation, so go itself is tracked too.
	/// </summary>
	public static void TrackAnimationRecursively(GameObject go)
	{
		foreach(Animation anim in go.GetComponentsInChildren<Animation>())
		{
			IndependantClock.TrackAnimation(anim);
		}
	}

	public static void TrackAnimation(GameObject go)
	{
		if(go.animation)
		{
			IndependantClock.TrackAnimation(go.animation);
		}
	}

	public static void TrackAnimation(Animation anim)
	{
		if(Instance != null)
		{
			Instance._trackAnimation(anim);
		}
	}

	public static void Update()
	{
		if(Instance != null)
		{
			Instance._update();
		}
	}
	
	//--------------------
	// Public Properties
	//--------------------

	public static IndependantClock Instance
	{
		// When the updater object is missing, it is instantiated again and m_PrevTime is reset, so
		// the next delta does not span the gap.
		get
		{
			if(s_instance == null)
			{
				s_instance = new IndependantClock();
			}
			
			if(s_instance != null && s_instance.m_Updater == null)
			{
				Object resource = Resources.Load("Misc/ClockUpdater");
				s_instance.m_Updater = Object.Instantiate(resource) as GameObject;
				s_instance.m_PrevTime = Time.realtimeSinceStartup;
			}
			
			return s_instance;
		}
	}
	
	public bool Paused{ get; private set; }

	//--------------------
	// Private
	//--------------------
	
	private List<ManualInvoke> m_Invokes = new List<ManualInvoke>();
	private List<Animation> m_Animations = new List<Animation>();
	private float m_PrevTime;
	private GameObject m_Updater;
	private static IndependantClock s_instance;

	/// <summary>
	/// The base isZombie returns true, so an entry of the plain base type would be dropped at the
	/// next sweep.
	/// </summary>
	private class ManualInvoke
	{
		public float time;
		
		public virtual void Tick(float dt)
		{
			
		}
		
		public virtual bool isZombie()
		{
			return true;
		}
	}
	
	private class ManualInvoke0 : ManualInvoke
	{
		public event System.Action callback;
		
		public ManualInvoke0(System.Action cb, float t)
		{
			this.callback = cb;
			this.time = t;
		}

		public override void Tick (float dt)
		{
			base.Tick (dt);
			
			// For example, with a time of 0.5 and real deltas of 0.2, time becomes -0.1 on the
			// third tick. The callback fires then, and isZombie reports the entry as done.
			time -= dt;
			if(time <= 0.0f)
			{
				callback();
			}
		}
		
		public override bool isZombie ()
		{
			return callback == null || time <= 0.0f;
		}
	}
	
	private class ManualInvoke1: ManualInvoke
	{
		public event System.Action<object> callback;
		public object param;
		
		public ManualInvoke1(System.Action<object> cb, object p, float t)
		{
			this.callback = cb;
			this.time = t;
			this.param = p;
		}

		public override void Tick (float dt)
		{
			base.Tick (dt);
			
			time -= dt;
			if(time <= 0.0f)
			{
				callback(param);
			}
		}
		
		public override bool isZombie ()
		{
			return callback == null || time <= 0.0f;
		}
	}
	
	private static bool _invokeZombie(ManualInvoke i)
	{
		return i.isZombie();
	}
	
	private void _doInvoke(System.Action callback, float time)
	{
		m_Invokes.Add (new ManualInvoke0(callback, time));
	}

	private void _doInvoke(System.Action<object> callback, object p, float time)
	{
		m_Invokes.Add (new ManualInvoke1(callback, p, time));
	}

	private void _updateInvokes(float dt)
	{
		// The Count is re-read on each pass, so an invoke added from inside a callback is ticked
		// in the same frame.
		for(int i=0; i<m_Invokes.Count; i++)
		{
			if(m_Invokes[i] != null)
			{
				m_Invokes[i].Tick (dt);
			}
		}
		
		// Zombies are removed after the loop, so indices do not shift during ticking.
		m_Invokes.RemoveAll(_invokeZombie);
	}
	
	private static bool _animationZombie(Animation a)
	{
		return a == null;
	}
	
	private void _trackAnimation(Animation anim)
	{
		m_Animations.Add (anim);
	}
	
	private void _updateAnimations(float dt)
	{
		// Destroyed Unity objects compare equal to null, so they are pruned before they are
		// touched.
		m_Animations.RemoveAll(_animationZombie);
		
		foreach(Animation a in m_Animations)
		{
			if(a.isPlaying)
			{
				// Only the state of the default clip is advanced, scaled by that state's speed.
				a[a.clip.name].time += dt * a[a.clip.name].speed;
			}
		}
	}

	private void _pause()
	{
		Paused = true;
	}
	
	private void _start()
	{
		Paused = false;
	}
	
	private void _update()
	{
		float dt = Time.realtimeSinceStartup - m_PrevTime;
		m_PrevTime = Time.realtimeSinceStartup;
		
		_updateInvokes(dt);
		
		// Invokes always advance, but tracked animations advance only while Paused is set.
		if(Paused)
		{
			_updateAnimations(dt);
		}
	}
}
