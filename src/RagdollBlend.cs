/*
 * Turns one animated character into a blended ragdoll by building two copies of its skeleton: one
 * that plays the animations and one that carries the rigidbodies, joints and colliders.
 * FinishSetup pairs the two copies bone by bone into the bones array, and it must run before the
 * other members, because that array and the type lookups are assigned there. Each FixedUpdate and
 * LateUpdate then hands per-bone offsets and velocities to every BoneBlendData. Ragdoll and
 * BlendRagdoll change how strongly physics follows the animation. LimbCollided filters limb
 * contacts, plays sounds and effects, records ball bounces and reports strong hits to the
 * PlayerController on the same object.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class RagdollBlend : MonoBehaviour {
    /// <summary>
    /// Replay payload for one impact, registered together with the name "CreateImpactEffects" so
    /// the overload taking ImpactData can recreate the same effect from the stored contact.
    /// </summary>
    private class ImpactData : ReplaySystem.MiscEvent
    {
        public Vector3 point;
        public Vector3 normal;
        public Vector3 relativeVelocity;
    }

    /// <summary>
    /// Both clones are root objects built by CloneSkeleton in FinishSetup; neither is parented to
    /// this object.
    /// </summary>
    public GameObject animClone;
    public GameObject physicsClone;

    /// <summary>
    /// One entry per transform from bn_spA01 downward, in depth-first order, so index 0 is the root
    /// spine bone that serves as the body centre and camera anchor. FinishSetup sets it to an empty
    /// array when the component is disabled.
    /// </summary>
    internal BoneBlendData[] bones;
    /// <summary>
    /// Indexed by (int)LimbColliderType. The first bone of each type in bones order goes here, and
    /// a later bone of the same type goes into m_boneByType2, so paired limbs can be reached with
    /// id 0 and id 1.
    /// </summary>
    private BoneBlendData[] m_boneByType;
    private BoneBlendData[] m_boneByType2;

    /// <summary>
    /// True while the body is fully physical; only Ragdoll changes it.
    /// </summary>
    public bool mRagdoll = false;
    /// <summary>
    /// Contact counters compared in SetGhost: ghost mode can only be switched off when both are
    /// equal, meaning every current contact is a platform contact.
    /// </summary>
    internal int m_numCollisionContacts = 0;
    internal int m_numPlatformCollisionContacts = 0;

    /// <summary>
    /// Set in Awake to the most recently awakened instance; replay events for impacts and the
    /// hideAnimatedCharacter renderer switch go through it, even when it differs from this
    /// instance.
    /// </summary>
    public static RagdollBlend activePlayer = null;

    /// <summary>
    /// Set by the F1 spin test in UpdateDebugKeys.
    /// </summary>
    private bool mTestMode // signals whether to start spinning in test-mode
    {
        get;
        set;
    }

    /// <summary>
    /// Limb type that the test mode is meant to examine.
    /// </summary>
    public LimbColliderType mTestLimb = LimbColliderType.LCCalf;

    // Used to see physics capsules
    PlatformCharacter platformer;
    /// <summary>
    /// Resolved from the "Platform" layer name in Awake and compared against contact layers in
    /// LimbCollided.
    /// </summary>
    int platformLayer;
    public Material capsuleMaterial;
    public Mesh capsuleMesh;
    public Mesh sphereMesh;
    public Mesh boxMesh;

    /// <summary>
    /// The underscore copies take the public flags' values in FinishSetup; the public flags are the
    /// ones the debug keys toggle.
    /// </summary>
    bool _isAnimObjectVisible = false;
    bool _isMainLocatorVisible = false;
    bool _isPhysicsColliderVisible
    {
        get;
        set;
    }

    public bool isAnimObjectVisible = false;
    public bool isPhysicsColliderVisible = false;
    public bool isMainLocatorVisible = false;
    
    // Impact sounds
    public RandomSound HeavyImpactSound;
    /// <summary>
    /// Compared against the magnitude of the relative velocity of an impact: above
    /// HeavyImpactMinSpeed plays the heavy sound, above MediumImpactMinSpeed the medium one, and
    /// anything slower the light one.
    /// </summary>
    public float HeavyImpactMinSpeed;
    public RandomSound MediumImpactSound;
    public float MediumImpactMinSpeed;
    public RandomSound LightImpactSound;

    // Bounce Info
    BounceInfo m_bounceInfo = new BounceInfo();

    // Impact VFX
    ParticlePool m_heavyImpactPool = null;
    /// <summary>
    /// Pools created in FinishSetup from the two serialized effect prefabs.
    /// </summary>
    ParticlePool m_impactPool = null;
    /// <summary>
    /// Object hit by the most recent strong limb impact.
    /// </summary>
    public GameObject m_lastImpactObject = null;
    [SerializeField] GameObject m_heavyImpactVFX = null;
    [SerializeField] GameObject m_impactVFX = null;

    public Transform debugFootNode = null;

    // Wrecking Ball tracking
    private bool m_isBeingSacked = false;

    /// <summary>
    /// When set, FinishSetup hides this object's skinned meshes and shows the mesh renderers under
    /// activePlayer instead.
    /// </summary>
    public static bool hideAnimatedCharacter = false;

    //Self Collision
    private bool m_isGhost = false;

    // Sound management
    private float m_PreviousCollisionTime;

    /// <summary>
    /// Limit for CheckRagdollStopped's sum of linear speeds plus angular speeds divided by 90.
    /// </summary>
    public float ragdollEndThreshold = 10f;
    /// <summary>
    /// Countdown in seconds started by IgnoreAnimationVelocity; while it is above zero, LateUpdate
    /// passes false as the last argument of each bone's LateUpdate.
    /// </summary>
    private float m_IgnoreAnimationVelocity = 0;

    // Light hit filtering
    public float m_lightHitWorldSpeed;
    public float m_lightHitRelSpeed;
    /// <summary>
    /// Rigidbodies whose last contact was too slow to count. Continuing (non-new) collisions with
    /// these bodies are tested again, so a slow contact that later speeds up can still register.
    /// </summary>
    private List<Rigidbody> m_lightHits = new List<Rigidbody>();

    public BoneBlendData[] GetBones () {
        return bones;
    }

    /// <summary>
    /// Destroys every T on go and on all its descendants; with destoryCurrent false, the components
    /// on go itself are kept. Unity's Destroy is deferred until the end of the frame, so the
    /// components still exist for the rest of the current frame.
    /// </summary>
    private static void DestroyAll<T>(GameObject go, bool destoryCurrent = true) where T : Component {
        T[] components = go.GetComponentsInChildren<T>();
        for (int i = 0; i < components.Length; i++) {
            if (!destoryCurrent) {
                if (components[i].gameObject == go) {
                    continue;
                }                                   
            }
            UnityEngine.Object.Destroy(components[i]);                
        }
    }

    /// <summary>
    /// Pre-order depth-first walk: a node comes before its children, and children come in sibling
    /// order. Copies instantiated from the same hierarchy therefore produce lists that line up
    /// index by index, which FinishSetup relies on. A null root adds nothing.
    /// </summary>
    private static void GetSkel(Transform root, List<Transform> outList) {
        if (root != null) {
            outList.Add(root);
            foreach (Transform t in root) {
                GetSkel(t, outList);
            }
        }
    }

    private static List<Transform> GetSkel(Transform root) {
        List<Transform> outList = new List<Transform>();
        GetSkel(root, outList);
        return outList;
    }

    /// <summary>
    /// Tries a direct child (or path) first, then recurses into each child in order; returns the
    /// first match found, or null.
    /// </summary>
    private static Transform FindDescendant(Transform t, string name) {
        Transform child = t.Find(name);
        if (child) {
            return child;
        } else {
            foreach (Transform grandChild in t) {
                child = FindDescendant(grandChild, name);
                if (child) {
                    return child;
                }
            }
        
            return null;
        }
    }

    /// <summary>
    /// Removes joints, rigidbodies and colliders from g and every descendant, so the hierarchy
    /// takes no part in the physics simulation.
    /// </summary>
    private static void DestroyPhysicsComponents(GameObject g)
    {
        RagdollBlend.DestroyAll<Joint>(g);
        RagdollBlend.DestroyAll<Rigidbody>(g);
        RagdollBlend.DestroyAll<Collider>(g);
    }

    /// <summary>
    /// Physics layer collision settings are global, so this changes collisions between
    /// PlayerRagdoll and the Default, DynamicObject and Obstacles layers for every object in them,
    /// not just this character.
    /// </summary>
    public static void SetGhostIgnoreLayerCollision(bool _ignore)
	{
		int playerLayer = LayerMask.NameToLayer("PlayerRagdoll");
        Physics.IgnoreLayerCollision(playerLayer, LayerMask.NameToLayer("Default"), _ignore);
        Physics.IgnoreLayerCollision(playerLayer, LayerMask.NameToLayer("DynamicObject"), _ignore);
        Physics.IgnoreLayerCollision(playerLayer, LayerMask.NameToLayer("Obstacles"), _ignore);
    }

    /// <summary>
    /// Creates a new root at this object's position, rotation and scale, then places a copy of
    /// skelRoot under it with skelRoot's own world pose. With addAnims, the copy also gets every
    /// clip from the first Animation found under this object, with the same wrap modes, and loses
    /// all physics components.
    /// </summary>
    private GameObject CloneSkeleton(GameObject skelRoot, bool addAnims, bool addSkinnedMesh) {

        GameObject root;

        if (addAnims) {
            root = new GameObject(name + " (Anim)");
            root.AddComponent<AnimationCloneFootstepWrapper>();
        } else {
            root = new GameObject(name + " (Physics)");
        }

        root.transform.localScale = transform.localScale;
        root.transform.position = transform.position;
        root.transform.rotation = transform.rotation;

        // Instantiate copies the whole hierarchy with its components, so the physics copy keeps
        // the original's rigidbodies, joints and colliders.
        GameObject o = UnityEngine.Object.Instantiate (skelRoot) as GameObject;
        o.name = skelRoot.name;
        o.transform.parent = root.transform;

        // Set after parenting so the copy matches the source in world space whatever the new
        // root's transform is.
        o.transform.localScale = skelRoot.transform.localScale;
        o.transform.position = skelRoot.transform.position;
        o.transform.rotation = skelRoot.transform.rotation;

        if (addAnims) {
            root.AddComponent<Animation>();
            // AlwaysAnimate keeps the clone animating even while its renderers are hidden, which
            // FinishSetup does unless isAnimObjectVisible is set.
            root.animation.cullingType = AnimationCullingType.AlwaysAnimate;
            Animation activestates = GetComponentInChildren<Animation>();
            foreach (AnimationState state in activestates) {
                if (root.animation.GetClip(state.name)) {
                    Debug.LogWarning("Duplicate animation " + state.name + " on object " + name);
                }
                root.animation.AddClip(state.clip, state.name);
                root.animation[state.name].wrapMode = state.wrapMode;
            }
            // make sure it doesn't have any physics components
            DestroyPhysicsComponents(o);
        }     

        return root;
    }

    /// <summary>
    /// Runs before FinishSetup, so platformLayer and activePlayer are already set when setup
    /// begins.
    /// </summary>
    public void Awake() {
        platformLayer = LayerMask.NameToLayer("Platform");

        activePlayer = this;
    }

    /// <summary>
    /// Ghost mode changes global layer collisions and this object's shaders, so destroying the
    /// object while it is a ghost restores both.
    /// </summary>
    private void OnDestroy()
	{
		if (m_isGhost)
		{
			m_isGhost = false;
			SetGhostIgnoreLayerCollision(false);
			SetGhostShaders(false);
		}
	}

    /// <summary>
    /// A disabled component gets an empty bones array, and the members that check for an empty
    /// array then return early. Otherwise it clones the skeleton twice, strips physics and
    /// animation from the original, pairs the bones, adds debug meshes, sets up drives, builds the
    /// type lookups, hooks the character controller and registers with the replay. The order
    /// matters: Setup needs every entry in bones, and the lookups need each bone's limb type.
    /// </summary>
    public void FinishSetup() {
        if (!enabled) {
            bones = new BoneBlendData[0];
            return;
        }

        m_heavyImpactPool = ParticlePool.AddPool(m_heavyImpactVFX, 2);
        m_impactPool = ParticlePool.AddPool(m_impactVFX, 2);
        Animation anim = GetComponentInChildren<Animation>();
        // The skeleton root must be a direct child named "joints01" of the object that holds the
        // Animation; FindChild returns null otherwise, and the next line needs a result.
        GameObject o = anim.transform.FindChild("joints01").gameObject;

        animClone = CloneSkeleton(o, true, true);
        physicsClone = CloneSkeleton(o, false, false);

        // The original keeps its transforms as the third set of bones.
        DestroyPhysicsComponents(o);
        Destroy(anim);

        Destroy(gameObject.GetComponentInChildren<FootStepController>());
        Destroy(physicsClone.gameObject.GetComponentInChildren<FootStepController>().gameObject);
        Destroy(animClone.gameObject.GetComponentInChildren<AudioSource>());


        _isAnimObjectVisible = isAnimObjectVisible;
        //toggle visibility for all Skinned mesh renderers on this object
        Renderer[] rends = animClone.GetComponentsInChildren<Renderer>();
        foreach (Renderer rend in rends) {
            rend.enabled = _isAnimObjectVisible;
        }

        string startBone = "joints01/bn_spA01";

        List<Transform> animTransforms = GetSkel(animClone.transform.Find(startBone));
        List<Transform> physTransforms = GetSkel(physicsClone.transform.Find(startBone));
        // The Animation destroyed two statements up is still found here, because Unity defers
        // Destroy to the end of the frame.
        List<Transform> initialTransforms = GetSkel(GetComponentInChildren<Animation>().transform.Find(startBone));
        // Tags the root bone of the physics skeleton, the first entry of the depth-first list.
        physTransforms[0].gameObject.tag = "Player";


        // create bones containing
        // - Direct reference to anim bones
        // - Direct reference to physics bones

        bones = new BoneBlendData[animTransforms.Count];
        // All three lists are indexed the same, so entry i joins the matching animated, physical
        // and original transforms.
        for (int i = 0; i < bones.Length; ++i) {
            bones [i] = new BoneBlendData (this, i, animTransforms[i], physTransforms[i], initialTransforms[i]);
        }

        // double loop because of references ^_^
        foreach (BoneBlendData bone in bones) {
            bone.Setup (this, bones);
        }

        _isPhysicsColliderVisible = isPhysicsColliderVisible;
        AddCapsules(isPhysicsColliderVisible);

        // Indexing an Animation by a missing clip name gives null, so "StandReady" is played only
        // when it exists.
        if (animClone.animation["StandReady"] != null) {
            animClone.animation.Play("StandReady");
        }

        foreach (BoneBlendData bone in bones) {
            bone.SetupDrive ();
        }

        // The arrays are sized to the number of enum values and indexed by the cast value, so this
        // relies on LimbColliderType values running from zero without gaps.
        m_boneByType = new BoneBlendData[Enum.GetValues(typeof(LimbColliderType)).Length];
        m_boneByType2 = new BoneBlendData[m_boneByType.Length];

        // Example: with two LCCalf bones, the first one in bones order fills m_boneByType and the
        // second fills m_boneByType2; a third would overwrite the second. Bones of type
        // LCNotSpecified are not stored.
        foreach (BoneBlendData bone in bones) {
            if (bone.mLCType != LimbColliderType.LCNotSpecified) {
                if (m_boneByType[(int)bone.mLCType] == null) {
                    m_boneByType[(int)bone.mLCType] = bone;
                }
                else {
                    m_boneByType2[(int)bone.mLCType] = bone;
                }
            }
        }
        
        // PlatformCharacter must be on this same object; the toe and its parent come from the
        // animated clone, not from the original.
        platformer = GetComponent <PlatformCharacter> ();
        platformer.coreControlPoint.renderer.enabled = isMainLocatorVisible;
        platformer.toeTransform = animClone.transform.Find("joints01/footoffset");
        platformer.toeTransformParent = animClone.transform;
        
        // moche
        animClone.transform.position += Vector3.left*2;
        Replay r = GetComponent <Replay> ();
        if (r) {
            AddtoReplay(r);
        }

        //deactivate skinned mesh renderers on this Animated component if Flag is set
        if(hideAnimatedCharacter){
            foreach (SkinnedMeshRenderer smr in GetComponentsInChildren<SkinnedMeshRenderer>()){
                smr.enabled = false;
            }
            //activate all Mesh renderers on the physics character
            foreach(MeshRenderer mr in activePlayer.GetComponentsInChildren<MeshRenderer>()){
                if(mr.name != "CoreControlPoint")
                    mr.enabled = true;
            }
        }
    }

    /// <summary>
    /// Any id other than 0 reads the second lookup. Returns null before FinishSetup has built the
    /// arrays, and for types with no bone in that slot.
    /// </summary>
    internal BoneBlendData GetBoneFromLCType (LimbColliderType type, int id = 0) {
        if (m_boneByType == null) {
            return null;
        }

        return (id==0) ? m_boneByType[(int)type] : m_boneByType2[(int)type];
    }

    // call after cloning skeleton
    public void AddCapsules(bool visibleCapsules) {
        foreach (BoneBlendData bone in bones) {
            if (bone.physicsBody == null) {
                continue;
            }

            // if we already have this capsule, move on (avoids a lot of checks for re-init later)
            if (bone.physicsBody.transform.Find("RenderCapsule")) {
                continue;
            }

            CapsuleCollider capsuleCollider = bone.physicsBody.GetComponent<CapsuleCollider>();
            SphereCollider sphereCollider = bone.physicsBody.GetComponent<SphereCollider>();
            BoxCollider boxCollider = bone.physicsBody.GetComponent<BoxCollider>();
            if (capsuleCollider || sphereCollider || boxCollider) {
                GameObject cap = new GameObject();
                cap.name = "RenderCapsule";
                cap.transform.parent = bone.physicsBody.transform;
                if (capsuleCollider) {
                    cap.transform.localPosition = capsuleCollider.center;
                    // Turns 90 degrees about z, so the mesh's y axis lies along the bone's local x
                    // axis. Example: a capsule with radius 0.1 and height 0.6 gives a scale of
                    // (0.2, 0.3, 0.2).
                    cap.transform.localEulerAngles = new Vector3(0,0,90);
                    cap.transform.localScale = new Vector3(capsuleCollider.radius*2, capsuleCollider.height/2, capsuleCollider.radius*2);

                    MeshFilter cmf = cap.AddComponent<MeshFilter>();
                    cmf.mesh = capsuleMesh;
                } else if (sphereCollider) {
                    cap.transform.localPosition = sphereCollider.center;
                    cap.transform.localScale = new Vector3(sphereCollider.radius*2, sphereCollider.radius*2, sphereCollider.radius*2);
                    cap.transform.localEulerAngles = Vector3.zero;

                    MeshFilter cmf = cap.AddComponent<MeshFilter>();
                    cmf.mesh = sphereMesh;
                } else if (boxCollider) {
                    cap.transform.localPosition = boxCollider.center;
                    cap.transform.localScale = boxCollider.size;
                    cap.transform.localEulerAngles = Vector3.zero;

                    MeshFilter cmf = cap.AddComponent<MeshFilter>();
                    cmf.mesh = boxMesh;
                }

                MeshRenderer ren = cap.AddComponent<MeshRenderer>();
                ren.material = capsuleMaterial;
                cap.renderer.enabled = visibleCapsules;

            }
        }
    }

    // Ragdoll controls
    public void Ragdoll(bool r, float blendSpeed = 1f) {
        if (bones.Length == 0){
            return;
        }

        if (r == mRagdoll) {
            return;
        }

        if (r) {
            // A platform's velocity is only added when the character is standing on it; in the air
            // the animation velocity is used alone.
            Vector3 groundVel = platformer.onGround ? platformer.movingPlatformVel : Vector3.zero;  // platform velocity

            foreach (BoneBlendData b in bones) {
                b.SetVelFromAnim(b.blendAnimWeight, groundVel);

                b.blendAnimWeight = 0;
                b.blendRate = 0;
                b.driveRate = 0;
                b.SetDriveToAnimation ();

                if (b.physicsBody) {
                    b.physicsBody.gameObject.layer = BoneBlendData.playerRagdollLayer;
                    if (b.mLCType == LimbColliderType.LCHead) {
                        // The head's collider sits on a child object, so its layer is set
                        // separately from the body's.
                        b.physicsBone.GetComponentInChildren<Collider>().gameObject.layer = BoneBlendData.playerRagdollLayer;
                    }
                }
            }
            mRagdoll = true;
        }
        else {
            // Leaving the ragdoll ends any wrecking-ball tracking, so a later wipeout only counts
            // a new hit.
            m_isBeingSacked = false;

            foreach (BoneBlendData b in bones) {
                b.blendAnimWeight = 0;
                b.blendRate = blendSpeed * 1.5f;
                b.driveRate = 0;

                if (b.physicsBody) {
                    b.physicsBody.gameObject.layer = BoneBlendData.drivePoseLayer;
                    if (b.mLCType == LimbColliderType.LCHead) {
                        b.physicsBone.GetComponentInChildren<Collider>().gameObject.layer = BoneBlendData.drivePoseLayer;
                    }
                }
            }

            mRagdoll = false;
            platformer.ApplyFriction (false);
        }
    }

    public void LimbExitCollision(LimbCollider lc, Collision c) {

    }

    
    public void PlayerExitCollision(Collision c) {

    }

    /// <summary>
    /// Ghost mode ends here only when the ghost powerup is missing or no longer active; while it is
    /// still active, leaving a contact keeps the ghost state.
    /// </summary>
    public void PlayerExitNonPlatformCollision(Collision c) {
		if (m_isGhost)
		{
			PlayerController p = GetComponent<PlayerController>();
			Powerup ghostPowerup = p.CheckPowerup(PowerupType.eGhost);

			if (ghostPowerup == null || !ghostPowerup.IsActive)
			{
				m_isGhost = false;
				SetGhostIgnoreLayerCollision(false);
				SetGhostShaders(false);
			}
		}
    }

	public bool IsGhost { get { return m_isGhost; } }

	/// <summary>
	/// Turning ghost mode off is refused while any non-platform contact remains;
	/// PlayerExitNonPlatformCollision ends it later. Turning it on always succeeds. Layers and
	/// shaders only change when the state actually flips.
	/// </summary>
	public void SetGhost(bool isGhost)
    {
        // make sure we've send a non-platform exit event
        if (isGhost == false && m_numCollisionContacts != m_numPlatformCollisionContacts)
        {
            return;
        }
		
        if (m_isGhost != isGhost)
		{
			m_isGhost = isGhost;
			SetGhostIgnoreLayerCollision(isGhost);
			SetGhostShaders(isGhost);
		}
	}

	/// <summary>
	/// Does nothing without a ShaderSwitcher; a failed "Ghost" switch only logs an error.
	/// </summary>
	private void SetGhostShaders(bool _enable)
    {
		ShaderSwitcher shaderSwitcher = GetComponent<ShaderSwitcher>();
		if (shaderSwitcher != null)
		{
			if (_enable)
			{
				if (!shaderSwitcher.SetShaderSwitch("Ghost"))
				{
					Debug.LogError("Failed to set 'Ghost' shader switch", this);
				}
			}
			else
			{
				shaderSwitcher.ClearShaderSwitch();
			}
		}
    }

    public BounceInfo bounceInfo { get { return m_bounceInfo; } }

    public void ClearBounce() {
        m_bounceInfo.Reset();
    }

    private void CreateImpactEffects(ImpactData impactData)
    {
        CreateImpactEffects(impactData.point, impactData.normal, impactData.relativeVelocity);
    }

    /// <summary>
    /// Skipped during wipeout. The effect uses the first contact, and the same data is registered
    /// as an event on activePlayer's Replay, with this object as the target.
    /// </summary>
    private void CreateImpactEffects(Collision c)
    {
		if (GetComponent<PlayerController>().CurrentState == PlayerBehaviour.eWipeout)
		{
			return;
		}

		CreateImpactEffects(c.contacts[0].point, c.contacts[0].normal, c.relativeVelocity);

        ImpactData triggerData = new ImpactData();
        triggerData.point = c.contacts[0].point;
        triggerData.normal = c.contacts[0].normal;
        triggerData.relativeVelocity = c.relativeVelocity;

        Replay currentPlayerReplay = activePlayer.GetComponent<Replay>();

        if (currentPlayerReplay) {
            currentPlayerReplay.RegisterEvent(gameObject, "CreateImpactEffects", triggerData);
        }
    }

    /// <summary>
    /// dotImpact is the part of the relative velocity along the contact normal. Example: 9 uses the
    /// heavy pool, 5 the normal pool, and 1.5 creates nothing. If no heavy prefab is set, a value
    /// of 9 falls through to the normal effect.
    /// </summary>
    private void CreateImpactEffects(Vector3 point, Vector3 normal, Vector3 relativeVelocity)
    {
        float dotImpact = Vector3.Dot(relativeVelocity, normal);

        if (dotImpact > 8.0f && m_heavyImpactVFX)
        {
            m_heavyImpactPool.Create(point, Quaternion.identity);
        }
        else if (dotImpact > 2.0f && m_impactVFX)
        {
            m_impactPool.Create(point, Quaternion.identity);
        }
    }

    // Called by 'LimbCollider' when collides with something
    public void LimbCollided(LimbCollider lc, Collision c, bool newCollision) {
        if (bones.Length == 0) {
            return;
        }

        if (m_isGhost)
		{
			if (IsGhostableCollider(c.contacts[0].otherCollider.tag))
			{
				return;
			}
		}
		
        bool isHeavyHit = true;

		// send simple notification for any hit to airborne state
		StateBehaviour state = GetComponent<PlayerController>().GetState();
		// The airborne state is told about every hit that passes the ghost check, including hits
		// the later filters ignore.
		if (state is AirborneBehaviour)
		{
			(state as AirborneBehaviour).LimbCollided(lc, c, newCollision);
		}
		
        if (!newCollision && !m_lightHits.Contains(c.rigidbody))
		{
			return;
		}

        // Cancel heavy hits at low relative velocities - as this can sometimes be caused by a low speed contact between
        // a moving collider (eg the player's ragdoll) and a stationary object in the world.
        if (m_lightHitRelSpeed > 0.0f && m_lightHitWorldSpeed > 0.0f && lc.mType != LimbColliderType.LCLowerArm && !mRagdoll)
        {
            float relSpeed = Mathf.Abs(Vector3.Dot(c.contacts[0].normal, c.relativeVelocity));
            float worldSpeed = c.rigidbody == null ? 0.0f : Mathf.Abs(Vector3.Dot(c.contacts[0].normal, c.rigidbody.GetPointVelocity(c.contacts[0].point)));

            bool stillHit = relSpeed < m_lightHitRelSpeed && worldSpeed < m_lightHitWorldSpeed;
            if (stillHit)
            {
                if (stillHit && !m_lightHits.Contains(c.rigidbody)) 
                {
                    m_lightHits.Add(c.rigidbody);
                }

                // This isn't a big enough hit to worry about.
                return;
            }
        }

        // we're going to process the hit, so remove it from the list
        // because we don't know if we will ever get an OnExit
        m_lightHits.Remove(c.rigidbody);

        LimbImpactData data;
        data = new LimbImpactData();
        data.m_collision = c;
        data.m_limb = lc.mType;
        data.m_limbPos = bones[lc.id].finalBone;

        // The sound speed thresholds are compared against this speed directly.
        float impactSpeed = data.m_collision.relativeVelocity.magnitude;


        if (impactSpeed > 1.0f) {
            // Only play the sound when the player is responsible for the impact.
            if (!Replay.Playing && mRagdoll && data.m_collision.collider.gameObject.layer == LayerMask.NameToLayer("Platform") && c.contacts[0].otherCollider.tag != "BouncyBalls" && c.contacts[0].otherCollider.tag != "NoImpactSound" && Time.time > m_PreviousCollisionTime + 0.1f)
            {
                // Get impact sound for speed
                AudioSource source = audio;

                // Falls back to the first AudioSource in the children when this object has none.
                if (source == null)
                {
                    source = GetComponentInChildren<AudioSource>();
                }

                if (source != null)
                {
                    AudioClip clip;

                    if (impactSpeed > HeavyImpactMinSpeed)
                    {
                        clip = HeavyImpactSound.NormalSound;
                    }
                    else if (impactSpeed > MediumImpactMinSpeed)
                    {
                        clip = MediumImpactSound.NormalSound;
                    }
                    else
                    {
                        clip = LightImpactSound.NormalSound;
                    }

                    source.PlayOneShot(clip);
                    // Random.Range with ints leaves out the upper bound, so it returns 0 or 1, and
                    // half the time the clip registered with the replay below is the comedy sound.
                    if (UnityEngine.Random.Range(0, 2) == 1)
                    {
                        clip = LevelSoundManager.Instance.ComedySound;
                    };
                    Replay replay = GetComponent<Replay>();
                    if (replay) {
                        replay.RegisterSoundPlay(clip);
                    }

                    m_PreviousCollisionTime = Time.time;
                }
            }


            if (mRagdoll) {

                // SendMessage reaches every component on this object that has LimbImpact;
                // DontRequireReceiver means no error if none does.
                SendMessage ("LimbImpact", data, SendMessageOptions.DontRequireReceiver);

				if (lc.mType != LimbColliderType.LCCalf && lc.mType != LimbColliderType.LCLowerArm)
				{
					// trigger pain expression
					CharacterMoodData charMoodData = GetComponentInChildren<CharacterMoodData>();
					if (charMoodData)
					{
						charMoodData.SetMood(ECharacterMood.Pain, 0.7f);
					}
				}

                // Ball hits produce no impact effect. A first bounce is recorded only once until
                // ClearBounce. dot below zero means the body is moving into the ball's surface.
                // Example: with bounceThreshold 3, a dot of -5 records a bounce, while -2 only
                // applies friction when the normal is steep enough and the body slow enough.
                if (c.contacts[0].otherCollider.tag == "BouncyBalls") {
                    
                    isHeavyHit = false;
                    
                    Vector3 ballNormal = c.contacts [0].normal; 
                    if (!m_bounceInfo.hasFirstBounce) {
                        Vector3 vel = GetPhysicsVel();
                        float dot = Vector3.Dot (vel, ballNormal);

                        if (dot < 0) { 
                            if(platformer.bounceThreshold < -dot)
                            {
                                m_bounceInfo.velocity = vel;
                                m_bounceInfo.point = c.contacts[0].point;

                                m_bounceInfo.hasFirstBounce = true;
                                LevelScores.Instance.UpdateBallBounce(c.contacts[0].otherCollider);

                                // BounceProperties is looked up on the parent of the ball's
                                // collider, so that collider must have a parent.
                                BounceProperties bounceProperties = c.contacts[0].otherCollider.transform.parent.GetComponent<BounceProperties>();
                                if (bounceProperties != null)
                                {
                                    bounceProperties.BounceEffect();
                                    m_bounceInfo.BouncyObst = bounceProperties;
                                }
                            }
                            else
                            {
                                if(Vector3.Dot(ballNormal, Vector3.up) >= platformer.maxFrictionAngle &&
                                        vel.sqrMagnitude < platformer.frictionVelThreshold)
                                {
                                    platformer.ApplyFriction(true);
                                }
                            }
                        }
                     }

					// The bounce becomes valid on the first hit by a limb that allows bounces once
					// a first bounce exists; the normal comes from that hit, not from the first
					// one.
					if (lc.AllowBounce && !m_bounceInfo.IsValid && m_bounceInfo.hasFirstBounce)
					{
						m_bounceInfo.IsValid = true;
						m_bounceInfo.normal = ballNormal;
					}
                }

                if (isHeavyHit)
                {
                    CreateImpactEffects(c);
                }
                return;                
            }
        }

        // A disabled component stops here, after the ragdoll handling but before any hit is
        // reported.
        if (!enabled) {
            return;
        }

        // Special rules for diving
        if (lc.mType == LimbColliderType.LCLowerArm)
        {
            StateBehaviour state2 = GetComponent<PlayerController>().GetState();
            if (!(state2 is JumpStartBehaviour && (state2 as JumpStartBehaviour).IsDiving))
            {
                return;
            }
        }


        //Ignore knee collisions
        if (lc.mType == LimbColliderType.LCCalf) {
            if (c.contacts[0].normal.y > 0.7f) {
                return;
            }
            else if (c.contacts[0].otherCollider.gameObject.layer == platformLayer) {
                if (platformer.onGround) {
                    return;
                }
            }
        }

        // While getting up, or while the marked getup animation plays before
        // s_ignoreCollisionTill, platform hits, hits with colliders lacking a rigidbody, and
        // anything in the first 0.1 seconds of the getup state are ignored.
        PlayerController pc = GetComponent<PlayerController> ();
        // hax!  we don't detect correctly that we should exit jump state
        if (pc.CurrentState == PlayerBehaviour.eGetup || 
            (Time.time < GetupBehaviour.s_ignoreCollisionTill && GetupBehaviour.s_ignoreCollisionAnim && animClone.animation.IsPlaying(GetupBehaviour.s_ignoreCollisionAnim.name))) {
            // ignore WAL only collisions
            if (c.contacts[0].otherCollider.gameObject.layer == platformLayer) {
                return;
            }

            if (c.rigidbody == null) {
                return;
            }

            //Ignore collisions after wipeout
            if (pc.CurrentState == PlayerBehaviour.eGetup &&
                Time.time < 0.1f + ((pc.GetState() as GetupBehaviour).m_timeStarted)) {
                return;
            }
        }
        
        // While crouching, thigh hits against the platform layer are ignored when the platform
        // under the character is moving.
        if (pc.CurrentState == PlayerBehaviour.eCrouch) {
            //Ignore obstacle impacts during crouching only (see spider boss)
            if (lc.mType == LimbColliderType.LCThigh) {
                if (c.contacts[0].otherCollider.gameObject.layer == platformLayer) {
                    if (platformer.movingPlatformVel.sqrMagnitude > float.Epsilon) {
                        return;
                    }
                }
            }
        }

        // Averages the contact points and normalizes the sum of the normals. Example: contacts at
        // (0,0,0) and (2,0,0) give a point of (1,0,0).
        Vector3 contactPt = Vector3.zero;
        Vector3 normal = Vector3.zero;
        foreach (ContactPoint point in c.contacts) {
            contactPt += point.point;
            normal += point.normal;
        }

        contactPt /= c.contacts.Length;
        normal.Normalize ();

        bool isStrongHit = true;
       

        // A strong hit plays effects, remembers the object and passes the averaged point to the
        // PlayerController.
        if (isStrongHit) {
            CreateImpactEffects(c);

            m_lastImpactObject = c.gameObject;
            pc.OnStrongPhysicsHit (contactPt);
        } else {
            LimbColliderType type = bones [lc.id].mLCType;
            // xDir follows the sign of the normal's x; yDir is -1 for calf, thigh and stomach and
            // 1 for other limbs.
            int xDir = (normal.x > 0) ? 1 : -1;
            int yDir = (type == LimbColliderType.LCCalf || type == LimbColliderType.LCThigh || type == LimbColliderType.LCStomach) ? -1 : 1;
            
            pc.GetState ().OnWeakPhysicsHit (xDir, yDir);
        }

        // Check wrecking ball
        if (!platformer.onGround && c.contacts[0].otherCollider.tag == "WreckingBall")
        {
            m_isBeingSacked = true;
        }
        else if (c.contacts[0].otherCollider.name == "MotivatorCollider")
        {
            LevelScores.Instance.Motivated();
        }
    }

    /// <summary>
    /// Colliders with these tags are passed through while in ghost mode.
    /// </summary>
    private bool IsGhostableCollider(string tag)
	{
		return tag == "Ghostable" || tag == "WreckingBall";
	}

	/// <summary>
	/// Adds one to the "sacked" achievement if a wrecking ball hit the airborne body since the
	/// ragdoll last ended.
	/// </summary>
	public void EnterWipeoutState()
	{
		if (m_isBeingSacked)
		{
			AchievementManager.Instance.UpdateProgress("sacked", 1);
		}
	}

    // Physics -- world space unless specified
    public Vector3 GetPhysicsCenter() {
        if (bones.Length == 0) {
            return transform.position;
        }
        return bones [0].finalBone.transform.position;
    }

    /// <summary>
    /// Mass-weighted average over bones that have a body. Example: 1 kg at 2 m/s and 3 kg at rest
    /// give 0.5 m/s.
    /// </summary>
    public Vector3 GetPhysicsVel() {
        if (bones.Length == 0) {
            return Vector3.zero;
        }

        Vector3 vel = Vector3.zero;
        float mass = 0;
        foreach (BoneBlendData bone in bones) {
            Rigidbody body = bone.physicsBody;
            if (body) {
                mass += body.mass;
                vel += (body.velocity) * body.mass;
            }
        }
        return vel / mass;
    }
    
    // Physics
    // acceleration; bodies according to their relative masses.
    public void ApplyAccelerationToAllBones(Vector3 force) {
        ApplyForceToAllBones (force, ForceMode.Acceleration);
    }

    public void ApplyForceToAllBones (Vector3 force, ForceMode mode) {
        foreach (BoneBlendData bone in bones) {
            if (bone.physicsBody) {
                bone.physicsBody.AddForce (force, mode);
            }
        }
    }

    /// <summary>
    /// Gives each body its own random velocity change of length mag, flipped into the upper half.
    /// Example: mag 3 and a direction of (0,-1,0) become (0,3,0).
    /// </summary>
    public void ApplyRandomForceToAllBones (float mag) {
        foreach (BoneBlendData bone in bones) {
            if (bone.physicsBody) {
                Vector3 localForce = UnityEngine.Random.onUnitSphere * mag;
                if (localForce.y < 0) {
                    localForce.y *= -1;
                }
                bone.physicsBody.AddForce(localForce, ForceMode.VelocityChange);       
            }
        }
    }
    
    /// <summary>
    /// Torque goes only to the root bone's body; the rest of the skeleton follows through its
    /// joints.
    /// </summary>
    public void ApplyRotation (Vector3 force, ForceMode mode) {
        if (bones.Length == 0) {
            return;
        }
        bones [0].physicsBody.AddTorque (force, mode);
    }

    /// <summary>
    /// Clears linear velocity only; angular velocity is left as it is.
    /// </summary>
    public void EraseVel () {
        if (bones.Length == 0) {
            return;
        }
        foreach (BoneBlendData bone in bones) {
            if (bone.physicsBody) {
                bone.physicsBody.velocity = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Enters the ragdoll (which does nothing if already in it), then drives each bone toward the
    /// animation with the given weight at driveRate rate, while blending stays at zero so physics
    /// shows.
    /// </summary>
    public void BlendRagdoll(float weight = 0, float rate = 5) {
        if (bones.Length == 0) {
            return;
        }
        Ragdoll (true);
        foreach (BoneBlendData bone in bones) {
            bone.blendAnimWeight = 0;
            bone.blendRate = 0;
            bone.driveRate = rate;
            bone.SetDriveToAnimation(weight);
        }
    }

    // Landing
    public int GetOnFloorFacing() {
        if (bones.Length == 0) {
            return 1;
        }
        if (Vector3.Dot (-bones [0].finalBone.transform.right, Vector3.right) > 0) {
            return 1;
        } else {
            return -1;
        }
    }

    /// <summary>
    /// Counts as stopped when not ragdolled or without bones. Otherwise it sums each body's speed
    /// relative to the platform plus its angular speed divided by 90. Example: ten bodies at 0.8
    /// m/s and 9 rad/s give 8 + 1 = 9, which is stopped under the default threshold of 10.
    /// </summary>
    public bool CheckRagdollStopped(Vector3 platformVel) {
        if (bones.Length == 0) {
            return true;
        }
        if (!mRagdoll) {
            return true;
        }
        float totalVel = 0;
        float totalAngVel = 0;
        foreach (BoneBlendData bone in bones) {
            if (bone.physicsBody) {
                totalVel += (bone.physicsBody.velocity - platformVel).magnitude;
                totalAngVel += bone.physicsBody.angularVelocity.magnitude / 90f;
            }
        }

        return ((totalVel + totalAngVel) <= ragdollEndThreshold);
    }

    public bool CanLand() {// should only be called after impact to compute landing state
        Vector3 vel = GetPhysicsVel();
        if (Mathf.Abs(vel.z) > 0.2f)
            return false;

        float up = Vector3.Dot(Vector3.up, -bones[0].finalBone.transform.right);
        if (up < 0.7f)
            return false;

        return false;
    }

    public static void DrawLine(Vector3 a, Vector3 b, Color c) {
    }

	/// <summary>
	/// Clears the limb's contacts and moves its physics bone, and for the head every child
	/// collider, to layer 1. An upper arm or thigh then does the same for both bones of the next
	/// enum type, but only for the one whose parent is this limb, so only the same side goes. The
	/// physics bone must have a LimbCollider.
	/// </summary>
	void DeactivateLimb(BoneBlendData b)
	{
		LimbCollider limbCollider = b.physicsBone.GetComponent<LimbCollider>();
		limbCollider.ClearContacts();
		b.physicsBone.gameObject.layer = 1;

		if (b.mLCType == LimbColliderType.LCHead)
		{
			Collider[] cols = b.physicsBone.GetComponentsInChildren<Collider>();
			foreach (Collider col in cols)
			{
				col.gameObject.layer = 1;
			}
		}

		// If a arms/legs break, cascade it down the tree
		if (b.mLCType == LimbColliderType.LCUpperArm || b.mLCType == LimbColliderType.LCThigh)
		{
			BoneBlendData cascadeLimbA = GetBoneFromLCType(b.mLCType + 1);
			if (cascadeLimbA.parentRagdollBone == b)
			{
				DeactivateLimb(cascadeLimbA);
			}

			BoneBlendData cascadeLimbB = GetBoneFromLCType(b.mLCType + 1, 1);
			if (cascadeLimbB.parentRagdollBone == b)
			{
				DeactivateLimb(cascadeLimbB);
			}
		}
	}

	/// <summary>
	/// nextLimbToTest cycles from 0 to 9; limbOverstretchTimer counts consecutive checks in which
	/// the current limb stayed overstretched.
	/// </summary>
	int nextLimbToTest = 0;
	private int limbOverstretchTimer = 0;

	/// <summary>
	/// Tests one limb per call. Indices 0 to 5 read the first bone of enum values 2 to 7, and
	/// indices 6 to 9 read the second bone of values 4 to 7.
	/// </summary>
	void DeactivateBrokenLimbs()
	{
		// sequentially test limbs since it's expensive
		BoneBlendData t;
		if (nextLimbToTest < 6)
		{
			t = GetBoneFromLCType((LimbColliderType)(nextLimbToTest + 2), 0);
		}
		else
		{
			t = GetBoneFromLCType((LimbColliderType)(nextLimbToTest - 6 + 4), 1);
		}

		// The world-space limit is divided by the bone's scale to compare in local units. Example:
		// 0.12 with a scale of 2 becomes 0.06.
		float threshold = (nextLimbToTest == 1) ? 0.17f : 0.12f;
		threshold /= t.physicsBone.lossyScale.x;

		if ((t.physicsBone.localPosition - t.mInitialLocalPos).sqrMagnitude > threshold*threshold &&
			t.physicsBone.gameObject.layer != 1)
		{
			// Six consecutive overstretched checks deactivate the limb. Until then the early
			// return keeps the index, so the same limb is tested on the next call.
			limbOverstretchTimer++;
			
			if (limbOverstretchTimer >= 6)
			{
				limbOverstretchTimer = 0;
				DeactivateLimb(t);
			}
			else
			{
				return;
			}
		}
		else
		{
			limbOverstretchTimer = 0;
		}

		++nextLimbToTest;

		if (nextLimbToTest == 10)
		{
			nextLimbToTest = 0;
		}
	}

    /// <summary>
    /// Broken limbs are only checked while ragdolled.
    /// </summary>
    void Update() {
		if (mRagdoll)
		{
			DeactivateBrokenLimbs();
		}
    }

    /// <summary>
    /// Debug keys: 1 to 3 toggle the visibility flags, and S switches between the airborne and
    /// getup states. F1 freezes the root and turns off gravity, the state behaviours and control
    /// for a spin test. Holding 0 or 9 calls Ragdoll(false) or BlendRagdoll every frame.
    /// </summary>
    private void UpdateDebugKeys() {

        // key 1 & 2 toggle visibility flags - for debugging use
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            isAnimObjectVisible = !isAnimObjectVisible;
        }
        if (Input.GetKeyDown(KeyCode.Alpha2)) {
            isPhysicsColliderVisible = !isPhysicsColliderVisible;
        }

        if (Input.GetKeyDown(KeyCode.Alpha3)) {
            isMainLocatorVisible = !isMainLocatorVisible;
        }

        if (Input.GetKeyDown(KeyCode.S)) 
        {
            if (!mRagdoll)
            {
                // only allow the player to get stunned
                this.GetComponent<PlayerController>().SetState(PlayerBehaviour.eAirborne, BalanceState.eStable);
            }
            else
            {
                this.GetComponent<PlayerController>().SetState(PlayerBehaviour.eGetup, BalanceState.eStable);
            }
        }
        
        if (Input.GetKeyDown(KeyCode.F1)) { // spin test
            Ragdoll (true);
            foreach (BoneBlendData a in bones) {
                a.SetConstraints (true);
                a.SetDriveToAnimation ();
                a.blendRate = 0;
                a.driveRate = 0;
                a.useGravity = false;
                if (a.physicsBody) {
                    a.physicsBody.velocity = Vector3.zero;
                    a.physicsBody.angularVelocity = Vector3.zero;
                }
            }

            StateBehaviour [] bh = GetComponent<PlayerController>().m_BehaviourContainer.GetComponents<StateBehaviour> ();
            foreach (StateBehaviour a in bh) {
                a.enabled = false;
            }
            // Sets a fixed orientation on the root bone and freezes its body, so the other limbs
            // can be looked at around it.
            bones[0].physicsBone.transform.localRotation = Quaternion.Euler(new Vector3(0,90,-90));
            bones[0].physicsBone.rigidbody.constraints = RigidbodyConstraints.FreezeAll;

            GetComponent<PlayerController> ().enabled = false;
			GetComponent<VelocityHandler>().enabled = false;
            GetComponent<InputHandler> ().enabled = false;

            mTestMode = true;
            isPhysicsColliderVisible = true;
            isAnimObjectVisible = false;
            isMainLocatorVisible = false;
        }

        if (Input.GetKey (KeyCode.Alpha0)) { // phys alignment
            Ragdoll (false);
        }
        else if (Input.GetKey (KeyCode.Alpha9)) { // anim blend
            BlendRagdoll ();
        }
    }



    /// <summary>
    /// Forces the ragdoll with no blending, then places each physics bone from its recorded final
    /// pose, turned by the rotation between the physics and animated clone roots.
    /// </summary>
    public void FixedUpdateFromReplay()
    {
        if (bones.Length == 0) {
            return;
        }

        Ragdoll (true);
        foreach (BoneBlendData a in bones) {
            a.blendAnimWeight = 0;
            a.blendRate = 0;
            a.driveRate = 0;
            a.SetDriveToAnimation ();
        }

        Quaternion deltaRot = physicsClone.transform.rotation * Utils.Conjugate (animClone.transform.rotation);
        foreach (BoneBlendData a in bones) {
            a.UpdatePhysicsPosFromFinal(deltaRot);
        }
    }
    
    // use to drive ragdoll
    void FixedUpdate() {
        if (Time.deltaTime <= float.Epsilon) {
            return;
        }

        Quaternion deltaRot = physicsClone.transform.rotation * Utils.Conjugate(animClone.transform.rotation);

        Vector3 deltaPos = transform.position - animClone.transform.position;

        if (bones != null) {
            foreach (BoneBlendData b in bones) {
                b.FixedUpdate(platformer.mainVelocity, deltaPos, deltaRot);
            }
        }
    }

    /// <summary>
    /// Interpolates by the root bone's blend weight between a point 0.8 below the root bone (weight
    /// 0) and the ground point (weight 1); on the ground the result never goes below the ground
    /// point.
    /// </summary>
    public Vector3 GetCameraTarget() {
        if (bones.Length == 0) {
            return transform.position;
        }
        float weight = bones[0].blendAnimWeight;
        Vector3 standingPos = platformer.GetGroundPoint();

        Vector3 camTarget = Vector3.Lerp(bones[0].finalBone.position - Vector3.up*0.8f, standingPos, weight);

        // don't go below the ground
        if (platformer.onGround) {
            camTarget.y = Mathf.Max(camTarget.y, standingPos.y);
        }
        return camTarget;
    }

    /// <summary>
    /// Starts the 0.1-second window in which LateUpdate tells the bones to leave out animation
    /// velocity.
    /// </summary>
    public void IgnoreAnimationVelocity() {
        m_IgnoreAnimationVelocity = 0.1f;
    }

    // use to drive physics 
    void LateUpdate() {
        if (bones != null && bones.Length > 0 && Time.deltaTime > float.Epsilon) {

            if (debugFootNode) {

                Vector3 offs = platformer.toeTransform.position - platformer.toeTransformParent.position +
                    platformer.coreControlPoint.position + Vector3.down * 0.8f;
                offs.x = platformer.coreControlPoint.position.x;

                debugFootNode.position = offs;
            }

            Vector3 animOffs = platformer.GetGroundPoint() - animClone.transform.position + bones [0].animBone.position;
            if (platformer.onGround && !mRagdoll && platformer.standingOn.otherBody) {

                PlatformCharacter.RaycastResult standing = platformer.standingOn;

				// The platform's height is only used when the body under the character has no x
				// velocity and no z angular velocity.
				if (standing.otherBody.velocity.x == 0.0f) {
					if (standing.otherBody.angularVelocity.z == 0.0f) {
		                Transform t = standing.otherBody.transform;
		                // Converts the stored hit point into the body's local space with the
		                // stored matrix, then back to world using the body's current rotation and
		                // position; scale is not applied.
		                Vector3 localPos = standing.otherWorldToLocal.MultiplyPoint(standing.point);
		                Vector3 worldPos = t.rotation * localPos + t.position;

		                animOffs.y = worldPos.y - animClone.transform.position.y + bones [0].animBone.position.y;
					}
                }
            }            

            foreach (BoneBlendData b in bones) {
                b.LateUpdate(platformer.mainVelocity, platformer.coreControlPoint.localRotation, 
                    animOffs, m_IgnoreAnimationVelocity == 0.0f); //pass off player velocity to the bone blender
            }

            m_IgnoreAnimationVelocity = Mathf.Max(0.0f, m_IgnoreAnimationVelocity - Time.deltaTime);

            float weight = bones[0].blendAnimWeight;
            weight = Mathf.Clamp01(weight + bones [0].blendRate * (Time.time - Time.fixedTime));
			// Adding 0.8 up makes up for the 0.8 subtracted in GetCameraTarget. Example: at weight
			// 0 the camera root lands exactly on the root bone.
			GetComponent<PlayerController>().CameraRoot.transform.position = GetCameraTarget() + (Vector3.up * 0.8f);
        }
    }

    /// <summary>
    /// The root bone is always the stomach. Other bones are matched on lowercase name substrings in
    /// the order shown: "elbow" is checked before "arm", so "arm_elbow" becomes a lower arm, while
    /// "forearm" matches "arm" and becomes an upper arm. A direct child of the stomach with no
    /// keyword counts as chest.
    /// </summary>
    internal LimbColliderType ResolveLimbColliderType (LimbCollider lc, BoneBlendData bbd)
    {
        string name = lc.name.ToLower();

        if (bbd.parentRagdollBone == null) {
            return LimbColliderType.LCStomach;
        }
        else if (name.Contains ("head") ){
            return LimbColliderType.LCHead;
        }
        else if (name.Contains ("knee") || name.Contains ("calf") ){
            return LimbColliderType.LCCalf;
        }
        else if (name.Contains ("thigh") || name.Contains ("leg") ){
            return LimbColliderType.LCThigh;
        }
        else if (name.Contains ("elbow") ){
            return LimbColliderType.LCLowerArm;
        }
        else if (name.Contains ("arm") ){
            return LimbColliderType.LCUpperArm;
        }
        else if (bbd.parentRagdollBone.mLCType == LimbColliderType.LCStomach) {
            return LimbColliderType.LCChest;
        }
        else {
            return LimbColliderType.LCNotSpecified;
        }
    }

    /// <summary>
    /// Registers this object, the control point, the camera root and every bone's final transform,
    /// so replays can restore the whole pose.
    /// </summary>
    private void AddtoReplay(Replay r) {
        r.RegisterTransform(transform);
        r.RegisterTransform(platformer.coreControlPoint);
        r.RegisterTransform(GetComponent<PlayerController>().CameraRoot.transform);

        foreach (BoneBlendData b in bones) {
            r.RegisterTransform (b.finalBone);
        }
    }
}
