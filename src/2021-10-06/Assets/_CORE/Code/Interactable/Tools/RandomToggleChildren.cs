/*
 * Rolls over this object's direct children instead of a fixed array, either picking one child with
 * the exclusive rule or giving each child its own chance.
 */
using UnityEngine;

public class RandomToggleChildren : RandomToggleExclusive {

	public bool _isExclusive;

	protected override void ExecuteToggleInternal(float effectiveProbability){
		// Rebuilt on every roll, after ExecuteToggle has already deactivated the entries of the
		// previous array.
		PopulateArray();
		if (_isExclusive) {
			base.ExecuteToggleInternal(effectiveProbability);
		} else {
			foreach (GameObject item in objectsToToggle) {
				if (Random.value <= effectiveProbability) {
					item.SetActive(true);
				}
			}
		}
	}

	public void PopulateArray(){
		objectsToToggle = new GameObject[transform.childCount];
		for (int i = 0; i < transform.childCount; i++)
		{
			objectsToToggle[i] = transform.GetChild(i).gameObject;
		}
	}
}
