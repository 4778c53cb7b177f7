/*
 * Base target provider that returns its own GameObject and ignores the requester and distance;
 * subclasses override both getters to pick other targets.
 */
using UnityEngine;

public class ObjectTarget : MonoBehaviour
{
    public virtual GameObject GetTarget()
    {
        return base.gameObject;
    }
	
    public virtual GameObject GetClosestTarget(Transform requestSource, float maxDistance = 3.40282347E+38f)
    {
        if (base.gameObject != null)
        {
            return base.gameObject;
        }
        return null;
    }
}
