/*
 * Lists the current boat's decorations as a scrollable strip of sprite tiles and shows the
 * selected one's name, description, glim cost and item requirements. It also previews the
 * selection on the boat itself by making its sprites blink. Init fills the list with decorations
 * that are discovered or known by default. OnFocused destroys the old tiles, rebuilds every view
 * and opens the widget. While the widget is open, Update moves a clamped index on arrow input,
 * buys on accept, and refreshes the tiles, text, cost and preview. Buying takes currency and
 * items, marks the decoration built and visible, and may raise a game flag. OnFocusLost restores
 * each decoration's opacity and its built or unbuilt visibility, then hides the widget.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BoatDecorationsDisplay : UIFocusPiece
{
    // regular menu widget
    // displays the component for building
    // each component can have 3 states
    // owned and built
    // locked until requirement met
    // ready to be built

    [SerializeField] public SnapScrollRect _snapScrollRect;

    [SerializeField] public TMP_Text _decorationName;
    [SerializeField] public TMP_Text _decorationDescription;
    [SerializeField] public GameObject _glimIcon;
    [SerializeField] public TMP_Text _glimCostText;
    [SerializeField] public Color _glimGoodColor;
    [SerializeField] public Color _glimBadColor;

    [SerializeField] public BoatDecorationDisplayComponent _boatDecorationDisplayComponentTemplate;
    [SerializeField] public RequirementDisplayComponent _requirementDisplayComponentTemplate;

    [SerializeField] public Transform _componentsHolder;

    [SerializeField] public Transform _requirementsHolder;

    public bool open { get; private set; }

    [SerializeField] public ConfigurableInput _accept;

    [SerializeField] public ConfigurableInput _up;
    [SerializeField] public ConfigurableInput _down;
    [SerializeField] public ConfigurableInput _left;
    [SerializeField] public ConfigurableInput _right;

    [SerializeField] public InputPromptControllerPiece _promptController;

    /// <summary>
    /// Position in _currentDecorations; navigation keeps it within 0 to Count-1.
    /// </summary>
    private int _currentIndex = 0;
    /// <summary>
    /// Read by CanInput together with _lastInputTime to decide whether a repeated input is let
    /// through.
    /// </summary>
    private InputType _lastInput = InputType.NONE;
    private float _lastInputTime = 0f;

    /// <summary>
    /// The decorations this widget offers, in display order; subclasses refill it from a different
    /// boat list.
    /// </summary>
    protected List<BoatStructureDecoration> _currentDecorations = new List<BoatStructureDecoration>();

    /// <summary>
    /// One tile per entry of _currentDecorations at the same index; spare tiles are kept but
    /// deactivated.
    /// </summary>
    protected List<BoatDecorationDisplayComponent> _decorationDisplays = new List<BoatDecorationDisplayComponent>();

    /// <summary>
    /// Pool of requirement rows reused between selections; rows beyond the selected decoration's
    /// requirement count are hidden.
    /// </summary>
    private List<RequirementDisplayComponent> _requirementDisplays = new List<RequirementDisplayComponent>();

    /// <summary>
    /// Builds the decoration list as soon as the component loads, so the list is filled before the
    /// widget is first focused.
    /// </summary>
    protected void Awake() 
    {
        Init();
    }

    protected override void Init()
    {
        base.Init();
        _currentDecorations.Clear();

        // A decoration is kept if it is anything other than UNDISCOVERED. An undiscovered one is
        // kept only when it is known by default, and in that case it is also marked DISCOVERED
        // permanently.
        foreach (BoatStructureDecoration decoration in GameUtil.BoatManager.CurrentBoat._upgrades)
        {
            if (decoration.data.Status != KnowledgeStatus.UNDISCOVERED)
            {
                _currentDecorations.Add(decoration);
            }
            else if (decoration.data._knownByDefault)
            {
                decoration.data.SetStatus(KnowledgeStatus.DISCOVERED);
                _currentDecorations.Add(decoration);
            }
        }
    }

    /// <summary>
    /// Public entry point that rebuilds the list from the boat's current decoration states.
    /// </summary>
    public void Initialize()
    {
        Init();
    }

    protected override void OnFocused()
    {
        // The old tiles must be cleared before RefreshAll starts new empty lists, otherwise the
        // previous tile objects would stay under the holders next to the new ones.
        ClearExistingContainers();
        _promptController.Focus(activeController);
        RefreshAll();
        gameObject.SetActive(true);
        open = true;
    }

    /// <summary>
    /// Blink lowers sprite alpha, so alpha is set back to 1 here. Unbuilt decorations that were
    /// only being previewed are then switched off again according to _isCurrentlyVisible.
    /// </summary>
    protected override void OnFocusLost()
    {
        RefreshAll();
        
        foreach (BoatStructureDecoration decoration in _currentDecorations)
        {
            SpriteRenderer[] renderers = decoration._decoration.GetComponentsInChildren<SpriteRenderer>();
            foreach (SpriteRenderer renderer in renderers)
            {
                renderer.color = new Color(renderer.color.r, renderer.color.g, renderer.color.b, 1);
            }

            if (!decoration._isCurrentlyVisible)
            {
                decoration._decoration.SetActive(false);
            }
            else 
            {
                decoration._decoration.SetActive(true);
            }
        }
        gameObject.SetActive(false);
        open = false;
    }

    /// <summary>
    /// Starts with fresh display lists and selects the first entry. At least one decoration is
    /// expected, because _currentDecorations[0] is read at the end.
    /// </summary>
    protected void RefreshAll()
    {
        _decorationDisplays = new List<BoatDecorationDisplayComponent>();
        _requirementDisplays = new List<RequirementDisplayComponent>();
        _currentIndex = 0;
        UpdateDecorations();
        UpdateDescription();
        UpdateCost();
        PreviewDecoration(_currentDecorations[_currentIndex]);
    }

    private void Update()
    {
        if(!open)
        {
            return;
        }

        // Orientation decides which arrow pair moves the selection: left and right for a
        // horizontal strip, down and up for a vertical one. The else-if chain handles at most one
        // direction per frame, in the order down, left, right, up.
        bool isHorizontal = _snapScrollRect._orientation == SnapScrollRect.Orientation.Horizontal;

        int index = _currentIndex;

        if(_down.GetInputPositive(activeController) && CanInput(_down.inputType))
        {
            if(isHorizontal)
            {
                // do nothing
            }
            else
            {
                // The clamp stops movement at the ends; for example, with 3 decorations, moving
                // forward from index 2 gives Clamp(3, 0, 2) = 2.
                _currentIndex = Mathf.Clamp(_currentIndex + 1, 0, _currentDecorations.Count-1);
            }
        }
        else if(_left.GetInputPositive(activeController) && CanInput(_left.inputType))
        {
            if(isHorizontal)
            {
                _currentIndex = Mathf.Clamp(_currentIndex - 1, 0, _currentDecorations.Count-1);
            }
            else
            {
                // do nothing
            }
        }
        else if(_right.GetInputPositive(activeController) && CanInput(_right.inputType))
        {
            if(isHorizontal)
            {
                _currentIndex = Mathf.Clamp(_currentIndex + 1, 0, _currentDecorations.Count-1);
            }
            else
            {
                // do nothing
            }
        }
        else if(_up.GetInputPositive(activeController) && CanInput(_up.inputType))
        {
            if(isHorizontal)
            {
                // do nothing
            }
            else
            {
                _currentIndex = Mathf.Clamp(_currentIndex - 1, 0, _currentDecorations.Count-1);
            }
        }

        if(_accept.GetInputPositive(activeController) && CanInput(_accept.inputType))
        {
            // Buying refreshes tiles, description and cost straight away so the new built state
            // shows in the same frame.
            BuyDecoration(_currentDecorations[_currentIndex]);
            UpdateDecorations();            
            UpdateDescription();
            UpdateCost();
        }

        // Refreshes and re-previews when the index changed. While the first entry is selected,
        // this also runs every frame even without input.
        if(index != _currentIndex || _currentIndex == 0)
        {
            UpdateDecorations();
            UpdateDescription();
            UpdateCost();
            PreviewDecoration(_currentDecorations[_currentIndex]);
        }
    }

    /// <summary>
    /// Gives the invalid-action sound and does nothing when the decoration can't be built.
    /// Otherwise it charges glim and items, then sets _hasBeenPurchased (blocks buying again),
    /// _isCurrentlyVisible (kept shown on the boat) and _hasBeenBoughtOnce (reveals a hidden
    /// decoration's real name and sprite).
    /// </summary>
    protected virtual void BuyDecoration(BoatStructureDecoration decoration)
    {
        if(!CanBuildDecoration(decoration))
        {
            AudioManager.PlaySound("UI", "Invalid_Action");
            return;
        }

        GameUtil.CurrencyManager.currency -= decoration.data._glimCost;
        foreach(ItemStack itemStack in decoration.data.GetItemRequirements())
        {
            GameUtil.MainInventory.RemoveItem(itemStack.Item, itemStack.Quantity);
        }
        decoration._hasBeenPurchased = true;

        decoration._isCurrentlyVisible = true;
        decoration._hasBeenBoughtOnce = true;
        decoration._decoration.SetActive(true);
        // Previewing after the decoration is marked visible resets every decoration, and it stops
        // the blinking because the bought one no longer counts as a preview.
        PreviewDecoration(decoration);

        if(decoration.data._addFlag != GameFlagEnum.NONE)
        {
            GameFlagManager.GetInstance().AddFlag(decoration.data._addFlag);
        }

        AudioManager.PlaySound("UI", "Action");
    }

    /// <summary>
    /// False if already purchased, if currency is below the glim cost, or if any required item is
    /// short. Equal amounts pass; for example, 50 glim against a cost of 50 is enough.
    /// </summary>
    protected virtual bool CanBuildDecoration(BoatStructureDecoration decoration)
    {
        if(decoration._hasBeenPurchased)
        {
            return false;
        }
        else if(GameUtil.CurrencyManager.currency < decoration.data._glimCost)
        {
            return false;
        }
        else 
        {
            foreach(ItemStack itemStack in decoration.data.GetItemRequirements())
            {
                if(!GameUtil.MainInventory.HasItemQuantity(itemStack.Item, itemStack.Quantity))
                {
                    return false;
                }
            }
            return true;
        }
    }

    private void UpdateDescription()
    {
        if(_currentIndex >= 0 && _currentIndex < _currentDecorations.Count)
        {
            BoatStructureDecoration decoration = _currentDecorations[_currentIndex];

            // A hidden decoration shows its hidden name and description until it has been bought
            // once.
            if(decoration.data._isHidden && !decoration._hasBeenBoughtOnce)
            {
                _decorationName.text = decoration.data._hiddenNameLOC;
                _decorationDescription.text = decoration.data._hiddenDescriptionLOC;
            }
            else 
            {
                _decorationName.text = decoration.data._nameLOC;
                _decorationDescription.text = decoration.data._descriptionLOC;
            }
        }
    }

    private void UpdateCost()
    {
        // With no valid selection, the cost icon, cost text and all requirement rows are hidden.
        if(_currentIndex < 0 || _currentIndex >= _currentDecorations.Count)
        {
            _glimIcon.gameObject.SetActive(false);
            _glimCostText.gameObject.SetActive(false);

            foreach(RequirementDisplayComponent requirementDisplayComponent in _requirementDisplays)
            {
                requirementDisplayComponent.gameObject.SetActive(false);
            }
        }
        else 
        {
            _glimIcon.gameObject.SetActive(true);
            _glimCostText.gameObject.SetActive(true);

            BoatStructureDecoration decoration = _currentDecorations[_currentIndex];
            
            // A built decoration shows BUILT in the bad colour and returns early, skipping the
            // requirement rows.
            if(decoration._hasBeenPurchased)
            {
                _glimCostText.text = "BUILT";
                _glimCostText.color = _glimBadColor;
                return;
            }
            else if(decoration.data._glimCost == 0 && decoration.data.GetItemRequirements().Count == 0)
            {
                _glimCostText.text = "FREE";
                _glimCostText.color = _glimGoodColor;
                return;
            }

            int itemCount = decoration.data.GetItemRequirements().Count;

            // difference holds the old pool size, so the loop adds only the missing rows; for
            // example, 1 existing row and 3 requirements adds 2. Each new row's local z is set to
            // 0 so it stays on the holder's plane.
            if(_requirementDisplays.Count < itemCount)
            {
                int difference = _requirementDisplays.Count;

                for(int i = 0; i < itemCount - difference; ++i)
                {
                    RequirementDisplayComponent newDisplayComponent = Instantiate<RequirementDisplayComponent>(_requirementDisplayComponentTemplate, _requirementsHolder);
                    _requirementDisplays.Add(newDisplayComponent);
                    newDisplayComponent.transform.localPosition = new Vector3(newDisplayComponent.transform.localPosition.x, newDisplayComponent.transform.localPosition.y, 0);
                }
            }

            // Shows held/needed, for example "40/50", drawn in the bad colour because 40 < 50.
            _glimCostText.text = GameUtil.CurrencyManager.currency.ToString() + "/" + decoration.data._glimCost.ToString();
            _glimCostText.color = GameUtil.CurrencyManager.currency >= decoration.data._glimCost ? _glimGoodColor : _glimBadColor;

            // Forces the layout around the icon and text to rebuild now, so it fits the new text
            // width in this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_glimIcon.transform.parent.GetComponent<RectTransform>());

            List<ItemStack> requirements = decoration.data.GetItemRequirements();

            for(int i = 0; i < _requirementDisplays.Count; ++i)
            {
                RequirementDisplayComponent component = _requirementDisplays[i];

                if(i >= requirements.Count)
                {
                    component.gameObject.SetActive(false);
                }
                else 
                {
                    component.gameObject.SetActive(true);
                    component.SetDisplay(requirements[i].Item, GameUtil.MainInventory.GetItemCount(requirements[i].Item), requirements[i].Quantity);
                }
            }
        }
    }

    private void UpdateDecorations()
    {
        // Grows the tile pool the same way as the requirement rows. Tiles past the decoration
        // count are deactivated, not destroyed.
        if(_decorationDisplays.Count < _currentDecorations.Count)
        {
            int difference = _decorationDisplays.Count;

            for(int i = 0; i < _currentDecorations.Count - difference; ++i)
            {
                BoatDecorationDisplayComponent newComponent = Instantiate<BoatDecorationDisplayComponent>(_boatDecorationDisplayComponentTemplate, _componentsHolder);
                _decorationDisplays.Add(newComponent);
                newComponent.transform.localPosition = new Vector3(newComponent.transform.localPosition.x, newComponent.transform.localPosition.y, 0);
            }
        }

        for(int i = 0; i < _decorationDisplays.Count; ++i)
        {
            BoatDecorationDisplayComponent component = _decorationDisplays[i];

            if(i >= _currentDecorations.Count)
            {
                component.gameObject.SetActive(false);
            }
            else 
            {
                // A hidden decoration shows its hidden sprite until it has been bought once.
                if(_currentDecorations[i].data._isHidden && !_currentDecorations[i]._hasBeenBoughtOnce)
                {
                    component._sprite.sprite = _currentDecorations[i].data._hiddenSprite;
                }
                else 
                {
                    component._sprite.sprite = _currentDecorations[i].data._sprite;
                }
                component.gameObject.SetActive(true);
            }
        }

        // The scroll rect is given the index of the tile, which can differ from _currentIndex when
        // inactive tiles come before it.
        int targetIndex = GetSelectedElementIndex();

        if(targetIndex < 0)
        {
            _snapScrollRect.DeselectAll();
        }
        else 
        {
            _snapScrollRect.GoTo(targetIndex, false);
        }
    }

    /// <summary>
    /// Turns _currentIndex, which counts active tiles only, into a tile index. For example, with
    /// tiles active, inactive, active and _currentIndex 1, activeCount reaches 2 at i = 2, so the
    /// result is 2. It returns -1 when no tile matches.
    /// </summary>
    private int GetSelectedElementIndex()
    {
        int activeCount = 0;

        for(int i = 0; i < _decorationDisplays.Count; ++i)
        {
            
            if(_decorationDisplays[i].gameObject.activeSelf)
            {
                ++activeCount;
            }

            if(_currentIndex == activeCount - 1)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Resets every decoration to full opacity, hides its hidden variant and shows or hides it by
    /// _isCurrentlyVisible. It then stops any blinking. A selected decoration that is not on the
    /// boat is shown, as its hidden variant if it is still secret, and its sprites blink; an
    /// already visible selection does not blink.
    /// </summary>
    protected virtual void PreviewDecoration(BoatStructureDecoration selectedDecoration)
    {
        if(_currentDecorations.Count > 0)
        {
            foreach(BoatStructureDecoration b in _currentDecorations)
            {
                SpriteRenderer[] rs = b._decoration.GetComponentsInChildren<SpriteRenderer>();
                foreach(SpriteRenderer r in rs)
                {
                    r.color = new Color(r.color.r, r.color.g, r.color.b, 1);
                }
                
                if(b._hiddenDecoration != null)
                {
                    b._hiddenDecoration.SetActive(false);
                }

                if(!b._isCurrentlyVisible)
                {
                    b._decoration.SetActive(false);
                }
                else 
                {
                    b._decoration.SetActive(true);
                }
            }

            StopAllCoroutines();

            if(!selectedDecoration._decoration.activeSelf && !selectedDecoration._isCurrentlyVisible)
            {
                SpriteRenderer[] selectedRenderers;

                if(selectedDecoration.data._isHidden && !selectedDecoration._hasBeenBoughtOnce)
                {
                    // A hidden decoration that has not been bought needs a _hiddenDecoration
                    // object here; the earlier null check applies only to the reset loop.
                    selectedDecoration._hiddenDecoration.SetActive(true);
                    selectedRenderers = selectedDecoration._hiddenDecoration.GetComponentsInChildren<SpriteRenderer>();
                }
                else 
                {
                    selectedDecoration._decoration.SetActive(true);
                    selectedRenderers = selectedDecoration._decoration.GetComponentsInChildren<SpriteRenderer>();
                }

                StopAllCoroutines();
                // Unity cannot start coroutines on an inactive GameObject, so the blink starts
                // only while the widget is active.
                if(gameObject.activeSelf)
                {
                    foreach(SpriteRenderer renderer in selectedRenderers)
                    {
                        StartCoroutine(Blink(renderer));
                        
                    }
                }
            }
        }
    }

    /// <summary>
    /// Keeps the sprite's colour but cycles its alpha forever until StopAllCoroutines or
    /// deactivation ends it. Mathf.PingPong(Time.time, 0.5) runs from 0 to 0.5 and back, so the
    /// alpha moves between 0.3 and 0.3 + 0.3 × 0.5 = 0.45.
    /// </summary>
    public IEnumerator Blink(SpriteRenderer image)
    {
        Color opaqueColor = new Color(image.color.r, image.color.g, image.color.b, 0.3f);
        Color visibleColor = new Color(image.color.r, image.color.g, image.color.b, 0.6f);
        while(true)
        {
            image.color = Color.Lerp(opaqueColor, visibleColor, Mathf.PingPong( Time.time, 0.5f));
            yield return null;
        }
    }

    /// <summary>
    /// A different input than the last one always passes; the same input passes only after more
    /// than 0.17 seconds.
    /// </summary>
    private bool CanInput(InputType input)
    {
        if(input != _lastInput)
        {
            return true;
        }

        float timeDiff = Time.time - _lastInputTime;
        return timeDiff > 0.17f;
    }

    private void ClearExistingContainers()
    {
        // Each child is detached before Destroy because Destroy takes effect at the end of the
        // frame. Without the detach, childCount would not drop and the loop would never end.
        while(_componentsHolder.childCount > 0)
        {
            Transform child = _componentsHolder.GetChild(0);
            child.SetParent(null);
            Destroy(child.gameObject);
        }

        while(_requirementsHolder.childCount > 0)
        {
            Transform child = _requirementsHolder.GetChild(0);
            child.SetParent(null);
            Destroy(child.gameObject);
        }
    }
}
