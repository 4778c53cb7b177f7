/*
 * Samples the bottom edge of a boat structure's bounding box cell by cell and marks which cells
 * already rest on another structure. It then places pooled scaffolds, platforms and a ladder
 * around the free cells. UpdateFloorPoints fills _floorPoints, which every Check method reads, so
 * it has to run first, and the left scaffolding check needs at least one point to exist. Spawned
 * objects live in four pools of CachedObject entries, whose isUsed flag says whether the current
 * pass has claimed them. FreeAllCachedObjects clears the flags, the Check methods claim or
 * instantiate entries, and the scaffold and platform checks then hide whatever stayed unclaimed.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoatStructurePart : MonoBehaviour
{
    /// <summary>
    /// Pool entry pairing a spawned instance with whether the current placement pass has claimed
    /// it.
    /// </summary>
    [System.Serializable]
    private class CachedObject
    {
        public GameObject gameObject;
        public bool isUsed;

        public CachedObject(GameObject gameObject, bool isUsed)
        {
            this.gameObject = gameObject;
            this.isUsed = isUsed;
        }
    }

    public BoxCollider2D _boundingBox;

	public int _nbStories = 1;
    public bool _useLadders;
    public bool _usePlatforms;
    public bool _useLeftScaffolding;
    public bool _useRightScaffolding;
    [Tooltip("Possible positions for the floor ladder, ordered by importance. " +
        "Place directly on a structure, the ladder will be offsetted to consider navigation.")]
    public ObjectTarget[] _possibleLadderPositions;

    /// <summary>
    /// One sample cell on the bottom edge of the bounding box, holding its downward raycast results
    /// and whether it sits on another structure's roof or floor.
    /// </summary>
    private class FloorPoint
	{
		public Vector2 position;
		public bool onRoofOrFloor;
		public int nbHits;
		public RaycastHit2D[] floorHits;
	}

    /// <summary>
    /// Rebuilt from scratch by each UpdateFloorPoints call and ordered left to right, so the first
    /// and last entries are the box's end cells.
    /// </summary>
    List<FloorPoint> _floorPoints = new List<FloorPoint>();
    [SerializeField][HideInInspector]
    List<CachedObject> _cachedLadders = new List<CachedObject>();
    [SerializeField][HideInInspector]
    List<CachedObject> _cachedLeftScaffolds = new List<CachedObject>();
    [SerializeField][HideInInspector]
    List<CachedObject> _cachedRightScaffolds = new List<CachedObject>();
    [SerializeField][HideInInspector]
    List<CachedObject> _cachedPlatforms = new List<CachedObject>();

	public void UpdateFloorPoints(ContactFilter2D filter, float cellSize)
	{
		_floorPoints.Clear();

		// The count is fractional and the loop rounds it up: a box 2.5 wide with cellSize 1 yields
		// points at 0.5, 1.5 and 2.5 from the left edge, all at the box's bottom because
		// bounds.min supplies y.
		float nbCells = _boundingBox.size.x / cellSize;
		for(int i = 0; i < nbCells; i++)
		{
			_floorPoints.Add(new FloorPoint
			{
				position = (Vector2)(_boundingBox.bounds.min + Vector3.right * i * cellSize + Vector3.right * cellSize * 0.5f),
				onRoofOrFloor = false,
				nbHits = 0,
				floorHits = new RaycastHit2D[3]
			});
		}

		for(int i = 0; i < _floorPoints.Count; i++)
		{
			var floorPoint = _floorPoints[i];
			// The buffer holds three hits, so at most three colliders within 500 units below each
			// point are considered.
			floorPoint.nbHits = Physics2D.Raycast(floorPoint.position, Vector2.down, filter, floorPoint.floorHits, 500f);
			for(int j = 0; j < floorPoint.nbHits; j++)
			{
				// A point counts as covered once any hit belongs to a different BoatStructure
				// parent, lacks the ExcludeFromBuildMode tag and lies less than half a cell away
				// vertically. With cellSize 1 and the point at y 2, a hit at y 1.6 qualifies and
				// one at y 1.4 does not; hits on the part's own structure never count.
				floorPoint.onRoofOrFloor = floorPoint.onRoofOrFloor || 
						 gameObject.GetComponentInParent<BoatStructure>() != floorPoint.floorHits[j].collider.GetComponentInParent<BoatStructure>() &&
						 !floorPoint.floorHits[j].collider.CompareTag ("ExcludeFromBuildMode") &&
						 Mathf.Abs(floorPoint.position.y - floorPoint.floorHits[j].point.y) < cellSize * 0.5f;
			}
		}
	}

	public void CheckForScaffoldings(float cellSize, GameObject leftScaffoldingTemplate, GameObject rightScaffoldingTemplate, Transform parent)
	{
        CheckForLeftScaffolding(cellSize, leftScaffoldingTemplate, parent);
        CheckForRightScaffolding(cellSize, rightScaffoldingTemplate, parent);
    }

	void CheckForLeftScaffolding (float cellSize, GameObject leftScaffoldingTemplate, Transform parent)
	{
		// When disabled, every pooled left scaffold is released and hidden, and no new one is
		// placed.
		if (!_useLeftScaffolding)
		{
            // Free all cached objects
            foreach (CachedObject obj in _cachedLeftScaffolds)
            {
                obj.isUsed = false;
                obj.gameObject.SetActive(false);
            }
            return;
		}

		// Only a free leftmost cell gets a scaffold, placed half a cell further left, which puts
		// it on the box's left edge.
		if(_floorPoints[0].onRoofOrFloor == false)
		{
            CreateScaffold(_floorPoints[0].position + Vector2.left * cellSize * 0.5f, true, leftScaffoldingTemplate, parent);
        }
        // Entries whose instance was destroyed are dropped first, then every scaffold not claimed
        // in this pass is hidden.
        _cachedLeftScaffolds.RemoveAll(obj => obj.gameObject == null);
        for (int i = 0; i < _cachedLeftScaffolds.Count; ++i)
        {
            if (!_cachedLeftScaffolds[i].isUsed)
            {
                _cachedLeftScaffolds[i].gameObject.SetActive(false);
            }
        }
    }

	void CheckForRightScaffolding (float cellSize, GameObject rightScaffoldingTemplate, Transform parent)
	{
		// With a single point the last cell is also the first, so only the left side may receive
		// scaffolding.
		if (!_useRightScaffolding || _floorPoints.Count < 2)
		{
            // Free all cached objects
            foreach (CachedObject obj in _cachedRightScaffolds)
            {
                obj.isUsed = false;
                obj.gameObject.SetActive(false);
            }
            return;
        }

		// Mirrors the left case: the scaffold sits on the box's right edge when the rightmost cell
		// is free.
		if (_floorPoints[_floorPoints.Count - 1].onRoofOrFloor == false)
		{
            CreateScaffold(_floorPoints[_floorPoints.Count - 1].position + Vector2.right * cellSize * 0.5f, false, rightScaffoldingTemplate, parent);
        }
        _cachedRightScaffolds.RemoveAll(obj => obj.gameObject == null);
        for (int i = 0; i < _cachedRightScaffolds.Count; ++i)
        {
            if (!_cachedRightScaffolds[i].isUsed)
            {
                _cachedRightScaffolds[i].gameObject.SetActive(false);
            }
        }
    }

	public void CheckForPlatforms(float cellSize, GameObject platformTemplate, Transform parent)
	{
		if (!_usePlatforms)
		{
            // Free all cached objects
            foreach (CachedObject obj in _cachedPlatforms)
            {
                obj.isUsed = false;
                obj.gameObject.SetActive(false);
            }
            return;
		}
		
        // Holds the left and right ends of the run being built; Vector2.zero in the first slot
        // marks that no run is open.
        Vector2[] platform = new Vector2[2];

		// Each run of consecutive free cells becomes one platform spanning from the left edge of
		// its first cell to the right edge of its last. With cellSize 1, cells at x 0.5 to 3.5 on
		// y 3 and the pattern free, free, covered, free, the covered cell emits (0,3) to (2,3) and
		// the last cell emits (3,3) to (4,3).
		for(int i = 0; i < _floorPoints.Count; i++)
		{
			// If we found a free spot, starts to store it and if it's the last point of the structure, instantiate it
			if (!_floorPoints[i].onRoofOrFloor)
			{
                // Found first coord
                if (platform[0] == Vector2.zero)
                {
                    platform[0] = _floorPoints[i].position + Vector2.left * cellSize * 0.5f;
                }
                // The right end advances with every free cell, so it always marks the far edge of
                // the run so far.
                platform[1] = _floorPoints[i].position + Vector2.right * cellSize * 0.5f;
				// A run reaching the last cell has no covered cell after it to close it, so it is
				// emitted here.
				if (i == _floorPoints.Count - 1)
				{
					CreatePlatform(platform[0], platform[1], platformTemplate, parent);
                    platform.Initialize();
                }
			}
			else
			{
				// There is a roof or floor on the platform, we instantiate what we can with what we stored
				if (platform[0] != Vector2.zero && platform[1] != Vector2.zero)
				{
					CreatePlatform(platform[0], platform[1], platformTemplate, parent);
                    platform[0] = Vector2.zero;
                    platform[1] = Vector2.zero;
                }
			}
		}

        // Free all not used objects
        _cachedPlatforms.RemoveAll(obj => obj.gameObject == null);
        // Hides pooled platforms that no run claimed in this pass.
        for (int i = 0; i < _cachedPlatforms.Count; ++i)
        {
            if (!_cachedPlatforms[i].isUsed)
            {
                _cachedPlatforms[i].gameObject.SetActive(false);
            }
        }
    }

	public void CheckForLadder(float cellSize, GameObject ladderTemplate, Transform parent)
	{
        if (!_useLadders)
        {
            // Free all cached objects
            foreach (CachedObject obj in _cachedLadders)
            {
                obj.isUsed = false;
                obj.gameObject.SetActive(false);
            }
            return;
		}

		// Ladder obj
		var ladder = CreateLadder(_possibleLadderPositions[0].GetTarget().transform.position + Vector3.up * cellSize * 0.5f, ladderTemplate, parent);
		// Check if the structure has a roof or floor over it
		var canDisplaylLadder = true;
		// A single covered cell is enough to hide the ladder.
		for(int i = 0; i < _floorPoints.Count; i++)
		{
			if (_floorPoints[i].onRoofOrFloor)
			{
				canDisplaylLadder = false;
				break;
			}
		}
		ladder.SetActive(canDisplaylLadder);
		// The story count is set before UpdateLadder so that the rebuild sees it.
		ladder.GetComponent<BoatAutomaticLadder>()._nbStories = _nbStories;
		ladder.GetComponent<BoatAutomaticLadder>().UpdateLadder();
    }

    /// <summary>
    /// Drops entries whose instances were destroyed and marks the rest unclaimed without hiding
    /// them. They stay visible until a later placement pass reuses them or, for scaffolds and
    /// platforms, hides them.
    /// </summary>
    public void FreeAllCachedObjects()
    {
        // clean all lists
        _cachedPlatforms.RemoveAll(obj => obj.gameObject == null);
        _cachedLeftScaffolds.RemoveAll(obj => obj.gameObject == null);
        _cachedRightScaffolds.RemoveAll(obj => obj.gameObject == null);
        _cachedLadders.RemoveAll(obj => obj.gameObject == null);

        for (int i = 0; i < _cachedPlatforms.Count; ++i)
        {
            _cachedPlatforms[i].isUsed = false;
        }
        for (int i = 0; i < _cachedLeftScaffolds.Count; ++i)
        {
            _cachedLeftScaffolds[i].isUsed = false;
        }
        for (int i = 0; i < _cachedRightScaffolds.Count; ++i)
        {
            _cachedRightScaffolds[i].isUsed = false;
        }
        for (int i = 0; i < _cachedLadders.Count; ++i)
        {
            _cachedLadders[i].isUsed = false;
        }
    }

    /// <summary>
    /// Claims the first unclaimed entry in the matching side's pool, or instantiates a new one,
    /// then moves it to the given x and y while keeping its current z.
    /// </summary>
    void CreateScaffold(Vector2 position, bool isLeft, GameObject template, Transform parent)
    {
        CachedObject newScaff = null;
        if (isLeft)
        {
            for (int i = 0; i < _cachedLeftScaffolds.Count; ++i)
            {
                if (!_cachedLeftScaffolds[i].isUsed)
                {
                    newScaff = _cachedLeftScaffolds[i];
                    break;
                }
            }
            if (newScaff == null)
            {
                newScaff = CreateCachedObject(template, parent);
                _cachedLeftScaffolds.Add(newScaff);
            }
        }
        else
        {
            for (int i = 0; i < _cachedRightScaffolds.Count; ++i)
            {
                if (!_cachedRightScaffolds[i].isUsed)
                {
                    newScaff = _cachedRightScaffolds[i];
                    break;
                }
            }
            if (newScaff == null)
            {
                newScaff = CreateCachedObject(template, parent);
                _cachedRightScaffolds.Add(newScaff);
            }
        }
        newScaff.isUsed = true;
        newScaff.gameObject.SetActive(true);
        newScaff.gameObject.transform.position = new Vector3(position.x, position.y, newScaff.gameObject.transform.position.z);

        // The scaffold component is optional; when it is present it refreshes after the move.
        AutomaticScaffold autoScaff = newScaff.gameObject.GetComponent<AutomaticScaffold>();
        if (autoScaff)
        {
            autoScaff.UpdateScaffold();
        }
    }

    /// <summary>
    /// Reuses the first free pooled platform or instantiates one; the template must carry
    /// AutomaticPlatform, because the component is used without a check.
    /// </summary>
    void CreatePlatform(Vector2 leftCoord, Vector2 rightCoord, GameObject template, Transform parent)
    {
        CachedObject newPlatform = null;
        for (int i = 0; i < _cachedPlatforms.Count; ++i)
        {
            if (!_cachedPlatforms[i].isUsed)
            {
                newPlatform = _cachedPlatforms[i];
                break;
            }
        }
        if (newPlatform == null)
        {
            newPlatform = CreateCachedObject(template, parent);
            _cachedPlatforms.Add(newPlatform);
        }

        newPlatform.isUsed = true;
        newPlatform.gameObject.SetActive(true);
        newPlatform.gameObject.GetComponent<AutomaticPlatform>().ChangePlatformPosition(leftCoord, rightCoord);
    }

    GameObject CreateLadder(Vector3 position, GameObject template, Transform parent)
    {
        // First unclaimed ladder, or null when every entry is claimed.
        CachedObject newLadder = _cachedLadders.Find(go => !go.isUsed);
        if (newLadder == null)
        {
            newLadder = CreateCachedObject(template, parent);
            _cachedLadders.Add(newLadder);
        }
        newLadder.isUsed = true;
        newLadder.gameObject.SetActive(true);
        newLadder.gameObject.transform.position = position;
        return newLadder.gameObject;
    }

    CachedObject CreateCachedObject(GameObject original, Transform parent)
    {
        GameObject cachedObj = Instantiate(original, parent);
        // Keeps pooled instances out of saved scenes and builds.
        cachedObj.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
        // Local z is forced to 0 relative to the parent, and CreateScaffold later preserves that
        // z.
        cachedObj.transform.localPosition = new Vector3(cachedObj.transform.localPosition.x, cachedObj.transform.localPosition.y, 0.0f);
        RenderingLayerMaskUpdater.SetupFor(cachedObj, false, false);
        // New entries start claimed, so they are not handed out twice in the same pass.
        return new CachedObject(cachedObj, true);
    }


    /// <summary>
    /// Counts scaffold and platform entries only; ladders are not included.
    /// </summary>
    public int GetTotalCachedObjects()
    {
        return _cachedLeftScaffolds.Count + _cachedRightScaffolds.Count + _cachedPlatforms.Count;
    }

    void OnStructurePartsChanged()
    {
        transform.root.GetComponent<BoatStructure>().MoveStructureBy(Vector3.zero, null);
    }
}
