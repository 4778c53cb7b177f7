/*
 * Horizontal selection menu. Show activates it with a hovered entry and a controller, and Update
 * then reads that controller each frame to move the hover left or right or to accept or cancel.
 * Each item carries UnityEvents for select, hover on and hover off, and the hovered item's
 * position in _menuItems is the current index. Accept or cancel hides the menu and then fires
 * OnAccept or OnCancel. Show must run before Update, since Update uses the controller Show stores.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.Events;
using Rewired;
using Sirenix.Serialization;

public class MenuUI : MonoBehaviour
{
	[Serializable]
	public class MenuItem
	{
		public UnityEvent _onSelect;
		public UnityEvent _onHoverOver;
		public UnityEvent _onHoverOff;
		[Tooltip("This string will override the default UI Menu sounds.")]
		public string _actionSoundOverride;
	}

	// UI Components.
	public bool isShowing
	{
		get { return gameObject.activeSelf; }
	}

	// Derived from dialogue UI.
	public List<MenuItem> _menuItems = new List<MenuItem>();
	/// <summary>
	/// Starting far in the past lets the first horizontal input move the hover at once.
	/// </summary>
	private float _lastMoveTime = -9999.0f;

	// Called when the player accepts.
	public ActionDelegate<Action> OnAccept = new ActionDelegate<Action>();

	// Called when player cancels.
	public ActionDelegate<Action> OnCancel = new ActionDelegate<Action>();

	private MenuItem _currentlyHovered;
	private BaseController _controller;
	/// <summary>
	/// Accept and cancel are ignored until this time, which Show sets to now plus delayAcceptTime;
	/// for example, shown at 10.0 s with the default delay, input counts from 10.05 s.
	/// </summary>
	private float _acceptInputTime;

	// Activate and position UI, hovering over elem.
	public void Show(int selectedIndex, BaseController controller, float delayAcceptTime = 0.05f)
	{
		// Every item is reset to its hover-off state before the chosen one is hovered.
		foreach(MenuItem i in _menuItems)
		{
			i._onHoverOff.Invoke();
		}
		gameObject.SetActive(true);
		_acceptInputTime = Time.time + delayAcceptTime;

		_controller = controller;
		Hover(selectedIndex);
	}

	public void Hide()
	{ 
		gameObject.SetActive(false);
	}
	
	public void Hover(int index)
	{
	    // Out-of-range indexes are clamped: with 3 items, 5 hovers item 2 and -1 hovers item 0.
	    if(index >= _menuItems.Count)
	    {
	        index = _menuItems.Count - 1;
	    }
	    if(index < 0)
	    {
	        index = 0;
	    }

		if (_currentlyHovered != null && _currentlyHovered._onHoverOff != null)
		{
			_currentlyHovered._onHoverOff.Invoke();
		}

		if (_menuItems[index]._onHoverOver != null)
		{
			_menuItems[index]._onHoverOver.Invoke();
		}

		_currentlyHovered = _menuItems[index];
	}

	public void Select(int index)
	{
		if(index >= _menuItems.Count)
	    {
	        index = _menuItems.Count - 1;
	    }
	    if(index < 0)
	    {
	        index = 0;
	    }

		if (_menuItems[index]._onSelect != null)
		{
			_menuItems[index]._onSelect.Invoke();
		}
	}

	void Update()
	{
  		if (Time.time >= _acceptInputTime)
		{
			if (_controller.GetActionStart(InputType.ACTION_ACCEPT))
			{
				string actionSoundName = "Action";
				// currentIndex is -1 when nothing is hovered, so no item is selected but the
				// default Action sound still plays.
				if (currentIndex < _menuItems.Count && currentIndex >= 0)
				{
					if(!string.IsNullOrEmpty(_menuItems[currentIndex]._actionSoundOverride))
					{
						actionSoundName = _menuItems[currentIndex]._actionSoundOverride;
					}
					if (_menuItems[currentIndex]._onSelect != null)
					{
						_menuItems[currentIndex]._onSelect.Invoke();
					}
				}
				AudioManager.PlaySound("UI", actionSoundName);

				// The menu hides before OnAccept fires, so listeners already see isShowing as
				// false.
				gameObject.SetActive(false);
				ActionDelegateOverride.Invoke(OnAccept);
			}
			else if (_controller.GetActionStart(InputType.ACTION_CANCEL))
			{
				AudioManager.PlaySound("UI", "Cancel");

				gameObject.SetActive(false);
				ActionDelegateOverride.Invoke(OnCancel);
			}
		}

		// Moves are throttled to one per 0.17 s; at either end of the list the hover stays put and
		// the timer is not reset.
		if(Time.time - _lastMoveTime > 0.17f)
		{
			if(_controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL).x > 0)
	        {
	            int newIndex = currentIndex + 1;
	            if(newIndex < _menuItems.Count)
	            {
					_lastMoveTime = Time.time;
	                Hover(newIndex);
	                AudioManager.PlaySound("UI", "Cycle");
	            }
	        }
			else if(_controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL).x < 0)
			{
				int newIndex = currentIndex - 1;
	            if(newIndex >= 0)
	            {
					_lastMoveTime = Time.time;
	                Hover(newIndex);
	                AudioManager.PlaySound("UI", "Cycle");
	            }
			}
			
		}
	}

	public int currentIndex
	{
		// IndexOf returns the first match, so a MenuItem listed twice reports its first position.
		get { return _menuItems.IndexOf(_currentlyHovered); }
	}

}
