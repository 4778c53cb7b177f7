/*
 * Every physics step, places this transform _leadDistance along the rigidbody's movement
 * direction, so the negative default sits behind it. Each axis is multiplied by the sign of the
 * rigidbody transform's local scale on that axis, and local Z is kept.
 */
using UnityEngine;

public class SetLocalPositionBaseOnVelocity : MonoBehaviour
{
	public float _leadDistance = -0.85f;
	public Rigidbody2D _rigidBody;

	void FixedUpdate()
	{
		// At rest the direction would be zero, so the last position is kept.
		if (_rigidBody.velocity.sqrMagnitude > 0)
		{
			Vector2 localPos = _rigidBody.velocity.normalized * _leadDistance;
			transform.localPosition = new Vector3(localPos.x * Mathf.Sign(_rigidBody.transform.localScale.x), localPos.y * Mathf.Sign(_rigidBody.transform.localScale.y), transform.localPosition.z);
		}
	}
}
