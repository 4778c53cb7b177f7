/*
 * Menu button that shows a player's platform name and gamer picture, and whether that player has a
 * usable controller. Awake caches the sprite, mesh, text and image components below it, inactive
 * ones included, so ChangeAlpha can fade the whole button. Selection sets alpha to 1 and
 * deselection sets it to 0.75. Start subscribes to pause, profile and controller events. Pause and
 * controller events rerun UpdateButton, while a profile change only sets a flag that Update
 * consumes on the next frame to refresh both label and picture.
 */
using UnityEngine;
using UnityEngine.UI;


using TMPro;
using UnityEngine.EventSystems;
using Rewired;

public class PlayerMenuButton : BaseButton
{
	public int _playerId;

	public TMP_Text _uiName;
	public Image _icon;
	public Sprite _defaultImage;

	public Image _selectorImage;

	/// <summary>
	/// Set by UpdateButton: true once the player has a joystick or passes the keyboard check.
	/// </summary>
	private bool _isPlayerConnected = false;
	public bool isPlayerConnected
	{
		get
		{
			return _isPlayerConnected;
		}
	}

	private tk2dBaseSprite[] _tk2dBaseSprites;
	private SpriteRenderer[] _spriteRenderers;
	private MeshFilter[] _meshFilters;
	private TextMesh[] _textMeshes;
	private TextMeshProUGUI[] _textMeshesPro;
	private Text[] _texts;
	private Image[] _images;

	protected override void Awake()
	{
		base.Awake();

		_tk2dBaseSprites = this.gameObject.GetComponentsInChildren<tk2dBaseSprite>(true);
		_spriteRenderers = this.gameObject.GetComponentsInChildren<SpriteRenderer>(true);
		_meshFilters = this.gameObject.GetComponentsInChildren<MeshFilter>(true);
		_textMeshes = this.gameObject.GetComponentsInChildren<TextMesh>(true);
		_textMeshesPro = this.gameObject.GetComponentsInChildren<TextMeshProUGUI>(true);
		_texts = this.gameObject.GetComponentsInChildren<Text>(true);
		_images = this.gameObject.GetComponentsInChildren<Image>(true);
	}

	protected override void Start()
	{
		base.Start();

		if (Application.isPlaying)
		{
			if (PauseScreen.GetInstance())
			{
				PauseScreen.GetInstance().GamePauseDelegate+=GamePauseDelegate;
			}


			if (PlatformManager.Initialized)
			{
				PlatformManager.Instance.UserProfileChanged+=UserProfileChanged;
			}

			// Controller events and the first picture load are set up only when a PauseScreen
			// instance exists.
			if (PauseScreen.GetInstance())
			{
				ReInput.ControllerConnectedEvent+=UpdateButtonEvent;
				ReInput.ControllerDisconnectedEvent+=UpdateButtonEvent;
				UpdateButton();
				UpdateImage();
			}
		}
	}

	private bool _userProfileChanged = false;
	void Update()
	{
		if (_userProfileChanged)
		{
			UpdateButton();
			UpdateImage();
			_userProfileChanged = false;
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();	

		ReInput.ControllerConnectedEvent-=UpdateButtonEvent;
		ReInput.ControllerDisconnectedEvent-=UpdateButtonEvent;
		PauseScreen.GetInstance().GamePauseDelegate-=GamePauseDelegate;
		PlatformManager.Instance.UserProfileChanged-=UserProfileChanged;
	}
	 
	protected override void OnEnable ()
	{
		base.OnEnable();
		UpdateButton();
	} 

	public override void OnSelect(BaseEventData eventData)
	{
		base.OnSelect(eventData);

		ChangeAlpha(1f);
	}
 
	public override void OnDeselect(BaseEventData eventData)
	{
		base.OnDeselect(eventData);

		ChangeAlpha(0.75f);
	}

	void UpdateImage()
	{
		Debug.Log("UpdateImage");
		// The default sprite is set first, so the icon shows _defaultImage unless GetGamerPicture
		// replaces it.
		_icon.sprite = _defaultImage;
		PlatformManager.Instance.GetGamerPicture(_icon);
	}

	private void UpdateButton()
	{
        // The player counts as disconnected when Rewired has no such player, or when it has no
        // joystick and its Keyboard id differs from _playerId.
        if (ReInput.players.GetPlayer(_playerId) == null
            || (ReInput.players.GetPlayer(_playerId).controllers.joystickCount == 0 
                && ReInput.players.GetPlayer(_playerId).controllers.Keyboard.id != _playerId))
        {
            _uiName.text = "Connect a controller";
            _isPlayerConnected = false;
        }
        else
        {
            // Player 0 shows the bare gamer tag; any other id has it appended, so id 1 gives the
            // tag followed by (1).
            _uiName.text = _playerId == 0 ? PlatformManager.Instance.GetGamerTag() : PlatformManager.Instance.GetGamerTag() + " (" + _playerId + ")";
            _isPlayerConnected = true;
        }

        // Without an active platform user the button stays dimmed at 0.75, whatever its selection
        // state.
        if (!PlatformManager.Instance.HasActiveUser())
        {
            ChangeAlpha(0.75f);
            return;
        }

        if (currentSelectionState == SelectionState.Highlighted)
        {
            ChangeAlpha(1f);
        }
        else
        {
            ChangeAlpha(0.75f);
        }
    }

	void UpdateButtonEvent(ControllerStatusChangedEventArgs obj)
	{
		UpdateButton();
	}

	void GamePauseDelegate()
	{
		UpdateButton();
	}

	void UserProfileChanged()
	{
		_userProfileChanged = true;
	}

	/// <summary>
	/// Each component keeps its RGB values, and only alpha is replaced.
	/// </summary>
	void ChangeAlpha(float a)
	{
		foreach (tk2dBaseSprite tk2dBaseSprite in _tk2dBaseSprites)
		{
			tk2dBaseSprite.color = new Color(tk2dBaseSprite.color.r, tk2dBaseSprite.color.g, tk2dBaseSprite.color.b, a);
		}
		foreach (SpriteRenderer spriteRenderer in _spriteRenderers)
		{
			spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, a);
		}
		for (int i = 0; i < _meshFilters.Length; i++)
		{
			// Mesh filters have no colour property, so alpha is written into per-vertex colours
			// instead.
			Mesh mesh = _meshFilters[i].mesh;
			if (mesh != null)
			{
				Vector3[] vs = mesh.vertices;
				Color32[] color32s = new Color32[vs.Length];
				Color32[] current = mesh.colors32;
				for (int j = 0; j < vs.Length; j++)
				{
					// If the existing colour array doesn't match the vertex count, white is used
					// as the base. Alpha becomes a byte: 0.75 * 255 = 191.25, which rounds to 191.
					Color32 c = current.Length == vs.Length ? current[j] : new Color32(255, 255, 255, 255);
					color32s[j] = new Color32(c.r, c.g, c.b, (byte)Mathf.RoundToInt(Mathf.Clamp01(a) * 255f));
				}
				mesh.colors32 = color32s;
			}
		}
		foreach (TextMesh textMesh in _textMeshes)
		{
			textMesh.color = new Color(textMesh.color.r, textMesh.color.g, textMesh.color.b, a);
		}
		foreach (TextMeshProUGUI textMesh in _textMeshesPro)
		{
			textMesh.color = new Color(textMesh.color.r, textMesh.color.g, textMesh.color.b, a);
		}
		foreach (Text text in _texts)
		{
			// Legacy Text is tinted through its CanvasRenderer, which leaves text.color unchanged.
			text.canvasRenderer.SetColor(new Color(text.color.r, text.color.g, text.color.b, a));
		}
		foreach (Image image in _images)
		{
			image.color = new Color(image.color.r, image.color.g, image.color.b, a);
		}
	}
}
