// Stand-in for the Unity engine (UnityEngine): LayerMask; layer names come from ProjectSettings/TagManager.asset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public struct LayerMask
    {
        private int m_Mask;
        static Dictionary<string, int> layers;

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }

        // Reads lines like "  User Layer 8: Model"; -1 when the name is absent.
        public static int NameToLayer(string layerName)
        {
            if (layers == null)
            {
                layers = new Dictionary<string, int>();
                string file = Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "TagManager.asset");
                // Without this file every name, even "Default", gives -1, unlike Unity, where
                // built-in layers such as Default (layer 0) are always known.
                if (File.Exists(file))
                    foreach (string line in File.ReadLines(file))
                    {
                        Match m = Regex.Match(line, @"^\s*(?:User|Builtin) Layer (\d+):\s*(.*?)\s*$");
                        if (m.Success && m.Groups[2].Value != "") layers[m.Groups[2].Value] = int.Parse(m.Groups[1].Value);
                    }
            }
            return layers.TryGetValue(layerName, out int layer) ? layer : -1;
        }
    }
}
