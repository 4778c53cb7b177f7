/*
 * After each level becomes ready, outside the StartMenu and PlatformInitializer levels,
 * re-activates one list of objects and deactivates another. The subscription lasts only while this
 * component is enabled.
 */
using UnityEngine;

public class EnableOnLevelChanged : MonoBehaviour {

	public GameObject[] _objectsToEnable;
	public GameObject[] _objectsToDisable;

	void OnEnable()
	{
        LevelTransitioner.GetInstance().LevelReady += LevelChanged;
	}

	void OnDisable()
	{
        LevelTransitioner.GetInstance().LevelReady -= LevelChanged;
	}

	void LevelChanged()
	{
	    if (!LevelTransitioner.GetInstance().CurrentLevel.IsLevel("StartMenu") &&
	        !LevelTransitioner.GetInstance().CurrentLevel.IsLevel("PlatformInitializer"))
	    {
	        foreach (GameObject obj in _objectsToEnable)
	        {
	            // Turning the object off before on makes its OnDisable and OnEnable handlers run
	            // again, even when it was already active.
	            obj.SetActive(false);
	            obj.SetActive(true);
	        }

	        foreach (GameObject obj in _objectsToDisable)
	        {
	            obj.SetActive(false);
	        }
	    }
	}
}
