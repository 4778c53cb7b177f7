/*
 * Renders a light source and its occluders into an offscreen texture shown on a display object's
 * material, which also receives beam parameters. UpdateLightRenderZone is subscribed to
 * GameUtil.LutManager.BeforeRender while the component is enabled. Each call sizes the texture to
 * the quality setting and can ease the beam opacity. It then either clears the texture once when
 * flagged, or rebuilds and runs a CommandBuffer that draws from the child camera's view. Awake
 * must find a child Camera, and Start must resolve the display material before the first call.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class LightRenderZone : MonoBehaviour
{

    private Camera _camera;
    private float _depth;
    private RenderTexture rt1;

    public GameObject display;
    public Renderer lightSource;
    public List<Renderer> _occluderList;

    public bool _useSunOccluder;
    public Material _occluderMaterial;

    public int _rendertextureWidth;
    public int _rendertextureHeight;

    [Range(1, 100)]
    public int _raySamples;

    public float _beamLength = 1.0f;
    public float _beamOpacity = 1.0f;


    private Renderer displayRenderer;
    private CommandBuffer commandBuffer;
    private Material displayMat;
    private bool _clearFlag = false;

    public bool _seekOpacityGoal;
    public float _beamOpacityGoal;
    public float _opacitySeekRate;

    void Awake()
    {
        _camera = GetComponentInChildren<Camera>();
        _depth = _camera.depth;
        // Orthographic size is half the height, so the camera's view height matches the zone's
        // local Y scale.
        _camera.orthographicSize = transform.localScale.y / 2.0f;
    }

    void Start()
    {
        //Disable the water box
        Collider2D waterBox = GetComponent<Collider2D>();
        if(waterBox)
            waterBox.enabled = false;
        displayRenderer = display.GetComponent<Renderer>();
        // Renderer.material hands back this renderer's own material instance, which OnDestroy
        // destroys.
        displayMat = displayRenderer.material;

        // An object tagged SunOccluder must exist whenever _useSunOccluder is set, since its
        // Renderer is added to the list.
        if (_useSunOccluder)
            _occluderList.Add(GameObject.FindGameObjectWithTag("SunOccluder").GetComponent<Renderer>());
    }

    void OnEnable()
    {
        // Without a LutManager the zone never subscribes and so never updates.
        if(GameUtil.LutManager)
            GameUtil.LutManager.BeforeRender += UpdateLightRenderZone;
    }

    void OnDisable()
    {
        if(GameUtil.LutManager)
            GameUtil.LutManager.BeforeRender -= UpdateLightRenderZone;
    }

    void OnDestroy()
    {
        if (rt1 != null)
        {
            rt1.Release();
        }
        Destroy(displayMat);
    }

    void UpdateLightRenderZone()
    {
        //get dimensions for render texture
        int width = GameUtil.GraphicsQualitySetting == GraphicsQuality.LOW ? _rendertextureWidth / 2 : _rendertextureWidth;
        // Low quality halves both sizes with integer division, e.g. 255 becomes 127. A changed
        // setting makes the check below recreate the texture.
        int height = GameUtil.GraphicsQualitySetting == GraphicsQuality.LOW ? _rendertextureHeight / 2 : _rendertextureHeight;

        // Frame-rate-dependent easing: each call closes deltaTime*_opacitySeekRate of the
        // remaining gap, e.g. rate 2 at 60 fps covers about 3% per frame.
        if (_seekOpacityGoal)
            _beamOpacity = Mathf.Lerp(_beamOpacity, _beamOpacityGoal, Time.deltaTime * _opacitySeekRate);

        //set render texture
        if (rt1 == null || rt1.width != width || rt1.height != height)
        {
            // The old texture is released before a new one is made and assigned to both the camera
            // and the display material.
            if (rt1 != null)
            {
                rt1.Release();
            }
            rt1 = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32);
            _camera.targetTexture = rt1;
            displayMat.mainTexture = rt1;
        }

        //render shader
        if (lightSource != null)
        {
            SpriteRenderer aSpriteLightSource = lightSource as SpriteRenderer;
            if (aSpriteLightSource != null)
            {
                // A fully transparent sprite source hides the display and skips the buffer;
                // non-sprite renderers are always drawn.
                if (aSpriteLightSource.color.a <= 0.0f)
                {
                    display.gameObject.SetActive(false);
                    return; //early discard as an optimization so there is no need to update the command buffer 
                }
            }

            display.gameObject.SetActive(true);
            displayMat.SetFloat("_BeamLength", _beamLength);
            displayMat.SetFloat("_BeamOpacity", _beamOpacity);
            displayMat.SetInt("_RaySamples", _raySamples);
            // A pending clear takes the whole call: the texture is cleared and nothing is drawn
            // until the next call.
            if(_clearFlag)
            {
                ClearRenderTexture();
                _clearFlag = false;
            }
            else
            {
                //update with light source input
                RebuildCommandBuffer(lightSource);
                Graphics.ExecuteCommandBuffer(commandBuffer);
            }
        }
    }

    void RebuildCommandBuffer(Renderer ren)
    {
        RenderTargetIdentifier rendererTargetIdentifier = new RenderTargetIdentifier(rt1);

        commandBuffer = new CommandBuffer();
        commandBuffer.name = "Draw Light VFX ";
        commandBuffer.SetRenderTarget(rendererTargetIdentifier);
        // Clears to opaque black so only the source and occluders show in the texture.
        commandBuffer.ClearRenderTarget(true, true, Color.black, 1);
        // Uses the child camera's matrices so the drawing lines up with its view.
        commandBuffer.SetViewProjectionMatrices(_camera.worldToCameraMatrix, _camera.projectionMatrix);

        if (ren != null)
        {
            commandBuffer.DrawRenderer(ren, ren.sharedMaterial);
            // Occluders are drawn after the light, in list order, with the shared
            // _occluderMaterial.
            if(_occluderList.Count > 0)
            {
                for(int i = 0; i< _occluderList.Count; i++)
                {
                    _occluderMaterial.mainTexture = _occluderList[i].sharedMaterial.mainTexture;
                    commandBuffer.DrawRenderer(_occluderList[i], _occluderMaterial);
                }
            }
        }
    }

    public void ClearRenderTexture()
    {
        // The previously active render texture is restored so other rendering isn't redirected to
        // rt1.
        RenderTexture currentActiveRT = RenderTexture.active;
        RenderTexture.active = rt1;
        // Clears to transparent, unlike the opaque black used by the command buffer.
        GL.Clear(true, true, Color.clear);
        RenderTexture.active = currentActiveRT;
    }

    /// <summary>
    /// The clear happens on the next BeforeRender call, and only if lightSource is set and not
    /// fully transparent.
    /// </summary>
    public void SetClearFlag()
    {
        _clearFlag = true;
    }

    public void SetOpacityGoal(float goal)
    {
        _beamOpacityGoal = goal;
    }

    public void SetOpacitySeekRate(float rate)
    {
        _opacitySeekRate = rate;
    }

    public void SetOpacity(float opacity)
    {
        _beamOpacity = opacity;
    }

    public void SetSeekOpacityGoal(bool state)
    {
        _seekOpacityGoal = state;
    }
}
