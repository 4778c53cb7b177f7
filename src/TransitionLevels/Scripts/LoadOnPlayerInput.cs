/*
 * Waits for the main player's first button press after each enable, then clean-loads _levelToLoad
 * through LevelTransitioner after _loadDelay seconds.
 */
using I2.Loc;
using UnityEngine;
using Sirenix.OdinInspector;

public class LoadOnPlayerInput : MonoBehaviour
{
    public SceneField _levelToLoad;
    public float _loadDelay;

    private bool _playerMoved;

    private void OnEnable()
    {
        _playerMoved = false;
    }

    void LateUpdate()
    {
        if (_playerMoved == false && GameUtil.MainPlayerAnyButtonPressed())
        {
            Invoke("StartLevelLoad", _loadDelay);
            // Blocks further scheduling until the next enable.
            _playerMoved = true;
        }
    }

    private void StartLevelLoad()
    {
        LevelTransitioner.GetInstance().CleanLoadLevel(_levelToLoad);
    }
}
