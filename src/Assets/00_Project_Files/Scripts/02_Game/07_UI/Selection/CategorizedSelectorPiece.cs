/*
 * Shows a set of categorizable items through two child selectors: one lists categories and the
 * other lists the items of the selected category. Incoming items are sorted into a per-category
 * dictionary, with null or unlisted categories mapped to a fallback. The category list is pushed
 * to the category selector in configured order. Whenever the selected category changes, its items
 * are copied into the object selector, reversed for categories configured that way. The child's
 * item and piece selections are mirrored into this piece's own selection, and focus is passed down
 * to both children.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CategorizedSelectorPiece<T> : ObjectSelectorPiece<T> where T : ICategorizable
{
    public CategorizedSelectorPieceParameters _parameters;
    public CategorizedSelectorPieceComponents _components;

    /// <summary>
    /// Maps each category to its items in arrival order; entries can be empty lists when empty
    /// categories are shown. Set rebuilds it, while Add, AddRange and Remove edit it in place.
    /// </summary>
    protected Dictionary<Category, List<T>> _categorizedObjects = new Dictionary<Category, List<T>>();
    /// <summary>
    /// Categories that currently have an entry in the dictionary; CategorizeObjects uses it to
    /// decide which configured categories reach the category selector.
    /// </summary>
    private HashSet<Category> visibleCategories = new HashSet<Category>();
    private ObjectSelectorPiece<T> _castedObjectSelector;
    private ObjectSelectorPiece<Category> _castedCategorySelector;

    /// <summary>
    /// Null until Init has resolved the category selector.
    /// </summary>
    public Category CurrentCategory
    {
        get
        {
            if (_castedCategorySelector == null) return null;
            return _castedCategorySelector.selectedObject;
        }
    }

    #region SelectorPiece
    protected override void Init()
    {
        base.Init();
        // OnValidate clears references of the wrong type, so these casts only yield null when a
        // reference is unset.
        _castedObjectSelector = _components.objectSelector as ObjectSelectorPiece<T>;
        _castedCategorySelector = _components.categorySelector as ObjectSelectorPiece<Category>;
        // Both children are initialized here so their selections and events exist before OnShown
        // reads them and subscribes to them.
        _castedCategorySelector.EnsureInitialized();
        _castedObjectSelector.EnsureInitialized();
    }

    protected override void OnShown()
    {
        base.OnShown();
        // The item list is rebuilt before subscribing, and the current selections are then copied,
        // so this piece starts in step with its child even if no change event fires.
        SetObjectSelector();
        // Handlers are attached on show and detached in OnHidden; these pairs must stay matched or
        // a handler would run twice after the next show.
        _castedCategorySelector.SelectedObjectChanged += OnCategoryChanged;
        _castedObjectSelector.SelectedObjectChanged += OnItemSelectionChanged;
        _castedObjectSelector.SelectedPieceChanged += OnPieceSelectionChanged;
        selectedObject = _castedObjectSelector.selectedObject;
        selectedPiece = _castedObjectSelector.selectedPiece;
        if (_parameters.resetSelectionOnShow)
        {
            ResetSelection();
        }
    }

    protected override void OnHidden()
    {
        base.OnHidden();
        _castedCategorySelector.SelectedObjectChanged -= OnCategoryChanged;
        _castedObjectSelector.SelectedObjectChanged -= OnItemSelectionChanged;
        _castedObjectSelector.SelectedPieceChanged -= OnPieceSelectionChanged;
        UnFocus();
    }

    protected override void OnFocused()
    {
        base.OnFocused();
        _castedCategorySelector.Focus(activeController);
        _castedObjectSelector.Focus(activeController);
    }

    protected override void OnFocusLost()
    {
        base.OnFocusLost();
        _castedCategorySelector.UnFocus();
        _castedObjectSelector.UnFocus();
    }
    
    protected override void UpdateFocused()
    {
        base.UpdateFocused();
        if (UnityEngine.Input.GetMouseButtonDown(0))
        {
            SelectableObjectPiece<Category> categoryObjectSelectable =
                activeController.GetMousedOverComponent<SelectableObjectPiece<Category>>(_components.mouseRaycaster);
            InputPromptUI inputPromptUI =
                activeController.GetMousedOverComponent<InputPromptUI>(_components.mouseRaycaster);
            // A click on a category entry switches category, but not when the cursor is also over
            // an input prompt, so clicking a prompt leaves the category as it is.
            if (categoryObjectSelectable != null && inputPromptUI == null)
            {
                _castedCategorySelector.TrySelectObject(categoryObjectSelectable.target, false);
            }
        }
    }

    #endregion

    private void OnItemSelectionChanged()
    {
        selectedObject = _castedObjectSelector.selectedObject;
    }

    private void OnPieceSelectionChanged()
    {
        selectedPiece = _castedObjectSelector.selectedPiece;
    }

    /// <summary>
    /// Rebuilds the item list whenever the category selection changes while the piece is shown.
    /// </summary>
    private void OnCategoryChanged()
    {
        SetObjectSelector();
    }

    #region CategorizedObjectSelectorChild

    /// <summary>
    /// Raised once per call by Set, Add, AddRange and Remove.
    /// </summary>
    public ActionDelegate<Action> ItemsChanged = new ActionDelegate<Action>();

    public override void Set(IEnumerable<T> objects)
    {
        // CategorizeObjects also replaces the category selector's contents, so SetObjectSelector
        // then reads the new category selection.
        _categorizedObjects = CategorizeObjects(objects);
        SetObjectSelector();
        ItemsChanged?.Invoke();
    }

    public override void Clear()
    {
        _categorizedObjects.Clear();
        // Called for its side effects: it empties visibleCategories and sets the category selector
        // to an empty list.
        CategorizeObjects(null);
        _castedCategorySelector.Clear();
        _castedObjectSelector.Clear();
    }

    public override void Add(T obj)
    {
        // A category seen for the first time is appended to the end of the category selector, not
        // placed in configured order.
        Category currentCategory = GetSelectorCategory(obj);
        if (!_categorizedObjects.ContainsKey(currentCategory) || _categorizedObjects[currentCategory] == null)
        {
            _categorizedObjects[currentCategory] = new List<T>();
            visibleCategories.Add(currentCategory);
            _castedCategorySelector.Add(currentCategory);
        }
        _categorizedObjects[currentCategory].Add(obj);
        // The object selector only mirrors the selected category, so items of other categories go
        // into the dictionary alone. In reversed categories the new item goes to the front, which
        // matches the reversed list built by SetObjectSelector.
        if (_castedCategorySelector.selectedObject == currentCategory)
        {
            if (_parameters.categoriesToInverseItemsOrder.Count > 0 && _parameters.categoriesToInverseItemsOrder.Contains(_castedCategorySelector.selectedObject))
            {
                _castedObjectSelector.Insert(0, obj);
            }
            else
            {
                _castedObjectSelector.Add(obj);    
            }
        }
        ItemsChanged?.Invoke();
    }

    public override void AddRange(IEnumerable<T> objects)
    {
        // Gathers only the selected category's items, in input order, so they reach the object
        // selector in a single call.
        var currentItems = new List<T>();
        foreach (T obj in objects)
        {
            Category currentCategory = GetSelectorCategory(obj);
            if (!_categorizedObjects.ContainsKey(currentCategory) || _categorizedObjects[currentCategory] == null)
            {
                _categorizedObjects[currentCategory] = new List<T>();
                visibleCategories.Add(currentCategory);
                _castedCategorySelector.Add(currentCategory);
            }
            _categorizedObjects[currentCategory].Add(obj);
            if (_castedCategorySelector.selectedObject == currentCategory)
            {
                currentItems.Add(obj);
            }
        }

        // Example: a reversed category holding a,b is shown as b,a. Adding c,d reverses them to
        // d,c and inserts them at 0, giving d,c,b,a, which is the reverse of a,b,c,d.
        if (_parameters.categoriesToInverseItemsOrder.Count > 0 && _parameters.categoriesToInverseItemsOrder.Contains(_castedCategorySelector.selectedObject))
        {
            currentItems.Reverse();
            _castedObjectSelector.InsertRange(0, currentItems);
        }
        else
        {
            _castedObjectSelector.AddRange(currentItems);
        }
        
        ItemsChanged?.Invoke();
    }

    public override void Remove(T obj)
    {
        Category currentCategory = GetSelectorCategory(obj);
        _categorizedObjects[currentCategory].Remove(obj);
        // An emptied category is dropped from the dictionary and the category selector only when
        // empty categories are hidden; otherwise its empty list stays.
        if (_categorizedObjects[currentCategory].Count == 0 && !_parameters.showEmptyCategories)
        {
            _categorizedObjects.Remove(currentCategory);
            visibleCategories.Remove(currentCategory);
            _castedCategorySelector.Remove(currentCategory);
        }
        if (_castedCategorySelector.selectedObject == currentCategory)
        {
            _castedObjectSelector.Remove(obj);
        }
        ItemsChanged?.Invoke();
    }

    /// <summary>
    /// Returns the stored list itself, not a copy, or null for a category with no entry.
    /// </summary>
    public List<T> GetObjectsForCategory(Category category)
    {
        if (!_categorizedObjects.ContainsKey(category)) return null;
        return _categorizedObjects[category];
    }

    /// <summary>
    /// Builds a new dictionary that the caller assigns, rather than editing the current one.
    /// Category order follows _parameters.categories, and the fallback is appended last if it holds
    /// items and is not already listed. Example: with categories A,B,C, fallback F outside that
    /// list, and items in A and F, hidden empties give A,F. Shown empties give A,B,C,F, with empty
    /// lists for B and C.
    /// </summary>
    private Dictionary<Category, List<T>> CategorizeObjects(IEnumerable<T> objects)
    {
        var newCategorizedObjects = new Dictionary<Category, List<T>>();
        visibleCategories.Clear();
        if (objects == null) return newCategorizedObjects;
        foreach (T obj in objects)
        {
            Category objCategory = GetSelectorCategory(obj);
            if (!newCategorizedObjects.ContainsKey(objCategory) || newCategorizedObjects[objCategory] == null)
            {
                newCategorizedObjects[objCategory] = new List<T>();
                visibleCategories.Add(objCategory);
            }
            newCategorizedObjects[objCategory].Add(obj);
        }

        List<Category> splitCategories = new List<Category>();
        foreach (Category category in _parameters.categories)
        {
            if(visibleCategories.Contains(category)) splitCategories.Add(category);
            else if(_parameters.showEmptyCategories)
            {
                visibleCategories.Add(category);
                splitCategories.Add(category);
                newCategorizedObjects[category] = new List<T>();
            }
        }
        if (visibleCategories.Contains(_parameters.fallbackCategory) && !splitCategories.Contains(_parameters.fallbackCategory))
        {
            splitCategories.Add(_parameters.fallbackCategory);
        }

        _castedCategorySelector.Set(splitCategories);
        return newCategorizedObjects;
    }

    private void SetObjectSelector()
    {
        // With no selected category, or a selected category without an entry, the object selector
        // is emptied.
        if (_castedCategorySelector.selectedObject != null && _categorizedObjects.ContainsKey(_castedCategorySelector.selectedObject))
        {
            if (_parameters.categoriesToInverseItemsOrder.Count > 0 && _parameters.categoriesToInverseItemsOrder.Contains(_castedCategorySelector.selectedObject))
            {
                // Reversal works on a copy so the dictionary keeps arrival order.
                List<T> temp = new List<T>(_categorizedObjects[_castedCategorySelector.selectedObject]);
                temp.Reverse();
                _castedObjectSelector.Set(temp);   
            }
            else
            {
                _castedObjectSelector.Set(_categorizedObjects[_castedCategorySelector.selectedObject]);    
            }
        }
        else
        {
            _castedObjectSelector.Clear();
        }
    }

    /// <summary>
    /// Example: with configured categories A and B, an item that reports C or null maps to the
    /// fallback category. Subclasses can override this mapping.
    /// </summary>
    protected virtual Category GetSelectorCategory(ICategorizable categorizable)
    {
        Category category = categorizable.GetCategory();
        if (category == null || !_parameters.categories.Contains(category))
        {
            return _parameters.fallbackCategory;
        }

        return category;
    }
    #endregion

    #region Editor

    protected override void OnValidate()
    {
        if (GameUtil.ShouldCancelOnValidate(this, gameObject)) return;
        base.OnValidate();
        if (_components == null) return;
        // Wrong-typed child references are cleared and logged, so the casts in Init cannot pick up
        // an unrelated selector.
        if (_components.objectSelector != null && !(_components.objectSelector is ObjectSelectorPiece<T>))
        {
            _components.objectSelector = null;
            Debug.LogError("objectSelector must be of type ObjectSelectorPiece<T>");
        }

        if (_components.categorySelector != null && !(_components.categorySelector is ObjectSelectorPiece<Category>))
        {
            _components.categorySelector = null;
            Debug.LogError("categorySelector must be of type ObjectSelectorPiece<Category>");
        }
    }
    #endregion

    #region CategorizedItemSelector

    /// <summary>
    /// Enable and disable calls go straight to the inner object selector, which holds only the
    /// current category's items.
    /// </summary>
    public override void DisableOption(T disableObject)
    {
        _castedObjectSelector.DisableOption(disableObject);
    }

    public override void EnableOption(T enableObject)
    {
        _castedObjectSelector.EnableOption(enableObject);
    }

    public override void EnableAll()
    {
        _castedObjectSelector.EnableAll();
    }

    public override void DisableAll()
    {
        _castedObjectSelector.DisableAll();
    }

    /// <summary>
    /// Searches categories in dictionary enumeration order and uses the first list that contains
    /// the object. The category is selected before the object, so that any category change event
    /// can load that category's items into the object selector first. Returns false if either step
    /// fails, and a category change already made stays in place.
    /// </summary>
    public override bool TrySelectObject(T obj, bool immediate = false)
    {
        foreach (var kvPair in _categorizedObjects)
        {
            if (kvPair.Value.Contains(obj))
            {
                bool selectedCategory = _castedCategorySelector.TrySelectObject(kvPair.Key, immediate);
                if (!selectedCategory) return false;
                bool selectedSelectorObject = _castedObjectSelector.TrySelectObject(obj, immediate);
                if (!selectedSelectorObject) return false;
                return true;
            }
        }
        return false;
    }

    public override void ResetSelection()
        {
            // Does nothing until Init has resolved both children.
            if (_castedCategorySelector == null) return;
            if (_castedObjectSelector == null) return;
            _castedCategorySelector.ResetSelection();
            _castedObjectSelector.ResetSelection();
        }

    #endregion
}
