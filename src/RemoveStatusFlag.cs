/*
 * On each enable, removes the configured status flag from the configured spirit's state.
 */
using UnityEngine;

public class RemoveStatusFlag : MonoBehaviour
{
    public SpiritType _spirit;
    public StatusFlag _flag;

    void OnEnable()
    {
        SpiritsStateManager.GetInstance().RemoveFlag(_spirit, _flag);
    }
}
