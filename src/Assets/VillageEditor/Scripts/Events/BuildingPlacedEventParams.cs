/*
 * Event payload for a placed building: its BoatStructureData, a 2D position and a root GameObject,
 * each stored as passed in.
 */
using UnityEngine;

public class BuildingPlacedEventParams : IGameEventParams
{
    public BoatStructureData building;
    public Vector2 position;
    public GameObject root;
    

    public BuildingPlacedEventParams(BoatStructureData building, Vector2 position, GameObject root)
    {
        this.building = building;
        this.position = position;
        this.root = root;
        
    }
}
