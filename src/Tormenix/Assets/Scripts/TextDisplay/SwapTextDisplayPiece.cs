/*
 * Cycles _text through _texts, showing each for _displayPeriod seconds. OnTextsSet restarts the
 * cycle from the first text. The index wraps by modulo, so two texts alternate 0, 1, 0.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class SwapTextDisplayPiece : BaseMultiTextDisplayPiece {
	public TextMeshProUGUI _text;

	public float _displayPeriod;

	public override void OnTextsSet() {
		base.StopAllCoroutines();
		base.StartCoroutine(this.TextSwapCoroutine());
	}

	private IEnumerator TextSwapCoroutine() {
		int textIndex = 0;
		for (;;) {
			this._text.text = this._texts[textIndex];
			yield return new WaitForSeconds(this._displayPeriod);
			textIndex = (textIndex + 1) % this._texts.Count;
		}
	}
}
