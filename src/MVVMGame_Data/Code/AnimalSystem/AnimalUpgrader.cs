/*
 * Keeps a list of animal managers and switches their hunger growth multiplier between a balance
 * value and 1, for all of them at once.
 */
using System.Collections.Generic;
using UnityEngine;


public class AnimalUpgrader : MonoBehaviour
{
    public List<AnimalStateManager> _animalsToUpgrade = new List<AnimalStateManager>();
    public BalanceDataProperty _hungerChangePerHourMultiplier;

    /// <summary>
    /// Null and duplicate entries are ignored.
    /// </summary>
    public void AddAnimal(AnimalStateManager animal)
    {
        if(animal != null && !_animalsToUpgrade.Contains(animal))
        {
            _animalsToUpgrade.Add(animal);
        }
    }

    public void RemoveAnimal(AnimalStateManager animal)
    {
        if (animal != null && _animalsToUpgrade.Contains(animal))
        {
            _animalsToUpgrade.Remove(animal);
        }
    }

    public void UpgradeAnimal()
    {
        // Animals added after this call keep their current multiplier until it is called again.
        // Destroyed managers fail the Unity truth test and are skipped.
        foreach(AnimalStateManager manager in _animalsToUpgrade)
        {
            if (manager)
                manager.HungerChangePerHourMultiplier = (float)_hungerChangePerHourMultiplier;
        }
    }

    public void RemoveUpgrade()
    {
        foreach (AnimalStateManager manager in _animalsToUpgrade)
        {
            if(manager)
                manager.HungerChangePerHourMultiplier = 1;
        }
    }
}
