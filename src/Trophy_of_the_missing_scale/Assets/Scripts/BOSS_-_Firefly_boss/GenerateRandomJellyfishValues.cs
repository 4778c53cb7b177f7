/*
 * Gives every firefly spawn point a random movement cooldown between the minimum and maximum,
 * rounded to two decimals. If no points were assigned in the list, it first collects every
 * FireflySpawnPoint in this object's children.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;

public class GenerateRandomJellyfishValues : MonoBehaviour
{

    [Range(0f, 2f)]
    public float minMovementCooldown;
    [Range(0f, 2f)]
    public float maxMovementCooldown;
    public List<FireflySpawnPoint> spawnPoints = new List<FireflySpawnPoint>();

    void GenerateValues()
    {
        if(spawnPoints.Count == 0)
        {
            spawnPoints = gameObject.GetComponentsInChildren<FireflySpawnPoint>().ToList();
        }
        double newCdTime;
        foreach (FireflySpawnPoint spawn in spawnPoints)
        {
            newCdTime = UnityEngine.Random.Range(minMovementCooldown, maxMovementCooldown);
            // Math.Round takes the double, so a roll of 0.4567 is stored as 0.46.
            spawn.movementCooldown = (float)Math.Round(newCdTime, 2);
        }
    }
}
