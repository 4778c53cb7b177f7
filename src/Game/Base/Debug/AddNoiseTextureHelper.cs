/*
 * Runs in edit mode to restyle scene sprites per define. UpdateAddNoiseTextures drops defines that
 * have left the list. It gives each remaining define a child AddNoiseTexture object and fills that
 * object's renderer list with scene SpriteRenderers showing one of the define's sprites.
 * ApplyModificationsToSpriteRenderers then sets each define's material and final colour on those
 * renderers and calls Apply on the child. PreviewAffectedSprites marks the same renderers with the
 * preview material and colour instead. _originals keeps each touched renderer's starting material
 * and colour so RevertSpriteRenderers can restore them; both later steps read the lists the update
 * builds, so it must run first.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class AddNoiseTextureHelper : MonoBehaviour
{
    /// <summary>
    /// One swap rule: renderers whose sprite is in swappedSprites get newMaterial and finalColor on
    /// apply, or previewColor on preview, and the noise fields are copied onto this rule's
    /// AddNoiseTexture.
    /// </summary>
    [System.Serializable]
    public class AddNoiseTextureDefine
    {
        public string description;
        public List<Sprite> swappedSprites;
        public Material newMaterial;
        public Texture2D noiseTexture;
        public Vector2 offset;
        public Vector2 scale = Vector2.one;
        public Color noiseColor = Color.white;
        public Color previewColor = Color.red;
        public Color finalColor = Color.white;
    }


    /// <summary>
    /// Maps each define to the child component created for it; keys are references, so an edited
    /// define stays the same key.
    /// </summary>
    public Dictionary<AddNoiseTextureDefine, AddNoiseTexture> _dict = new Dictionary<AddNoiseTextureDefine, AddNoiseTexture>();
    public Material _previewMaterial;
    public Material _filterSourceMaterial;
    public List<AddNoiseTextureDefine> _textureDefines;
    /// <summary>
    /// Renderer, material and colour as they were when the renderer was first seen, one entry per
    /// renderer.
    /// </summary>
    public List<System.Tuple<SpriteRenderer, Material, Color>> _originals = new List<System.Tuple<SpriteRenderer, Material, Color>>();

    private void UpdateAddNoiseTextures()
    {
        // Restoring first means the filter below compares against the renderers' own materials,
        // not ones this helper set.
        RevertSpriteRenderers();
        
        List<AddNoiseTextureDefine> toRemove = new List<AddNoiseTextureDefine>();
        
        foreach (var d in _dict)
        {
            if (!_textureDefines.Contains(d.Key))
            {
                toRemove.Add(d.Key);
            }
        }

        for (int i = toRemove.Count - 1; i >= 0; i--)
        {
            foreach (var sr in _dict[toRemove[i]]._swappedRenderers)
            {
                // Walks backwards so RemoveAt does not shift entries still to be checked.
                int index = _originals.Count - 1;
                while (index >= 0)
                {
                    if (_originals[index].Item1 == sr)
                    {
                        sr.sharedMaterial = _originals[index].Item2;
                        (sr as SpriteRenderer).color = _originals[index].Item3;
                        _originals.RemoveAt(index);
                    }
                    
                    index -= 1;
                }
            }

            DestroyImmediate(_dict[toRemove[i]]);
            _dict.Remove(toRemove[i]);
        }
        
        List<SpriteRenderer> rendList = new List<SpriteRenderer>(FindObjectsOfType<SpriteRenderer>());
        if (_filterSourceMaterial != null)
        {
            rendList.RemoveAll((a) => { return a.sharedMaterial != _filterSourceMaterial; });
        }

        foreach (var def in _textureDefines)
        {
            if (!_dict.ContainsKey(def))
            {
                GameObject go = new GameObject("AddNoiseTexture");
                go.transform.SetParent(transform);
                _dict.Add(def, go.AddComponent<AddNoiseTexture>());
            }
            _dict[def]._noise = def.noiseTexture;
            _dict[def]._noiseColor = def.noiseColor;
            _dict[def]._noiseOffset = def.offset;
            _dict[def]._noiseScale = def.scale;
            
            _dict[def]._swappedRenderers.Clear();
            
            foreach (var sr in rendList)
            {
                if (def.swappedSprites.Contains(sr.sprite))
                {
                    _dict[def]._swappedRenderers.Add(sr);
                }

                // Records every filtered renderer, not only those this define matches, and only
                // the first time it is seen, so later updates keep the true originals.
                if (_originals.Find((a) => { return a.Item1 == sr; }) == null)
                {
                    _originals.Add(new System.Tuple<SpriteRenderer, Material, Color>(sr, sr.sharedMaterial, sr.color));
                }
            }
        }
    }

    private void ApplyModificationsToSpriteRenderers()
    {
        foreach (var d in _dict)
        {
            foreach (var sr in d.Value._swappedRenderers)
            {
                try
                {
                    (sr as SpriteRenderer).sharedMaterial = d.Key.newMaterial;
                    
                    (sr as SpriteRenderer).color = d.Key.finalColor;
                }
                catch
                {
                    // A renderer that is not a SpriteRenderer makes the cast null and the access
                    // throw, so it is logged and skipped.
                    Debug.LogError("Renderer " + sr.name + " is not a sprite renderer.");
                }
            }

            d.Value.Apply();
        }
    }

    private void PreviewAffectedSprites()
    {
        foreach (var d in _dict)
        {
            foreach (var sr in d.Value._swappedRenderers)
            {
                try
                {
                    if (_previewMaterial != null)
                    {
                        sr.sharedMaterial = _previewMaterial;
                    }
                    
                    (sr as SpriteRenderer).color = d.Key.previewColor;
                }
                catch
                {
                    
                }
            }
        }

    }
    
    private void RevertSpriteRenderers()
    {
        foreach (var org in _originals)
        {
            org.Item1.sharedMaterial = org.Item2;
            org.Item1.color = org.Item3;
        }
    }
    
    /// <summary>
    /// Only forgets state: renderers keep their current material and colour, and child
    /// AddNoiseTexture objects stay under this transform.
    /// </summary>
    private void ResetInternalState()
    {
        _dict.Clear();
        _originals.Clear();
    }
}
