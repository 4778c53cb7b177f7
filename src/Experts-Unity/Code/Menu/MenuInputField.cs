/*
 * Adapts the TextMeshPro input field to the menu system. Start copies sounds, the transition mode,
 * colors and sprites from a shared ButtonData asset, and OnEnable finds the canvas's menu
 * selector, the pause screen and its audio manager. Both pointer hover and navigation end in
 * OnSelect, which moves the selector highlight, plays the select sound when the selection has
 * changed and raises OnSelected. Submitting runs the BaseMenuAction components on the same object,
 * and cancelling hands the event to the nearest BackEventHandler. OnSelect depends on the fields
 * that OnEnable fills, so OnEnable must run before any selection.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using System;
using Rewired;

public class MenuInputField : TMP_InputField, ICancelHandler, IEventSystemHandler
{
    [Header("Base Variables")]
    public ButtonData _transitionData;
    /// <summary>
    /// Name handed to the audio manager after the actions run on submit; an empty string plays
    /// nothing.
    /// </summary>
    public string _actionSound = "Action";	
	public bool _overrideTargetGraphic;
	public bool _useImageSelector = true;
	public bool _useTextSelector = true;
	/// <summary>
	/// Raised on every OnSelect; ModifyNavigationDynamicallyMenu subscribes here to rebuild up/down
	/// navigation.
	/// </summary>
	public ActionDelegate<Action> OnSelected = new ActionDelegate<Action>();
    protected string _selectSound = "Select";
    protected string _submitSound = "Submit";
    protected string _cycleSound = "Cycle";
    protected string _cancelSound = "Cancel";
    /// <summary>
    /// Real time of the last enable, used to suppress presses and the select sound for 0.2 seconds
    /// afterwards.
    /// </summary>
    protected float _enableTime;
    protected BaseMenuSelector _selector;
    protected AudioManager _audioManager;
    protected PauseScreen _pauseScreen;
	/// <summary>
	/// Set in OnSelect and cleared in OnDeselect, then read by Update.
	/// </summary>
	protected bool _isSelected;

	protected override void Start()
    {
        base.Start();

        // Without a ButtonData asset the field keeps its inspector settings, and this method does
        // not replace the audio manager.
        if (!_transitionData)
            return;

        _selectSound = _transitionData.selectSound;
        _submitSound = _transitionData.actionSound;
        _cycleSound = _transitionData.cycleSound;
        _cancelSound = _transitionData.cancelSound;

        transition = _transitionData.transition;

        // Unless overridden, the Image on this object becomes the graphic that the color and
        // sprite transitions act on.
        if (!_overrideTargetGraphic)
        {
            targetGraphic = GetComponent<Image>();
        }

        ColorBlock colorBlock = new ColorBlock
        {
            normalColor = _transitionData.normalColor,
            highlightedColor = _transitionData.highlightedColor,
            pressedColor = _transitionData.pressedColor,
            disabledColor = _transitionData.disabledColor,
            selectedColor = _transitionData.selectedColor,
            colorMultiplier = _transitionData.colorMultiplier,
            fadeDuration = _transitionData.fadeDuration
        };

        colors = colorBlock;

        SpriteState spriteState = new SpriteState
        {
            highlightedSprite = _transitionData.highlightedSprite,
            pressedSprite = _transitionData.pressedSprite,
            disabledSprite = _transitionData.disabledSprite
        };

        this.spriteState = spriteState;

		// Start runs after the first OnEnable, so this replaces the audio manager found there with
		// the pause screen's own field.
		if( PauseScreen.GetInstance() )
		{
			_audioManager = PauseScreen.GetInstance()._audioManager;	
		}		
    }

	private void Update()
    {
		if (_isSelected)
		{
			Rewired.Player player0 = ReInput.players.GetPlayer(0);
			Rewired.Joystick lastController = (Rewired.Joystick)ReInput.controllers.GetLastActiveController(Rewired.ControllerType.Joystick);

			if (lastController!= null && ReInput.players.GetPlayer(1) != null && ReInput.players.GetPlayer(1).controllers.ContainsController(ControllerType.Joystick, lastController.id) )  
			{				
				Rewired.Player player1 = ReInput.players.GetPlayer(1);				
			}
		}
	}
		
	protected override void OnEnable()
	{
		base.OnEnable();
				
		if( Application.isPlaying )
		{
			// Takes the first BaseMenuSelector under the parent canvas, inactive ones included. An
			// empty result throws here, and so does a missing canvas or pause screen.
			_selector = GetComponentInParent<Canvas>().GetComponentsInChildren<BaseMenuSelector>(true)[0];
			_pauseScreen = PauseScreen.GetInstance();
			_audioManager = _pauseScreen.GetComponentsInChildren<AudioManager>(true)[0];
			_enableTime = Time.realtimeSinceStartup;
		}
	}

    protected override void OnDisable()
    {
        base.OnDisable();
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        // A press within 0.2 seconds of enabling is dropped. For example, after an enable at 10.0
        // s, a press at 10.15 s is ignored and one at 10.25 s goes through. An accepted press is
        // also forwarded as a click.
        if (Time.realtimeSinceStartup-_enableTime > 0.2f &&  EventSystem.current != null)
        {
            base.OnPointerDown(eventData);
            OnPointerClick(eventData);
        }
    }
	
	public override void OnPointerEnter(PointerEventData eventData)
	{
		base.OnPointerEnter(eventData);	
        
        // Hover selects the field, so mouse and controller selection share the OnSelect path.
        if( EventSystem.current != null )
			Select();      
    }	
			
	public override void OnSelect( BaseEventData eventData )
	{				
        // Only a ChangeTextStyleMenuSelector receives this field's text and image flags.
        if( _selector is ChangeTextStyleMenuSelector )
        {   
            _selector.SelectMenuAction( gameObject, _useTextSelector, _useImageSelector );
        }
        else
        {
		    _selector.SelectMenuAction( gameObject );
        }
		
        // The sound plays only after the 0.2 second guard and only when a different object was
        // selected last. Reselecting the same field, or a selection made right after enable, stays
        // silent.
        if (Time.realtimeSinceStartup-_enableTime > 0.2f && _pauseScreen._lastSelectedGameObject != gameObject )
        {
			_audioManager.PlaySound(_selectSound);
		}
		
		// Recorded after the sound check, so the next OnSelect on this field compares against
		// itself.
		_pauseScreen._lastSelectedGameObject = gameObject;
		
		OnSelected.Invoke();
		_isSelected = true;
		// Shows the highlighted look with an animated rather than instant transition.
		DoStateTransition( SelectionState.Highlighted, false );

		// The base select runs only when the event system has not already made this the current
		// object.
		if( EventSystem.current.currentSelectedGameObject != gameObject )
        {
            base.OnSelect( eventData );
        }
	}

	public override void OnDeselect(BaseEventData eventData)
	{
		base.OnDeselect(eventData);
		_isSelected = false;
	}

	public override void OnSubmit(BaseEventData eventData)
    {
        base.OnSubmit(eventData);
        
        Activate();
    }
	
	protected void Activate()
    {
        BaseMenuAction[] actions = GetComponents<BaseMenuAction>();

        foreach (BaseMenuAction action in actions)
        {
            action.Activate();
        }

        if (_actionSound != string.Empty && _actionSound != "")
        {
			_audioManager.PlaySound(_actionSound);
        }
    }

    void ICancelHandler.OnCancel(BaseEventData eventData)
    {
        // Searches this object and then its ancestors; when none is found the cancel is dropped.
        BackEventHandler backEventHandler = GetComponentInParent<BackEventHandler>();
		Debug.Log( backEventHandler );
        if( backEventHandler != null )
            backEventHandler.Cancel(eventData);
    }
}
