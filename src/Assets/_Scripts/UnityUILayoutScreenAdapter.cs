/*
 * The layout is applied when the component is enabled and whenever profile or regionIndex is set
 * through the properties.
 */
using UnityEngine;

// Fits its RectTransform to a region of a layout profile by setting its anchors to the region.
[RequireComponent(typeof(RectTransform))]
public class UnityUILayoutScreenAdapter : MonoBehaviour
{
    [SerializeField]
    private UnityUILayoutProfile _profile;
    [SerializeField]
    private int _regionIndex;

    public UnityUILayoutProfile profile
    {
        get
        {
            return _profile;
        }
        set
        {
            _profile = value;
            Apply();
        }
    }

    public int regionIndex
    {
        get
        {
            return _regionIndex;
        }
        set
        {
            _regionIndex = value;
            Apply();
        }
    }

    private void OnEnable()
    {
        Apply();
    }

    private void Apply()
    {
        RectTransform rectTransform = transform as RectTransform;
        if (_profile == null || rectTransform == null)
        {
            return;
        }
        // GetRegion clamps the index, so index 5 with three regions gives region 2.
        Rect region = _profile.GetRegion(_regionIndex);
        rectTransform.anchorMin = region.min;
        rectTransform.anchorMax = region.max;
        // Zeroing the position and size offsets makes the rect fill its anchors exactly. For
        // example, region (0.5, 0, 0.5, 1) covers the right half of the parent.
        rectTransform.anchoredPosition = Vector2.zero;
        rectTransform.sizeDelta = Vector2.zero;
    }
}
