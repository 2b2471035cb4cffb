// Stand-in for the engine's LayerMask (UnityEngine), written for this project's game scripts.
namespace UnityEngine
{
    public struct LayerMask
    {
        // Fixed layer table of this project (index = layer number).
        private static readonly string[] s_Names =
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            "Player", "PlayerRagdoll", "Platform", "Obstacles", "Environment", "DynamicObject", "EdgeOfWorld", "DrivePose",
        };

        private int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask = new LayerMask();
            mask.m_Mask = intVal;
            return mask;
        }

        public static string LayerToName(int layer)
        {
            // Names come only from the fixed table above, so layers 16 to 31 always give an empty
            // string here, whereas Unity returns whatever name the project's layer settings give
            // those layers.
            if (layer < 0 || layer >= s_Names.Length || s_Names[layer] == null)
            {
                return "";
            }
            return s_Names[layer];
        }

        public static int NameToLayer(string layerName)
        {
            if (layerName == null)
            {
                return -1;
            }
            for (int i = 0; i < s_Names.Length; i++)
            {
                if (s_Names[i] == layerName)
                {
                    return i;
                }
            }
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null)
            {
                throw new System.ArgumentNullException("layerNames");
            }
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }

        public override string ToString()
        {
            return m_Mask.ToString();
        }
    }
}
