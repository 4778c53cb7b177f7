using System.Collections.Generic;
using UnityEngine;

using UnityEngine.SceneManagement;

#if UNITY_EDITOR
using UnityEditor.SceneManagement;
#endif

public class BoatStructure : BoatComponent
{
    public BalanceDataProperty _gridCellSize;

    [Tooltip("The automatic ladder template for this structure")]
    public GameObject _ladderTemplate;

    [Tooltip("The (boat) automatic platform template for this structure")]
    public GameObject _platformTemplate;

    [Tooltip("The automatic scaffolding (right pointing) template for this structure")]
    public GameObject _leftScaffoldingTemplate;

    [Tooltip("The automatic scaffolding (left pointing) template for this structure")]
    public GameObject _rightScaffoldingTemplate;

    // This holder is opposite to the player
    public Transform _internalHolder;

    // This holder is on the same side as the player
    // NOT NECESSARILY ON THE OUTSIDE OF THE BOAT
    public Transform _externalHolder;
    
    public bool _canCollideWithOtherComponents = false;
    public bool _canOnlyBeOnTheGround = false;
    public bool _canCustomize = true;
    public SeeInsideMask _seeInsideMask;

    public bool _isZipline = false;
    public bool _isStation = false;
    public bool _isHouse = false;


    public List<BoatStructurePart> _structureParts = new List<BoatStructurePart>();
    public List<BoatAdditionalStructure> _additionalParts = new List<BoatAdditionalStructure>();
    public List<AutomaticScaffold> _additionalScaffolding = new List<AutomaticScaffold>();
    public List<BoatStructureDecoration> _decorations = new List<BoatStructureDecoration>();

    public AutomaticZipline _automaticZipline;
    public BoatAutomaticZiplinePole _automaticPole;

    RaycastHit2D[] _results = new RaycastHit2D[5];
    private Bounds _structureBounds;
    private List<Bounds> _separateBounds = new List<Bounds>();
    private ContactFilter2D _floorFilter;
    private ContactFilter2D _ladderFilter;
    private ContactFilter2D _buildingFilter;


#if UNITY_EDITOR
    private void OnValidate()
    {
        _positionX = transform.position.x;
        _positionY = transform.position.y;
    }
#endif

    protected override void Awake()
    {
        UpdateBounds();

        base.Awake();
    }

    protected virtual void Start()
    {
        Initialize();
        UpdateStructureParts();
    }

    public override void Deserialize(byte[] data)
    {
        base.Deserialize(data);

        Initialize();
        UpdateStructureParts();
    }

    protected virtual void Initialize()
    {
        Physics2D.SyncTransforms();

        // Preparing filter for castings
        // Filter for floor-castings
        _floorFilter.useTriggers = true;
        _floorFilter.useLayerMask = true;
        _floorFilter.layerMask = (1 << 10) | (1 << 12);

        // Filter for ladder-castings
        _ladderFilter.useTriggers = true;
        _ladderFilter.useLayerMask = true;
        _ladderFilter.layerMask = 1 << 11;

        // Filter for building-castings
        _buildingFilter.useTriggers = true;
        _buildingFilter.useLayerMask = true;
        _buildingFilter.layerMask = 1 << 21;

        FreeAllCachedObjects();

        UpdateFloorpoints();

        RenderingLayerMaskUpdater.SetupFor(gameObject);
    }

    public virtual void MoveStructure(Vector3 toPosition, CameraController camController = null)
    {
        var difference = toPosition - transform.position;

        _positionX = toPosition.x;
        _positionY = toPosition.y;
        if (camController != null)
        {
            if (camController.IsObjectInCamera(toPosition) && toPosition.y >= GameUtil.BoatManager.CurrentBoat.ConstructibleBotLeft.y) // Added the constructible check for top of the ship
            {
                if (!_isZipline && camController.IsObjectInCamera(toPosition + _structureBounds.size))
                {
                    transform.position = toPosition;
                }
                else if (_isZipline)
                {
                    Vector3 pointToCheck = _structureBounds.center + _structureBounds.extents - new Vector3(0, 2, 0);
                    var bottomRightIsInCam = camController.IsObjectInCamera(pointToCheck);
                    if (bottomRightIsInCam || (!bottomRightIsInCam && difference.y <= 0))
                    {
                        transform.position = toPosition;
                    }
                }
            }
            else
            {
                Bounds cameraBounds = new Bounds(GameUtil.ExplorationCamera.transform.position, new Vector3(GameUtil.ExplorationCamera.ScreenExtents.width, GameUtil.ExplorationCamera.ScreenExtents.height, 1));

                // If we are trying to go outside of the boat top or top further outside in top of boat
                if ( (toPosition.y < GameUtil.BoatManager.CurrentBoat.ConstructibleBotLeft.y && difference.y > 0) || (transform.position.y > cameraBounds.max.y && difference.y < 0))
                {
                    transform.position = new Vector2(transform.position.x, toPosition.y);
                }

                // If we are trying to go outside of the boat sides or side further outside in side of boat
                if ((transform.position.x > cameraBounds.max.x && difference.x < 0) || (transform.position.x < cameraBounds.min.x && difference.x > 0))
                {
                    transform.position = new Vector2(toPosition.x, transform.position.y);
                }
            }
        }
        else
        {
            transform.position = toPosition;
        }
        Initialize();
        UpdateStructureParts();
    }

    public void Refresh()
    {
        Initialize();
        UpdateStructureParts();
        
        if (_isZipline)
        {
            _automaticZipline.InitializeZipline();
        }
    }

    public void MoveStructureBy(Vector3 amount, CameraController camController = null)
    {
        MoveStructure(transform.position + amount, camController);
    }

    public virtual bool CanCollideWithOtherComponents()
    {
        return _canCollideWithOtherComponents;
    }

    public virtual bool CanOnlyBeOnTheGround()
    {
        return _canOnlyBeOnTheGround;
    }

    public virtual void UpdateStructureParts()
    {
        // Updating “Normal” platforms and Scaffoldings
        foreach (BoatStructurePart part in _structureParts)
        {
            part.CheckForPlatforms(_gridCellSize, _platformTemplate, _internalHolder);
            part.CheckForScaffoldings(_gridCellSize, _leftScaffoldingTemplate, _rightScaffoldingTemplate, _externalHolder);
            part.CheckForLadder(_gridCellSize, _ladderTemplate, _externalHolder);
        }

        foreach(AutomaticScaffold scaffold in _additionalScaffolding)
        {
            scaffold.UpdateScaffold();
        }

        CheckForAdditionalComponents();

        if (_isZipline)
        {
            _automaticPole.UpdatePole();
        }
    }

    public virtual void DestroyComponent()
    {
        if (Application.isPlaying)
            GameUtil.BoatManager.RemoveBoatComponent(this);

        // Unload the scene so the multi-scene can reload next time we bring back this object
        var structureScene = gameObject.scene;
        DestroyImmediate(gameObject);

        SceneManager.UnloadSceneAsync(structureScene);
    }

    public Bounds Bounds
    {
        get
        {
            UpdateBounds();
            return _structureBounds;
        }
    }

    public List<Bounds> GetSeparateBoundsWithAppliedZValue(float zValue)
    {
        _separateBounds.Clear();
        foreach (BoatStructurePart part in _structureParts)
        {
            Vector3 localPosition = part._boundingBox.transform.position + part._boundingBox.offset.x * Vector3.right + part._boundingBox.offset.y * Vector3.up;
            Vector3 localSize = part._boundingBox.size - (float)_gridCellSize * 0.01f * Vector2.one;
            localPosition = new Vector3(localPosition.x, localPosition.y, zValue);
            _separateBounds.Add(new Bounds(localPosition, localSize));
        }
        return _separateBounds;
    }

    private void UpdateFloorpoints()
    {
        foreach(BoatStructurePart part in _structureParts)
        {
            part.UpdateFloorPoints(_floorFilter, _gridCellSize);
        }
    }

    private void CheckForAdditionalComponents()
    {
        for (int i = 0; i < _additionalParts.Count; i++)
        {
            bool thisComponentHasChanged = false;

            BoatAdditionalStructure extraPart = _additionalParts[i];
            BoxCollider2D extraPartBoundingBox = extraPart._collision;

            ContactFilter2D extraPartCastingFilter = new ContactFilter2D
            {
                useTriggers = true,
                useLayerMask = true,
                useDepth = false
            };
            for (int k = 0; k < extraPart._disablingLayers.Count; k++)
            {
                extraPartCastingFilter.layerMask += 1 << extraPart._disablingLayers[k];
            }
            
            var resultCount = Physics2D.BoxCast(extraPartBoundingBox.transform.position + new Vector3(extraPartBoundingBox.offset.x, extraPartBoundingBox.offset.y, 0.0f), extraPartBoundingBox.size, 0, Vector2.up, extraPartCastingFilter, _results, 500.0f);

            for (int k = 0; k < resultCount; k++)
            {
                if (extraPartBoundingBox.GetComponentInParent<BoatStructure>() != _results[k].collider.GetComponentInParent<BoatStructure>())
                {
                    Bounds otherBounds = _results[k].collider.bounds;
                    if (!extraPart._modifyIfAnotherComponentIsAbove && extraPart._modifyIfAnotherComponentIsTouching)
                    {
                        float localThisComponentHasChanged =
                            Mathf.Abs(extraPartBoundingBox.bounds.center.y - otherBounds.center.y) -
                             extraPartBoundingBox.bounds.extents.y - otherBounds.extents.y;
                        thisComponentHasChanged |= localThisComponentHasChanged <= 0;
                    }
                    else if (extraPart._modifyIfAnotherComponentIsAbove)
                    {
                        thisComponentHasChanged = true;
                    }

                    if (thisComponentHasChanged)
                    {
                        break;
                    }
                }
            }

            bool circuitHasBeenFound = false;
            if (extraPart._defaultLayout != null)
            {
                extraPart._defaultLayout.SetActive(thisComponentHasChanged || !extraPart._conditionalLayout);
                circuitHasBeenFound |= (thisComponentHasChanged || !extraPart._conditionalLayout) && extraPart._useForDefaultLayout;
            }
            if (extraPart._conditionalLayout)
            {
                extraPart._conditionalLayout.SetActive(!thisComponentHasChanged);
                circuitHasBeenFound |= !thisComponentHasChanged && extraPart._useForConditionalLayout;
            }

            if (extraPart._useLadder && circuitHasBeenFound == true)
            {
                extraPart.InitializeLadder(_ladderTemplate, _externalHolder);
                BoatAutomaticLadder automaticLadder = extraPart.GetLadder();
                automaticLadder.transform.position = extraPart._possibleLadderPosition[0].GetTarget().transform.position + Vector3.up * _gridCellSize * 0.5f;
                automaticLadder.gameObject.SetActive(true);
                automaticLadder.UpdateLadder();
            }
            else if (extraPart.GetLadder() != null)
            {
                extraPart.GetLadder().gameObject.SetActive(false);
            }
        }
    }

    private void UpdateBounds()
    {
        // Precondition: There is at least one structure part
        for (int i = 0; i < _structureParts.Count; i++)
        {
            BoxCollider2D currentBoundingBox = _structureParts[i]._boundingBox;
            var toCheck = new Bounds(currentBoundingBox.bounds.center, currentBoundingBox.bounds.size - (float)_gridCellSize * 0.01f * Vector3.up - (float)_gridCellSize * 0.01f * Vector3.right);
            if (i == 0)
            {
                _structureBounds = toCheck;
            }
            else
            {
                _structureBounds.Encapsulate(toCheck);
            }
        }
    }

    private void FreeAllCachedObjects()
    {
        foreach (var part in _structureParts)
            part.FreeAllCachedObjects();
    }

    private void SnapBuildingToGrid()
    {
        var position = transform.position;
        var val = new Vector3(Mathf.Floor(position.x / _gridCellSize) * _gridCellSize + _gridCellSize * 0.5f,
                              Mathf.Floor(position.y / _gridCellSize) * _gridCellSize + _gridCellSize * 0.5f,
                              position.z);
        MoveStructure(val);
    }

    #region static methods
    static void UpdateBoatComponents()
    {
        var toUpdate = FindObjectsOfType<BoatStructure>();
        foreach (var component in toUpdate)
        {
            component.Initialize();
            component.UpdateStructureParts();
        }
    }
    #endregion
}
