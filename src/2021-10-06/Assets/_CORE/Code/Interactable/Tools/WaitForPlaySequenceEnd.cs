/*
 * A coroutine yield that waits while the sequence plays; a null or destroyed sequence ends it.
 */
using UnityEngine;

public class WaitForPlaySequenceEnd : CustomYieldInstruction
{
    private readonly PlaySequence _sequence;

    public WaitForPlaySequenceEnd(PlaySequence sequence)
    {
        _sequence = sequence;
    }

    public override bool keepWaiting
    {
        get { return _sequence != null && _sequence.isPlaying; }
    }
}
