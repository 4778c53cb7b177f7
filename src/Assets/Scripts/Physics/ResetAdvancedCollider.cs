/*
 * Calls ResetColliders on the assigned AdvancedCollider every time this component is enabled.
 */
using UnityEngine;

public class ResetAdvancedCollider : MonoBehaviour
{
    public AdvancedCollider _advancedCollider;

    private void OnEnable()
    {
        this._advancedCollider.ResetColliders();
    }
}
