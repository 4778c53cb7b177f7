/*
 * Keeps one child of _content as the current selection and scrolls _content so that child stays in
 * view. GoTo and the Select methods only change the index and fire each child's DisplayComponent
 * events; the coroutine started in OnEnable does all movement, once per frame, either pulling the
 * selection to a fixed point or nudging it back inside the viewport. While _enableScrolling is
 * set, the coroutines idle and Update scrolls the content with the mouse wheel instead.
 * GoToInstant reuses the coroutine by stepping it once with a zero snap time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SnapScrollRect : MonoBehaviour
{

    public enum Orientation
    {
        Vertical, Horizontal
    }

    public enum SnapMode
    {
        /// <summary>
        /// The first, third and fourth modes share SnapSelectionToLocation; only
        /// SnapSelectionWithinViewport has its own coroutine.
        /// </summary>
        SnapSelectionToCenter, SnapSelectionWithinViewport, SnapSelectionToPosition, SnapSelectionToTop
    }



    public Orientation _orientation;

    public SnapMode _snapMode;

    /// <summary>
    /// Read only in SnapSelectionToPosition mode, as the world point the selection is pulled to.
    /// </summary>
    public Transform _snapPosition;

    public RectTransform _viewport;
    public RectTransform _content;
    public int _startingIndex;
    /// <summary>
    /// When set, re-enabling keeps the index from before instead of returning to _startingIndex.
    /// </summary>
    public bool _dontResetIndexOnEnable;
    /// <summary>
    /// While true, both coroutines wait and Update moves the content by mouse wheel.
    /// </summary>
    [HideInInspector]
    public bool _enableScrolling = false;

    /// <summary>
    /// SmoothDamp time in seconds; zero or less makes the coroutines jump straight to the target.
    /// </summary>
    public float _snapTime = 0.1f;
    private int _targetIndex = 0;
    private IEnumerator _activeCoroutine;
    public int currentIndex
    {
        get
        {
            return _targetIndex;
        }
    }

    void OnEnable()
    {
        if (!_dontResetIndexOnEnable)
        {
            _targetIndex = _startingIndex;
        }

        if (_snapMode == SnapMode.SnapSelectionToCenter || _snapMode == SnapMode.SnapSelectionToPosition || _snapMode == SnapMode.SnapSelectionToTop)
            _activeCoroutine = SnapSelectionToLocation();
        else
            _activeCoroutine = SnapSelectionWithinViewport();
        StartCoroutine(_activeCoroutine);
    }

    void Awake()
    {
        // All children are reset to their normal look first, so only the starting child ends up
        // showing as selected.
        DeselectAll();
        GoTo(_startingIndex);
    }

    public RectTransform currentSelection
    {
        get
        {
            // Guards the clamped index of an empty content: Mathf.Clamp(0, 0, -1) returns -1,
            // which yields null here.
            if (_targetIndex >= _content.childCount || _targetIndex < 0)
            {
                return null;
            }

            return _content.GetChild(_targetIndex) as RectTransform;
        }
    }

    void Update()
    {
        if (_enableScrolling)
        {
            // Wheel scrolling applies only when the content is taller than the viewport.
            if (_viewport.rect.size.y < _content.rect.size.y)
            {
                var contentPosition = _content.position;

                // Each wheel unit moves the content 0.3 world units; the minus sign makes a
                // wheel-up move the content down.
                contentPosition.y += -Input.mouseScrollDelta.y * 0.3f;

                Vector2 viewportMin = _viewport.TransformPoint(_viewport.rect.min);
                Vector2 viewportMax = _viewport.TransformPoint(_viewport.rect.max);
                Vector2 contentSize = _content.TransformVector(_content.rect.size);

                // The content position is treated as its top edge, and the content height is
                // measured downward from it.
                float treeMaxY = contentPosition.y;
                float viewportDown = viewportMax.y;
                float treeMinY = (contentPosition.y - contentSize.y);
                float viewportUp = viewportMin.y;


                // Example: viewport top at 5 and content top at 4.7 moves the content up by 0.3,
                // so no gap shows above; the bottom case mirrors this.
                if (treeMaxY < viewportDown)
                {
                    contentPosition.y += viewportDown - treeMaxY;
                }
                else if (treeMinY > viewportUp)
                {
                    contentPosition.y += viewportUp - treeMinY;
                }

                _content.position = contentPosition;
            }
        }
    }

    public void DeselectAll()
    {
        foreach (var item in _content.transform)
        {
            var anim = ((Transform)item).GetComponent<DisplayComponent>();

            if (anim != null && anim._normal != null)
                anim._normal.Invoke();
        }
    }

    public void SelectPrevious()
    {
        // The sound plays only for a real move, but GoTo is still called and its clamp keeps the
        // index at 0.
        if (_targetIndex - 1 >= 0)
        {
            AudioManager.PlaySound("UI", "Cycle");
        }
        GoTo(_targetIndex - 1);
    }

    public void SelectNext()
    {
        if (_targetIndex + 1 < _content.childCount)
        {
            AudioManager.PlaySound("UI", "Cycle");
        }
        GoTo(_targetIndex + 1);
    }

    public void GoTo(int index, bool isFirstTimeSelected = false)
    {
        DisplayComponent disp;

        // The old selection returns to its normal look before the index changes.
        if (currentSelection != null)
        {
            disp = currentSelection.GetComponent<DisplayComponent>();

            if (disp != null && disp._normal != null)
                disp._normal.Invoke();
        }
        _targetIndex = index;

        // Example with 5 children: index 7 becomes 4 and index -1 becomes 0.
        _targetIndex = Mathf.Clamp(_targetIndex, 0, _content.childCount - 1);

        if (currentSelection != null)
        {
            disp = currentSelection.GetComponent<DisplayComponent>();

            if (disp != null && disp._selected != null)
            {
                // isFirstTimeSelected picks which of the two selection events fires.
                if (isFirstTimeSelected)
                    disp._firstTimeSelected.Invoke();
                else
                    disp._selected.Invoke();
            }
        }
    }

    public void GoToInstant(int index, bool isFirstTimeSelected = false)
    {
        GoTo(index, isFirstTimeSelected);
        // Zeroing the snap time makes the one MoveNext below place the content directly; the old
        // value is restored right after.
        float currentTime = _snapTime;
        _snapTime = 0;
        if (_activeCoroutine != null)
            _activeCoroutine.MoveNext();

        _snapTime = currentTime;

    }

    IEnumerator SnapSelectionToLocation()
    {
        float contentVelocity = 0;
        while (true)
        {
            yield return null;
            while (_enableScrolling)
                yield return null;

            // Re-clamped every frame so removing children cannot leave the index past the end.
            _targetIndex = Mathf.Clamp(_targetIndex, 0, _content.childCount - 1);

            RectTransform target = currentSelection;

            // With no children the loop simply waits for the next frame.
            if (target == null)
                continue;


            Vector3 desiredPosition;
            if (_snapMode == SnapMode.SnapSelectionToCenter)
                desiredPosition = _viewport.transform.TransformPoint(_viewport.rect.center);
            else if (_snapMode == SnapMode.SnapSelectionToTop)
            {
                desiredPosition = _viewport.transform.TransformPoint(new Vector3(_viewport.rect.center.x, _viewport.rect.max.y, 0));
                // Lowering by half the target's height keeps its centre half a height below the
                // viewport top.
                desiredPosition.y -= target.sizeDelta.y * 0.5f;
            }
            else
                desiredPosition = _snapPosition.position;

            Vector3 currentPosition = _content.position;

            // Example: desired y 0 and target y 2 give offset -2, so the content moves down 2 and
            // carries the target onto the point.
            Vector3 offset = desiredPosition - target.position;

            Vector3 desiredContentPosition = _content.position + offset;


            // Only the oriented axis is moved; the other coordinate keeps the content's current
            // value.
            if (_orientation == Orientation.Vertical)
            {
                if (_snapTime <= 0)
                    currentPosition.y = desiredContentPosition.y;
                else
                    currentPosition.y = Mathf.SmoothDamp(_content.position.y, desiredContentPosition.y, ref contentVelocity, _snapTime);
            }
            else if (_orientation == Orientation.Horizontal)
            {
                if (_snapTime <= 0)
                    currentPosition.x = desiredContentPosition.x;
                else
                    currentPosition.x = Mathf.SmoothDamp(_content.position.x, desiredContentPosition.x, ref contentVelocity, _snapTime);
            }


            _content.position = currentPosition;
        }
    }

    IEnumerator SnapSelectionWithinViewport()
    {
        // Kept across frames: once an overflow sets it, the content keeps easing toward
        // viewport.position + offset until a later overflow replaces it.
        Vector3 offset = Vector3.zero;
        float contentVelocity = 0;
        // Looked up once; its padding keeps the selection that far inside the viewport edge.
        var parentLayoutGroup = _content.GetComponent<LayoutGroup>();
        while (true)
        {
            yield return null;
            while (_enableScrolling)
                yield return null;

            Vector3 currentPosition = _content.position;
            _targetIndex = Mathf.Clamp(_targetIndex, 0, _content.childCount - 1);

            RectTransform target = currentSelection;


            if (target == null)
                continue;

            Vector3 maxCorner = target.TransformPoint(target.rect.max);
            Vector3 minCorner = target.TransformPoint(target.rect.min);
            Vector3 viewportMax = _viewport.TransformPoint(_viewport.rect.max);
            Vector3 viewportMin = _viewport.TransformPoint(_viewport.rect.min);
            Vector3 targetLength = maxCorner - minCorner;


            // Example: viewport bottom -5, target height 1, bottom padding 0.2 and target centre
            // -5.6 give diff 1.3, so the target centre moves to -4.3 and its bottom edge sits 0.2
            // above the viewport bottom.
            if (minCorner.y < viewportMin.y)
            {
                float padding = 0;

                if (parentLayoutGroup != null)
                {
                    // The padding is turned into a world length by transforming it as a vector and
                    // taking its magnitude.
                    padding = parentLayoutGroup.transform.TransformVector(new Vector3(parentLayoutGroup.padding.bottom, 0, 0)).magnitude;
                }

                float diff = viewportMin.y + (targetLength.y / 2f) + padding - target.position.y;
                currentPosition.y += diff;
                offset = currentPosition - _viewport.position;
            }


            if (maxCorner.y > viewportMax.y)
            {
                float padding = 0;

                if (parentLayoutGroup != null)
                {
                    padding = parentLayoutGroup.transform.TransformVector(new Vector3(parentLayoutGroup.padding.top, 0, 0)).magnitude;
                }

                float diff = viewportMax.y - (targetLength.y / 2f) - padding - target.position.y;
                currentPosition.y += diff;
                offset = currentPosition - _viewport.position;
            }

            // The horizontal checks mirror the vertical ones, using the left and right padding.
            if (minCorner.x < viewportMin.x)
            {
                float padding = 0;
                if (parentLayoutGroup != null)
                {
                    padding = parentLayoutGroup.transform.TransformVector(new Vector3(parentLayoutGroup.padding.left, 0, 0)).magnitude;
                }

                float diff = viewportMin.x + (targetLength.x / 2f) + padding - target.position.x;
                currentPosition.x += diff;
                offset = currentPosition - _viewport.position;
            }


            if (maxCorner.x > viewportMax.x)
            {
                float padding = 0;

                if (parentLayoutGroup != null)
                {
                    padding = parentLayoutGroup.transform.TransformVector(new Vector3(parentLayoutGroup.padding.right, 0, 0)).magnitude;
                }
                float diff = viewportMax.x - (targetLength.x / 2f) - padding - target.position.x;
                currentPosition.x += diff;
                offset = currentPosition - _viewport.position;
            }

            // Zero until the first overflow since enable, so the content is left alone until then.
            if (offset != Vector3.zero)
            {
                Vector3 currentContentPosition = _content.position;

                Vector3 desiredContentPosition = _viewport.position + offset;


                if (_orientation == Orientation.Vertical)
                {
                    if (_snapTime <= 0)
                        currentContentPosition.y = desiredContentPosition.y;
                    else
                    {
                        float newContentPosition = Mathf.SmoothDamp(_content.position.y, desiredContentPosition.y, ref contentVelocity, _snapTime);
                        // A NaN result is skipped, leaving the content's y unchanged this frame.
                        if (!float.IsNaN(newContentPosition))
                            currentContentPosition.y = newContentPosition;
                    }
                }

                if (_orientation == Orientation.Horizontal)
                {
                    if (_snapTime <= 0)
                        currentContentPosition.x = desiredContentPosition.x;
                    else
                        currentContentPosition.x = Mathf.SmoothDamp(_content.position.x, desiredContentPosition.x, ref contentVelocity, _snapTime);
                }

                _content.position = currentContentPosition;
            }


        }
    }
}
