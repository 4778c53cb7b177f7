using UnityEngine;

/// <summary>
/// Back and forth rotation.
/// </summary>
public class BackAndForthRotation : MonoBehaviour
{
	/// <summary>
	/// The speed.
	/// </summary>
	public float _rotationSpeed = 0.5f;

	/// <summary>
	/// The random speed. Final speed will be rotationSpeed + Random.value * randomRotationSpeed
	/// </summary>
	public float _randomRotationSpeed = 0.1f;

	/// <summary>
	/// The rotation angle added to each side.
	/// </summary>
	public float _rotationAngle = 10f;

	/// <summary>
	/// The delta rotation angle. Final delta will be final = rotationAngle + Random.value * randomRotationAngle.
	/// </summary>
	public float _randomRotationAngle = 1f;

	/// <summary>
	/// Indicates if the rotation animation is smoothstepped.
	/// </summary>
	public bool _useSmoothstep = true;

	/// <summary>
	/// Indicates if the rotation starts at mid value.
	/// </summary>
	public bool _startAtRandomRotation = true;

	/// <summary>
	/// The rotation axis.
	/// </summary>
	public Vector3 _rotationAxis = Vector3.forward;

	/// <summary>
	/// Both limits are captured in OnEnable from the rotation the object has at that moment, so the
	/// swing is centred on that rotation.
	/// </summary>
	private Quaternion _maxRotation;
	private Quaternion _minRotation;
	private float _lerpValue;

	private float _usedSpeed;

	void OnEnable()
	{
		// Driven through ManagedUpdate by the update manager rather than Update, so it must stay
		// registered only while enabled.
		GameUtil.UpdateManager.RegisterBackAndForthRotation(this);
		
		//Sets a random rotation angle for this game object
		float randomRotationAngle = _rotationAngle + Random.value * _randomRotationAngle; 
		// For example, 0.5 + 0.1 * Random.value gives 0.5 to 0.6 lerp units per second. A full
		// min-to-max pass takes 1 / speed seconds.
		_usedSpeed = _rotationSpeed + Random.value * _randomRotationSpeed;
		
		//Rotates pre-set rotation value to "clockwise" edge
		this.transform.Rotate(_rotationAxis, randomRotationAngle);
		// Order matters: rotate +angle and store max, then rotate -2 * angle from there to reach
		// min.
		_maxRotation = this.transform.rotation;
		
		//Rotates pre-set rotation value to "counterclockwise" edge
		this.transform.Rotate(_rotationAxis, -2 * randomRotationAngle);
		_minRotation = this.transform.rotation;

		//Initial Lerp value is randon b/w 0 and 1, start from fixed 0.5
		_lerpValue = _startAtRandomRotation ? Random.value : 0.5f;
	}
	
	void OnDisable()
	{
		GameUtil.UpdateManager.UnregisterBackAndForthRotation(this);
	}

	/// <summary>
	/// _lerpValue grows without bound. PingPong folds it back into 0..1, so 1.3 gives 0.7.
	/// </summary>
	public void ManagedUpdate()
	{
		//Calculates the lerp value using Ping Pong, which generates a ping pong traveling between value 0 and 1
		float lerpValueThis = Mathf.PingPong(_lerpValue, 1f);
		
		//If using Smoothstep, converts the linear lerp value to an interpolation between 0 and 1
		if (_useSmoothstep)
		{
			// SmoothStep eases speed to zero at both ends of the swing.
			lerpValueThis = Mathf.SmoothStep(0f, 1f, lerpValueThis);
		}

		//Set the adequate rotation with an spherical lerp to the initial and final rotation
		this.transform.rotation = Quaternion.Slerp(_minRotation, _maxRotation, lerpValueThis);
		
		//Advances the Lerp value depending on speed and how this has taken to update last
		_lerpValue += Time.deltaTime * _usedSpeed;
	}
}
