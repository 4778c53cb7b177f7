/*
 * Activates each paired object when the current level is not its named level. The default object
 * shows only when no pair object was activated. Runs on enable and on every level-ready event
 * while enabled.
 */
using UnityEngine;

public class DisableByLevelName : MonoBehaviour
{
    [System.Serializable]
    public class LevelNameObjectPair
    {
        public string levelName;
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
        // With no current level, no pair object changes and the default object is activated.
        if (LevelTransitioner.GetInstance().CurrentLevel != null)
        {
            foreach (LevelNameObjectPair pair in _levelObjects)
            {
                // E.g. pairs "A" and "B" in level A: A's object goes off, B's goes on, so the
                // default goes off; with a single pair "A" in level A, the default comes on.
                bool levelNameActive = !LevelTransitioner.GetInstance().CurrentLevel.IsLevel(pair.levelName);
                activatedObject |= levelNameActive;
                if (pair.gameObject != null)
                {
                    pair.gameObject.SetActive(levelNameActive);
                }
            }
        }

        if (_defaultObject != null)
        {
            _defaultObject.SetActive(!activatedObject);
        }
    }
}
