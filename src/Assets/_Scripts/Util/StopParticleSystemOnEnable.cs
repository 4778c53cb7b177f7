/*
 * Stops the assigned particle system whenever this component is enabled.
 */
using UnityEngine;

public class StopParticleSystemOnEnable : MonoBehaviour
{
	public ParticleSystem	_particleSystem;

	private void OnEnable()
	{
		_particleSystem.Stop();
	}
}
