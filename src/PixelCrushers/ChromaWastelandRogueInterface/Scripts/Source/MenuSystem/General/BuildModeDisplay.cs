/*
 * Drives a build menu that shows building categories as tabs, each tab's buildings as a grid, and
 * the selected building's name, description and cost. Two indices hold the selection:
 * _currentTabIndex picks the TabInfo, and _currentElementIndex counts among the visible grid
 * displays. Every input path changes those indices and then runs the same refresh chain:
 * UpdateTabs, UpdateElements, UpdateDescription, UpdateCost, UpdateGridSize. The chain must run in
 * that order, because later steps read the active flags that UpdateElements sets. Activating a
 * building that passes the build checks loads its scene additively and passes the first root
 * BoatStructure found to OnComponentSpawned. Display components are pooled: each list grows to the
 * largest count needed, and surplus entries are hidden rather than destroyed.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;



/// <summary>
/// One category tab in the build menu, set up in the inspector, together with the buildings listed
/// under it.
/// </summary>
[System.Serializable]
public class TabInfo
{
    /// <summary>
    /// Shown as the heading text when no grid element is selected in this tab.
    /// </summary>
    public LocalizedString _key;
    /// <summary>
    /// Shown as the body text when no grid element is selected in this tab.
    /// </summary>
    public LocalizedString _description;
    public Sprite _enableSprite;
    public Sprite _selectedSprite;
    /// <summary>
    /// Null entries are removed in InitializeDisplay, and the list is sorted with
    /// BoatComponentDataComparer each time the menu opens, so the grid order follows that comparer.
    /// </summary>
    public List<BoatComponentData> _data;
}

/// <summary>
/// Runs the build-mode menu on top of BaseDisplay, which supplies opening, closing, input dispatch
/// and the controller used for mouse lookups.
/// </summary>
public class BuildModeDisplay : BaseDisplay<BoatComponentData>
{
    [SerializeField]
    public List<TabInfo> _tabsInfo = new List<TabInfo>();

    public SnapScrollRect _gridScrollRect;
    public InputPromptControllerPiece _promptsController;

    public InputType _acceptInput = InputType.ACTION_ACCEPT;
    public InputType _cancelInput = InputType.ACTION_CANCEL;

    public InputType _leftCategory = InputType.CHANGE_TAB_LEFT;
    public InputType _rightCategory = InputType.CHANGE_TAB_RIGHT;
    /// <summary>
    /// Toggles a pinned building quest for the selected element rather than building it.
    /// </summary>
    public InputType _pinBuilding = InputType.UI_SUBMIT;


    /// <summary>
    /// Colour of the glim cost text when current currency covers the cost; _glimBadColor is used
    /// otherwise.
    /// </summary>
    public Color _glimGoodColor;
    public Color _glimBadColor;

    /// <summary>
    /// Pooled tab displays, matched by index to _tabsInfo; UpdateTabs adds entries until the counts
    /// match.
    /// </summary>
    private List<BuildingCategoryDisplayComponent> _tabDisplays = new List<BuildingCategoryDisplayComponent>();
    /// <summary>
    /// Pooled grid cells shared by all tabs; the pool grows to the largest tab shown so far, and
    /// cells past the current tab's count are deactivated.
    /// </summary>
    private List<BoatElementDisplayComponent> _elementDisplays = new List<BoatElementDisplayComponent>();
    /// <summary>
    /// Pooled requirement rows, grown on demand by UpdateCost and hidden when unused.
    /// </summary>
    private List<RequirementDisplayComponent> _requirementDisplays = new List<RequirementDisplayComponent>();

    public BaseRaycaster mouseRaycaster;
    public GameObject pinPromptOn;
    public GameObject pinPromptOff;
    public GameObject unpinPrompt;
    public GameObject buildPrompt;
    public GameObject buildPromptOff;
    public TMP_Text _elementName;
    public TMP_Text _elementDescription;
    
    public string _undiscoveredName;
    public string _undiscoveredDescription;
    public Sprite _undiscoveredSprite;
    public string _undiscoveredGlimRequirementsText;
    public LocalizedString _isUniqueText;

    public LocalizedString _isFreeText;
    public LocalizedString _isUnknownText;
    public GameObject _glimIcon;
    public TMP_Text _glimCostText;
    
    public BuildingCategoryDisplayComponent _tabDisplayComponentTemplate;
    public BoatElementDisplayComponent _boatElementDisplayComponentTemplate;
    public RequirementDisplayComponent _requirementDisplayComponentTemplate;
    
    public Transform _tabsHolder;
    public Transform _elementsHolder;
    public Transform _requirementsHolder;
    public GameObject _requirementsUniqueText;

    /// <summary>
    /// When set, Update skips mouse and prompt handling and UpdateDisplay ignores all input.
    /// </summary>
    [HideInInspector]
    public bool disableControls;

    /// <summary>
    /// Set when a build starts so a second activation cannot start another scene load; it is
    /// cleared only when the menu opens again.
    /// </summary>
    public bool _isWaitingForBuildindSpawn;

    private int _currentTabIndex;
    /// <summary>
    /// Position among the active grid cells, not a raw list index; GetSelectedElementIndex converts
    /// it. A negative value makes directional input move across the tabs instead of the grid.
    /// </summary>
    private int _currentElementIndex;
    /// <summary>
    /// Grid size worked out by UpdateGridSize from the GridLayoutGroup constraint;
    /// UpdateWithDirection uses these counts to move between rows.
    /// </summary>
    private int _rowCount;
    private int _columnCount;
    /// <summary>
    /// Set by a tab change so the next UpdateElements jumps the scroll view straight to the
    /// selection; it is cleared after one use.
    /// </summary>
    private bool _nextSelectInstant;

    protected override void OnDisplayOpened()
    {
        // Sorting happens on every open, so the grid order stays consistent even if tab data
        // changed while the menu was closed.
        BoatComponentDataComparer comparer = new BoatComponentDataComparer();

        foreach (var tab in _tabsInfo)
        {
            tab._data.Sort(comparer);
        }

        // The whole view is refreshed before the event subscriptions and base opening, so the
        // first frame shows current data.
        UpdateTabs();
        UpdateElements();
        UpdateDescription();
        UpdateCost();
        UpdateGridSize();
        UpdateTabNotifications();

        // Each of these subscriptions has a matching removal in OnDisplayClosed; both must change
        // together or the handlers will keep running after close.
        GameUtil.SeenObjectsManager.NewBuildingSeen += OnNewBuildingSeen;
        GameUtil.BoatManager.BoatChanged += TogglePrompts;

        // Clears a build lock that may still be set from an earlier session, so building works
        // again after reopening.
        _isWaitingForBuildindSpawn = false;
        
        base.OnDisplayOpened();
        _promptsController.Focus(tempHackController);
        TogglePrompts();
    }

    /// <summary>
    /// Only the tab badges depend on which buildings have been seen, so only they are refreshed
    /// here.
    /// </summary>
    private void OnNewBuildingSeen(BoatBuildingData building)
    {
        UpdateTabNotifications();
    }

    protected override void OnDisplayClosed()
    {
        base.OnDisplayClosed();
        _promptsController.UnFocus();
        GameUtil.SeenObjectsManager.NewBuildingSeen -= OnNewBuildingSeen;
        GameUtil.BoatManager.BoatChanged -= TogglePrompts;
    }

    protected override void InitializeDisplay()
    {
        foreach (var tab in _tabsInfo)
        {
            tab._data.RemoveAll(p => p == null); // This is to account for statics, these are dictionary formated, not list, so i need to remove nulls manually
        }

        // Removes any tab, grid and requirement objects already under the holders before the pools
        // are filled again.
        ClearExistingContainers();

        _currentTabIndex = 0;
        _currentElementIndex = 0;

        UpdateTabs();
        UpdateElements();
        UpdateDescription();
        UpdateCost();

        UpdateGridSize();
        
        base.InitializeDisplay();
    }

    private void Update()
    {
        // Resets Unity's transform change flag each frame, so the next frame reports only new
        // changes to the grid holder.
        if(_elementsHolder.transform.hasChanged)
        {
            _elementsHolder.transform.hasChanged = false;
        }

        // Mouse handling and prompt refresh run only while the menu is open, a controller is
        // assigned and controls are not disabled.
        if(_isOpened && tempHackController != null && !disableControls)
        {
            UpdateMouseInput();
            TogglePrompts();
        }
    }

    /// <summary>
    /// Updates the build and pin prompt icons for the selected grid cell. It runs every frame from
    /// Update and also on BoatManager.BoatChanged. It does nothing when no cell is selected.
    /// </summary>
    private void TogglePrompts()
    {
        int selectedIndex = GetSelectedElementIndex();

        if (selectedIndex < 0)
        {
            return;
        }

        BoatElementDisplayComponent elementDisplay = _elementDisplays[selectedIndex];
      
        if(elementDisplay != null)
        {
            // Exactly one of each prompt pair is active at a time: build or build-off, and one of
            // pin, pin-off or unpin.
            if (CanActivateSelectedItem())
            {
                buildPrompt.SetActive(true);
                buildPromptOff.SetActive(false);
            }
            else
            {
                buildPrompt.SetActive(false);
                buildPromptOff.SetActive(true);
            }


            // An already pinned building always shows the unpin prompt, whether or not it could be
            // pinned again.
            if (GameUtil.PinnedBuildingQuestManager.HasPinnedQuest(elementDisplay._data.scene.Name))
            {
                pinPromptOn.SetActive(false);
                pinPromptOff.SetActive(false);
                unpinPrompt.SetActive(true);
            }
            else
            {
                if (GameUtil.PinnedBuildingQuestManager.CanPinQuest(elementDisplay._data))
                {
                    pinPromptOn.SetActive(true);
                    pinPromptOff.SetActive(false);
                    unpinPrompt.SetActive(false);
                }
                else
                {
                    pinPromptOn.SetActive(false);
                    pinPromptOff.SetActive(true);
                    unpinPrompt.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Shows a tab's badge when at least one of its buildings is not yet seen and not in the
    /// Unknown status. Unknown buildings never raise a badge. The loop stops at the first match.
    /// </summary>
    protected void UpdateTabNotifications()
    {
        for(int tabIndex = 0; tabIndex < _tabDisplays.Count; tabIndex++)
        {
            bool hasNotification = false;

            // The loop variable is typed BoatBuildingData, so each entry is cast to that type as
            // it is read.
            foreach (BoatBuildingData element in _tabsInfo[tabIndex]._data)
            {
                if (element == null) continue;

                if (!GameUtil.SeenObjectsManager.IsBuildingSeen(element) && element.Status != BoatComponentData.ComponentStatus.Unknown)

                {
                    hasNotification = true;
                    break;
                }
            }

            // The badge object is optional on the tab template; a tab without one is skipped.
            if(_tabDisplays[tabIndex]._notification)
            {
                _tabDisplays[tabIndex]._notification.gameObject.SetActive(hasNotification);
            }
        }
    }

    protected override void UpdateDisplay(Vector2 inputDirection, InputType input)
    {
        if(disableControls)
        { return; }

        base.UpdateDisplay(inputDirection, input);

        // A non-NONE direction is treated as grid or tab navigation. Only NONE passes the discrete
        // input (tab change, accept, cancel, pin) on to UpdateWithInput.
        InputDirection direction = GetInputDirection(inputDirection);

        if(direction == InputDirection.NONE)
        {
            UpdateWithInput(input);
        }
        else
        {
            UpdateWithDirection(direction);
        }

        // Navigation may change the tab or the cell, so the full refresh chain runs after any
        // input.
        UpdateTabs();
        UpdateElements();
        UpdateDescription();
        UpdateCost();

        UpdateGridSize();
    }

    /// <summary>
    /// Starts building the selected element. The element's _pressed event fires, a coroutine loads
    /// its scene, and an action sound plays. If the build checks fail or a build is already
    /// pending, an invalid-action sound plays instead.
    /// </summary>
    public override void ActivateSelectedItem()
    {
        base.ActivateSelectedItem();

        int selectedIndex = GetSelectedElementIndex();

        if (selectedIndex < 0)
        {
            return;
        }

        BoatElementDisplayComponent elementDisplay = _elementDisplays[selectedIndex];

        if (elementDisplay != null)
        {
            // The lock is set before the coroutine starts, so a second press during the async load
            // is rejected.
            if (CanActivateSelectedItem() && !_isWaitingForBuildindSpawn)
            {              
                _isWaitingForBuildindSpawn = true;
                elementDisplay._pressed.Invoke();

                StartCoroutine(ActivateSelectedItemAsync());
                AudioManager.PlaySound("UI", "Action");
            }
            else
            {
                AudioManager.PlaySound("UI", "Invalid_Action");
            }
        }
    }

    /// <summary>
    /// True only for a first-one-free building whose scene name has never been built before. It
    /// reads the current selection, so a selection must exist.
    /// </summary>
    private bool IsSelectedItemFree()
    {
        BoatComponentData selectedItem = GetSelectedItem();

        if(selectedItem._isFirstOneFree && !GameUtil.BoatManager.HasBuildingBeenBuiltBefore(selectedItem.scene.Name))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Destroy takes effect only at the end of the frame. Each child is detached first so
    /// childCount drops right away; otherwise these while loops would never end.
    /// </summary>
    private void ClearExistingContainers()
    {
        while (_tabsHolder.childCount > 0)
        {
            Transform child = _tabsHolder.GetChild(0);
            child.SetParent(null);
            GameObject.Destroy(child.gameObject);
        }

        while (_elementsHolder.childCount > 0)
        {
            Transform child = _elementsHolder.GetChild(0);
            child.SetParent(null);
            GameObject.Destroy(child.gameObject);
        }

        while (_requirementsHolder.childCount > 0)
        {
            Transform child = _requirementsHolder.GetChild(0);
            child.SetParent(null);
            GameObject.Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Checks whether a building can be built, using the current selection when no data is given.
    /// The checks run in order. Unknown status blocks it unless the debug unlock flag is set. A
    /// unique building already on the boat is blocked. A first-free building never built before
    /// passes without any cost check. Otherwise currency must be at least the glim cost and the
    /// main inventory must hold every required item quantity. For example, 120 currency against a
    /// cost of 150 returns false before items are checked.
    /// </summary>
    private bool CanActivateSelectedItem(BoatComponentData data = null)
    {
        if (data == null)
        {
            data = GetSelectedItem();
        }

        if(data.Status == BoatComponentData.ComponentStatus.Unknown && !GameFlagManager.GetInstance().HasFlag(GameFlag.DEBUG_UNLOCK_ALL_BUILDINGS))
        {
            return false;
        }

        if(data._isUnique && GameUtil.BoatManager.HasBuilding(data.scene.Name))
        {
            return false;
        }

        if(data._isFirstOneFree && !GameUtil.BoatManager.HasBuildingBeenBuiltBefore(data.scene.Name))
        {
            return true;
        }

        if (GameUtil.CurrencyManager.currency >= data.GetGlimCost())
        {
            List<ItemStack> itemStacks = data.GetItemRequirements();

            foreach (ItemStack item in itemStacks)
            {
                if (!GameUtil.MainInventory.HasItemQuantity(item.Item, item.Quantity))
                {
                    return false;
                }
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Handler for SceneManager.sceneLoaded while a build scene is loading. It scans the loaded
    /// scene's root objects and passes only the first BoatStructure found to OnComponentSpawned. A
    /// scene with no BoatStructure triggers nothing.
    /// </summary>
    void SceneLoaded(Scene scene, LoadSceneMode mode)
    {
        for(int i = 0; i < scene.rootCount; i++)
        {
            BoatStructure structure = scene.GetRootGameObjects()[i].GetComponent<BoatStructure>();

            if (structure != null)
            {
                ActionDelegateOverride.Invoke(OnComponentSpawned, structure);
                return;
            }
        }
    }

    /// <summary>
    /// The selection is read before the first yield, so it is captured at the moment StartCoroutine
    /// is called. SceneLoaded is subscribed before the load begins, so the handler is in place when
    /// sceneLoaded fires, and it is removed once the load completes.
    /// </summary>
    IEnumerator ActivateSelectedItemAsync()
    {
        BoatComponentData data = GetSelectedItem();

        Debug.Log("Loading scene for " + (string) data.scene);

        SceneManager.sceneLoaded += SceneLoaded;
        yield return SceneManager.LoadSceneAsync((string) data.scene, LoadSceneMode.Additive);
        SceneManager.sceneLoaded -= SceneLoaded;
    }

    /// <summary>
    /// Returns the data behind the selected visible cell, or null when _currentElementIndex does
    /// not match any active cell.
    /// </summary>
    public override BoatComponentData GetSelectedItem()
    {
        int index = GetSelectedElementIndex();

        if(index >= 0)
        {
            return _elementDisplays[index]._data;
        }

        return null;
    }

    /// <summary>
    /// Grows the tab pool until it matches _tabsInfo, then applies each tab's sprites. The tab at
    /// _currentTabIndex gets the selected event and every other tab gets the normal event.
    /// </summary>
    private void UpdateTabs()
    {
        if(_tabDisplays.Count < _tabsInfo.Count)
        {
            int difference = _tabDisplays.Count;
            for(int i = 0; i < _tabsInfo.Count - difference; i++)
            {
                BuildingCategoryDisplayComponent displayComponent = GameObject.Instantiate<BuildingCategoryDisplayComponent>(_tabDisplayComponentTemplate, _tabsHolder);
                _tabDisplays.Add(displayComponent);

                // Sets the new instance's local z to 0 and keeps its x and y.
                displayComponent.transform.localPosition = new Vector3(displayComponent.transform.localPosition.x, displayComponent.transform.localPosition.y, 0);
            }
        }

        for(int i = 0; i < _tabDisplays.Count; i++)
        {
            _tabDisplays[i]._enabledSprite.sprite = _tabsInfo[i]._enableSprite;
            _tabDisplays[i]._selectedSprite.sprite = _tabsInfo[i]._selectedSprite;


            if (i == _currentTabIndex)
            {
                _tabDisplays[i]._selected.Invoke();
            }
            else
            {
                _tabDisplays[i]._normal.Invoke();
            }
        }
    }

    /// <summary>
    /// Fills the grid for the current tab. Cells beyond the tab's data count are deactivated, which
    /// also changes what GetElementsCount and GetSelectedElementIndex see. Unknown buildings use
    /// the undiscovered sprite. The optional can-build marker follows CanActivateSelectedItem for
    /// each cell's own data. Finally the scroll view moves to the selection, or clears its
    /// selection when there is none.
    /// </summary>
    private void UpdateElements()
    {
        TabInfo tabInfo = _tabsInfo[_currentTabIndex];

        if(_elementDisplays.Count < tabInfo._data.Count)
        {
            int difference = _elementDisplays.Count;
            for(int i = 0; i < tabInfo._data.Count - difference; i++)
            {
                BoatElementDisplayComponent displayComponent = GameObject.Instantiate<BoatElementDisplayComponent>(_boatElementDisplayComponentTemplate, _elementsHolder);
                _elementDisplays.Add(displayComponent);

                displayComponent.transform.localPosition = new Vector3(displayComponent.transform.localPosition.x, displayComponent.transform.localPosition.y, 0);
            }
        }

        for(int i = 0; i < _elementDisplays.Count; i++)
        {
            BoatElementDisplayComponent displayComponent = _elementDisplays[i];

            if(i >= tabInfo._data.Count)
            {
                displayComponent.gameObject.SetActive(false);
                continue;
            }

            BoatComponentData data = tabInfo._data[i];

            // A null entry leaves that cell's previous data and active state unchanged.
            if(data == null)
                continue;

            displayComponent._data = data;

            if (data.Status == BoatComponentData.ComponentStatus.Unknown)
            {
                displayComponent._sprite.sprite = _undiscoveredSprite;
            }
            else
            {
                displayComponent._sprite.sprite = data._componentSprite;
            }

            if(displayComponent._canBuild != null)
            {
                if (CanActivateSelectedItem(data))
                {
                    displayComponent._canBuild.SetActive(true);
                }
                else
                {
                    displayComponent._canBuild.SetActive(false);
                }
            }

            displayComponent.gameObject.SetActive(true);
        }

        int index = GetSelectedElementIndex();

        if(index < 0)
        {
            _gridScrollRect.DeselectAll();
        }
        else if(_nextSelectInstant)
        {
            _gridScrollRect.GoToInstant(index, false);
        }
        else
        {
            _gridScrollRect.GoTo(index, false);
        }

        _nextSelectInstant = false;
    }

    /// <summary>
    /// Writes the title and body text. An Unknown building shows the undiscovered placeholders. A
    /// known one shows its localized name and parsed description, then the first conditional name
    /// and the first conditional description whose condition is true replace them. With no
    /// selection, the current tab's key and description are shown.
    /// </summary>
    private void UpdateDescription()
    {
        int index = GetSelectedElementIndex();

        if(index >= 0)
        {
            BoatComponentData data = _elementDisplays[index]._data;

            if (data != null)
            {
                if (data.Status == BoatComponentData.ComponentStatus.Unknown)
                {
                    _elementName.text = _undiscoveredName;
                    _elementDescription.text = _undiscoveredDescription;
                }
                else
                {
                    _elementName.text = data._componentNameLOC;
                    _elementDescription.text = GameUtil.CylevoTextParser.Parse(data._componentDescriptionLOC);
                    
                    foreach(var pair in data._conditionalBoatNames)
                    {
                        if(pair.condition.Evaluate())
                        {
                            _elementName.text = pair.locString;
                            break;
                        }
                    }

                    foreach (var pair in data._conditionalBoatDescriptions)
                    {
                        if (pair.condition.Evaluate())
                        {
                            _elementDescription.text = pair.locString;
                            break;
                        }
                    }
                }


            }
        }
        else
        {
            _elementName.text = _tabsInfo[_currentTabIndex]._key;
            _elementDescription.text = _tabsInfo[_currentTabIndex]._description;
        }
    }

    /// <summary>
    /// Fills the cost area for the selected building. While the TEMP_BUILD_MODE_SECOND_ZIPLINE flag
    /// is set, the free text is always shown and the requirement list is hidden. Otherwise the
    /// display is chosen as follows: a free building shows the free text; a unique building already
    /// built shows the unique notices; any other known building shows glim and item requirements.
    /// Nothing selected, or an Unknown building, clears the area.
    /// </summary>
    public void UpdateCost()
    {
        if (GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_BUILD_MODE_SECOND_ZIPLINE))
        {
            _glimCostText.text = _isFreeText ;
            _glimCostText.gameObject.SetActive(true);
            _requirementsHolder.gameObject.SetActive(false);
        }
        else
        {
            // Every requirement row is hidden first, so rows left over from a building with more
            // requirements do not stay visible.
            for (int i = 0; i < _requirementDisplays.Count; i++)
            {
                _requirementDisplays[i].gameObject.SetActive(false);
            }

            int index = GetSelectedElementIndex();
            BoatComponentData data = index >= 0 ? _elementDisplays[index]._data : null;
            _requirementsUniqueText.gameObject.SetActive(false);
            _requirementsHolder.gameObject.SetActive(true);

            if (data != null && data.Status != BoatComponentData.ComponentStatus.Unknown && index >= 0)
            {
                if (IsSelectedItemFree())
                {
                    _glimCostText.text = _isFreeText;
                    _glimCostText.gameObject.SetActive(true);

                    return;
                }
                else if (data.Status == BoatComponentData.ComponentStatus.Unknown)
                {
                    _glimCostText.text = _isUnknownText;
                    _glimCostText.gameObject.SetActive(true);
                }
                else if (data._isUnique && GameUtil.BoatManager.HasBuilding(data.scene.Name))
                {
                    _glimCostText.text = _isUniqueText;
                    _glimCostText.gameObject.SetActive(true);
                    _requirementsUniqueText.gameObject.SetActive(true);
                    _requirementsHolder.gameObject.SetActive(false);

                    return;
                }
                else
                {
                    List<ItemStack> itemsStack = data.GetItemRequirements();
                    int totalCount = itemsStack.Count;

                    // The requirement pool grows by the shortfall. For example, 2 pooled rows and
                    // 5 requirements add 3 new rows.
                    if (_requirementDisplays.Count < totalCount)
                    {
                        int difference = _requirementDisplays.Count;
                        for (int i = 0; i < totalCount - difference; i++)
                        {
                            RequirementDisplayComponent displayComponent = GameObject.Instantiate<RequirementDisplayComponent>(_requirementDisplayComponentTemplate, _requirementsHolder);
                            _requirementDisplays.Add(displayComponent);

                            displayComponent.transform.localPosition = new Vector3(displayComponent.transform.localPosition.x, displayComponent.transform.localPosition.y, 0);
                        }
                    }

                    if (data.Status == BoatComponentData.ComponentStatus.Unknown)
                    {
                        _glimCostText.text = GameUtil.CurrencyManager.currency.ToString() + "/" + _undiscoveredGlimRequirementsText;
                        _glimCostText.gameObject.SetActive(true);
                    }
                    else if (data.GetGlimCost() > 0)
                    {
                        // Shows current currency over cost, such as "120/150", coloured bad
                        // because 120 is less than 150; the same values give the good colour once
                        // currency reaches 150.
                        _glimCostText.text = GameUtil.CurrencyManager.currency.ToString() + "/" + data.GetGlimCost().ToString();
                        _glimCostText.gameObject.SetActive(true);
                        _glimCostText.color = GameUtil.CurrencyManager.currency >= data.GetGlimCost() ? _glimGoodColor : _glimBadColor;
                    }
                    else
                    {
                        // A building with no glim cost hides both the glim icon and its text.
                        _glimIcon.SetActive(false);
                        _glimCostText.gameObject.SetActive(false);
                    }

                    for (int i = 0; i < totalCount; i++)
                    {
                        RequirementDisplayComponent displayComponent = _requirementDisplays[i];
                        displayComponent.gameObject.SetActive(true);

                        if (data.Status == BoatComponentData.ComponentStatus.Unknown)
                        {
                            displayComponent.SetUnknownDisplay();
                        }
                        else
                        {
                            // Each row is given the item, the count held in the main inventory and
                            // the quantity required.
                            displayComponent.SetDisplay(itemsStack[i].Item, GameUtil.MainInventory.GetItemCount(itemsStack[i].Item), itemsStack[i].Quantity);
                        }
                    }

                    for (int i = 0; i < totalCount; i++)
                    {
                        _requirementDisplays[i].gameObject.SetActive(true);
                    }
                }
            }
            else
            {
                _glimCostText.text = "";
                _glimIcon.SetActive(false);

                for (int i = 0; i < _requirementDisplays.Count; i++)
                {
                    _requirementDisplays[i].gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Derives rows and columns from the grid's GridLayoutGroup and the number of active cells.
    /// With a fixed column count of 3 and 7 active cells, rows come out as ceil(7/3) = 3. A
    /// Flexible constraint returns early, leaving both counts at 0.
    /// </summary>
    private void UpdateGridSize()
    {
        _rowCount = 0;
        _columnCount = 0;

        GridLayoutGroup group = _elementsHolder.GetComponent<GridLayoutGroup>();

        switch(group.constraint)
        {
            case GridLayoutGroup.Constraint.Flexible:
                return;
            case GridLayoutGroup.Constraint.FixedColumnCount:
                _columnCount = group.constraintCount;
                break;
            case GridLayoutGroup.Constraint.FixedRowCount:
                _rowCount = group.constraintCount;
                break;
        }

        int total = GetElementsCount();

        if(_rowCount == 0)
        {
            _rowCount = Mathf.CeilToInt((float) total /  (float) _columnCount);
        }
        else if(_columnCount == 0)
        {
            _columnCount = Mathf.CeilToInt((float) total / (float) _rowCount);
        }
    }

    /// <summary>
    /// Counts only active cells, so pooled cells hidden for a shorter tab are excluded.
    /// </summary>
    private int GetElementsCount()
    {
        int total = 0;

        foreach(var element in _elementDisplays)
        {
            if(element.gameObject.activeSelf)
            {
                total++;
            }
        }

        return total;
    }

    /// <summary>
    /// Turns _currentElementIndex, a position among active cells, into a list index. For example,
    /// with cells active, inactive, active and _currentElementIndex 1, the second active cell is
    /// found at list index 2. It returns -1 when the position is negative or past the last active
    /// cell.
    /// </summary>
    private int GetSelectedElementIndex()
    {
        int visibleIndex = 0;

        for(int i = 0; i < _elementDisplays.Count; i++)
        {
            if (_elementDisplays[i].gameObject.activeSelf)
            {
                visibleIndex++;
            }

            if (_currentElementIndex == visibleIndex - 1 && _currentElementIndex >= 0)
            {
                return i;
            }
        }

        return -1;
    }
    /// <summary>
    /// Cursor position from the previous UpdateMouseInput call, used to tell whether the mouse
    /// moved.
    /// </summary>
    Vector2 lastMousePosition;

    /// <summary>
    /// Handles mouse hover and clicks over the menu, and only when a raycaster is assigned. Hover
    /// selects a cell, but only when keyboard and mouse are in use and the cursor moved more than
    /// about 0.32 pixels since last frame. This keeps a still cursor from overriding selection made
    /// by directional input. A left click on a cell selects and activates it, and a click on a tab
    /// switches to that tab.
    /// </summary>
    void UpdateMouseInput()
    {        
        var diff = (Vector2) Input.mousePosition - lastMousePosition;

        if(mouseRaycaster)
        {
            if (tempHackController.IsUsingKeyboardAndMouse() && mouseRaycaster != null && diff.sqrMagnitude > 0.1f)
            {
                BoatElementDisplayComponent component = tempHackController.GetMousedOverComponent<BoatElementDisplayComponent>(mouseRaycaster);

                if (component != null && _elementDisplays.Contains(component))
                {
                    // This is a list index, not a visible position. It matches the visible
                    // position as long as the active cells are the leading ones in the pool, as
                    // UpdateElements arranges.
                    _currentElementIndex = _elementDisplays.IndexOf(component);
                    // Scrolling is turned back on for mouse use; UpdateWithDirection turns it off
                    // when directional input is used.
                    _gridScrollRect._enableScrolling = true;

                    UpdateTabs();
                    UpdateElements();
                    UpdateDescription();
                    UpdateCost();

                    UpdateGridSize();
                }
            }

            if (Input.GetMouseButtonDown(0))
            {
                BoatElementDisplayComponent component = tempHackController.GetMousedOverComponent<BoatElementDisplayComponent>(mouseRaycaster);

                if (component != null && _elementDisplays.Contains(component))
                {
                    _currentElementIndex = _elementDisplays.IndexOf(component);
                    ActivateSelectedItem();

                    UpdateTabs();
                    UpdateElements();
                    UpdateDescription();
                    UpdateCost();

                    UpdateGridSize();
                }

                BuildingCategoryDisplayComponent tabComponent = tempHackController.GetMousedOverComponent<BuildingCategoryDisplayComponent>(mouseRaycaster);

                if (tabComponent != null && _tabDisplays.Contains(tabComponent))
                {
                    // The old tab's normal event is sent before the index changes, so the old tab
                    // is reset before the new one is selected.
                    if (_tabDisplays[_currentTabIndex]._normal != null) _tabDisplays[_currentTabIndex]._normal.Invoke();
                    _currentTabIndex = _tabDisplays.IndexOf(tabComponent);
                    if (_tabDisplays[_currentTabIndex]._selected != null) _tabDisplays[_currentTabIndex]._selected.Invoke();

                    UpdateTabs();
                    UpdateElements();
                    UpdateDescription();
                    UpdateCost();

                    UpdateGridSize();
                }
            }
        }

        lastMousePosition = Input.mousePosition;
    }

    /// <summary>
    /// Handles discrete actions. Tab left and right clamp at the first and last tab without
    /// wrapping, reset the selection to the first cell and ask for an instant scroll. Accept or
    /// interact builds, and cancel closes the menu. Pin removes the quest if one is pinned for this
    /// building's scene name, or creates one if CanPinQuest allows it; if neither applies, nothing
    /// happens and no sound plays.
    /// </summary>
    private void UpdateWithInput(InputType input)
    {
        if(input == _leftCategory)
        {
            int previousIndex = _currentTabIndex;
            // Moves one tab left and stops at 0; from tab 1 or tab 0 the result is 0.
            _currentTabIndex = _currentTabIndex - 1 > 0 ? _currentTabIndex - 1 : 0;
            _currentElementIndex = 0;
            _nextSelectInstant = true;

            if (_tabDisplays[previousIndex]._normal != null)
            {
                _tabDisplays[previousIndex]._normal.Invoke();
            }

            if (_tabDisplays[_currentTabIndex]._selected != null)
            {
                _tabDisplays[_currentTabIndex]._selected.Invoke();
            }
        }
        else if(input == _rightCategory)
        {
            int previousIndex = _currentTabIndex;
            _currentTabIndex = _currentTabIndex + 1 < _tabsInfo.Count ? _currentTabIndex + 1 : _currentTabIndex;
            _currentElementIndex = 0;
            _nextSelectInstant = true;

            if (_tabDisplays[previousIndex]._normal != null)
            {
                _tabDisplays[previousIndex]._normal.Invoke();
            }

            if (_tabDisplays[_currentTabIndex]._selected != null)
            {
                _tabDisplays[_currentTabIndex]._selected.Invoke();
            }
        }
        else if (input == InputType.INTERACT || input == _acceptInput)
        {
            ActivateSelectedItem();
        }
        else if (input == _cancelInput)
        {
            Close();
        }
        else if(input == _pinBuilding)
        {
            int selectedIndex = GetSelectedElementIndex();

            if (selectedIndex < 0)
            {
                return;
            }

            BoatElementDisplayComponent elementDisplay = _elementDisplays[selectedIndex];

            if (elementDisplay != null)
            {
                // The building data is looked up by scene name, and that lookup result is what
                // CanPinQuest and CreatePinnedBuildingQuest receive.
                var buildingData = GameUtil.DataManager.GetBoatBuildingData(elementDisplay._data.scene.Name);
                
                if (GameUtil.PinnedBuildingQuestManager.HasPinnedQuest(elementDisplay._data.scene.Name))
                {
                    AudioManager.PlaySound("UI", "Accept");
                    GameUtil.PinnedBuildingQuestManager.DeletePinnedQuest(elementDisplay._data.scene.Name);
                }
                else if(GameUtil.PinnedBuildingQuestManager.CanPinQuest(buildingData))
                {
                    AudioManager.PlaySound("UI", "Accept");
                    GameUtil.PinnedBuildingQuestManager.CreatePinnedBuildingQuest(elementDisplay._data.scene.Name, buildingData);
                }
            }
        }
    }

    /// <summary>
    /// Moves the selection with directional input. When _currentElementIndex is negative, left and
    /// right move between tabs, and down enters the grid at the first cell if the tab has any
    /// buildings. Otherwise the move happens within the grid, using _columnCount to find rows, and
    /// is dropped if the target index is not below the number of active cells. Scrolling is turned
    /// off first so the scroll view does not fight the keyboard or pad.
    /// </summary>
    private void UpdateWithDirection(InputDirection direction)
    {
        _gridScrollRect._enableScrolling = false;

        int total = GetElementsCount();
        
        if(_currentElementIndex < 0)
        {
            int tabsCount = _tabsInfo.Count;
            bool shouldHighlight = false;
            bool forceHighlight = false;

            switch(direction)
            {
                case InputDirection.DOWN:
                    forceHighlight = true;
                    break;
                case InputDirection.LEFT:
                    _currentTabIndex = _currentTabIndex - 1 > 0 ? _currentTabIndex - 1 : 0;
                    shouldHighlight = true;
                    break;
                case InputDirection.RIGHT:
                    _currentTabIndex = _currentTabIndex + 1 < tabsCount ? _currentTabIndex + 1 : _currentTabIndex;
                    shouldHighlight = true;
                    break;
                case InputDirection.UP:
                    shouldHighlight = true;
                    break;
            }

            if(forceHighlight)
            {
                // Down enters the grid only when the current tab has data; with an empty tab the
                // focus stays on the tabs.
                if(_tabsInfo[_currentTabIndex]._data.Count > 0)
                {
                    _currentElementIndex = 0;
                    shouldHighlight = true;
                }
            }

            for(int i = 0; i < _tabDisplays.Count; i++)
            {
                if(i == _currentTabIndex && shouldHighlight && _tabDisplays[i]._selected != null)
                {
                    _tabDisplays[i]._selected.Invoke();
                }
                else
                {
                    if (_tabDisplays[i]._normal != null)
                    {
                        _tabDisplays[i]._normal.Invoke();
                    }
                }
            }
        }
        else if(total > 0)
        {
            // While the grid has focus, every tab is shown in its normal state.
            for (int i = 0; i < _tabDisplays.Count; i++)
            {
                if (_tabDisplays[i]._normal != null)
                {
                    _tabDisplays[i]._normal.Invoke();
                }
            }


            int row = Mathf.FloorToInt((float)_currentElementIndex / (float)_columnCount);

            int index = _currentElementIndex;

            switch (direction)
            {
                case InputDirection.DOWN:
                    // Worked example with 3 columns, 3 rows and 7 active cells. From index 4 (row
                    // 1), rowD is 2, within the row count, so the target is 7. Since 7 is not
                    // below 7 and row 1 is not the last row, the target becomes 6. From index 6 on
                    // the last row the target stays 9 and is then rejected.
                    int rowD = Mathf.FloorToInt((float)(_currentElementIndex + _columnCount) / (float)_columnCount);

                    if(rowD <= _rowCount)
                    {
                        index = _currentElementIndex + _columnCount;
                    }
                    else
                    {
                        index = _currentElementIndex;
                    }

                    if(index >= total && _rowCount - 1 != row)
                    {
                        index = total-1;
                    }
                    break;
                case InputDirection.LEFT:
                    // Left stays in the same row. From index 3, (3-1)/3 floors to row 0, not row
                    // 1, so the index is kept. From 0, -1/3 floors to -1, so it is kept too.
                    int rowL = Mathf.FloorToInt((float)(_currentElementIndex - 1) / (float)_columnCount);
                    index = rowL == row ? _currentElementIndex - 1 : _currentElementIndex;
                    break;
                case InputDirection.RIGHT:
                    // Right stays in the same row. From index 2, 3/3 is row 1, not row 0, so the
                    // index is kept. From 6 the target 7 is in the same row but is rejected
                    // because it is not below the 7 active cells.
                    int rowR = Mathf.FloorToInt((float)(_currentElementIndex + 1) / (float)_columnCount);
                    index = rowR == row ? _currentElementIndex + 1 : _currentElementIndex;
                    break;
                case InputDirection.UP:
                    int rowU = Mathf.FloorToInt((float)(_currentElementIndex - _columnCount) / (float)_columnCount);
                    // Up moves one full row back. From index 1 with 3 columns, -2/3 floors to -1,
                    // so the index is kept.
                    index = rowU >= 0 ? _currentElementIndex - _columnCount : _currentElementIndex;
                    break;
            }

            // This final bound check applies to every direction and stops the selection from
            // landing on a missing or hidden cell.
            if(index < total)
            {
                _currentElementIndex = index;
            }            
        }
    }

    /// <summary>
    /// Fired from SceneLoaded with the BoatStructure found in a newly loaded building scene,
    /// through ActionDelegateOverride.Invoke.
    /// </summary>
    public ActionDelegate<Action<BoatStructure>> OnComponentSpawned = new ActionDelegate<Action<BoatStructure>>();
}
