/*
 * Runs a menu of InteractionMenuAction entries. Awake clones entries that are not children of this
 * object and links every entry back to this menu. With _bypassIfOneAction and a single entry, the
 * menu is skipped and that action runs directly. Update handles cancel, mouse and interact input.
 * Starting an action hides the menu until ActionFinished. The menu then either ends the
 * interaction or reappears. _menuUI.currentIndex picks both the hovered action and the one treated
 * as running.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class InteractionMenuResponse : InteractionResponse
{
	[Space(10)]
	[Header("Structure")]
	public List<InteractionMenuAction> _menuItems = new List<InteractionMenuAction>();
	public FreeFormSelectorPiece _menuUI;
	public int _defaultSelectionIndex;
	public bool _closeAfterSelection;
	public bool _bypassIfOneAction;

	public BaseRaycaster mouseRaycaster;

	private bool _awaitingSelectedMenuItem;
	private float _menuItemFinishedTime;
	private bool _singleItemBipass;
	private float _menuOpenedTime;

	protected virtual void Awake()
	{
		//Only instantiate the ones that are not already childed to our transform. Authored ones will already be childed
		for (int i = 0; i < _menuItems.Count; i++)
		{
			if (_menuItems[i].transform.IsChildOf(transform) == false)
			{
				// The clone replaces the list entry, so later code only touches the instance.
				_menuItems[i] = Instantiate(_menuItems[i], transform);				
			}
		}
		foreach (var menuItem in _menuItems)
		{
			menuItem.parentMenu = this;
		}

		// Decided once here; later changes to the list do not affect the bypass.
		if (_bypassIfOneAction && _menuItems.Count == 1)
		{
			_singleItemBipass = true;
		}
	}

	protected override void OnInteractionEnd()
	{
		AudioManager.PlaySound("UI", "Cancel");
		_menuUI.Hide();
		_menuUI.UnFocus();
		// Relies on the menu index still pointing at the action that was started.
		var action = GetHoveredAction();
		if (action != null)
		{
			action.ActionFinished -= OnMenuItemFinished;
		}

		// Stops the action only while it is still running.
		if (_awaitingSelectedMenuItem && action != null)
		{
			GetHoveredAction().StopAction();
		}

		_awaitingSelectedMenuItem = false;
	}

	protected override void OnInteractionStart()
	{
		if (_singleItemBipass)
		{
			StartInteractionMenuAction(_menuItems[0]);
			return;
		}
		_menuOpenedTime = Time.realtimeSinceStartup;
		_menuUI.Show();
		_menuUI.Focus(interactingCharacter._controller);
		_menuUI.Select(_defaultSelectionIndex);
	}

	void Update()
	{
		if (running == false || interactingCharacter._controller == null)
		{
			return;
		}

		if (interactingCharacter._controller.GetActionStart(InputType.ACTION_CANCEL)) //Right-click
		{
			// Example: an action that finished at t=10.00 and a cancel at 10.10 stay within the
			// window, so the hovered action is stopped rather than the whole interaction
			// cancelled.
			if (_awaitingSelectedMenuItem || 
				Time.realtimeSinceStartup < _menuItemFinishedTime + 0.17f) //Cooldown check is so we can double-right-click to cancel an action
			{
				if (GetHoveredAction() != null && GetHoveredAction().IgnoreMenuInput == false && GetHoveredAction().CanCancel)
				{
					GetHoveredAction().StopAction();
				}
			}
			else
			{
                ConfigurableInput.ForceGlobalCooldown(interactingCharacter._controller);

                InteractCancel();
			}
			// Returns so a cancel frame cannot also trigger a selection.
			return;
		}

		var mouseClick = false;
		if (Input.GetMouseButtonDown(0) && mouseRaycaster != null)
		{
			var piece = interactingCharacter._controller.GetMousedOverComponent<SelectablePiece>(mouseRaycaster);
			if (piece != null)
			{
				// Counts as a click only when the piece belongs to this menu.
				mouseClick = _menuUI._selectables.Contains(piece);
				_menuUI.Select(_menuUI._selectables.IndexOf(piece));
			}
		}

		// Example: a menu opened at t=5.00 ignores input at 5.10 and accepts it at 5.20; the same
		// 0.17 s gap applies after an action finishes.
		if ((interactingCharacter._controller.GetActionStart(InputType.INTERACT) | mouseClick) && //Left-click / moued over selectable
		    Time.realtimeSinceStartup > _menuOpenedTime + 0.17f && 
		    Time.realtimeSinceStartup > _menuItemFinishedTime + 0.17f  && 
		    _awaitingSelectedMenuItem == false) //Don't let menu do things on the same frame it opened
		{
			Select();
		}
	}

	protected void Select()
	{
		var action = GetHoveredAction();
		if (action == null)
		{
			return;
		}

		// An action that cannot activate is ignored without feedback.
		if (action.CanActivate)
		{
			StartInteractionMenuAction(action);
		}
	}

	private void StartInteractionMenuAction(InteractionMenuAction action)
	{
		// Set before StartAction, so an action that finishes inside that call still clears it.
		_awaitingSelectedMenuItem = true;
		_menuUI.UnFocus();
		_menuUI.Hide();

		action.ActionFinished += OnMenuItemFinished;
		action.StartAction();
	}

	private InteractionMenuAction GetHoveredAction()
	{
		// Returns null when the index is past the last action.
		if (_menuUI.currentIndex >= _menuItems.Count)
		{
			return null;
		}
		return _menuItems[_menuUI.currentIndex];
	}

	private void OnMenuItemFinished()
	{ 
		_awaitingSelectedMenuItem = false;
		_menuItemFinishedTime = Time.realtimeSinceStartup;
		// Unsubscribes through the current index, which assumes the index did not move while the
		// action ran.
		GetHoveredAction().ActionFinished -= OnMenuItemFinished;
		// Bypass mode has no menu to return to, so it always ends here.
		if (_closeAfterSelection || GetHoveredAction().CloseMenuWhenFinished || _singleItemBipass)
		{
			InteractEnd();				
		}
		else if (running)
		{
			_menuUI.Show();
			_menuUI.Focus(interactingCharacter._controller);
		}
	}
}
