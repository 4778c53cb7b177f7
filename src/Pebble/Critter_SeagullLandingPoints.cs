/*
 * Tracks seagull landing spots and live gulls, and spawns fly-in gulls. Every 30 to 59 seconds,
 * while a game flag is set and fewer than three gulls are registered, it has a 35% chance to spawn
 * a gull near a free spot and send it there through InitFlyIn.
 */
using System.Collections.Generic;
using UnityEngine;
using ListExtensions.Sampling;

public class Critter_SeagullLandingPoints : MonoBehaviour 
{
	public List<Critter_SeagullLandingSpot> _landingPoints;
	List<Critter_SeagullLandingSpot> _tempFree;
	public Critter_Seagull _SeagullPrefab;
	float _spawnTimer;
	public List<Critter_Seagull> _spawnedSeagulls;

	void Awake ()
	{
		_spawnedSeagulls = new List<Critter_Seagull>();
	}

	void Start ()
	{
		_tempFree = new List<Critter_SeagullLandingSpot>();
		_spawnTimer = Random.Range(30, 60);
	}
		
	void Update ()
	{
		_spawnTimer -= Time.deltaTime;

		if (_spawnTimer <= 0f)
		{
			_spawnTimer = Random.Range(30, 60);
			
			if (GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_STELLA_ON_BOAT) && _spawnedSeagulls.Count < 3)
			{
				RollSeagullSpawn(0.35f);
			}
		}
	}

	private void RollSeagullSpawn(float chanceToSpawn)
	{
		if (Mathf.Approximately(chanceToSpawn, 1f) || chanceToSpawn > 1f || Random.value < chanceToSpawn)
		{
			if (UnoccupiedPointCount() > 0)
			{	
				Critter_SeagullLandingSpot point = GetRandomUnoccupiedPoint();
				// The gull is spawned 50 units left of the spot and between 9 below and 50 above
				// it, so it flies in from the left.
				Critter_Seagull seagull = Instantiate<Critter_Seagull>(_SeagullPrefab, point.transform.position - new Vector3(50f, Random.Range(-50, 10), 0f), Quaternion.identity, this.transform);
				seagull.InitFlyIn(point);
			}
		}
	}

	public Critter_SeagullLandingSpot GetRandomUnoccupiedPoint()
	{
		// _tempFree is shared scratch space that both query methods clear, and it is created in
		// Start. Callers check UnoccupiedPointCount before sampling.
		_tempFree.Clear();
		
		for (int i = 0; i < _landingPoints.Count; i++)
		{
			if (!_landingPoints[i]._isOccupied)
			{
				_tempFree.Add(_landingPoints[i]);
			}
		}

		return _tempFree.LinearSample();
	}

	public int UnoccupiedPointCount()
	{
		_tempFree.Clear();

		for (int i = 0; i < _landingPoints.Count; i++)
		{
			if (!_landingPoints[i]._isOccupied)
			{
				_tempFree.Add(_landingPoints[i]);
			}
		}

		return _tempFree.Count;
	}

	public int OccupiedPointCount()
	{
		int occupied = _landingPoints.Count - UnoccupiedPointCount();
		return occupied;
	}
}
