/*
 * On Start, logs this renderer's bind poses and bones, then rebuilds its bone array and bind poses
 * from the bones it can match by name in another renderer. Bones without a match are dropped, and
 * the remaining slots stay null and zero.
 */
using UnityEngine;

public class SkeletonDebugger : MonoBehaviour
{
    public SkinnedMeshRenderer other;
    // Use this for initialization
    private void Start()
    {
        SkinnedMeshRenderer smr = GetComponent<SkinnedMeshRenderer>();

        Debug.Log("renderer.sharedMesh.bindposes.Length = " + smr.sharedMesh.bindposes.Length);

        foreach (Matrix4x4 mx in smr.sharedMesh.bindposes)
            print(mx);
        Debug.Log("renderer.bones.Length = " + smr.bones.Length);

        foreach (Transform bone in smr.bones)
            print(bone);

        Transform[] newBone = new Transform[smr.sharedMesh.bindposes.Length];
        Matrix4x4[] newBindPose = new Matrix4x4[smr.sharedMesh.bindposes.Length];

        int count = 0;
        for (int i = 0; i < smr.bones.Length; ++i)
        {
            for (int index = 0; index < other.bones.Length; ++index)
            {
                // The first bone in the other renderer with the same name wins, and its bind pose
                // is copied.
                if (other.bones[index].name == smr.bones[i].name)
                {
                    newBindPose[count] = other.sharedMesh.bindposes[index];
                    newBone[count] = smr.bones[i];
                    ++count;

                    break;
                }
            }
        }

        smr.bones = newBone;
        // Bind poses are only replaced when the two renderers use different meshes; writing them
        // changes the mesh for every renderer that shares it.
        if(smr.sharedMesh != other.sharedMesh)
        {
            smr.sharedMesh.bindposes = newBindPose;
        }
    }

    // Update is called once per frame
    private void Update()
    {
    }
}
