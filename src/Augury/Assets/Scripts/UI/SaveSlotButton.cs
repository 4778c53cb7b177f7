/*
 * Menu button for one save slot, which loads that slot's SaveGame each time it is enabled. Each
 * FixedUpdate reads the main player's DELETE_GAME and LOAD_AUTOSAVE inputs and acts only when this
 * button is the pause screen's last selected object. Delete opens the confirm canvas for a
 * non-empty save. Load-autosave opens its canvas on the editor or on desktop platforms. Both set
 * this slot as the current save first. A pointer click selects the button, and a second click
 * activates it; the other pointer callbacks do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SaveSlotButton : BaseButton {
	public int _saveIndex;

	public GameObject _newGameConfirmCanvas;

	public GameObject _loadAutoSave;

	private SaveGame _saveGame;

	private EnableIfHasSaveMenuAction _menuAction;

	/// <summary>
	/// Set by OnSelect and cleared on enable and on deselect; it decides whether a click selects or
	/// activates.
	/// </summary>
	private bool _selected;

	protected override void Awake() {
		this._menuAction = base.GetComponent<EnableIfHasSaveMenuAction>();
		this._selected = false;
	}

	protected override void OnEnable() {
		base.OnEnable();
		this._saveGame = SaveManager.GetInstance().GetSaveGame(this._saveIndex);
		this._selected = false;
	}

	private void FixedUpdate() {
		// Delete wins if both inputs start in the same step.
		if (GameUtil.MainPlayerController.GetActionStart(InputType.DELETE_GAME)) {
			this.DeleteSaveIfSelected();
		}
		else if (GameUtil.MainPlayerController.GetActionStart(InputType.LOAD_AUTOSAVE)) {
			this.LoadAutoSaveIfSelected();
		}
	}

	public void DeleteSaveIfSelected() {
		if (PauseScreen.GetInstance()._lastSelectedGameObject == base.gameObject && !this._saveGame.IsEmpty()) {
			// Passes this slot's index to the erase action before showing the confirm canvas.
			this._newGameConfirmCanvas.GetComponentInChildren<EraseSaveGameMenuAction>()._saveIndex = this._saveIndex;
			SaveManager.GetInstance().SetCurrentSave(this._saveIndex);
			this._newGameConfirmCanvas.SetActive(true);
		}
	}

	public void LoadAutoSaveIfSelected() {
		if (this.IsPlatformEditorOrPC() && PauseScreen.GetInstance()._lastSelectedGameObject == base.gameObject) {
			SaveManager.GetInstance().SetCurrentSave(this._saveIndex);
			this._loadAutoSave.SetActive(true);
		}
	}

	public override void OnSelect(BaseEventData eventData) {
		base.OnSelect(eventData);
		this._selected = true;
	}

	private bool IsPlatformEditorOrPC() {
		// True for the editor, or for Linux, Windows or OSX; the editor check passes true to
		// GetPlatformType, while the others pass false.
		return GameUtil.GetPlatformType(true) == PlatformType.EDITOR || GameUtil.GetPlatformType(false) == PlatformType.LINUX || GameUtil.GetPlatformType(false) == PlatformType.WINDOWS || GameUtil.GetPlatformType(false) == PlatformType.OSX;
	}

	public void ActivateIfSelected() {
		// Requires the last selected object to be this button, a non-empty save and an attached
		// EnableIfHasSaveMenuAction.
		if (PauseScreen.GetInstance()._lastSelectedGameObject == base.gameObject && !this._saveGame.IsEmpty() && this._menuAction != null) {
			this._menuAction.Activate();
		}
	}

	/// <summary>
	/// Without an EventSystem, a first click does nothing; otherwise it clears the current
	/// selection before selecting this button.
	/// </summary>
	public override void OnPointerClick(PointerEventData eventData) {
		if (!this._selected) {
			if (EventSystem.current != null) {
				EventSystem.current.SetSelectedGameObject(null);
				this.Select();
			}
		}
		else {
			this.Activate();
		}
	}

	/// <summary>
	/// Left empty, so pointer down, enter, up and exit have no effect on this button.
	/// </summary>
	public override void OnPointerDown(PointerEventData eventData) {
	}

	public override void OnPointerEnter(PointerEventData eventData) {
	}

	public override void OnPointerUp(PointerEventData eventData) {
	}

	public override void OnPointerExit(PointerEventData eventData) {
	}

	/// <summary>
	/// Does not call the base OnDeselect; it jumps straight to the normal visual state and fires
	/// _onNormal.
	/// </summary>
	public override void OnDeselect(BaseEventData eventData) {
		this._selected = false;
		DoStateTransition(SelectionState.Normal, true);
		this._onNormal.Invoke();
	}
}
