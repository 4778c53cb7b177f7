/*
 * Activates one random entry per roll and avoids repeating the previous pick unless only one entry
 * exists.
 */
using UnityEngine;

public class RandomToggleExclusiveMemory : RandomToggle {

	int oldObjID = -1;
	public int initialPositionIndex;

	protected override void Start () {
			// Seeded before the first roll, which therefore avoids this index. Example: three
			// objects and index 1 give a first pick of 0 or 2.
			oldObjID = initialPositionIndex;
			base.Start();
			
	}

	protected override void ExecuteToggleInternal(float effectiveProbability){
		if (Random.value <= effectiveProbability && objectsToToggle.Length > 0) {
			int randomIndex = oldObjID;
			while (randomIndex == oldObjID && objectsToToggle.Length != 1) {
				randomIndex =  Random.Range(0, objectsToToggle.Length);
			}
			oldObjID = randomIndex;
			for(int i = 0; i < objectsToToggle.Length; i++) {
				if(i == randomIndex ) {
					objectsToToggle[i].SetActive(true);
				}
			}
		}
	}

}
