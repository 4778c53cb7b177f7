// Stand-in for TMPro's TMP_FontAsset, TMP_SpriteAsset, TMP_SpriteGlyph, TMP_SubMesh and TMP_SubMeshUI (TextMesh Pro):
// assets keep their serialized data; the sub-mesh components only mark extra meshes of a text.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
    }

    [Serializable]
    public class TMP_SpriteGlyph
    {
        public Sprite sprite;
    }

    public class TMP_SpriteAsset : ScriptableObject
    {
        [SerializeField]
        List<TMP_SpriteGlyph> m_SpriteGlyphTable = new List<TMP_SpriteGlyph>();

        public List<TMP_SpriteGlyph> spriteGlyphTable => m_SpriteGlyphTable;

        internal int IndexOf(string spriteName)
        {
            for (int i = 0; i < m_SpriteGlyphTable.Count; i++)
            {
                Sprite s = m_SpriteGlyphTable[i]?.sprite;
                if (s != null && s.name == spriteName)
                {
                    return i;
                }
            }
            return -1;
        }
    }

    public class TMP_SubMesh : MonoBehaviour
    {
    }

    public class TMP_SubMeshUI : MaskableGraphic
    {
    }
}
