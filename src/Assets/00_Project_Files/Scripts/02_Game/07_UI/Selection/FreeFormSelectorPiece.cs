/*
 * Moves a highlight by index over a list of SelectablePiece entries, driven by directional inputs
 * and, optionally, by the mouse. Left and right step one index at a time. With grid controls, up
 * and down step by stride, treating the list as rows of stride entries. Select is the single path
 * that changes the highlight: it returns the previous piece to Normal and sets the new one to
 * Hovered. Losing focus clears the highlight but keeps currentIndex, so the next focus restores
 * it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class FreeFormSelectorPiece : SelectorPiece
{
    public int _defaultIndex;
    public bool _resetOnShow;
    public MouseBehaviour mouseBehaviour;
    public UnityEngine.EventSystems.BaseRaycaster mouseRaycaster;

    [System.Serializable]
    public class Controls
    {
        public ConfigurableInput right;
        public ConfigurableInput left;
        public bool gridControls;
        public int stride;
        public ConfigurableInput up;
        public ConfigurableInput down;
        /// <summary>
        /// A directional input must exceed this value before it moves the selection.
        /// </summary>
        public float threshold = 0.6f;
    }
    
    public List<SelectablePiece> _selectables = new List<SelectablePiece>();

    public int currentIndex { get; private set; }

    [HideInInspector] public bool _firstSelect = false;
    
    public Controls _controls;

    protected override void Init()
    {
        base.Init();
        this.Select(_defaultIndex);
    }

    protected override void OnShown()
    {
        base.OnShown();
        if (_resetOnShow)
        {
            ResetSelection();
        }
    }

    protected override void OnFocused()
    {
        base.OnFocused();
        // _firstSelect is true only for the duration of this Select call.
        _firstSelect = true;
        Select(currentIndex);
        _firstSelect = false;
    }

    protected override void OnFocusLost()
    {
        base.OnFocusLost();
        if (selectedPiece == null) return;
        selectedPiece.SetState(SelectablePiece.SelectionState.Normal, false);
        selectedPiece = null;
    }
    
    private Vector2 lastMousePosition;

    protected override void UpdateFocused()
    {
        base.UpdateFocused();
        // Mouse movement since the last focused frame; lastMousePosition is updated at the end of
        // every focused frame.
        Vector2 movement = (Vector2) Input.mousePosition - lastMousePosition;
        if (mouseRaycaster != null)
        {
            // Hover selects only after the cursor has moved, so a resting cursor does not pull the
            // highlight back after keyboard or pad navigation.
            if (activeController.IsUsingKeyboardAndMouse() && mouseRaycaster != null && movement.sqrMagnitude > 0.1f && mouseBehaviour == MouseBehaviour.SelectOnHover)
            {
                SelectablePiece selectablePiece = activeController.GetMousedOverComponent<SelectablePiece>(mouseRaycaster);
                if (selectablePiece != null && _selectables.Contains(selectablePiece) && selectedPiece != selectablePiece)
                {
                    Select(_selectables.IndexOf(selectablePiece));
                }
            }

            if (Input.GetMouseButtonDown(0) && mouseBehaviour == MouseBehaviour.SelectOnClick)
            {
                SelectablePiece selectablePiece = activeController.GetMousedOverComponent<SelectablePiece>(mouseRaycaster);
                if (selectablePiece != null && _selectables.Contains(selectablePiece) && selectedPiece != selectablePiece)
                {
                    Select(_selectables.IndexOf(selectablePiece));
                }
            }
        }
        
        if (_controls.right.GetInput(activeController) > _controls.threshold && _controls.right.GetInputPositive(activeController, true) && currentIndex < _selectables.Count - 1)
        {
            Select(currentIndex + 1);
        }

        if (_controls.left.GetInput(activeController) > _controls.threshold && _controls.left.GetInputPositive(activeController, true) && currentIndex > 0)
        {
            Select(currentIndex - 1);
        }

        if (_controls.gridControls)
        {
            // Example: with stride 4 and 10 pieces, down is allowed from index 5 or lower, so 5
            // moves to 9. Index 6 would reach 10 and is blocked. Up needs index 4 or higher.
            if (_controls.down.GetInput(activeController) > _controls.threshold && _controls.down.GetInputPositive(activeController, true) && currentIndex <= _selectables.Count - _controls.stride - 1)
            {
                Select(currentIndex + _controls.stride);
            }

            if (_controls.up.GetInput(activeController) > _controls.threshold && _controls.up.GetInputPositive(activeController, true) && currentIndex >= _controls.stride)
            {
                Select(currentIndex - _controls.stride);
            }    
        }

        lastMousePosition = Input.mousePosition;
    }

    /// <summary>
    /// Expects at least one selectable; out-of-range indexes are clamped, so 12 with 10 pieces
    /// becomes 9.
    /// </summary>
    public void Select(int index)
    {
        index = Mathf.Clamp(index, 0, this._selectables.Count - 1);
        if (selectedPiece != null)
        {
            selectedPiece.SetState(SelectablePiece.SelectionState.Normal, false);
        }
        _selectables[index].SetState(SelectablePiece.SelectionState.Hovered, false);
        currentIndex = index;
        selectedPiece = _selectables[index];
    }

    public void AddSelectablePiece(SelectablePiece piece)
    {
        if (!_selectables.Contains(piece))
        {
            _selectables.Add(piece);
        }
    }

    /// <summary>
    /// Removing a piece leaves currentIndex and selectedPiece unchanged.
    /// </summary>
    public void RemoveSelectablePiece(SelectablePiece piece)
    {
        if (_selectables.Contains(piece))
        {
            _selectables.Remove(piece);
        }
    }

    public override void ResetSelection()
    {
        _firstSelect = true;
        Select(_defaultIndex);
        _firstSelect = false;
    }

}
