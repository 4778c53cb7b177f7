/*
 * Drives one seagull through a state machine run in FixedUpdate. It sits Idle on a landing spot,
 * makes a few impulse flaps in Takeoff, bobs its sprite in Glide, and follows a curve to a free
 * spot in Land; gulls spawned through InitFlyIn use ForceLand instead. The nearer of the player
 * and the cat scares it off the ground or out of the air. Claiming a spot sets that spot's
 * _isOccupied so other gulls skip it. A gull that leaves instead of landing counts up
 * _destroyTimer, fades out and destroys itself. OnEnable and OnDisable keep the gull registered
 * with the landing points' list and the level-leaving event.
 */
using System.Collections.Generic;
using UnityEngine;

public class Critter_Seagull : MonoBehaviour 
{
	public Rigidbody2D _rb;
	public CircleCollider2D _col;
	public tk2dSpriteAnimator _anim;
	public Transform _gullSpriteTransform;
	public tk2dSprite _sprite;

	public string _flapAnim;
	public string _flyAnim;
	public string _standAnim;
    public string _landAnim;
	public float _flapForceXMin;
	public float _flapForceXMax;
	public float _flapForceYMin;
	public float _flapForceYMax;
	public float _flapCooldown;
	public float _speedHaltFactor;
	public float _landVector;
	public string[] _landOnLayers;
	public Critter_SeagullLandingPoints _landingPoints;
	public AnimationCurve _landingCurve;
	public float _landingTime;
	public float _scareDistance;
	public Vector2 _scareDistanceRange;
	public int _takeOffFlapCount;
	public Vector2 _glideTimeMinMax;
	public float _takeOffDragFactor;
	public Vector2 _randomGlideMinMax;
	public AnimationCurve _yGlideCurve;
	public float _glideOffsetBlendTime;
	public float _glideOffsetMult;
	public float _glideOffsetTimeMult;
	public float _landingAvoidRadius;
	public float _aerialAvoidRadius;
	public float _landingTimeDivisor;
	public Vector3 _landingAnimationAlignOffset;
	/// <summary>
	/// This offset is blended into the sprite's local position during the final descent and is zero
	/// otherwise; it is mirrored with the sprite's facing.
	/// </summary>
	Vector3 _landingAnimationAlignOffsetGoal;
	public Critter_SeagullLandingSpot _landingTarget;
	public bool _alwaysFlyAwayAfterTakeoff;

	enum SeagullState
	{
		Idle,
		Takeoff,
		Glide,
		Land,
		ForceLand,
		ForceLandStart
	}

	int state = 0;
	float _flapTimer;
	float _flyTimer;
	int _terrainLayerMask;
	bool _acquiredLandingZone;
	Vector2 _airLerpToLandPos;
	/// <summary>
	/// Landing progress runs from 0 to 1 and is fed to _landingCurve; reaching 1 means the gull has
	/// landed.
	/// </summary>
	float _landLerpTime;
	/// <summary>
	/// Seconds left in the descent; at 2 or less the gull flaps and applies the align offset.
	/// </summary>
	float _landingTimer;
	Vector3 _spriteStartOffset;

	Transform _playerPos;
	Transform _catPos;
	SeagullState _state;
	int _flapCount;
	float _glideOffsetTime;
	Vector3 _glideOffsetPos;
	Vector3 _glideLerpGoal;
	Color _color;
	float _alphaGoal;
	/// <summary>
	/// Stays 0 until a fly-away sets it to 1; FixedUpdate only counts it up once it is above 0.5.
	/// </summary>
	float _destroyTimer;
	Vector3 _initialSpriteLocalScale;

	void Start ()
	{
		_terrainLayerMask = LayerMask.GetMask(_landOnLayers);

		_playerPos = GameUtil.PlayerObject.transform;
		_catPos = GameUtil.CatObject.transform;
		_spriteStartOffset = _gullSpriteTransform.localPosition;
		_glideOffsetTime = Random.Range(0f, 1f);
		_color = Color.white;
		_color.a = 0f;
		_alphaGoal = 1f;
		// The sprite starts fully transparent, and its alpha eases toward an _alphaGoal of 1 at
		// the end of every FixedUpdate.
		_sprite.color = _color;
		_glideLerpGoal = _spriteStartOffset;
		_initialSpriteLocalScale = _gullSpriteTransform.localScale;
		RenderingLayerMaskUpdater.SetupFor(this.gameObject, true, false);
	}

	void OnEnable ()
	{
		if (_landingPoints == null)
		{
			_landingPoints = GameUtil.CritterSystems._seagullLandingPoints;
		}

		_anim.AnimationCompleted += AnimationCompletedDelegate;
		_state = SeagullState.Idle;
		// Each gull rolls its own scare distance and rerolls it after every takeoff, so gulls do
		// not all react at the same range.
		_scareDistance = Random.Range(_scareDistanceRange.x, _scareDistanceRange.y);

		LevelTransitioner.GetInstance().LeavingLevel += OnLevelLoad;
		// The spawner counts entries in this list to cap the number of live gulls.
		_landingPoints._spawnedSeagulls.Add(this);
	}

	void OnDisable ()
	{
		_anim.AnimationCompleted -= AnimationCompletedDelegate;
		
		LevelTransitioner.GetInstance().LeavingLevel -= OnLevelLoad;
		_landingPoints._spawnedSeagulls.Remove(this);
	}

	void OnLevelLoad()
	{
		Destroy(gameObject);
	}

	public void InitFlyIn(Critter_SeagullLandingSpot point)
	{
		// The sprite is mirrored when the spot is to the left, so the gull faces the way it flies.
		if (point.transform.position.x < this.transform.position.x)
		{
			_gullSpriteTransform.localScale = new Vector3(_initialSpriteLocalScale.x * -1f, _initialSpriteLocalScale.y, _initialSpriteLocalScale.z);
		}

		_landingTarget = point;
		_landingTarget._isOccupied = true;
		// The first FixedUpdate after this records the start position and begins a fixed 4 second
		// descent.
		_state = SeagullState.ForceLandStart;
		_scareDistance = Random.Range(_scareDistanceRange.x, _scareDistanceRange.y);
	}

	void FixedUpdate ()
	{
		// After a fly-away sets the timer to 1, the alpha goal drops to 0 at 3 (2 s later) and the
		// object is destroyed at 5 (4 s later).
		if (_destroyTimer > 0.5f)
		{
			_destroyTimer += Time.fixedDeltaTime;
	
			if (_destroyTimer > 5f)
			{
				Destroy(this.gameObject);
			}
			else if (_destroyTimer > 3f)
			{
				_alphaGoal = 0f;
			}
		}

		// Eases the sprite toward the glide bob or start offset each step. The align offset is
		// multiplied by the sign of the x scale, so it follows the mirrored sprite.
		_gullSpriteTransform.localPosition = Vector3.Lerp(_gullSpriteTransform.localPosition, _glideLerpGoal + (_landingAnimationAlignOffsetGoal * Mathf.Sign(_gullSpriteTransform.localScale.x)), _glideOffsetBlendTime * Time.fixedDeltaTime);

		float playerDistance = Vector2.Distance(_playerPos.position, this.transform.position);
		float catDistance = Vector2.Distance(_catPos.position, this.transform.position);
		float minDistance = Mathf.Min(playerDistance, catDistance);

		if (_state == SeagullState.Idle)
		{
			_rb.velocity = Vector2.zero;
			_glideLerpGoal = _spriteStartOffset;

			// A missing or disabled spot also launches the gull, and the spot is then freed for
			// others.
			if (minDistance <= _scareDistance || LandingTargetDestroyedOrDisabled())
			{
				_acquiredLandingZone = false;
				_anim.Play(_flapAnim);
				_state = SeagullState.Takeoff;
				_flapTimer = _flapCooldown;
				_flyTimer = Random.Range(_glideTimeMinMax.x, _glideTimeMinMax.y);
				_scareDistance = Random.Range(_scareDistanceRange.x, _scareDistanceRange.y);
				
				if (_landingTarget != null)
				{
					_landingTarget._isOccupied = false;
				}
			}
			else
			{
				this.transform.position = _landingTarget.transform.position;
			}
		}
		else if (_state == SeagullState.Takeoff)
		{
			// The gull flaps every _flapCooldown seconds with a random force whose x is signed by
			// the sprite's facing, and the clip plays at a random 12 to 40 FPS. After
			// _takeOffFlapCount flaps it switches to gliding.
			if (_flapTimer <= 0f)
			{
				_rb.AddForce(new Vector2(Random.Range(_flapForceXMin, _flapForceXMax) * Mathf.Sign(_gullSpriteTransform.localScale.x), Random.Range(_flapForceYMin, _flapForceYMax)));
				_flapTimer = _flapCooldown;
				_anim.ClipFps = Random.Range(12f, 40f);
				_flapCount++;

				if (_flapCount >= _takeOffFlapCount)
				{
					_flapCount = 0;
					_anim.Play(_flyAnim);
					_state = SeagullState.Glide;
				}
			}
			
			_flapTimer -= Time.fixedDeltaTime;
			_rb.velocity = _rb.velocity * _takeOffDragFactor;
		}
		else if (_state == SeagullState.Glide)
		{
			if (_flyTimer > 0f)
			{
				_gullSpriteTransform.localScale = new Vector3(
					_initialSpriteLocalScale.x,
					_initialSpriteLocalScale.y,
					_initialSpriteLocalScale.z
				);

				// Velocity decays toward zero while _flyTimer counts down. The y bob comes from
				// _yGlideCurve, sampled at a time that advances by _glideOffsetTimeMult per
				// second.
				_rb.velocity = Vector2.Lerp(_rb.velocity, Vector2.zero, Time.fixedDeltaTime * _speedHaltFactor);
				_flyTimer -= Time.fixedDeltaTime;

				_glideOffsetPos.y = _spriteStartOffset.y + _yGlideCurve.Evaluate(_glideOffsetTime) * _glideOffsetMult;
				_glideLerpGoal = _glideOffsetPos;
				_glideOffsetTime += Time.fixedDeltaTime * _glideOffsetTimeMult;
			}
			else
			{
				// There is a 25% chance to leave for good. The gull flies again with a _flyTimer
				// of 100 and a scare distance of -1, which no distance can reach, and the destroy
				// countdown starts.
				if (Random.Range(0f, 100f) < 25f || _alwaysFlyAwayAfterTakeoff)
				{
					// Fly away.
					_glideLerpGoal = _spriteStartOffset;
					_anim.Play(_flapAnim);
					_state = SeagullState.Takeoff;
					_acquiredLandingZone = false;
					_flapTimer = _flapCooldown;
					_flyTimer = 100f;
					_scareDistance = -1f;
					_destroyTimer = 1f;
				}
				else
				{
					_glideLerpGoal = _spriteStartOffset;
					_state = SeagullState.Land;
				}
			}

			// This is checked after the timer branch, so a nearby player or cat overrides a choice
			// made in the same step.
			if (minDistance < _aerialAvoidRadius)
			{
				_glideLerpGoal = _spriteStartOffset;
				_anim.Play(_flapAnim);
				_state = SeagullState.Takeoff;
				_acquiredLandingZone = false;
				_flapTimer = _flapCooldown;
				_flyTimer = Random.Range(_glideTimeMinMax.x, _glideTimeMinMax.y);
				_scareDistance = Random.Range(_scareDistanceRange.x, _scareDistanceRange.y);
			}
		}
		else if (_state == SeagullState.Land)
		{
			if (!_acquiredLandingZone)
			{
				// Searching for landing zone.
				if (_landingPoints.UnoccupiedPointCount() <= 0)
				{
					_flyTimer = UnityEngine.Random.Range(1f, 5f);
					_state = SeagullState.Glide;
				}
				else
				{
					_landingTarget = _landingPoints.GetRandomUnoccupiedPoint();
					float minLandingSpotDistance = Mathf.Min(Vector3.Distance(_playerPos.position, _landingTarget.transform.position), Vector3.Distance(_catPos.position, _landingTarget.transform.position));

					if (minLandingSpotDistance > _landingAvoidRadius)
					{
						_acquiredLandingZone = true;
						_airLerpToLandPos = this.transform.position;
						_landingTarget._isOccupied = true;
						// Descent time grows with distance. For example, 10 units with a divisor
						// of 5 gives 2 s; _landLerpTime then gains dt/2 per step and reaches 1
						// after 2 s.
						_landingTime = Vector2.Distance(_landingTarget.transform.position, this.transform.position) / _landingTimeDivisor;
						_landLerpTime = 0f;
						_landingTimer = _landingTime;
					}
					else
					{
						_flyTimer = UnityEngine.Random.Range(1f, 5f);
						_state = SeagullState.Glide;
					}
				}
			}
			else
			{
				if (!LandingTargetDestroyedOrDisabled())
				{
					// Looking sprite in direction of landing target.
					if (_landingTarget.transform.position.x < this.transform.position.x)
					{
						_gullSpriteTransform.localScale = new Vector3(
							_initialSpriteLocalScale.x * -1f, 
							_initialSpriteLocalScale.y, 
							_initialSpriteLocalScale.z
						);
					}
					else
					{
						_gullSpriteTransform.localScale = new Vector3(
							_initialSpriteLocalScale.x, 
							_initialSpriteLocalScale.y, 
							_initialSpriteLocalScale.z
						);
					}

					// Fall down to land spot.					
					_landLerpTime += Time.fixedDeltaTime * (1f / _landingTime);
					this.transform.position = Vector2.Lerp(
						_airLerpToLandPos, 
						_landingTarget.transform.position, 
						_landingCurve.Evaluate(_landLerpTime)
					);
					
					_landingTimer -= Time.fixedDeltaTime;
				}

				// Being scared or losing the spot aborts the landing, resets the align offset and
				// frees the spot.
				if (minDistance < _aerialAvoidRadius || LandingTargetDestroyedOrDisabled())
				{
					// Take off.
					_anim.Play(_flapAnim);
					_state = SeagullState.Takeoff;
					_acquiredLandingZone = false;
					_flapTimer = _flapCooldown;
					_flyTimer = Random.Range(_glideTimeMinMax.x, _glideTimeMinMax.y);
					_scareDistance = Random.Range(_scareDistanceRange.x, _scareDistanceRange.y);
					_landingAnimationAlignOffsetGoal = Vector3.zero;

					if (_landingTarget != null)
					{
						_landingTarget._isOccupied = false;
					}
				}
				else if (_landingTimer <= 2f)
				{
					// Flap wings for final descent to target.
					_anim.Play(_flapAnim);
					// With a descent of 2 s or less, this applies from the first step of the
					// landing.
					_landingAnimationAlignOffsetGoal = _landingAnimationAlignOffset;
				}
				
				// Landing snaps the sprite back to its start offset and plays _landAnim;
				// AnimationCompletedDelegate then switches to _standAnim.
				if (_landLerpTime >= 1f)
				{
					// Landed.
					_landLerpTime = 0f;
					_acquiredLandingZone = false;
					_anim.Play(_landAnim);
					_state = SeagullState.Idle;
					_landingAnimationAlignOffsetGoal = Vector3.zero;
					_gullSpriteTransform.localPosition = _spriteStartOffset;
				}
			}
		}
		else if (_state == SeagullState.ForceLandStart)
		{
			// This runs once: a fixed 4 s descent from wherever the gull was spawned, with the
			// flap and align offset in its last 2 s.
			_airLerpToLandPos = this.transform.position;

			if (!LandingTargetDestroyedOrDisabled())
			{
				_landingTarget._isOccupied = true;
			}

			_landingTime = 4f;
			_landLerpTime = 0f;
			_landingTimer = _landingTime;
			_anim.Play(_flyAnim);
			_state = SeagullState.ForceLand;
		}
		else if (_state == SeagullState.ForceLand)
		{
			// Fall down to land spot.	
			if (!LandingTargetDestroyedOrDisabled())
			{
				_landLerpTime += Time.fixedDeltaTime * (1f / _landingTime);
				this.transform.position = Vector2.Lerp(
					_airLerpToLandPos, 
					_landingTarget.transform.position, 
					_landingCurve.Evaluate(_landLerpTime)
				);
				
				_landingTimer -= Time.fixedDeltaTime;
			}

			// Landing is checked before the scare test, so a gull on its last step lands even if
			// the player is near.
			if (_landLerpTime >= 1f)
			{
				// Landed.
				_landLerpTime = 0f;
				_acquiredLandingZone = false;
				_anim.Play(_landAnim);
				_state = SeagullState.Idle;
				_landingAnimationAlignOffsetGoal = Vector3.zero;
				_gullSpriteTransform.localPosition = _spriteStartOffset;
			}
			else if (minDistance < _aerialAvoidRadius || LandingTargetDestroyedOrDisabled())
			{
				// Take off.
				_anim.Play(_flapAnim);
				_state = SeagullState.Takeoff;
				_acquiredLandingZone = false;
				_flapTimer = _flapCooldown;
				_flyTimer = Random.Range(_glideTimeMinMax.x, _glideTimeMinMax.y);
				_scareDistance = Random.Range(_scareDistanceRange.x, _scareDistanceRange.y);
				_landingAnimationAlignOffsetGoal = Vector3.zero;

				if (_landingTarget != null)
				{
					_landingTarget._isOccupied = false;
				}
			}
			else if (_landingTimer <= 2f)
			{
				// Flap wings for final descent to target.
				_anim.Play(_flapAnim);
				_landingAnimationAlignOffsetGoal = _landingAnimationAlignOffset;
			}
		}

		// Alpha moves 1.5 per second (0.05 × 30 × dt), so a fade from 0 to 1 takes about 0.67 s.
		_color.a = Mathf.MoveTowards(_color.a, _alphaGoal, 0.05f * Time.fixedDeltaTime * 30f);
		_sprite.color = _color;
	}

	private bool LandingTargetDestroyedOrDisabled()
	{
		return _landingTarget == null || !_landingTarget.isActiveAndEnabled;
	}

	private void AnimationCompletedDelegate(tk2dSpriteAnimator sprite, tk2dSpriteAnimationClip clip)
	{
		// Landed.
		if (clip.name == _landAnim)
		{
			_anim.Play(_standAnim);
		}
	}
}
