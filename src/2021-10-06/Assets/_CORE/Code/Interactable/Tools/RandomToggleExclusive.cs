/*
 * With _probability, activates one entry chosen uniformly; otherwise leaves all entries off, since
 * ExecuteToggle has already deactivated them. A null pick stays off.
 */
using UnityEngine;

public class RandomToggleExclusive : RandomToggle {
    protected override void ExecuteToggleInternal(float effectiveProbability){
		if (Random.value <= effectiveProbability && objectsToToggle.Length > 0) {
			int randomIndex = Random.Range(0, objectsToToggle.Length);
			for (int i = 0; i < objectsToToggle.Length; i++)
			{
				if(i == randomIndex && objectsToToggle[i] != null) {
					objectsToToggle[i].SetActive(true);
				}
			}
		}
    }
}
