/*
 * Sets GameUtil's graphics quality to LOW while enabled and back to HIGH when disabled.
 */
using UnityEngine;


public class LowQualityGraphicsWhenEnabled : MonoBehaviour {

  private void OnEnable() {
    GameUtil.GraphicsQualitySetting = GraphicsQuality.LOW;
  }

  private void OnDisable() {
    GameUtil.GraphicsQualitySetting = GraphicsQuality.HIGH;
  }
}
