/*
 * Draws a SpriteRenderer's sprite either through the SpriteRenderer itself or through a generated
 * Mesh on a child GameObject, depending on the global SpriteRenderManager.spritesAsMeshesEnabled
 * flag. Start finds a SpriteRenderManager and registers with it, so the manager can notify this
 * instance when the flag changes; OnDestroy unregisters. UpdateRenderingState builds the mesh
 * lazily, once per rebuild. It copies materials, sorting and property-block values onto the
 * child's MeshRenderer, then enables at most one of the two renderers. SpriteToMesh keeps a Simple
 * sprite's own geometry and lays a Sliced or Tiled sprite out as a nine-region grid of quads,
 * repeating regions when tiling. RebuildMesh discards everything so that the next state update
 * starts over.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

public class RenderSpriteAsMesh : MonoBehaviour
{
    /// <summary>
    /// Set by SpriteRenderManager.RegisterSpriteRenderer before Start runs; when it is left null,
    /// Start looks it up through the LUT manager.
    /// </summary>
    [HideInInspector]
    public SpriteRenderManager spriteRenderManager;

    /// <summary>
    /// Whether the sprite is drawn at all, in either form; the first UpdateRenderingState call
    /// overwrites any serialized value with the SpriteRenderer's enabled state and whether it has a
    /// sprite.
    /// </summary>
    public bool renderingEnabled;

    /// <summary>
    /// A non-null mesh is what stops UpdateRenderingState from building again, so it is created at
    /// most once between rebuilds.
    /// </summary>
    private Mesh mesh;
    private MeshFilter meshFilter;
    private MeshRenderer meshRenderer;
    private SpriteRenderer spriteRenderer;
    private GameObject meshObject;
    /// <summary>
    /// Per-vertex color list reused by SetColor and sized to the mesh's vertex count; RebuildMesh
    /// drops it because a new mesh may have a different count.
    /// </summary>
    private List<Color> meshColorsBuffer;

    public void Start()
    {
        if (spriteRenderManager == null)
        {
            // Falls back to the manager held by the CameraLutLayerManagerRenderer on the LUT
            // manager object; if neither exists, the component still draws but is never told when
            // the global flag flips.
            CameraLutLayerManagerRenderer cameraLutLayerManagerRenderer = GameUtil.LutManager ? 
                GameUtil.LutManager.GetComponent<CameraLutLayerManagerRenderer>() : null;
            if (cameraLutLayerManagerRenderer)
            {
                spriteRenderManager = cameraLutLayerManagerRenderer.spriteRenderManager;
            }
        }

        if (spriteRenderManager != null)
        {
            spriteRenderManager.RegisterRenderSpriteAsMesh(this);
        }

        UpdateRenderingState();
    }

    public void SetRenderingEnabled(bool newRenderingEnabled)
    {
        renderingEnabled = newRenderingEnabled;
        UpdateRenderingState();
    }

    /// <summary>
    /// Called on each registered instance when the global flag flips; the state update reads the
    /// new value from SpriteRenderManager.spritesAsMeshesEnabled.
    /// </summary>
    public void EnableSpritesAsMeshes(bool enabled)
    {
        UpdateRenderingState();
    }

    /// <summary>
    /// Unregistering keeps the manager's list free of destroyed instances; the generated child goes
    /// away with this GameObject because it is parented to it.
    /// </summary>
    public void OnDestroy()
    {
        if (spriteRenderManager != null)
        {
            spriteRenderManager.UnregisterRenderSpriteAsMesh(this);
        }
    }

    public void UpdateRenderingState()
    {
        // The SpriteRenderer is cached, and renderingEnabled derived from it, only once, because
        // mesh mode later disables the SpriteRenderer and re-reading enabled would switch
        // rendering off. Without a SpriteRenderer the field stays null, renderingEnabled is false
        // and no mesh is built.
        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
            renderingEnabled = spriteRenderer != null && spriteRenderer.enabled && spriteRenderer.sprite != null;
        }

        // Turning mesh mode off later keeps the mesh and child for reuse; only RebuildMesh clears
        // them.
        if (renderingEnabled && SpriteRenderManager.spritesAsMeshesEnabled && mesh == null)
        {
            mesh = SpriteToMesh(spriteRenderer);

            if (mesh != null)
            {
                // Values set on the SpriteRenderer through its property block are read here so
                // they can be written into the mesh's materials, which would otherwise lack them.
                MaterialPropertyBlock lastMaterialPropertyBlock = new MaterialPropertyBlock();
                spriteRenderer.GetPropertyBlock(lastMaterialPropertyBlock);

                Texture _MainTex = lastMaterialPropertyBlock.GetTexture("_MainTex");
                float _LutScale = lastMaterialPropertyBlock.GetFloat("_LutScale");
                float _LutOffset = lastMaterialPropertyBlock.GetFloat("_LutOffset");
                Texture _LutTex = lastMaterialPropertyBlock.GetTexture("_LutTex");
                Vector4 _MainTex_ST = lastMaterialPropertyBlock.GetVector("_MainTex_ST");

                // Parenting without keeping the world position puts the child at the sprite's
                // local origin so it follows its transform; copying the layer keeps camera culling
                // the same.
                meshObject = new GameObject(name);
                meshObject.transform.SetParent(transform, false);
                meshObject.layer = gameObject.layer;

                // Components are added only when none are cached; RebuildMesh clears these fields
                // so that a fresh child gets its own.
                if (meshFilter == null)
                {
                    meshFilter = meshObject.AddComponent<MeshFilter>();
                }
                if (meshRenderer == null)
                {
                    meshRenderer = meshObject.AddComponent<MeshRenderer>();
                }

                meshFilter.mesh = mesh;

                // Copying sorting layer and order keeps the mesh in the same draw slot among other
                // sprites.
                meshRenderer.sharedMaterials = spriteRenderer.sharedMaterials;
                meshRenderer.renderingLayerMask = spriteRenderer.renderingLayerMask;
                meshRenderer.sortingLayerName = spriteRenderer.sortingLayerName;
                meshRenderer.sortingLayerID = spriteRenderer.sortingLayerID;
                meshRenderer.sortingOrder = spriteRenderer.sortingOrder;

                for (int i = 0; i < spriteRenderer.sharedMaterials.Length; i++)
                {
                    // Renderer.materials hands out per-renderer instances, so swapping the shader
                    // and setting textures here leaves the shared material assets untouched.
                    Material material = meshRenderer.materials[i];
                    // A shader with no entry in the settings comes back unchanged, so the
                    // assignment below is skipped.
                    Shader replacementShader = SpriteRenderManager.spriteRenderManagerSettings.GetReplacementShader(material.shader);
                    if (material.shader != replacementShader)
                    {
                        material.shader = replacementShader;
                    }
                    
                    material.SetTexture("_MainTex", _MainTex);
                    material.SetFloat("_LutScale", _LutScale);
                    material.SetFloat("_LutOffset", _LutOffset);
                    material.SetTexture("_LutTex", _LutTex);

                    // A zero x scale would squash the texture to a single column of texels, so
                    // only a nonzero value replaces the material's own tiling and offset.
                    if (_MainTex_ST.x != 0f)
                    {
                        material.SetVector("_MainTex_ST", _MainTex_ST);
                    }                    
                }

                // When the accumulated scale mirrors an odd number of axes, the product is
                // negative and triangle winding appears reversed. Negating local z flips the sign
                // back without moving any vertex, since the mesh lies at z = 0. Example: lossy
                // scale (-1, 1, 1) gives -1; the child's z becomes -1 and the product becomes 1.
                Vector3 lossyScale = meshObject.transform.lossyScale;
                if (lossyScale.x * lossyScale.y * lossyScale.z < 0f)
                {
                    Vector3 localScale = meshObject.transform.localScale;
                    localScale.z = -localScale.z;
                    meshObject.transform.localScale = localScale;
                }
            }
        }

        // With rendering on, the flag chooses which of the two renderers draws; with it off, both
        // are disabled. The child object is deactivated whenever mesh mode is off, whatever
        // renderingEnabled says.
        if (spriteRenderer != null)
        {
            spriteRenderer.enabled = renderingEnabled && !SpriteRenderManager.spritesAsMeshesEnabled;
        }
        if (meshRenderer != null)
        {
            meshRenderer.enabled = renderingEnabled && SpriteRenderManager.spritesAsMeshesEnabled;
        }
        if (meshObject != null)
        {
            meshObject.SetActive(SpriteRenderManager.spritesAsMeshesEnabled);
        }
    }

    /// <summary>
    /// Writes one color to every vertex, replacing the tint that SpriteToMesh took from
    /// SpriteRenderer.color. With no mesh yet nothing happens, and a later build reads the color
    /// from the SpriteRenderer instead.
    /// </summary>
    public void SetColor(Color color)
    {
        if (mesh != null)
        {
            if (meshColorsBuffer == null)
            {
                // Created on first use with both capacity and contents at the vertex count, so the
                // loop below only overwrites entries.
                meshColorsBuffer = new List<Color>(mesh.vertexCount);
                meshColorsBuffer.AddRange(new Color[mesh.vertexCount]);
            }
            for (int i = 0; i < meshColorsBuffer.Count; i++)
            {
                meshColorsBuffer[i] = color;
            }
            mesh.SetColors(meshColorsBuffer);
        }        
    }

    /// <summary>
    /// Clearing every field first is what makes the null checks in UpdateRenderingState recreate
    /// the mesh, child and components from the SpriteRenderer's current sprite. The cached
    /// SpriteRenderer and renderingEnabled are kept.
    /// </summary>
    public void RebuildMesh()
    {
        meshColorsBuffer = null;
        Destroy(mesh);
        mesh = null;
        Destroy(meshObject);
        meshObject = null;
        meshFilter = null;
        meshRenderer = null;
        UpdateRenderingState();
    }

    /// <summary>
    /// Unit-square corners in the order (0,0), (0,1), (1,0), (1,1), used as lerp factors for both
    /// positions and UVs; the Vector3 entries convert to Vector2 and drop z.
    /// </summary>
    static List<Vector2> quadUvs = new List<Vector2>()
    {
        new Vector2(0, 0),
        new Vector2(0, 1),
        new Vector3(1, 0),
        new Vector3(1, 1),
    };
    /// <summary>
    /// Two triangles over those corners, bottom-left, top-left, top-right and bottom-left,
    /// top-right, bottom-right, both clockwise when viewed with x right and y up.
    /// </summary>
    static List<int> quadTriangles = new List<int>()
    {
        0, 1, 3,
        0, 3, 2,
    };

    /// <summary>
    /// Indices are offset by the vertex count found before the call, so many quads can share the
    /// same lists. Each corner lerps between the min and max of both bounds; with meshBounds
    /// (0,0)-(2,1), corner (0,1) lands at (0,1) and corner (1,1) at (2,1).
    /// </summary>
    static void AppendQuad(List<Vector3> vertices, List<Vector2> uvs, List<int> triangles, Bounds meshBounds, Bounds uvBounds)
    {
        int baseVertexIndex = vertices.Count;
        for (int i = 0; i < quadTriangles.Count; i++)
        {
            triangles.Add(quadTriangles[i] + baseVertexIndex);
        }
        for (int i = 0; i < quadUvs.Count; i++)
        {
            vertices.Add(new Vector3(Mathf.Lerp(meshBounds.min.x, meshBounds.max.x, quadUvs[i].x), Mathf.Lerp(meshBounds.min.y, meshBounds.max.y, quadUvs[i].y)));
            uvs.Add(new Vector3(Mathf.Lerp(uvBounds.min.x, uvBounds.max.x, quadUvs[i].x), Mathf.Lerp(uvBounds.min.y, uvBounds.max.y, quadUvs[i].y)));
        }
    }
    /// <summary>
    /// Cuts meshBounds into ceil(numRepeats) cells per axis, each showing the whole uvBounds except
    /// the last. The last cell's UV range is cut to the leftover fraction, so the texture is
    /// cropped rather than squeezed. Regions with zero width or height, such as a side without a
    /// border, add nothing.
    /// </summary>
    static void AppendRepeatedQuad(List<Vector3> vertices, List<Vector2> uvs, List<int> triangles, Bounds meshBounds, Bounds uvBounds, Vector2 numRepeats)
    {
        if (meshBounds.extents.x > 0f && meshBounds.extents.y > 0f)
        {
            // Example: a size of 5 along x with 2.5 repeats gives cells 2 wide. The loop runs x =
            // 0, 1, 2, and the last cell spans 4 to 5 with base11.x clamped to 2.5, so
            // quadUVScale.x is 0.5 and only half the UV width is used.
            Vector2 reptMeshSize = meshBounds.size / numRepeats;
            for (float x = 0f; x < numRepeats.x; x++)
            {
                for (float y = 0f; y < numRepeats.y; y++)
                {
                    Vector2 base00 = new Vector2(x, y);
                    Vector2 base11 = Vector2.Min(base00 + Vector2.one, numRepeats);
                    Vector2 quadUVScale = new Vector2(Mathf.InverseLerp(x, x + 1f, base11.x), Mathf.InverseLerp(y, y + 1f, base11.y));
                    Bounds meshBoundsSub = BoundsFromMinMax((Vector2)meshBounds.min + reptMeshSize * base00, (Vector2)meshBounds.min + reptMeshSize * base11);
                    Bounds uvBoundsSub = BoundsFromMinMax(uvBounds.min, (Vector2)uvBounds.min + (Vector2)uvBounds.size * quadUVScale);
                    AppendQuad(vertices, uvs, triangles, meshBoundsSub, uvBoundsSub);
                }
            }
        }
    }

    /// <summary>
    /// Like Mathf.InverseLerp but without clamping, so values outside from..to give fractions below
    /// 0 or above 1.
    /// </summary>
    public static float InverseLerpUnclamped(float from, float to, float value)
    {
        return (value - from) / (to - from);
    }

    /// <summary>
    /// Bounds only has a center-and-size constructor, so min and max are set afterwards.
    /// </summary>
    public static Bounds BoundsFromMinMax(Vector3 min, Vector3 max)
    {
        Bounds bounds = new Bounds();
        bounds.SetMinMax(min, max);
        return bounds;
    }

    /// <summary>
    /// Builds the mesh in the sprite's local units with the pivot at the origin, then applies flipX
    /// and flipY and bakes in the renderer's color. Simple mode copies the sprite's own geometry;
    /// Sliced and Tiled compute a nine-region layout sized to spriteRenderer.size.
    /// </summary>
    private static Mesh SpriteToMesh(SpriteRenderer spriteRenderer)
    {
        List<Vector3> vertices;
        List<Vector2> uvs;
        List<int> triangles;
        if (spriteRenderer.drawMode == SpriteDrawMode.Simple)
        {
            // Sprite vertices are 2D and its triangle indices are ushort, so both are widened to
            // the types the Mesh setters take.
            vertices = System.Array.ConvertAll(spriteRenderer.sprite.vertices, i => (Vector3)i).ToList();
            uvs = spriteRenderer.sprite.uv.ToList();
            triangles = System.Array.ConvertAll(spriteRenderer.sprite.triangles, i => (int)i).ToList();
        }
        else
        {
            // Reference: https://blogs.unity3d.com/2019/06/12/how-to-render-sliced-and-tiled-sprites-using-the-new-2d-renderer/
            var quadVertices = spriteRenderer.sprite.vertices;
            var quadUVs = spriteRenderer.sprite.uv;

            vertices = new List<Vector3>();
            uvs = new List<Vector2>();
            triangles = new List<int>();

            // Bottom-left corner of the drawn area: the pivot as a fraction of the sprite rect,
            // scaled to the renderer size and negated. Example: pivot (16,16) in a 32x32 rect with
            // size (3,2) gives (-1.5,-1), and the bounds then reach (1.5,1).
            var adaptiveTotalSize = -spriteRenderer.sprite.pivot * spriteRenderer.size / spriteRenderer.sprite.rect.size;
            var adaptiveTotalBounds = new Bounds(adaptiveTotalSize, Vector2.zero);
            adaptiveTotalBounds.Encapsulate(spriteRenderer.size + adaptiveTotalSize);

            // Bounds of the sprite's own vertices and UVs, which can be tighter than the sprite's
            // bounds when its mesh does not cover the full rect.
            var nonAdaptUVBounds = new Bounds(quadUVs[0], Vector2.zero);
            var nonAdaptVertBounds = new Bounds(quadVertices[0], Vector2.zero);
            for (int i = 1; i < quadVertices.Length; i++)
            {
                nonAdaptUVBounds.Encapsulate(quadUVs[i]);
                nonAdaptVertBounds.Encapsulate(quadVertices[i]);
            }

            // Where the sprite's bounds fall relative to its vertex bounds, as unclamped
            // fractions; lerping the UV bounds by them extends the UVs linearly to the whole
            // sprite. Example: vertices spanning -0.5..0.5 in x against sprite bounds -1..1 give
            // -0.5 and 1.5, turning UVs 0.25..0.75 into 0..1.
            var adaptVertexMin = new Vector2(
                InverseLerpUnclamped(nonAdaptVertBounds.min.x, nonAdaptVertBounds.max.x, spriteRenderer.sprite.bounds.min.x), 
                InverseLerpUnclamped(nonAdaptVertBounds.min.y, nonAdaptVertBounds.max.y, spriteRenderer.sprite.bounds.min.y));
            var adaptVertexMax = new Vector2(
                InverseLerpUnclamped(nonAdaptVertBounds.min.x, nonAdaptVertBounds.max.x, spriteRenderer.sprite.bounds.max.x), 
                InverseLerpUnclamped(nonAdaptVertBounds.min.y, nonAdaptVertBounds.max.y, spriteRenderer.sprite.bounds.max.y));

            var adaptPosMin = new Vector2(
                Mathf.LerpUnclamped(nonAdaptUVBounds.min.x, nonAdaptUVBounds.max.x, adaptVertexMin.x),
                Mathf.LerpUnclamped(nonAdaptUVBounds.min.y, nonAdaptUVBounds.max.y, adaptVertexMin.y));
            var adaptPosMax = new Vector2(
                Mathf.LerpUnclamped(nonAdaptUVBounds.min.x, nonAdaptUVBounds.max.x, adaptVertexMax.x),
                Mathf.LerpUnclamped(nonAdaptUVBounds.min.y, nonAdaptUVBounds.max.y, adaptVertexMax.y));
            var adaptPosBounds = BoundsFromMinMax(adaptPosMin, adaptPosMax);

            // Sprite.border holds left, bottom, right and top in pixels, so this vector is the
            // min-side border and the next one the max-side border, both converted to world units.
            var borderTL = new Vector2(spriteRenderer.sprite.border.x, spriteRenderer.sprite.border.y) / spriteRenderer.sprite.pixelsPerUnit;
            var borderBR = new Vector2(spriteRenderer.sprite.border.z, spriteRenderer.sprite.border.w) / spriteRenderer.sprite.pixelsPerUnit;

            // When the drawn size is smaller than both borders together, the borders shrink by the
            // same ratio so they still fit. Example: width 1 with borders 0.75 + 0.75 gives 0.667,
            // leaving borders of 0.5 and no center. When the size exceeds the borders, the scale
            // stays 1.
            var adaptBorderRatio = adaptiveTotalBounds.size / (borderTL + borderBR);
            var adaptBorderScale = Vector2.Min(Vector2.one, adaptBorderRatio);

            var internalBounds = BoundsFromMinMax(
                (Vector2)adaptiveTotalBounds.min + borderTL * adaptBorderScale,
                (Vector2)adaptiveTotalBounds.max - borderBR * adaptBorderScale);

            // The same borders as fractions of the sprite rect; they inset the full-sprite UV
            // range down to the center region's UVs.
            var borderTLUV = new Vector2(spriteRenderer.sprite.border.x, spriteRenderer.sprite.border.y) / spriteRenderer.sprite.rect.size;
            var borderBRUV = new Vector2(spriteRenderer.sprite.border.z, spriteRenderer.sprite.border.w) / spriteRenderer.sprite.rect.size;

            var internalUVBounds = BoundsFromMinMax(
                (Vector2)adaptPosBounds.min + (Vector2)adaptPosBounds.size * borderTLUV,
                (Vector2)adaptPosBounds.max - (Vector2)adaptPosBounds.size * borderBRUV);

            var repeatRatio = Vector2.one; // regular Scale9Grid scales everything up to fit.
            var internalRepeatRatio = Vector2.one; // regular Scale9Grid scales everything up to fit.
            
            if (spriteRenderer.drawMode == SpriteDrawMode.Tiled)
            {
                // Size of the source sprite's center region in world units, which is one tile.
                // Example: a 32-pixel sprite at 32 pixels per unit with 8-pixel borders on both
                // sides gives 1 - 0.5 = 0.5, so a center 1.75 wide needs 3.5 tiles.
                var tileArea = spriteRenderer.sprite.rect.size / spriteRenderer.sprite.pixelsPerUnit - (borderTL + borderBR);
                internalRepeatRatio = internalBounds.size / tileArea;

                if (spriteRenderer.tileMode == SpriteTileMode.Adaptive)
                {
                    // This determines how easy it is for an object to snap to integer tiling.
                    // When the number is high, it feels difficult to snap to full tiling.
                    // See adaptiveModeThreshold: https://docs.unity3d.com/ScriptReference/SpriteRenderer-adaptiveModeThreshold.html
                    var floorTile = new Vector2(Mathf.Floor(internalRepeatRatio.x), Mathf.Floor(internalRepeatRatio.y));
                    // The fractional leftover is divided by tileArea and compared with
                    // adaptiveModeThreshold: below it the count rounds down, otherwise up, and
                    // never below one tile. Example with tileArea 0.5 and threshold 0.5: 3.1
                    // leaves 0.2 and gives ceil(2.1) = 3; 3.5 leaves 1.0 and becomes 4; an exact 3
                    // stays 3. Whole counts make each tile stretch evenly.
                    var tileOverflow = (internalRepeatRatio - floorTile) / tileArea;
                    var tileThresholdMargin =
                        new Vector2(
                            tileOverflow.x > 0 && spriteRenderer.adaptiveModeThreshold > tileOverflow.x ? -1 : 0,
                            tileOverflow.y > 0 && spriteRenderer.adaptiveModeThreshold > tileOverflow.y ? -1 : 0);
                    internalRepeatRatio.x = Mathf.Max(Mathf.Ceil(internalRepeatRatio.x + tileThresholdMargin.x), 1);
                    internalRepeatRatio.y = Mathf.Max(Mathf.Ceil(internalRepeatRatio.y + tileThresholdMargin.y), 1);
                }
                else
                {
                    // In continuous tiling the border regions repeat by the shrink scale, so a
                    // border squeezed to 0.667 shows two thirds of its texture instead of being
                    // compressed.
                    repeatRatio = adaptBorderScale;
                }
            }

            // In total there are 9 regions. corner regions have no repeats.
            // Mid regions have horizontal repeats.
            // Center region has both horizontal and vertical repeats. (most expensive)
            // The repeat ratios determine how many times these regions repeat.

            var offsetXArray = new Vector2[] { adaptiveTotalBounds.min, internalBounds.min, internalBounds.max, adaptiveTotalBounds.max };
            // offsetXArray holds the four mesh-space edges along each axis and offsetYArray the
            // matching UV edges; UVRepeatArray gives the repeat counts for the outer, center and
            // outer bands.
            var offsetYArray = new Vector2[] { adaptPosBounds.min, internalUVBounds.min, internalUVBounds.max, adaptPosBounds.max };
            var UVRepeatArray = new Vector2[] { repeatRatio, internalRepeatRatio, repeatRatio };

            for (int x = 0; x < 3; x++)
            {
                for (int y = 0; y < 3; y++)
                {
                    // Cell (x, y) takes its column edges from entries x and x+1 and its row edges
                    // from entries y and y+1; cell (1,1) is the center, bounded by internalBounds
                    // and internalUVBounds.
                    var canvasBounds = BoundsFromMinMax(
                        new Vector2(offsetXArray[x].x, offsetXArray[y].y),
                        new Vector2(offsetXArray[x + 1].x, offsetXArray[y + 1].y));
                    var textureBounds = BoundsFromMinMax(
                        new Vector2(offsetYArray[x].x, offsetYArray[y].y),
                        new Vector2(offsetYArray[x + 1].x, offsetYArray[y + 1].y));
                    // A top or bottom edge cell therefore repeats horizontally like the center and
                    // vertically like a corner.
                    var quadUVRepeats = new Vector2(UVRepeatArray[x].x, UVRepeatArray[y].y);

                    AppendRepeatedQuad(vertices, uvs, triangles, canvasBounds, textureBounds, quadUVRepeats);
                }
            }
        }
        // Flipping negates coordinates around the pivot at the origin. A single flipped axis
        // mirrors the mesh and reverses every triangle's winding, which reversing the whole index
        // list restores; flipping both axes is a half turn and keeps the winding.
        var flip = new Vector2(spriteRenderer.flipX ? -1 : 1, spriteRenderer.flipY ? -1 : 1);
        if (flip != Vector2.one)
        {
            for (int i = 0; i < vertices.Count; i++)
            {
                vertices[i] = (Vector2)vertices[i] * flip;
            }
            if (flip.x * flip.y < 0)
            {
                triangles.Reverse();
            }
        }
        // Each vertex starts with the renderer's current color; SetColor later overwrites these
        // values in place.
        var color = spriteRenderer.color;
        var colors = new List<Color>(vertices.Count);
        for (int i = 0; i < vertices.Count; i++)
        {
            colors.Add(color);
        }
        // The new mesh is kept by the caller in the mesh field and destroyed in RebuildMesh.
        Mesh mesh = new Mesh();
        mesh.name = spriteRenderer.name;
        mesh.SetVertices(vertices);
        mesh.SetColors(colors);
        mesh.SetUVs(0, uvs);
        mesh.SetTriangles(triangles, 0);
        return mesh;
    }
}
