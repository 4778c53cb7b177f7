/*
 * Deactivates a set of objects, then reactivates a random subset, giving each object its own
 * chance of _probability; subclasses replace this with other picking rules. The first roll happens
 * in Start, and later enables roll again only with _toggleOnEnable. Without that flag, a roll in
 * play mode destroys every object left inactive and clears the array, so later calls return early.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class RandomToggle : MonoBehaviour {
	[SerializeField, Range(0, 1), FormerlySerializedAs("probability")]
	private float _probability = 1f;
	public bool _toggleOnEnable;
	public GameObject[] objectsToToggle;
	bool _hasBeenToggled;

	protected virtual void Start () {
		if (!_hasBeenToggled) {
			ExecuteToggle();
		}
	}

	protected virtual void OnEnable () {
		// OnEnable runs before Start, so _hasBeenToggled keeps the first enable from rolling a
		// second time.
		if (_toggleOnEnable && _hasBeenToggled) {
			ExecuteToggle();
		}
	}

	public void ExecuteToggle () {
		if (objectsToToggle == null) {
			return;
		}

		_hasBeenToggled = true;
		foreach (GameObject item in objectsToToggle) {
			if (item != null) {
				item.SetActive(false);
			} else {
				Debug.LogWarning("Error on " + gameObject.name);
			}
		}
		ExecuteToggleInternal(_probability);

		if(!_toggleOnEnable && Application.isPlaying)
		{
			DestroyUnusedContent();
		}
	}

	protected virtual void ExecuteToggleInternal(float effectiveProbability){
		foreach (GameObject item in objectsToToggle) {
			// A probability of 1 activates every non-null entry.
			if (Random.value <= effectiveProbability && item != null) {
				item.SetActive(true);
			}
		}
	}

	public void ActivateAll(){
		foreach (GameObject item in objectsToToggle) {
			if (item != null) {
				item.SetActive(true);
			}
		}
	}

	public void DeactivateAll(){
		foreach (GameObject item in objectsToToggle) {
			if (item != null) {
				item.SetActive(false);
			}
		}
	}

	public virtual void DestroyUnusedContent () {
		foreach (GameObject item in objectsToToggle) {
			if (item != null && !item.activeSelf) {
				Destroy (item);
			}
		}
		objectsToToggle = null;
	}
}
