/*
 * Activates each listed object once, when this component's Start runs.
 */
using UnityEngine;

public class EnableOnSceneStart : MonoBehaviour
{
    public bool _enableInEditor;
    public GameObject[] _objectsToEnable;

    void Start()
    {
        foreach (GameObject obj in _objectsToEnable)
        {
            obj.SetActive(true);
        }
    }
}
