/*
 * Spawns splash effects where objects on a layer in splashTriggerMask enter this water trigger. It
 * picks a normal or big splash by vertical speed and adds a surface effect, taking them from three
 * static ParticlePools shared by all instances. Each splash is also registered with the active
 * player's Replay as a "MakeSplash" event carrying SplashData. An instance count held from Awake
 * to OnDestroy decides when the shared pools are cleared. Subscription to stage events waits in
 * Update until StageEventManager exists, and ReplayFinished deactivates this instance's current
 * effects.
 */
using UnityEngine;

public class waterSplash : MonoBehaviour 
{
	[SerializeField]
	private GameObject splashPrefab;
	[SerializeField]
	private GameObject bigSplashPrefab;
	[SerializeField]
	private GameObject waterSurfaceSplashPrefab;
  	/// <summary>
  	/// Shared by every instance and built with size 1, so each new splash from a pool restarts the
  	/// same single copy: (0+1) % 1 = 0.
  	/// </summary>
  	private static ParticlePool splashPool;
	private static ParticlePool bigSplashPool;
	private static ParticlePool surfacePool;
	private static int s_liveSplashes;
	[SerializeField]
	private LayerMask splashTriggerMask;
	private bool m_hasRegistered = false;
	
		
	private GameObject m_splash = null;
	private GameObject m_waterSplash = null;
	
	void Awake()
	{
		++s_liveSplashes;
	}
	
	void Start()
	{
		// Only the first instance to start supplies prefabs. Later instances' serialized prefabs
		// are not used while the pools exist.
		if(splashPool == null)
		{
		  splashPool = ParticlePool.AddPool(splashPrefab,1);
			bigSplashPool = ParticlePool.AddPool(bigSplashPrefab,1);
			surfacePool = ParticlePool.AddPool(waterSurfaceSplashPrefab,1);
		}
	}
	
	/// <summary>
	/// Destroying the last waterSplash clears and nulls the shared pools, and the next Start builds
	/// them again.
	/// </summary>
	void OnDestroy()
	{
		// Unsubscribes only if Update subscribed earlier.
		if (m_hasRegistered && StageEventManager.Instance != null)
		{
			StageEventManager.Instance.onStageEvent -= HandleStageEventManagerInstanceonStageEvent;
		}
		if (--s_liveSplashes > 0)
		{
			return;
		}
		if (splashPool != null)
		{
			splashPool.Clear();
			bigSplashPool.Clear();
			surfacePool.Clear();
		}
		surfacePool = null;
		splashPool = null;
		bigSplashPool = null;
	}

	/// <summary>
	/// Invoked 3 s after a splash. Clearing m_splash lets the next entry splash again; the effects
	/// themselves stay active.
	/// </summary>
	void SplashTimerOver()
	{
		m_splash = null;
		m_waterSplash = null;
	}

    private void HandleStageEventManagerInstanceonStageEvent(MonoBehaviour sender, StageEvent stageEvent)
    {
        if (stageEvent.Type == EStageEvent.ReplayFinished)
        {
            // Deactivates the effects this instance last spawned and forgets them, so a new splash
            // can start.
            if (m_splash != null)
            {
                m_splash.SetActiveRecursively(false);
                m_splash = null;
            }
            if (m_waterSplash != null)
            {
                m_waterSplash.SetActiveRecursively(false);
                m_waterSplash = null;
            }
        }
    }

	// Update is called once per frame
	void Update ()
	{
        // Polls each frame until the manager exists; m_hasRegistered limits this to one
        // subscription.
        if (StageEventManager.Instance != null && !m_hasRegistered)
        {
            m_hasRegistered = true;
            StageEventManager.Instance.onStageEvent += HandleStageEventManagerInstanceonStageEvent;
        }
	}
	

	/// <summary>
	/// Replay payload holding the splash position and which shared pool to use.
	/// </summary>
	public class SplashData : ReplaySystem.MiscEvent
	{		
		public Vector3 position;
		
		public ParticlePool splashPool;


		public override void Write( ReplaySystem.Writer stream, int version ) 
		{
			base.Write( stream, version );
			stream.Write( position );
			// Writes 1 for the normal pool, 2 for the big pool and 0 for anything else. The
			// comparison uses the current static pools.
			int splash = 0;
			if( splashPool == waterSplash.splashPool )
				splash = 1;
			else if( splashPool == waterSplash.bigSplashPool )
				splash = 2;
			stream.Write7BitEncodedInt( splash );
		}
		public override void Read( ReplaySystem.Reader stream, int version ) 
		{
			base.Read( stream, version );
			position = stream.ReadVector3();
			
			// A value of 0 leaves splashPool unset, and the pools are looked up when the event is
			// read.
			int splash = stream.Read7BitEncodedInt();
			if( splash == 1 )
				splashPool = waterSplash.splashPool ;
			if( splash == 2 )
				splashPool = waterSplash.bigSplashPool ;
		}
	};

	void OnTriggerEnter (Collider other) 
    {
        if (Replay.Playing)
        {
            return;
        }
        // The entering object's layer as a bit, so layer 8 gives 256, to AND with
        // splashTriggerMask.
        int layerMask = 1 << other.gameObject.layer;

		// Splashes only when this instance has no splash from the last 3 s, the layer is in the
		// mask and an active player exists.
		if (m_splash == null && (layerMask & splashTriggerMask.value) > 0 && RagdollBlend.activePlayer != null)
        {
            // Restarts the 3-second window on each new splash.
            CancelInvoke("SplashTimerOver");
            Invoke("SplashTimerOver", 3);

            Vector3 vel = Vector3.zero;
            float bigThreshold = 1;
            // A ragdoll uses the player's BigSplashSpeed and ragdoll velocity. Another rigidbody
            // uses its own velocity with a threshold of 1. Anything else keeps zero velocity and
            // gets a normal splash.
            int rdMask = 1 << LayerMask.NameToLayer("PlayerRagdoll");
            if ((layerMask & rdMask) > 0)
            {
                PlayerAttributes attributes = RagdollBlend.activePlayer.GetComponentInChildren<PlayerAttributes>();
                bigThreshold = attributes.BigSplashSpeed;
                vel = RagdollBlend.activePlayer.GetPhysicsVel();
            }
            else if (other.rigidbody)
            {
                vel = other.rigidbody.velocity;
            }

			SplashData  sd = new SplashData();
	    	// With threshold 1, a vertical speed of -2.5 gives |-2.5| >= 1, so the big splash is
	    	// chosen; -0.4 picks the normal one.
	    	sd.splashPool = Mathf.Abs(vel.y) < bigThreshold ? splashPool : bigSplashPool;

	    	if(other.rigidbody)
				sd.position = other.rigidbody.worldCenterOfMass;
			else
				sd.position = other.transform.position;

            // Hack, always hit at the same place.
            sd.position.y = 0.41f;

			
			if ( RagdollBlend.activePlayer )
			{
				Replay rp = RagdollBlend.activePlayer.GetComponent<Replay>() ;
				// Registered under the method name MakeSplash together with the same SplashData
				// that is used to spawn the effect right after.
				rp.RegisterEvent( gameObject, "MakeSplash", sd );
			}
			
			MakeSplash( sd );

    	}
    }

	private void MakeSplash( SplashData sd )
	{
		// The pool returns null for a destroyed slot. m_splash then stays null and the next entry
		// can splash at once.
		m_splash = sd.splashPool.Create(sd.position, Quaternion.identity);
		m_waterSplash = surfacePool.Create(sd.position, Quaternion.identity);
	}
}
