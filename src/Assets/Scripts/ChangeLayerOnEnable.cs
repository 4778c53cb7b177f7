using UnityEngine;

/// <summary>
/// Changes layer of an object on enable.
/// Useful for spawning enemies in safe spot then changing their layer on the the target.
/// </summary>
public class ChangeLayerOnEnable : MonoBehaviour
{
    public GameObject obj;
    public LayerType newLayer;

    private int oldLayer;

    void OnEnable()
    {
        // The layer is saved here and restored in OnDisable. newLayer must be a valid layer index
        // from 0 to 31.
        this.oldLayer = this.obj.layer;
        this.obj.layer = (int)newLayer;
    }

    void OnDisable()
    {
        this.obj.layer = oldLayer;
    }
}
