/*
 * Lets a player pick items from a snapping grid into a fixed row of slots and undo those picks.
 * _selectedIndices holds one entry per slot, either the grid index placed there or -1 when the
 * slot is empty. _selectedIndicesOrder lists filled slots in pick order, so the back button can
 * undo the latest pick. Picks are shown only through image alpha: a picked grid item dims to 0.4
 * and its slot shows at full alpha.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TestUIMockupController : MonoBehaviour
{
    public SnapScrollRect _mainItemGrid;
    public List<ItemStackDisplayComponent> _secondInventorySlots = new List<ItemStackDisplayComponent>();

    public bool _reselctingItemRemovesIt;
    public bool _backButtonRemovesItems;

    public ConfigurableInput _selectItem;
    public ConfigurableInput _backButton;

    private List<int> _selectedIndices = new List<int>();
    private LinkedList<int> _selectedIndicesOrder = new LinkedList<int>();

    private BaseController _controller;

    private void Awake()
    {
        _controller = GameUtil.MainPlayerController;

        // Slot tracking is sized once here, so slots added to the list later are never filled.
        for (int i = 0; i < _secondInventorySlots.Count; ++i)
        {
            _selectedIndices.Add(-1);
        }
    }

    private void Update()
    {
        //Pick item
        if (_selectItem.GetInputPositive(_controller, true))
        {
            // Checks whether the highlighted grid item already sits in a slot. A hit may remove
            // it, and a miss tries to add it.
            int slot = _selectedIndices.IndexOf(_mainItemGrid.currentIndex);
            
            if (slot >= 0)
            {
                if (_reselctingItemRemovesIt)
                {
                    DeselectItem(slot);
                }
            }
            else
            {
                SelectItem(_mainItemGrid.currentIndex);
            }
        }

        //Deselect last item on back
        if(_backButton.GetInputPositive(_controller, true) &&
            _selectedIndicesOrder.Count > 0 &&
            _backButtonRemovesItems )
        {
            // Example with three slots: picking grid items 5 and 9 gives [5, 9, -1] with order [0,
            // 1], and back then clears slot 1, leaving [5, -1, -1].
            DeselectItem(_selectedIndicesOrder.Last.Value);
        }
    }

    private void DeselectItem(int stationIndex)
    {
        int gridIndex = _selectedIndices[stationIndex];

        ItemStackDisplayComponent c = _mainItemGrid._content.GetChild(gridIndex).GetComponent<ItemStackDisplayComponent>();

        if(c != null)
        {
            Color color = c.displayImage.color;
            color.a = 1f;
            c.displayImage.color = color;
        }

        ItemStackDisplayComponent c2 = _secondInventorySlots[stationIndex];
        if(c2 != null)
        {
            Color color = c2.displayImage.color;
            color.a = 0f;
            c2.displayImage.color = color;
        }

        _selectedIndices[stationIndex] = -1;
        _selectedIndicesOrder.Remove(stationIndex);
    }

    private void SelectItem(int gridIndex)
    {
        // The lowest empty slot is taken. If slot 0 is cleared while slots 1 and 2 are filled, the
        // next pick goes into slot 0 yet comes last in the undo order.
        int stationIndex = _selectedIndices.IndexOf(-1);
        
        // -1 if we don't have any indices available.
        if (stationIndex < 0)
        {
            return;
        }

        ItemStackDisplayComponent c2 = _secondInventorySlots[stationIndex];
        
        if(c2 != null)
        {
            Color color = c2.displayImage.color; 
            color.a = 1f;
            c2.displayImage.color = color;
        }

        ItemStackDisplayComponent c = _mainItemGrid._content.GetChild(gridIndex).GetComponent<ItemStackDisplayComponent>();

        if(c != null)
        {
            Color color = c.displayImage.color;
            color.a = 0.4f;
            c.displayImage.color = color;
        }
        
        _selectedIndices[stationIndex] = gridIndex;
        _selectedIndicesOrder.AddLast(stationIndex);
    }
}
