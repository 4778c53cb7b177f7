using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;


public class ConversationBubble : MonoBehaviour {

    // Handle to the actual text of the bubble. Useful for checking the text & text length without changing text yet.
    public TMP_Text _text;

    // We need a handle to the graphics on the bubble itself so they are not included with any stylistic text-flair
    // that a speaker may add to their own text.
    public Transform _bubbleContainer;

    // The node we anchor the bubble to. Generally a GameObject that moves around with the speaker.
    public Transform _anchoredToTalker;

    // Objects enabled when the bubble opens or closes (particle burst, button press reeling back in, etc)
    public GameObject _activation;
    public GameObject _deactivation;

    // Collider used to test overlap with other bubbles and whether the bubble fits within the screen margins
    public Collider2D _boundary;

    // Transform scaled to the text bubble size saved in the player's options
    public Transform _transformToApplySavedScale;

    [SerializeField] private GameObject _fadeInDots;
    [SerializeField] private GameObject _fadeOutDots;

    // Should this bubble adjust to some predetermined arc-shaped path?
    [Tooltip("Dynamic bubbles will be clamped to an arc around a head position and will move around that arc to avoid other bubbles.")]
    public bool _dynamic;

    [System.Serializable]
    public class DynamicPositionModule {
        public Arc attachmentArc;
        [Tooltip("Layer to check for overlapping colliders")]
        public LayerMask avoidOverlapLayers;
        [Tooltip("How many segments to divide the arc into for possible bubble positions. More positions means less likely to miss a space where the bubble can be placed, but higher performance cost.")]
        public int segments;
        [Tooltip("The segment the bubble will try to open at first")]
        public int startingSegment;
        public Vector2 screenMargins = new Vector2(1.5f, 1.5f);
    }
    public DynamicPositionModule _dynamicModule;
    public float _maxAdjustSpeed = 5; // speed at which the bubble follows its target location

    // Angle of the bubble around the arc, computed from its current position
    public float _currentBubbleAngle;



    private RaycastHit2D[] _hits = new RaycastHit2D[10];

    private Vector3 relativeTargetLocation; // vs anchored talker & dynamic system

    public bool active { get; private set; }

    private bool _isShowingDots;

    public void Awake() {
        if (_transformToApplySavedScale == null) {
            _transformToApplySavedScale = transform;
        }
        _activation.SetActive(false);
        _deactivation.SetActive(false);
    }

    public void Activate() {
        if (_boundary != null) {
            _boundary.enabled = true;
        } else {
            Debug.LogError("Boundary property in ConversationBubble component can't be null", this);
            return;
        }            
        if (_bubbleContainer == null) {
            Debug.LogError("Bubble Container property in ConversationBubble component can't be null", this);
            return;
        }

        relativeTargetLocation = Vector3.zero;

        if (_dynamic) {

            // Clip to the start of arc around fixed point
            ClipToArc(_dynamicModule.attachmentArc.GetSegmentAngle(_dynamicModule.startingSegment, _dynamicModule.segments));

            // Search for closest free location along that arc
            ResolveOverlap();

            // If not within screen bounds then adjust to that
            if (!IsInScreen(_dynamicModule.screenMargins)) {
                PushToScreen(_dynamicModule.screenMargins);
            }


            // Store the bubble's offset from the talker in the exploration camera's world space
            // so the bubble can follow the talker.

            // current location as viewport point
            Vector3 apparentLocation = GameUtil.UICamera.WorldToViewportPoint(_bubbleContainer.position);
            // and where that apparentLocation is to the explorationCamera view port
            Vector3 relativeLocation = GameUtil.ExplorationCamera.ScreenCamera.ViewportToWorldPoint(apparentLocation);
            // and what that location is relative to the origin object
            relativeTargetLocation = relativeLocation - _anchoredToTalker.position;
        }

        active = true;
        _deactivation.SetActive(false);
        _activation.SetActive(true);
        if (_fadeOutDots != null) {
            _fadeOutDots.SetActive(true);
        }
        if (_fadeInDots != null) {
            _fadeInDots.SetActive(false);
        }

        // if needed change the scale of the new bubble to the player's options setting
        if (SaveManager.GetInstance().GetSaveOptions.hasSavedGameOptions) {
            ChangeBubbleScale( _transformToApplySavedScale, Mathf.Clamp(SaveManager.GetInstance().GetSaveOptions.textBubbleScale, 0.9f, 1.4f));
        }

    }

    // Close and destroy this bubble after a close animation
    public void Deactivate() {
        StopAllCoroutines();
        Hide();
        StartCoroutine("DestroyAfterDeactivation");
    }

    // Destroy only after the close initiation happens (destroying while active can cause it to break or abruptly
    // shut down without having a chance to do its reaction to closing)
    IEnumerator DestroyAfterDeactivation() {
        foreach (SequentiableBehaviour behaviour in _deactivation.GetComponentsInChildren<SequentiableBehaviour>()) {
            yield return new WaitForSequentiableEnd(behaviour);
        }
        Destroy(gameObject);
    }

    // Close the bubble without destroying it.
    public void Hide() {        
        if (_boundary) {
            _boundary.enabled = false;
        }
        active = false;        
        _activation.SetActive(false);
        _deactivation.SetActive(true);

        HideDots();
    }

    public void ShowDots() {
        if (_fadeOutDots != null) {
            _fadeOutDots.SetActive(false);
        }
        if (_fadeInDots != null) {
            _fadeInDots.SetActive(true);
        }
        _isShowingDots = true;
    }

    public void HideDots() {
        if (_fadeOutDots != null) {
            _fadeOutDots.SetActive(true);
        }
        if (_fadeInDots != null) {
            _fadeInDots.SetActive(false);
        }
        _isShowingDots = false;
    }

    public bool IsShowingDots() {
        return _isShowingDots;
    }

    /// <summary>
    /// Get the anchor transform this bubble is attached to
    /// </summary>
    public Transform GetTalkerPositionTransform() {
        return _anchoredToTalker;
    }

    // Allow the animation to be manipulable
    public void SetAdjustSpeed(float val) {
        _maxAdjustSpeed = val;
    }

    private void LateUpdate() {
        // Slide along the relativeTargetLocation towards the location if it is moving
        if (active && _maxAdjustSpeed > 0) {

            // Match target location but do it as a viewport positioning
            Vector3 apparentLocation = _anchoredToTalker.position + relativeTargetLocation;
            Vector3 viewportLocation = GameUtil.ExplorationCamera.ScreenCamera.WorldToViewportPoint(apparentLocation);
            Vector3 worldLocationInUICam = GameUtil.UICamera.ViewportToWorldPoint(viewportLocation);
            worldLocationInUICam.z = -1000;

            // Find the projection into UI
            _bubbleContainer.transform.position = Vector3.MoveTowards(_bubbleContainer.transform.position, worldLocationInUICam, _maxAdjustSpeed * Time.deltaTime);
        }        
    }

    /// <summary>
    ///Resolve overlap across dynamic model
    /// </summary>
    public void ResolveOverlap() {
        if (!_dynamic || _dynamicModule.attachmentArc == null) {
            return;
        }
        // Update physics transforms to ensure rotating gameobjects near circle 
        // arent throwing it off
        Physics2D.SyncTransforms();

        // If not overlapping where it is, just stay at that location
        if (!IsOverlappingAnotherConversationBubble()) {
            return;
        }

        int segment = Mathf.Clamp(_dynamicModule.startingSegment, 0, _dynamicModule.segments - 1);
        int left = segment - 1, right = segment + 1;
        while (left >= 0 || right < _dynamicModule.segments) {
            if (left >= 0) {
                ClipToArc(_dynamicModule.attachmentArc.GetSegmentAngle(left, _dynamicModule.segments));
                Physics2D.SyncTransforms();

                // If isn't overlapping and is within user placement screen constraints, cancel searching 
                if (!IsOverlappingAnotherConversationBubble() && IsInScreen(_dynamicModule.screenMargins)) {
                    return;
                }
                left--;
            }
            if (right < _dynamicModule.segments) {
                ClipToArc(_dynamicModule.attachmentArc.GetSegmentAngle(right, _dynamicModule.segments));
                Physics2D.SyncTransforms();
                if (!IsOverlappingAnotherConversationBubble() && IsInScreen(_dynamicModule.screenMargins)) {
                    return;
                }
                right++;
            }            
        }
        // If it gets here, no spaces are free. Fall back to the starting segment
        ClipToArc(_dynamicModule.attachmentArc.GetSegmentAngle(_dynamicModule.startingSegment, _dynamicModule.segments));
    }

    /// <summary>
    /// Is the boundary of the bubble overlapping with any other collider in overlapLayers
    /// </summary>
    public bool IsOverlappingAnotherConversationBubble() {
        ContactFilter2D contactFilter = new ContactFilter2D();
        contactFilter.SetLayerMask(_dynamicModule.avoidOverlapLayers);
        contactFilter.useTriggers = true;
        Collider2D[] results = new Collider2D[1];
        return Physics2D.OverlapCollider(_boundary, contactFilter, results) > 0;
    }

    /// <summary>
    /// Is the bubble within the viewport to the camera used by the conversation bubble canvas
    /// </summary>
    public bool IsInScreen(Vector2 margins) {
        Vector2 min = GameUtil.UICamera.ViewportToWorldPoint(Vector3.zero);
        Vector2 max = GameUtil.UICamera.ViewportToWorldPoint(Vector3.one);
        min += margins;
        max -= margins;
        Bounds b = _boundary.bounds;
        return (b.max.x <= max.x && b.min.x >= min.x // check if within horizontal bounds
            && b.max.y <= max.y && b.min.y >= min.y); // check if within vertical bounds
    }

    public void PushToScreen(Vector2 margins) {
        Vector2 min = GameUtil.UICamera.ViewportToWorldPoint(Vector3.zero);
        Vector2 max = GameUtil.UICamera.ViewportToWorldPoint(Vector3.one);
        min += margins;
        max -= margins;
        Bounds b = _boundary.bounds;
        Vector2 dif = Vector2.zero;
        if (b.max.x > max.x) {
            dif.x = max.x - b.max.x;
        } else if (b.min.x < min.x) {
            dif.x = min.x - b.min.x;
        }
        if (b.max.y > max.y) {
            dif.y = max.y - b.max.y;
        } else if (b.min.y < min.y) {
            dif.y = min.y - b.min.y;
        }
        _bubbleContainer.transform.position += (Vector3)dif;
    }

    public void ClipToArc(float deg) {
        // the cameras are needed for the projection
        if (GameUtil.ExplorationCamera == null || GameUtil.ExplorationCamera.ScreenCamera == null || GameUtil.UICamera == null) {
            return;
        }

        // Project the angle out onto the arc
        Vector2 pos = _dynamicModule.attachmentArc.ProjectPoint(new Vector2(Mathf.Cos(deg * Mathf.Deg2Rad), Mathf.Sin(deg * Mathf.Deg2Rad)) + (Vector2)_dynamicModule.attachmentArc.transform.position);

        // Project it towards the camera of the relative caller and adjust to canvas
        pos = GameUtil.ExplorationCamera.ScreenCamera.WorldToViewportPoint(pos);
        pos = GameUtil.UICamera.ViewportToWorldPoint(pos);

        // We stick the boundary ray towards the projected position and then find the closest point of the boundary on that ray
        // We then move the bubble container by closestPoint - boundaryPosition .. that is how much we move the boundary to place it on an arc

        float boundaryMagnitude = Mathf.Max(_boundary.bounds.extents.x, _boundary.bounds.extents.y) + .01f;
        Vector2 toOriginDir = new Vector2(Mathf.Cos(Mathf.Deg2Rad * deg), Mathf.Sin(Mathf.Deg2Rad * deg));
        int hitCount = Physics2D.RaycastNonAlloc(_boundary.bounds.center - (Vector3)toOriginDir * boundaryMagnitude, toOriginDir, _hits, boundaryMagnitude, _dynamicModule.avoidOverlapLayers);
        RaycastHit2D boundaryHit = new RaycastHit2D();
        bool hitBoundary = false;
        for (int i = 0; i < hitCount; i++) {
            if (_hits[i].collider == _boundary) {
                boundaryHit = _hits[i];
                hitBoundary = true;
            }
        }

        if (!hitBoundary) {
            return;
        }

        Vector2 diff = (Vector2)_bubbleContainer.position - boundaryHit.point;
        Vector3 newPos = pos + diff;
        newPos.z = _bubbleContainer.position.z;
        _bubbleContainer.position = newPos;
    }

    public void ChangeBubbleScale(Transform transform, float newScale) {
        transform.localScale = new Vector3(newScale, newScale, transform.localScale.z);
    }

    private void OnValidate() {
        if (_dynamic && _dynamicModule.attachmentArc != null && _boundary != null && _bubbleContainer != null) {
            ClipToArc(_dynamicModule.attachmentArc.GetSegmentAngle(_dynamicModule.startingSegment, _dynamicModule.segments));
        }
    }

    private void OnInspectorGui() {
        if (_bubbleContainer != null && _dynamicModule.attachmentArc != null) {
            // Determine what the current angle is based on the current position of the bubble
            Vector2 off = _bubbleContainer.position - _dynamicModule.attachmentArc.transform.position;
            _currentBubbleAngle = Mathf.Atan2(off.y,off.x) * Mathf.Rad2Deg;
        }
    }

    private void OnDestroy() {
        if (_anchoredToTalker != null) {
            Destroy(_anchoredToTalker.gameObject);
        }
    }
}
