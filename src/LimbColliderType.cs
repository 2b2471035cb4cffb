/// <summary>
/// The ragdoll's limbs. The order is relied on: a lower limb comes right after its upper limb, and
/// the limb-break check walks the values from LCChest on.
/// </summary>
public enum LimbColliderType
{
    LCNotSpecified,
    LCStomach,
    LCChest,
    LCHead,
    LCUpperArm,
    LCLowerArm,
    LCThigh,
    LCCalf
}
