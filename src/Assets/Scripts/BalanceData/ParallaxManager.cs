/*
 * Each LateUpdate, moves every layer object of every registered parallax module based on the
 * camera position and the boat's traveled distance. The gap between them is scaled by per-layer
 * parallax values. A module is anchored at a progress point, which is turned into world distance
 * through the boat manager's movement length. The camera and the boat manager are found
 * differently in play mode and in the editor, where this also runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[ExecuteInEditMode]
public class ParallaxManager : MonoBehaviour
{
    [System.Serializable]
    public class ParallaxDefine
    {
        public ParallaxLayer layer;
        [FormerlySerializedAs("overrideParallaxValues")]
        public Vector2 parallaxValues;
    }

    public List<ParallaxDefine> _parallaxLayers = new List<ParallaxDefine>();
    public Transform _debugCameraPosition = null; 
    public Transform _yAnchorTransform = null; 
    [Range(0,1)]
    public float _yAnchorStrength; 
    public bool _useZoomYAnchor = false;
    /// <summary>
    /// When _useZoomYAnchor is on and a camera exists, this curve, evaluated at the camera's zoom
    /// factor, replaces _yAnchorStrength.
    /// </summary>
    public AnimationCurve _zoomYAnchor = null; 

    [System.Serializable]
    public class ParallaxModule
    {
        public ParallaxModule(ParallaxObject aParallaxObject, float aPositionAlongProgress, float aCenterPositionAlongProgress)
        {
            parallaxObject = aParallaxObject;
            positionAlongProgress = aPositionAlongProgress;
            centeredPositionAlongProgress = aCenterPositionAlongProgress;
        }

        public ParallaxObject parallaxObject;
        [Tooltip("Progress value at which this parallax object will be perfectly centered on screen.")]
        public float positionAlongProgress;
        /// <summary>
        /// ParallaxObjectBoatBlocker reads this as the progress where the boat must halt. A
        /// negative value is reported as 1, the route's end, so it adds no earlier stop.
        /// </summary>
        public float centeredPositionAlongProgress;
    }

    [Tooltip("Prefab that will be placed along progress. Must contain all relevant parallax layers.")]
    public List<ParallaxModule> _parallaxModules = new List<ParallaxModule>();

    BoatMovementManager _boatMovementManager;

    /// <summary>
    /// Gets boat movement manager depending on context. Can be null if there is no boat movement manager.
    /// </summary>
    BoatMovementManager boatMovementManager
    {
        get {
            // ReferenceEquals skips Unity's overloaded null check. A lookup that found nothing
            // leaves the field null, so it is retried on the next access.
            if(ReferenceEquals(_boatMovementManager, null)) {
                if(Application.isPlaying) {
                    _boatMovementManager = GameUtil.BoatMovementManager;
                }
                else if(gameObject.scene.name.Contains("TravelScene")) {
                    _boatMovementManager = transform.root.GetComponentInChildren<BoatMovementManager>();
                }
            }

            return _boatMovementManager;
        }
    }

    private void Awake()
    {
        GameUtil.ParallaxManager = this;
    }

    private void OnValidate()
    {
        if(GameUtil.ShouldCancelOnValidate(this, gameObject)) {
            return;
        }

        SortLayers();
    }

    public Vector2 CalculateUsedCameraPosition()
    {
        Vector2 cameraPos = Vector2.zero;

        if (Application.isPlaying && GameUtil.ExplorationCamera != null)
        {
            cameraPos = GameUtil.ExplorationCamera.transform.position;
        }
        else if(Application.isPlaying == false && _debugCameraPosition != null){
            cameraPos = _debugCameraPosition.transform.position;
        }

        if (_yAnchorTransform != null)
        {
            float usedStrength = _yAnchorStrength;
            if (_useZoomYAnchor && GameUtil.ExplorationCamera)
            {
                usedStrength = _zoomYAnchor.Evaluate(GameUtil.ExplorationCamera.ZoomFactor);
            }
            // Example: strength 0.25, camera y 8 and anchor y 0 give y 6.
            cameraPos.y = Mathf.Lerp(cameraPos.y, _yAnchorTransform.position.y, usedStrength);
        }

        return cameraPos;
    }

    /// <summary>
    /// Performs parallax shifting on all defined parallax layers.
    /// </summary>
    void LateUpdate()
    {
        Vector2 boatPosition = boatMovementManager != null ? Vector2.right * boatMovementManager.traveledDistance : Vector2.zero;

        // With no layer definitions, every lookup would miss and snap objects to the origin, so
        // nothing is moved.
        if(_parallaxLayers.Count <= 0) {
            return;
        }

        Vector2 cameraPosition = CalculateUsedCameraPosition();

        for(int i = 0; i < _parallaxModules.Count; i++)
        {
            ParallaxModule module = _parallaxModules[i];
            if (module.parallaxObject == null)
            {
                continue;
            }

            UpdateParallaxModule(module, cameraPosition, boatPosition);
        }
    }

    void UpdateParallaxModule(ParallaxModule module, Vector2 cameraPosition, Vector2 movementAdjustedCameraPosition)
    {
        for(int j = 0; j < module.parallaxObject._layers.Count; j++)
        {
            ParallaxObject.LayerObjectPair layerPair = module.parallaxObject._layers[j];
            Vector2 layerPos = GetParallaxLayerCenter(
                module.positionAlongProgress,
                layerPair.layer, 
                cameraPosition,
                movementAdjustedCameraPosition);



            layerPair.go.transform.position = new Vector3(layerPos.x, layerPos.y, layerPair.go.transform.position.z);
        }
    }

    /// <summary>
    /// Performs a position shift on a single parallax object. Used when single prefab has to placed on the fly outside this update cycle.
    /// </summary>
    /// <param name="module"></param>
    public void UpdateSingleParallaxModule(ParallaxModule module)
    {
        Vector2 boatPosition = boatMovementManager != null ? Vector2.right * boatMovementManager.traveledDistance : Vector2.zero;
        Vector2 cameraPosition = CalculateUsedCameraPosition();
        UpdateParallaxModule(module, cameraPosition, boatPosition);
    }

    /// <summary>
    /// Figures out position of a layer at given progress point using camera and boat position as reference points.
    /// </summary>
    /// <param name="positionAlongProgress"></param>
    /// <param name="layer"></param>
    /// <param name="cameraPosition"></param>
    /// <param name="boatPosition"></param>
    /// <returns></returns>
    Vector2 GetParallaxLayerCenter(
        float positionAlongProgress, 
        ParallaxLayer layer,
        Vector2 cameraPosition, 
        Vector2 boatPosition)
    {
        // The module's anchor as a world x distance: progress 0.5 on a movement length of 1000
        // gives 500.
        Vector2 globalShift = boatMovementManager ? Vector2.right * positionAlongProgress * boatMovementManager._movementLength : Vector2.zero;
        // Distance from the anchor to the combined boat and camera position. The boat adds only x,
        // so offset y is minus the camera's y.
        Vector2 offset = globalShift - (boatPosition + cameraPosition);

        ParallaxDefine usedParallaxDefinition = null;

        for(int i = 0; i < _parallaxLayers.Count; i++)
        {
            if(_parallaxLayers[i].layer == layer)
            {
                usedParallaxDefinition = _parallaxLayers[i];
                break;
            }
        }

        // A layer missing from _parallaxLayers returns zero, which puts the object at the origin
        // in x and y. If a layer is listed twice, the first entry is used.
        if(usedParallaxDefinition == null)
        {
            return Vector3.zero;
        }
         
        Vector2 layerValue = usedParallaxDefinition.parallaxValues;
        // Example: anchor 500, boat traveled 400 and camera x 10 give an offset of 90. A value of
        // 0.5 puts the layer at 55, 1 puts it at 100 (shifting back one unit per unit traveled),
        // and 0 keeps it on the camera. Vertically, the result is camera y times one minus the
        // value.
        return new Vector3(cameraPosition.x + (offset.x * layerValue.x), cameraPosition.y + (offset.y * layerValue.y));
    }

    /// <summary>
    /// Returns position of a layer at given progress point.
    /// </summary>
    /// <param name="positionAlongProgress"></param>
    /// <param name="layer"></param>
    /// <returns></returns>
    public float FindProgressLayerPosition(float positionAlongProgress, ParallaxLayer layer)
    {
        // Passes a zero camera, so the result is the offset times the layer value, measured from
        // the world origin and independent of the camera.
        Vector2 boatPosition = boatMovementManager != null ? Vector2.right * boatMovementManager.traveledDistance : Vector2.zero;

        return GetParallaxLayerCenter(
            positionAlongProgress,
            layer, 
            Vector3.zero,
            boatPosition
        ).x;
    }

    /// <summary>
    /// Search through all parallax modules that are known to parralax manager and returns a progress point at which parallax object will be centered.
    /// Returns 0 if no module exists for given prefab.
    /// </summary>
    /// <param name="parallaxObject"></param>
    /// <returns></returns>
    public float FindParallaxObjectPositionAlongProgress(ParallaxObject parallaxObject)
    {
        ParallaxModule module = _parallaxModules.Find(p => p.parallaxObject == parallaxObject);

        if(module == null) {
            return 0;
        }

        return module.positionAlongProgress;
    }

    void SortLayers()
    {
        // Orders definitions by the layer enum's integer value. This runs only from OnValidate,
        // after inspector edits.
        _parallaxLayers.Sort((a,b) => ((int)a.layer).CompareTo( (int)b.layer)); 
    }
}
