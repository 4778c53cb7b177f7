using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MenuButton : Button, ICancelHandler, IEventSystemHandler
{
    public string _actionSound = "ActionSound";    
    protected BaseMenuSelector _selector;
    protected AudioManager _audioManager;
    protected float _enableTime;
	protected PauseScreen _pauseScreen;

    protected override void OnEnable()
    {
        base.OnEnable();
        
        if( Application.isPlaying )
        {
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
        if (Time.realtimeSinceStartup-_enableTime > 0.2f &&  EventSystem.current != null)
        {
            base.OnPointerDown(eventData);
            base.OnPointerClick(eventData);
        }
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
    }

    public override void OnSelect(BaseEventData eventData)
    {
        _selector.SelectMenuAction(this.gameObject);
        
        if (Time.realtimeSinceStartup-_enableTime > 0.2f && _pauseScreen._lastSelectedGameObject != gameObject )
        {
            _audioManager.PlaySound("SelectSound");
		}

		_pauseScreen._lastSelectedGameObject = gameObject;

        base.OnSelect(eventData);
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

	private void Activate()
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
        BackEventHandler backEventHandler = GetComponentInParent<BackEventHandler>();

        if( backEventHandler != null )
            backEventHandler.Cancel(eventData);
    }

	public void SetEnabled(bool isEnabled)
	{
		enabled = isEnabled;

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
