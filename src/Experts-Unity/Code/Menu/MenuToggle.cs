/*
 * Adapts the UI toggle to the menu system. Start applies sounds, the transition, colors and
 * sprites from a ButtonData asset, and OnEnable finds the menu selector, the pause screen and its
 * audio manager. Hover or ConditionalSelect selects the toggle; selecting moves the selector
 * highlight, plays the select sound when the selection has changed and raises OnSelected.
 * Submitting flips the value through the base toggle, then runs the BaseMenuAction components on
 * the object and plays the action sound.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MenuToggle : Toggle, ICancelHandler, IEventSystemHandler
{
    [Header("Base Variables")]
    public ButtonData _transitionData;
    /// <summary>
    /// Name handed to the audio manager after the actions run on submit; an empty string plays
    /// nothing.
    /// </summary>
    public string _actionSound = "Action";	
	public bool _overrideTargetGraphic;
    public ActionDelegate<System.Action> OnSelected = new ActionDelegate<System.Action>();
    public bool _useImageSelector = true;
    public bool _useTextSelector = true;

    protected string _selectSound;
    protected string _submitSound;
    protected string _cycleSound;
    protected string _cancelSound;
    protected BaseMenuSelector _selector;
	protected AudioManager _audioManager;
    protected float _enableTime;
	protected PauseScreen _pauseScreen;

    protected override void Start()
    {
        base.Start();

        // Without a ButtonData asset the toggle keeps its inspector transition settings.
        if (!_transitionData)
            return;

        _selectSound = _transitionData.selectSound;
        _submitSound = _transitionData.actionSound;
        _cycleSound = _transitionData.cycleSound;
        _cancelSound = _transitionData.cancelSound;

        transition = _transitionData.transition;
                
        // Setting _overrideTargetGraphic here also skips the colors and sprites, not only the
        // target graphic.
        if (!_overrideTargetGraphic)
        {
            // The Image is searched on this object and its children, so an image on a child can
            // serve as the target.
            targetGraphic = GetComponentInChildren<Image>();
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
        }
		  
		// Start runs after the first OnEnable, so this overrides the audio manager found there.
		if( PauseScreen.GetInstance() )
		{
			_audioManager = PauseScreen.GetInstance()._audioManager;	
		}

    }

    protected override void OnEnable()
    {
        base.OnEnable();
				
		if( Application.isPlaying )
		{
			// Takes the first BaseMenuSelector under the parent canvas, inactive ones included; an
			// empty result throws.
			_selector = GetComponentInParent<Canvas>().GetComponentsInChildren<BaseMenuSelector>(true)[0];
			_pauseScreen = PauseScreen.GetInstance();
			_audioManager = _pauseScreen.GetComponentsInChildren<AudioManager>(true)[0];
			_enableTime = Time.realtimeSinceStartup;
		}
	}
	
	public override void OnPointerEnter(PointerEventData eventData)
	{
		base.OnPointerEnter(eventData);
        
        if( EventSystem.current != null )
           Select();
    }

	/// <summary>
	/// This empty override keeps the base press handling from running.
	/// </summary>
	public override void OnPointerDown(PointerEventData eventData)
	{
	}	
	
	public override void OnSelect(BaseEventData eventData)
	{
        if( _selector is ChangeTextStyleMenuSelector )
        {   
            _selector.SelectMenuAction( gameObject, _useTextSelector, _useImageSelector );
        }
        else
        {
		    _selector.SelectMenuAction( gameObject );
        }
		
        // The sound plays only when more than 0.2 seconds have passed since enable and a different
        // object was selected last.
        if (Time.realtimeSinceStartup-_enableTime > 0.2f && _pauseScreen._lastSelectedGameObject != gameObject )
        {
			_audioManager.PlaySound(_selectSound);
		}
		
		_pauseScreen._lastSelectedGameObject = gameObject;
		
		OnSelected.Invoke();
        
		// The base select runs last, after the highlight, the sound and OnSelected.
		base.OnSelect(eventData);
	}

    public override void OnSubmit(BaseEventData eventData)
    {
        base.OnSubmit(eventData);
        
        Activate();
    }
	
	public void ConditionalSelect()
	{
		// Selects only when the object is active in the hierarchy and an event system exists;
		// otherwise it does nothing.
		if( gameObject.activeInHierarchy && EventSystem.current != null )
			Select();
	}

	private void Activate()
    {
        BaseMenuAction[] actions = GetComponents<BaseMenuAction>();

        foreach (BaseMenuAction action in actions)
        {
            action.Activate();
        }

        // The sound plays after all actions have run.
        if (_actionSound != string.Empty && _actionSound != "")
        {
			_audioManager.PlaySound(_actionSound);
        }
    }

    void ICancelHandler.OnCancel(BaseEventData eventData)
    {
        // Searches this object and its ancestors; when none is found the cancel is dropped.
        BackEventHandler backEventHandler = GetComponentInParent<BackEventHandler>();

        if( backEventHandler != null )
            backEventHandler.Cancel(eventData);
    }
}
