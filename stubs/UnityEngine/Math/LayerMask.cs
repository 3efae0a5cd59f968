// Stand-in for the engine (UnityEngine): LayerMask, with the project's layer names in a table.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        int m_Mask;

        // Stand-in's own table (the engine's project settings): layer index -> name. The host or a test may change it
        // with SetLayerName; Engine.Reset restores it.
        static readonly string[] s_Names = DefaultNames();

        static LayerMask() { Engine.Resetting += () => Array.Copy(DefaultNames(), s_Names, s_Names.Length); }

        static string[] DefaultNames()
        {
            string[] names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            names[8] = "Wall";
            names[9] = "Enemy";
            names[10] = "InteractiveArea";
            names[11] = "DamageArea";
            names[12] = "EnemyWall";
            return names;
        }

        // Not an engine API: names a layer (null or "" clears it).
        public static void SetLayerName(int layer, string name) { s_Names[layer] = string.IsNullOrEmpty(name) ? null : name; }

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }

        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer >= 32) return "";
            return s_Names[layer] ?? "";
        }

        public static int NameToLayer(string layerName)
        {
            if (layerName == null) return -1;
            for (int i = 0; i < 32; i++)
                if (s_Names[i] == layerName) return i;
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException("layerNames");
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
