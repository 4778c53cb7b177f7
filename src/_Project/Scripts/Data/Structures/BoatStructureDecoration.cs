/*
 * Holds one purchasable decoration's saved state and applies it to its GameObjects: the flags for
 * purchased, currently visible and bought once. Serialize copies the fields into a SaveBools
 * struct and encodes it. Deserialize decodes the struct and shows the decoration only when it is
 * both purchased and visible, adding the knowledge's flag in that case. NewSerializable resets
 * every flag to false and hides the decoration. Costs and item requirements come from the linked
 * BoatStructureDecorationKnowledge.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

[System.Serializable]
public class BoatStructureDecoration : SerializableObject, IInventoryRequirement
{
    public GameObject _decoration; // Don't forget to turn this on/off when editing the decoration
    [Tooltip("Must be set if variable _isHidden of Decoration data is true")]public GameObject _hiddenDecoration;
    public BoatStructureDecorationKnowledge data;

    // Rendering information
    // If manuallyAssign is false, will fetch all spriteRenderers in _decoration
    [Tooltip("If false, will get sprite renderers that are children of this object")]
    public bool _manuallyAssignSpriteRenderers;
    // If manuallyAssign is true, the spite renderers of this decoration is set this the spite renderers array
    public SpriteRenderer[] _spritesRenderers;

    public bool _hasBeenPurchased;
    public bool _isCurrentlyVisible;
    public bool _hasBeenBoughtOnce;

    /// <summary>
    /// Serialized layout of the three flags. Serialize refreshes it from the public fields each
    /// time, so the fields are what gets saved.
    /// </summary>
    [Serializable]
    public struct SaveBools
    {
        public bool hasBeenPurchased;
        public bool isCurrentlyVisible;
        public bool hasBeenBoughtOnce;
    }
    private SaveBools _savedBools;

    public override void Deserialize(byte[] data)
    {
        _savedBools = DataSerializer.Deserialize<SaveBools>(data);
        _hasBeenPurchased = _savedBools.hasBeenPurchased;
        _isCurrentlyVisible = _savedBools.isCurrentlyVisible;
        _hasBeenBoughtOnce = _savedBools.hasBeenBoughtOnce;

        SpriteRenderer[] targetSpriteRenderers;
        // The manual array is used only when the option is on and the array is non-empty.
        // Otherwise every SpriteRenderer under _decoration is used, inactive ones included.
        if (_manuallyAssignSpriteRenderers && _spritesRenderers != null && _spritesRenderers.Length != 0)
        {
            targetSpriteRenderers = _spritesRenderers;
        }
        else
        {
            targetSpriteRenderers = _decoration.GetComponentsInChildren<SpriteRenderer>(true);
        }

        if (_savedBools.hasBeenPurchased && _savedBools.isCurrentlyVisible)
        {
            foreach (var sprite in targetSpriteRenderers)
            {
                sprite.gameObject.SetActive(true);
            }
            _decoration.SetActive(true);
            // The flag is added only if it is not NONE and is not already held.
            if (this.data != null && this.data._addFlag != GameFlag.NONE && !GameFlagManager.GetInstance().HasFlag(this.data._addFlag))
                GameFlagManager.GetInstance().AddFlag(this.data._addFlag, false);
        }
        else
        {
            foreach (var sprite in targetSpriteRenderers)
            {
                sprite.gameObject.SetActive(false);
            }
            _decoration.SetActive(false);
        }

        // The hidden variant is turned off on every load, whatever the saved state.
        if (_hiddenDecoration != null)
        {
            _hiddenDecoration.SetActive(false);
        }
    }

    public int GetGlimCost()
    {
        // Reads the linked knowledge directly, so data must be assigned before this is called.
        return data._glimCost;
    }

    public List<ItemStack> GetItemRequirements()
    {
        return data.GetItemRequirements();
    }

    public override void NewSerializable()
    {
        _isCurrentlyVisible = false;
        _hasBeenPurchased = false;
        _hasBeenBoughtOnce = false;

        _savedBools = new SaveBools();
        _savedBools.hasBeenPurchased = _hasBeenPurchased;
        _savedBools.isCurrentlyVisible = _isCurrentlyVisible;
        _savedBools.hasBeenBoughtOnce = _hasBeenBoughtOnce;

        if (_hiddenDecoration != null)
            _hiddenDecoration.SetActive(false);

        _decoration.SetActive(false);
    }

    public override byte[] Serialize()
    {
        // Copies the live fields into the struct so that changes made since the last load are
        // written out.
        _savedBools.hasBeenPurchased = _hasBeenPurchased;
        _savedBools.isCurrentlyVisible = _isCurrentlyVisible;
        _savedBools.hasBeenBoughtOnce = _hasBeenBoughtOnce;

        return DataSerializer.Serialize(_savedBools);
    }
}
