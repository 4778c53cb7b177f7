using UnityEngine;

/// <summary>
/// Back and forth scale.
/// </summary>
public class BackAndForthScale : MonoBehaviour
{
	/// <summary>
	/// The speed.
	/// </summary>
	public float _scaleSpeed = 0.5f;

	/// <summary>
	/// The random speed. Final speed will be scaleSpeed + Random.value * randomScaleSpeed
	/// </summary>
	public float _randomScaleSpeed = 0.1f;

	/// <summary>
	/// Indicates if the scale animation is smoothstepped.
	/// </summary>
	public bool _useSmoothstep = true;

	/// <summary>
	/// Indicates if the scale starts at mid value.
	/// </summary>
	public bool _startAtRandomScale = true;
	
	/// <summary>
	/// The max scale value.
	/// </summary>
	public Vector3 _maxScale = Vector3.one;

	/// <summary>
	/// The min scale value.
	/// </summary>
	public Vector3 _minScale = Vector3.one;

	/// <summary>
	/// Grows without bound; PingPong in Update folds it into 0..1.
	/// </summary>
	private float _lerpValue;

	private float _usedSpeed;

	void OnEnable()
	{
		// Rolled once per enable. For example, 0.5 + 0.1 * Random.value gives 0.5 to 0.6, so one
		// min-to-max pass takes about 1.7 to 2 seconds.
		_usedSpeed = _scaleSpeed + Random.value * _randomScaleSpeed;
		_lerpValue = _startAtRandomScale ? Random.value : 0.5f;
	}

	/// <summary>
	/// With both limits left at Vector3.one the scale stays at 1.
	/// </summary>
	void Update()
	{
		//Calculates the lerp value using Ping Pong, which generates a ping pong traveling between value 0 and 1
		float lerpValueThis = Mathf.PingPong(_lerpValue, 1f);
		
		//If using Smoothstep, converts the linear lerp value to an interpolation between 0 and 1
		if (_useSmoothstep)
		{
			lerpValueThis = Mathf.SmoothStep(0f, 1f, lerpValueThis);
		}
		
		//Set the lerped value for the scale.
		this.transform.localScale = Vector3.Lerp(_minScale, _maxScale, lerpValueThis);
		
		//Advances the Lerp value depending on speed and how this has taken to update last
		_lerpValue += Time.deltaTime * _usedSpeed;
	}
}
