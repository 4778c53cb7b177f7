/*
 * Tints the sprite with the palette's modified toColor for _fromColorToUse, forced opaque, or
 * white if no entry matches; it disables itself if either reference is missing.
 */
using UnityEngine;

public class FindColorFromPaletteSwap : MonoBehaviour {

  public PaletteSwap _paletteSwap;
  public SpriteRenderer _rendererToColor;
  public Color _fromColorToUse;

  void Awake() {
    UpdateColor();
  }

  public void UpdateColor() {
    if(_paletteSwap && _rendererToColor) {
      var color = Color.white;
      for(int i = 0; i < _paletteSwap._paletteSwaps.Count; i++) {
        // There is no break, so the last matching entry wins.
        if(_paletteSwap._paletteSwaps[i].fromColor == _fromColorToUse) {
          color = _paletteSwap.GetModifiedColor(_paletteSwap._paletteSwaps[i].toColor);
        }
      }

      color.a = 1;
      _rendererToColor.color = color;
    } else {
      enabled = false;
    }
  }
}
