/*
 * Activates the listed objects when a game event fires or, with _requireMultipleRepetitions set,
 * only on the event that brings the count to _requiredRepetitions.
 */
using UnityEngine;

public class EnableOnGameEvent : BaseOnGameEvent
{
    [Range(1, 20)] public int _requiredRepetitions = 1;
    public bool _requireMultipleRepetitions;
    public bool _resetCountOnEnable;
    public GameObject[] _gameObjects;

    private int _currentCount;

    protected override void EventReaction(IGameEventParams eventParams)
    {
        if (_requireMultipleRepetitions)
        {
            _currentCount++;
            // The equality check fires once: with 3 required, the third event activates the
            // objects and later events only raise the count until it is reset on enable.
            if (_currentCount == _requiredRepetitions)
            {
                ToggleObjects();
            }
        }
        else
        {
            ToggleObjects();
        }
    }

    private void ToggleObjects()
    {
        for (var i = 0; i < _gameObjects.Length; i++)
        {
            _gameObjects[i].SetActive(true);
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        if (_resetCountOnEnable)
        {
            _currentCount = 0;
        }
    }
}
