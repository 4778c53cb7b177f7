/*
 * Moves a follower along a looping chain of transforms, lerping between consecutive points at a
 * speed measured in segments per second and raising events on each arrival. OnEnable can rebuild
 * the path from the children of a given object or of a named sibling, and can reset the follower
 * to the first point.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class FX_FollowPathOverTime : MonoBehaviour
{
	public Transform _follower;
	public List<Transform> _path;
	public bool _restartOnEnable;
	public float _followSpeed = 1;

	public UnityEvent onPathPointReached;

	public UnityEvent onEndOfPath;

	public GameObject _makePathFrom;

	public bool _findPathFromSibling;
	public string _siblingName;

	float _pathProgress;
	int _currentNode;

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{
		Vector3 p0 = _path[_currentNode].position;
		Vector3 p1 = _path[( _currentNode + 1 ) % _path.Count].position;

		// Progress can overshoot 1 by one frame's step, so it is clamped to keep the follower on
		// the segment.
		_follower.transform.position = Vector3.Lerp( p0, p1, Mathf.Clamp01( _pathProgress ) );

		if ( _pathProgress >= 1.0f )
		{
			_pathProgress = 0;
			// With three points the follower runs 0→1, 1→2, 2→0; onEndOfPath fires on arriving at
			// point 2, and the modulo then wraps toward point 0.
			_currentNode = ( _currentNode + 1 ) % _path.Count;
			if ( _currentNode == _path.Count - 1 )
			{
				onEndOfPath.Invoke();
			}
			onPathPointReached.Invoke();
		}

		_pathProgress += Time.deltaTime * _followSpeed;
	}

	void OnEnable()
	{
		if ( _makePathFrom != null )
		{
			if ( _path == null )
			{
				_path = new List<Transform>( 32 );
			}
			_path.Clear();
			_path.AddRange( _makePathFrom.GetComponentsInChildren<Transform>( true ) );
			// GetComponentsInChildren includes the root's own transform, so it is removed to leave
			// only the children as path points.
			_path.Remove( _makePathFrom.transform );
		}

		if ( _findPathFromSibling )
		{
			if ( _path == null )
			{
				_path = new List<Transform>( 32 );
			}
			Transform siblingTransform = transform.parent.Find( _siblingName );
			_path.Clear();
			_path.AddRange( siblingTransform.GetComponentsInChildren<Transform>( true ) );
			_path.Remove( siblingTransform );
		}


		if ( _restartOnEnable )
		{
			_currentNode = 0;
			_pathProgress = 0;
			if ( _path != null && _path.Count > 0 )
			{
				_follower.transform.position = _path[0].position;
			}
		}
	}
}
