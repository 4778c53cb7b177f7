/*
 * When the watched game event fires, deactivates every object in _gameObjects.
 */
using UnityEngine;

public class DisableOnGameEvent : BaseOnGameEvent
{
    public GameObject[] _gameObjects;

    protected override void EventReaction(IGameEventParams eventParams)
    {
        for (var i = 0; i < _gameObjects.Length; i++)
        {
            _gameObjects[i].SetActive(false);
        }
    }
}
