/*
 * Passes MinigameSuccessful to ActionDelegateOverride.Invoke whenever MinigameSucceeded is called.
 */
using UnityEngine;

public class MinigameSuccess : MonoBehaviour
{
    public ActionDelegate<System.Action> MinigameSuccessful = new ActionDelegate<System.Action>();

    public void MinigameSucceeded()
    {
        ActionDelegateOverride.Invoke(this.MinigameSuccessful);
    }
}
