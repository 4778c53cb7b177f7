/*
 * Applies a noise texture, tint color and tiling to a set of renderers through per-renderer
 * MaterialPropertyBlocks, so the shared materials themselves are not edited. Start, OnValidate and
 * Apply all run the parameterless UpdateMaterialPropertyBlock. It cleans the renderer list and
 * then writes each renderer through the public single-renderer overload, reusing one block object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class AddNoiseTexture : MonoBehaviour
{
    //Colors
    public Color _noiseColor = Color.white;

    //Noise texture
    public Texture2D _noise;
    public Vector2 _noiseOffset = Vector2.zero;
    public Vector2 _noiseScale = Vector2.one;

    //Renderers and materials
    public List<Renderer> _swappedRenderers = new List<Renderer>();
    public List<GameObject> _parents = new List<GameObject>();

    private MaterialPropertyBlock _propertyBlock;

    /// <summary>
    /// Rebuilds _swappedRenderers from the SpriteRenderers under every parent. A renderer already
    /// in the list is removed before its group is appended, so each renderer appears once.
    /// </summary>
    private void GetChildrenRenderers()
    {
        _swappedRenderers.Clear();
        foreach (GameObject obj in _parents)
        {
            List<SpriteRenderer> objRenderers = new List<SpriteRenderer>();
            
            objRenderers.AddRange(obj.GetComponentsInChildren<SpriteRenderer>());
            
            foreach (var objRenderer in objRenderers)
            {
                if (_swappedRenderers.Contains(objRenderer))
                {
                    _swappedRenderers.Remove(objRenderer);
                }
            }
            
            _swappedRenderers.AddRange(objRenderers);
        }
    }

    private void Reset()
    { 
        _swappedRenderers = new List<Renderer>(GetComponentsInChildren<Renderer>());
    }

    private void OnValidate()
    {
        UpdateMaterialPropertyBlock();
    }

    public void Start()
    {
        UpdateMaterialPropertyBlock();
    }

    public void Apply()
    {
        UpdateMaterialPropertyBlock();
    }

    private void UpdateMaterialPropertyBlock() {
        // An empty list falls back to this object's own Renderer. If there is none, the null entry
        // is stripped below and the method returns early.
        if (_swappedRenderers.Count == 0)
        {
            _swappedRenderers.Add(GetComponent<Renderer>());
        }
        _swappedRenderers.RemoveAll(p => p == null);
        if (_swappedRenderers.Count == 0)
        {
            return;
        }

        if (_propertyBlock == null)
        {
            _propertyBlock = new MaterialPropertyBlock();
        }
        
        for (int i = 0; i < _swappedRenderers.Count; i++)
        {
            UpdateMaterialPropertyBlock(_swappedRenderers[i]);
        }
    }

    public void UpdateMaterialPropertyBlock(Renderer renderer)
    {
        if (_propertyBlock == null)
        {
            _propertyBlock = new MaterialPropertyBlock();
        }

        // Reading the renderer's current block first keeps properties already set on that renderer
        // instead of overwriting them with an empty block.
        renderer.GetPropertyBlock(_propertyBlock);

        // Without a noise texture the block is written back as read, so the renderer is left as it
        // was.
        if (_noise != null)
        {
            _propertyBlock.SetColor("_NoiseColor", _noiseColor);
            _propertyBlock.SetTexture("_NoiseTex", _noise);
            // Tiling is the inverse of scale, e.g. scale (2, 4) gives tiling (0.5, 0.25), so the
            // texture spans 2 and 4 UV units. The offset fills the last two components.
            _propertyBlock.SetVector("_NoiseTex_ST", new Vector4(1.0f / _noiseScale.x, 1.0f / _noiseScale.y, _noiseOffset.x, _noiseOffset.y));
        }
        
        renderer.SetPropertyBlock(_propertyBlock);
    }
}
