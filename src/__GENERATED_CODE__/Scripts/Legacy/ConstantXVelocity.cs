/*
 * Each physics step, holds the rigidbody at its starting horizontal velocity with zero vertical
 * velocity.
 */
using UnityEngine;

public class ConstantXVelocity : MonoBehaviour 
{
	public Rigidbody2D _rigidbody;
	private float _initialVelocity;

	void Start () 
	{
		_initialVelocity = _rigidbody.velocity.x;
	}
	
	void FixedUpdate ()
	{
		_rigidbody.velocity = new Vector2(_initialVelocity, 0 );
	}
}
