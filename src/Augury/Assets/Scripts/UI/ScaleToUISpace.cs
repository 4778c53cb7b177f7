/*
 * Keeps an object's size steady under exploration camera zoom by dividing its starting scale by
 * the zoom factor before each render while enabled. For example, a starting scale of 1 at zoom 2
 * gives 0.5.
 */
using UnityEngine;

public class ScaleToUISpace : MonoBehaviour {
    private Vector3 initialScale;

    private void Awake() {
        this.initialScale = base.transform.localScale;
    }

    private void OnEnable() {
        GameUtil.LutManager.BeforeRender += UpdateScale;
        UpdateScale();
    }

    private void OnDisable() {
        GameUtil.LutManager.BeforeRender -= UpdateScale;
    }

    public void UpdateScale() {
        base.transform.localScale = this.initialScale * (1f / GameUtil.ExplorationCamera.ZoomFactor);
    }
}
