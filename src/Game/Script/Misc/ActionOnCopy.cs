/*
 * Runs only on copies: in Awake, every instance except the first destroys, enables and disables
 * the listed objects.
 */
using UnityEngine;

public class ActionOnCopy : MonoBehaviour
{

    public GameObject[] _objectsToDestroy;
    public GameObject[] _objectsToEnable;
    public GameObject[] _objectsToDisable;

    /// <summary>
    /// Serialized but hidden, so a clone of an already awakened instance inherits false.
    /// </summary>
    [SerializeField, HideInInspector]
    bool _isFirstInstance = true;

    void Awake() {
        if (!_isFirstInstance) {
            foreach (var obj in _objectsToDestroy) { DestroyImmediate(obj); }
            foreach (var obj in _objectsToEnable) { obj.SetActive(true); }
            foreach (var obj in _objectsToDisable) { obj.SetActive(false); }
        }

        _isFirstInstance = false;
    }
}
