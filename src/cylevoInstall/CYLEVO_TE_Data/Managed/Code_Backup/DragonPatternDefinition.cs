// One dragon attack pattern: its difficulty, where the head goes, and the coils the player must hit to finish it.
using System.Collections.Generic;
using UnityEngine;

public class DragonPatternDefinition : MonoBehaviour
{
    [Range(0f, 1f)]
    public float _difficulty;
    public Transform _headPositionHelper;
    public List<DragonPatternComponent> dragonPatternComponents = new List<DragonPatternComponent>();

    /// <summary>
    /// Zero until CalculateNumberOfInteractMinigames runs.
    /// </summary>
    public int nbInteract { get; private set; }

    public void CalculateNumberOfInteractMinigames()
    {
        // Replaces the inspector list with every DragonPatternComponent under this object,
        // including inactive ones and any on this object itself.
        dragonPatternComponents.Clear();
        dragonPatternComponents.AddRange(GetComponentsInChildren<DragonPatternComponent>(true));
        nbInteract = dragonPatternComponents.FindAll(p => p._requiresInteract).Count;
    }

    /// <summary>
    /// Acts on the list as it stands, so call CalculateNumberOfInteractMinigames first if the list
    /// should match the children.
    /// </summary>
    public void MakeVulnerableDragonPatternComponents()
    {
        foreach (DragonPatternComponent component in dragonPatternComponents)
        {
            component.MakeVulnerable();
        }
    }

    public void DisableDragonPatternComponents()
    {
        foreach (DragonPatternComponent component in dragonPatternComponents)
        {
            // Each coil is deactivated, then the pattern object itself.
            component.gameObject.SetActive(false);
        }
        gameObject.SetActive(false);
    }
}
