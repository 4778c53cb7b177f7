// A boat structure that is a building (house, station...): what building quests count and interactions inside look up.
public class BoatBuilding : BoatStructure
{
}
