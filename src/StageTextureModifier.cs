/*
 * Swaps a material's main texture using an inspector-set table: the first entry whose material
 * name appears within the given material's name supplies the texture, and later matches are
 * ignored.
 */
using UnityEngine;

[System.Serializable]
class StageTextureData
{
    public Texture m_texture;
    public string m_materialName;
}

public class StageTextureModifier : MonoBehaviour
{
    [SerializeField]
    StageTextureData[] m_textureData;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void ApplyStageTexture(Material mat)
    {
        foreach (StageTextureData textureMap in m_textureData)
        {
            if (mat.name.Contains(textureMap.m_materialName))
            {
                mat.mainTexture = textureMap.m_texture;
                break;
            }
        }
    }
}
