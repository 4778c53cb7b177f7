// Data of a boat building: a component with a kind (normal or temporary housing) and a number of spirits it can hold.
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Structures/BoatBuildingData", order = 1)]
public class BoatBuildingData : BoatStructureData, ICategorizable
{
    public static class Availability
    {
        public const KnowledgeStatus NotAvailable = KnowledgeStatus.UNDISCOVERED;
    }

    public BuildingType type = BuildingType.NORMAL;
    public int capacity = 1;
    public Category category;

    public Category GetCategory() => category;
}
