using UnityEngine;

public class TagTarget : ObjectTarget
{
    public string _tag; // The tag to search for
    public bool _dontCacheResult;

    /// <summary>
    /// Unity's null check is true for destroyed objects, so a destroyed target is searched for
    /// again.
    /// </summary>
    private GameObject _target; // The cached object (set at runtime)

	public override GameObject GetTarget () // Return a target to follow
    {
        if(_target == null || _dontCacheResult)
        {
            // Returns only an active object with the tag, or null if there is none.
            _target = GameObject.FindGameObjectWithTag(_tag); // FIRST: Find the target, if it wasn't found yet
        }

        return _target; // THIRD: Return the target
	}

    /// <summary>
    /// requestSource and maxDistance are ignored. The result is the same as GetTarget.
    /// </summary>
    public override GameObject GetClosestTarget(Transform requestSource, float maxDistance)
    { // For now do the same thing as regular GetTarget
        if (_target == null || _dontCacheResult)
        {
            _target = GameObject.FindGameObjectWithTag(_tag); // FIRST: Find the target, if it wasn't found yet
        }

        return _target; // THIRD: Return the target
    }
}
