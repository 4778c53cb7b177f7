/*
 * Renders a stack of depth layers, each described by a CameraLutDefine, through a secondary LUT
 * camera into temporary render targets, then blits the composited image to the camera target with
 * optional screen effects. PerformRender drives one frame. It refreshes per-renderer rendering
 * layer masks via UpdateRenderingLayers and allocates targets. It then walks the defines from the
 * last index to the first, setting clipping, parallax zoom, LUT and light state for each before
 * drawing the renderers that carry that layer's bit. RenderInside draws the same layers from a
 * camera lifted 1000 units into separate inside textures, and CalculateLightInformation draws
 * light objects into half-resolution textures bound as _LightTex. All commands go through
 * ScopedCommandBuffer, whose flush points decide when queued commands run relative to the
 * context's DrawRenderers calls, and later steps rely on the shader keywords and extraLutEnabled
 * flags that earlier steps leave set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Experimental.Rendering;
using Object = UnityEngine.Object;

/// <summary>
/// Expects a CameraLutLayerManager on the same GameObject; Awake copies that component's three
/// cameras and reads its sprite settings.
/// </summary>
public class CameraLutLayerManagerRenderer : MonoBehaviour
{
    /// <summary>
    /// Filled in Awake from the sibling component rather than assigned in the inspector.
    /// </summary>
    [HideInInspector]
    public CameraLutLayerManager layerManager;
    /// <summary>
    /// Only created in Awake when sprite-to-mesh conversion is allowed and stays null otherwise;
    /// both sprite registration paths check for null before using it.
    /// </summary>
    [HideInInspector]
    public SpriteRenderManager spriteRenderManager;

    /// <summary>
    /// When true, each scope gets its own pooled command buffer, executed on dispose, plus detailed
    /// profiler samples. When false, scopes share one buffer that is only flushed by scopes created
    /// with executeAndClear.
    /// </summary>
    public bool debugShowDetailedCommandScopes = true;

    public bool enableBlitlessRenderingInLowQualityMode = true;
    /// <summary>
    /// Set to true at the start of each PerformRender. It picks between drawing layers in place in
    /// the colour buffer and blitting each layer through intermediate textures.
    /// </summary>
    private bool enableBlitlessRendering;

    /// <summary>
    /// Gates the scissor rects that limit reflection blits and alpha clears to the area from the
    /// bottom of the view up to the reflection height.
    /// </summary>
    private bool enableReflectionScissor = true;

    public bool disableSunVFXInLowQualityMode;
    /// <summary>
    /// In LOW quality with this on, the inside shadow texture is created without mip maps.
    /// </summary>
    public bool disableMipMapsInLowQualityMode = true;

    /// <summary>
    /// In LOW quality with this on, plain layers processed before the first layer that needs full
    /// resolution draw into the scaled-down buffers.
    /// </summary>
    public bool useLowResolutionLayersInLowQualityMode = true;
    /// <summary>
    /// Gives the low-resolution temporaries 2x MSAA instead of none.
    /// </summary>
    public bool useMSAAOnLowresolutionLayers = false;

    /// <summary>
    /// Half of a full resolution render will be 0.5, but we want to aim for more than that to maintain detail.
    /// </summary>
    public float lowResolutionLayerScale = 0.7f;

    /// <summary>
    /// Shader property IDs are resolved once per type. The matching RenderTargetIdentifiers name
    /// temporary targets that PerformRender allocates with GetTemporaryRT and releases in its
    /// finally block.
    /// </summary>
    private static int m_ColorRTHQid = Shader.PropertyToID("_TempTextureHQ");
    private static RenderTargetIdentifier m_ColorRTHQ = new RenderTargetIdentifier(m_ColorRTHQid);
    private static int m_ColorRTLQid = Shader.PropertyToID("_TempTextureLQ");
    private static RenderTargetIdentifier m_ColorRTLQ = new RenderTargetIdentifier(m_ColorRTLQid);
    private static int m_LightRTid = Shader.PropertyToID("_LightTexture");
    private static RenderTargetIdentifier m_LightRT = new RenderTargetIdentifier(m_LightRTid);
    private static int m_PseudoInsideLightRTid = Shader.PropertyToID("_PseudoInsideLightTexture");
    private static RenderTargetIdentifier m_PseudoInsideLightRT = new RenderTargetIdentifier(m_PseudoInsideLightRTid);
    private static int m_PseudoInsideLayerLightRTid = Shader.PropertyToID("_PseudoInsideLayerLightTexture");
    private static RenderTargetIdentifier m_PseudoInsideLayerLightRT = new RenderTargetIdentifier(m_PseudoInsideLayerLightRTid);
    private static int m_InsideTempRTid = Shader.PropertyToID("_InsideTemp");
    private static RenderTargetIdentifier m_InsideTempRT = new RenderTargetIdentifier(m_InsideTempRTid);
    private static int m_TempOutputRTid = Shader.PropertyToID("_TempOutput");
    private static RenderTargetIdentifier m_TempOutputRT = new RenderTargetIdentifier(m_TempOutputRTid);
    private static int m_TempOutputRTLQid = Shader.PropertyToID("_TempOutputLQ");
    private static RenderTargetIdentifier m_TempOutputRTLQ = new RenderTargetIdentifier(m_TempOutputRTLQid);

    /// <summary>
    /// IDs of global shader properties that this renderer sets on command buffers.
    /// </summary>
    private static int _LightTexId = Shader.PropertyToID("_LightTex");
    private static int _InsideTexId = Shader.PropertyToID("_InsideTex");
    private static int _PseudoInsideTexId = Shader.PropertyToID("_PseudoInsideTex");
    private static int _BehindBoatTexId = Shader.PropertyToID("_BehindBoatTex");
    private static int _InsideShadowTexId = Shader.PropertyToID("_InsideShadowTex");
    private static int _VolumeLightTexId = Shader.PropertyToID("_VolumeLightTex");
    private static int _VolumeLightOccluderTexId = Shader.PropertyToID("_VolumeLightOccluderTex");
    private static int _HighestReflectionPointId = Shader.PropertyToID("_HighestReflectionPoint");
    private static int _ReflectionPointId = Shader.PropertyToID("_ReflectionPoint");
    private static int _SunViewportSpacePositionId = Shader.PropertyToID("_SunViewportSpacePosition");
    private static int _SunOcclusionTextureId = Shader.PropertyToID("_SunOcclusionTexture");
    private static int _LightObjectBlend1Id = Shader.PropertyToID("_LightObjectBlend1");
    private static int _LightObjectBlend2Id = Shader.PropertyToID("_LightObjectBlend2");
    private static int _LightObjectAdditiveBlend2Id = Shader.PropertyToID("_LightObjectAdditiveBlend2");
    private static int _LightObjectBlend3Id = Shader.PropertyToID("_LightObjectBlend3");
    private static int _LightObjectBlend4Id = Shader.PropertyToID("_LightObjectBlend4");
    private static int _LightObjectBlendOpId = Shader.PropertyToID("_LightObjectBlendOp");
    private static int _GlobalLightModifierId = Shader.PropertyToID("_GlobalLightModifier");



    /// <summary>
    /// Reflected handle to Canvas's non-public static willRenderCanvases field. PerformRender
    /// stores its value, sets it to null while rendering, and puts the stored value back in its
    /// finally block.
    /// </summary>
    private System.Reflection.FieldInfo canvasHackField = typeof(Canvas).GetField("willRenderCanvases", BindingFlags.NonPublic | BindingFlags.Static);

    /// <summary>
    /// Copied from the layer manager in Awake: the source view, the camera moved and zoomed per
    /// layer, and the camera that draws light objects.
    /// </summary>
    private Camera _srcCamera;
    private Camera _lutCamera;
    private Camera _lightCamera;

    /// <summary>
    /// Reused scratch lists of renderers whose rendering layer mask must be recalculated;
    /// _tempRenderers is emptied after each update.
    /// </summary>
    private List<Renderer> _tempRenderers = new List<Renderer>();
    private List<Renderer> _tempChildRenderers = new List<Renderer>();

    /// <summary>
    /// The source camera's tk2dCamera component, which supplies the zoom factor, the screen camera
    /// and the bottom-clipped projection.
    /// </summary>
    private tk2dCamera tk2dCam;

    /// <summary>
    /// Updaters whose PerformLayerMasksUpdateCheck is polled on each update while layers are up to
    /// date.
    /// </summary>
    private readonly List<RenderingLayerMaskUpdater> _renderingLayerMaskUpdaters = new List<RenderingLayerMaskUpdater>();
    /// <summary>
    /// Updaters processed once on the next up-to-date update, marked updated, and then dropped from
    /// this list.
    /// </summary>
    private readonly List<RenderingLayerMaskUpdater> _oneShotRenderingLayerMaskUpdaters = new List<RenderingLayerMaskUpdater>();

    private const string bufferName = "Camera Lut Layer Manager Renderer";
    /// <summary>
    /// Shared buffer used by every scope when detailed scopes are off; commands pile up here until
    /// a scope flushes it.
    /// </summary>
    private CommandBuffer buffer;
    /// <summary>
    /// Context of the frame being rendered. Scopes execute their buffers on it, so it must be
    /// assigned before the first scope is disposed.
    /// </summary>
    private ScriptableRenderContext currentContext;

    /// <summary>
    /// The first entry is the primary pass of the drawing settings; the remaining entries are added
    /// as extra pass names.
    /// </summary>
    private ShaderTagId[] shaderTagIds;

    /// <summary>
    /// Per-define depth ranges and masks, rebuilt on every update that has renderers to assign, and
    /// reallocated only when the define count changes.
    /// </summary>
    private LayerUpdateData[] _layerUpdateData;

    /// <summary>
    /// Rebuilt in each PerformRender and shared with RenderInside and CalculateLightInformation,
    /// which each set renderingLayerMask and layerMask immediately before their DrawRenderers
    /// calls.
    /// </summary>
    private DrawingSettings opaqueDrawSettings;
    private FilteringSettings opaqueFilterSettings;
    private FilteringSettings transparentFilterSettings;
    private DrawingSettings transparentDrawSettings;
    /// <summary>
    /// Index of the define whose light texture RenderInside already produced in its pseudo-inside
    /// step, or -1 when none. It is reset each frame before the inside pass can run.
    /// </summary>
    private int _pseudoInsideLightLayerIndex = -1;


    /// <summary>
    /// Looks up cameras and components once. When the settings allow sprite-to-mesh conversion, it
    /// also adds a SpriteRenderManager and a profiler component and turns off SRP batching, which
    /// is a global graphics setting that affects all cameras.
    /// </summary>
    void Awake()
    {
        layerManager = GetComponent<CameraLutLayerManager>();

        _srcCamera = layerManager._srcCamera;
        _lutCamera = layerManager._lutCamera;
        _lightCamera = layerManager._lightCamera;

        tk2dCam = _srcCamera.GetComponent<tk2dCamera>();

        shaderTagIds = new[]
        {
            new ShaderTagId("SRPDefaultUnlit"),
            new ShaderTagId("StencilOnly")
        };

        buffer = new CommandBuffer
        {
            name = bufferName
        };

        if (layerManager != null && layerManager.spriteRenderManagerSettings != null && layerManager.spriteRenderManagerSettings.allowSpriteToMeshConversion)
        {
            // Editor workflow - enable this when needed to convert sprite renderers to mesh renderers.
            SpriteRenderManager.spriteRenderManagerSettings = layerManager.spriteRenderManagerSettings;

            spriteRenderManager = gameObject.AddComponent<SpriteRenderManager>();

            gameObject.AddComponent<SRPBatcherProfiler>();

            GraphicsSettings.useScriptableRenderPipelineBatching = false;
        }
    }

    /// <summary>
    /// Convenience factory for a named scope; see ScopedCommandBuffer for when the queued commands
    /// actually execute.
    /// </summary>
    private ScopedCommandBuffer CommandBufferScope(string scopeName, bool executeAndClear = false)
    {
        return new ScopedCommandBuffer(this, scopeName, executeAndClear);
    }

    /// <summary>
    /// Renders one frame of all layers with the given context. It submits that context itself in
    /// its finally block, which runs even when a step throws.
    /// </summary>
    public void PerformRender(ScriptableRenderContext context)
    {
        enableBlitlessRendering = true;

        // Sun effects run unless the game flag disables them, or unless the low-quality option is
        // on and quality is LOW.
        bool renderSunVFX = !GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_DISABLE_SUN_FX) && (!disableSunVFXInLowQualityMode || GameUtil.GraphicsQualitySetting != GraphicsQuality.LOW);



        // Stored before any scope is created, because disposing a scope executes buffers on it.
        currentContext = context;

        // Refreshes renderer rendering layer masks first, so the culling and filtering below see
        // the current per-layer bits.
        UpdateRenderingLayers();

        ActionDelegateOverride.Invoke(layerManager.BeforeRender);

        layerManager.UpdateWaterColor(0);
        layerManager.UpdateWaterColor(1);
        layerManager.UpdateWaterColor(2);

        // Counts draw passes this frame. It is incremented for each layer, each inside draw and
        // each light pass.
        layerManager._debugRenderCount = 0;

        #region RenderTexture Setup

        // Zoom is read once, so every layer, inside pass and culling call this frame uses the same
        // value.
        var currentZoom = tk2dCam.ZoomFactor;

        int screenPixelWidth = _srcCamera.scaledPixelWidth;
        int screenPixelHeight = _srcCamera.scaledPixelHeight;

        // Full-resolution target: 24-bit depth, no MSAA, and sRGB read/write when the project uses
        // linear colour space.
        var renderTextureDescriptor = new RenderTextureDescriptor(screenPixelWidth, screenPixelHeight)
        {
            colorFormat = RenderTextureFormat.Default,
            depthBufferBits = 24,
            sRGB = QualitySettings.activeColorSpace == ColorSpace.Linear,
            msaaSamples = 1,
            enableRandomWrite = false
        };

        // Light targets are half size on each axis, so 1920x1080 gives 960x540.
        // CalculateLightInformation computes its viewport with the same halving.
        var lightRenderTextureDescriptor = renderTextureDescriptor;
        lightRenderTextureDescriptor.width /= 2;
        lightRenderTextureDescriptor.height /= 2;

        // Low-res targets scale both axes by lowResolutionLayerScale and round the result; at 0.7,
        // 1920x1080 gives 1344x756.
        var lowResRenderTextureDescriptor = renderTextureDescriptor;
        lowResRenderTextureDescriptor.width = Mathf.RoundToInt(screenPixelWidth * lowResolutionLayerScale);
        lowResRenderTextureDescriptor.height = Mathf.RoundToInt(screenPixelHeight * lowResolutionLayerScale);
        lowResRenderTextureDescriptor.msaaSamples = useMSAAOnLowresolutionLayers ? 2 : 1;

        // SortingSettings is a struct, so later changes to its criteria affect only the settings
        // it is copied into afterwards.
        var drawSortingSettings = new SortingSettings(_lutCamera)
        {
            criteria = SortingCriteria.CommonOpaque | SortingCriteria.RenderQueue
        };

        opaqueDrawSettings = new DrawingSettings(shaderTagIds[0], drawSortingSettings);

        // Each extra tag becomes an additional pass index, so objects with either pass name are
        // drawn.
        for (int i = 1; i < shaderTagIds.Length; i++)
            opaqueDrawSettings.SetShaderPassName(i, shaderTagIds[i]);

        // Built with the full range and then narrowed to the opaque range. All flags set before
        // the copy below are inherited by the transparent settings.
        opaqueFilterSettings = new FilteringSettings(RenderQueueRange.all);
        opaqueDrawSettings.enableDynamicBatching = true;
        opaqueDrawSettings.enableInstancing = true;
        opaqueFilterSettings.renderQueueRange = RenderQueueRange.opaque;


        // Both are structs, so these are copies; changing the transparent sort order and queue
        // range leaves the opaque settings as they are.
        transparentFilterSettings = opaqueFilterSettings;
        transparentDrawSettings = opaqueDrawSettings;

        drawSortingSettings.criteria = SortingCriteria.CommonTransparent | SortingCriteria.RenderQueue | SortingCriteria.OptimizeStateChanges;
        transparentDrawSettings.sortingSettings = drawSortingSettings;
        transparentFilterSettings.renderQueueRange = RenderQueueRange.transparent;

        // Cleared before the inside pass can set it, so an index from an earlier frame never
        // redirects a layer's light texture.
        _pseudoInsideLightLayerIndex = -1;

        // The outer scope opens the frame's profiler sample with alwaysSetSampleName, and the
        // finally block closes it the same way, so the sample stays balanced even with detailed
        // scopes off.
        using (var bufferScoper = CommandBufferScope(bufferName))
        {
            bufferScoper.BeginSample(true);

            // Temporaries are allocated per frame and released in the finally block. The
            // InsideTemp release there uses the same condition as its allocation here.
            bufferScoper.cmd.GetTemporaryRT(m_ColorRTHQid, renderTextureDescriptor); // Inside
            bufferScoper.cmd.GetTemporaryRT(m_ColorRTLQid, lowResRenderTextureDescriptor, FilterMode.Bilinear); // Inside
            if(!enableBlitlessRendering)
                bufferScoper.cmd.GetTemporaryRT(m_InsideTempRTid, renderTextureDescriptor); // Inside Temp

            // Light Temp's
            bufferScoper.cmd.GetTemporaryRT(m_LightRTid, lightRenderTextureDescriptor, FilterMode.Bilinear);
            bufferScoper.cmd.GetTemporaryRT(m_PseudoInsideLightRTid, lightRenderTextureDescriptor, FilterMode.Bilinear);
            bufferScoper.cmd.GetTemporaryRT(m_PseudoInsideLayerLightRTid, lightRenderTextureDescriptor, FilterMode.Bilinear);

            bufferScoper.cmd.GetTemporaryRT(m_TempOutputRTid, renderTextureDescriptor);
            bufferScoper.cmd.GetTemporaryRT(m_TempOutputRTLQid, lowResRenderTextureDescriptor, FilterMode.Bilinear);

            bool useMipMaps = !disableMipMapsInLowQualityMode || GameUtil.GraphicsQualitySetting != GraphicsQuality.LOW;
            // Divisor for the volume light and sun occluder sizes: 4 in LOW quality, otherwise 2.
            // The division is on ints, so it truncates before RoundToInt; for example, 1366/4
            // gives 341.
            int renduceLightTexturesSizesScale = GameUtil.GraphicsQualitySetting == GraphicsQuality.LOW ? 4 : 2;
            #region Temps

            // Persistent textures live on the layer manager. The current texture is passed in and
            // the returned one is stored back, so the call can hand back the same texture or a new
            // one for the current size.
            layerManager._insideTexture = layerManager.CreateOrUpdateRenderTexture("Inside Texture", layerManager._insideTexture, screenPixelWidth, screenPixelHeight, 24,
                RenderTextureFormat.Default, false);

            layerManager._behindBoatTexture = layerManager.CreateOrUpdateRenderTexture("Behind Boat Texture", layerManager._behindBoatTexture, screenPixelWidth, screenPixelHeight, 24,
                RenderTextureFormat.Default, false);

            layerManager._insideShadowTexture = layerManager.CreateOrUpdateRenderTexture("Inside Shadow Texture", layerManager._insideShadowTexture, screenPixelWidth, screenPixelHeight, 24,
                RenderTextureFormat.Default, useMipMaps);

            // Pseudo inside only gets its own texture in the blit path; blitless mode points
            // _PseudoInsideTex at the inside texture instead.
            if (!enableBlitlessRendering)
            {
                layerManager._pseudoInsideTexture = layerManager.CreateOrUpdateRenderTexture("Pseudo Inside Texture", layerManager._pseudoInsideTexture, screenPixelWidth, screenPixelHeight, 24,
                    RenderTextureFormat.Default, false);
            }

            layerManager._volumeLightTexture = layerManager.CreateOrUpdateRenderTexture("Volume Light Texture", layerManager._volumeLightTexture,
            Mathf.RoundToInt(screenPixelWidth / renduceLightTexturesSizesScale), Mathf.RoundToInt(screenPixelHeight / renduceLightTexturesSizesScale), 0,
                RenderTextureFormat.Default, false);

            layerManager._sunOccluderTexture = layerManager.CreateOrUpdateRenderTexture("Sun Occluder Texture", layerManager._sunOccluderTexture,
            Mathf.RoundToInt(screenPixelWidth / renduceLightTexturesSizesScale), Mathf.RoundToInt(screenPixelHeight / renduceLightTexturesSizesScale), 24,
                RenderTextureFormat.Default, false);
            #endregion

            #region Texture Mapping
            // Bound as globals once per frame, so every shader pass below can sample them by name.
            bufferScoper.cmd.SetGlobalTexture(_InsideTexId, layerManager._insideTexture);
            bufferScoper.cmd.SetGlobalTexture(_BehindBoatTexId, layerManager._behindBoatTexture);
            bufferScoper.cmd.SetGlobalTexture(_InsideShadowTexId, layerManager._insideShadowTexture);
            bufferScoper.cmd.SetGlobalTexture(_VolumeLightTexId, layerManager._volumeLightTexture);
            bufferScoper.cmd.SetGlobalTexture(_VolumeLightOccluderTexId, layerManager._sunOccluderTexture);

            if (enableBlitlessRendering)
            {
                bufferScoper.cmd.EnableShaderKeyword("ENABLE_INLINE_LUTS");
                bufferScoper.cmd.SetGlobalTexture(_PseudoInsideTexId, layerManager._insideTexture);
            }
            else
            {
                bufferScoper.cmd.DisableShaderKeyword("ENABLE_INLINE_LUTS");
                bufferScoper.cmd.SetGlobalTexture(_PseudoInsideTexId, layerManager._pseudoInsideTexture);
            }
            #endregion

            #region Disable lut and light keywords
            // Clears the extra-LUT bookkeeping and keywords at frame start. DisableMaterialLuts
            // only emits commands for flags it sees set, so it starts from a matching state.
            extraLutEnabled_1 = false;
            extraLutEnabled_2 = false;
            extraLutEnabled_3 = false;
            bufferScoper.cmd.DisableShaderKeyword("EXTRA_LUT_ENABLED_1");
            bufferScoper.cmd.DisableShaderKeyword("EXTRA_LUT_ENABLED_2");
            bufferScoper.cmd.DisableShaderKeyword("EXTRA_LUT_ENABLED_3");
            bufferScoper.cmd.DisableShaderKeyword("DISABLE_LUTS");
            bufferScoper.cmd.DisableShaderKeyword("DISABLE_LIGHTS");

            bufferScoper.cmd.DisableShaderKeyword("PSEUDOINSIDE_LUT_ENABLED");
            #endregion
        }

        // The light camera sees the LUT camera's layers plus layer 18.
        _lightCamera.cullingMask = _lutCamera.cullingMask + (1 << 18);

        #endregion
        #region Render
        // Stores the reflected Canvas field's current value and sets the field to null until the
        // finally block restores it; GUI is disabled for the same span.
        object orgCanvasEnableStatus = canvasHackField.GetValue(null);
        canvasHackField.SetValue(null, null);
        GUI.enabled = false;

        // Resets extra-LUT slot 0 on the compensated pseudo-inside material, then fills it from
        // the first of the three active extra LUTs that ignores pseudo inside. The break skips any
        // later matches.
        if (layerManager._compensatedPseudoInsideMaterial)
        {
            layerManager._compensatedPseudoInsideMaterial.DisableKeyword("EXTRA_LUT_ENABLED_0");
            layerManager._compensatedPseudoInsideMaterial.DisableKeyword("EXTRA_LUT_USE_LIGHT_0");

            for (int extraLutIndex = 0; extraLutIndex < 3; extraLutIndex++)
            {
                AddPostProcessLut luts = layerManager.GetActiveExtraLut(extraLutIndex);

                if (luts && luts._ignorePseudoInside)
                {
                    luts.SetupExtraLut(layerManager._compensatedPseudoInsideMaterial, 0);
                    break;
                }  
            }
        }

        // clearScreen stays true until the first reflecting layer finishes its final blit; it
        // gates the water shader update and sets _BaseAlpha to 1 for that layer only.
        // insideHasRenderComplete stays true until the inside pass has run once, so the inside is
        // drawn at most once per frame.
        bool clearScreen = true;
        bool insideHasRenderComplete = true;

        // The finally block releases the temporaries, submits the context and restores the canvas
        // field and GUI even if a layer throws.
        try
        {
            // Highest pivot height in viewport space over all defines, floored at 0. Defines
            // without a pivot use the world origin; pivots at 0.2 and 0.6 give 0.6.
            float highestReflectionPoint = 0f;
            for (int i = layerManager._cameraLutDefines.Count - 1; i >= 0; i--)
            {
                var cameraLutDefine = layerManager._cameraLutDefines[i];
                
                Vector2 reflectionPivotPosition = cameraLutDefine._reflectionPivot != null ? (Vector2)cameraLutDefine._reflectionPivot.transform.position : Vector2.zero;
                var waterReflectionPointY = (Vector2)tk2dCam.ScreenCamera.WorldToViewportPoint(reflectionPivotPosition);

                if (waterReflectionPointY.y > highestReflectionPoint)
                    highestReflectionPoint = waterReflectionPointY.y;
            }

            using (var bufferScoper = CommandBufferScope("Clear things"))
            {
                bufferScoper.cmd.SetGlobalFloat(_HighestReflectionPointId, highestReflectionPoint);

                // The sun occluder and volume light textures persist across frames, so they are
                // cleared before layers add to them.
                bufferScoper.cmd.SetRenderTarget(layerManager._sunOccluderTexture);
                bufferScoper.cmd.ClearRenderTarget(true, true, Color.clear);
                bufferScoper.cmd.SetRenderTarget(layerManager._volumeLightTexture);
                bufferScoper.cmd.ClearRenderTarget(true, true, Color.clear);
            }
            
            // A fresh cache is created each frame. Zoom is constant for the frame, so it is not
            // part of the cache key.
            var cullingResultsCache = new CullingResultsCache();

            // Becomes true at the first layer that does not use the low-res buffer and then stays
            // true, so from that point every layer uses the full-resolution buffers.
            bool optimizeBlitRenderingToScreenRegions = false;

            #region Layer
            // Walks from the last define to the first. The first layer processed clears the
            // buffers, and later ones draw on top.
            for (int i = layerManager._cameraLutDefines.Count - 1; i >= 0; i--)
            {
                var cameraLutDefine = layerManager._cameraLutDefines[i];

                // Of several defines sharing a starting Z, only the highest index is drawn. This
                // matches IsLayerEmpty, which gives the others a zero rendering layer mask.
                if (i != layerManager._cameraLutDefines.Count - 1 && layerManager._cameraLutDefines[i + 1]._startingZ == cameraLutDefine._startingZ)
                {
                    #region Skip Current Layer? Don't do stuff
                    // Skip current layer because there's already a layer on top of current Z
                    continue;
                    #endregion
                }

                if (cameraLutDefine._debugDisable) continue;

                if (cameraLutDefine._disableOnLowGraphics && GameUtil.GraphicsQualitySetting == GraphicsQuality.LOW)
                    continue;

                bool shouldRenderAtLowRes = useLowResolutionLayersInLowQualityMode && GameUtil.GraphicsQualitySetting == GraphicsQuality.LOW;

                // The low-res buffer is used only in LOW quality with the option on, only for
                // layers that neither cast character light nor need the inside, and only until the
                // first layer that needs full resolution.
                bool needFullScreenScratchBuffer = shouldRenderAtLowRes && !cameraLutDefine._isCharacterLightLayer && !cameraLutDefine._needInside && !(enableBlitlessRendering && optimizeBlitRenderingToScreenRegions); 

                // At the switch from low-res to full-res layers, the low-res result is blitted up
                // into the full-res buffer so the earlier layers carry over. For example, in LOW
                // quality with layer A (plain) followed by layer B (needs inside), A draws into LQ
                // and this copy runs once before B.
                if (enableBlitlessRendering && !optimizeBlitRenderingToScreenRegions && !needFullScreenScratchBuffer)
                {
                    using (var bufferScoper = CommandBufferScope("Low to high res switch")) // i
                        bufferScoper.cmd.Blit(m_ColorRTLQ, m_ColorRTHQ);
                }


                optimizeBlitRenderingToScreenRegions = optimizeBlitRenderingToScreenRegions || !needFullScreenScratchBuffer;

                var colorBuffer = needFullScreenScratchBuffer ? m_ColorRTLQ : m_ColorRTHQ;
                var tempOutputBuffer = needFullScreenScratchBuffer ? m_TempOutputRTLQ : m_TempOutputRT;

                #region Render Inside

                // The inside pass runs on the first drawn layer that needs it. The current
                // composite is first saved as the behind-boat texture.
                if (insideHasRenderComplete && cameraLutDefine._needInside)
                {
                    // Render objects behind boat
                    using (var bufferScoper = CommandBufferScope("Blit behind boat")) // i
                    {
                        _lutCamera.rect = new Rect(0, 0, 1, 1);
                        _lutCamera.projectionMatrix = _srcCamera.projectionMatrix;

                        bufferScoper.cmd.SetGlobalFloat(_ReflectionPointId, 0);

                        // Blitless mode saves the active colour buffer; the blit path saves the
                        // output temporary, which holds the composite so far.
                        bufferScoper.cmd.Blit(enableBlitlessRendering ? colorBuffer : m_TempOutputRT, layerManager._behindBoatTexture);
                    }

                    // Render Inside
                    if(!GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_DISABLE_INSIDE))
                        RenderInside(tk2dCam, context, cullingResultsCache, currentZoom, m_PseudoInsideLightRT, m_InsideTempRT, layerManager._insideTexture, layerManager._pseudoInsideTexture);

                    ActionDelegateOverride.Invoke(layerManager.AfterInsideRender);

                    insideHasRenderComplete = false;
                }
                #endregion

                #region Reflection Clipping

                // The pivot defaults to the world origin when it is missing. Its viewport y sets
                // where this layer is cut off from below.
                Vector2 reflectionPivot = cameraLutDefine._reflectionPivot != null ? (Vector2)cameraLutDefine._reflectionPivot.transform.position : Vector2.zero;
                Vector2 reflectionPivotViewport = (Vector2)_srcCamera.WorldToViewportPoint(reflectionPivot);

                // The buffer is the define's reflection buffer, unless the layer cuts its
                // reflection without a waterline, in which case a fixed small buffer is used;
                // non-reflecting layers use none. A pivot at viewport 0.4 with buffer 0.05 gives a
                // clip point of 0.35.
                float viewportReflectionBuffer = !cameraLutDefine._cuttingReflection || cameraLutDefine._drawWaterline ? cameraLutDefine._reflectionBuffer : 0.005f;

                if (!cameraLutDefine._canReflect)
                    viewportReflectionBuffer = 0f;

                var viewportReflectionPoint = Mathf.Clamp01(reflectionPivotViewport.y - viewportReflectionBuffer);

                // Clipping applies only when it is not disabled, a pivot exists, and the pivot is
                // above the bottom edge of the viewport.
                if (!cameraLutDefine._disableViewportClipping && cameraLutDefine._reflectionPivot != null && reflectionPivotViewport.y > 0f)
                {
                    // Set up horrible clipped projection matrix
                    if (viewportReflectionPoint >= 1f)
                    {
                        // Fully clipped layers are skipped before their profiler sample opens, so
                        // no EndSample is left unmatched; the using statement still disposes its
                        // scope on continue.
                        using (var bufferScoper = CommandBufferScope("Layer Fully Clipped"))
                        {
                            _lutCamera.rect = new Rect(0, 0, 1, 1);
                            _lutCamera.projectionMatrix = _srcCamera.projectionMatrix;
                            
                            bufferScoper.cmd.SetGlobalFloat(_ReflectionPointId, 0f);
                            continue;
                        }
                    }
                    else using (var bufferScoper = CommandBufferScope("Layer Partially Clipped"))
                    {
                        // The camera draws only the viewport band from the clip point up; a clip
                        // point of 0.35 gives a rect at y 0.35 with height 0.65. ModifyBottomFast
                        // is given the same height for the projection.
                        _lutCamera.rect = new Rect(0, viewportReflectionPoint, 1, 1 - viewportReflectionPoint);
                        _lutCamera.projectionMatrix = tk2dCam.ModifyBottomFast(_srcCamera.projectionMatrix, viewportReflectionPoint);

                        bufferScoper.cmd.SetGlobalFloat(_ReflectionPointId, viewportReflectionPoint);
                    }
                }
                else using (var bufferScoper = CommandBufferScope("Layer Not Clipped"))
                {
                    _lutCamera.rect = new Rect(0, 0, 1, 1);
                    _lutCamera.projectionMatrix = _srcCamera.projectionMatrix;

                    bufferScoper.cmd.SetGlobalFloat(_ReflectionPointId, 0);
                }
                #endregion

                // Detailed scopes use the define's source object name. The sample opened here is
                // closed at the end of the iteration.
                string layerScopeName = debugShowDetailedCommandScopes ? $"Layer: {cameraLutDefine._source.name}" : ("[Layer]");
                using (var bufferScoper = CommandBufferScope(layerScopeName))
                    bufferScoper.BeginSample();


                #region Waterline
                // Water shader data comes from the first reflecting layer only, because
                // clearScreen turns false after that layer.
                if (cameraLutDefine._canReflect && clearScreen)
                {
                    layerManager._waterShaderDataManager._reflectionBack = reflectionPivotViewport.y;
                    layerManager._waterShaderDataManager._reflectionFront = _lutCamera.WorldToViewportPoint(new Vector3(0, layerManager._reflectionFront)).y;
                    layerManager._waterShaderDataManager.UpdateShaderData();
                }
                #endregion

                #region Parallax
                // Because camera is one unit in size, we calculate how much zoom factor we need by percentage and lerp between layers
                var currentParallaxScale = (layerManager._referenceScale + ((currentZoom - layerManager._referenceScale) * cameraLutDefine._parallaxScale)) / currentZoom;
                #endregion
                #region Camera Modification
                // The parallax scale on the line above lerps between the reference scale and the
                // zoom. With reference 1 and zoom 2, parallax 0.5 gives (1 + 1 * 0.5) / 2 = 0.75,
                // parallax 1 gives 1, and parallax 0 gives 0.5. The source projection is saved so
                // the temporary zoom on the source camera can be undone.
                var originalProjection = _srcCamera.projectionMatrix;

                layerManager.CopyCameraProjectionWithZoom(_lutCamera, _lutCamera, currentParallaxScale);
                layerManager.CopyCameraProjectionWithZoom(_srcCamera, _srcCamera, currentParallaxScale);
                #endregion

                // The sun is placed in the zoomed LUT camera's viewport, and its y is then mapped
                // into the band above the clip point; a clip point of 0.3 and y of 0.5 give 0.3 +
                // 0.7 * 0.5 = 0.65.
                if (cameraLutDefine._specialVolumeLightCast && layerManager._sunPosition != null)
                {
                    // Update sun position
                    layerManager._sunScreenSpacePos = _lutCamera.WorldToViewportPoint(layerManager._sunPosition.position);
                    var adjustedClipping = Mathf.Clamp01(viewportReflectionPoint);
                    layerManager._sunScreenSpacePos.y = adjustedClipping + (1f - adjustedClipping) * layerManager._sunScreenSpacePos.y;

                    using (var bufferScoper = CommandBufferScope("Set Sun Position"))
                        bufferScoper.cmd.SetGlobalVector(_SunViewportSpacePositionId, layerManager._sunScreenSpacePos);
                }

                

                // Set up culling mask
                _lutCamera.cullingMask = layerManager._cullingMask;

                // Set _lutLayer camera position
                float yOffset = reflectionPivot.y - _srcCamera.ViewportToWorldPoint(reflectionPivotViewport).y;

                // The source camera was zoomed only so that ViewportToWorldPoint gives the pivot's
                // world height under the layer's zoom for yOffset; its projection is restored
                // straight afterwards.
                _srcCamera.projectionMatrix = originalProjection;

                #region Set up Luts

                // Missing LUTs fall back to the default LUT, which the main-LUT skip test below
                // compares against.
                if (cameraLutDefine.lut1 == null) cameraLutDefine.lut1 = layerManager._defaultLut;
                if (cameraLutDefine.lut2 == null) cameraLutDefine.lut2 = layerManager._defaultLut;

                // Moving layers follow the manager's offset and angle, and every layer is shifted
                // up by yOffset.
                _lutCamera.transform.localPosition = (cameraLutDefine._isMoving ? (Vector3)layerManager._offset : Vector3.zero) + Vector3.up * yOffset;
                _lutCamera.transform.localRotation = cameraLutDefine._isMoving ? Quaternion.AngleAxis(layerManager._angle, Vector3.forward) : Quaternion.identity;
                #endregion

                // Lights start disabled for each layer; the lights block below turns them back on
                // only when this layer has lights.
                using (var bufferScoper = CommandBufferScope("Disable Lights"))
                    bufferScoper.cmd.EnableShaderKeyword("DISABLE_LIGHTS");

                // Defines with the same parallax factor and yOffset share one cull.
                var layerCullingResults = cullingResultsCache.GetCullingResults(context, layerManager, cameraLutDefine, yOffset, currentZoom, false);

                // LUT_NONE layers disable the extra and main LUTs. Other layers enable the extra
                // LUTs, which also marks the main LUT on before the test below may turn it off
                // again.
                if (cameraLutDefine._lutLayerType == LutLayerType.LUT_NONE)
                {
                    if (enableBlitlessRendering)
                    {
                        using (var bufferScoper = CommandBufferScope("Disable LUTs"))
                            DisableLuts(bufferScoper.cmd, true);
                    }
                    else
                        layerManager.DisableLuts(true);
                }
                else
                {
                    #region Use Luts
                    if (enableBlitlessRendering)
                    {
                        using (var bufferScoper = CommandBufferScope("Enable LUTs"))
                            EnableLuts(bufferScoper.cmd, false);
                    }
                    else
                        layerManager.EnableLuts(false);

                    // Update LUTS
                    layerManager._lutGenerator.intensity = cameraLutDefine.curve.Evaluate(layerManager._lerpValue);
                    
                    #region RGB Luts
                    // The main LUT is skipped when the layer has no lights, lut1 is the default or
                    // intensity is exactly 1, and lut2 is the default or intensity is exactly 0.
                    if (!cameraLutDefine._hasLights &&
                        (cameraLutDefine.lut1 == layerManager._defaultLut || layerManager._lutGenerator.intensity == 1f) &&
                        (cameraLutDefine.lut2 == layerManager._defaultLut || layerManager._lutGenerator.intensity == 0f))
                    {
                        layerManager._useMainLuts = false;
                    }
                    else
                    #endregion
                    {
                        // Conversion reruns only when the generator's stored hashes differ from
                        // this define's, so consecutive layers with the same pair reuse the
                        // result.
                        if(layerManager._lutGenerator._basedOnHash1 != cameraLutDefine.lut1Hash || layerManager._lutGenerator._basedOnHash2 != cameraLutDefine.lut2Hash)
                            layerManager._lutGenerator.Convert(cameraLutDefine.lut1, cameraLutDefine.lut2);
                    }
                    #endregion

                    #region Lights + Reflections
                    if (cameraLutDefine._hasLights && !GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_DISABLE_LIGHT))
                    {
                        // If RenderInside already drew this layer's light in its pseudo-inside
                        // step, that texture is bound as _LightTex instead of drawing the lights
                        // again.
                        bool layerIsPseudoInside = _pseudoInsideLightLayerIndex == i;

                        using (var bufferScoper = CommandBufferScope("Enable Lights"))
                        {
                            bufferScoper.cmd.DisableShaderKeyword("DISABLE_LIGHTS");

                            if (layerIsPseudoInside)
                                bufferScoper.cmd.SetGlobalTexture(_LightTexId, m_PseudoInsideLayerLightRT);
                        }

                        // Otherwise, this layer's lights are drawn fresh into the shared light
                        // texture, with clearing and occlusion enabled.
                        if (!layerIsPseudoInside)
                            CalculateLightInformation(cameraLutDefine, context, layerCullingResults, m_LightRT, false, false);
                    }
                    #endregion
                }

                layerManager._debugRenderCount++;


                // If there is no layer above, we need to clear.
                bool shouldClearScreen = false;
                
                // Only the last index, which is processed first, clears; every later layer draws
                // over its result.
                if (i == layerManager._cameraLutDefines.Count - 1)
                    shouldClearScreen = true;



                if (shouldClearScreen)
                {
                    using (var bufferScoper = CommandBufferScope("Clear"))
                    {
                        // Blitless mode also clears the output temporaries, which the reflection
                        // blits read from and write to.
                        if (enableBlitlessRendering)
                        {
                            bufferScoper.cmd.SetRenderTarget(m_TempOutputRT);
                            bufferScoper.cmd.ClearRenderTarget(true, true, Color.black);

                            if (shouldRenderAtLowRes)
                            {
                                bufferScoper.cmd.SetRenderTarget(m_TempOutputRTLQ);
                                bufferScoper.cmd.ClearRenderTarget(true, true, Color.black);
                            }
                        }

                        bufferScoper.cmd.SetRenderTarget(m_ColorRTHQ);
                        bufferScoper.cmd.ClearRenderTarget(true, true, Color.black);

                        if (shouldRenderAtLowRes)
                        {
                            bufferScoper.cmd.SetRenderTarget(m_ColorRTLQ);
                            bufferScoper.cmd.ClearRenderTarget(true, true, Color.black);
                        }
                    }
                }
                else if (!enableBlitlessRendering)
                {
                    // In the blit path, each later layer starts from the previous layer's output.
                    using (var bufferScoper = CommandBufferScope("Blit previous layer result"))
                        bufferScoper.cmd.Blit(m_TempOutputRT, colorBuffer, layerManager._betweenPassClear);
                }

                if (enableBlitlessRendering)
                {
                    using (var bufferScoper = CommandBufferScope("Update Luts Enabled"))
                    {
                        // DISABLE_LUTS follows _useMainLuts as settled by the LUT logic above, or
                        // the debug flag.
                        if (!layerManager._useMainLuts || GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_DISABLE_LUTS))
                            bufferScoper.cmd.EnableShaderKeyword("DISABLE_LUTS");
                        else
                            bufferScoper.cmd.DisableShaderKeyword("DISABLE_LUTS");
                    }

                    // Apply LUT to final render
                    if (cameraLutDefine._canReflect && layerManager._useMainLuts)
                    {
                        using (var bufferScoper = CommandBufferScope("Setup Luts"))
                        {
                            layerManager._lutGenerator.UpdateLut(layerManager._lightIntensityFinal);
                            layerManager._lutGenerator.ApplyLutGlobally(bufferScoper.cmd);
                        }
                    }
                }
                else
                {
                    // Since the main camera has a volume on it which activates the LUT rendering, we don't want the shadow camera having the benefit
                    using (var bufferScoper = CommandBufferScope("Prepare rendering"))
                        bufferScoper.cmd.EnableShaderKeyword("DISABLE_LUTS");
                }

                // Viewports and scissors are scaled to the buffer being drawn; at 0.7, 1920x1080
                // becomes 1344x756, matching the low-res descriptor.
                float renderScale = needFullScreenScratchBuffer ? lowResolutionLayerScale : 1f;

                // Before a reflecting layer is drawn over earlier ones, the area up to the
                // reflection gap is copied into the output temporary with the colour-only
                // material, scissored when enabled.
                if (enableBlitlessRendering && cameraLutDefine._canReflect && !shouldClearScreen)
                {


                    // Clip line plus buffer, clamped to 0..1. A pivot at 0.4 with buffer 0.05
                    // gives 0.45, so the scissor height on a 1080-pixel view is 486.
                    var viewportClampedReflectionPoint = Mathf.Clamp01(reflectionPivotViewport.y + viewportReflectionBuffer);

                    // This scope flushes so the scissor is in place before the next scope's blit;
                    // the blit and its DisableScissorRect are then queued together.
                    using (var bufferScoper = CommandBufferScope("Init Blit layer with reflection - 1", true))
                    {
                        if (viewportClampedReflectionPoint > 0f && enableReflectionScissor)
                            bufferScoper.cmd.EnableScissorRect(new Rect(_srcCamera.pixelRect.x * renderScale, _srcCamera.pixelRect.y * renderScale, _srcCamera.pixelRect.width * renderScale, _srcCamera.pixelRect.height * (viewportClampedReflectionPoint) * renderScale));
                    }
                    using (var bufferScoper = CommandBufferScope("Init Blit layer with reflection - 2"))
                    {
                        if (viewportClampedReflectionPoint > 0f)
                        {
                            bufferScoper.cmd.Blit(colorBuffer, tempOutputBuffer, layerManager._blitColorOnlyMaterial);
                            bufferScoper.cmd.DisableScissorRect();
                        }
                    }
                }
                // Sun effects need the global toggle and either sun occlusion or volume light
                // casting on this define.
                bool hasSunpillarEffect = renderSunVFX && (layerManager._cameraLutDefines[i]._occludeSun || layerManager._cameraLutDefines[i]._specialVolumeLightCast);

                bool doTheCoolWaterTrick = cameraLutDefine._canReflect;

                // With sun effects, the alpha clear covers the whole viewport. Without them, it is
                // scissored to highestRenderPoint and skipped when the gap is zero.
                bool doPostProcessAfterReflection = !hasSunpillarEffect;

                if (enableBlitlessRendering && !shouldClearScreen && (doTheCoolWaterTrick || hasSunpillarEffect))
                {

                    float viewportReflectionGap = Mathf.Clamp01(reflectionPivotViewport.y + viewportReflectionBuffer);
                    
                    #region Clear Buffer
                    if (doPostProcessAfterReflection)
                    {



                        // Example: clip point 0.35 and reflection height 0.1 give 0.25, kept
                        // non-negative by the Max. With a gap of 0.45 the delta is 0.2, and
                        // distortion 2 puts the highest render point at 0.45 + 0.1 = 0.55.
                        float reflectionHeight = viewportReflectionPoint - layerManager._waterShaderDataManager._reflectionHeight;
                        reflectionHeight = Mathf.Max(0f, reflectionHeight);
                        float reflectionDeltaHeightScaled = viewportReflectionGap - reflectionHeight;
                        float highestRenderPoint = viewportReflectionGap + reflectionDeltaHeightScaled / layerManager._waterShaderDataManager._reflectionDistortion;

                        using (var bufferScoper = CommandBufferScope("Init Partial Alpha Clear", true))
                        {
                            if (viewportReflectionGap > 0f && enableReflectionScissor)
                                bufferScoper.cmd.EnableScissorRect(new Rect(_srcCamera.pixelRect.x * renderScale, _srcCamera.pixelRect.y * renderScale, _srcCamera.pixelRect.width * renderScale, _srcCamera.pixelRect.height * highestRenderPoint * renderScale));
                        }
                    }

                    if (!doPostProcessAfterReflection || viewportReflectionGap > 0f)
                    {
                        // Draws a procedural four-vertex quad with the alpha-clear material over
                        // the scaled viewport of the colour buffer.
                        using (var bufferScoper = CommandBufferScope("Alpha Clear"))
                        {
                            bufferScoper.cmd.SetRenderTarget(colorBuffer);
                            bufferScoper.cmd.SetViewport(new Rect(_srcCamera.pixelRect.x * renderScale, _srcCamera.pixelRect.y * renderScale, _srcCamera.pixelRect.width * renderScale, _srcCamera.pixelRect.height * renderScale));
                            bufferScoper.cmd.DrawProcedural(Matrix4x4.identity, layerManager._clearAlphaOnly, 0, MeshTopology.Quads, 4);
                            if (doPostProcessAfterReflection)
                                bufferScoper.cmd.DisableScissorRect();
                        }
                    }
                    #endregion
                }

                // Flushes here so the queued target and viewport commands are scheduled on the
                // context before DrawRenderers, which is scheduled on the context directly rather
                // than through a buffer.
                using (var bufferScoper = CommandBufferScope("Setup", true))
                {
                    // SetupCameraProperties binds the LUT camera's built-in properties; the
                    // explicit view and projection matrices are queued after it.
                    context.SetupCameraProperties(_lutCamera);

                    bufferScoper.cmd.SetViewProjectionMatrices(_lutCamera.worldToCameraMatrix, _lutCamera.projectionMatrix);
                    bufferScoper.cmd.SetRenderTarget(colorBuffer);
                    bufferScoper.cmd.SetViewport(new Rect(_lutCamera.pixelRect.x * renderScale, _lutCamera.pixelRect.y * renderScale, _lutCamera.pixelRect.width * renderScale, _lutCamera.pixelRect.height * renderScale)); // This camera doesn't perform a clear, so the viewport needs to to be scoped.
                }

                // Empty layers have mask 0 and draw nothing. Otherwise, only renderers that carry
                // this layer's bit and sit on a layer in the camera's culling mask are drawn,
                // opaque before transparent.
                if (cameraLutDefine.renderingLayerMask != 0)
                {
                    opaqueFilterSettings.renderingLayerMask = cameraLutDefine.renderingLayerMask;
                    opaqueFilterSettings.layerMask = _lutCamera.cullingMask;

                    context.DrawRenderers(layerCullingResults, ref opaqueDrawSettings, ref opaqueFilterSettings);

                    transparentFilterSettings.renderingLayerMask = cameraLutDefine.renderingLayerMask;
                    transparentFilterSettings.layerMask = _lutCamera.cullingMask;

                    context.DrawRenderers(layerCullingResults, ref transparentDrawSettings, ref transparentFilterSettings);
                }
                if (!enableBlitlessRendering)
                {
                    using (var bufferScoper = CommandBufferScope("Update Luts Enabled"))
                    {
                        if (!layerManager._useMainLuts || GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_DISABLE_LUTS))
                            bufferScoper.cmd.EnableShaderKeyword("DISABLE_LUTS");
                        else
                            bufferScoper.cmd.DisableShaderKeyword("DISABLE_LUTS");
                    }
                }

                #region Sun Position Occlusion
                if (hasSunpillarEffect)
                {
                    // Render Sun Occluder
                    if (layerManager._cameraLutDefines[i]._occludeSun)
                    {
                        // Occluding layers add their colour into the sun occluder texture through
                        // the occlusion material; volume-light layers copy theirs into the volume
                        // light texture.
                        using (var bufferScoper = CommandBufferScope("Blit sun occlusion"))
                            bufferScoper.cmd.Blit(colorBuffer, layerManager._sunOccluderTexture, layerManager._sunOcclusionBlitMaterial);
                    }

                    if (layerManager._cameraLutDefines[i]._specialVolumeLightCast)
                    {
                        using (var bufferScoper = CommandBufferScope("Blit volume lightcast"))
                            bufferScoper.cmd.Blit(colorBuffer, layerManager._volumeLightTexture);
                    }
                }
                #endregion

                #region Final blit
                // Reflecting layers reset the four reflection keywords, then enable the ones the
                // define and debug flags ask for; reflection-only takes precedence over invisible
                // reflection.
                if (cameraLutDefine._canReflect)
                {
                    using (var bufferScoper = CommandBufferScope("Blit layer with reflection"))
                    {
                        // Update shader keywords
                        bufferScoper.cmd.DisableShaderKeyword("REFLECTIONONLY");
                        bufferScoper.cmd.DisableShaderKeyword("INVISIBLEREFLECTION");
                        bufferScoper.cmd.DisableShaderKeyword("WATERLINE");
                        bufferScoper.cmd.DisableShaderKeyword("DISABLE_REFLECTION");

                        Material altBlitMaterial = enableBlitlessRendering ? layerManager._altBlitMaterial : layerManager._altBlitMaterial;

                        if (cameraLutDefine._reflectionOnly)
                        {
                            bufferScoper.cmd.EnableShaderKeyword("REFLECTIONONLY");
                        }
                        else if (cameraLutDefine._invisibleReflection)
                        {
                            bufferScoper.cmd.EnableShaderKeyword("INVISIBLEREFLECTION");
                        }

                        if (cameraLutDefine._drawWaterline && !GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_DISABLE_REFLECTION_WATERLINE))
                        {
                            bufferScoper.cmd.EnableShaderKeyword("WATERLINE");
                        }

                        if (GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_DISABLE_REFLECTION))
                        {
                            bufferScoper.cmd.EnableShaderKeyword("DISABLE_REFLECTION");
                        }


                        // These floats are written to the shared material now, and the per-define
                        // instance copies them below. Command buffers read material values when
                        // they execute, so a per-layer instance keeps each queued blit's values.
                        altBlitMaterial.SetFloat("_BaseAlpha", clearScreen ? 1 : 0);

                        // Noise offsets follow the camera's position relative to the pivot, scaled
                        // by zoom; the y offset is also scaled by the aspect ratio.
                        altBlitMaterial.SetFloat(layerManager._noiseOffsetXId, ((_lutCamera.transform.position.x - reflectionPivot.x * 0.5f) * currentZoom * 0.0525f));
                        altBlitMaterial.SetFloat(layerManager._noiseOffsetYId, ((_lutCamera.transform.position.y - reflectionPivot.y) * currentZoom * 0.0525f) * _srcCamera.aspect);

                        altBlitMaterial.SetFloat(layerManager._reflectionPositionId, reflectionPivotViewport.y);
                        altBlitMaterial.SetFloat(layerManager._cuttingreflectionId, cameraLutDefine._cuttingReflection ? 0 : 1);

                        // The noise factor is the current global value multiplied by the define's
                        // modifier.
                        altBlitMaterial.SetFloat(layerManager._noiseFactorId, Shader.GetGlobalFloat(layerManager._noiseFactorId) * cameraLutDefine._waterNoiseModifer);

                        // Blit path: when main LUTs are on, the LUT is applied to the shared
                        // material first, then the layer goes through its reflection instance into
                        // the output temporary.
                        if(!enableBlitlessRendering)
                        {
                            if (layerManager._useMainLuts)
                            {
                                layerManager._lutGenerator.UpdateLut(layerManager._lightIntensityFinal);
                                layerManager._lutGenerator.ApplyLutToMaterial(altBlitMaterial);
                            }

                            cameraLutDefine._reflectionMaterialInstance.CopyPropertiesFromMaterial(altBlitMaterial);

                            bufferScoper.cmd.Blit(colorBuffer, m_TempOutputRT, cameraLutDefine._reflectionMaterialInstance);
                        }
                    }

                    // Blitless finalize: the layer runs through its reflection material into the
                    // output temporary, scissored up to the reflection gap, and is copied back
                    // into the colour buffer so the next layer draws over it.
                    if (enableBlitlessRendering)
                    {
                        var altBlitMaterial = layerManager._altBlitMaterial;

                        var viewportClampedReflectionPoint = Mathf.Clamp01(reflectionPivotViewport.y + viewportReflectionBuffer);

                        cameraLutDefine._reflectionMaterialInstance.CopyPropertiesFromMaterial(altBlitMaterial);



                        using (var bufferScoper = CommandBufferScope("Finalize Blit layer with reflection - 1", true))
                        {
                            if (viewportClampedReflectionPoint > 0f && enableReflectionScissor)
                                bufferScoper.cmd.EnableScissorRect(new Rect(_srcCamera.pixelRect.x * renderScale, _srcCamera.pixelRect.y * renderScale, _srcCamera.pixelRect.width * renderScale, _srcCamera.pixelRect.height * viewportClampedReflectionPoint * renderScale));
                        }
                        using (var bufferScoper = CommandBufferScope("Finalize Blit layer with reflection - 2"))
                        {
                            if (viewportClampedReflectionPoint > 0f)
                            {
                                bufferScoper.cmd.Blit(colorBuffer, tempOutputBuffer, cameraLutDefine._reflectionMaterialInstance);
                                bufferScoper.cmd.Blit(tempOutputBuffer, colorBuffer);
                                bufferScoper.cmd.DisableScissorRect();
                            }
                        }
                    }

                    clearScreen = false;
                }
                else {
                    // Non-reflecting layers in the blit path go through the per-define blit
                    // material into the output temporary.
                    if (!enableBlitlessRendering)
                    {
                        using (var bufferScoper = CommandBufferScope("Blit layer"))
                        {
                            cameraLutDefine._blitMaterialInstance.CopyPropertiesFromMaterial(layerManager._blitMaterial);
                            bufferScoper.cmd.Blit(colorBuffer, m_TempOutputRT, cameraLutDefine._blitMaterialInstance);
                        }
                    }
                }
                #endregion

                // Closes the sample opened at the start of this layer under the same scope name.
                using (var bufferScoper = CommandBufferScope(layerScopeName))
                    bufferScoper.EndSample();
            }
            #endregion

            // After all layers, the inside image is added to the sun occluder, which then feeds
            // the volume light texture; the occluder is bound globally as _SunOcclusionTexture.
            if (renderSunVFX)
            {
                using (var bufferScoper = CommandBufferScope("Update volume light"))
                {
                    if(!enableBlitlessRendering)
                        bufferScoper.cmd.Blit(layerManager._pseudoInsideTexture, layerManager._sunOccluderTexture, layerManager._sunOcclusionBlitMaterial);
                    else
                        bufferScoper.cmd.Blit(layerManager._insideTexture, layerManager._sunOccluderTexture, layerManager._sunOcclusionBlitMaterial);

                    bufferScoper.cmd.Blit(layerManager._sunOccluderTexture, layerManager._volumeLightTexture, layerManager._volumeOccludeBlitMaterial);

                    bufferScoper.cmd.SetGlobalTexture(_SunOcclusionTextureId, layerManager._sunOccluderTexture);
                }
            }
        }
        finally
        {
            // Revert the texture being used for the secondary camera
            _lutCamera.targetTexture = null;
            _lightCamera.targetTexture = null;


            // Inline LUTs were re-enabled for the layers by the inside pass; they are turned off
            // before the screen-effects blit.
            using (var bufferScoper = CommandBufferScope("Cleanup"))
                bufferScoper.cmd.DisableShaderKeyword("ENABLE_INLINE_LUTS");

            using (var bufferScoper = CommandBufferScope("Screen Effects"))
            {
                // The final image comes from the full-res colour buffer in blitless mode, and from
                // the output temporary otherwise.
                bufferScoper.cmd.SetRenderTarget(BuiltinRenderTextureType.CameraTarget);

                BlitWithScreenEffects(bufferScoper.cmd, enableBlitlessRendering ? m_ColorRTHQ : m_TempOutputRT, BuiltinRenderTextureType.CameraTarget);

                // Every temporary from setup is released here; InsideTemp is released only under
                // the same condition it was allocated with.
                bufferScoper.cmd.ReleaseTemporaryRT(m_ColorRTHQid);
                bufferScoper.cmd.ReleaseTemporaryRT(m_ColorRTLQid);

                bufferScoper.cmd.ReleaseTemporaryRT(m_LightRTid);
                bufferScoper.cmd.ReleaseTemporaryRT(m_PseudoInsideLightRTid);
                bufferScoper.cmd.ReleaseTemporaryRT(m_PseudoInsideLayerLightRTid);

                if(!enableBlitlessRendering)
                    bufferScoper.cmd.ReleaseTemporaryRT(m_InsideTempRTid);
                bufferScoper.cmd.ReleaseTemporaryRT(m_TempOutputRTid);
                bufferScoper.cmd.ReleaseTemporaryRT(m_TempOutputRTLQid);
            }

            // Closing the outer sample with a flush executes whatever the shared buffer still
            // holds before Submit.
            using (var bufferScoper = CommandBufferScope(bufferName, true))
            {
                bufferScoper.EndSample(true);
            }

            // Submit runs everything scheduled on the context for this frame.
            context.Submit();

            // Reset zoom
            tk2dCam.transform.localPosition = Vector3.zero;

            // Renable canvases
            canvasHackField.SetValue(null, orgCanvasEnableStatus);
            // The canvas field gets its stored value back and GUI is re-enabled, even if rendering
            // threw.
            GUI.enabled = true;
        }
        #endregion
    }

    /// <summary>
    /// Cache key for culling: the define's parallax factor, whether the cull is for the inside
    /// pass, and the vertical offset. Floats are compared exactly, so offsets that differ only in
    /// their last bit get separate culls.
    /// </summary>
    struct LayerCullingParameters : IEquatable<LayerCullingParameters>
    {
        public float parallaxScale;
        public bool isInside;
        public float deltaY;

        public override int GetHashCode()
        {
            // Mixes the three field hashes with the usual 17/23 scheme; unchecked, so overflow
            // wraps.
            return unchecked((unchecked(17 * 23 + parallaxScale.GetHashCode()) * 23 + isInside.GetHashCode()) * 23 + deltaY.GetHashCode());
        }

        public bool Equals(LayerCullingParameters other)
        {
            return parallaxScale == other.parallaxScale && isInside == other.isInside && deltaY == other.deltaY;
        }
    }

    /// <summary>
    /// Per-frame memo of CullingResults keyed by LayerCullingParameters. Because it is a struct
    /// whose dictionary is created on first use, a copy made before that first call fills its own
    /// dictionary rather than the original's.
    /// </summary>
    struct CullingResultsCache
    {
        private Dictionary<LayerCullingParameters, CullingResults> cachedResults;
        /// <summary>
        /// Culls once per distinct key. It temporarily reshapes the LUT camera with the zoomed
        /// projection, a near plane at the first define's Z, a far plane of 1000, layers 18 and 19
        /// added, and a move by deltaY (plus 1000 up for the inside). It restores projection,
        /// culling mask and position afterwards. If the camera yields no culling parameters, the
        /// default result is cached and returned.
        /// </summary>
        public CullingResults GetCullingResults(ScriptableRenderContext context, CameraLutLayerManager layerManager, CameraLutLayerManager.CameraLutDefine cameraLutDefine, float deltaY, float currentZoom, bool isInside)
        {
            if (cachedResults == null)
            {
                cachedResults = new Dictionary<LayerCullingParameters, CullingResults>();
            }
            CullingResults cullingResults = default;
            LayerCullingParameters layerCullingParameters = new LayerCullingParameters()
            {
                parallaxScale = cameraLutDefine._parallaxScale,
                isInside = isInside,
                deltaY = deltaY
            };
            if (cachedResults.TryGetValue(layerCullingParameters, out cullingResults))
            {
                return cullingResults;
            }

            float parallaxScale = (layerManager._referenceScale + ((currentZoom - layerManager._referenceScale) * cameraLutDefine._parallaxScale)) / currentZoom;

            Camera lutCamera = layerManager._lutCamera;
            var originalPorjectionMatrix = lutCamera.projectionMatrix;
            lutCamera.projectionMatrix = layerManager._srcCamera.projectionMatrix;
            layerManager.CopyCameraProjectionWithZoom(lutCamera, lutCamera, parallaxScale);
            lutCamera.nearClipPlane = layerManager._cameraLutDefines[0]._startingZ;
            lutCamera.farClipPlane = 1000f;
            int originalCullingMask = lutCamera.cullingMask;
            lutCamera.cullingMask = lutCamera.cullingMask | (1 << 18) | (1 << 19);
            Vector3 originalPosition = lutCamera.transform.position;
            // Mirrors the LUT camera placement used when drawing, so the cull covers what the
            // layer draws; inside culls add the same 1000-unit lift that RenderInside uses.
            lutCamera.transform.localPosition = (cameraLutDefine._isMoving ? (Vector3)layerManager._offset : Vector3.zero) + Vector3.up * deltaY;
            if (isInside)
            {
                lutCamera.transform.localPosition += Vector3.up * 1000f;
            }

            if (lutCamera.TryGetCullingParameters(out ScriptableCullingParameters cullingParameters))
            {
                cullingParameters.cullingOptions = CullingOptions.None;
                cullingResults = context.Cull(ref cullingParameters);
            }

            lutCamera.cullingMask = originalCullingMask;
            lutCamera.projectionMatrix = originalPorjectionMatrix;
            lutCamera.transform.position = originalPosition;
            cachedResults[layerCullingParameters] = cullingResults;
            return cullingResults;
        }
    }

    /// <summary>
    /// Draws every define that has an inside, from the last to the first, through the LUT camera
    /// lifted 1000 units, accumulating into insideTexture; character layers go through the inside
    /// shadow texture. Depending on flags, it also draws inside lights and prepares the
    /// pseudo-inside light and LUT state used later by PerformRender's layers.
    /// </summary>
    private void RenderInside(tk2dCamera tk2dCam, ScriptableRenderContext context, CullingResultsCache cullingResultsCache, float currentZoom, RenderTargetIdentifier lightTexture, RenderTargetIdentifier tempTexture, RenderTexture insideTexture, RenderTexture pseudoInsideTexture)
    {
        // Insides
        string insideScopeName = "Render inside";

        using (var bufferScoper = CommandBufferScope(insideScopeName))
            bufferScoper.BeginSample();

        #region Clear Inside texture
        // Inside textures persist across frames, so they are cleared to transparent before any
        // layer adds to them.
        using (var bufferScoper = CommandBufferScope("Clear inside render textures"))
        {
            if (!enableBlitlessRendering)
            {
                bufferScoper.cmd.SetRenderTarget(pseudoInsideTexture);
                bufferScoper.cmd.ClearRenderTarget(true, true, Color.clear);
            }

            bufferScoper.cmd.SetRenderTarget(insideTexture);
            bufferScoper.cmd.ClearRenderTarget(true, true, Color.clear);
        }
        #endregion

        // Each iteration resets the projection to this saved value before zooming, so parallax
        // scales do not compound across layers.
        var originalProjection = _lutCamera.projectionMatrix;

        bool enablePseudoInsideComputations = !GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_DISABLE_PSEUDO_INSIDE);

        // The first inside light pass clears the light texture; in blitless mode, later passes
        // draw additively on top.
        bool firstInsideRenderingPass = true;

        for (int i = layerManager._cameraLutDefines.Count - 1; i >= 0; i--)
        {
            var cameraLutDefine = layerManager._cameraLutDefines[i];

            if (cameraLutDefine._debugDisable) continue;

            if (!cameraLutDefine._hasInside) continue;

            string insideLayerScopeName = debugShowDetailedCommandScopes ? $"Inside: {cameraLutDefine._source.name}" : ("Inside");
            using (var bufferScoper = CommandBufferScope(insideLayerScopeName))
                bufferScoper.BeginSample();



            // Set up proper luts
            if (layerManager._lutGenerator._basedOnHash1 != cameraLutDefine.lut1Hash || layerManager._lutGenerator._basedOnHash2 != cameraLutDefine.lut2Hash)
                layerManager._lutGenerator.Convert(cameraLutDefine.lut1, cameraLutDefine.lut2);

            // Intensity follows the define's curve evaluated at the manager's lerp value.
            layerManager._lutGenerator.intensity = cameraLutDefine.curve.Evaluate(layerManager._lerpValue);



            // Parallax
            var currentParallaxScale = (layerManager._referenceScale + ((currentZoom - layerManager._referenceScale) * cameraLutDefine._parallaxScale)) / currentZoom;

            _lutCamera.projectionMatrix = originalProjection;
            layerManager.CopyCameraProjectionWithZoom(_lutCamera, _lutCamera, currentParallaxScale);

            if (cameraLutDefine.lut1 == null) cameraLutDefine.lut1 = layerManager._defaultLut;
            if (cameraLutDefine.lut2 == null) cameraLutDefine.lut2 = layerManager._defaultLut;

            // Move camera to view inside of boat
            _lutCamera.transform.localPosition =
                cameraLutDefine._isMoving ? (Vector3)layerManager._offset : Vector3.zero;

            _lutCamera.transform.localRotation = cameraLutDefine._isMoving
                ? Quaternion.AngleAxis(layerManager._angle, Vector3.forward)
                : Quaternion.identity;

            // Set up culling mask
            _lutCamera.cullingMask = Application.isPlaying ? layerManager._cullingMask : 0;

            // Lifts the camera 1000 units to view the inside; it is moved back at the end of the
            // iteration.
            _lutCamera.transform.position += Vector3.up * 1000f;

            // Inside culls use deltaY 0 and the inside flag, so defines with the same parallax
            // factor share one inside cull.
            var insideResults = cullingResultsCache.GetCullingResults(context, layerManager, cameraLutDefine, 0, currentZoom, true);
            // Inside lights need lights on the define, the light debug flag clear, and
            // pseudo-inside computations enabled.
            bool performInsideLightCalculation = cameraLutDefine._hasLights && !GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_DISABLE_LIGHT) && enablePseudoInsideComputations;
            if (performInsideLightCalculation)
            {
                bool layerHasLightCalulcations = enableBlitlessRendering && !firstInsideRenderingPass;
                firstInsideRenderingPass = false;

                CalculateLightInformation(cameraLutDefine, context, insideResults, lightTexture, layerHasLightCalulcations, true);

                using (var bufferScoper = CommandBufferScope("Inside: Enable Lights"))
                    bufferScoper.cmd.DisableShaderKeyword("DISABLE_LIGHTS");
            }
            else
            {
                using (var bufferScoper = CommandBufferScope("Inside: Disable Lights"))
                    bufferScoper.cmd.EnableShaderKeyword("DISABLE_LIGHTS");
            }
            context.SetupCameraProperties(_lutCamera);



            #region Old Insides 
            // Flushed so the matrices, target and viewport are set before the context draws below.
            using (var bufferScoper = CommandBufferScope("Inside: Setup camera", true))
            {
                bufferScoper.cmd.SetViewProjectionMatrices(_lutCamera.worldToCameraMatrix, _lutCamera.projectionMatrix);

                if (enableBlitlessRendering)
                {
                    // Character layers draw into the inside shadow texture and are blitted into
                    // the inside texture afterwards. Other layers draw straight into the inside
                    // texture in blitless mode, or into the temporary in the blit path.
                    if (cameraLutDefine._lutLayerType == LutLayerType.LUT_CHARACTER)
                    {
                        bufferScoper.cmd.SetRenderTarget(layerManager._insideShadowTexture);
                    }
                    else
                    {
                        bufferScoper.cmd.SetRenderTarget(insideTexture);
                    }
                }
                else
                {
                    if (cameraLutDefine._lutLayerType == LutLayerType.LUT_CHARACTER)
                    {
                        bufferScoper.cmd.SetRenderTarget(layerManager._insideShadowTexture);
                    }
                    else
                    {
                        bufferScoper.cmd.SetRenderTarget(tempTexture);
                    }
                }

                bufferScoper.cmd.SetViewport(_lutCamera.pixelRect);
            }
            #endregion

            // Blitless: the LUT is bound globally, then the extra and main LUTs are disabled and
            // inline LUTs turned off while the inside is drawn. The inside pass ends by enabling
            // inline LUTs again.
            if (enableBlitlessRendering)
            {
                layerManager._lutGenerator.UpdateLut(layerManager._lightIntensityFinal);

                using (var bufferScoper = CommandBufferScope("Apply LUTs"))
                    layerManager._lutGenerator.ApplyLutGlobally(bufferScoper.cmd);

                using (var bufferScoper = CommandBufferScope("Disable LUTs"))
                    DisableLuts(bufferScoper.cmd, true);

                using (var bufferScoper = CommandBufferScope("Inside: Disable Luts"))
                {
                    bufferScoper.cmd.EnableShaderKeyword("DISABLE_LUTS");
                    bufferScoper.cmd.DisableShaderKeyword("ENABLE_INLINE_LUTS");
                }
            }
            else
            {
                // Since the main camera has a volume on it which activates the LUT rendering, we don't want the shadow camera having the benefit
                using (var bufferScoper = CommandBufferScope("Prepare rendering"))
                    bufferScoper.cmd.EnableShaderKeyword("DISABLE_LUTS");
            }






            // No mention of sorting order or render queue here, becuase those were only important for Sorting Group components. 
            // The SpriteRenderer component's sorting layer is respected though.
            if (cameraLutDefine.renderingLayerMask != 0)
            {
                // Clears only when the target is per-layer scratch (the temporary or the inside
                // shadow texture); in blitless mode, non-character layers accumulate directly into
                // the shared inside texture.
                if (!enableBlitlessRendering || cameraLutDefine._lutLayerType == LutLayerType.LUT_CHARACTER)
                    using (var bufferScoper = CommandBufferScope("Inside: Clear", true))
                        bufferScoper.cmd.ClearRenderTarget(true, true, Color.clear);
                
                layerManager._debugRenderCount++;

                opaqueFilterSettings.renderingLayerMask = cameraLutDefine.renderingLayerMask;
                opaqueFilterSettings.layerMask = _lutCamera.cullingMask;

                context.DrawRenderers(insideResults, ref opaqueDrawSettings, ref opaqueFilterSettings);

                transparentFilterSettings.renderingLayerMask = cameraLutDefine.renderingLayerMask;
                transparentFilterSettings.layerMask = _lutCamera.cullingMask;

                context.DrawRenderers(insideResults, ref transparentDrawSettings, ref transparentFilterSettings);
            }

            #region Old Inside Blitting Logic
            // Blit the inside RT to the lower layer
            if (enableBlitlessRendering)
            {
                // Blitless: only character layers need a blit, which copies the shadow texture
                // into the inside texture with the per-define inside material.
                layerManager.DisableLuts(true);

                cameraLutDefine._blitInsideMaterialInstance.CopyPropertiesFromMaterial(layerManager._blitMaterial);

                if (cameraLutDefine._lutLayerType == LutLayerType.LUT_CHARACTER)
                {
                    using (var bufferScoper = CommandBufferScope("Inside: Blit InsideShadow to Inside"))
                        bufferScoper.cmd.Blit(layerManager._insideShadowTexture, insideTexture, cameraLutDefine._blitInsideMaterialInstance);
                }
            }
            else
            {
                // Blit path: the LUT is written into the shared blit material and copied into the
                // per-define instance, so each queued blit keeps its own layer's LUT.
                layerManager._lutGenerator.UpdateLut(layerManager._lightIntensityFinal);
                layerManager._lutGenerator.ApplyLutToMaterial(layerManager._blitMaterial);

                layerManager.DisableLuts(true);

                using (var bufferScoper = CommandBufferScope("Inside: Disable Luts"))
                    bufferScoper.cmd.EnableShaderKeyword("DISABLE_LUTS");

                cameraLutDefine._blitInsideMaterialInstance.CopyPropertiesFromMaterial(layerManager._blitMaterial);

                if (cameraLutDefine._lutLayerType == LutLayerType.LUT_CHARACTER)
                {
                    using (var bufferScoper = CommandBufferScope("Inside: Blit InsideShadow to Inside"))
                        bufferScoper.cmd.Blit(layerManager._insideShadowTexture, insideTexture, cameraLutDefine._blitInsideMaterialInstance);
                }
                else
                {
                    using (var bufferScoper = CommandBufferScope("Inside: Blit InsideTemp to Inside"))
                        bufferScoper.cmd.Blit(tempTexture, insideTexture, cameraLutDefine._blitInsideMaterialInstance);
                }
            }
            #endregion

            // Re-enable Luts
            if (!GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_DISABLE_LUTS))
            {
                using (var bufferScoper = CommandBufferScope("Inside: Enable Luts"))
                    bufferScoper.cmd.DisableShaderKeyword("DISABLE_LUTS");
            }


            #region PseudoInside
            if (enablePseudoInsideComputations)
            {
                #region PseudoInside Fake Light Fix
                // For defines that apply light to pseudo inside, light is drawn again from the
                // non-inside cull into the pseudo-inside layer light texture. The yOffset of -1000
                // cancels the 1000-unit lift still on the LUT camera, so the light camera sees the
                // normal layer position.
                if (performInsideLightCalculation && cameraLutDefine._applyLightToPseudoInside)
                {
                    string insidePseudoLayerLightLayeScopeName = "Inside: PseudoInside Light";

                    using (var bufferScoper = CommandBufferScope(insidePseudoLayerLightLayeScopeName))
                        bufferScoper.BeginSample();

                    var thisLayerLightCullingResults = cullingResultsCache.GetCullingResults(context, layerManager, cameraLutDefine, 0, currentZoom, false);

                    CalculateLightInformation(cameraLutDefine, context, thisLayerLightCullingResults, m_PseudoInsideLayerLightRT, false, true, -1000f);

                    // Remembered so that PerformRender binds this light texture for this layer
                    // instead of drawing its lights again.
                    _pseudoInsideLightLayerIndex = i;

                    using (var bufferScoper = CommandBufferScope(insidePseudoLayerLightLayeScopeName))
                    {
                        bufferScoper.cmd.DisableShaderKeyword("DISABLE_LUTS");
                        // The layer's light is blitted into lightTexture through the pseudo-inside
                        // light material, and lightTexture becomes _LightTex.
                        bufferScoper.cmd.Blit(m_PseudoInsideLayerLightRT, lightTexture, layerManager._blitPseudoInsideLightMaterial);
                        bufferScoper.cmd.SetGlobalTexture(_LightTexId, lightTexture);
                        bufferScoper.EndSample();
                    }
                }
                #endregion

                #region PseudoInside Blitting
                {
                    // Blitless: the pseudo-inside LUT keyword and light texture are set globally
                    // instead of rendering a separate pseudo-inside image.
                    if (enableBlitlessRendering)
                    {
                        using (var bufferScoper = CommandBufferScope("Setup Pseudo Inside Luts"))
                        {
                            bufferScoper.cmd.EnableShaderKeyword("PSEUDOINSIDE_LUT_ENABLED");
                            bufferScoper.cmd.SetGlobalTexture("_PseudoInsideLightTex", lightTexture);
                            layerManager._lutGenerator.ApplyPseudoInsideLut(bufferScoper.cmd);
                        }

                    }
                    else
                    {
                        // Blit path: the layer manager's LUTs are enabled in pseudo-inside mode,
                        // and the layer is blitted into the pseudo-inside texture with its own
                        // material instance.
                        layerManager.EnableLuts(true);

                        cameraLutDefine._blitPseudoInsideMaterialInstance.CopyPropertiesFromMaterial(layerManager._blitMaterial);


                        if (cameraLutDefine._lutLayerType == LutLayerType.LUT_CHARACTER)
                        {
                            using (var bufferScoper = CommandBufferScope("Inside: Blit InsideShadow to PseudoInside"))
                                bufferScoper.cmd.Blit(layerManager._insideShadowTexture, pseudoInsideTexture, cameraLutDefine._blitPseudoInsideMaterialInstance);
                        }
                        else
                        {
                            using (var bufferScoper = CommandBufferScope("Inside: Blit InsideTemp to PseudoInside"))
                                bufferScoper.cmd.Blit(tempTexture, pseudoInsideTexture, cameraLutDefine._blitPseudoInsideMaterialInstance);
                        }
                    }
                }
                #endregion
            }
            #endregion

            // Blit path: the accumulated inside is copied back into the temporary through the
            // between-pass material, so the next layer starts from it.
            if (!enableBlitlessRendering)
            {
                using (var bufferScoper = CommandBufferScope("Inside: Blit layer result"))
                    bufferScoper.cmd.Blit(insideTexture, tempTexture, layerManager._betweenPassClear);
            }

            #region Move camera back to original position
            // Undoes the lift made at the top of the iteration, using world position just as the
            // lift did.
            _lutCamera.transform.position -= Vector3.up * 1000f;
            #endregion

            _lutCamera.clearFlags = CameraClearFlags.SolidColor;

            using (var bufferScoper = CommandBufferScope(insideLayerScopeName))
                bufferScoper.EndSample();
        }

        // Revert the projection change.
        _lutCamera.projectionMatrix = originalProjection;

        // End Insides

        using (var bufferScoper = CommandBufferScope(insideScopeName, true))
        {
            // Blitless: inline LUTs, turned off for the inside draws, are re-enabled for the
            // layers; this scope flushes.
            if (enableBlitlessRendering)
                bufferScoper.cmd.EnableShaderKeyword("ENABLE_INLINE_LUTS");

            bufferScoper.EndSample();
        }
    }

    /// <summary>
    /// Lets an active ScreenLightFlash on the source camera perform the final copy with its effect;
    /// otherwise does a plain blit.
    /// </summary>
    private void BlitWithScreenEffects(CommandBuffer commandBuffer, RenderTargetIdentifier source, RenderTargetIdentifier destination)
    {
        var screenLightFlash = _srcCamera.GetComponent<ScreenLightFlash>();

        if (screenLightFlash != null && screenLightFlash.isActiveAndEnabled)
        {
            screenLightFlash.Apply(commandBuffer, source, destination);
            return;
        }

        commandBuffer.Blit(source, destination);
    }

    /// <summary>
    /// Draws the define's light objects into renderTarget at half resolution and binds it as
    /// _LightTex. It copies the LUT camera's pose (raised by yOffset), projection and rect to the
    /// light camera, and sets the light blend globals and LIGHT_PASS for the draw before writing
    /// back the blend values used outside light passes. DISABLE_LUTS is left enabled for callers to
    /// reset. additivePass skips the clear so passes can accumulate, and disableOcclusion limits
    /// the light camera to layers 18 and 19.
    /// </summary>
    private void CalculateLightInformation(CameraLutLayerManager.CameraLutDefine cameraLutDefine, ScriptableRenderContext context, CullingResults cull, RenderTargetIdentifier renderTarget, bool additivePass = false, bool disableOcclusion = false, float yOffset = 0)
    {
        if (!cameraLutDefine._hasLights) return;

        string layerScopeName = debugShowDetailedCommandScopes ? $"Lights: {cameraLutDefine._source.name}" : "Lights";
        using (var bufferScoper = CommandBufferScope(layerScopeName))
            bufferScoper.BeginSample();

        _lightCamera.transform.position = _lutCamera.transform.position + Vector3.up * yOffset;
        _lightCamera.transform.rotation = _lutCamera.transform.rotation;
        _lightCamera.projectionMatrix = _lutCamera.projectionMatrix;
        _lightCamera.rect = _lutCamera.rect;

        // Lights, perform more rendering from here
        var oldMask = layerManager._lightCamera.cullingMask;

        using (var bufferScoper = CommandBufferScope("Lights: Setup"))
        {
            // Blend factors and op for the light pass are passed as global ints; the cleanup scope
            // writes the other set back.
            bufferScoper.cmd.EnableShaderKeyword("LIGHT_PASS");
            bufferScoper.cmd.EnableShaderKeyword("DISABLE_LUTS");

            bufferScoper.cmd.SetGlobalInt(_LightObjectBlend1Id, (int)UnityEngine.Rendering.BlendMode.Zero);
            bufferScoper.cmd.SetGlobalInt(_LightObjectBlend2Id, (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            bufferScoper.cmd.SetGlobalInt(_LightObjectAdditiveBlend2Id, (int)UnityEngine.Rendering.BlendMode.One);
            bufferScoper.cmd.SetGlobalInt(_LightObjectBlend3Id, (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            bufferScoper.cmd.SetGlobalInt(_LightObjectBlend4Id, (int)UnityEngine.Rendering.BlendMode.One);
            bufferScoper.cmd.SetGlobalInt(_LightObjectBlendOpId, (int)UnityEngine.Rendering.BlendOp.ReverseSubtract);

            if (!cameraLutDefine._hasLightOcclusion || disableOcclusion)
                layerManager._lightCamera.cullingMask = (1 << 18) | (1 << 19);

            context.SetupCameraProperties(_lightCamera);
            bufferScoper.cmd.SetViewProjectionMatrices(_lightCamera.worldToCameraMatrix, _lightCamera.projectionMatrix);

            bufferScoper.cmd.SetRenderTarget(renderTarget);

            // The viewport is the camera rect in half-size pixels to match the light targets. A
            // full rect on 1920x1080 gives 960x540, and a rect starting at y 0.35 starts at 189.
            Rect viewport = new Rect(_lightCamera.rect.x * _srcCamera.scaledPixelWidth / 2, _lightCamera.rect.y * _srcCamera.scaledPixelHeight / 2, _lightCamera.rect.width * _srcCamera.scaledPixelWidth / 2, _lightCamera.rect.height * _srcCamera.scaledPixelHeight / 2);
            bufferScoper.cmd.SetViewport(viewport);
        }

        if (cameraLutDefine.renderingLayerMask != 0)
        {
            // Flushed so the setup and clear run before the context draws; skipping the clear
            // keeps earlier light passes in the target.
            using (var bufferScoper = CommandBufferScope("Lights: Clear", true))
            {
                if (!additivePass)
                    bufferScoper.cmd.ClearRenderTarget(true, true, Color.black);
            }

            // Uses the light camera's culling mask, which may be the reduced layer 18/19 mask set
            // above.
            opaqueFilterSettings.renderingLayerMask = cameraLutDefine.renderingLayerMask;
            opaqueFilterSettings.layerMask = layerManager._lightCamera.cullingMask;

            context.DrawRenderers(cull, ref opaqueDrawSettings, ref opaqueFilterSettings);

            transparentFilterSettings.renderingLayerMask = cameraLutDefine.renderingLayerMask;
            transparentFilterSettings.layerMask = layerManager._lightCamera.cullingMask;

            context.DrawRenderers(cull, ref transparentDrawSettings, ref transparentFilterSettings);

            layerManager._debugRenderCount++;
        }

        using (var bufferScoper = CommandBufferScope("Lights: Cleanup"))
        {
            // Restores the culling mask saved before setup, then sets the blend globals to the
            // values used outside light passes.
            layerManager._lightCamera.cullingMask = oldMask;

            bufferScoper.cmd.SetGlobalInt(_LightObjectBlend1Id, (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            bufferScoper.cmd.SetGlobalInt(_LightObjectBlend2Id, (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            bufferScoper.cmd.SetGlobalInt(_LightObjectAdditiveBlend2Id, (int)UnityEngine.Rendering.BlendMode.One);
            bufferScoper.cmd.SetGlobalInt(_LightObjectBlend3Id, (int)UnityEngine.Rendering.BlendMode.One);
            bufferScoper.cmd.SetGlobalInt(_LightObjectBlend4Id, (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            bufferScoper.cmd.SetGlobalInt(_LightObjectBlendOpId, (int)UnityEngine.Rendering.BlendOp.Add);

            bufferScoper.cmd.DisableShaderKeyword("LIGHT_PASS");
            // Publishes the final light intensity to shaders after every light pass.
            bufferScoper.cmd.SetGlobalFloat(_GlobalLightModifierId, layerManager._lightIntensityFinal);
        }

        using (var bufferScoper = CommandBufferScope(layerScopeName))
        {
            bufferScoper.cmd.SetGlobalTexture(_LightTexId, renderTarget);
            bufferScoper.EndSample();
        }
    }

    /// <summary>
    /// Every subscribed handler only marks layers stale; the rebuild happens in the next
    /// UpdateRenderingLayers.
    /// </summary>
    private void Start()
    {
        GameUtil.LutManager.LutLayersChanged += OnLutDefineChanged;
        GameUtil.BoatManager.BoatChanged += BoatChanged;
        LevelTransitioner.GetInstance().LevelReady += OnLevelReady;
        SceneManager.sceneLoaded += SceneLoaded;
        SceneManager.sceneUnloaded += SceneUnloaded;
    }

    /// <summary>
    /// Unsubscribes the same five handlers that Start added.
    /// </summary>
    private void OnDestroy()
    {
        GameUtil.BoatManager.BoatChanged -= BoatChanged;
        GameUtil.LutManager.LutLayersChanged -= OnLutDefineChanged;
        LevelTransitioner.GetInstance().LevelReady -= OnLevelReady;
        SceneManager.sceneLoaded -= SceneLoaded;
        SceneManager.sceneUnloaded -= SceneUnloaded;
    }

    /// <summary>
    /// False makes the next UpdateRenderingLayers rescan all loaded scenes and reassign the
    /// per-define bits.
    /// </summary>
    private bool layersUpToDate = false;
    /// <summary>
    /// Refresh layers whenever scene loads
    /// </summary>
    private void SceneLoaded(Scene scene, LoadSceneMode mode)
    {
        layersUpToDate = false;
    }

    /// <summary>
    /// Refresh layers whenever scene unloads
    /// </summary>
    private void SceneUnloaded(Scene scene)
    {
        layersUpToDate = false;
    }

    private void BoatChanged()
    {
        layersUpToDate = false;
    }

    private void OnLutDefineChanged()
    {
        layersUpToDate = false;
    }

    private void OnLevelReady()
    {
        layersUpToDate = false;
    }

    /// <summary>
    /// Lets other code request the full rescan on the next update.
    /// </summary>
    public void ForceLayerUpdate()
    {
        layersUpToDate = false;
    }

    /// <summary>
    /// Registers a RenderingLayerMaskUpdater for fetching own render objects.
    /// </summary>
    /// <param name="renderingLayerMaskUpdater"></param>
    /// <param name="needsContinuousUpdates">Included in check loop. Can change.</param>
    public void RegisterRenderingLayerMaskUpdater(RenderingLayerMaskUpdater renderingLayerMaskUpdater, bool needsContinuousUpdates)
    {
        // Continuous updaters are polled on each update, while one-shot ones are handled once.
        // Each list ignores duplicates, but one updater can sit in both lists if it is registered
        // both ways.
        if (needsContinuousUpdates)
        {
            if (!_renderingLayerMaskUpdaters.Contains(renderingLayerMaskUpdater))
                _renderingLayerMaskUpdaters.Add(renderingLayerMaskUpdater);
        }
        else
        {
            if (!_oneShotRenderingLayerMaskUpdaters.Contains(renderingLayerMaskUpdater))
                _oneShotRenderingLayerMaskUpdaters.Add(renderingLayerMaskUpdater);
        }



        // Child sprite renderers, inactive ones included, are also handed to the sprite render
        // manager when it exists.
        if (spriteRenderManager != null)
        {
            foreach (var spriteRenderer in renderingLayerMaskUpdater.GetComponentsInChildren<SpriteRenderer>(true))
            {
                spriteRenderManager.RegisterSpriteRenderer(spriteRenderer);
            }
        }
    }

    /// <summary>
    /// Unregisters a RenderingLayerMaskUpdater. Removes this component from loop and oneshot queue.
    /// </summary>
    /// <param name="renderingLayerMaskUpdater"></param>
    public void UnregisterRenderingLayerMaskUpdater(RenderingLayerMaskUpdater renderingLayerMaskUpdater)
    {
        // Removes the updater from both lists; List.Remove ignores a missing entry.
        _renderingLayerMaskUpdaters.Remove(renderingLayerMaskUpdater);
        _oneShotRenderingLayerMaskUpdaters.Remove(renderingLayerMaskUpdater);
    }

    /// <summary>
    /// Returns the index of the next non-empty define after layerIndex, or -1 when none remains.
    /// With starting Z values 0, 5, 5, 10, index 0 skips empty index 1 and returns 2.
    /// </summary>
    public int GetNextValidLayerIndex(int layerIndex)
    {
        int validLayerFirstIndex = layerIndex + 1;

        while (validLayerFirstIndex < layerManager._cameraLutDefines.Count && IsLayerEmpty(validLayerFirstIndex))
            validLayerFirstIndex++;

        if (validLayerFirstIndex < layerManager._cameraLutDefines.Count)
            return validLayerFirstIndex;

        return -1;
    }

    /// <summary>
    /// A define is empty when the next define starts at exactly the same Z, so of a run of equal Z
    /// values only the last counts. The last define is never empty.
    /// </summary>
    public bool IsLayerEmpty(int layerIndex)
    {
        float currentLayerZ = layerManager._cameraLutDefines[layerIndex]._startingZ;
        int nextLayerIndex = layerIndex + 1;

        return nextLayerIndex < layerManager._cameraLutDefines.Count && layerManager._cameraLutDefines[nextLayerIndex]._startingZ == currentLayerZ;
    }

    /// <summary>
    /// Builds a slash-separated path from the root down, for example Root/Child/Leaf.
    /// </summary>
    private string GetFullPathName(Transform t)
    {
        string name = t.name;
        while (t.parent != null)
        {
            t = t.parent;
            name = t.name + '/' + name;
        }
        return name;
    }

    /// <summary>
    /// Logs every renderer in all loaded scenes, inactive ones included, that has z in [-1000,
    /// 1000), all low eight rendering-layer bits set, and a Unity layer included in the LUT camera
    /// mask or layers 18 and 19. Disabled renderers are tagged.
    /// </summary>
    public void DebugDetectObjectsInEveryLayer()
    {
        var rootObjects = new List<GameObject>();
        int sceneCount = SceneManager.sceneCount;
        Scene[] scenes = new Scene[sceneCount];
        for (int i = 0; i < sceneCount; ++i)
        {
            scenes[i] = SceneManager.GetSceneAt(i);
            rootObjects.AddRange(scenes[i].GetRootGameObjects());
        }

        var objectRenderers = new List<Renderer>();

        foreach (var o in rootObjects)
        {
            objectRenderers.AddRange(o.GetComponentsInChildren<Renderer>(true));
        }

        Debug.Log($"Looking for renderers in every layer from: {objectRenderers.Count} renderers.");

        var mask = _lutCamera.cullingMask | (1 << 18) | (1 << 19);
        foreach (var renderer in objectRenderers)
        {
            var z = renderer.transform.position.z;
            if (z >= -1000 && z < 1000 && (renderer.renderingLayerMask & 255u) == 255u && ((mask & (1 << renderer.gameObject.layer)) != 0))
            {
                if (renderer.enabled)
                    Debug.Log($" => {GetFullPathName(renderer.transform)}");
                else
                    Debug.Log($"[Disabled] => {GetFullPathName(renderer.transform)}");
            }
        }
    }

    /// <summary>
    /// Gives each renderer the rendering layer bit of the define whose Z range holds it. When
    /// layers are stale, every renderer in all loaded scenes is rescanned and bits are reassigned
    /// to defines; otherwise, only renderers under updaters that request it are redone.
    /// </summary>
    public void UpdateRenderingLayers()
    {
        // The debug request is one-shot: it runs once and then clears itself.
        if (bDetectObjectsInEveryLayer)
        {
            DebugDetectObjectsInEveryLayer();
            bDetectObjectsInEveryLayer = false;
        }


        if (!layersUpToDate)
        {
            layersUpToDate = true;

            var rootObjects = new List<GameObject>();
            int sceneCount = SceneManager.sceneCount;
            Scene[] scenes = new Scene[sceneCount];
            for (var i = 0; i < sceneCount; ++i)
            {
                scenes[i] = SceneManager.GetSceneAt(i);
                rootObjects.AddRange(scenes[i].GetRootGameObjects());
            }

            foreach (var o in rootObjects)
            {
                o.GetComponentsInChildren(true, _tempChildRenderers);

                _tempRenderers.AddRange(_tempChildRenderers);
            }

            // Register the sprite renderers found among the child renderers.
            if (spriteRenderManager != null)
            {
                foreach (var spriteRenderer in _tempRenderers.OfType<SpriteRenderer>())
                {
                    spriteRenderManager.RegisterSpriteRenderer(spriteRenderer);
                }
            }


            {
                // Non-empty defines get consecutive bits in index order, and empty ones get mask
                // 0, so they draw nothing. Z values 0, 5, 5, 10 give masks 1, 0, 2, 4 and ids 1,
                // 0, 2, 3. C# takes uint shift counts modulo 32, so a 33rd non-empty define would
                // get bit 0 again.
                int renderingLayerIndex = 0;
                for (int i = 0; i < layerManager._cameraLutDefines.Count; i++)
                {

                    // We need to regenerate the materials since the sorting layer id hash is stored on the materials.
                    var cameraLutDefine = layerManager._cameraLutDefines[i];

                    // Instances are created once from the shared materials and then kept; each
                    // frame copies properties into them before queuing their blits.
                    if (cameraLutDefine._reflectionMaterialInstance == null) cameraLutDefine._reflectionMaterialInstance = new Material(layerManager._altBlitMaterial);
                    if (cameraLutDefine._blitMaterialInstance == null) cameraLutDefine._blitMaterialInstance = new Material(layerManager._blitMaterial);
                    if (cameraLutDefine._blitInsideMaterialInstance == null) cameraLutDefine._blitInsideMaterialInstance = new Material(layerManager._blitMaterial);
                    if (cameraLutDefine._blitPseudoInsideMaterialInstance == null) cameraLutDefine._blitPseudoInsideMaterialInstance = new Material(layerManager._blitMaterial);

                    if (IsLayerEmpty(i))
                    {
                        cameraLutDefine.renderingLayerMask = 0;
                        cameraLutDefine.renderingLayerMaskId = 0;

                        continue;
                    }

                    uint mask = 1u << renderingLayerIndex;
                    cameraLutDefine.renderingLayerMask = mask;
                    cameraLutDefine.renderingLayerMaskId = renderingLayerIndex + 1;
                    
                    renderingLayerIndex += 1;
                }
            }
        }



        else
        {
            // Continuous updaters contribute their child renderers only on updates where their
            // check reports true.
            foreach (var renderingLayerMaskUpdater in _renderingLayerMaskUpdaters)
            {
                if(renderingLayerMaskUpdater.PerformLayerMasksUpdateCheck())
                {
                    renderingLayerMaskUpdater.GetComponentsInChildren(true, _tempChildRenderers);

                    _tempRenderers.AddRange(_tempChildRenderers);
                }
            }

            // Destroyed one-shot updaters are skipped; the rest are processed once and marked
            // updated, and the list is then cleared.
            foreach (var renderingLayerMaskUpdater in _oneShotRenderingLayerMaskUpdaters)
            {
                if (renderingLayerMaskUpdater != null)
                {
                    renderingLayerMaskUpdater.GetComponentsInChildren(true, _tempChildRenderers);

                    _tempRenderers.AddRange(_tempChildRenderers);
                    renderingLayerMaskUpdater.MarkUpdated();
                }
            }

            _tempChildRenderers.Clear();

            _oneShotRenderingLayerMaskUpdaters.Clear();
        }

        // Nothing to reassign on this call.
        if (_tempRenderers.Count == 0)
            return;

        #region Update Rendering Layer Masks
        #region Optimized setup
        // The following optimization methods gather data for a precomputed
        // result that can be looked up and assigned in O(1)
        if (_layerUpdateData == null || _layerUpdateData.Length != layerManager._cameraLutDefines.Count)
        {
            _layerUpdateData = new LayerUpdateData[layerManager._cameraLutDefines.Count];
        }

        // Each range runs from a define's starting Z to just below the next non-empty define's Z,
        // or to 1000 past its own start for the top one. With Z 0, 5, 5, 10, define 0 covers [0,
        // 4.9999), define 2 covers [5, 9.9999) and define 3 covers [10, 1009.9999).
        for (int i = 0; i < layerManager._cameraLutDefines.Count; i++)
        {
            var cameraLutDefine = layerManager._cameraLutDefines[i];
            int validLayerIndex = GetNextValidLayerIndex(i);
            var validNextLayer = validLayerIndex >= 0 ? layerManager._cameraLutDefines[validLayerIndex] : null;

            float layerStart = cameraLutDefine._startingZ;
            float layerEnd = (validNextLayer != null ? validNextLayer._startingZ : layerStart + 1000) - 0.0001f;

            _layerUpdateData[i] = new LayerUpdateData()
            {
                renderingLayerMask = cameraLutDefine.renderingLayerMask,
                nearClipPlane = layerStart,
                fudgedFarClipPlane = layerEnd,
            };
        }
        #endregion

        foreach (var renderer in _tempRenderers)
        {
            var renderZ = renderer.transform.position.z;

            // Assign data from the last layer to the first so we don't need to check if there's another layer overlapping
            for (int i = _layerUpdateData.Length - 1; i >= 0; i--)
            {
                var layerUpdateData = _layerUpdateData[i];
                // Searching from the last define down takes the highest matching layer, and the
                // mask test passes over empty defines. A renderer at z 7 gets define 2's mask,
                // while one at -3 keeps the mask it already had.
                if (layerUpdateData.renderingLayerMask > 0 
                    && renderZ >= layerUpdateData.nearClipPlane
                    && renderZ < layerUpdateData.fudgedFarClipPlane)
                {
                    renderer.renderingLayerMask = layerUpdateData.renderingLayerMask;
                    break;
                }
            }
        }
        #endregion

        _tempRenderers.Clear();
    }


    /// <summary>
    /// Precomputed per-define mask and half-open Z range [nearClipPlane, fudgedFarClipPlane) used
    /// to assign renderers.
    /// </summary>
    struct LayerUpdateData
    {
        public uint renderingLayerMask;
        public float nearClipPlane;
        public float fudgedFarClipPlane;
    }

    /// <summary>
    /// Queues setup for each of the three active extra LUT slots and records that it did. In
    /// pseudo-inside mode, slots whose LUT ignores pseudo inside are left alone. It always ends
    /// with the main LUT marked on.
    /// </summary>
    public void EnableLuts(CommandBuffer commandBuffer, bool isPseudoInside)
    {
        AddPostProcessLut luts = layerManager.GetActiveExtraLut(0);

        if (luts)
        {
            if (!isPseudoInside || !luts._ignorePseudoInside)
            {
                extraLutEnabled_1 = true;
                luts.SetupExtraLut(commandBuffer, 0);
            }
        }

        AddPostProcessLut luts2 = layerManager.GetActiveExtraLut(1);

        if (luts2)
        {
            if (!isPseudoInside || !luts2._ignorePseudoInside)
            {
                extraLutEnabled_2 = true;
                luts2.SetupExtraLut(commandBuffer, 1);
            }
        }

        AddPostProcessLut luts3 = layerManager.GetActiveExtraLut(2);

        if (luts3)
        {
            if (!isPseudoInside || !luts3._ignorePseudoInside)
            {
                extraLutEnabled_3 = true;
                luts3.SetupExtraLut(commandBuffer, 2);
            }
        }

        layerManager._useMainLuts = true;
    }

    /// <summary>
    /// Disables the extra LUTs and, when asked, marks the main LUT off, so the keyword logic that
    /// follows sets DISABLE_LUTS.
    /// </summary>
    public void DisableLuts(CommandBuffer commandBuffer, bool disableMainLut)
    {
        DisableMaterialLuts(commandBuffer);

        // Main lut is not material LUT so it needs the camera volume to be set. This can be caused by disabling before drawing layers.
        if (disableMainLut)
            layerManager._useMainLuts = false;
    }

    /// <summary>
    /// Only slots recorded as enabled get disable commands, and their flags are then cleared; a
    /// second call in a row emits nothing.
    /// </summary>
    public void DisableMaterialLuts(CommandBuffer commandBuffer)
    {
        if (extraLutEnabled_1)
        {
            commandBuffer.SetGlobalFloat("_ExtraLutIntensity1", 0);
            commandBuffer.DisableShaderKeyword("EXTRA_LUT_ENABLED_1");
            commandBuffer.DisableShaderKeyword("EXTRA_LUT_USE_LIGHT_1");
            extraLutEnabled_1 = false;
        }

        if (extraLutEnabled_2)
        {
            commandBuffer.SetGlobalFloat("_ExtraLutIntensity2", 0);
            commandBuffer.DisableShaderKeyword("EXTRA_LUT_ENABLED_2");
            commandBuffer.DisableShaderKeyword("EXTRA_LUT_USE_LIGHT_2");
            extraLutEnabled_2 = false;
        }

        if (extraLutEnabled_3)
        {
            commandBuffer.SetGlobalFloat("_ExtraLutIntensity3", 0);
            commandBuffer.DisableShaderKeyword("EXTRA_LUT_ENABLED_3");
            commandBuffer.DisableShaderKeyword("EXTRA_LUT_USE_LIGHT_3");
            extraLutEnabled_3 = false;
        }
    }

    /// <summary>
    /// Track which extra LUT slots have had setup commands queued since their last disable; reset
    /// at the start of each frame.
    /// </summary>
    private bool extraLutEnabled_1 = false;
    private bool extraLutEnabled_2 = false;
    private bool extraLutEnabled_3 = false;

    /// <summary>
    /// Inspector trigger: the next UpdateRenderingLayers logs renderer placement once and then
    /// clears this flag.
    /// </summary>
    public bool bDetectObjectsInEveryLayer = false;

    /// <summary>
    /// Wraps one named section of commands. With detailed scopes on, it owns a pooled buffer that
    /// is executed on the current context and released on Dispose. With them off, it borrows the
    /// shared buffer and executes and clears it on Dispose only when executeAndClear is set, so
    /// commands from several scopes run together at the next flushing scope.
    /// </summary>
    private struct ScopedCommandBuffer : IDisposable
    {
        public CommandBuffer cmd;
        private bool releaseCommandBufferToPool;
        private CameraLutLayerManagerRenderer renderer;

        private string scopeName;
        private bool executeAndClear;

        public ScopedCommandBuffer(CameraLutLayerManagerRenderer renderer, string scopeName, bool executeAndClear = false)
        {
            this.renderer = renderer;
            this.scopeName = scopeName;
            this.executeAndClear = executeAndClear;
            if (renderer.debugShowDetailedCommandScopes)
            {
                this.cmd = CommandBufferPool.Get(scopeName);
                releaseCommandBufferToPool = true;
            }
            else
            {
                this.cmd = renderer.buffer;
                releaseCommandBufferToPool = false;
            }
        }

        /// <summary>
        /// Profiler samples are written only when detailed scopes are on or forced; Begin and End
        /// must pass the same flag to stay balanced.
        /// </summary>
        public void BeginSample(bool alwaysSetSampleName = false)
        {
            if (renderer.debugShowDetailedCommandScopes || alwaysSetSampleName)
                cmd.BeginSample(scopeName);
        }

        public void EndSample(bool alwaysSetSampleName = false)
        {
            if (renderer.debugShowDetailedCommandScopes || alwaysSetSampleName)
                cmd.EndSample(scopeName);
        }

        public void Dispose()
        {
            if(releaseCommandBufferToPool)
            {
                renderer.currentContext.ExecuteCommandBuffer(cmd);
                CommandBufferPool.Release(cmd);
            }
            else if (executeAndClear)
            {
                renderer.currentContext.ExecuteCommandBuffer(cmd);
                cmd.Clear();
            }
        }
    }
}
