/*
 * On Start, spawns one instance of the assigned prefab as a child of this object.
 */
using UnityEngine;

public class CreateChildFromPrefab : MonoBehaviour
{
    public GameObject prefab;

    private void Start()
    {
        Instantiate(prefab, transform);
    }
}
