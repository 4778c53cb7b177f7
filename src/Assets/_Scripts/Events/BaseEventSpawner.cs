/*
 * Provides shared setup and spawn-point search for event spawners. OnEnable caches every
 * navigation-surface point and the exploration camera's controller. It also takes default spawn
 * bounds from the current boat's constructible corners and sets up a holder for spawned objects,
 * creating only what is not already assigned. Subclasses such as DustBunnySpawner call
 * base.OnEnable before spawning. FindSpawnPoints then filters the cached points by camera, by
 * distance from the player and by distance from earlier spawns.
 */
using System.Collections.Generic;
using UnityEngine;
//Underpinnings to all event spawners.
//Please keep as minimum necessary for spawning objects! I'll get confused if you start putting in handing the stuff you want to spawn.
public class BaseEventSpawner : MonoBehaviour
{
	public GameObject _spawnedObjectHolder;
	public Transform _topRight;
	public Transform _bottomLeft;

	[System.Serializable]
	public class BaseEventParameters
	{
		[Range(0, 1)]
		public float intensity;
		public AnimationCurve intensityCurve;
		public float eventDuration;
		public TimeMode timeMode;
	}

	protected RaycastHit2D[] _hits = new RaycastHit2D[10];
	protected List<RaycastHit2D> _validHits = new List<RaycastHit2D>();

	protected bool _firstPass = true;
	protected List<Vector2> _previousSpawnPositions = new List<Vector2>();
	protected List<Vector2> _allSpawnPoints = new List<Vector2>();

	protected float _startTime;  // When did the event start?

	protected CameraController _cameraController;

	public virtual void OnEnable()
	{
		_allSpawnPoints = GameUtil.PathfinderManager.globalNavigationGraph.GetPointsOnEachSurface(false, true);
        if (_cameraController == null)
        {
			_cameraController = GameUtil.ExplorationCamera.transform.GetComponentInParent<CameraController>();
		}
        if (_bottomLeft == null)
        {
			// Bounds created here are new scene objects named after the spawner. Once assigned,
			// they are reused on later enables.
			_bottomLeft = new GameObject(transform.name + "_bottomLeft").transform;
			_bottomLeft.position = GameUtil.BoatManager._currentBoat.ConstructibleBotLeft;
		}
        if (_topRight == null)
        {
			_topRight = new GameObject(transform.name + "_topRight").transform;
			_topRight.position = GameUtil.BoatManager._currentBoat.ConstructibleTopRight;
		}
		if (_spawnedObjectHolder == null)
		{
			_spawnedObjectHolder = new GameObject();
			_spawnedObjectHolder.name = transform.name + "_spawnedObjects";
			// Without a current level, the holder stays at the scene root.
			if (LevelTransitioner.GetInstance() != null && LevelTransitioner.GetInstance().CurrentLevel != null)
			{
				_spawnedObjectHolder.transform.parent = LevelTransitioner.GetInstance().CurrentLevel.spawnedObjectHolder;
			}
		}
	}

	/// <summary>
	/// Returns each cached point that passes every filter, without duplicates. A
	/// nbObjectsToSpawnAtOnce of 0 returns an empty list.
	/// </summary>
	protected List<Vector2> FindSpawnPoints(int nbObjectsToSpawnAtOnce, List<Vector2> previousSpawnPositions, float minDistanceBetweenSpawnPositions, float maxDistanceBetweenSpawnPositions = -1, bool onlySpawnInCamera = false)
	{
		List<Vector2> spawnPoints = new List<Vector2>();

		// The cache is reloaded if OnEnable found no points or the list was cleared.
		if (_allSpawnPoints == null || _allSpawnPoints.Count == 0)
		{
			_allSpawnPoints = GameUtil.PathfinderManager.globalNavigationGraph.GetPointsOnEachSurface(false, true);
		}

		for (int i = 0; i < nbObjectsToSpawnAtOnce; ++i)
		{
			for (int j = 0; j < _allSpawnPoints.Count; ++j)
			{
				// When onlySpawnInCamera is set and no camera controller was found, every point
				// fails this check.
				bool validCheckInCamera = !onlySpawnInCamera || (_cameraController != null && _cameraController.IsObjectInCamera(_allSpawnPoints[j]));
				// minDistanceBetweenSpawnPositions also serves as the minimum distance from the
				// player. With 5, a point 3 units from the player is rejected.
				bool validCheckDistanceMin = Vector2.Distance(_allSpawnPoints[j], GameUtil.PlayerObject.transform.position) > minDistanceBetweenSpawnPositions;
				// Passing -1 turns off the upper bound. Otherwise, a point exactly at the max
				// distance still passes.
				bool validCheckDistanceMax = maxDistanceBetweenSpawnPositions == -1 || Vector2.Distance(_allSpawnPoints[j], GameUtil.PlayerObject.transform.position) <= maxDistanceBetweenSpawnPositions;
				if (validCheckInCamera && validCheckDistanceMin && validCheckDistanceMax)
				{
					if (previousSpawnPositions == null || previousSpawnPositions.Count == 0)
					{
						if (!spawnPoints.Contains(_allSpawnPoints[j]))
						{
							spawnPoints.Add(_allSpawnPoints[j]);
						}
					}
					else
					{
						bool farFromAllPrevious = true;
						for (int k = 0; k < previousSpawnPositions.Count; ++k)
						{
							// A point at or within the minimum distance of any earlier spawn
							// position is rejected.
							if (Vector2.Distance(_allSpawnPoints[j], previousSpawnPositions[k]) <= minDistanceBetweenSpawnPositions)
							{
								farFromAllPrevious = false;
							}
						}
						if (farFromAllPrevious && !spawnPoints.Contains(_allSpawnPoints[j]))
						{
							spawnPoints.Add(_allSpawnPoints[j]);
						}
					}
				}
			}
		}

		return spawnPoints;
	}
}
