using UnityEngine;

/// <summary>
/// Drives the local position, rotation and scale of _target every frame by adding curve values to a
/// base value per group.
/// </summary>
public class AnimateLocalTransform : MonoBehaviour
{
	/// <summary>
	/// Just a simple class to make organization of what happens to each transform property
	/// </summary>
	[System.Serializable]
	public class AnimateGroup
	{
		public AnimationCurve curveX;
		public AnimationCurve curveY;
		public AnimationCurve curveZ;
		
		/// <summary>
		/// This offset is applied to the animation curve and should this be constrained in the range of the animation curve, usually 0-1
		/// </summary>
		[Tooltip("This offset is applied to the animation curve and should this be constrained in the range of the animation curve, usually 0-1")]
		public float timeOffset = 0f;
		
		/// <summary>
		/// (Seconds) Define for how long to play the animation to complete one cycle. If curves are constrained within the 0-1 range, this duration will represent seconds in Normal_Time mode.
		/// </summary>
		[Tooltip("If curves are constrained within the 0-1 range, this duration will represent seconds in Normal_Time mode.")]
		public float durationModifier = 1f;
		
		/// <summary>
		/// Additional multiplier to the amplitude of the animation. It is unities to make it easier to manage as a scalar number.
		/// </summary>
		public float amplitudeModifier = 1f;
		
		/// <summary>
		/// Value between 0 and 1 that will multiply by (1 + randomization * random value between -1 and 1). Will be applied on both modifiers
		/// </summary>
		[Tooltip("Value between 0 and 1 that will multiply by (1 + randomization * random value between -1 and 1). Will be applied on both modifiers")]
		public float modifierRandomization;
		
		/// <summary>
		/// Value between 0 and 1 that will multiply by (1 + randomization * random value between -1 and 1). Will be applied on time offset
		/// </summary>
		[Tooltip("Value between 0 and 1 that will multiply by (1 + randomization * random value between -1 and 1). Will be applied on time offset")]
		public float timeOffsetRandomization;
		
		/// <summary>
		/// Initial value of the property that is set on Start
		/// </summary>
		[HideInInspector]
		public Vector3 initialValues = new Vector3();
		
		/// <summary>
		/// The random factors are rolled on the first Evaluate and kept afterwards, so each group
		/// keeps one fixed variation.
		/// </summary>
		bool _initializedRandomValue = false;
		
		[SerializeField]
		private float _modifiersRandomModifier;
		[SerializeField]
		private float _timeOffsetRandomModifier;

		/// <summary>
		/// Call with the absolute time desired. Returns the evaluated value, to be applied to the transform property.
		/// </summary>
		public Vector3 Evaluate(float time)
		{
			if (_initializedRandomValue == false)
			{
				// For example, modifierRandomization 0.2 gives a factor from 0.8 to 1.2. The same
				// factor scales both duration and amplitude.
				_modifiersRandomModifier = 1f + modifierRandomization * Random.Range(-1f, 1f);
				_timeOffsetRandomModifier = 1f + timeOffsetRandomization * Random.Range(-1f, 1f);
				_initializedRandomValue = true;
			}
			
			float tOffset = timeOffset * _timeOffsetRandomModifier;
			// durationModifier must be non-zero; it divides the time.
			float dur = durationModifier * _modifiersRandomModifier;
			float ampMod = amplitudeModifier * _modifiersRandomModifier;
			
			// Curve time is offset + time / duration. For example, offset 0.25, time 3 and
			// duration 2 give 1.75, which PingPong wrap folds back to 0.25.
			return new Vector3
			{
				x = initialValues.x + curveX.Evaluate(tOffset + time / dur) * ampMod,
				y = initialValues.y + curveY.Evaluate(tOffset + time / dur) * ampMod, 
				z = initialValues.z + curveZ.Evaluate(tOffset + time / dur) * ampMod
			};
		}
	}

	public AnimateGroup _translation = new AnimateGroup();
	public AnimateGroup _rotation = new AnimateGroup();
	public AnimateGroup _scale = new AnimateGroup();

	public Transform _target;
	public TimeMode _timeMode = TimeMode.Normal;
	[Tooltip("A local timer is reset to zero each this GameObject is enabled.")]
	public bool _useTimeSinceLastEnable = false;
	private float _localTimer = 0f;
	public TranslationMode _translationMode = TranslationMode.ADDITIVE;

	public bool _useTranslation;
	public bool _useRotation;
	public bool _useScale;

	private void Reset()
	{
		// Defaults are flat curves, so a newly added component changes nothing. PingPong post-wrap
		// keeps curve time past 1 looping.
		_translation.curveX = AnimationCurve.Linear(0, 0, 1, 0);
		_translation.curveY = AnimationCurve.Linear(0, 0, 1, 0);
		_translation.curveZ = AnimationCurve.Linear(0, 0, 1, 0);
		_translation.curveX.postWrapMode = _translation.curveY.postWrapMode = _translation.curveZ.postWrapMode = WrapMode.PingPong;
		
		_rotation.curveX = AnimationCurve.Linear(0, 0, 1, 0);
		_rotation.curveY = AnimationCurve.Linear(0, 0, 1, 0);
		_rotation.curveZ = AnimationCurve.Linear(0, 0, 1, 0);
		_rotation.curveX.postWrapMode = _rotation.curveY.postWrapMode = _rotation.curveZ.postWrapMode = WrapMode.PingPong;
		// Rotation curves are in degrees, so a curve value of 1 means a full turn.
		_rotation.amplitudeModifier = 360f;
		
		// Flat at 1, so in ABSOLUTE mode, where the base is zero, the scale stays at 1.
		_scale.curveX = AnimationCurve.Linear(0, 1, 1, 1);
		_scale.curveY = AnimationCurve.Linear(0, 1, 1, 1);
		_scale.curveZ = AnimationCurve.Linear(0, 1, 1, 1);
		_scale.curveX.postWrapMode = _scale.curveY.postWrapMode = _scale.curveZ.postWrapMode = WrapMode.PingPong;

		//Use self as default target
		_target = transform;
	}
	
	private void Start()
	{
		// ADDITIVE captures all three current values whatever the _use flags are, and requires
		// _target to be set. ABSOLUTE zeroes only the groups in use.
		if (_translationMode == TranslationMode.ADDITIVE)
		{
			ResetInitialValues();
		}
		else if (_translationMode == TranslationMode.ABSOLUTE)
		{
			if (_useTranslation)
			{
				_translation.initialValues = Vector3.zero;
			}
			 
			if (_useRotation)
			{
				_rotation.initialValues = Vector3.zero;
			}
			
			if (_useScale)
			{
				_scale.initialValues = Vector3.zero;
			}
		}

		if (_target)
		{
			// Cached once. Changing _target later keeps the old body.
			_targetRb = _target.GetComponent<Rigidbody2D>();
		}
	}

	void ResetInitialValues()
	{
		_translation.initialValues = _target.localPosition;
		_rotation.initialValues = _target.localEulerAngles;
		_scale.initialValues = _target.localScale;
	}

	void OnEnable()
	{
		if (_useTimeSinceLastEnable)
		{
			// On the first enable this runs before Start, so the reset matters on re-enables.
			_localTimer = 0f;
		}
	}

	Rigidbody2D _targetRb;
	void Update()
	{
		if (_target == null)
			return;

		float time = 0f;
		if (_useTimeSinceLastEnable)
		{
			_localTimer += Time.deltaTime;
			time = _localTimer;
		}
		else
		{
			time = _timeMode == TimeMode.Normal ? Time.time : GameUtil.DayScheduleManager.ConvertGameTimeToNormalTime(Time.time);
		}

		if (_useTranslation)
		{
			// An interpolating body is moved through MovePosition so interpolation applies. The
			// offset is added to the parent's world position without the parent's rotation or
			// scale.
			if (_targetRb && _targetRb.interpolation != RigidbodyInterpolation2D.None)
			{
				_targetRb.MovePosition((_target.parent ? _target.parent.position : Vector3.zero) + (Vector3)_translation.Evaluate(time));
			}
			else
			{
				_target.localPosition = _translation.Evaluate(time);
			}
		}

		if (_useRotation)
		{
			_target.localEulerAngles = _rotation.Evaluate(time);
		}

		if (_useScale)
		{
			_target.localScale = _scale.Evaluate(time);
		}
	}

	public enum TranslationMode
	{
		/// <summary>
		/// In this mode the animated values are applied to the current value as an added offset
		/// </summary>
		ADDITIVE,
		/// <summary>
		/// In this mode the transform will be reset to zero on start and the without taking initial values in consideration
		/// </summary>
		ABSOLUTE
	}
}
