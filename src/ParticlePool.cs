/*
 * Keeps, per prefab name, a fixed-size ring of pre-instantiated inactive copies and hands them out
 * in turn instead of instantiating during play. AddPool is the entry point: it pre-renders the
 * prefab's materials through PreRenderer, then returns the pool already stored under that name or
 * builds a new one. Every copy is parented under one shared "PooledParticles" object. Create
 * repositions and restarts the next copy, and Clear deactivates and re-parents them all.
 */
using UnityEngine;
using System.Collections.Generic;

public class ParticlePool
{
	private GameObject[] m_pool;
	private int m_lastID;
	private static GameObject s_parent;

    private ParticlePool(GameObject prefab, int size)
    {
        m_pool = new GameObject[size];
        Init(prefab);
    }
	
	/// <summary>
	/// Really bad but for the first attempt it will do! :)
	/// </summary>
	private static Dictionary<string, ParticlePool> s_pools = new Dictionary<string, ParticlePool>();
	public static ParticlePool AddPool(GameObject prefab, int size)
	{
        if (prefab == null)
        {
			return (null);
        }
		PreRenderer.Instance.PreRender(prefab);
		if (s_pools.ContainsKey(prefab.name))
		{
			ParticlePool t_pool = s_pools[prefab.name];
			t_pool.Init(prefab);
		    return t_pool;
		}

		ParticlePool newPool = new ParticlePool(prefab, size);
		s_pools[prefab.name] = newPool;
		return newPool;
	}
	
	/// <summary>
	/// Fills only null slots, so it both populates a new array and replaces copies destroyed since;
	/// Unity's == treats a destroyed object as null.
	/// </summary>
	private void Init(GameObject prefab)
	{
		if (s_parent == null)
		{
			s_parent = new GameObject("PooledParticles");
		}
		for (int i = 0; i < m_pool.Length; ++i)
		{
			if (m_pool[i] == null)
			{
				m_pool[i] = (GameObject)GameObject.Instantiate(prefab);
				m_pool[i].transform.parent = s_parent.transform;
				m_pool[i].SetActiveRecursively(false);
			}
		}
	}
	
	public GameObject Create(Vector3 pos, Quaternion rot)
	{
		if(m_pool == null)
		{
			return null;
		}
		
		// Advances before reading. With size 3 starting at m_lastID 0, calls hand out slots 1, 2,
		// 0, 1 and so on; with size 1 it is always slot 0.
		m_lastID = (m_lastID+1)%m_pool.Length;
		GameObject go = m_pool[m_lastID];
		
		if (!go)
		{
			// Means we have created more objects than m_pool.Length (probably).
			return go;
		}
		
		go.transform.position = pos;
		go.transform.rotation = rot;
		// Stops and clears a reused system so it starts empty; playOnAwake set to true lets the
		// activation below start it again.
		ParticleSystem t_ps = go.GetComponent<ParticleSystem>(); 
		if (t_ps != null)
		{
			t_ps.time = 0;
			t_ps.playOnAwake = true;
			t_ps.Stop();
			t_ps.Clear();
		}
		ParticleEmitter t_pe = go.GetComponent<ParticleEmitter>(); 
		if (t_pe != null)
		{
			t_pe.ClearParticles();
			t_pe.Emit();
		}
		
		// Activation comes last so the copy appears already moved and reset.
		go.SetActiveRecursively(true);
		SplashSound splashSound = go.GetComponent<SplashSound>();
		if(splashSound)
		{
			splashSound.Play();
		}
		return go;
	}
	
	public void Clear()
	{
		if (m_pool != null)
		{
			foreach (GameObject go in m_pool)
			{
				if (go != null)
				{
					go.SetActiveRecursively(false);
					if (s_parent != null)
					{
						go.transform.parent = s_parent.transform;
					}
				}
			}			
		}
	}
}
