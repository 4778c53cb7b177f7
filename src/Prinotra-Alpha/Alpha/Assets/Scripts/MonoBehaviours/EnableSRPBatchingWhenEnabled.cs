/*
 * Turns SRP batching on while this component is enabled and off when it is disabled.
 */
using UnityEngine;
using UnityEngine.Rendering;


public class EnableSRPBatchingWhenEnabled : MonoBehaviour {

  private void OnEnable() {
    GraphicsSettings.useScriptableRenderPipelineBatching = true;
  }

  private void OnDisable() {
    GraphicsSettings.useScriptableRenderPipelineBatching = false;
  }
}
