/*
 * Scrolls a ScrollRect vertically each frame from the controller's vertical direction or the mouse
 * wheel by setting its vertical scrollbar value.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollController : MonoBehaviour {
	public ScrollRect _scrollRect;

	public float _scrollingSpeedMultiplier = 12.5f;

	private PlayerController _controller;

	private void Awake() {
		this._controller = GameUtil.MainPlayerController;
	}

	/// <summary>
	/// The cast leaves _controller null when the controller is not a PlayerController.
	/// </summary>
	public void SetController(BaseController controller) {
		this._controller = controller as PlayerController;
	}

	private void Update() {
		if (base.gameObject.activeSelf) {
			float scrollDelta = 0f;
			float inputY = this._controller.GetRawDirection(InputType.HORIZONTAL, InputType.VERTICAL).y;
			if (inputY != 0f) {
				scrollDelta = -inputY * this._scrollRect.scrollSensitivity * Time.deltaTime * this._scrollingSpeedMultiplier;
			}
			float mouseScrollY = Input.mouseScrollDelta.y;
			if (mouseScrollY != 0f) {
				// When both inputs are nonzero, the mouse wheel replaces the controller step.
				scrollDelta = -mouseScrollY * this._scrollRect.scrollSensitivity * Time.deltaTime * this._scrollingSpeedMultiplier;
			}
			if (scrollDelta != 0f) {
				// Progress is the content offset after the step divided by the scrollable height.
				// For example, content 1000, viewport 400 and offset 300 give 0.5, so the
				// scrollbar value is 0.5.
				float scrollProgress = (this._scrollRect.content.anchoredPosition.y + scrollDelta) / (this._scrollRect.content.rect.height - this._scrollRect.viewport.rect.height);
				this._scrollRect.verticalScrollbar.value = Mathf.Clamp(1f - scrollProgress, 0f, 1f);
			}
			// Any value at or below 0.01 is raised to 0.011.
			if (this._scrollRect.verticalScrollbar.value <= 0.01) {
				this._scrollRect.verticalScrollbar.value = 0.011f;
			}
		}
	}
}
