/*
 * Forwards the MiningMinigame's SwingComplete and Broke events to UnityEvents set in the
 * Inspector. The handlers are attached in Awake, so _miningMinigame must be assigned by then.
 */
using UnityEngine;
using UnityEngine.Events;

public class MiningMinigameEvents : MonoBehaviour
{
    public MiningMinigame _miningMinigame;
    public UnityEvent OnPickaxeSwingComplete;
    public UnityEvent OnRockBreak;

    private void Awake()
    {
        _miningMinigame.SwingComplete += SwingCallback;
        _miningMinigame.Broke += BrokeCallback;
    }

    void BrokeCallback()
    {
        if (OnRockBreak != null)
        {
            OnRockBreak.Invoke();
        }
    }

    void SwingCallback()
    {
        if (OnPickaxeSwingComplete != null)
        {
            OnPickaxeSwingComplete.Invoke();
        }
    }

}
