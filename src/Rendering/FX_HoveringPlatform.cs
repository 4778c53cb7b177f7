/*
 * Makes a platform dip 0.4 units while a trigger is entered and spring back on exit. Each physics
 * step adds the gap to the goal divided by _velDivisor to the velocity, damps it by _drag, and
 * moves the platform on y.
 */
using UnityEngine;

public class FX_HoveringPlatform : MonoBehaviour 
{
	public Transform _platform;

	Vector3 _initialPos;
	Vector3 _goalOffsetPos;
	float _delta;
	float _vel;

	public float _drag;
	public float _velDivisor;
	public float _stopThresholdVel;
	public float _stopThresholdPos;
	public float _impulseVel;

	void Start ()
	{
		_initialPos = _platform.transform.position;
	}
	
	void Update ()
	{
		
	}

	void FixedUpdate()
	{
		Vector3 goal = _initialPos + _goalOffsetPos;

		_vel += (goal.y - _platform.transform.position.y) / _velDivisor;
		_vel *= _drag;

		Vector3 p = _platform.transform.position;
		p.y += _vel;
		_platform.transform.position = p;

		// The platform snaps to the goal once velocity and distance fall under their thresholds.
		if (_vel <= _stopThresholdVel && Mathf.Abs(goal.y - _platform.transform.position.y) <= _stopThresholdPos)
		{
			_platform.transform.position = goal;
			_vel = 0f;
		}
	}

	void OnTriggerEnter2D(Collider2D collision)
	{
		_goalOffsetPos = Vector3.down * 0.4f;
	}

	void OnTriggerExit2D(Collider2D collision)
	{
		_goalOffsetPos = Vector3.zero;
	}
}
