/*
 * Picks a single-player or co-op layout profile for a character's UI. In co-op it claims the left
 * or right screen region through two static slots shared by every instance. Claims happen when the
 * UI is shown and on each controller change. They are released when hidden or when switching back
 * to single player.
 */
using UnityEngine;
using Rewired;

public class DynamicCoopLayout : UIPiece
{
    /// <summary>
    /// Hold the instance using each co-op region. Null means the region is free.
    /// </summary>
    public static UIPiece leftCoopLayout = null;
    public static UIPiece rightCoopLayout = null;

    public Character belongsTo;
    public UnityUILayoutScreenAdapter adapter;
    public UnityUILayoutProfile singlePlayerLayout;
    public UnityUILayoutProfile coopLayout;
    public int leftRegionIndex;
    public int rightRegionIndex;

    protected override void OnShown()
    {
        base.OnShown();
        ReInput.ControllerConnectedEvent += ControllerCountChanged;
        ReInput.ControllerDisconnectedEvent += ControllerCountChanged;
        UpdateLayout();
    }

    protected override void OnHidden()
    {
        base.OnHidden();
        ReInput.ControllerConnectedEvent -= ControllerCountChanged;
        ReInput.ControllerDisconnectedEvent -= ControllerCountChanged;
        DetachLayout();
    }

    private void ControllerCountChanged(ControllerStatusChangedEventArgs e)
    {
        UpdateLayout();
        if (!belongsTo._controller.IsPlayerControlled())
        {
            Hide();
        }
    }

    public void UpdateLayout()
    {
        if (!GameUtil.CoopMode)
        {
            // Switching back to single player releases any region this layout held. When the
            // profile is already single player, nothing changes.
            if (adapter.profile != singlePlayerLayout)
            {
                adapter.profile = singlePlayerLayout;
                DetachLayout();
            }
            return;
        }

        if (adapter.profile != coopLayout)
        {
            adapter.profile = coopLayout;
        }

        // The layout releases its own slot first, so the checks below see only other layouts'
        // claims.
        DetachLayout();

        if (leftCoopLayout == null && rightCoopLayout == null)
        {
            // When both regions are free, this layout takes the side away from the other
            // character. If the other character is on the left half of the screen, this one takes
            // the right region.
            Character other = belongsTo == GameUtil.PlayerCharacter ? GameUtil.CatCharacter : GameUtil.PlayerCharacter;
            if (GameUtil.ExplorationCamera.ScreenCamera.WorldToViewportPoint(other.transform.position).x < 0.5f)
            {
                adapter.regionIndex = rightRegionIndex;
                rightCoopLayout = this;
            }
            else
            {
                adapter.regionIndex = leftRegionIndex;
                leftCoopLayout = this;
            }
        }
        else if (leftCoopLayout != null)
        {
            adapter.regionIndex = rightRegionIndex;
            rightCoopLayout = this;
        }
        else
        {
            adapter.regionIndex = leftRegionIndex;
            leftCoopLayout = this;
        }
    }

    private void DetachLayout()
    {

        if (leftCoopLayout == this)
        {
            leftCoopLayout = null;
        }

        if (rightCoopLayout == this)
        {
            rightCoopLayout = null;
        }
    }
}
