/*
 * On each enable, sets X and Y scale by interpolating between two scale vectors by where this
 * object's Y sits between the two bounds' Y, clamped to 0 to 1; Z scale is always set to 1.
 */
using UnityEngine;

public class SetScaleBasedOnYValue : MonoBehaviour
{
	public Vector3 _minYScaleValue = new Vector3(1, 1, 1);
	public GameObject _minYBound;
	public Vector3 _maxYScaleValue = new Vector3(1, 1, 1);
	[Space(10f)]
	public GameObject _maxYBound;

	float _relativePosition;

	/// <summary>
	/// Start runs after the first OnEnable, so this null check only guards later enables.
	/// </summary>
	void Start()
	{
		if (_minYBound == null || _maxYBound == null)
		{
			Debug.Log("Both bounds must be set for SetScaleBasedOnYValue to work", gameObject);
			this.enabled = false;
		}
	}

	void OnEnable()
	{
		// Example: bounds at Y 0 and 10 with the object at 2.5 give 0.25; an object below the
		// lower bound gets 0 and uses the min scale.
		_relativePosition = Mathf.Clamp01((gameObject.transform.position.y - _minYBound.transform.position.y) / (_maxYBound.transform.position.y - _minYBound.transform.position.y));
		gameObject.transform.localScale = new Vector3(
			Mathf.Lerp(_minYScaleValue.x, _maxYScaleValue.x, _relativePosition),
			Mathf.Lerp(_minYScaleValue.y, _maxYScaleValue.y, _relativePosition),
			1);
	}
}
