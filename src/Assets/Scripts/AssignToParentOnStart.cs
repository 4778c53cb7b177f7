/*
 * On Start, reparents this object under _target's closest target, at any distance.
 */
using UnityEngine;

public class AssignToParentOnStart : MonoBehaviour
{
	public ObjectTarget _target;
	
	void Start()
	{
		transform.parent = _target.GetClosestTarget(transform, float.MaxValue).transform;
	}
}
