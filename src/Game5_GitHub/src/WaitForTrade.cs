/*
 * Lets a coroutine yield until the given handler raises TradeEnded after this object is
 * constructed.
 */
using UnityEngine;

public class WaitForTrade : CustomYieldInstruction
{
    private bool finished = false;
    public override bool keepWaiting { get { return !finished; } }

    public WaitForTrade(TradeHandler handler)
    {
        handler.TradeEnded += TradeEndedCallback;
    }

    private void TradeEndedCallback()
    {
        finished = true;
    }
}
