/*
 * Places this transform on a BezierCurve at a progress in [0, 1]. With _adjustDirection set, it
 * also rotates the transform so _baseDirection follows the curve's direction at that point. The
 * setter only acts when the value changes, and UpdateProgress clamps the stored value.
 */
using UnityEngine;

public class FollowSplineProgress : MonoBehaviour 
{

	[SerializeField]
	BezierCurve _spline;

	[SerializeField]
	bool _adjustDirection;

	[SerializeField, Range(0f, 1f)]
	float _progress;

    [SerializeField]
    Vector2 _baseDirection = Vector2.right;

    public float progress
	{
		set
		{
			if(_progress != value)
			{
				_progress = value;

				UpdateProgress();
			}
		}
		get
		{
			return _progress;
		}
	}

	public Vector2 GetSplineProgressPosition(float progress)
	{
		return _spline.GetPoint(Mathf.Clamp01(progress));
	}

	public Vector2 GetSplineProgressDirection(float progress)
	{
		return _spline.GetDirection(Mathf.Clamp01(progress));
	}

	void UpdateProgress()
	{
		_progress = Mathf.Clamp01(_progress);

		Vector3 position = _spline.GetPoint(_progress);

		transform.position = position;

		if (_adjustDirection)
		{
			Vector2 direction = _spline.GetDirection(_progress);
            Vector2 baseDirection = _baseDirection;
            // Scaling by lossyScale lets a mirrored object (x scale -1) treat left as its base
            // direction.
            baseDirection.Scale(transform.lossyScale);

            transform.rotation = Quaternion.FromToRotation(baseDirection, direction);
		}
	}
}
