/*
 * Scales a RectTransform so it fits its parent's size, in both edit mode and play mode. It centres
 * its own anchors, pivot and position, and marks those and its scale as driven. It recomputes only
 * when its own sizeDelta or its parent's changes.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteAlways]// Update in & out of play mode
public class ScaleToFitUI : MonoBehaviour
{
    public bool _maintainAspecRatio = true;

    public bool _shrink = true;
    public bool _grow = true;

    private DrivenRectTransformTracker tracker;

    private RectTransform _rectTransform;
    private RectTransform _parentTransform;

    private Vector2 parentCacheSize;
    private Vector2 selfCache;

    protected virtual void OnEnable()
    {
        _rectTransform = GetComponent<RectTransform>();
        _parentTransform = _rectTransform.parent.GetComponent<RectTransform>();

        // Registering these properties marks them as driven, so the inspector won't edit them by
        // hand; OnDisable releases them.
        tracker.Add(this, _rectTransform, DrivenTransformProperties.Anchors);
        tracker.Add(this, _rectTransform, DrivenTransformProperties.Scale);
        tracker.Add(this, _rectTransform, DrivenTransformProperties.Pivot);
        tracker.Add(this, _rectTransform, DrivenTransformProperties.AnchoredPosition);

        selfCache = _rectTransform.sizeDelta;
        parentCacheSize = _parentTransform.sizeDelta;
        UpdateShape();
    }

    protected virtual void OnDisable()
    {
        tracker.Clear();
    }

    private void Update()
    {
        if (_parentTransform.sizeDelta != parentCacheSize || selfCache != _rectTransform.sizeDelta)
        {
            selfCache = _rectTransform.sizeDelta;
            parentCacheSize = _parentTransform.sizeDelta;
            UpdateShape();
        }
    }

    private void UpdateShape()
    {
        _rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
        _rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
        _rectTransform.anchoredPosition = Vector2.zero;
        _rectTransform.pivot = new Vector2(0.5f, 0.5f);

        // A zero width or height would cause a division by zero below.
        if (selfCache.x == 0 || selfCache.y == 0)
        {
            return; // Don't want to scale to zero
        }

        // The ratio is taken per axis, so a parent of 800x600 over a self of 400x400 gives (2,
        // 1.5).
        Vector2 scale = parentCacheSize / selfCache;

        // Both axes take the smaller ratio so the whole rect fits: (2, 1.5) becomes (1.5, 1.5).
        if (_maintainAspecRatio)
        {
            if (scale.x < scale.y)
            {
                scale.y = scale.x;
            }
            else
            {
                scale.x = scale.y;
            }
        }

        // With both _shrink and _grow off, the two clamps leave the scale at exactly 1.
        if (!_shrink)
        {
            scale.x = Mathf.Max(scale.x, 1);
            scale.y = Mathf.Max(scale.y, 1);
        }
        if (!_grow)
        {
            scale.x = Mathf.Min(scale.x, 1);
            scale.y = Mathf.Min(scale.y, 1);
        }

        _rectTransform.localScale = new Vector3(scale.x, scale.y, 1.0f);
    }
}
