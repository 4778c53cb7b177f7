using UnityEngine;

/// <summary>
/// Controls a sequence of zoom + movement of the camera
/// </summary>
public class CameraZoomSequence : SequentiableBehaviour
{
	/// <summary>
	/// Indicates the duration of the sequence. Zoom and movement will start and end at the same time. For both will be used the same lerpValue.
	/// </summary>
	public float _time;
	
	/// <summary>
	/// The initial zoom of the camera.
	/// </summary>
	public float _initialZoom = 1f;
	
	/// <summary>
	/// The final zoom of the camera.
	/// </summary>
	public float _finalZoom = 1f;

	/// <summary>
	/// Indicates if using SmoothStep to smooth the camera sequence.
	/// </summary>
	public bool _useSmoothStep = true;
	
	/// <summary>
	/// Tk2D camera used for zooming in and out
	/// </summary>
	public tk2dCamera _camera;
	
	//Caches initial position
	private Vector2 _initialPosition;
	//Caches start time, to establish when to terminate the sequence
	private float _startTime;
	
	/// <summary>
	/// The start time is taken on every enable, so re-enabling restarts the zoom.
	/// </summary>
	void OnEnable()
	{
		StartSequence ();
		_startTime = Time.time;
	}

	// Update is called once per frame
	void Update ()
	{
		// _time must be greater than zero. For example, 1 second into a 2-second sequence gives
		// 0.5. Past 1 the zoom holds at final because Lerp clamps.
		float lerpValue = (Time.time - _startTime) / _time;
		
		//If using smooth step, just use SmoothStep to modify the lerp timer
		if (_useSmoothStep)
		{
			lerpValue = Mathf.SmoothStep(0f, 1f, lerpValue);
		}
		
		//Move camera by interpolating through the zoomFactors
		_camera.ZoomFactor = Mathf.Lerp(_initialZoom, _finalZoom, lerpValue);
		
		//Check to see if the camera finished the sequence
		if (lerpValue >= 1f)
		{
			EndSequence ();
		}
	}
}
