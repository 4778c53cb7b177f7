// Stand-in for 2D Toolkit's sprites (tk2dBaseSprite, tk2dSprite, tk2dClippedSprite): keep the sprite, colour, scale
// and flips set on them and report the current definition's bounds; no mesh is built.
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
public class tk2dBaseSprite : MonoBehaviour
{
    [SerializeField] tk2dSpriteCollectionData m_Collection;
    [SerializeField] int m_SpriteId;
    [SerializeField] Color m_Color = Color.white;
    [SerializeField] Vector3 m_Scale = Vector3.one;
    [SerializeField] Color m_RootBaseColor = Color.white;
    readonly List<Color> m_BaseColors = new List<Color>();
    Renderer m_Renderer;

    public event Action<tk2dBaseSprite> SpriteChanged;

    public tk2dSpriteCollectionData Collection
    {
        get => m_Collection;
        set => SetSprite(value, m_SpriteId);
    }

    public int spriteId
    {
        get => m_SpriteId;
        set => SetSprite(m_Collection, value);
    }

    public tk2dSpriteDefinition CurrentSprite => m_Collection != null ? m_Collection.GetDefinition(m_SpriteId) : null;

    public Renderer CachedRenderer => m_Renderer != null ? m_Renderer : (m_Renderer = GetComponent<Renderer>());

    public bool isSpriteDirty => false;

    public int SortingOrder
    {
        get => CachedRenderer.sortingOrder;
        set => CachedRenderer.sortingOrder = value;
    }

    public Color color
    {
        get => m_Color;
        set => m_Color = value;
    }

    public Vector3 scale
    {
        get => m_Scale;
        set => m_Scale = value;
    }

    public bool FlipX
    {
        get => m_Scale.x < 0f;
        set => m_Scale.x = value ? -Mathf.Abs(m_Scale.x) : Mathf.Abs(m_Scale.x);
    }

    public bool FlipY
    {
        get => m_Scale.y < 0f;
        set => m_Scale.y = value ? -Mathf.Abs(m_Scale.y) : Mathf.Abs(m_Scale.y);
    }

    public Color baseColor
    {
        get
        {
            Color c = m_RootBaseColor;
            foreach (Color added in m_BaseColors)
            {
                c *= added;
            }
            return c;
        }
    }

    public void UpdateRootBaseColor() => m_RootBaseColor = m_Color;

    public void AddBaseColor(Color c)
    {
        m_BaseColors.Add(c);
        m_Color = baseColor;
    }

    public void RemoveBaseColor(Color c)
    {
        m_BaseColors.Remove(c);
        m_Color = baseColor;
    }

    public void SetSprite(int newSpriteId) => SetSprite(m_Collection, newSpriteId);

    public void SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId)
    {
        bool changed = newCollection != m_Collection || newSpriteId != m_SpriteId;
        m_Collection = newCollection;
        m_SpriteId = newSpriteId;
        if (changed)
        {
            SpriteChanged?.Invoke(this);
        }
    }

    public Bounds GetBounds() => ScaledBounds(CurrentSprite?.boundsData);

    public Bounds GetUntrimmedBounds() => ScaledBounds(CurrentSprite?.untrimmedBoundsData);

    Bounds ScaledBounds(Vector3[] data)
    {
        if (data == null || data.Length < 2)
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }
        Vector3 center = Vector3.Scale(data[0], m_Scale);
        Vector3 size = Vector3.Scale(data[1], new Vector3(Mathf.Abs(m_Scale.x), Mathf.Abs(m_Scale.y), Mathf.Abs(m_Scale.z)));
        return new Bounds(center, size);
    }
}

public class tk2dSprite : tk2dBaseSprite
{
    [SerializeField] bool m_MaterialSwappable;

    public static void CleanTextureStreamingRequests()
    {
    }

    public void SetMaterialSwappable(bool swappable) => m_MaterialSwappable = swappable;
}

public class tk2dClippedSprite : tk2dBaseSprite
{
    /// <summary>
    /// The clip corners are only stored and nothing reads them, whereas 2D Toolkit's clipped sprite
    /// shows only that part of the sprite.
    /// </summary>
    public Vector2 clipBottomLeft = Vector2.zero;
    public Vector2 clipTopRight = Vector2.one;
}
