/*
 * Runs the base menu activation, then shows the platform user profile.
 */
using UnityEngine;

public class OpenPlayerOptionsMenuAction : BaseMenuAction
{
    public override void Activate()
    {
        base.Activate();
        PlatformManager.Instance.ShowUserProfile();
    }
}
