/*
 * Simulates smoke as a feedback texture: every LateUpdate the zone's registered FX_SmokeEmitter
 * renderers are drawn into rt2, the previous state in rt1 is copied into smokeStateTex, and
 * gfxDisplay's material blits that copy plus the emitter texture back into rt1 as the new state.
 * Both display materials show smokeStateTex, so what appears lags the newest state by one frame.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class SmokeRenderZone : MonoBehaviour
{
    public Texture2D smokeStateTex;

    public Renderer gfxDisplay, gfxDisplay2;  // Draws the smoke to the screen here

    public int width, height;

    public Camera smokeEmitCaptureCam;

    public int zoneId;

    CameraController camPos;


    RenderTexture rt1, rt2;

    Renderer  everlight;

    CommandBuffer commandBuffer;

    Color[] col;

	// Use this for initialization
	void Start () 
    {
        everlight   = GameObject.Find("Everlight").GetComponent<Renderer>();

        rt1     = new RenderTexture(width, height, 0);
        RenderTexture cur = RenderTexture.active;
        RenderTexture.active = rt1;
        // Each new render texture is cleared by making it active, clearing, then restoring the
        // previous active target.
        GL.Clear(true, true, Color.clear);
        RenderTexture.active = cur;
        rt2     = new RenderTexture(width, height, 0);
        RenderTexture cur2 = RenderTexture.active;
        RenderTexture.active = rt2;
        GL.Clear(true, true, Color.clear);
        RenderTexture.active = cur2;

        smokeStateTex   = new Texture2D(width, height, TextureFormat.ARGB32, false);
        // A default-initialised colour array, transparent black, reused by ClearRenderTexture to
        // reset the state texture.
        col             = new Color[width * height];
        smokeStateTex.SetPixels(col);
        smokeStateTex.Apply();
        smokeStateTex.wrapMode = TextureWrapMode.Clamp;

        camPos         = FindObjectOfType<CameraController>();

        // The capture camera also targets rt2, which the command buffer clears and redraws each
        // frame.
        smokeEmitCaptureCam.targetTexture   = rt2;

    }

    void LateUpdate()
    {
        
        RebuildCommandBuffer();

        Graphics.ExecuteCommandBuffer(commandBuffer);

        gfxDisplay.material.SetTexture("_SmokeEmitTex", rt2);

        // The copy must precede the blit, so the material reads last frame's state from a texture
        // other than the one it writes.
        Graphics.CopyTexture(rt1, smokeStateTex);
        Graphics.Blit(smokeStateTex, rt1, gfxDisplay.material);

        gfxDisplay.material.mainTexture    = smokeStateTex;
        gfxDisplay2.material.mainTexture   = smokeStateTex;

        // Mouse position normalised to 0..1 of the screen, e.g. (960, 540) on a 1920x1080 screen
        // gives (0.5, 0.5).
        gfxDisplay.material.SetVector("_Point", new Vector4( Input.mousePosition.x/ Screen.width, Input.mousePosition.y/ Screen.height, 0, 0));

    }

    /// <summary>
    /// Resets the state in both smokeStateTex and rt1; rt2 needs no reset since it is rebuilt each
    /// frame.
    /// </summary>
    public void ClearRenderTexture()
    {
        smokeStateTex.SetPixels(col);
        smokeStateTex.Apply();

        RenderTexture cur = RenderTexture.active;
        RenderTexture.active = rt1;
        GL.Clear(true, true, Color.clear);
        RenderTexture.active = cur;
    }

    /// <summary>
    /// Prints the texture's settings as one line separated by |.
    /// </summary>
    public static void viewRTparams(RenderTexture rt)
    {
        print(rt.anisoLevel.ToString() + "|" +
        rt.antiAliasing.ToString() + "|" +
        rt.autoGenerateMips.ToString() + "|" +
        rt.bindTextureMS.ToString() + "|" +
        rt.depth.ToString() + "|" +
        rt.dimension.ToString() + "|" +
        rt.enableRandomWrite.ToString() + "|" +
        rt.filterMode.ToString() + "|" +
        rt.format.ToString() + "|" +
        rt.height.ToString() + "|" +
        rt.isPowerOfTwo.ToString() + "|" +
        rt.memorylessMode.ToString() + "|" +
        rt.mipMapBias.ToString() + "|" +
        rt.sRGB.ToString() + "|" +
        rt.texelSize.ToString()
        
        );
    }

    private void OnDestroy()
    {
        rt1.Release();
        rt2.Release();
        Destroy(smokeStateTex);
        Destroy(gfxDisplay.material);
        Destroy(gfxDisplay2.material);
    }

    /// <summary>
    /// Clears rt2, applies the capture camera's matrices and draws each enabled renderer in the
    /// zone's list with its shared material. Null entries, including destroyed renderers, are
    /// skipped and removed after the loop so indices stay valid during it.
    /// </summary>
    public void RebuildCommandBuffer()
    {
        RenderTargetIdentifier buffer  = new RenderTargetIdentifier(rt2);

        commandBuffer = new CommandBuffer();
        commandBuffer.name = "Draw Smoke Emitters";
        
        commandBuffer.SetRenderTarget(buffer);

        commandBuffer.ClearRenderTarget(true, true, Color.clear, 1);
        commandBuffer.SetViewProjectionMatrices(smokeEmitCaptureCam.worldToCameraMatrix, smokeEmitCaptureCam.projectionMatrix);
        
        var list        = FX_SmokeEmitter.GetRendererList(zoneId);

        bool removeAny = false;

        for (int i=0; i<list.Count; ++i)
        {
            if (list[i] == null)
                removeAny = true;
            else
                if (list[i].enabled)
                    commandBuffer.DrawRenderer(list[i], list[i].sharedMaterial);
        }
        if (removeAny)
            list.RemoveAll((p)=> { return p == null; });
    }
}
