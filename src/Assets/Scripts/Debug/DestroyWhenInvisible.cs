/*
 * Hides or destroys a target once this renderer is off-screen and a minimum time since enabling
 * has passed. Becoming visible cancels the pending attempts, and becoming invisible schedules them
 * again.
 */
using UnityEngine;

public class DestroyWhenInvisible : MonoBehaviour {

	public GameObject _toDestroy;
	public float _miminumTimeBeforeDestroy;
	public bool _onlyDisable;

	private float _creationTime;

	void OnEnable()
	{
		_creationTime = Time.timeSinceLevelLoad;
		OnBecameInvisible();
	}

	void OnBecameVisible()
	{
		CancelInvoke();
	}

	void OnBecameInvisible()
	{
		// Waits only for the remaining minimum time, then retries every second; e.g. with a
		// minimum of 5 s and the object going invisible 2 s after enable, the first try comes
		// after 3 s.
		InvokeRepeating("TryDestroy", Mathf.Max(0.0f, _miminumTimeBeforeDestroy - (Time.timeSinceLevelLoad - _creationTime)), 1.0f);
	}

	void TryDestroy()
	{
		if (Time.timeSinceLevelLoad - _creationTime >= _miminumTimeBeforeDestroy)
		{
            if(_onlyDisable)
            {
                _toDestroy.SetActive(false);
            } else
            {
                Destroy(_toDestroy);
            }
		}
	}
}
