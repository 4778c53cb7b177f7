/*
 * Keeps this object on _followObject's closest target and eases it out to _targetOffset over
 * _offsetTime seconds, starting again from no offset on every enable.
 */
using UnityEngine;

public class OffsetObjectPosition : MonoBehaviour
{
	public ObjectTarget _followObject;
	public Vector2 _targetOffset;
	public bool _useSmoothStep;
	public float _offsetTime = 5f;
	private float _offsetRatio;
	
	private void Update()
	{
		Vector2 targetPosition = _followObject.GetClosestTarget(base.transform).transform.position;
		// Assigning the Vector2 sum to the position sets z to 0.
		base.transform.position = (targetPosition + this._targetOffset * ((!this._useSmoothStep) ? this._offsetRatio : Mathf.SmoothStep(0f, 1f, this._offsetRatio)));
		if (this._offsetRatio < 1f)
		{
			// With _offsetTime 5 the ratio grows by 0.2 per second and stops growing once it is at
			// least 1.
			this._offsetRatio += Time.deltaTime / this._offsetTime;
		}
	}
	
	private void OnEnable()
	{
		base.transform.position = _followObject.GetClosestTarget(base.transform).transform.position;
		this._offsetRatio = 0f;
	}
}
