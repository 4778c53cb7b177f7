/*
 * Disables all players' input while enabled and, after _loadDelay seconds, asks LevelTransitioner
 * to clean-load _levelToLoad; disabling the object turns input back on.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using Sirenix.OdinInspector;

public class LoadLevel : MonoBehaviour
{
    public SceneField _levelToLoad;
    public float _loadDelay;

    private void OnEnable()
    {
        Invoke("StartLevelLoad", _loadDelay);
        GameUtil.Input.DisableAllPlayersInput();
    }

    private void OnDisable()
    {
        GameUtil.Input.EnableAllPlayersInput();
    }

    private void StartLevelLoad()
    {
        LevelTransitioner.GetInstance().CleanLoadLevel(_levelToLoad);
    }
}
