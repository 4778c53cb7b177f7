/*
 * Runs the outfit color menu while an InputInteraction is active. Each frame while the menu is
 * open, Update binds the interacting PlayerController through ShowPrompts if none is bound yet,
 * then OnDisplayUpdate handles mouse clicks, back and save. Choosing a category builds that
 * category's preset list into one of two snap scroll rects, reusing pooled
 * ColorMenuDisplayComponent instances. When the list has any presets, slot 0 holds a
 * no-modifications entry built from the saved colors. Previews are drawn on UI PaletteSwap copies
 * of the player and cat, whose swap tables are taken from the live characters in OnEnable. Leaving
 * with back restores the saved colors through OutfitModifierManager, while save applies and stores
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class ColorMenuDisplay : MonoBehaviour
{
    public SnapScrollRect _categoryScrollRect;
    public SnapScrollRect _presetScrollRect;
    public SnapScrollRect _fullOutfitPresetScrollRect;

    public SnapScrollRectController _categoryScrollRectController;
    public SnapScrollRectGridController _preserScrollRectController;
    public SnapScrollRectGridController _fullOutfitScrollRectController;

    public GameObject _mainWindow;
    public InputInteraction _inputInteraction;
    public GameObject _catPreview;
    public GameObject _stellaPreview;
    public TextMeshProUGUI _outfitPresetTitle;
    public InputPromptControllerPiece _inputPromptController;

    public ColorMenuDisplay.Controls _controls;

    public int minDisplayedRowIndex { get; set; }
    public BaseRaycaster _mouseRaycaster;

    public GridLayoutGroup _grid;

    public GridLayoutGroup _fullOutfitGrid;

    /// <summary>
    /// Holds every preset from _outfitPresets, filled in Awake. DisplayCategoryPresets filters it
    /// for each category.
    /// </summary>
    List<BaseOutfitPresetData> _presetElements = new List<BaseOutfitPresetData>();

    public AllOutfitPresetsData _outfitPresets;

    public AllOutfitCategories _outfitCategories;

    /// <summary>
    /// A single asset reused as the first entry of every preset list.
    /// CreateComponentForNoOutfitChange overwrites its colors and character type each time a list
    /// is built.
    /// </summary>
    public BaseOutfitPresetData _noModificationsPreset;

    public GameObject _itemComponentPrefab;
    public GameObject _fullOutfitItemComponentPrefab;

    /// <summary>
    /// Pooled entries for the normal and full-outfit lists. They are passed by ref to
    /// InstanciateAndSetComponents, which grows and trims them.
    /// </summary>
    List<ColorMenuDisplayComponent> _components = new List<ColorMenuDisplayComponent>();
    List<ColorMenuDisplayComponent> _fullOutfitcomponents = new List<ColorMenuDisplayComponent>();

    public GameObject _categoryComponentPrefab;
    List<ColorMenuDisplayComponent> _categoryComponents = new List<ColorMenuDisplayComponent>();

    PlayerController _controller;
    OutfitCategory currentCategory;
    bool _isOpen;
    PaletteSwap _catUIPaletteSwap;
    PaletteSwap _stellaUIPaletteSwap;

    /// <summary>
    /// Record whether save ran during the current opening. OnEnable clears them, so back restores
    /// the saved colors unless save was pressed.
    /// </summary>
    bool _playerSaved;
    bool _catSaved;

    void Awake()
    {
        // Forced active at load because OnDisplayUpdate only handles back and save while this
        // window is active.
        _mainWindow.SetActive(true);

        _presetElements = _outfitPresets._allOutfitsPresets;

        _catUIPaletteSwap = _catPreview.GetComponent<PaletteSwap>();
        _stellaUIPaletteSwap = _stellaPreview.GetComponent<PaletteSwap>();
    }

    public void OnEnable()
    {
        _isOpen = true;

        _catSaved = false;
        _playerSaved = false;
        
        // The live characters' swap tables are shared with the preview PaletteSwaps. This is done
        // on every enable rather than in Awake, so each opening starts from the tables the
        // characters have at that moment.
        _stellaUIPaletteSwap._paletteSwaps = GameUtil.PlayerObject.GetComponentInChildren<PaletteSwap>()._paletteSwaps;
        _catUIPaletteSwap._paletteSwaps = GameUtil.CatObject.GetComponentInChildren<PaletteSwap>()._paletteSwaps;
    }

    public void ShowPrompts()
    {

        // Takes the controller of the character that started the interaction. A character without
        // a PlayerController ends the interaction right away.
        _controller = _inputInteraction._interactionResponse.interactingCharacter._controller as PlayerController;
        if (_controller == null)
        {
            _inputInteraction.StopInteraction();
            return;
        }
        _categoryScrollRectController.SetController(_controller);
        _fullOutfitScrollRectController.SetController(_controller);
        _preserScrollRectController.SetController(_controller);

        _inputPromptController.Focus(_controller);

        // Rebuilds the category list each time a controller is bound, which also selects the first
        // category.
        DisplayCharacterCategories();
    }

    public void HidePrompts()
    {
        _inputPromptController.UnFocus();
    }

    /// <summary>
    /// Mouse clicks only count for players using keyboard and mouse. A clicked entry is scrolled to
    /// using its sibling index under the scroll content as the target index.
    /// </summary>
    void OnDisplayUpdate()
    {
        if (_controller != null && _controller.IsUsingKeyboardAndMouse() && Input.GetMouseButtonDown(0))
        {
            ColorMenuDisplayComponent component = _controller.GetMousedOverComponent<ColorMenuDisplayComponent>(_mouseRaycaster);
            if (component != null)
            {
                if (component.transform.IsChildOf(_categoryScrollRect._content))
                {
                    _categoryScrollRect.GoTo(component.transform.GetSiblingIndex());
                }
                else
                {

                    // Preset entries are matched only against a preset rect that is active,
                    // because both rects hold ColorMenuDisplayComponents.
                    if(_presetScrollRect.gameObject.activeSelf && component.transform.IsChildOf(_presetScrollRect._content))
                    {
                        _presetScrollRect.GoTo(component.transform.GetSiblingIndex());
                    }
                    if (_fullOutfitPresetScrollRect.gameObject.activeSelf && component.transform.IsChildOf(_fullOutfitPresetScrollRect._content))
                    {
                        _fullOutfitPresetScrollRect.GoTo(component.transform.GetSiblingIndex());
                    }
                }

            }
        }
        
        //When leaving, if you didn't press save, you will recover your last
        //saved colors (the ones that the main menu have)
        if (_controller != null && _controls.back.GetInputPositive(_controller))
        {
            if (_mainWindow.activeSelf)
            {
                // _isOpen is cleared here so that Update does not call ShowPrompts again on the
                // next frame after _controller is set to null.
                _isOpen = false;
                if (!_playerSaved)
                {
                    GameUtil.OutfitModifierManager.ResetPlayerColorStateToSaved();
                }
                if (!_catSaved)
                {
                    GameUtil.OutfitModifierManager.ResetCatColorStateToSaved();
                }
                HidePrompts();
                _inputInteraction.StopInteraction();
                _controller = null;
            }
        }

        // This is checked after back. If both inputs fire in the same frame, back has already
        // cleared _controller, so save is skipped.
        if (_mainWindow.activeSelf && _controller != null && _controls.save.GetInputPositive(_controller))
        {
            _catSaved = true;
            _playerSaved = true;
            GameUtil.OutfitModifierManager.SaveAndApplyColorState();
            _isOpen = false;
            HidePrompts();
            _inputInteraction.StopInteraction();
            _controller = null;
        }
    }

    /// <summary>
    /// No input is handled until ShowPrompts binds a controller, and it is retried every frame
    /// while _controller is null.
    /// </summary>
    void Update()
    {
        if (_isOpen)
        {
            if (_controller == null)
            {
                ShowPrompts();
            }
            OnDisplayUpdate();
        }
    }

    public void DisplayCharacterCategories()
    {

        // Old category entries are destroyed and rebuilt from _outfitCategories on every call;
        // unlike the preset lists, they are not pooled.
        for (int i = 0; i < _categoryComponents.Count; i++)
        {
            Destroy(_categoryComponents[i].gameObject);
        }
        _categoryComponents.Clear();

        foreach (OutfitCategory category in _outfitCategories._allOutfitCategories)
        {
            ColorMenuDisplayComponent component = Instantiate(_categoryComponentPrefab.GetComponent<ColorMenuDisplayComponent>(), _categoryScrollRect._content);
            _categoryComponents.Add(component);
            component.SetAsCategory(category);
            component.gameObject.name = category._displayNameLoc;
            component.gameObject.SetActive(true);
        }

        // At least one category is required, because index 0 is read here and again for the
        // initial selection.
        _outfitPresetTitle.text = _outfitCategories._allOutfitCategories[0]._displayNameLoc;

        _categoryScrollRect.DeselectAll();
        _categoryScrollRect.GoToInstant(0);
        // Fires the first entry's selection event directly after jumping to index 0.
        _categoryComponents[0]._selected.Invoke();
    }

    public void DisplayCategoryPresets()
    {
        // Preset entries have a null currentCategory, so the current selection has to be an entry
        // set with SetAsCategory.
        currentCategory = _categoryScrollRect.currentSelection.GetComponent<ColorMenuDisplayComponent>().currentCategory;
        // A category for any other character type leaves both previews as they were.
        if (currentCategory._outfitCharacter == OutfitCharacterType.CAT)
        {
            _stellaPreview.SetActive(false);
            _catPreview.SetActive(true);
        }
        else if (currentCategory._outfitCharacter == OutfitCharacterType.STELLA)
        {
            _catPreview.SetActive(false);
            _stellaPreview.SetActive(true);
        }

        // Keeps the presets whose type and character match the category and that are either
        // discovered or known by default.
        List<BaseOutfitPresetData> presetElementsInCategory = _presetElements.FindAll(p => p._outfitPresetType == currentCategory._outfitCategory && p._outfitCharacterType == currentCategory._outfitCharacter && (p.Status == KnowledgeStatus.DISCOVERED || p._isKnownByDefault));
        _outfitPresetTitle.text = currentCategory._displayNameLoc;

        // Full-outfit categories use their own rect, prefab and pool. The other rect is hidden, so
        // mouse clicks in OnDisplayUpdate only reach the visible list.
        if (currentCategory._outfitCategory == OutfitPresetType.FULL_OUTFIT)
        {
            _fullOutfitPresetScrollRect.gameObject.SetActive(true);
            _presetScrollRect.gameObject.SetActive(false);

            InstanciateAndSetComponents(presetElementsInCategory, _fullOutfitItemComponentPrefab, _fullOutfitPresetScrollRect, ref _fullOutfitcomponents);
            return;
        }

        _fullOutfitPresetScrollRect.gameObject.SetActive(false);
        _presetScrollRect.gameObject.SetActive(true);

        InstanciateAndSetComponents(presetElementsInCategory, _itemComponentPrefab, _presetScrollRect, ref _components);

    }

    /// <summary>
    /// Slot 0 becomes the no-modifications entry, built from the first preset's color ids, and
    /// slots 1..n show presetElementsInCategory[0..n-1]. Example: 4 presets with 2 pooled entries
    /// adds 3, since requiredCount is 5. With 7 pooled entries, slots 5 and 6 are hidden, then
    /// destroyed and removed, which leaves 5.
    /// </summary>
    public void InstanciateAndSetComponents(List<BaseOutfitPresetData> presetElementsInCategory, GameObject template, SnapScrollRect scrollRect, ref List<ColorMenuDisplayComponent> components)
    {
        if (presetElementsInCategory.Count > 0)
        {
            int requiredCount = presetElementsInCategory.Count + 1;
            if (components.Count < (requiredCount))
            {
                int instanceAmounmt = requiredCount - components.Count;
                for (int i = 0; i < (instanceAmounmt); i++)
                {
                    ColorMenuDisplayComponent component = null;
                    // The first instance made for an empty pool comes from _itemComponentPrefab,
                    // whatever template is passed; later instances use template.
                    if (components.Count == 0)
                    {
                        component = Instantiate(_itemComponentPrefab.GetComponent<ColorMenuDisplayComponent>(), scrollRect._content);
                    }
                    else
                    {
                        component = Instantiate(template.GetComponent<ColorMenuDisplayComponent>(), scrollRect._content);
                    }

                    components.Add(component);
                }
            }

            CreateComponentForNoOutfitChange(presetElementsInCategory[0], components[0]);

            for (int i = 1; i < components.Count; i++)
            {
                ColorMenuDisplayComponent component = components[i];

                if ((i - 1) >= presetElementsInCategory.Count)
                {
                    component.gameObject.SetActive(false);
                    continue;
                }

                BaseOutfitPresetData data = presetElementsInCategory[i - 1];
                component.SetAsItemStack(data);
                component.UIPaletteSwap = GetComponentPaletteSwap(currentCategory._outfitCharacter);
                component.gameObject.SetActive(true);

                // A preset known by default is marked discovered the first time it appears in a
                // list.
                if (data.Status != KnowledgeStatus.DISCOVERED && data._isKnownByDefault)
                {
                    data.SetStatus(KnowledgeStatus.DISCOVERED, false);
                }

            }

            // The loop runs backwards over the pool. RemoveAll then drops the same inactive
            // entries, so only the shown slots stay pooled.
            for (int i = components.Count - 1; i >= 0; i--)
            {
                if (!components[i].gameObject.activeSelf)
                {
                    Destroy(components[i].gameObject);
                }
            }
            components.RemoveAll(p => p == null || !p.gameObject.activeSelf);
            scrollRect.DeselectAll();
            scrollRect.GoToInstant(0, true);
        }
        else
        {
            // With no presets, the pool is only hidden, not destroyed, so the next category can
            // reuse it.
            for (int i = 0; i < components.Count; i++)
            {
                components[i].gameObject.SetActive(false);
            }
        }
    }


    /// <summary>
    /// Builds a preset with the same color ids as template. Each color is taken from the
    /// character's saved colors where an entry with that id exists; ids without a saved color keep
    /// the ColorPreset constructor's value.
    /// </summary>
    public void CreateComponentForNoOutfitChange(BaseOutfitPresetData template, ColorMenuDisplayComponent noOutfitComponent)
    {
        ColorPreset[] originalPresets = template.GetPresetData();
        // New ColorPreset objects are created so that saved colors are written into copies and not
        // into template's own data.
        ColorPreset[] copyPresets = new ColorPreset[originalPresets.Length];

        for (int i = 0; i < originalPresets.Length; i++)
        {
            copyPresets[i] = new ColorPreset(originalPresets[i].id);
        }

        List<ColorPreset> savedColors = new List<ColorPreset>();
        if (template._outfitCharacterType == OutfitCharacterType.STELLA)
        {
            savedColors = GameUtil.OutfitModifierManager.OutfitSaveData.savedColors;
        }
        else if (template._outfitCharacterType == OutfitCharacterType.CAT)
        {
            savedColors = GameUtil.OutfitModifierManager.OutfitSaveData.savedColorsCat;
        }

        // For a character type other than STELLA or CAT, savedColors stays an empty list and no
        // color is copied.
        if (savedColors != null)
        {
            foreach (ColorPreset preset in copyPresets)
            {
                ColorPreset savedColor = savedColors.Find(p => p.id == preset.id);
                if (savedColor != null)
                {
                    preset.color = savedColor.color;
                }
            }
        }


        _noModificationsPreset.SetPresetData(copyPresets);
        _noModificationsPreset._outfitCharacterType = template._outfitCharacterType;
        noOutfitComponent.SetAsItemStack(_noModificationsPreset, true);
        noOutfitComponent.UIPaletteSwap = GetComponentPaletteSwap(currentCategory._outfitCharacter);
        noOutfitComponent.ChangeColor();
        noOutfitComponent.gameObject.SetActive(true);
    }

    /// <summary>
    /// Returns the preview for the given character, or null for any other type.
    /// </summary>
    public PaletteSwap GetComponentPaletteSwap(OutfitCharacterType character)
    {
        if (character == OutfitCharacterType.CAT)
        {
            return _catUIPaletteSwap;
        }
        else if (character == OutfitCharacterType.STELLA)
        {
            return _stellaUIPaletteSwap;
        }

        return null;
    }

    /// <summary>
    /// Input bindings set in the inspector. OnDisplayUpdate reads back and save from here.
    /// </summary>
    [Serializable]
    public struct Controls
    {
        public ConfigurableInput navigateRight;
        public ConfigurableInput navigateLeft;
        public ConfigurableInput select;
        public ConfigurableInput back;
        public ConfigurableInput save;
    }
}
