using UnityEngine;

/// <summary>
/// Re-arms a timer after each toggle, so while enabled at most one object is active and the pick
/// keeps changing.
/// </summary>
public class RandomTimedToggleExclusive : RandomToggle {

	public float _timeBeforeEnable =  5f;
	public float _additionalRandomDelay;

	protected override void OnEnable () {
		// Clears any pending timer so re-enabling never leaves two running.
		CancelInvoke();
		if (_toggleOnEnable) {
			ExecuteToggle();
		} else {
			StartTimer();
		}
	}

	protected override void Start () {
		// nothing to do
		// otherwise child classes can trigger the toggle on start if toggleOnEnable is false
	}

	void OnDisable () {
		CancelInvoke();
	}

	void OnDestroy () {
		CancelInvoke();
	}

	void StartTimer () {
		// Example: 5 + Random.Range(0, 2) waits 5 to 7 seconds. Invoke goes by method name, so
		// renaming ExecuteToggle breaks it.
		Invoke("ExecuteToggle", _timeBeforeEnable + Random.Range(0f, _additionalRandomDelay));
	}

	protected override void ExecuteToggleInternal(float effectiveProbability){
		if (Random.value <= effectiveProbability && objectsToToggle.Length > 0) {
			int randomIndex = Random.Range(0, objectsToToggle.Length);
			for (int i = 0; i < objectsToToggle.Length; i++) {
				if (i == randomIndex) {
					objectsToToggle[i].SetActive(true);
				} else {
					objectsToToggle[i].SetActive(false);
				}
			}
		} else {
			for (int i = 0; i < objectsToToggle.Length; i++)
			{
				objectsToToggle[i].SetActive(false);
			}
		}
		// Re-armed even when the roll activated nothing.
		StartTimer();
	}

	public override void DestroyUnusedContent () {
	//silencing the destruction of used instances, since usually there is an attached script to recreate the GameObject
	}

}
