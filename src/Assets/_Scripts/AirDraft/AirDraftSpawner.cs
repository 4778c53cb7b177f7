/*
 * Spawns moving tornadoes one at a time at random spots in a rectangle for a fixed-length event,
 * then turns itself off. OnEnable starts the spawn coroutine and records the start time. Update
 * ramps _intensity along _intensityCurve and deactivates the object once _eventDuration has
 * passed. Deactivating runs OnDisable, which destroys every spawned tornado and stops the loop.
 * Each tornado's speed and glim time are lerped from the start and end values by the intensity at
 * the moment it spawns.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AirDraftSpawner : MonoBehaviour
{
	public GameObject _airDraft;
	public GameObject _spawnedObjectHolder;

	public Transform _topRight;
	public Transform _bottomLeft;

	[Space(10)]
	[Range(0, 1)]
	public float _intensity;
	public AnimationCurve _intensityCurve;
	public TimeMode _timeMode;

	[Space(10)]
	public ContactFilter2D _filter;

	public float _eventDuration = 40;
	public float _timeBetweenTornados = 10;  // How long between each tornado?
	public float _maxYPositionVariation = 10;  // How much can a tornado go up in height?

	[Space(10)]
	public float _startTimeStayInTornadoToGetGlims = 0.4f;  // How long do glims stay in before being pushed away?
	public float _endTimeStayInTornadoToGetGlims = 0.4f;

	[Space(10)]
	public float _startTornadoSpeed = 10;  // How quickly does it move?
	public float _endTornadoSpeed = 10;

	RaycastHit2D[] _hits = new RaycastHit2D[10];
	float _startTime; 

	void Start()
	{
		GameUtil.AddTempFlag(GameFlag.ABILITY_GLIDE_ACQUIRED);
	}

	private void OnEnable()
	{
		if(_spawnedObjectHolder == null)
		{
			_spawnedObjectHolder = new GameObject();
			_spawnedObjectHolder.name = transform.name + "_spawnedObjects";
			if (LevelTransitioner.GetInstance() != null && LevelTransitioner.GetInstance().CurrentLevel != null)
			{
				_spawnedObjectHolder.transform.parent = LevelTransitioner.GetInstance().CurrentLevel.spawnedObjectHolder;
			}
		}
		// StartCoroutine runs the loop up to its first yield at once, so the first tornado reads
		// _intensity before Update has refreshed it for this run.
		StartCoroutine(SpawnAirDraft());
		_startTime = GameUtil.GetCurrentTime(_timeMode);
	}

	void Update()
	{
		if(GameUtil.GetCurrentTime(_timeMode) >= _startTime + _eventDuration)
		{
			gameObject.SetActive(false);
			return;
		}
		// Elapsed time is normalised to 0..1 before the curve is sampled. With a 40 second event,
		// 10 seconds in samples the curve at 0.25.
		_intensity = _intensityCurve.Evaluate(Mathf.Clamp01((GameUtil.GetCurrentTime(_timeMode) - _startTime) / _eventDuration));
	}

	private void OnDisable()
	{
		foreach(Transform child in _spawnedObjectHolder.transform)
		{
			Destroy(child.gameObject);
		}

		StopAllCoroutines();
	}

	IEnumerator SpawnAirDraft()
	{
		while (true)
		{
			Vector2 spawnPlace = new Vector2(Mathf.Lerp(_bottomLeft.position.x, _topRight.position.x, Random.value),
				Mathf.Lerp(_bottomLeft.position.y, _bottomLeft.position.y + _maxYPositionVariation, Random.value));
			GameObject spawned = Instantiate(_airDraft, spawnPlace, Quaternion.identity, _spawnedObjectHolder.transform);
			spawned.GetComponent<MovingTornado>().MaxYPositionVariation = _maxYPositionVariation;
			spawned.GetComponent<MovingTornado>().Speed = Mathf.Lerp(_startTornadoSpeed, _endTornadoSpeed, _intensity);
			spawned.GetComponent<MovingTornado>().TimeToGetGlims = Mathf.Lerp(_startTimeStayInTornadoToGetGlims, _endTimeStayInTornadoToGetGlims, _intensity);
			spawned.SetActive(true);
			yield return new WaitForSeconds(_timeBetweenTornados);
			// Each tornado lives for _timeBetweenTornados and is destroyed just before the next
			// one is created, so only one tornado from this loop exists at a time.
			Destroy(spawned);
		}
	}
}
