/*
 * Before each render while enabled, sets a uniform scale of 0.4 divided by the main camera's zoom.
 * For UI elements, that value is also multiplied by the UI camera's zoom.
 */
using UnityEngine;

public class ScaleWithCamera : MonoBehaviour {
	public bool _isUIElement;

	private const float _UICameraSize = 1f;

	private const float _mainCameraSize = 0.4f;

	private tk2dCamera _uiCamera;

	private tk2dCamera _mainCamera;

	private void OnEnable() {
		if (this._uiCamera == null) {
			this._uiCamera = GameUtil.UICamera.GetComponent<tk2dCamera>();
		}
		if (this._mainCamera == null) {
			this._mainCamera = GameUtil.mainCamera.GetComponent<tk2dCamera>();
		}
		GameUtil.LutManager.BeforeRender += UpdateScale;
		UpdateScale();
	}

	private void OnDisable() {
		GameUtil.LutManager.BeforeRender -= UpdateScale;
	}

	public void UpdateScale() {
		// For example, a UI element with main zoom 2 and UI zoom 1.5 gets 0.4/2 = 0.2, divided by
		// 1/1.5, which gives 0.3.
		base.transform.localScale = Vector3.one * (_mainCameraSize / this._mainCamera.ZoomFactor) / (this._isUIElement ? (1f / this._uiCamera.ZoomFactor) : 1f);
	}
}
