/*
 * Switches a UI piece's layout adapter between a single-player profile and a co-op profile. In
 * co-op it places the piece in the left or right screen region, sharing the static slots
 * DynamicCoopLayout.leftCoopLayout and rightCoopLayout with another listener. While shown it
 * re-runs UpdateLayout on every controller connect or disconnect and on focus of the watched
 * piece. When hidden it gives up its slot. The owning character comes from whichever character's
 * controller focuses the watched piece.
 */
using UnityEngine;

public class DynamicCoopLayoutListener : UIPiece
{
	public UIFocusPiece listenToFocusPiece;

	public UnityUILayoutScreenAdapter adapter;

	public UnityUILayoutProfile singlePlayerLayout;

	public UnityUILayoutProfile coopLayout;

	public int leftRegionIndex;

	public int rightRegionIndex;

	/// <summary>
	/// Compares the focus piece's active controller with the player's controller and then the
	/// cat's. It returns null when the piece is unfocused or matches neither.
	/// </summary>
	public Character belongsTo
	{
		get
		{
			if (!listenToFocusPiece.focused)
			{
				return null;
			}
			if (listenToFocusPiece.activeController == GameUtil.PlayerCharacter._controller)
			{
				return GameUtil.PlayerCharacter;
			}
			if (listenToFocusPiece.activeController == GameUtil.CatCharacter._controller)
			{
				return GameUtil.CatCharacter;
			}
			return null;
		}
	}

	protected override void OnShown()
	{
		base.OnShown();
		Rewired.ReInput.ControllerConnectedEvent += ControllerCountChanged;
		Rewired.ReInput.ControllerDisconnectedEvent += ControllerCountChanged;
		listenToFocusPiece.PieceFocused += OnPieceFocused;
		UpdateLayout();
	}

	protected override void OnHidden()
	{
		base.OnHidden();
		Rewired.ReInput.ControllerConnectedEvent -= ControllerCountChanged;
		Rewired.ReInput.ControllerDisconnectedEvent -= ControllerCountChanged;
		listenToFocusPiece.PieceFocused -= OnPieceFocused;
		DetachLayout();
	}

	private void OnPieceFocused(BaseController controller)
	{
		UpdateLayout();
	}

	private void ControllerCountChanged(Rewired.ControllerStatusChangedEventArgs e)
	{
		UpdateLayout();
		// After a controller change, the piece closes itself if it has no owner or the owner's
		// controller is no longer player controlled.
		if (belongsTo == null || !belongsTo._controller.IsPlayerControlled())
		{
			Hide();
		}
	}

	public void UpdateLayout()
	{
		if (belongsTo == null)
		{
			return;
		}
		if (!GameUtil.CoopMode)
		{
			if (adapter.profile != singlePlayerLayout)
			{
				adapter.profile = singlePlayerLayout;
				// Going back to single player releases any co-op slot this piece held.
				DetachLayout();
			}
			return;
		}
		if (adapter.profile != coopLayout)
		{
			adapter.profile = coopLayout;
		}
		// When no slot is claimed, this piece takes the side opposite the other character. For
		// example, if the other character's viewport x is 0.3 (left half), this piece takes the
		// right region.
		if (DynamicCoopLayout.leftCoopLayout == null && DynamicCoopLayout.rightCoopLayout == null)
		{
			// This local shadows the property and holds the other character, not the owner.
			Character belongsTo = ((this.belongsTo == GameUtil.PlayerCharacter) ? GameUtil.CatCharacter : GameUtil.PlayerCharacter);
			if (GameUtil.ExplorationCamera.ScreenCamera.WorldToViewportPoint(belongsTo.transform.position).x < 0.5f)
			{
				adapter.regionIndex = rightRegionIndex;
				DynamicCoopLayout.rightCoopLayout = this;
			}
			else
			{
				adapter.regionIndex = leftRegionIndex;
				DynamicCoopLayout.leftCoopLayout = this;
			}
		}
		else if ((DynamicCoopLayout.leftCoopLayout != null && DynamicCoopLayout.leftCoopLayout != this) || DynamicCoopLayout.rightCoopLayout == this)
		{
			adapter.regionIndex = rightRegionIndex;
			DynamicCoopLayout.rightCoopLayout = this;
		}
		else
		{
			adapter.regionIndex = leftRegionIndex;
			DynamicCoopLayout.leftCoopLayout = this;
		}
	}

	private void DetachLayout()
	{
		// Only slots held by this instance are cleared, so the other listener's claim survives.
		if (DynamicCoopLayout.leftCoopLayout == this)
		{
			DynamicCoopLayout.leftCoopLayout = null;
		}
		if (DynamicCoopLayout.rightCoopLayout == this)
		{
			DynamicCoopLayout.rightCoopLayout = null;
		}
	}
}
