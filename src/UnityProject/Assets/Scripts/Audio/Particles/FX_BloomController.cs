/*
 * Drives the camera's BloomOptimized effect toward intensity, threshold and size goals. Every
 * instance treats the FX_BloomController on the main camera as its master and writes goals into
 * it. Only an instance flagged isMasterUpdater eases the values and pushes them to the bloom
 * component each frame. FadeAndDisable raises the threshold goal and arms a switch that turns
 * bloom off later.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class FX_BloomController : MonoBehaviour
{
	float _intensity;
	float _threshold;
	float _size;

	public float _lerpSpeed = 0.1f;
	float _intensityGoal;
	float _thresholdGoal;
	float _sizeGoal;

	bool _offSwitch;
	public bool isMasterUpdater;
	FX_BloomController _master;

	BloomOptimized _postBloom;

	// Use this for initialization
	void Start()
	{
		_postBloom = GameUtil.mainCamera.GetComponentInChildren<BloomOptimized>( true );
		_master = GameUtil.mainCamera.GetComponentInChildren<FX_BloomController>( true );
	}

	// Update is called once per frame
	void Update()
	{
		if ( isMasterUpdater )
		{
			_intensity = Mathf.Lerp( _intensity, _intensityGoal, Time.deltaTime * _lerpSpeed );
			_threshold = Mathf.Lerp( _threshold, _thresholdGoal, Time.deltaTime * _lerpSpeed );
			_size = Mathf.Lerp( _size, _sizeGoal, Time.deltaTime * _lerpSpeed );

			_postBloom.intensity = _intensity;
			_postBloom.threshold = _threshold;
			_postBloom.blurSize = _size;

			// FadeAndDisable sets the threshold goal to 1.5, so the easing threshold crosses 1.0
			// on its way there; that is when bloom is switched off and the switch is cleared.
			if ( _offSwitch && _threshold > 1.0f )
			{
				_postBloom.enabled = false;
				_offSwitch = false;
			}
		}
	}

	public void SetIntensityGoal( float goal )
	{
		_master._intensityGoal = goal;
	}

	public void SetThresholdGoal( float goal )
	{
		_master._thresholdGoal = goal;
	}

	public void SetSizeGoal( float goal )
	{
		_master._sizeGoal = goal;
	}

	public void SetLerpSpeed( float goal )
	{
		_master._lerpSpeed = goal;
	}

	public void FadeAndDisable()
	{
		_master._thresholdGoal = 1.5f;
		_master._offSwitch = true;
	}

	public void SetBloomState( bool state )
	{
		_master._postBloom.enabled = state;
	}
}
