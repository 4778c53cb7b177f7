using UnityEngine;

/// <summary>
/// Moves an object back and forth
/// </summary>
public class BackAndForthMovement : MonoBehaviour
{
	/// <summary>
	/// Final destination of the object. Starting position is the initial position of the object.
	/// </summary>
	public Transform _destination;

	public Rigidbody2D _rigidbody;
	/// <summary>
	/// The speed.
	/// </summary>
	public float _speed = 0.5f;
	
	/// <summary>
	/// Indicates if using SmoothStep to smooth the back and forth movement.
	/// </summary>
	public bool _useSmoothStep = false;
		
	//Caches length of the movement to calculate how much to move at each Update
	private float _movementLength;
	//Caches the start position, to how much to move at each Update
	private Vector2 _initialPosition;
	//Timer to calculate how much to move at each Update
	private float _timer;

	/// <summary>
	/// The start point and the path length are fixed here. The destination is read again every
	/// frame.
	/// </summary>
	void Start()
	{
		_initialPosition = _rigidbody.position;
		_timer = 0f;
		_movementLength = ((Vector2)_destination.position - _initialPosition).magnitude;
	}

	/// <summary>
	/// For example, speed 0.5 and length 2 give one leg of 4 seconds. The destination must differ
	/// from the start, or the division is by zero.
	/// </summary>
	void Update()
	{
		//Calculates the lerp value using PingPong to generate a forth and back animation.
		//Using the movemenLength as parameter to make the speed constant (if this value is not used the movement will have variable 
		//speed depending on the distance from source and destination.
		float lerpValue = Mathf.PingPong(_timer * _speed, _movementLength)/_movementLength;
		
		//Advances the timer
		_timer += Time.deltaTime;
		
		//If using smooth step, just use SmoothStep to modify the lerp timer
		if (_useSmoothStep)
		{
			lerpValue = Mathf.SmoothStep(0f, 1f, lerpValue);
		}
		
		//Moves the object by interpolating the start and end positions using the lerp value
		_rigidbody.position = Vector3.Lerp(_initialPosition, (Vector2)_destination.position, lerpValue);
	}
}
