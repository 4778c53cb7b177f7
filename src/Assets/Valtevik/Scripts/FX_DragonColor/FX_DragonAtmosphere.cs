/*
 * Eases the main camera's post-process LUT intensity toward a goal each frame, and forwards the
 * start and stop of a light-intensity override to the camera's LUT layer manager.
 */
using UnityEngine;

public class FX_DragonAtmosphere : MonoBehaviour
{
	CameraLutLayerManager _lutManager;

	AddPostProcessLut _postLut;
	public float _postLutIntensityGoal;
	public float _postLutIntensity;

	void Awake()
	{
		_lutManager = GameUtil.mainCamera.GetComponent<CameraLutLayerManager>();
		_postLut = GameUtil.mainCamera.GetComponent<AddPostProcessLut>();
	}

	// Update is called once per frame
	void Update()
    {
		// Closes a fraction 5 * deltaTime of the remaining gap each frame.
		_postLutIntensity = Mathf.Lerp(_postLutIntensity, _postLutIntensityGoal, 5 * Time.deltaTime);
		_postLut._intensity = _postLutIntensity;
    }



	public void StartOverrideLightIntensity()
    {
		_lutManager.StartOverrideLightIntensity(1);
	}

	public void StopOverrideLightIntensity()
    {
		_lutManager.StopOverrideLightIntensity();
	}
}
