/*
 * Mirrors this component's enabled state onto every tagged object under the closest target,
 * including inactive ones and the target itself if it carries the tag.
 */
using System.Linq;
using UnityEngine;

public class EnabledTaggedObjectsWhenEnabled : MonoBehaviour {

    public ObjectTarget _target;
    public string _tag;

	void OnEnable ()
	{
	    foreach (Transform trans in _target.GetClosestTarget(transform).GetComponentsInChildren<Transform>(true).Where(p => p.CompareTag(_tag)))
	    {
	        trans.gameObject.SetActive(true);
	    }
	}

    void OnDisable()
    {
        foreach (Transform trans in _target.GetClosestTarget(transform).GetComponentsInChildren<Transform>(true).Where(p => p.CompareTag(_tag)))
        {
            trans.gameObject.SetActive(false);
        }
    }
}
