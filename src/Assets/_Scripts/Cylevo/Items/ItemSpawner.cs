/*
 * Creates flying item pickups. Each spawn copies the ItemPickup template to the spawner's position
 * and parents it under _parent or the current level's spawned-object holder. It then copies the
 * item, quantity and pickup timing onto the pickup, refreshes the visuals and launches the pickup
 * at a random speed and angle. Spawn finally sets the z of the graphics. Every public spawn method
 * goes through Spawn.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemSpawner : MonoBehaviour
{
    public ItemPickup _itemPickupTemplate;
    public ValueRange _velocityRange, _angleRange;
    public Transform _parent;
    public float _itemGraphicsZposition = 0.0f;
    public float _timeUntilPickup;
    public bool _pickupGroundedOnly = false;
    public bool _canSpawnStacks = false;

    public List<ItemPickup> SpawnGroup(List<ItemData> items)
    {
        List<ItemPickup> output = new List<ItemPickup>();
        foreach(ItemData item in items)
        {
            output.Add(Spawn(item));
        }
        return output;
    }

    public List<ItemPickup> SpawnMultiple(ItemData item, int quantity)
    {
        List<ItemPickup> output = new List<ItemPickup>();
        // With stacking on, one pickup holds the whole quantity. Without it, a quantity of 3 gives
        // three pickups of one each, and a quantity of 0 or less gives none.
        if (_canSpawnStacks)
        {
            output.Add(Spawn(item, quantity));
        }
        else
        {
            for (int i = 0; i < quantity; i++)
            {
                output.Add(Spawn(item, 1));
            }
        }
        return output;
    }

    /// <summary>
    /// I don't like it. 
    /// Legacy function to balance previous crashes.
    /// Instead, use Spawn.
    /// </summary>
    public ItemPickup Yeet(ItemData item, int quantity = 1)
    {
        return Spawn(item, quantity);
    }

    /// <summary>
    /// This method is virtual, so subclasses can change what every spawn path does.
    /// </summary>
    public virtual ItemPickup Spawn(ItemData item, int quantity = 1)
    {
        ItemPickup itemPickup = CreateItemPickup(item, quantity);
        itemPickup.SetSpritesZPos(_itemGraphicsZposition);
        return itemPickup;
    }

    protected ItemPickup CreateItemPickup(ItemData item, int quantity)
    {
        GameObject itemPickup = Instantiate(_itemPickupTemplate.gameObject, transform.position, Quaternion.identity);
        if (_parent != null)
        {
            // Assigning transform.parent keeps the world position set by Instantiate.
            itemPickup.transform.parent = _parent;
        }
        else
        {
            // With no _parent set, a LevelTransitioner instance with a current level must exist.
            itemPickup.transform.parent = LevelTransitioner.GetInstance().CurrentLevel.spawnedObjectHolder;
        }
        ItemPickup itemPickupComponent = itemPickup.GetComponent<ItemPickup>();
        itemPickupComponent._item = item;
        itemPickupComponent._quantity = quantity;
        itemPickupComponent._timeUntilPickup = _timeUntilPickup;
        itemPickupComponent._pickupGroundedOnly = _pickupGroundedOnly;
        // Called after _item is set so the sprite shows the new item rather than the template's.
        itemPickupComponent.UpdateComponents();

        Rigidbody2D rigidbody = itemPickup.GetComponent<Rigidbody2D>();
        // Without a Rigidbody2D the pickup simply stays where it spawned.
        if (rigidbody == null)
        {
            return itemPickupComponent;
        }

        float randomAngle = _angleRange.random;
        // The angle is in degrees. An angle of 90 with a speed of 5 launches the item straight up
        // at (0, 5).
        Vector2 direction = new Vector2(Mathf.Cos((Mathf.PI / 180.0f) * randomAngle), Mathf.Sin((Mathf.PI / 180.0f) * randomAngle));
        direction *= _velocityRange.random;

        rigidbody.velocity = direction;
        return itemPickupComponent;
    }
}
