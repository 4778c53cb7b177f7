/*
 * Spawns objects through the base spawner at a fixed time interval at this transform's position.
 * It then orients and scales each spawned object to cancel the holder's scale, optionally
 * following a sprite's flip.
 */
using UnityEngine;

public class WorldObjectSpawner : ObjectSpawner {
	public bool _attachPointRotationAdjustement = true;
	
	public tk2dSprite _flipWhenFlipped;
	
	public float _spawnTime; 

	private float _spawnTimer;
	
	protected override void OnEnable() {
		base.OnEnable();
		_spawnTimer = 0;
	}
	
	void Update() {
		if( _spawnTime > 0 ) {
			_spawnTimer += Time.deltaTime;
			if( _spawnTimer >= _spawnTime ) {
				// Subtracting keeps the leftover time, but at most one spawn happens per frame
				// even after a long frame.
				_spawnTimer -= _spawnTime;
				SpawnObject();
			}
		}
	}
	
	protected virtual Vector3 GetSpawnPosition(){
		return transform.position;
	}
	
	protected override GameObject CreateObject(){
		GameObject obj = InstantiateObject( GetSpawnPosition() );
		
		if( obj != null ) {
			if( _flipWhenFlipped == null ) {
				obj.transform.rotation = _objectToSpawn.transform.rotation;
				// Dividing by the holder's lossy scale keeps the spawned object's world size equal
				// to the template's.
				obj.transform.localScale = new Vector3( 
					_objectToSpawn.transform.lossyScale.x / _spawnedObjectHolder.transform.lossyScale.x, 
					_objectToSpawn.transform.lossyScale.y / _spawnedObjectHolder.transform.lossyScale.y , 
					_objectToSpawn.transform.lossyScale.z
					);					
			} else {
				// Maps the z angle into -180..180. When the adjustment is on, angles of 89 or more
				// either way are turned by 180, so -100 becomes 80.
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
