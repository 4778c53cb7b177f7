/*
 * Runs a thunderstorm: it flashes a post-process LUT, strikes animated background lightning
 * sprites at random intervals and rocks the boat. The LUT and the rain controller are looked up
 * lazily by object name. InitializeStormState starts heavier rain and resets the flash state.
 * Update fades the LUT intensity toward its goal, fires strikes on a timer and eases the boat back
 * to level. EndStorm stops the rain, fades the LUT back and disables the component after a delay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FX_LightningStorm : MonoBehaviour
{
	public string _nameOfPostProcessObject;

	AddPostProcessLut _postProcessLut;
	public SpriteRenderer[] _backgroundLightning;
	public Sprite[] _lightningAnimSprites;

	float _postLutIntensity;
	public float _standardPostLutSpeed = 2;
	public float _lightningFlashFadeSpeed = 6;
	float _postLutGoal = 1;
	float _initialPostLutIntensity;

	float _backgroundLightningStrikeTimer;
	
	public float _maxTimeBetweenBgStrikes;


	public Gradient _lightningColorCycle;
	MaterialPropertyBlock _mpb;
	public float _colorCycleSpeed;

	public ChangeCameraAngle _boatSwayScript;

	public float _rockRecoverSpeed;
	float _rock;
	public Vector2 _rockRange;

	public Transform _lightningContainer;
	public float _lightningContainerYOffset;
	public float _lightningContainerYMin;

	Vector3[] _initialLightningScales;
	tk2dCamera _tk2dcam;
	public AnimationCurve _lightningZoomScaleMult;

	FX_RainController _rainController;

	/// <summary>
	/// Cached after the first successful lookup; while the named object or its FX_RainController is
	/// missing, each access logs a message and returns null.
	/// </summary>
	FX_RainController _RainController
	{
		get
		{
			if ( _rainController == null )
			{
				GameObject renderTexture = GameObject.Find( _nameOfPostProcessObject );

				if ( renderTexture )
				{
					FX_RainController raincontroller = renderTexture.GetComponentInChildren<FX_RainController>();
					if ( raincontroller )
					{
						_rainController = raincontroller;
					}
					else
					{
						Debug.Log( "Required FX_RainController on " + renderTexture.name + " not found" );
					}
				}
				else
				{
					Debug.Log( "Requested FX_RainController container " + _nameOfPostProcessObject + " was not found in the hierarchy!" );
				}
			}
			return _rainController;

		}
	}

	private AddPostProcessLut _PostProcessLut
	{
		get
		{
			if ( _postProcessLut == null )
			{
				GameObject renderTexture = GameObject.Find( _nameOfPostProcessObject );

				if ( renderTexture )
				{
					AddPostProcessLut postprocess = renderTexture.GetComponent<AddPostProcessLut>();
					if ( postprocess )
					{
						_postProcessLut = postprocess;
						// The LUT intensity seen at the first lookup is kept so that EndStorm can
						// fade back to it.
						_initialPostLutIntensity = _postProcessLut._intensity;
					}
					else
					{
						Debug.Log( "Required AddPostProcessLut on " + renderTexture.name + " not found" );
					}
				}
				else
				{
					Debug.Log( "Requested AddPostProcessLut container " + _nameOfPostProcessObject + " was not found in the hierarchy!" );
				}
			}
			return _postProcessLut;

		}

	}

	// Use this for initialization
	void Start()
	{
		_mpb = new MaterialPropertyBlock();

		_initialLightningScales = new Vector3[_backgroundLightning.Length];

		for ( int i = 0; i < _backgroundLightning.Length; i++ )
		{
			_initialLightningScales[i] = _backgroundLightning[i].transform.localScale;

			RenderingLayerMaskUpdater.SetupFor( _backgroundLightning[i].gameObject, false, false );
		}

		_tk2dcam = GameUtil.mainCamera.GetComponent<tk2dCamera>();
	}

	public void InitializeStormState()
	{
		_RainController.StartExtraStormRain();

		// EndStorm starts the delayed disable by name, so stopping it by the same name cancels a
		// pending shutdown when a new storm begins.
		base.StopCoroutine( "DisableAfterDelay" );
		_postLutGoal = 1;
		_postLutSpeed = _standardPostLutSpeed;
		_postLutIntensity = _PostProcessLut._intensity;
		// With int arguments Random.Range excludes the upper bound, so the first strike comes
		// after 3 seconds.
		_backgroundLightningStrikeTimer = ( Random.Range( 3, 4 ) );

		
	}

	public void SetMaxTimeBetweenStrikes( float time )
	{
		_maxTimeBetweenBgStrikes = time;
	}

	// Update is called once per frame
	void Update()
	{
		// The intensity is written before it is stepped, so the LUT shows the previous frame's
		// value.
		_PostProcessLut._intensity = _postLutIntensity;

		_postLutIntensity = Mathf.MoveTowards( _postLutIntensity, _postLutGoal, _postLutSpeed * Time.deltaTime );

		// MoveTowards lands exactly on the goal, so this equality holds once a fast flash fade
		// ends, and the speed then drops back to standard.
		if ( _postLutIntensity == _postLutGoal )
		{
			_postLutSpeed = _standardPostLutSpeed;
		}

		_backgroundLightningStrikeTimer -= Time.deltaTime;
		if ( _backgroundLightningStrikeTimer <= 0 )
		{
			// The int overload excludes the array length, so any background sprite index it
			// returns is valid.
			StartCoroutine( BackgroundLightningStrike( Random.Range( 0, _backgroundLightning.Length ) ) );



			_backgroundLightningStrikeTimer = ( Random.Range( 0.1f, _maxTimeBetweenBgStrikes ) );
		}

		//rock the boat back to center
		_rock = Mathf.Lerp( _rock, 0, _rockRecoverSpeed * Time.deltaTime );
		_boatSwayScript._angleChange = _rock;
	}

	float _postLutSpeed;
	public void EndStorm()
	{
		//shut off particle rain
		_rainController.StopExtraStormRain();

		_postLutSpeed = _standardPostLutSpeed;
		_postLutGoal = _initialPostLutIntensity;
		_backgroundLightningStrikeTimer = 10;
		base.StartCoroutine( "DisableAfterDelay", 4.0f );
	}

	public void LightningFlash()
	{
		_postLutSpeed = _lightningFlashFadeSpeed;
		// The flash drops intensity to 0, and Update climbs it back at the flash speed; with goal
		// 1 and speed 6 it recovers in about 0.17 s.
		_postLutIntensity = 0;

		//hit the boat
		RockBoat( Random.Range( _rockRange.x, _rockRange.y ) );
	}

	public void LightningFlash( float power )
	{
		_postLutSpeed = _lightningFlashFadeSpeed;
		_postLutIntensity = power;
	}

	public void RockBoat( float power )
	{
		_rock = power;
	}

	IEnumerator BackgroundLightningStrike( int id )
	{
		SpriteRenderer sr = _backgroundLightning[id];

		LightningFlash( Random.Range( 0, 0.8f ) );
		sr.enabled = true;

		Color endsColor = sr.color;
		endsColor.a = 0;
		sr.color = endsColor;

		Vector3 position = GameUtil.mainCamera.ViewportToWorldPoint( new Vector3( Random.Range( 0f, 1f ), 1, GameUtil.mainCamera.nearClipPlane ) );
		position.z = 0.0f;
		// Places the strike at a random x on the top edge of the view, shifted by the offset but
		// never below the minimum y.
		position.y = Mathf.Max( position.y + _lightningContainerYOffset, _lightningContainerYMin );
		sr.transform.position = position;

		// Scale follows the camera zoom through the curve, relative to the scale stored in Start.
		sr.transform.localScale = _initialLightningScales[id] * _lightningZoomScaleMult.Evaluate( _tk2dcam.ZoomFactor );

		float flashtime = Random.Range( 0.3f, 2.0f );

		float flashTimer = 0;

		float normColor = Random.Range( 0, 1 );
		float colorCycleSpeed = Random.Range( 0f, 0.8f );

		// Picks shader swipe mode 0 or 1; mode 1 also doubles the flash duration.
		int sm = Random.Range( 0, 2 );
		sr.GetPropertyBlock( _mpb );
		_mpb.SetInt( "_SwipeMode", sm );
		sr.SetPropertyBlock( _mpb );
		if ( sm == 1 )
		{
			flashtime *= 2;
		}

		while ( flashTimer < flashtime )
		{
			normColor = Mathf.Repeat( _colorCycleSpeed * Time.deltaTime * colorCycleSpeed, 1 );
			endsColor = _lightningColorCycle.Evaluate( normColor );
			endsColor.a = Mathf.Lerp( 1, 0, flashTimer / flashtime );
			sr.color = endsColor;

			sr.GetPropertyBlock( _mpb );
			// The swipe position starts at 1 and falls by 3 over the flash, e.g. halfway gives
			// -0.5 and the end gives -2.
			_mpb.SetFloat( "_SwipePos", Mathf.Clamp( 1 - ( flashTimer / flashtime ) * 3, -3, 3 ) );
			sr.SetPropertyBlock( _mpb );

			// Picks the animation frame by progress, e.g. 5 sprites at 60% gives round(2.4) =
			// frame 2.
			sr.sprite = _lightningAnimSprites[Mathf.RoundToInt( ( flashTimer / flashtime ) * ( _lightningAnimSprites.Length - 1 ) )];

			flashTimer += Time.deltaTime;
			yield return null;
		}
		sr.enabled = false;
	}

	IEnumerator DisableAfterDelay( float seconds )
	{
		yield return new WaitForSeconds( seconds );
		enabled = false;
		yield break;
	}
}
