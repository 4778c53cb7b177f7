/*
 * Keeps the first object of a given name across scene loads and immediately destroys any later
 * PersistentObject whose GameObject has the same name.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using System.Linq;

public class PersistentObject : MonoBehaviour
{
    void Awake()
    {

        if (PersistentObject.FindObjectsOfType(typeof(PersistentObject)).Any(go => go.name == this.gameObject.name && go != this))
        {
            DestroyImmediate(this.gameObject);
            return;
        }

        DontDestroyOnLoad(this.gameObject);
    }
}
