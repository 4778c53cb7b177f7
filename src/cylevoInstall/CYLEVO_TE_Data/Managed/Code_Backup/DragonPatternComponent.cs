// One coil of a dragon attack pattern: hit through its interaction, it reacts, and it can be made vulnerable.
using System;
using UnityEngine;

public class DragonPatternComponent : MonoBehaviour
{
    [Tooltip("Whether the player must complete an interaction on this coil to finish the pattern.")]
    public bool _requiresInteract = true;
    public GameObject _reactionSequence;
    public GameObject _vulnerableSequence;

    public event Action<DragonPatternComponent> CoilHit;

    public void Hit()
    {
        CoilHit?.Invoke(this);
    }

    public void Reaction()
    {
        Replay(_reactionSequence);
    }

    public void MakeVulnerable()
    {
        Replay(_vulnerableSequence);
    }

    private static void Replay(GameObject sequence)
    {
        if (sequence != null)
        {
            sequence.SetActive(false);
            sequence.SetActive(true);
        }
    }
}
