/*
 * When enabled, starts the sequence, runs the hologram's reveal coroutine on this object and ends
 * the sequence only after that reveal completes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CylevoAppearSequence : SequentiableBehaviour
{
    public SpiritHologram cylevoHologram;

    private void OnEnable()
    {
        StartSequence(); 
        StartCoroutine(Cutscene());

    }

    private void Update()
    {
        
    }

    IEnumerator Cutscene()
    {
        yield return StartCoroutine (cylevoHologram.Reveal ());
        EndSequence();
    }
}
