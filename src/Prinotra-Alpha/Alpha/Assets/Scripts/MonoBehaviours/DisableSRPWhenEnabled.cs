/*
 * Switches to the built-in renderer while enabled by clearing both pipeline settings, then
 * installs _newRenderPipeline in both on disable.
 */
using UnityEngine;
using UnityEngine.Rendering;


public class DisableSRPWhenEnabled : MonoBehaviour {

  public RenderPipelineAsset _newRenderPipeline;

  private void OnEnable() {
    GraphicsSettings.renderPipelineAsset = null;
    QualitySettings.renderPipeline = null;
  }

  private void OnDisable() {
    GraphicsSettings.renderPipelineAsset = _newRenderPipeline;
    QualitySettings.renderPipeline = _newRenderPipeline;
  }
}
