/*
 * Plays the particle system on enable, optionally after toggling its GameObject off and on, and
 * stops it on disable.
 */
using UnityEngine;

public class ToggleParticleSystemOnEnable : MonoBehaviour
{
	public ParticleSystem _particleSystem;
	public bool _resetParticleSystemOnStart = true;

	private void OnEnable()
	{
		if (_resetParticleSystemOnStart)
		{
			_particleSystem.gameObject.SetActive(false);
			_particleSystem.gameObject.SetActive(true);
		}
		_particleSystem.Play();
	}

	private void OnDisable()
	{
		_particleSystem.Stop();
	}
}
