/*
 * Publishes itself as GameUtil.MainThreadDispatcherManager while alive, and clears that reference
 * on destroy only if no other instance has replaced it.
 */
using UnityEngine;

public class MainThreadDispatcherManager : MonoBehaviour
{
    void Awake()
    {
        GameUtil.MainThreadDispatcherManager = this;
    }

    void OnDestroy()
    {
        if (GameUtil.MainThreadDispatcherManager == this)
        {
            GameUtil.MainThreadDispatcherManager = null;
        }
    }
}
