/*
 * Clean-loads the assigned scene with the configured transition name each time this object is
 * enabled.
 */
using UnityEngine;

public class ChangeLevelOnEnable : MonoBehaviour
{
    public SceneField _level;

    public string _transitionName = "";

    private void OnEnable()
    {
        LevelTransitioner.GetInstance().CleanLoadLevel(_level, _transitionName);
    }
}
