/*
 * Base for UI elements that keeps a visible flag apart from the GameObject's active state, runs
 * Init once and lazily, and raises PieceShown or PieceHidden after the OnShown or OnHidden hooks.
 * Unity enable and disable and the explicit Show and Hide all go through these transitions. The
 * visible flag stops a transition from running twice. A piece refuses to show while any listed
 * incompatible piece is visible.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[RequireComponent(typeof(RectTransform))]
public class UIPiece : MonoBehaviour
{
	[SerializeField, HideInInspector]
	private RectTransform _cachedRectTransform;
	public bool visible
	{
		get;
		private set;
	}
	public bool initialized
	{
		get;
		private set;
	}
	public float timeOpened
	{
		get;
		private set;
	}
	public float realTimeOpened
	{
		get;
		private set;
	}
	public float timeHidden
	{
		get;
		private set;
	}
	public float realTimeHidden
	{
		get;
		private set;
	}
	public RectTransform rectTransform
	{
		get
		{
			return _cachedRectTransform;
		}
	}

	[Tooltip("This will ensure this piece does not auto initialize and compete with any of these others")]
	public List<UIPiece> _incompatiblePieces = new List<UIPiece>();

	public ActionDelegate<System.Action> PieceShown = new ActionDelegate<System.Action>();
    public ActionDelegate<System.Action> PieceHidden = new ActionDelegate<System.Action>();

    /// <summary>
    /// Enabling the object shows the piece automatically, unless an incompatible piece is visible.
    /// Unlike Show, this path does not record the opening times.
    /// </summary>
    protected void OnEnable()
	{
		EnsureInitialized();
		if (!visible)
		{
			foreach (UIPiece incompatiblePiece in _incompatiblePieces)
			{
				if (incompatiblePiece.visible)
				{
					return;
				}
			}
			visible = true;
			OnShown();
			PieceShown.Invoke();
		}
	}

	protected void OnDisable()
	{
		if (visible)
		{
			visible = false;
			OnHidden();
			PieceHidden.Invoke();
		}
	}

	private void Update()
	{
		UpdateAlways();
		if (visible)
		{
			UpdateVisible();
		}
	}

	public void Show()
	{
		EnsureInitialized();
		if (!visible)
		{
			foreach (UIPiece incompatiblePiece in _incompatiblePieces)
			{
				if (incompatiblePiece.visible)
				{
					return;
				}
			}
			timeOpened = Time.time;
			realTimeOpened = Time.realtimeSinceStartup;
			// The flag is set before activating the object, so the OnEnable that activation
			// triggers sees the piece as visible and skips a second OnShown.
			visible = true;
			gameObject.SetActive(true);
			OnShown();
			PieceShown.Invoke();
		}
		// This line is reached when the piece was already visible or was just shown. It keeps the
		// object active even if something deactivated it without going through Hide.
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		if (visible)
		{
			timeHidden = Time.time;
			realTimeHidden = Time.realtimeSinceStartup;
			// The flag is cleared before deactivating the object, so OnDisable skips the hidden
			// path and OnHidden runs only once.
			visible = false;
			OnHidden();
			PieceHidden.Invoke();
		}
		gameObject.SetActive(false);
	}

	public void EnsureInitialized()
	{
		if (!initialized)
		{
			// The flag is set before Init, so an EnsureInitialized call made from inside Init does
			// not run it again.
			initialized = true;
			Init();
		}
	}

	protected virtual void Init()
	{
	}

	protected virtual void UpdateAlways()
	{
	}

	protected virtual void UpdateVisible()
	{
	}

	protected virtual void OnShown()
	{
	}

	protected virtual void OnHidden()
	{
	}

	private void Reset()
	{
		// Unity's editor Reset callback caches the RectTransform. OnValidate fills it in again if
		// it is still null.
		_cachedRectTransform = transform as RectTransform;
	}

	protected virtual void OnValidate()
	{
		if (GameUtil.ShouldCancelOnValidate(this, gameObject))
		{
			return;
		}
		if (_cachedRectTransform == null)
		{
			_cachedRectTransform = transform as RectTransform;
		}
	}
}
