/*
 * Offers a child object named OffsetTarget that FixedUpdate keeps at a fixed offset from this
 * object. The horizontal offset is mirrored toward the side the base target was on at Start. Both
 * getters return this child and ignore their arguments.
 */
using UnityEngine;

public class PermanentOffsetTarget : ObjectTarget
{
	public ObjectTarget _baseTarget;
	public float _horizontalOffset;
	public float _verticalOffset;
	private float _horizontalSign;
	private GameObject _target;
	
	private void Start()
	{
		// Mathf.Sign gives 1 for a base target to the right of or level with this object, and -1
		// for one to the left.
		this._horizontalSign = Mathf.Sign(this._baseTarget.GetTarget().transform.position.x - base.transform.position.x);
		this._target = new GameObject();
		this._target.name = "OffsetTarget";
		this._target.transform.parent = base.transform;
	}
	
	private void FixedUpdate()
	{
		this._target.transform.position = base.transform.position + new Vector3(this._horizontalOffset * this._horizontalSign, this._verticalOffset, 0f);
	}
	
	public override GameObject GetTarget()
	{
		return this._target;
	}
	
	public override GameObject GetClosestTarget(Transform requestSource, float maxDistance)
	{
		return this._target;
	}
}
