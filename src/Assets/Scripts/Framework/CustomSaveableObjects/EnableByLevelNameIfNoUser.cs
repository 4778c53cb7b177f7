/*
 * Activates each paired object only in its own scene, and only while no game has started. Once a
 * platform user is active and the current save slot is ready, every pair object goes off and the
 * default comes on. Runs on enable and on every level-ready event while enabled.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

public class EnableByLevelNameIfNoUser : MonoBehaviour
{
    [Serializable]
    public class LevelNameObjectPair
    {
        [FormerlySerializedAs("levelName")]
        public SceneField levelScene;
        public GameObject gameObject;
    }

    public LevelNameObjectPair[] _levelObjects;
    public GameObject _defaultObject;
    public bool _checkOnLevelChange;

    void OnEnable()
    {
        LevelTransitioner.GetInstance().LevelReady += ToggleObjects;
        ToggleObjects();
    }

    void OnDisable()
    {
        LevelTransitioner.GetInstance().LevelReady -= ToggleObjects;
    }

    void ToggleObjects()
    {
        bool activatedObject = false;
        // A game counts as started only when both hold: an active platform user and a ready save
        // game at the current save index.
        bool gameStarted = PlatformManager.Instance.HasActiveUser() &&
                           SaveManager.GetInstance()
                               .IsSaveGameReady(SaveManager.GetInstance().CurrentSaveGameIndex);
        if (LevelTransitioner.GetInstance().CurrentLevel != null)
        {
            foreach (LevelNameObjectPair pair in _levelObjects)
            {
                // E.g. pair "Menu" in level Menu: with no user, its object is on and the default
                // off. After a user signs in and the save is ready, its object goes off and the
                // default on.
                bool levelNameActive = !gameStarted &&
                                       LevelTransitioner.GetInstance().CurrentLevel
                                           .IsLevel(pair.levelScene.Name);
                activatedObject |= levelNameActive;
                if (pair.gameObject != null)
                {
                    pair.gameObject.SetActive(levelNameActive);
                }
            }
        }

        // Also activated when there is no current level, since then nothing set the activated
        // marker.
        if (_defaultObject != null)
        {
            _defaultObject.SetActive(!activatedObject);
        }
    }
}
