/*
 * Adapts the UI slider to the menu system. Start copies sounds, the transition, colors and sprites
 * from a ButtonData asset, and OnEnable finds the menu selector, the enclosing PauseScreen and its
 * audio manager. Pointer hover and submit both only select the slider. OnSelect first configures a
 * ChangeTextStyleMenuSelector's image settings for this slider, then moves the highlight, plays
 * the select sound when the selection has changed and raises OnSelected. With
 * _overrideUpDownNavigation set, vertical navigation follows the explicit navigation chain and
 * skips one unusable neighbour.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MenuSlider : Slider, ICancelHandler, IEventSystemHandler, IPointerClickHandler, ISubmitHandler
{
    [Header("Base Variables")]
    public ButtonData _transitionData;

	public bool _overrideTargetGraphic;
    /// <summary>
    /// When true, FindSelectableOnUp and FindSelectableOnDown look up to two steps along the
    /// explicit navigation targets before falling back to the default lookup.
    /// </summary>
    public bool _overrideUpDownNavigation;
    /// <summary>
    /// When true, the three flags below are pushed to a ChangeTextStyleMenuSelector on select;
    /// otherwise that selector gets its default image settings.
    /// </summary>
    public bool _changeImageSettingsForThisButton;
    public bool _changeScaleOfImage;
    public bool _changePositionOfImage;
    public bool _applyOffsetToPositionOfImage;

    public ActionDelegate<System.Action> OnSelected = new ActionDelegate<System.Action>();
    public bool _useImageSelector = true;
    public bool _useTextSelector = true;

    protected string _selectSound = "Select";
    protected string _submitSound;
    protected string _cycleSound;
    protected string _cancelSound;

    protected float _enableTime;

    private BaseMenuSelector _selector;
    private AudioManager _audioManager;
    private PauseScreen _pauseScreen;

    public AudioManager AudioManager
    {
        get { return _audioManager; }
    }

    protected override void Start()
    {
        base.Start();

        // Without a ButtonData asset the slider keeps its inspector transition settings, and
        // _selectSound keeps "Select".
        if (!_transitionData)
            return;

        _selectSound = _transitionData.selectSound;
		_submitSound = _transitionData.actionSound;
		_cycleSound = _transitionData.cycleSound;
		_cancelSound = _transitionData.cancelSound;

        transition = _transitionData.transition;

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
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        if( Application.isPlaying )
        {
            _enableTime = Time.realtimeSinceStartup;
            // Only active selectors are found here; if none exists, OnSelect fails on the null
            // selector.
            _selector = GetComponentInParent<Canvas>().GetComponentInChildren<BaseMenuSelector>();
            // The pause screen is looked up among this object's parents rather than through
            // PauseScreen.GetInstance(), so the slider must sit under a PauseScreen or the next
            // line throws.
            _pauseScreen = GetComponentInParent<PauseScreen>();
			_audioManager = _pauseScreen.GetComponentsInChildren<AudioManager>(true)[0];          			
		}
    }

    public void OnPointerClick( PointerEventData eventData )
    {
        // A click only marks this object as the event's selected object; the value changes through
        // the base pointer-down handling.
        eventData.selectedObject = gameObject;
    }
        
    public void OnSubmit( BaseEventData eventData )
    {
        // Submit only selects the slider and runs no menu actions.
        Select();
    }

    public override void OnPointerEnter( PointerEventData eventData )
    {
        // Hover selects the slider without running the base pointer-enter handling.
        if( EventSystem.current != null )
           Select();
    }
		
	public override void OnPointerDown( PointerEventData eventData )
    {
		// Presses within 0.2 seconds of enabling are dropped. For example, after an enable at 5.0
		// s a press at 5.1 s is ignored.
		if (Time.realtimeSinceStartup-_enableTime > 0.2f &&  EventSystem.current != null)
        {
            base.OnPointerDown( eventData );
        }
    }
	
	public override void OnSelect( BaseEventData eventData )
    {		
        // The base select runs first here, before the selector and the sound.
        base.OnSelect( eventData );

        if( _selector is ChangeTextStyleMenuSelector )
        {
            ChangeTextStyleMenuSelector changeTextStyleMenuSelector = (_selector as ChangeTextStyleMenuSelector);

            // The image settings are set before SelectMenuAction, so the highlight for this slider
            // uses them.
            if ( _changeImageSettingsForThisButton )
            {
                changeTextStyleMenuSelector.ChangeScaleOfImage( _changeScaleOfImage );
                changeTextStyleMenuSelector.ChangeXPosition( _changePositionOfImage );
                changeTextStyleMenuSelector.ApplyOffsetToPosition( _applyOffsetToPositionOfImage );
            }
            else
            {
                changeTextStyleMenuSelector.SetDefaultImageSettings();
            }

            changeTextStyleMenuSelector.SelectMenuAction( gameObject, _useTextSelector, _useImageSelector );
        }
        else
        {
            _selector.SelectMenuAction( gameObject );
        }

        // This check has no 0.2 second guard, so the first selection after an enable can also play
        // the sound.
        if ( _pauseScreen._lastSelectedGameObject != gameObject )
        {
			_audioManager.PlaySound( _selectSound );
		}
		
		_pauseScreen._lastSelectedGameObject = gameObject;

        OnSelected.Invoke();
    }

    void ICancelHandler.OnCancel( BaseEventData eventData )
    {
        BackEventHandler backEventHandler = GetComponentInParent<BackEventHandler>();

        if(backEventHandler != null )
            backEventHandler.Cancel( eventData );
    }

    public override Selectable FindSelectableOnDown()
    {
        if (_overrideUpDownNavigation == false )
            return base.FindSelectableOnDown();
        
        // First choice is the explicit down target, when it is active and enabled.
        if (navigation.selectOnDown != null && navigation.selectOnDown.isActiveAndEnabled ) return base.navigation.selectOnDown;
        
		// Otherwise it skips one step. For example, with slider → hidden row → visible row, the
		// hidden row is passed over and the visible row is returned.
		if (navigation.selectOnDown != null && 
            navigation.selectOnDown.navigation.selectOnDown != null && 
            navigation.selectOnDown.navigation.selectOnDown.isActiveAndEnabled ) return base.navigation.selectOnDown.navigation.selectOnDown;
		
        // When neither target is usable, Unity's default position-based lookup decides.
        return base.FindSelectableOnDown();
    }

    public override Selectable FindSelectableOnUp()
    {
		if (_overrideUpDownNavigation == false )
            return base.FindSelectableOnUp();
        
        // Same order as FindSelectableOnDown, mirrored for up: direct target first, then one step
        // past it, then the default lookup.
        if ( _overrideUpDownNavigation == true && navigation.selectOnUp != null && navigation.selectOnUp.isActiveAndEnabled ) 
            return base.navigation.selectOnUp;
                
		if (navigation.selectOnUp != null && 
            navigation.selectOnUp.navigation.selectOnUp != null && 
            navigation.selectOnUp.navigation.selectOnUp.isActiveAndEnabled )
            return base.navigation.selectOnUp.navigation.selectOnUp;

        return base.FindSelectableOnUp();
    }
}
