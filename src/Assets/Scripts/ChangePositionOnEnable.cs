using UnityEngine;

/// <summary>
/// Change the position of an object when object is enabled
/// </summary>
public class ChangePositionOnEnable : MonoBehaviour
{
	
	/// <summary>
	/// Object at the final desired position.
	/// </summary>
	public Transform _targetPosition;

	/// <summary>
	/// The object to move.
	/// </summary>
	public GameObject _objectToMove;
	
	/// <summary>
	/// The position offset.
	/// </summary>
	public Vector2 _positionOffset;
	
	/// <summary>
	/// The object to rotate too? Required if the position of the objects is the same.
	/// </summary>
	public bool _alsoChangeRotation = false;
	// Use this for initialization
	void OnEnable ()
	{
		MoveObject();
	}

	/// <summary>
	/// Each endpoint resolves to the ObjectTarget closest to this transform when that component is
	/// present; otherwise the field itself is used.
	/// </summary>
	protected virtual void MoveObject()
	{
		ObjectTarget objectTarget = _objectToMove.GetComponent<ObjectTarget>();
		GameObject objectToMove = objectTarget != null ? objectTarget.GetClosestTarget(this.transform, float.MaxValue) : _objectToMove;
		
		//If closest target was not null, assigns the position and rotations considering the parent game object targetObject position and rotation
		ObjectTarget targetObjectTarget = _targetPosition.GetComponent<ObjectTarget>();
		Transform targetObject = targetObjectTarget != null ? 
			targetObjectTarget.GetClosestTarget(this.transform, float.MaxValue).transform : 
			_targetPosition;
		
		// The offset is in world units and has no z part.
		objectToMove.transform.position = targetObject.position + (Vector3)_positionOffset;
		// Rotation is copied only when requested; otherwise the moved object keeps its own
		// rotation.
		if (_alsoChangeRotation)
		{
			objectToMove.transform.rotation = targetObject.rotation;
		}
		
	}
}
