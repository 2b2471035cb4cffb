/*
 * Manages a character's head: it swaps the face mesh of a SkinnedMeshRenderer to match a mood, and
 * parents hair and hat objects to a head bone found by name. Hair and hat take turns on screen, so
 * showing a hat hides the hair and taking it away shows the hair again. A mood can be set
 * permanently or for a number of seconds, and an Invoke of ResetMood then brings back the last
 * permanent mood. The head renderer can also be filled in from outside, as CopyRig does when it
 * copies a head mesh.
 */
using UnityEngine;

/// <summary>
/// Pairs one mood with the face mesh to show for it; FindSkinMood returns the mesh of the first
/// entry whose mood matches.
/// </summary>
[System.Serializable]
public class CharacterMoodSkin {
	public ECharacterMood m_mood;
	public Mesh m_facePrefab;
}

public class CharacterMoodData : MonoBehaviour {
	[SerializeField]
	internal SkinnedMeshRenderer m_headRenderer;
	[SerializeField]
	CharacterMoodSkin[] m_skins;
	public ECharacterMood m_testMood;
	
	ECharacterMood m_currentMood;
	/// <summary>
	/// The mood last set with a zero time; ResetMood returns to it when a timed mood runs out.
	/// </summary>
	ECharacterMood m_basicMood;
	/// <summary>
	/// True while a ResetMood call is pending from Invoke, so that a later SetMood can cancel it.
	/// </summary>
	bool m_timedChange = false;

    Material m_overrideHairMaterial;
    /// <summary>
    /// The setter refreshes the hair only when the value changes; setting null makes the hair fall
    /// back to its prefab's material.
    /// </summary>
    public Material OverrideHairMaterial { get { return m_overrideHairMaterial; } set {
        if (value != m_overrideHairMaterial) {
            m_overrideHairMaterial = value;
            UpdateHairOverrideMaterial();
        }
    } }
		
	[SerializeField]
	public GameObject m_defaultHairPrefab;
	
	Transform m_hatAttachment;
    public GameObject m_currentHat { get; private set; }
    public float m_hatScale = 1.0f;
	GameObject m_currentHair;
	GameObject m_currentHairPrefab;
	/// <summary>
	/// Assigning new hair reapplies the override material at once, so m_currentHairPrefab must
	/// already hold the prefab the hair came from.
	/// </summary>
	public GameObject CurrentHair { get { return m_currentHair; } private set {
        if (value != m_currentHair) {
            m_currentHair = value;
            UpdateHairOverrideMaterial();
        }
    } }
	public Transform HatAttachment { get {return m_hatAttachment; } }
	
	/// <summary>
	/// The default hair starts hidden when a visible hat was set before Start.
	/// </summary>
	void Start() {
		CreateHair(m_currentHat == null || m_currentHat.active == false);
	}
	
	public void CreateHair(GameObject prefab) {
		
		// The head bone is looked up on first use, by name, anywhere under this object.
		if (m_hatAttachment == null) {
			m_hatAttachment = CopyRig.FindBoneInChildren(transform, "be_head01");
		}
		
		if (CurrentHair) {
			Destroy(CurrentHair);
			CurrentHair = null;
		}

        if (prefab == null) {
            return;
        }

			// This is set before CurrentHair because that setter reads it for the fallback
			// material.
			m_currentHairPrefab = prefab;
			CurrentHair = Instantiate(prefab) as GameObject;
			CurrentHair.transform.parent = m_hatAttachment;
			CurrentHair.transform.localPosition = Vector3.zero;
			CurrentHair.transform.localScale = Vector3.one;
			CurrentHair.transform.localRotation = Quaternion.identity;
            CurrentHair.layer = gameObject.layer;
			CurrentHair.SetActiveRecursively(true);
	}
	
	/// <summary>
	/// Unlike the prefab overload, this copies the override material to every child renderer and
	/// can leave the hair hidden; it returns null when no default hair prefab is set.
	/// </summary>
	public GameObject CreateHair(bool show) {
		
		if (m_hatAttachment == null) {
			m_hatAttachment = CopyRig.FindBoneInChildren(transform, "be_head01");
		}
		
		if (CurrentHair) {
			Destroy(CurrentHair);
			CurrentHair = null;
		}

        if (m_defaultHairPrefab) {
			m_currentHairPrefab = m_defaultHairPrefab;
			CurrentHair = Instantiate(m_defaultHairPrefab) as GameObject;
			CurrentHair.transform.parent = m_hatAttachment;
			CurrentHair.transform.localPosition = Vector3.zero;
			CurrentHair.transform.localScale = Vector3.one;
			CurrentHair.transform.localRotation = Quaternion.identity;
            CurrentHair.layer = gameObject.layer;
            if (OverrideHairMaterial != null) {
                foreach (Renderer r in CurrentHair.GetComponentsInChildren<Renderer>()) {
                    r.sharedMaterial = OverrideHairMaterial;
                }
            }
			CurrentHair.SetActiveRecursively(show);
		}
		return CurrentHair;
	}
	
	/// <summary>
	/// Renderer.material gives this hair renderer its own material instance, so the texture doesn't
	/// reach other objects sharing the material.
	/// </summary>
	public void UpdateHairMaterial(Texture tex) {
		if (CurrentHair != null) {
			CurrentHair.renderer.material.mainTexture = tex;
		}
	}
	
	/// <summary>
	/// Takes an existing hat object rather than a prefab: the previous hat is hidden and detached
	/// but not destroyed, and the hair is shown only when hat is null.
	/// </summary>
	public void SetCharacterSelectHat(GameObject hat, bool useOverrideMat = true) {
		if (m_hatAttachment == null) {
			m_hatAttachment = CopyRig.FindBoneInChildren(transform, "be_head01");
		}
		if (CurrentHair) {
			CurrentHair.SetActiveRecursively(hat == null);
		}
				
		if (m_currentHat) {
			m_currentHat.SetActiveRecursively(false);
			m_currentHat.transform.parent = null;
			m_currentHat = null;
		}
		if (hat) {
			hat.SetActiveRecursively(true);
			m_currentHat = hat;
			m_currentHat.transform.parent = m_hatAttachment;
			m_currentHat.transform.localPosition = Vector3.zero;
			m_currentHat.transform.localScale = Vector3.one * m_hatScale;
			m_currentHat.transform.localRotation = Quaternion.identity;
            m_currentHat.layer = gameObject.layer;
		}
	}

    #region Hats
    /// <summary>
    /// Destroys any previous hat and instantiates the new one under the head bone, leaving the hair
    /// hidden. With a null prefab the default hair prefab is placed as the hat at unit scale, yet
    /// null is returned. ingame goes to the hat's Powerup component if it has one.
    /// </summary>
    public GameObject CreateHat (GameObject prefab, bool ingame = true) {
	      if (CurrentHair) {
		    CurrentHair.SetActiveRecursively(false);
	      }
	
	      if (m_hatAttachment == null) {
		    m_hatAttachment = CopyRig.FindBoneInChildren(transform, "be_head01");
	      }

	      if (m_currentHat) {
		    Destroy(m_currentHat);
		    m_currentHat = null;
	      }

	      if (prefab == null) {
		    if (m_defaultHairPrefab != null) {
			    CreateHat(m_defaultHairPrefab, ingame);
		    }
		    return null;
	      }
			
	      m_currentHat = Instantiate(prefab) as GameObject;
	      m_currentHat.transform.parent = m_hatAttachment;
	      m_currentHat.transform.localPosition = Vector3.zero;
        if (prefab == m_defaultHairPrefab) { // This is a total hack - no scale!
            m_currentHat.transform.localScale = Vector3.one;
        } else {
            m_currentHat.transform.localScale = Vector3.one * m_hatScale;
        }
	     m_currentHat.transform.localRotation = Quaternion.identity;
        m_currentHat.layer = gameObject.layer;

        Powerup pcp = m_currentHat.GetComponent<Powerup>();
        if (pcp) {
            pcp.Setup(ingame);
        }

        return m_currentHat;
    }
    #endregion

    public ECharacterMood GetMood() {
		return m_currentMood;
	}
	
	public void ResetMood() {
		m_timedChange = false;
		SetMood(m_basicMood, 0);
	}
	
	/// <summary>
	/// Leaves the current face mesh in place when no skin matches the mood or no head renderer is
	/// set.
	/// </summary>
	public void ApplyMood() {
		Mesh sharedMesh = FindSkinMood(m_currentMood);
	    if (sharedMesh && m_headRenderer) {
    	    m_headRenderer.sharedMesh = sharedMesh;
    	}
	}
	
	public void RemoveHead() {
		if (m_headRenderer) {
			m_headRenderer.gameObject.SetActiveRecursively(false);
		}
	}
	
	/// <summary>
	/// Acts only when a hat exists and its active state differs, and then sets the hair to the
	/// opposite state.
	/// </summary>
	public void SetShowHat(bool show) {
		if (m_currentHat && show != m_currentHat.active) {
			m_currentHat.SetActiveRecursively(show);
			if (CurrentHair) {
				CurrentHair.SetActiveRecursively(!show);
			}
		}
	}

	/// <summary>
	/// A mood is applied when it differs from the current one, or when it is timed and differs from
	/// the basic mood, which restarts the timer. Example: with basic and current both Happy,
	/// SetMood(Sad, 2) shows Sad and ResetMood restores Happy after 2 seconds, while SetMood(Happy,
	/// 2) changes nothing and starts no timer. Only a zero time makes the mood the new basic one; a
	/// negative time applies it untimed without making it basic.
	/// </summary>
	public void SetMood(ECharacterMood mood, float time = 0) {
		// Any pending reset is cancelled first, so only the latest timed mood runs out.
		if (m_timedChange) {
			m_timedChange = false;
			CancelInvoke("ResetMood");
		}
		if (mood != m_currentMood || (time > 0 && mood != m_basicMood)) {
			m_testMood = m_currentMood = mood;
			ApplyMood();
			if (time > 0) {
				m_timedChange = true;
				Invoke("ResetMood", time);
			}
		}
		if (time == 0) {
			m_basicMood = mood;
		}
	}
	
	Mesh FindSkinMood(ECharacterMood mood) {
		foreach (CharacterMoodSkin skin in m_skins) {
			if (skin.m_mood == mood) {
				return skin.m_facePrefab;
			}
		}
		return null;
	}

    /// <summary>
    /// Only the hair's root renderer is changed here, not its children.
    /// </summary>
    private void UpdateHairOverrideMaterial() {
        if (CurrentHair != null) {
            // Without an override material, the hair falls back to the material of the prefab it
            // was made from.
            CurrentHair.renderer.sharedMaterial = OverrideHairMaterial != null ? OverrideHairMaterial : m_currentHairPrefab.renderer.sharedMaterial;
        }
    }
}
