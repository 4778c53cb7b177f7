/*
 * When enabled, shifts the hue of the assigned palette by a random amount within plus or minus
 * _hueVariationRange, clamped to [-1, 1], and calls the palette's OnValidate to rebuild its
 * lookup. It then refreshes the listed dependent colors and can switch itself off so the shift
 * happens once; without a palette it only switches itself off.
 */
using UnityEngine;

public class PaletteRandomHueOnEnable : MonoBehaviour
{
    public PaletteSwap _paletteSwapToRandomHue;
    public FindColorFromPaletteSwap[] _colorsFromPaletteSwapToUpdate;

    [Range(0.0f, 1.0f)]
    public float _hueVariationRange = 0.1f;
    public bool _onlySetHueOnFirstEnable = true;

    private void OnEnable()
    {
        if (_paletteSwapToRandomHue)
        {
            // Example: _hShift 0.95 plus a roll of 0.1 gives 1.05, which is clamped to 1.
            _paletteSwapToRandomHue._hShift = Mathf.Clamp(_paletteSwapToRandomHue._hShift + Random.Range(-_hueVariationRange, _hueVariationRange), -1, 1);
            _paletteSwapToRandomHue.OnValidate();

            for (int i = 0; i < _colorsFromPaletteSwapToUpdate.Length; i++)
            {
                _colorsFromPaletteSwapToUpdate[i].UpdateColor();
            }

            if (_onlySetHueOnFirstEnable)
            {
                // A disabled component gets no OnEnable when its GameObject is reactivated, so the
                // shift is not applied again unless this component is re-enabled.
                this.enabled = false;
            }

        }
        else
        {
            this.enabled = false;
        }
    }
}
