/*
 * Spawns raindrop splashes on the surfaces below a box. It samples random points in the box and
 * raycasts each one straight down onto the PassThrough and LevelBound layers. The hit points and
 * normals are cached, and the cache is rebuilt on enable and whenever the boat changes. Each frame
 * one splash particle is emitted at the next cached point, offset and rotated to match the
 * surface.
 */
using System.Collections.Generic;
using UnityEngine;

public class FX_RaindropSplashController : MonoBehaviour
{
	public BoxCollider2D _pointGenerationBox;

	public ParticleSystem _raindropSplashParticles;

	public float _timeBetweenDropSpawns;
	float _spawnTimer;
	public int _surfaceDropPositionCount;
	List<RaindropSplashLocation> _surfaceSplashPositionCache;
	int _currentCacheIndex;
	RaycastHit2D[] _raycastResults;

	ParticleSystem.MainModule main;
	public Vector2 _rainOffset;

	// Use this for initialization
	void OnEnable()
	{
		main = _raindropSplashParticles.main;
		//Move the particles outside of the cameras tree
		_raindropSplashParticles.transform.parent = null;



		//initialize cache
		computeSurfaceSplashPositions();
		GameUtil.BoatManager.BoatChanged += computeSurfaceSplashPositions;
	}

	void OnDisable()
	{
		GameUtil.BoatManager.BoatChanged -= computeSurfaceSplashPositions;
	}

	void computeSurfaceSplashPositions()
	{
		int mask = LayerMask.GetMask( "PassThrough", "LevelBound" );

		if ( _raycastResults == null )
		{
			_raycastResults = new RaycastHit2D[1];
		}

		_surfaceSplashPositionCache = new List<RaindropSplashLocation>( _surfaceDropPositionCount );
		for ( int i = 0; i < _surfaceDropPositionCount; i++ )
		{
			//Pick point in box
			Vector2 p = ( Vector2 )FindRandomPointInBoxCollider( _pointGenerationBox );

			// The ray stops at the box's bottom edge, and points that hit nothing are skipped, so
			// the cache can hold fewer than _surfaceDropPositionCount entries.
			if ( Physics2D.RaycastNonAlloc( p, Vector2.down, _raycastResults, Mathf.Max( p.y - _pointGenerationBox.bounds.min.y, 0f ), mask ) > 0 )
			{
				_surfaceSplashPositionCache.Add( new RaindropSplashLocation( _raycastResults[0].point, _raycastResults[0].normal ) );
			}
		}
	}

	// Update is called once per frame
	void Update()
	{
		if ( _surfaceSplashPositionCache.Count > 0 )
		{
			_currentCacheIndex = ( _currentCacheIndex + 1 ) % _surfaceSplashPositionCache.Count;

			// Offsets along the normal component by component, e.g. normal (0,1) with offset
			// (0,0.2) raises the splash by 0.2.
			_raindropSplashParticles.transform.position = _surfaceSplashPositionCache[_currentCacheIndex]._position + _surfaceSplashPositionCache[_currentCacheIndex]._normal * _rainOffset;


			// Turns the particle to match the normal, in radians: normal (0,1) gives 0 and (1,0)
			// gives -π/2.
			main.startRotationZ = ( -1f * Mathf.Atan2( _surfaceSplashPositionCache[_currentCacheIndex]._normal.x, _surfaceSplashPositionCache[_currentCacheIndex]._normal.y ) );


			_raindropSplashParticles.Emit( 1 );
		}
	}

	/// <summary>
	/// Picks a local point inside the box's size, shifts it by the collider offset and converts it
	/// to world space, so the box's rotation and scale are honoured.
	/// </summary>
	public static Vector3 FindRandomPointInBoxCollider( BoxCollider2D boxCollider )
	{
		Vector3 scale = Vector3.zero;

		scale = new Vector3(
			Mathf.Lerp( boxCollider.size.x * 0.5f, -boxCollider.size.x * 0.5f, Random.value ),
			Mathf.Lerp( boxCollider.size.y * 0.5f, -boxCollider.size.y * 0.5f, Random.value ),
			0.0f );

		scale += ( Vector3 )boxCollider.offset;

		scale = boxCollider.transform.TransformPoint( scale );

		return scale;


	}

	struct RaindropSplashLocation
	{
		public RaindropSplashLocation( Vector2 position, Vector2 normal )
		{
			_position = position;
			_normal = normal;
		}

		public Vector2 _position;
		public Vector2 _normal;
	}
}
