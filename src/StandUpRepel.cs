/*
 * Keeps a list of repel zones sorted by x, and moves a given x out of any zone it falls in. Each
 * instance adds itself on Start and removes itself when destroyed.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

// Designed to make standing or landing in narrow areas easier
public class StandUpRepel : MonoBehaviour
{
    private static List<StandUpRepel> all = new List<StandUpRepel>();
    public float radius = 0.0f;

    /// <summary>
    /// Each zone covers from sx - radius - minRadiusL to sx + radius + minRadiusR, and x is pushed
    /// to the nearer side of the zone's centre. With sx 10, radius 1 and both margins 0.5, x 10.2
    /// becomes 11.5 and x 9 becomes 8.5. The list is sorted, so a zone starting right of x means no
    /// later zone can hold it.
    /// </summary>
    public static float Repel(float x, float minRadiusL, float minRadiusR)
    {
        for(int i = 0; i < all.Count; i++)
        {
	        StandUpRepel sr = all[i];
			float sx = sr.transform.position.x;

			if(x < sx - sr.radius - minRadiusL)
				break;

			if(x > sx + sr.radius + minRadiusR)
				continue;

			if(x < sx)
				return sx - sr.radius - minRadiusL;
			else
				return sx + sr.radius + minRadiusR;
		}

        return x;        
    }

    void Start()
    {        
        all.Add(this);
        // The sort uses positions at Start time, so a repeller that moves later leaves the order
        // stale.
        all.Sort((a,b) => { return a.transform.position.x.CompareTo(b.transform.position.x); });

		if(all.Count == 4)
		{
			foreach(StandUpRepel sr in all)
				Debug.Log(sr.transform.position.x);
		}
    }

    void OnDestroy()
    {
        all.Remove(this);
    }
}
