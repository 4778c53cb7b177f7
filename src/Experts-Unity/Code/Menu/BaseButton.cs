/*
 * A UI Button wired to the menu system. Hovering selects it. Pressing the pointer clicks at once,
 * but only once 0.2 s of real time have passed since it was enabled. Selecting it tells the
 * BaseMenuSelector, plays the select sound and records the object on the PauseScreen. Submitting
 * it runs every BaseMenuAction on the object and plays the action sound. While playing, OnEnable
 * caches the selector and the AudioManager that these handlers use, so both must be present.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BaseButton : Button, ICancelHandler, IEventSystemHandler
{
    public string _actionSound = "ActionSound";    
    public string _selectSound = "SelectSound";
    public UnityEvent _onNormal = new UnityEvent();
    public ActionDelegate<System.Action> OnSelected = new ActionDelegate<System.Action>();
    public string SelectSound => _selectSound;
    protected BaseMenuSelector _selector;
    protected AudioManager _audioManager;
    /// <summary>
    /// Real time since startup, which is unaffected by timeScale. It starts the 0.2 s window in
    /// which presses and select sounds are ignored.
    /// </summary>
    protected float _enableTime;
	protected PauseScreen _pauseScreen;

    protected override void OnEnable()
    {
        base.OnEnable();
        
        if( Application.isPlaying )
        {
            // Takes the first BaseMenuSelector under the parent Canvas, inactive ones included. If
            // there is none, the empty array makes the index throw.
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
	
    public override void OnPointerDown(PointerEventData eventData)
    {
        // The click fires on pointer down through base.OnPointerClick, which invokes onClick;
        // BaseMenuActions run only on submit.
        if (Time.realtimeSinceStartup-_enableTime > 0.2f &&  EventSystem.current != null)
        {
            base.OnPointerDown(eventData);
            base.OnPointerClick(eventData);
        }
    }

    /// <summary>
    /// Left empty so the real click and release do not press the button again.
    /// </summary>
    public override void OnPointerClick(PointerEventData eventData)
    {
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
    }

    public override void OnSelect(BaseEventData eventData)
    {
        _selector.SelectMenuAction(this.gameObject);
        
        // Skips the select sound during the first 0.2 s and when the same object is selected
        // again.
        if (Time.realtimeSinceStartup-_enableTime > 0.2f && _pauseScreen._lastSelectedGameObject != gameObject )
        {
            _audioManager.PlaySound(_selectSound);
		}

		_pauseScreen._lastSelectedGameObject = gameObject;

        base.OnSelect(eventData);
        ActionDelegateOverride.Invoke(OnSelected);
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);
        _onNormal.Invoke();
    }

    public override void OnSubmit(BaseEventData eventData)
    {
        base.OnSubmit(eventData);
        
        Activate();
    }

	public void ConditionalSelect()
	{
		if( gameObject.activeInHierarchy && EventSystem.current != null )
			Select();
	}

	protected void Activate()
    {
        if (CanActivate())
        {
            OnActivate();
        }
    }

    protected virtual bool CanActivate() => true;

    protected virtual void OnActivate()
    {
        BaseMenuAction[] actions = GetComponents<BaseMenuAction>();

        foreach (BaseMenuAction action in actions)
        {
            action.Activate();
        }

        // An empty _actionSound plays nothing.
        if (_actionSound != string.Empty && _actionSound != "")
        {
			_audioManager.PlaySound(_actionSound);
        }
    }

    void ICancelHandler.OnCancel(BaseEventData eventData)
    {
        // Cancel goes to the nearest BackEventHandler in the parents; with none, it is ignored.
        BackEventHandler backEventHandler = GetComponentInParent<BackEventHandler>();

        if( backEventHandler != null )
            backEventHandler.Cancel(eventData);
    }

	public void SetEnabled(bool isEnabled)
	{
		// Disabling the component stops its event handling; the text colour is set to match the
		// normal or disabled colour of the button's colour block.
		enabled = isEnabled;

		// Both the first legacy Text and the first TMP_Text among the children, inactive ones
		// included, are recoloured when present.
		Text text = null;
		Text[] texts = GetComponentsInChildren<Text>(true);

		if (texts.Length > 0)
			text = texts[0];

        TMP_Text tmpText = GetComponentInChildren<TMP_Text>(true);

        if ( text != null )
			text.color = isEnabled ? colors.normalColor : colors.disabledColor;

        if (tmpText != null )
            tmpText.color = isEnabled ? colors.normalColor : colors.disabledColor;
    }
}
