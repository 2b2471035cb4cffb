/*
 * Counts one ragdoll limb's contacts with objects on other layers and keeps its controller's
 * totals in step, with contacts on the Platform layer also counted separately. Collisions with
 * objects on the limb's own layer are ignored. When a contact ends, the controller is told of the
 * exit. It is also told when no contact at all remains, and when only platform contacts remain.
 * Enters and stays reach LimbCollided only while reportCollisions is set.
 */
using UnityEngine;

public class LimbCollider : MonoBehaviour {

    public LimbColliderType mType { get; set; }

    public bool AllowBounce {
        get {
            return mType == LimbColliderType.LCStomach ||
                   mType == LimbColliderType.LCChest ||
                   mType == LimbColliderType.LCHead ||
                   mType == LimbColliderType.LCThigh;
        }
    }

    public static GameObject container;
    public RagdollBlend parentController;
    public int id;
    public int numContacts = 0;
    public int numPlatformContacts = 0;
    public bool reportCollisions = false;

    private static int s_platformLayerIndex;

    /// <summary>
    /// The layer index is looked up once, when the class is first used.
    /// </summary>
    static LimbCollider() {
        s_platformLayerIndex = UnityEngine.LayerMask.NameToLayer("Platform");
    }

    void Start() {

    }
	
	void OnCollisionStay(Collision c) {
        if (c.gameObject.layer != gameObject.layer && reportCollisions) {
            parentController.LimbCollided(this, c, false);
        }
    }

    void OnCollisionEnter(Collision c) {
        if (c.gameObject.layer != gameObject.layer) {
            numContacts++;
            parentController.m_numCollisionContacts++;

            //Collide with the platform
            if (c.gameObject.layer == s_platformLayerIndex)
            {
                numPlatformContacts++;
                parentController.m_numPlatformCollisionContacts++;
            }

            if (reportCollisions) {
                parentController.LimbCollided(this, c, true);
            }
        }
    }

    void OnCollisionExit(Collision c) {
        if (c.gameObject.layer != gameObject.layer) {
            // The platform count drops before the total, so the checks below compare counts that
            // are both updated.
            if (c.gameObject.layer == s_platformLayerIndex && numPlatformContacts > 0)
            {
                numPlatformContacts--;
                parentController.m_numPlatformCollisionContacts--;
            }

            if (numContacts > 0)
            {
                numContacts--;
                parentController.m_numCollisionContacts--;
                if (numContacts == 0 && parentController.m_numCollisionContacts == 0)
                {
                    parentController.PlayerExitCollision(c);
                }

                // True when every remaining contact is a platform one: a limb on a platform that
                // also touches a wall goes from 2 and 1 to 1 and 1 when it leaves the wall.
                if (numContacts == numPlatformContacts && parentController.m_numCollisionContacts == parentController.m_numPlatformCollisionContacts)
                {
                    parentController.PlayerExitNonPlatformCollision(c);
                }
            }

            // The platform count is pulled back down to the total when it exceeds it, and the
            // controller's count drops by the same amount: with 0 total and 1 platform contact,
            // both platform counts drop by 1.
            if (numPlatformContacts > numContacts)
            {
                int delta = numPlatformContacts - numContacts;
                numPlatformContacts -= delta;
                parentController.m_numPlatformCollisionContacts -= delta;

                parentController.PlayerExitNonPlatformCollision(c);
                Debug.LogWarning("Contact count broke", this);
            }

            parentController.LimbExitCollision(this, c);
        }
    }

    /// <summary>
    /// Removes this limb's share from the controller's totals and zeroes its own counts, without
    /// any exit callbacks.
    /// </summary>
    public void ClearContacts() {
        parentController.m_numCollisionContacts -= numContacts;
        numContacts = 0;

        parentController.m_numPlatformCollisionContacts -= numPlatformContacts;
        numPlatformContacts = 0;
    }
}
