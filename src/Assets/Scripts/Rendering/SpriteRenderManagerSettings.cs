/*
 * An asset holding the switch that permits sprite-to-mesh conversion and a list of shader
 * substitutions applied to mesh materials.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Rendering/Sprite Render Manager Settings")]
public class SpriteRenderManagerSettings : ScriptableObject
{
    [System.Serializable]
    public struct ShaderReplacementPair
    {
        public Shader original;
        public Shader replacement;
    }

    /// <summary>
    /// Returns the replacement from the first pair whose original matches. A shader with no pair
    /// comes back unchanged, so callers can compare the result to decide whether to swap.
    /// </summary>
    public Shader GetReplacementShader(Shader originalShader)
    {
        for (int i = 0; i < shaderReplacements.Count; i++)
        {
            if (shaderReplacements[i].original == originalShader)
            {
                return shaderReplacements[i].replacement;
            }
        }
        return originalShader;
    }

    public bool allowSpriteToMeshConversion;

    public List<ShaderReplacementPair> shaderReplacements;
}
