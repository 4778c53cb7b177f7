/*
 * In LateUpdate, draws the fog-of-war renderer into a screen-sized render texture that the map
 * material reads as _MaskTex. The texture is recreated whenever the screen size changes and
 * released on destroy. The command buffer is rebuilt every frame with the tk2d screen camera's
 * view and projection matrices, so the mask lines up with what that camera shows.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class FX_MapFOWRender : MonoBehaviour {

    public Material _mapMaterial;
    public Renderer _fogOfWarRenderer;

    tk2dCamera _tk2dCamera;

    private RenderTexture _rt;
    private CommandBuffer commandBuffer;

    void Awake() {
    }

    void Start() {

        _tk2dCamera = GetComponent<tk2dCamera>();

    }

    private void RenderFOWData() {

        // On a resize, the old texture is released and destroyed before a new one is made, so GPU
        // memory is not left behind.
        if (_rt == null || _rt.width != Screen.width || _rt.height != Screen.height) {
            if (_rt != null) {
                _rt.Release();
                Destroy(_rt);
            }
            _rt = new RenderTexture(Screen.width, Screen.height, 0, RenderTextureFormat.ARGB32);
            
            if (_mapMaterial != null) {
                // The material must be rebound because the new texture is a different object.
                _mapMaterial.SetTexture("_MaskTex", _rt);
            }
        }


        // The screen camera's own output is also pointed at this texture.
        _tk2dCamera.ScreenCamera.targetTexture = _rt;
        if (_fogOfWarRenderer != null) {
            RebuildCommandBuffer(_fogOfWarRenderer);
            Graphics.ExecuteCommandBuffer(commandBuffer);
        }
    }

    private void RebuildCommandBuffer(Renderer ren) {
        RenderTargetIdentifier rti = new RenderTargetIdentifier(_rt);

        // Each frame gets a fresh buffer that clears to transparent and then draws the renderer
        // with its shared material.
        commandBuffer = new CommandBuffer();
        commandBuffer.name = "Draw ScreenSpace Fog Of War Mask";
        commandBuffer.SetRenderTarget(rti);
        commandBuffer.ClearRenderTarget(true, true, Color.clear);
        commandBuffer.SetViewProjectionMatrices(_tk2dCamera.ScreenCamera.worldToCameraMatrix, _tk2dCamera.ScreenCamera.projectionMatrix);

        if (ren != null) {
            commandBuffer.DrawRenderer(ren, ren.sharedMaterial);
        }
    }

    private void LateUpdate() {
        RenderFOWData();
    }

    private void OnDestroy() {
        if (_rt != null) {
            _rt.Release();
            Destroy(_rt);
        }
    }
}
