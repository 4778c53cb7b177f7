/*
 * Holds a sparkles particle system. When it is unassigned, it is found among the children,
 * inactive ones included.
 */
using UnityEngine;

public class EverlightFXController : MonoBehaviour
{
    public ParticleSystem sparkles;

    private void Awake()
    {
        if (sparkles == null)
        {
            sparkles = GetComponentInChildren<ParticleSystem>(true);
        }
    }
}
