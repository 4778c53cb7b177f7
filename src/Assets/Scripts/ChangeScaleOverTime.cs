using UnityEngine;

/// <summary>
/// Changes the scale of an object over time
/// </summary>
public class ChangeScaleOverTime : MonoBehaviour
{
	
	/// <summary>
	/// The scale speed.
	/// </summary>
	public float _scaleSpeed = 0.5f;

	/// <summary>
	/// The min and max the object can be scaled.
	/// </summary>
	public Vector3 _minScale = Vector2.one;
	public Vector3 _maxScale = Vector2.one;
	
	/// <summary>
	/// Indicates if the scale should decrease instead of increase
	/// </summary>
	public bool _decreaseScaleInstead = false;


	/// <summary>
	/// Only x and y are compared against the limits, and the growth is applied to all three axes.
	/// The last step can pass a limit by up to deltaTime * speed.
	/// </summary>
	void Update ()
	{
		//Scales the object on x and y axis
		if (_decreaseScaleInstead)
		{
			if (this.transform.localScale.x > _minScale.x &&
			    this.transform.localScale.y > _minScale.y)
			    this.transform.localScale -= new Vector3(1f, 1f, 1f) * Time.deltaTime * _scaleSpeed;
		}
		else
		{
			if (this.transform.localScale.x < _maxScale.x && 
			    this.transform.localScale.y < _maxScale.y ) 
			    this.transform.localScale += new Vector3(1f, 1f, 1f) * Time.deltaTime * _scaleSpeed;
		}
	}
}
