using UnityEngine;
using UnityEngine.UI;

public class ScrollController : MonoBehaviour {
	public ScrollRect _scrollRect;

	public float _scrollingSpeedMultiplier = 12.5f;

	private PlayerController _controller;

	private void Awake() {
		this._controller = GameUtil.MainPlayerController;
	}

	public void SetController(BaseController controller) {
		this._controller = controller as PlayerController;
	}

	private void Update() {
		if (base.gameObject.activeSelf) {
			float num = 0f;
			float y = this._controller.GetRawDirection(InputType.HORIZONTAL, InputType.VERTICAL).y;
			if (y != 0f) {
				num = -y * this._scrollRect.scrollSensitivity * Time.deltaTime * this._scrollingSpeedMultiplier;
			}
			float y2 = Input.mouseScrollDelta.y;
			if (y2 != 0f) {
				num = -y2 * this._scrollRect.scrollSensitivity * Time.deltaTime * this._scrollingSpeedMultiplier;
			}
			if (num != 0f) {
				float num2 = (this._scrollRect.content.anchoredPosition.y + num) / (this._scrollRect.content.rect.height - this._scrollRect.viewport.rect.height);
				this._scrollRect.verticalScrollbar.value = Mathf.Clamp(1f - num2, 0f, 1f);
			}
			if (this._scrollRect.verticalScrollbar.value <= 0.01) {
				this._scrollRect.verticalScrollbar.value = 0.011f;
			}
		}
	}
}
