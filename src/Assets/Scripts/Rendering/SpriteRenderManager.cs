/*
 * Holds the global switch between drawing sprites normally and drawing them as meshes. Static
 * helpers let other code change a SpriteRenderer's color, sprite or enabled state while keeping a
 * RenderSpriteAsMesh on the same object in step. Instances attach RenderSpriteAsMesh components
 * and keep the list of registered ones, and the static switch reaches that list through the
 * manager found on the LUT manager object. The helpers involve RenderSpriteAsMesh only when
 * SpriteRenderManagerSettings is assigned and allows conversion.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class SpriteRenderManager : MonoBehaviour
{
    /// <summary>
    /// Every RenderSpriteAsMesh reads this when it updates; writing it directly skips the
    /// notification that EnableSpritesAsMeshes sends.
    /// </summary>
    public static bool spritesAsMeshesEnabled;

    public static void EnableSpritesAsMeshes(bool enabled)
    {
        // Nothing changes without settings that allow conversion, and setting the current value
        // again does no work.
        if (spriteRenderManagerSettings != null && 
            spriteRenderManagerSettings.allowSpriteToMeshConversion && 
            enabled != spritesAsMeshesEnabled)
        {
            spritesAsMeshesEnabled = enabled;
            CameraLutLayerManagerRenderer cameraLutLayerManagerRenderer = GameUtil.LutManager ? 
                GameUtil.LutManager.GetComponent<CameraLutLayerManagerRenderer>() : null;
            if (cameraLutLayerManagerRenderer != null && cameraLutLayerManagerRenderer.spriteRenderManager != null)
            {
                // Only instances registered with the LUT manager's SpriteRenderManager are
                // notified.
                foreach (var renderSpriteAsMesh in cameraLutLayerManagerRenderer.spriteRenderManager.renderSpriteAsMeshInstances)
                {
                    renderSpriteAsMesh.EnableSpritesAsMeshes(enabled);
                }
            }
        }
    }

    /// <summary>
    /// Sprites that already have the component are left alone. Setting the manager here, before the
    /// new component's Start runs, lets Start register with this instance instead of searching for
    /// one.
    /// </summary>
    public void RegisterSpriteRenderer(SpriteRenderer spriteRenderer)
    {
        if (spriteRenderer.GetComponent<RenderSpriteAsMesh>() == null)
        {
            RenderSpriteAsMesh renderSpriteAsMesh = spriteRenderer.gameObject.AddComponent<RenderSpriteAsMesh>();
            renderSpriteAsMesh.spriteRenderManager = this;
        }
    }

    public void RegisterRenderSpriteAsMesh(RenderSpriteAsMesh renderSpriteAsMesh)
    {
        renderSpriteAsMeshInstances.Add(renderSpriteAsMesh);
    }

    public void UnregisterRenderSpriteAsMesh(RenderSpriteAsMesh renderSpriteAsMesh)
    {
        renderSpriteAsMeshInstances.Remove(renderSpriteAsMesh);
    }

    List<RenderSpriteAsMesh> renderSpriteAsMeshInstances = new List<RenderSpriteAsMesh>();

    /// <summary>
    /// The SpriteRenderer's color is updated on every change, so a mesh built later picks it up;
    /// the mesh's vertex colors are rewritten only when conversion is allowed.
    /// </summary>
    public static void SetRenderingColor(SpriteRenderer spriteRenderer, Color color)
    {
        if (spriteRenderer.color != color)
        {
            spriteRenderer.color = color;
            if (spriteRenderManagerSettings == null || !spriteRenderManagerSettings.allowSpriteToMeshConversion)
            {
                return;
            }
            RenderSpriteAsMesh renderSpriteAsMesh = spriteRenderer.GetComponent<RenderSpriteAsMesh>();
            if (renderSpriteAsMesh != null)
            {
                renderSpriteAsMesh.SetColor(color);
            }
        }
    }

    /// <summary>
    /// A new sprite needs new geometry, so the mesh is rebuilt rather than patched.
    /// </summary>
    public static void SetRenderingSprite(SpriteRenderer spriteRenderer, Sprite sprite)
    {
        if (spriteRenderer.sprite != sprite)
        {
            spriteRenderer.sprite = sprite;
            if (spriteRenderManagerSettings == null || !spriteRenderManagerSettings.allowSpriteToMeshConversion)
            {
                return;
            }
            RenderSpriteAsMesh renderSpriteAsMesh = spriteRenderer.GetComponent<RenderSpriteAsMesh>();
            if (renderSpriteAsMesh != null)
            {
                renderSpriteAsMesh.RebuildMesh();
            }
        }
    }

    /// <summary>
    /// With a RenderSpriteAsMesh present, SpriteRenderer.enabled is not a reliable answer, because
    /// mesh mode turns it off while drawing continues; the component's flag is returned instead.
    /// </summary>
    public static bool IsRenderingEnabled(SpriteRenderer spriteRenderer)
    {
        if (spriteRenderManagerSettings != null && spriteRenderManagerSettings.allowSpriteToMeshConversion)
        {
            RenderSpriteAsMesh renderSpriteAsMesh = spriteRenderer.GetComponent<RenderSpriteAsMesh>();
            if (renderSpriteAsMesh != null)
            {
                return renderSpriteAsMesh.renderingEnabled;
            }
        }
        return spriteRenderer.enabled;
    }

    /// <summary>
    /// Going through the component lets it choose which renderer to enable; otherwise the
    /// SpriteRenderer is switched directly.
    /// </summary>
    public static void SetRenderingEnabled(SpriteRenderer spriteRenderer, bool newEnabled)
    {
        if (spriteRenderManagerSettings != null && spriteRenderManagerSettings.allowSpriteToMeshConversion)
        {
            RenderSpriteAsMesh renderSpriteAsMesh = spriteRenderer.GetComponent<RenderSpriteAsMesh>();
            if (renderSpriteAsMesh != null)
            {
                renderSpriteAsMesh.SetRenderingEnabled(newEnabled);
            }
            else
            {
                spriteRenderer.enabled = newEnabled;
            }
        }
        else
        {
            spriteRenderer.enabled = newEnabled;
        }
    }

    /// <summary>
    /// While this is null, every helper falls back to plain SpriteRenderer behaviour and the switch
    /// cannot be turned on.
    /// </summary>
    public static SpriteRenderManagerSettings spriteRenderManagerSettings;
}
