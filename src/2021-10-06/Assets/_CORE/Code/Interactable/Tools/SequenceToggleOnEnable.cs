/*
 * On each enable, toggles a set of objects and completes the sequence within the same call.
 */
using UnityEngine;

public class SequenceToggleOnEnable : SequentiableBehaviour
{
    public GameObject[] _gameObjects;
    public bool _forceToggleOn;
    public bool _forceToggleOff;
    public bool _onlyToggleOnce;

    private void OnEnable()
    {
        StartSequence();
        foreach (GameObject item in _gameObjects)
        {
            if(_forceToggleOn)
            {
                // Turning an already active object off and then on makes it run its disable and
                // enable callbacks again.
                item.SetActive(false);
                item.SetActive(true);
            }
            else if (_forceToggleOff)
            {
                item.SetActive(false);
            }
            else
            {
                item.SetActive(!item.activeSelf);
            }

        }
        EndSequence();
        if(_onlyToggleOnce)
        {
            // Disabling this component keeps it from running again until it is re-enabled.
            enabled = false;
        }
    }
}
