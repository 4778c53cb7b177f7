using UnityEngine;

/// <summary>
/// Gets a point in collider provided in the holder and sets as the new target position. Useful for creating idle animation on objects, 
/// and have their pattern make it look weird and not human.
/// </summary>
public class ChangeTargetPositionRandomlyInsideColliderOnEnable : MonoBehaviour
{
	public Transform _target;
	
	/// <summary>
	/// Holders which contains the colliders to search for
	/// </summary>
	public Transform _ColliderHolder;

	/// <summary>
	/// The layer to cancel the new position if any object with collider is found in point
	/// </summary>
	public LayerType _cancelOnLayer = LayerType.UNDEFINED;
	
	/// <summary>
	/// The radius to check if there are objects in the surroundings.
	/// </summary>
	public float _cancelRadiusCheck;
	
	/// <summary>
	/// Time in seconds to calculate random points before giving up finding a valid one
	/// </summary>
	public float _timeToFindValidPosition = 5f;
	
	/// <summary>
	/// Has the position found? To verify while Update is running
	/// </summary>
	private bool _positionFound;
	
	
	/// <summary>
	/// Gives up after _timeToFindValidPosition seconds by disabling the object. Until then one
	/// random point is tried per frame.
	/// </summary>
	protected virtual void OnEnable()
	{
		//Terminates calculated process after time
		Invoke("DisableSelf", _timeToFindValidPosition);
	}
	
	/// <summary>
	/// The loop body runs at most once because it sets _positionFound. After a hit, later frames
	/// still draw points but no longer move the target.
	/// </summary>
	private void Update()
	{
		//Creates the spawnPoint within holders
		Vector3 spawnPoint = CollidersSpawner.FindRandomPointInColliders(_ColliderHolder, false);
		
		//Tries to locate an empty space for time defined in variable
		while (_positionFound == false && CanChangePosition(spawnPoint))
		{
			//New position is valid
			_positionFound = true;
			
			//Assign the position to the parent and finalizes execution
			_target.transform.position = spawnPoint;
		}
	}
	
	/// <summary>
	/// Returns if position can be changed
	/// </summary>
	/// <returns>Returns true if position is valid to change</returns>
	protected virtual bool CanChangePosition(Vector3 spawnPoint)
	{
		bool toReturn = true;
		
		//Searches for surroundings
		if (toReturn == true && _cancelOnLayer != LayerType.UNDEFINED)
		{
			// Mask with only the one cancel layer set. UNDEFINED skips the check entirely.
			int layerMask = 1 << (int)_cancelOnLayer;
			if (Physics2D.OverlapCircle (spawnPoint, _cancelRadiusCheck, layerMask) != null)
			{
				toReturn = false;
			}
		}
					
		//Returns value
		return toReturn;
	}
	
	/// <summary>
	/// Disables the self.
	/// </summary>
	void DisableSelf()
	{
		// Cleared here so the next enable searches again.
		_positionFound = false;
		this.gameObject.SetActive(false);
	}
}
