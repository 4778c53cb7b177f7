/*
 * Animates an oven from a cooking switch and its active transformation. Each frame a heat level
 * eases toward 1 while the switch is on and toward 0 while it is off. Heat scales the oven lights'
 * alpha and the orange and distortion amounts on the hot sprites. Above a small heat the code
 * shows steam while a transformation is in progress, and flames, a burning event and extra sway
 * once it has completed. The oven rocks around its start angle, with a jolt whenever the switch
 * changes.
 */
using UnityEngine;
using UnityEngine.Events;

public class FX_KitchenVFXController : MonoBehaviour
{
	public float _heatLevel;
	public float _heatGoal;
	public SpriteRenderer[] _orangeWhenHot;
	public SpriteRenderer[] _ovenLights;
	float[] _ovenLightsInitialAlpha;
	public ParticleSystem[] _ovenSteamEmitters;
	public ParticleSystem[] _ovenFlameEmitters;
	public CraftingResponse _cookingState;
	MaterialPropertyBlock _matBlock;
	public Transform _oven;
	public float _swaySpeed;
	public float _swayDegrees;
	public float _swayGoal;
	float _initialSinRandomization;
	float _initialAngle;

	public float _distortAmountWhenHot;
	public float _orangeAmountWhenHot;

	public UnityEvent OnFoodBurning;

	bool _cookingStateLastFrame;

	void Start()
	{
		_initialAngle = _oven.rotation.eulerAngles.z;
		// A random phase per oven, a whole number from 0 to 359 degrees, keeps several ovens from
		// swaying in step.
		_initialSinRandomization = Random.Range( 0, 360 );

		_matBlock = new MaterialPropertyBlock();

		_ovenLightsInitialAlpha = new float[_ovenLights.Length];
		for ( int i = 0; i < _ovenLights.Length; i++ )
		{
			_ovenLightsInitialAlpha[i] = _ovenLights[i].color.a;
		}
	}

	void Update()
	{
		UpdateVFXState();
	}

	void UpdateVFXState()
	{
		bool cookingState = _cookingState.isOn;

		if ( cookingState && !_cookingStateLastFrame )
		{
			_swayDegrees = 20;
		}
		else if ( !cookingState && _cookingStateLastFrame )
		{
			_swayDegrees = 20;
		}



		if ( cookingState )
		{
			_heatGoal = 1;
		}
		else
		{
			_heatGoal = 0;
		}

		// The fixed 0.1 factor closes a tenth of the gap per frame, so how fast heat changes
		// depends on the frame rate.
		_heatLevel = Mathf.Lerp( _heatLevel, _heatGoal, 0.1f );

		_swayDegrees = Mathf.Lerp( _swayDegrees, _swayGoal, 0.4f );
		// The goal is cleared after use. Only the burning branch below sets it back to 1.5, and
		// the next frame's lerp uses that value, so otherwise the sway decays to zero.
		_swayGoal = 0;
		// The two equal sine terms add to an amplitude of _swayDegrees/2, e.g. 20 after a switch
		// change gives ±10 degrees, shrinking as the sway decays.
		_oven.rotation = Quaternion.Euler(
			0,
			0,
			_initialAngle +
			Mathf.Sin( ( _swaySpeed * Time.time + Mathf.Deg2Rad * _initialSinRandomization ) ) * ( _swayDegrees / 4.0f ) +
			Mathf.Sin( ( _swaySpeed * Time.time + Mathf.Deg2Rad * _initialSinRandomization ) ) * ( _swayDegrees / 4.0f )
			);

		for ( int i = 0; i < _ovenLights.Length; i++ )
		{
			Color c = _ovenLights[i].color;

			_ovenLights[i].color = new Color( c.r, c.g, c.b, Mathf.Lerp( 0, _ovenLightsInitialAlpha[i], _heatLevel ) );
		}

		foreach ( SpriteRenderer orangeSprite in _orangeWhenHot )
		{
			// Reading the block first keeps any other per-renderer values already set on the
			// sprite.
			orangeSprite.GetPropertyBlock( _matBlock );
			_matBlock.SetFloat( "_BlendAmount", _heatLevel * _orangeAmountWhenHot );
			_matBlock.SetFloat( "_DistortAmount", _heatLevel * _distortAmountWhenHot );
			orangeSprite.SetPropertyBlock( _matBlock );
		}

		//turn the stove particle on/off
		if ( _heatLevel > 0.1f )
		{
			if ( _cookingState._activeTransformation != null &&
				 _cookingState._activeTransformation.currentStage > 0 &&
				 !_cookingState._activeTransformation.cancelled &&
				 !_cookingState._activeTransformation.completed )
			{
				SetOvenParticleSteam( true );
			}
			else
			{
				SetOvenParticleSteam( false );
			}

			if ( _cookingState._activeTransformation != null &&
				  _cookingState._activeTransformation.completed )
			{
				OnFoodBurning.Invoke();
				SetOvenParticleFlame( true );
				_swayGoal = 1.5f;
			}
			else
			{
				SetOvenParticleFlame( false );
			}
		}
		else
		{
			SetOvenParticleFlame( false );
			SetOvenParticleSteam( false );
		}

		_cookingStateLastFrame = cookingState;
	}

	/// <summary>
	/// Plays only stopped emitters and stops only playing ones, so calling this every frame does
	/// not restart the systems.
	/// </summary>
	public void SetOvenParticleSteam( bool state )
	{
		if ( state )
		{
			foreach ( ParticleSystem particleSys in _ovenSteamEmitters )
			{
				if ( !particleSys.isPlaying )
				{
					particleSys.Play();
				}
			}
		}
		else
		{
			foreach ( ParticleSystem particleSys in _ovenSteamEmitters )
			{
				if ( particleSys.isPlaying )
				{
					particleSys.Stop();
				}
			}
		}
	}

	public void SetOvenParticleFlame( bool state )
	{
		if ( state )
		{
			foreach ( ParticleSystem particleSys in _ovenFlameEmitters )
			{
				if ( !particleSys.isPlaying )
				{
					particleSys.Play();
				}
			}
		}
		else
		{
			foreach ( ParticleSystem particleSys in _ovenFlameEmitters )
			{
				if ( particleSys.isPlaying )
				{
					particleSys.Stop();
				}
			}
		}
	}
}
