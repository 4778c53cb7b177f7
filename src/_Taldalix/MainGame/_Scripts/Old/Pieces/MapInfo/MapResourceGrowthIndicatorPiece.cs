/*
 * Sets one growth indicator from a progress value. -1000 hides it, 1 or more shows the full
 * sprite, 0.5 or more the half sprite, and anything else the empty one; for example, 0.7 shows
 * half.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapResourceGrowthIndicatorPiece : UIPiece
{
    public Sprite _emptyResource;
    public Sprite _halfFullResource;
    public Sprite _fullResource;

    public Image _growthIndicatorImage;

    public void SetDisplay(float progress) {
        Sprite spriteToDisplay = _emptyResource;

        if (progress == -1000)
        {
            _growthIndicatorImage.gameObject.SetActive(false);
        }
        else
        {
            _growthIndicatorImage.gameObject.SetActive(true);
        }

        if (progress >= 1) {
            spriteToDisplay = _fullResource;
        }
        else if (progress >= 0.5f) {
            spriteToDisplay = _halfFullResource;
        }

        _growthIndicatorImage.sprite = spriteToDisplay;
    }
}
