// Stand-in for 2D Toolkit's sprite collection data (tk2dSpriteCollectionData, tk2dSpriteDefinition,
// tk2dSpriteColliderDefinition) and tk2dSpriteAttachPoint: plain data with look-ups by name.
using System;
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteCollectionData : MonoBehaviour
{
    public string spriteCollectionName;
    public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];
    Dictionary<string, int> m_Ids;

    public void Init()
    {
        m_Ids = new Dictionary<string, int>();
        for (int i = 0; i < spriteDefinitions.Length; i++)
        {
            string name = spriteDefinitions[i]?.name;
            if (name != null && !m_Ids.ContainsKey(name))
            {
                m_Ids[name] = i;
            }
        }
    }

    public int GetSpriteIdByName(string name, int defaultValue = -1)
    {
        if (m_Ids == null || m_Ids.Count == 0)
        {
            Init();
        }
        return name != null && m_Ids.TryGetValue(name, out int id) ? id : defaultValue;
    }

    internal tk2dSpriteDefinition GetDefinition(int id) =>
        spriteDefinitions != null && id >= 0 && id < spriteDefinitions.Length ? spriteDefinitions[id] : null;
}

[Serializable]
public class tk2dSpriteDefinition
{
    [Serializable]
    public class AttachPoint
    {
        public string name = "";
        public Vector3 position = Vector3.zero;
    }

    public string name;
    public string recolorGroup;
    public Vector3[] boundsData = { Vector3.zero, Vector3.zero };
    public Vector3[] untrimmedBoundsData = { Vector3.zero, Vector3.zero };
    public Vector2 texelSize = Vector2.one;
    public tk2dSpriteColliderDefinition[] customColliders = new tk2dSpriteColliderDefinition[0];
    public AttachPoint[] attachPoints = new AttachPoint[0];
}

[Serializable]
public class tk2dSpriteColliderDefinition
{
    public enum Type
    {
        Box,
        Circle
    }

    public string name = "";
    public Type type;
    public Vector3 origin;
    public float angle;
    public Vector2 Size;
    public float Radius;
}

/// <summary>
/// Only holds the list; no transforms are made or moved, whereas 2D Toolkit's attach point keeps
/// child transforms at the current sprite's attach points.
/// </summary>
public class tk2dSpriteAttachPoint : MonoBehaviour
{
    public List<Transform> attachPoints = new List<Transform>();
}
