using UnityEngine;

/// <summary>
/// Change the position of an object when object is enabled
/// </summary>
public class ChangeWorldPositionOnEnable : MonoBehaviour
{
	
	/// <summary>
	/// Position that the object will assume, in world coordinates.
	/// </summary>
	public Vector3 _newWorldPosition;
	
	/// <summary>
	/// The object to move.
	/// </summary>
	public GameObject _objectToMove;
	
	// Use this for initialization
	void OnEnable ()
	{
		MoveObject();
	}
	
	private void MoveObject()
	{
		ObjectTarget objectTarget = _objectToMove.GetComponent<ObjectTarget>();
		// Resolves to the closest ObjectTarget when one is present. A null result leaves
		// everything unmoved.
		GameObject objectToMove = objectTarget != null ? 
			objectTarget.GetClosestTarget(this.transform, float.MaxValue) : 
			_objectToMove;
		
		//If closest target was not null, assigns the position and rotations considering the parent game object targetObject position and rotation
		if (objectToMove != null)
			objectToMove.transform.position = _newWorldPosition;
	}		
}
