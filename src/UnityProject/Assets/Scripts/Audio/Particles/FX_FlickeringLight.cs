/*
 * Flickers a sprite's alpha in alternating on and off phases of random length. During an on phase
 * the alpha eases toward a random goal that is redrawn on its own timer. An off phase fades toward
 * zero, and each new on phase may start a spark burst with the given probability.
 */
using UnityEngine;

public class FX_FlickeringLight : MonoBehaviour
{
	public tk2dSprite _flickerTarget;
	public ParticleSystem _flickerParticles;

	bool _flickering = true;

	public Vector2 _flickerGoalSpread;
	public Vector2 _flickerGoalTimeSpread;
	public Vector2 _flickerOnTimeSpread;
	public Vector2 _flickerOffTimeSpread;
	public float _seekGoalRate;
	public float _particleSparkProbability;
	float _flickerTimer;
	float _pauseTimer;
	float _flickerGoalChangeTimer;
	float _flickerGoal;

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{
		Color c = _flickerTarget.color;

		c.a = Mathf.Lerp( c.a, _flickerGoal, Time.deltaTime * _seekGoalRate );

		_flickerTarget.color = c;

		_flickerGoalChangeTimer -= Time.deltaTime;
		_flickerTimer -= Time.deltaTime;
		// Goals are redrawn only while flickering, so the zero goal set for an off phase holds
		// until the next on phase starts.
		if ( _flickerGoalChangeTimer <= 0 && _flickering )
		{
			_flickerGoalChangeTimer = Random.Range( _flickerGoalTimeSpread.x, _flickerGoalTimeSpread.y );
			_flickerGoal = Random.Range( _flickerGoalSpread.x, _flickerGoalSpread.y );
		}

		if ( _flickerTimer <= 0 )
		{
			if ( _flickering )
			{
				_flickering = false;
				_flickerGoal = 0;
				_flickerTimer = Random.Range( _flickerOffTimeSpread.x, _flickerOffTimeSpread.y );
			}
			else
			{
				_flickering = true;
				_flickerTimer = Random.Range( _flickerOnTimeSpread.x, _flickerOnTimeSpread.y );

				if ( Random.value <= _particleSparkProbability )
				{
					_flickerParticles.Play();
				}
			}
		}
	}
}
