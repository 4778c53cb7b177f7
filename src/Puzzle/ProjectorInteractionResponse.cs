/*
 * Projector interaction and its acetate choice menu. Starting the interaction gives the menu the
 * acetate table and a reference back to this object; the menu then lists each table acetate the
 * player owns. Choosing one calls ShowAcetate, which disables default input and loads the
 * acetate's addressable sprite. On success it shows the sprite, fires the projector event, starts
 * the projector and forces the character into the sequence interaction. While the projector-on
 * flag is set, Update re-enables input and handles cancelling.
 */
using TMPro;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.AddressableAssets;

public class AcetateChoiceDisplay : UIFocusPiece
{
    public string _actionSound = "Action";
    public string _closeSound = "Close";
    public string _invalidActionSound = "Invalid_Action";

    public BaseRaycaster _mouseRaycaster;

    public SelectorPiece _itemStackSelector;
    public Controls _controls;
    public InputPromptControllerPiece _promptController;


    /// <summary>
    /// ProjectorInteractionResponse sets these before showing the menu, so they are hidden from the
    /// inspector.
    /// </summary>
    [HideInInspector]
    public AcetableTable _acetateTable;

    [HideInInspector]
    public ProjectorInteractionResponse _projectorInteraction;

    private ObjectSelectorPiece<ItemStack> _castedItemStackSelector;
    private Vector2 lastMousePosition;

    /// <summary>
    /// InitAcetates runs here and again on every focus, so the list follows inventory changes
    /// between openings.
    /// </summary>
    protected override void Init()
    {
        base.Init();
        _castedItemStackSelector = _itemStackSelector as ObjectSelectorPiece<ItemStack>;
        _castedItemStackSelector.EnsureInitialized();
        InitAcetates();
    }

    protected override void OnFocused()
    {
        InputPromptControllerPiece.InputPromptSetting backPromptSetting =
            new InputPromptControllerPiece.InputPromptSetting();
        backPromptSetting.visible = true;
        backPromptSetting.promptText = _controls.backPrompt;
        _promptController.SetSettings(_controls.back.inputType, backPromptSetting);

        InputPromptControllerPiece.InputPromptSetting confirmPromptSetting =
            new InputPromptControllerPiece.InputPromptSetting();
        confirmPromptSetting.visible = true;
        confirmPromptSetting.promptText = _controls.confirmPrompt;
        _promptController.SetSettings(_controls.confirm.inputType, confirmPromptSetting);


        base.OnFocused();
        _promptController.Focus(activeController);
        _castedItemStackSelector.Focus(activeController);
        InitAcetates();
    }

    protected override void OnFocusLost()
    {
        base.OnFocusLost();
        _promptController.UnFocus();
        _castedItemStackSelector.UnFocus();
    }

    private void Awake()
    {
        EnsureInitialized();
        Hide();
        UnFocus();
    }

    /// <summary>
    /// Without a table nothing is set and the selector keeps its previous entries. Each owned
    /// acetate is offered as a one-item stack, however many the player holds.
    /// </summary>
    public void InitAcetates()
    {
        // init ui in UI system
        if (_acetateTable != null)
        {
            var itemStackList = new List<ItemStack>();
            foreach (var acetate in _acetateTable.acetates)
            {
                if (GameUtil.MainInventory.HasItemQuantity(acetate, 1))
                {
                    itemStackList.Add(new ItemStack(acetate, 1));
                }
            }

            _castedItemStackSelector.Set(itemStackList);
        }
    }
    protected override void UpdateFocused()
    {
        base.UpdateFocused();

        // Input waits until 0.17 + 0.2 = 0.37 real-time seconds after opening.
        if (Time.realtimeSinceStartup < realTimeOpened + 0.17f + 0.2f)
        {
            return;
        }

        //Checks if selection has been made
        bool has_selected_option = false;
        // A click selects the slot under the pointer and, if that selection succeeds, also counts
        // as a confirm.
        if (Input.GetMouseButtonDown(0))
        {
            var mousedOverComponent = activeController.GetMousedOverComponent<SelectableObjectPiece<ItemStack>>(_mouseRaycaster);
            if (mousedOverComponent != null)
            {
                has_selected_option = _castedItemStackSelector.TrySelectObject(mousedOverComponent.target);
            }
        }

        //Interactions
        if ((_controls.confirm.GetInputPositive(activeController) || has_selected_option)
            && _castedItemStackSelector.focused && _castedItemStackSelector.selectedObject.Item != null && GameUtil.MainInventory.HasItemQuantity(_castedItemStackSelector.selectedObject.Item,1))
        {
            // Reached only when the selector is focused, the selection has an item and the
            // inventory still holds one. Hiding the menu afterwards ends this interaction through
            // Terminate.
            AudioManager.PlaySound("UI", _actionSound);
            _projectorInteraction.ShowAcetate(_castedItemStackSelector.selectedObject.Item);
            _projectorInteraction._menuInteraction.gameObject.SetActive(false);
            Hide();
            return;
        }

        // Back closes the menu without choosing, and being on the start menu level closes it as
        // well.
        if (_controls.back.GetInputPositive(activeController) || (LevelTransitioner.GetInstance().CurrentLevel != null && LevelTransitioner.GetInstance().CurrentLevel.IsLevel("StartMenu")))
        {
            AudioManager.PlaySound("UI", _closeSound);
            Hide();
        }

        lastMousePosition = Input.mousePosition;
    }

    protected override void OnHidden()
    {
        base.OnHidden();
        if (_promptController != null)
        {
            _promptController.ResetSettings();
        }
    }

    [Serializable]
    public class Controls
    {
        public ConfigurableInput confirm;
        public LocalizedString confirmPrompt;
        public ConfigurableInput back;
        public LocalizedString backPrompt;
    }
}

public class ProjectorInteractionResponse : InteractionResponse
{
    public AcetableTable _acetateTable;
    public AcetateChoiceDisplay _display;
    public SpriteRenderer _acetateSpriteRenderer;
    public InputInteraction _menuInteraction;
    public InputInteraction _sequenceInteraction;
    public UnityEvent StartProjector;
    public UnityEvent StopProjector;

    /// <summary>
    /// The chosen acetate, the projector's user, the pending sprite load handle and that user's
    /// player controller, if it has one. ShowAcetate sets these for the load callback, Update and
    /// error handling.
    /// </summary>
    private ItemData _chosenAcetate;
    private Character _character;
    private AsyncOperationHandle<Sprite> _loadedAcetateSprite;
    private PlayerController _playerController;

    /// <summary>
    /// Table and back-reference are set before Show and Focus, because focusing rebuilds the list
    /// from _acetateTable and confirming calls back into this object.
    /// </summary>
    protected override void OnInteractionStart()
    {
        _display._acetateTable = _acetateTable;
        _display._projectorInteraction = this;
        _display.Show();
        _display.Focus(interactingCharacter._controller);
        // When the menu hides, after a choice or a back press, Terminate ends this interaction.
        _display.PieceHidden += Terminate;
        _character = interactingCharacter;
    }

    /// <summary>
    /// Uses the first acetate additional data on the item; an item without any does nothing and
    /// leaves input enabled. The input disabled here comes back through Update once the
    /// projector-on flag is set, or through StopInteractionIfError on failure.
    /// </summary>
    public void ShowAcetate(ItemData chosenAcetate)
    {
        foreach (var additionalDataEntry in chosenAcetate.AdditionalData)
        {
            AcetateAdditionalData acetateData = additionalDataEntry as AcetateAdditionalData;
            if (acetateData != null)
            {
                _playerController = _character._controller as PlayerController;
                if (_playerController != null)
                {
                    GameUtil.Input.Disable(_playerController._playerId, CategoryType.DEFAULT);
                }

                _chosenAcetate = chosenAcetate;

                if (acetateData.sprite == null)
                {
                    Debug.LogError("AddressableSprite referenced by " + acetateData.name + " is null");
                    StopInteractionIfError();
                    return;
                }

                // The handle is kept for ReleaseAcetateSprite. The load finishes asynchronously in
                // OnSpriteLoaded.
                _loadedAcetateSprite = acetateData.sprite.LoadAssetAsync();
                _loadedAcetateSprite.Completed += OnSpriteLoaded;
                return;
            }
        }
    }

    /// <summary>
    /// An invalid handle and a failed load both go to StopInteractionIfError; only a successful
    /// load shows the sprite.
    /// </summary>
    private void OnSpriteLoaded(AsyncOperationHandle<Sprite> obj)
    {
        if (!obj.IsValid())
        {
            Debug.LogError("Loaded Addressable Sprite object is not valid");
            StopInteractionIfError();
            return;
        }

        if (obj.Status == AsyncOperationStatus.Failed)
        {
            Debug.LogError("Addressable Sprite load failed");
            StopInteractionIfError();
            return;
        }

        if (obj.Status == AsyncOperationStatus.Succeeded)
        {
            _acetateSpriteRenderer.sprite = obj.Result;
            if (_chosenAcetate != null)
            {
                // The event carries the acetate asset's name, which tells listeners which acetate
                // is projected.
                GameUtil.EventManager.FireEvent(GameEventType.ARCHIVE_PROJECTOR_ACETATE, new GenericGameEventParams(_chosenAcetate.name));
            }

            StartProjector.Invoke();
            _character.ForceInteraction(_sequenceInteraction);
            _sequenceInteraction.gameObject.SetActive(true);
            _sequenceInteraction.StartInteraction(_character);
            _menuInteraction.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Releases the loaded sprite only if the handle is valid, which is not the case for the
    /// default handle before any load.
    /// </summary>
    public void ReleaseAcetateSprite()
    {
        if (_loadedAcetateSprite.IsValid())
        {
            Addressables.Release(_loadedAcetateSprite);
        }
    }

    /// <summary>
    /// Undoes ShowAcetate when no sprite can be shown: input is enabled, the sequence is hidden,
    /// the projector-on flag is cleared and the stop event is raised.
    /// </summary>
    private void StopInteractionIfError()
    {
        if (_playerController != null)
        {
            GameUtil.Input.Enable(_playerController._playerId, CategoryType.DEFAULT);
        }

        _sequenceInteraction.gameObject.SetActive(false);
        GameFlagManager.GetInstance().RemoveFlag(GameFlag.TEMP_STELLA_ACETATE_PROJECTOR_ON);
        StopProjector.Invoke();
    }

    /// <summary>
    /// While the projector-on flag is set, default input is enabled again every frame. A cancel
    /// press from the character, when cancelable, stops the projector at once if the interaction is
    /// not locked; otherwise it only sets _cancelRequestReceived.
    /// </summary>
    private void Update()
    {
        if (GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_STELLA_ACETATE_PROJECTOR_ON))
        {
            if (_playerController != null)
            {
                GameUtil.Input.Enable(_playerController._playerId, CategoryType.DEFAULT);
            }

            if (_cancelable && _character != null && _character._controller.GetActionStart(InputType.ACTION_CANCEL))
            {
                if (!locked)
                {
                    _sequenceInteraction.gameObject.SetActive(false);
                    GameFlagManager.GetInstance().RemoveFlag(GameFlag.TEMP_STELLA_ACETATE_PROJECTOR_ON);
                    StopProjector.Invoke();
                    return;
                }

                _cancelRequestReceived = true;
            }
        }
    }

    /// <summary>
    /// Hides and unfocuses the menu; the projector and its sequence are left running.
    /// </summary>
    protected override void OnInteractionEnd()
    {
        _display.Hide();
        _display.UnFocus();
    }

    private void Terminate()
    {
        if (running)
        {
            InteractEnd();
        }
    }
}
