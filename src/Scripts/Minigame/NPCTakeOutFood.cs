/*
 * Holds food set aside for an NPC to take out and hands it over on interaction. SetItemToTakeOut
 * copies the out inventory's non-burned stacks into _items. OnInteractionStart gives them to the
 * NPC, empties both, and plays an animation whose completion disables the interaction trigger.
 * _items is also what Serialize and Deserialize persist.
 */
using System.Collections.Generic;
using UnityEngine;

public class NPCTakeOutFood : InteractionResponse, ISerializable
{
    [HideInInspector]
    public List<SerializableItemStack> _items = new List<SerializableItemStack>();

    public Inventory _outInventory;
    public string _animation;
    public StatusFlag _statusFlagToAdd;
    public ItemData _burnedFood;
    public GameObject _interactionTrigger;
    private bool _successful = false;

    protected override void OnInteractionStart()
    {
        _successful = false;
        if (_items != null && _items.Count > 0)
        {
            foreach (SerializableItemStack food in _items)
            {
                interactingCharacter._inventory.AddItem(food.Item, food.Quantity, false);
            }
            // The whole out inventory is cleared, burned food included.
            _outInventory.Clear();
            _items.Clear();
        }
        else
        {
            InteractEnd();
            return;
        }
        
        interactingCharacter._animator.AnimationCompleted += OnAnimationCompleted;

        if (!string.IsNullOrEmpty(_animation))
        {
            interactingCharacter._animator.Play(_animation);
        }
        else
        {
            // Without an animation _successful stays false, so the trigger stays active.
            InteractEnd();
        }

        SpiritManager mgr = interactingCharacter.GetComponent<SpiritManager>();

        if (mgr != null)
        {
            SpiritsStateManager.GetInstance().AddFlag(mgr._type, _statusFlagToAdd);
        }
    }

    public void SetItemToTakeOut()
    {
        List<ItemStack> outItems = _outInventory.GetItems().FindAll(p => p.Item != _burnedFood);
        // When nothing but burned food is present, _items keeps its previous contents.
        if (outItems != null && outItems.Count > 0)
        {
            _items.Clear();
            foreach (ItemStack stack in outItems)
            {
                _items.Add(new SerializableItemStack(stack));
            }
        }
    }

    private void OnAnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        if (clip.name == _animation)
        {
            // Only a finished take-out clip counts as success for OnInteractionEnd.
            _successful = true;
            InteractEnd();
        }
    }

    protected override void OnInteractionEnd()
    {
        interactingCharacter._animator.AnimationCompleted -= OnAnimationCompleted;
        if(_successful)
            _interactionTrigger.SetActive(false);
    }

    public byte[] Serialize()
    {
        return DataSerializer.Serialize(_items);
    }

    public void Deserialize(byte[] data)
    {
        _items = DataSerializer.Deserialize<List<SerializableItemStack>>(data);
    }

    /// <summary>
    /// Fresh state for a new save: nothing waiting to be taken out.
    /// </summary>
    public void NewSerializable()
    {
        _items = new List<SerializableItemStack>();
    }
}
