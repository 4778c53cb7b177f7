// Build mode's customization screen for one structure: browse its known decorations, buy one, or show/hide one already bought.
using System.Collections.Generic;
using UnityEngine;

public class StructureCustomizationDisplay : BaseDisplay<BoatStructureDecoration>
{
    /// <summary>
    /// Optional; after each purchase it is moved to the bought decoration and played.
    /// </summary>
    public ParticleSystem _improveBuildingParticles;
    public InputType _acceptInput = InputType.ACTION_ACCEPT;

    /// <summary>
    /// The structure's known decorations, in the structure's order; _index points into this list.
    /// </summary>
    private readonly List<BoatStructureDecoration> _decorations = new List<BoatStructureDecoration>();
    private int _index;

    public void Initialize(BoatStructure structure)
    {
        // Reset for each structure, so the list and the selection never carry over.
        _decorations.Clear();
        _index = 0;
        foreach (BoatStructureDecoration decoration in structure._decorations)
        {
            if (decoration.data == null)
            {
                continue;
            }
            // A decoration known by default is marked discovered the first time the screen opens.
            if (decoration.data.Status == KnowledgeStatus.UNDISCOVERED && decoration.data._knownByDefault)
            {
                decoration.data.SetStatus(KnowledgeStatus.DISCOVERED, false);
            }
            // Undiscovered decorations are left out, so they can't be browsed or bought.
            if (decoration.data.Status != KnowledgeStatus.UNDISCOVERED)
            {
                _decorations.Add(decoration);
            }
        }
    }

    public override BoatStructureDecoration GetSelectedItem()
    {
        // Null when the list is empty.
        return _index < _decorations.Count ? _decorations[_index] : null;
    }

    protected override void UpdateDisplay(Vector2 inputDirection, InputType input)
    {
        base.UpdateDisplay(inputDirection, input);
        switch (GetInputDirection(inputDirection))
        {
            case InputDirection.LEFT:
            case InputDirection.UP:
                // Left/up and right/down step through the list without wrapping; with an empty
                // list the index stays 0.
                _index = Mathf.Max(_index - 1, 0);
                break;
            case InputDirection.RIGHT:
            case InputDirection.DOWN:
                _index = Mathf.Clamp(_index + 1, 0, Mathf.Max(_decorations.Count - 1, 0));
                break;
        }
        // Either the accept input or the UI apply input acts on the current selection.
        if (input == _acceptInput || input == InputType.UI_APPLY)
        {
            Apply(GetSelectedItem());
        }
    }

    private void Apply(BoatStructureDecoration decoration)
    {
        if (decoration == null)
        {
            return;
        }
        // A bought decoration is toggled between shown and hidden at no cost.
        if (decoration._hasBeenPurchased)
        {
            decoration._isCurrentlyVisible = !decoration._isCurrentlyVisible;
            decoration._decoration.SetActive(decoration._isCurrentlyVisible);
            return;
        }
        // Both glims and items are checked before anything is taken, so a refused purchase changes
        // nothing.
        if (GameUtil.CurrencyManager.currency < decoration.GetGlimCost() || !GameUtil.MainInventory.MeetInventoryRequirement(decoration))
        {
            AudioManager.PlaySound("UI", "Invalid_Action");
            return;
        }
        // Pays the glims, then removes each required item stack from the main inventory.
        GameUtil.CurrencyManager.currency -= decoration.GetGlimCost();
        foreach (ItemStack itemStack in decoration.GetItemRequirements())
        {
            GameUtil.MainInventory.RemoveItem(itemStack.Item, itemStack.Quantity, false);
        }
        decoration._hasBeenPurchased = true;
        decoration._hasBeenBoughtOnce = true;
        decoration._isCurrentlyVisible = true;
        decoration._decoration.SetActive(true);
        // Only a decoration with a flag sets one on purchase.
        if (decoration.data._addFlag != GameFlag.NONE)
        {
            GameFlagManager.GetInstance().AddFlag(decoration.data._addFlag);
        }
        if (_improveBuildingParticles != null)
        {
            _improveBuildingParticles.transform.position = decoration._decoration.transform.position;
            _improveBuildingParticles.Play();
        }
        AudioManager.PlaySound("UI", "Action");
    }
}
