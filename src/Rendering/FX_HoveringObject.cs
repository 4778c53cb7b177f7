/*
 * Sways a list of target objects around their cached local positions with sine waves, and rotates
 * them by a third wave. OnEnable caches each target's transform and local position, and Update
 * offsets from those cached values, so the motion never drifts.
 */
using System.Collections.Generic;
using UnityEngine;

public class FX_HoveringObject : MonoBehaviour
{
	public List<GameObject> _targets;

	public float _swaySpeedX;
	public float _swaySpeedY;
	public float _swayAmountX;
	public float _swayAmountY;
	public float _rotationSwayAmount;

	public float _globalXMultiplier;
	public float _globalYMultiplier;
	public float _globalRMultiplier;
	
	public bool _randomlyInitializedOnAwake;

	private float _timerX;
	private float _timerY;
	private float _timerR;

	List<Vector3> _spriteInitialPositions;
	List<Transform> _spriteTransforms;

	public bool _setInitialPositionsOnFirstEnableOnly;
	bool _initialized;
	

	void Awake()
	{
		// Random start phases keep separate instances out of sync.
		if( _randomlyInitializedOnAwake ){
			_timerX = Random.value;
			_timerY = Random.value;
			_timerR = Random.value;
		}
	}

	void OnEnable()
	{
		if( _spriteTransforms == null ){
			_spriteTransforms = new List<Transform>(_targets.Count);
		}

		if( _spriteInitialPositions == null ){
			_spriteInitialPositions = new List<Vector3>(_targets.Count);
		}
			

		// When this is set, positions cached at the first enable are kept. Disabling mid-sway and
		// re-enabling then does not bake the current offset into the rest position.
		if( _setInitialPositionsOnFirstEnableOnly ){
			if( !_initialized ) { 
				_initialized = true;
				
				_spriteTransforms.Clear();
				_spriteInitialPositions.Clear();

				foreach(GameObject g in _targets)
				{
					_spriteTransforms.Add(g.transform);
					_spriteInitialPositions.Add(g.transform.localPosition);
				}
			}
		} else {

			_spriteTransforms.Clear();
			_spriteInitialPositions.Clear();

			foreach(GameObject g in _targets)
			{
				_spriteTransforms.Add(g.transform);
				_spriteInitialPositions.Add(g.transform.localPosition);
			}
		}

	}

	void Update()
	{
		_timerX = Mathf.Repeat(_timerX + Time.deltaTime * _swaySpeedX, 1f);
		_timerY = Mathf.Repeat(_timerY + Time.deltaTime * _swaySpeedY, 1f);
		_timerR = Mathf.Repeat(_timerX + Time.deltaTime * _swaySpeedX, 1f);

		for (int i = 0; i < _spriteTransforms.Count; i++)
		{
			Vector3 sway = new Vector3(0f, 0f, 0f);
			// Each timer wraps from 0 to 1 and maps to one full sine cycle, so a _swaySpeedY of
			// 0.5 gives a 2 s period. The initial position times the global multiplier, read as
			// degrees, shifts the phase per object, so objects sway out of step.
			sway.x = Mathf.Sin(_spriteInitialPositions[i].x * _globalXMultiplier * Mathf.Deg2Rad + _timerX * 360f * Mathf.Deg2Rad) * _swayAmountX;
			sway.y = Mathf.Sin(_spriteInitialPositions[i].y * _globalYMultiplier * Mathf.Deg2Rad + _timerY * 360f * Mathf.Deg2Rad) * _swayAmountY;

			_spriteTransforms[i].localPosition = _spriteInitialPositions[i] + sway;
			// The rotation phase uses the world x position after the sway has been applied.
			_spriteTransforms[i].localRotation = Quaternion.Euler(0f, 0f, Mathf.Sin(_spriteTransforms[i].position.x * _globalRMultiplier * Mathf.Deg2Rad + _timerR * 360f * Mathf.Deg2Rad) * _rotationSwayAmount);
			
		}
	}
}
