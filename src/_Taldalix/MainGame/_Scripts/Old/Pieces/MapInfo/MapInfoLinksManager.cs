/*
 * When the scene wakes, gathers every MapInfoLink on active objects under its roots. It passes
 * them, with the scene name, to the current save's RemoveNonExistentSavedMapInfoLinks.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapInfoLinksManager : MonoBehaviour
{
    void Awake()
    {
        var rootObjects = gameObject.scene.GetRootGameObjects();

        List<MapInfoLink> filteredMapInfoLinks = new List<MapInfoLink>();

        for (int i = 0; i < rootObjects.Length; i++) {
            filteredMapInfoLinks.AddRange(rootObjects[i].GetComponentsInChildren<MapInfoLink>());
        }

        SaveManager.GetInstance().CurrentSaveGame.RemoveNonExistentSavedMapInfoLinks(gameObject.scene.name, filteredMapInfoLinks);
    }
}
