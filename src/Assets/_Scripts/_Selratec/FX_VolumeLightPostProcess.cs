/*
 * Draws screen-space light rays from a sun transform as a post effect, with two paths:
 * OnRenderImage for the built-in pipeline, and Apply, which records into a caller's CommandBuffer.
 * Both paths hand _sunPosition to CameraLutLayerManager and read back its _sunScreenSpacePos. They
 * then render a ray mask with _VolumeLightMaterial into a single-channel temporary texture at
 * _resolutionScale of the target, and composite it onto the image with _ApplyVolumeLightMaterial.
 * Both paths skip the rays when the TEMP_DISABLE_SUN_FX flag is set.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class FX_VolumeLightPostProcess : MonoBehaviour
{ 
    public float _lightIntensity;
    public Color _lightColor;
    public Material _VolumeLightMaterial  ;
    public Material _ApplyVolumeLightMaterial;
    public Transform _sunPosition;
    /// <summary>
    /// Fraction of the target size used for the ray texture; 0.25 on a 1920x1080 target gives
    /// 480x270.
    /// </summary>
    public float _resolutionScale = 0.25f;

    private CameraLutLayerManager _cameraLutLayerManager;

    /// <summary>
    /// Shader property ID that names the temporary texture inside command buffers; Apply allocates
    /// and releases it under this ID.
    /// </summary>
    private static int m_VolumeLightRTid = Shader.PropertyToID("_VolumeLightRT");
    private static RenderTargetIdentifier m_VolumeLightRT = new RenderTargetIdentifier(m_VolumeLightRTid);

    void Start()
    {
        _cameraLutLayerManager = GameUtil.mainCamera.GetComponent<CameraLutLayerManager>();
    }

    // Postprocess the image (Built in Pipeline)
    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_DISABLE_SUN_FX))
        {
            // Plain copy so the frame is still shown while the effect is turned off.
            Graphics.Blit(source, destination);
            return;
        }

        _VolumeLightMaterial.SetFloat("_BeamOpacity", _lightIntensity);
        _VolumeLightMaterial.SetColor("_Color", _lightColor);

        // The sun's screen position is taken from CameraLutLayerManager rather than computed here,
        // after it is given the current sun transform.
        _cameraLutLayerManager._sunPosition = _sunPosition;
        Vector3 sunScreenSpacePos = _cameraLutLayerManager._sunScreenSpacePos;

        _VolumeLightMaterial.SetVector("_DebugPosition", sunScreenSpacePos);
        _VolumeLightMaterial.SetVector("_LightPosition", sunScreenSpacePos);
        // Set to 0 here, while Apply sets it to 1.
        _VolumeLightMaterial.SetFloat("_VerticalFlip", 0);

        _ApplyVolumeLightMaterial.SetColor("_Color", _lightColor);

        int tempRTWidth = Mathf.RoundToInt(source.width * _resolutionScale);
        int tempRTHeight = Mathf.RoundToInt(source.height * _resolutionScale);

        // The unmodified image is copied to destination first; the second blit below then draws
        // the rays onto it.
        Graphics.Blit(source, destination);

        // R8 holds a single intensity channel; the ray color comes from
        // _ApplyVolumeLightMaterial's _Color.
        RenderTexture tempTexture = RenderTexture.GetTemporary(
             new RenderTextureDescriptor(tempRTWidth, tempRTHeight)
             {
                 colorFormat = RenderTextureFormat.R8,
                 depthBufferBits = 0,
                 sRGB = QualitySettings.activeColorSpace == ColorSpace.Linear,
                 msaaSamples = 1,
                 enableRandomWrite = false
             });
       
        // A null source means the ray mask comes from the material's parameters alone.
        Graphics.Blit(null, tempTexture, _VolumeLightMaterial);
        Graphics.Blit(tempTexture, destination, _ApplyVolumeLightMaterial);

        // Released every frame so the pooled temporary texture can be reused.
        RenderTexture.ReleaseTemporary(tempTexture);
    }

    // Apply the finalized postprocess image (Scriptable Render Pipeline)
    public void Apply(CommandBuffer buffer, Camera camera)
    {
        // Without a CameraLutLayerManager, either because Start hasn't run or none is on the
        // camera, nothing is recorded.
        if (!_cameraLutLayerManager || GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_DISABLE_SUN_FX))
            return;

        //early discard if sun vfx shouldn't be active on low quality mode
        var aVolumeLightRenderer = _cameraLutLayerManager ? _cameraLutLayerManager.GetComponent<CameraLutLayerManagerRenderer>() : null;
        // Low quality skips the rays only when the renderer component opts in through
        // disableSunVFXInLowQualityMode.
        if (aVolumeLightRenderer != null && aVolumeLightRenderer.disableSunVFXInLowQualityMode)
        {
            if (GameUtil.GraphicsQualitySetting == GraphicsQuality.LOW)
                return;
        }

        // scaledPixelWidth and scaledPixelHeight follow dynamic resolution scaling, so the mask
        // shrinks with the camera target.
        int tempRTWidth = Mathf.RoundToInt(camera.scaledPixelWidth * _resolutionScale);
        int tempRTHeight = Mathf.RoundToInt(camera.scaledPixelHeight * _resolutionScale);

        //Actual magic begins here
        RenderTextureDescriptor renderTextureDescriptor = new RenderTextureDescriptor(tempRTWidth, tempRTHeight);
        renderTextureDescriptor.colorFormat = RenderTextureFormat.R8;
        renderTextureDescriptor.depthBufferBits = 0;
        renderTextureDescriptor.sRGB = QualitySettings.activeColorSpace == ColorSpace.Linear;
        renderTextureDescriptor.msaaSamples = 1;
        renderTextureDescriptor.enableRandomWrite = false;

        // Bilinear filtering smooths the low-resolution mask when it is stretched over the camera
        // target.
        buffer.GetTemporaryRT(m_VolumeLightRTid, renderTextureDescriptor, FilterMode.Bilinear); 
        
        _VolumeLightMaterial.SetFloat("_BeamOpacity", _lightIntensity);
        _cameraLutLayerManager._sunPosition = _sunPosition;
        Vector3 sunScreenSpacePos = _cameraLutLayerManager._sunScreenSpacePos;
        _VolumeLightMaterial.SetVector("_DebugPosition", sunScreenSpacePos);
        _VolumeLightMaterial.SetVector("_LightPosition", sunScreenSpacePos);
        _VolumeLightMaterial.SetFloat("_VerticalFlip", 1);
        _ApplyVolumeLightMaterial.SetColor("_Color", _lightColor);
        buffer.Blit(null, m_VolumeLightRT, _VolumeLightMaterial);
        // Composites straight onto the camera target; the temporary texture is released at the end
        // of the same buffer.
        buffer.Blit(m_VolumeLightRT, BuiltinRenderTextureType.CameraTarget, _ApplyVolumeLightMaterial);
        buffer.ReleaseTemporaryRT(m_VolumeLightRTid);
    }


}
