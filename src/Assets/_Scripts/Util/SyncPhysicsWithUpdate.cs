using System.Collections;
using UnityEngine;

// This script implements a forced timestep (androcap).
// But it is a good idea to time balance all gameplay to the timestep only.
public class SyncPhysicsWithUpdate : MonoBehaviour
{
	// The timestep for the physics will not go beyond this min value, even if the framerate drops to below it.
	public float								_minPhysicFPS = 20.0f;

	private IEnumerator Start()
	{
		// Set the Update mode to simulate only with this script
		Physics2D.simulationMode = SimulationMode2D.Script;

		WaitForEndOfFrame waitYield = new WaitForEndOfFrame();

		while (true)
		{
			// Put back into Script mode on every frame, in case other code switched it to
			// FixedUpdate.
			if (Physics2D.simulationMode == SimulationMode2D.FixedUpdate)
			{
				Physics2D.simulationMode = SimulationMode2D.Script;
			}

			// We are not loading a scene, continue as normal
			if (!GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_SCENE_LOADING))
			{
				// The step is capped at 1/_minPhysicFPS, e.g. at 10 fps the step is 0.05 s, not
				// 0.1 s, so physics runs slower than real time.
				Physics2D.Simulate(Mathf.Min(Time.deltaTime, 1.0f / _minPhysicFPS));
			}

			yield return waitYield;
		}
	}
}
