/*
 * Assembles a character rig at runtime. It clones a skeleton under this object, then copies each
 * skinned mesh child of an FBX object here and rebinds that copy's bones, by name, to the cloned
 * bones. Materials and local bounds are then taken from the source meshes. A copied mesh whose
 * name ends in "_head" goes to this object's CharacterMoodData so its mood face applies. SwitchFbx
 * discards the copies and repeats the process with another FBX, and FindBoneInChildren is the name
 * lookup used throughout, CharacterMoodData included.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CopyRig : MonoBehaviour {
	public GameObject FromFBX;							// We're going to copy this SkinnedMesh
	public GameObject Skeleton;							// we're going to clone this skeleton to support copied mesh.
	public bool noPhysics;							// for small objects we don't need to clone a physics enabled skeleton

	/// <summary>
	/// Holds the mesh copies made here, which SwitchFbx destroys before copying a new FBX.
	/// </summary>
	List<GameObject> m_skinnedMeshes = new List<GameObject>();
	GameObject m_currentFBX;									// The FBX whose meshes are currently copied.

	void Awake() {
		if (Skeleton) {
			// Looked up before the skeleton is cloned, then moved onto the joints01/bn_spA01 bone
			// of the copy below.
			FootStepController footStep = GetComponentInChildren<FootStepController>();
			// noPhysics copies only the bone hierarchy as empty GameObjects; otherwise a full
			// instance of the skeleton, with its components, is made at this object's pose.
			if (noPhysics) {
				CloneSkelSimple(Skeleton.transform, this.transform);
			} else {
				GameObject newSkeleton = Instantiate(Skeleton, transform.position, transform.rotation) as GameObject;
				// The clone's children are moved under this object, the first one each time since each
				// move takes it out of the clone, and the emptied clone root is then destroyed.
				while (newSkeleton.transform.childCount > 0) {
					newSkeleton.transform.GetChild(0).parent = this.transform;
				}
				Destroy(newSkeleton);
			}
            if (footStep) {
                Transform boneTransform = transform.FindChild("joints01/bn_spA01");
                if (boneTransform) {
                    footStep.transform.parent = boneTransform;
                    footStep.transform.localPosition = Vector3.zero;
                }
            }
		}
		

		if (FromFBX) {
			foreach (Transform child in FromFBX.transform) {
				SkinnedMeshRenderer r = child.GetComponent<SkinnedMeshRenderer> ();
				if (r) {
					// Instantiate appends to the clone's name, so the source name is restored for
					// the lookups by name in UpdateMaterials.
					GameObject latestMesh = Instantiate(r.gameObject) as GameObject;
					latestMesh.name = r.name;
					latestMesh.transform.parent = transform;
					latestMesh.transform.localScale = r.transform.localScale;
					latestMesh.transform.localRotation = r.transform.localRotation;
					latestMesh.transform.localPosition = r.transform.localPosition;
					// Only the first head mesh fills an empty head renderer, and ApplyMood then
					// puts the current mood's face on it.
					if (r.name.EndsWith("_head")) {
						CharacterMoodData moode = GetComponent<CharacterMoodData>();
						if (moode && !moode.m_headRenderer) {
							moode.m_headRenderer = latestMesh.GetComponent<SkinnedMeshRenderer>();
							moode.ApplyMood();
						}
					}
					UpdateBounds(r, latestMesh.GetComponent<SkinnedMeshRenderer>());
					m_skinnedMeshes.Add(latestMesh);
				}
			}
		}
		UpdateMaterials(FromFBX);
	}
	

	void CloneSkelSimple(Transform skel, Transform newParent) {
		// This object keeps its own pose; only the cloned bones take the skeleton's.
		if (newParent != transform) {
			newParent.localScale = skel.localScale;
			newParent.localRotation = skel.localRotation;
			newParent.localPosition = skel.localPosition;
		}
		// Each bone becomes an empty GameObject of the same name for FindBoneInChildren to bind
		// to; the skeleton root itself isn't copied, so its children hang directly under this
		// object.
		foreach (Transform bone in skel) {
			GameObject gameObj = new GameObject (bone.name);
			gameObj.transform.parent = newParent;
			CloneSkelSimple(bone, gameObj.transform);
		}
	}


	/// <summary>
	/// The copy starts bound to the source rig's bones. Each slot is replaced by the bone under
	/// this object that has the same name as the source bone at that index, which keeps the order
	/// the mesh weights refer to.
	/// </summary>
	public void UpdateBounds(SkinnedMeshRenderer basis, SkinnedMeshRenderer newMesh) {
		Transform[] bones = new Transform[newMesh.bones.Length];
		for (int i = 0; i < bones.Length; i++) {
			bones[i] = FindBoneInChildren(transform, basis.bones[i].name);
		}
		newMesh.updateWhenOffscreen = true;
		newMesh.localBounds = basis.localBounds;
		newMesh.bones = bones;
	}

	/// <summary>
	/// A null fbx means the FBX currently copied, or FromFBX if there is none; each source mesh is
	/// matched to its copy here by name. EnvData.SetCharacterColour runs even without an FBX.
	/// </summary>
	public void UpdateMaterials(GameObject fbx) {
		if (!fbx) {
			fbx = m_currentFBX != null ? m_currentFBX : FromFBX;
		}
		if (fbx) {
			foreach (Transform child in fbx.transform) {
				SkinnedMeshRenderer r = child.GetComponent<SkinnedMeshRenderer> ();
				if (r) {
					Transform t = transform.Find (r.name);
					SkinnedMeshRenderer myR = t.GetComponent<SkinnedMeshRenderer> ();
					myR.sharedMaterial = r.sharedMaterial;
					myR.localBounds = r.localBounds;
				}
			}
		}
		EnvData.SetCharacterColour(this);
	}

	public void SwitchFbx(GameObject newFbx) {
		// Switching to the FBX already copied is skipped, while null means FromFBX and always
		// rebuilds.
		if (newFbx != null && m_currentFBX == newFbx) { // Don't switch without reason, or non-null
			return;
		}
		if (newFbx == null) {
			newFbx = FromFBX;
		}
		m_currentFBX = newFbx;
		CharacterMoodData mood = GetComponent<CharacterMoodData>();
		foreach (GameObject go in m_skinnedMeshes) {
			// The head going with the old meshes, the new FBX's head takes its place below.
			if (mood && mood.m_headRenderer && mood.m_headRenderer.gameObject == go) {
				mood.m_headRenderer = null;
			}
            // Destroy only takes effect at the end of the frame, so the old copy is detached now
            // to keep transform.Find in UpdateMaterials from returning it instead of the
            // same-named new copy.
            go.transform.parent = null;
			Destroy(go);
		}
		m_skinnedMeshes.Clear();
		foreach (Transform child in newFbx.transform) {
			SkinnedMeshRenderer r = child.GetComponent<SkinnedMeshRenderer> ();
			if (r) {
				GameObject latestMesh = Instantiate(r.gameObject) as GameObject;
				latestMesh.name = r.name;
				latestMesh.transform.parent = transform;
				latestMesh.transform.localScale = r.transform.localScale;
				latestMesh.transform.localRotation = r.transform.localRotation;
				latestMesh.transform.localPosition = r.transform.localPosition;
				if (r.name.EndsWith("_head")) {
					CharacterMoodData moode = GetComponent<CharacterMoodData>();
					if (moode && !moode.m_headRenderer) {
						moode.m_headRenderer = latestMesh.GetComponent<SkinnedMeshRenderer>();
						moode.ApplyMood();
					}
				}
				UpdateBounds(r, latestMesh.GetComponent<SkinnedMeshRenderer>());
				m_skinnedMeshes.Add(latestMesh);
			}
		}
		UpdateMaterials(newFbx);
	}

	/// <summary>
	/// Checks all direct children before descending, then searches each child's subtree in order,
	/// so a match one level down beats a deeper one. search itself is never compared, and null
	/// comes back when no match exists.
	/// </summary>
	public static Transform FindBoneInChildren(Transform search, string n) {
		foreach (Transform child in search) {
			if (child.name == n) {
				return child;
			}
		}
		foreach (Transform child in search) {
			Transform r = FindBoneInChildren(child, n);
			if (r) {
				return r;
			}
		}
		return null;
	}
}
