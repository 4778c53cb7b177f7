/*
 * Spawns objects through the base spawner each time this transform travels a set distance and
 * spreads them along the path covered that frame. It then orients and scales each spawned object
 * to cancel the holder's scale, optionally following a sprite's flip.
 */
using UnityEngine;

public class WorldDistanceBasedSpawner : ObjectSpawner {
	public bool _attachPointRotationAdjustement = true;
	
	public tk2dSprite _flipWhenFlipped;
	
	public float _spawnDistance; 

	private float _deltaDistance;
	private Vector3 _lastPosition;
	private int _spawnCounter;
	private int _currentCounter;
	
	private bool _justEnabled;
	
	protected override void OnEnable() {
		// Set around the base call so any spawn made during it appears at the current position.
		_justEnabled = true;
		base.OnEnable();
		_lastPosition = transform.position;
		_deltaDistance = 0;
		_justEnabled = false;
	}
	
	void Update() {
		if( _spawnDistance > 0 ) {
			_deltaDistance += Vector3.Distance( transform.position , _lastPosition );
			if( _deltaDistance >= _spawnDistance ) {
				_currentCounter = 0;
				// Several spawns can happen in one frame: with spacing 1 and 2.5 travelled, it
				// spawns 2 and keeps 0.5 for later.
				_spawnCounter = Mathf.FloorToInt( _deltaDistance / _spawnDistance );
				_deltaDistance -= ( _spawnCounter * _spawnDistance );
				for( int i = 0; i < _spawnCounter; i++ ) {
					SpawnObject();
				}
			}
			_lastPosition = transform.position;
		}
	}
	
	protected virtual Vector3 GetSpawnPosition(){
		if( _justEnabled ) {
			return transform.position;
		}
		_currentCounter++;
		// Interpolates from the current position back toward the last one. With 2 spawns, the
		// first lands at the last position (t 1) and the second halfway (t 0.5).
		return Vector3.Lerp( transform.position , _lastPosition , ( _spawnCounter - ( _currentCounter - 1 ) ) / (float)_spawnCounter );
	}
	
	protected override GameObject CreateObject(){
		GameObject obj = InstantiateObject( GetSpawnPosition() );
		
		if( obj != null ) {
			if( _flipWhenFlipped == null ) {
				obj.transform.rotation = _objectToSpawn.transform.rotation;
				obj.transform.localScale = new Vector3( 
					_objectToSpawn.transform.lossyScale.x / _spawnedObjectHolder.transform.lossyScale.x, 
					_objectToSpawn.transform.lossyScale.y / _spawnedObjectHolder.transform.lossyScale.y , 
					_objectToSpawn.transform.lossyScale.z
					);					
			} else {
				// Maps the z angle into -180..180. When the adjustment is on, angles of 89 or more
				// either way are turned by 180, so 120 becomes -60.
				float z = Mathf.DeltaAngle( 0, _objectToSpawn.transform.rotation.eulerAngles.z );
				float xScale = 1;
				if( _attachPointRotationAdjustement && Mathf.Abs( z ) >= 89 ){
					z -= Mathf.Sign( z ) * 180;
				}
				if( _flipWhenFlipped.FlipX ) {
					xScale = -1;
				}
				obj.transform.rotation = Quaternion.Euler( new Vector3( _objectToSpawn.transform.rotation.eulerAngles.x, _objectToSpawn.transform.rotation.eulerAngles.y, z ) );
				obj.transform.localScale = new Vector3( 
					_objectToSpawn.transform.lossyScale.x / _spawnedObjectHolder.transform.lossyScale.x * xScale, 
					_objectToSpawn.transform.lossyScale.y / _spawnedObjectHolder.transform.lossyScale.y , 
					_objectToSpawn.transform.lossyScale.z
					);					
			}
		}
		
		return obj;
	}
}
