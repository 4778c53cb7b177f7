/*
 * Animates a butterfly sprite. It cycles frames, bobs on a flap curve, and either eases toward a
 * seek target or accelerates along a fixed direction. AssignTarget marks an FX_ButterflyTarget
 * occupied, frees any earlier one, and after a random delay sets the seek target that Update
 * chases. Glow and body colors ease toward goal colors whose alpha _colorAlphaMult scales, and the
 * sparkles follow the body's visibility.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FX_MemoryButterfly : MonoBehaviour
{
	public SpriteRenderer _butterflySprite;
	public SpriteRenderer _glowSprite;
	public List<Sprite> _frames;

	public float _animSpeedFPS;

	private float _frameTime;
	private int _displayFrame;
	public float _seekSpeed;
	private float _seekDelay;

	public FX_ButterflyTarget _assignedTarget;
	public Transform _seekTarget;
	public Transform _idleTarget;
	public Transform _ballTarget;
	public List<Transform> _memoryTargets;
	public Color _colorGoal;
	public Color _butterflyBaseColorGoal;

	public ParticleSystem _sparkleParticles;


	public Transform _motionRoot;
	public AnimationCurve _flapMotionDistanceInfluence;
	public AnimationCurve _flapCurve;
	public float _swaySpeedY;
	public float _swayAmountY;

	private float _timerY;
	public float _colorAlphaMult;
	public bool _flyInDirection;
	public Vector2 _flyDirection;
	[System.NonSerialized]
	public Vector3 _debugSavePos;
	[System.NonSerialized]
	public Vector3 _flyVel;
	public float _accelRate;
	[System.NonSerialized]
	public Transform _debugSaveSeekTarget;

	public void RandomizeSeekSpeed(float min, float max)
	{
		_seekSpeed = Random.Range(min, max);
	}

	private void Start()
	{
		// Each butterfly starts on a random frame and sway phase, so several butterflies do not
		// animate in step; the coin flip below mirrors about half of them.
		var previousFrame = Random.Range(0, _frames.Count);
		_butterflySprite.sprite = _frames[ previousFrame ];
		_displayFrame = previousFrame;

		_timerY = Random.Range( 0f, 0.99f );

		if (Random.Range(0, 2) == 0)
		{
			_butterflySprite.transform.localScale = new Vector3(-1f, 1f, 1f);
		}

	}

	private void Update()
	{
		_frameTime = _frameTime + Time.deltaTime;
		_seekDelay = _seekDelay - Time.deltaTime;

		// The frame advances once enough time has passed, which at 12 FPS is about 0.083 s. The
		// timer resets to zero instead of subtracting, so leftover time is dropped.
		if (_frameTime >= 1f / _animSpeedFPS)
		{
			_displayFrame = (_displayFrame + 1) % _frames.Count;
			_frameTime = 0f;
			_butterflySprite.sprite = _frames[ _displayFrame ];
		}


		if (_seekTarget != null)
		{
			float separation = Vector2.Distance(transform.position, _seekTarget.position);

			_timerY = Mathf.Repeat(_timerY + Time.deltaTime * _swaySpeedY, 1f);

			Vector3 sway = new Vector3(0f, 0f, 0f);
			sway.y = _flapCurve.Evaluate(_timerY) * _swayAmountY;
			// The bob height is scaled by a curve of the distance to the target, so the flap
			// motion can change as the butterfly nears it.
			_motionRoot.localPosition = sway * _flapMotionDistanceInfluence.Evaluate(separation);

			// Using 1 - pow(_seekSpeed, dt) makes the easing independent of frame rate. With
			// _seekSpeed 0.2, the butterfly closes 80% of the remaining x and y gap each second; z
			// is left untouched.
			transform.position =
				new Vector3(
					Mathf.Lerp(
						transform.position.x,
						_seekTarget.position.x,
						1f - Mathf.Pow(_seekSpeed, Time.deltaTime)
					),
					Mathf.Lerp(
						transform.position.y,
						_seekTarget.position.y,
						1f - Mathf.Pow(_seekSpeed, Time.deltaTime)
					),
					transform.position.z
				);
		}
		else if (_flyInDirection == true)
		{
			_timerY = Mathf.Repeat(_timerY + Time.deltaTime * _swaySpeedY, 1f);

			Vector3 sway = new Vector3(0f, 0f, 0f);
			sway.y = _flapCurve.Evaluate(_timerY) * _swayAmountY;
			_motionRoot.localPosition = sway * 0.5f;

			_flyVel.x += (_flyDirection.x * Time.deltaTime) * _accelRate;
			_flyVel.y += (_flyDirection.y * Time.deltaTime) * _accelRate;
			transform.position = new Vector3(
				transform.position.x + _flyVel.x * Time.deltaTime,
				transform.position.y + _flyVel.y * Time.deltaTime
			);
		}

		Color gc = _colorGoal;
		gc.a *= _colorAlphaMult;
		Color bc = _butterflyBaseColorGoal;
		bc.a *= _colorAlphaMult;

		_glowSprite.color = Color.Lerp( _glowSprite.color, gc, 1f - Mathf.Pow( 0.2f, Time.deltaTime ) );
		_butterflySprite.color = Color.Lerp( _butterflySprite.color, bc, 1f - Mathf.Pow( 0.2f, Time.deltaTime ) );

		
		// Sparkles stop once the body is nearly invisible (alpha below 0.01) and start again when
		// it becomes visible.
		if (_butterflySprite.color.a < 0.01f)
		{
			if (_sparkleParticles.isPlaying)
			{
				_sparkleParticles.Stop();
				return;
			}
		}
		else if (!_sparkleParticles.isPlaying)
		{
			_sparkleParticles.Play();
		}

	}

	public IEnumerator DisableAfterDelay(float f)
	{
		yield return  new WaitForSeconds(f);
		gameObject.SetActive(false);
	}

	public IEnumerator SetColorAlphaMultAfterDelay(float delayTimeInSeconds, float colorAlphaMult)
	{
		yield return  new WaitForSeconds(delayTimeInSeconds);
		_colorAlphaMult = colorAlphaMult;
	}

	public IEnumerator AssignTarget(FX_ButterflyTarget target)
	{
		if (_assignedTarget != null)
		{
			_assignedTarget._isOccupied = false;
		}

		_assignedTarget = target;
		// Occupancy is set before the wait, so other butterflies see the target as taken during
		// the 0 to 0.5 s delay before this one starts moving.
		target._isOccupied = true;
		_seekDelay = Random.Range(0f, 0.5f);
		yield return  new WaitForSeconds(_seekDelay);
		_seekTarget = target.transform;
	}

	public void UnassignTarget()
	{
		// This only releases the claim; _seekTarget keeps its last value.
		if (_assignedTarget != null)
		{
			_assignedTarget._isOccupied = false;
			_assignedTarget = null;
		}
	}

	private void OnDrawGizmos()
	{
	}

}
