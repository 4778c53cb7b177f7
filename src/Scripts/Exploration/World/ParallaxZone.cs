/*
 * Defines a stretch of boat progress between an in point and an out point, and toggles objects and
 * scrolling asset emission by whether the boat or each asset lies inside it. Initialize widens the
 * points on both sides by _scrollingAssetOffet, fixes them, and prebakes each asset group over the
 * part of its range that overlaps the zone. Until it is called, Update reads the points from the
 * in and out parallax objects every frame. Each asset is compared against the zone points
 * projected onto that asset's parallax layer.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParallaxZone : MonoBehaviour {

    public BoatPositionType _inCenterOn = BoatPositionType.MIDDLE;
    public BoatPositionType _outCenterOn = BoatPositionType.MIDDLE;
    public BoatPositionType _midCenterOn = BoatPositionType.MIDDLE;
    public ParallaxObject _inParallaxObject;
    public ParallaxObject _outParallaxObject;
    public ParallaxObject _midParallaxObject;
    public Transform _scrollingAssetsHolder;
    public List<GameObject> _enableWhenInZone = new List<GameObject>();
    public List<ScrollingAssetGroup> _scrollingAssets = new List<ScrollingAssetGroup>();
    public bool _noScrollingAssets;
    [Tooltip("Will make scrolling asset larger than in/out point by x units")]
    public float _scrollingAssetOffet;

    private bool _isInitialized;
    private float _inProgressPosition;
    private float _outProgressPosition;

    private void OnValidate() {
        if (!_noScrollingAssets) {
            // Editor-time refresh: unless switched off, the list is rebuilt from every
            // ScrollingAssetGroup under the holder.
            _scrollingAssets = new List<ScrollingAssetGroup>(_scrollingAssetsHolder.GetComponentsInChildren<ScrollingAssetGroup>());
        }
    }

    public void Initialize(float inProgressPosition, float outProgressPosition) {
        float scrollingAssetOffset = GameUtil.BoatMovementManager.TransformUnitsIntoProgress(_scrollingAssetOffet);
        // The offset is converted from world units to progress, then subtracted from the in point
        // and added to the out point, so the zone is wider than the given points.
        _inProgressPosition = inProgressPosition - scrollingAssetOffset;
        _outProgressPosition = outProgressPosition + scrollingAssetOffset;

        if (!_noScrollingAssets) {
            foreach (var activeAssets in _scrollingAssets) {
                float layerInProgress = GameUtil.ParallaxManager.FindProgressLayerPosition(_inProgressPosition, activeAssets.parallaxModule.layer);
                float layerOutProgress = GameUtil.ParallaxManager.FindProgressLayerPosition(_outProgressPosition, activeAssets.parallaxModule.layer);
                Vector3 startPosition = activeAssets.transform.position;
                float originalDistance = activeAssets.emissionModule.distance;
                // An asset group emits over the span from startX up to its own x, which is
                // emission distance wide.
                float startX = startPosition.x - activeAssets.emissionModule.distance;
                float minX = Mathf.Min(layerOutProgress, startPosition.x);
                float maxX = Mathf.Max(startX, layerInProgress);
                float distance = minX - maxX;

                // Holds when the layer's out point is past startX and its in point is before the
                // asset's x, so the spans overlap. Example: asset x 100, distance 50, layer in 70
                // and out 90 give the overlap 70 to 90, so it prebakes at x 90 over 20 units.
                if (minX > startX && maxX < startPosition.x) {
                    activeAssets.transform.position = new Vector3(Mathf.Min(layerOutProgress, startPosition.x), startPosition.y, startPosition.z);
                    activeAssets.emissionModule.distance = distance;
                    activeAssets.PreBake();
                    // Position and distance are put back after PreBake so the asset's authored
                    // layout is unchanged.
                    activeAssets.emissionModule.distance = originalDistance;
                    activeAssets.transform.position = startPosition;
                }
            }
        }

        _isInitialized = true;
    }

    public void Update() {

        if (!_isInitialized) {

            if (_inParallaxObject) {
                _inProgressPosition = GameUtil.ParallaxManager.FindParallaxObjectPositionAlongProgress(_inParallaxObject);
            }

            if (_outParallaxObject) {
                _outProgressPosition = GameUtil.ParallaxManager.FindParallaxObjectPositionAlongProgress(_outParallaxObject);
            }

        }

        if (!_noScrollingAssets) {

            foreach (var activeAssets in _scrollingAssets) {

                float layerInProgress = GameUtil.ParallaxManager.FindProgressLayerPosition(_inProgressPosition, activeAssets.parallaxModule.layer);
                float layerOutProgress = GameUtil.ParallaxManager.FindProgressLayerPosition(_outProgressPosition, activeAssets.parallaxModule.layer);

                // Emission is on only while the asset's x lies strictly between the zone's in and
                // out points on its layer.
                if (layerInProgress < activeAssets.transform.position.x && layerOutProgress > activeAssets.transform.position.x) {
                    activeAssets.emission = true;
                } else {
                    activeAssets.emission = false;
                }

            }

        }

        // Objects are active only while boat progress is strictly inside the zone; this is set
        // every frame, so it overrides other switching.
        var targetValue = GameUtil.BoatMovementManager.progress > _inProgressPosition && GameUtil.BoatMovementManager.progress < _outProgressPosition;
        foreach (var target in _enableWhenInZone) {
            target.SetActive(targetValue);
        }

    }

}
