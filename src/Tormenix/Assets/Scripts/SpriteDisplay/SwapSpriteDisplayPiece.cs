/*
 * Cycles _image through _sprites, showing each for _displayPeriod seconds. OnSpritesSet stops
 * running coroutines and restarts from the first sprite. The index wraps by modulo, so three
 * sprites show as 0, 1, 2, 0.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SwapSpriteDisplayPiece : BaseMultiSpriteDisplayPiece {
	public Image _image;

	public float _displayPeriod;

	public override void OnSpritesSet() {
		base.StopAllCoroutines();
		base.StartCoroutine(this.ImageSwapCoroutine());
	}

    private IEnumerator ImageSwapCoroutine() {
        int spriteIndex = 0;
        for (; ; ) {
            this._image.sprite = this._sprites[spriteIndex];
            yield return new WaitForSeconds(this._displayPeriod);
            spriteIndex = (spriteIndex + 1) % this._sprites.Count;
        }
    }
}
