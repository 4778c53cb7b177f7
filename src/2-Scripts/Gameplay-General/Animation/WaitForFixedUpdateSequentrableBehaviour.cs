/*
 * Starts the sequence on enable and ends it after the next physics step, through a coroutine that
 * yields WaitForFixedUpdate.
 */
using System.Collections;
using UnityEngine;

public class WaitForFixedUpdateSequentrableBehaviour : SequentiableBehaviour
{
    private void OnEnable()
    {
        base.StartSequence();
        base.StartCoroutine(this.WaitForFixedUpdate());
    }
    private IEnumerator WaitForFixedUpdate()
    {
        yield return new WaitForFixedUpdate();
        base.EndSequence();
        yield break;
    }
}
