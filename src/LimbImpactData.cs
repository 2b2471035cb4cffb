using UnityEngine;

/// <summary>
/// A limb's hit, sent by RagdollBlend with the LimbImpact message.
/// </summary>
public class LimbImpactData
{
    public Collision m_collision;
    public LimbColliderType m_limb;
    public Transform m_limbPos;
}
