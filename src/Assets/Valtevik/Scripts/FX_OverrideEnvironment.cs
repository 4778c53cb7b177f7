/*
 * Temporarily takes over scene lighting. StartOverride pushes planet lighting schedules, a LUT
 * transition and a light-intensity override into shared scene objects, and Update then ramps a
 * curve-shaped blend value up over _transitionTime. StopOverride withdraws the light and LUT
 * overrides and runs the ramp backwards. StartOverride must run first; until then Update does
 * nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class FX_OverrideEnvironment : MonoBehaviour
{
	CameraLutLayerManager _camLutManager;
	ScheduleLutChange _scheduleLutChange;
	FX_PlanetaryVolumeLightSchedule _planetaryVLS;

	public bool _overridePlanets;
	public bool _overrideLut;
	public bool _overrideLightIntensity;
	public float _lightIntensity = 1;
	public bool _controlPostProcessLutIntensity;
	public AddPostProcessLut _postLut;
	public float _postLutIntensityTarget;

	#region overrides
	// planets
	public List<FX_PlanetaryVolumeLightSchedule.VolumeLightShedule> _overridePlanetLighting;
	// lut
	public LutTransitions _overrideLutTransistion;
	#endregion

	public float _transitionTime;
	public float _timeValue;
	public float _lerpValue;
	public AnimationCurve _transitionCurve;

	private bool _initialized;
	private bool _stopping;
	private float _timeMult = 1;


	void Update()
    {
        if (_initialized)
		{
			// _timeMult is +1 after StartOverride and -1 after StopOverride, and clamping keeps
			// the time in [0, _transitionTime]; with 2 seconds, one second in evaluates the curve
			// at 0.5.
			_timeValue = Mathf.Clamp(_timeValue + Time.deltaTime * _timeMult, 0, _transitionTime);
			_lerpValue = _transitionCurve.Evaluate(_timeValue / _transitionTime);

			if (_overridePlanets && _planetaryVLS != null)
			{
				_planetaryVLS._overrideLerpValue = _lerpValue;
			}
			if (_controlPostProcessLutIntensity)
			{
				// The post LUT stays enabled while any blend remains, and is switched off once the
				// ramp is fully back at zero.
				if (Mathf.Approximately(_timeValue, 0))
				{
					if (_postLut.enabled)
					{
						_postLut.enabled = false;
					}
				}
				else
				{
					if (!_postLut.enabled)
					{
						_postLut.enabled = true;
					}
				}
				_postLut._intensity = Mathf.Lerp(0, _postLutIntensityTarget, _lerpValue);
			}
		}
	}

	public void StartOverride()
	{
		// An empty curve becomes a constant 1, and a zero transition time becomes 0.001 so the
		// division in Update stays finite.
		if (_transitionCurve.keys.Length == 0)
		{
			_transitionCurve = AnimationCurve.Constant(0, 1, 1);
		}
		if (Mathf.Approximately(_transitionTime, 0))
		{
			_transitionTime = 0.001f;
		}

		_initialized = true;
		_timeValue = 0;
		
		_stopping = false;

		// Scene references are looked up lazily and cached for later calls.
		if (_scheduleLutChange == null)
		{
			_scheduleLutChange = FindObjectOfType<ScheduleLutChange>();
        }
		if (_planetaryVLS == null)
        {
			_planetaryVLS = FindObjectOfType<FX_PlanetaryVolumeLightSchedule>();
        }
		if (_camLutManager == null)
        {
			_camLutManager = GameUtil.mainCamera.GetComponent<CameraLutLayerManager>();
        }

		if (_overridePlanets && _planetaryVLS != null)
		{
			_planetaryVLS._overrideVolumeLightTimes = _overridePlanetLighting;
		}
		if (_overrideLightIntensity)
		{
			_camLutManager.StartOverrideLightIntensity(_lightIntensity);
		}
		if (_overrideLut)
		{
			_scheduleLutChange._overrideMoment.lutTransitions = _overrideLutTransistion;
		}
		_timeMult = 1;
	}
	
	public void StopOverride()
	{
		_stopping = true;

		if (_overridePlanets && _planetaryVLS != null)
		{
			_planetaryVLS._overrideVolumeLightTimes = _overridePlanetLighting;
		}
		if (_overrideLightIntensity)
		{
			_camLutManager.StopOverrideLightIntensity();
		}
		if (_overrideLut)
		{
			_scheduleLutChange._overrideMoment.lutTransitions = null;
		}

		_timeMult = -1;
	}

	private void OnDestroy()
	{
		if (_initialized)
		{
			StopOverride();

			// No further Update runs after destruction, so the blend and LUT intensity are snapped
			// to zero here rather than ramped down.
			if (_overridePlanets && _planetaryVLS != null)
			{
				_planetaryVLS._overrideLerpValue = 0f;
			}
			if (_controlPostProcessLutIntensity)
			{
				if (_postLut.enabled)
				{
					_postLut.enabled = false;
				}
				_postLut._intensity = 0;
			}
		}
	}
}
