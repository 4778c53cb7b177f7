/*
 * Event payload naming a character and a list of crafted items. The single-item constructor
 * expands quantity into repeated entries of the same item, e.g. quantity 3 gives three entries.
 */
using System.Collections.Generic;
using System.Linq;

public class CraftItemsGameEventParams : IGameEventParams
{
    public Character character;
    public List<ItemData> items;

    public CraftItemsGameEventParams(Character aCharacter, List<ItemData> aItems)
    {
        character = aCharacter;
        items = aItems;
    }

    public CraftItemsGameEventParams(Character aCharacter, ItemData aItem, int quantity = 1)
    {
        character = aCharacter;
        if (quantity == 1)
        {
            items = new List<ItemData> {aItem};
        }
        else
        {
            // A quantity of 0 yields an empty list; a negative quantity throws from
            // Enumerable.Repeat.
            items = new List<ItemData>(Enumerable.Repeat(aItem, quantity));   
        }
    }
}
