/*
 * Places a player's co-op UI panel on a screen side and keeps it there while controllers come and
 * go. Reservation goes through two static flags shared by every instance, one for the left half
 * and one for the right. A panel claims a side in ReservePosition, from OnShown or after a
 * controller change, and gives it back in FreePosition, from OnHidden or before it claims again.
 * After placing, the panel can be nudged back inside the screen margins, and breakpoint targets
 * are shown, hidden or aligned for the side it got.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;

public class CoopUI : UIPiece
{
    /// <summary>
    /// Shared by all instances, so at most one panel holds each side until FreePosition clears it.
    /// </summary>
    static bool leftSideTaken;
    static bool rightSideTaken;

    public Character _belongsTo;
    public Vector2 _screenMargins = new Vector2(1f, 1f);
    public RectTransform _root;
    public RectTransform _bounds;
    public GameObject _disableOnDisconnect;
    public bool _stayOnScreen;
    [HideInInspector]
    public Placement currentPlacement;
    public List<Breakpoint> _breakpoints = new List<Breakpoint>();

    protected override void OnShown()
    {
        // Position is reserved before clipping, because the clip measures the panel at its new
        // spot.
        _root.transform.position = ReservePosition();
        if (_stayOnScreen)
        {
            ClipToScreen();
        }

        // The same handler takes both connect and disconnect events. OnHidden removes it again.
        ReInput.ControllerConnectedEvent += ControllerCountChanged;
        ReInput.ControllerDisconnectedEvent += ControllerCountChanged;
        UpdateBreakpoints();
    }
    /// <summary>
    /// Breakpoints whose placement matches currentPlacement copy their matchTransform's position,
    /// scale and rotation onto the target. Only breakpoints with enabledWhileBreakpoint change
    /// whether targets are active.
    /// </summary>
    void UpdateBreakpoints()
    {
        List<GameObject> disable = new List<GameObject>();
        List<GameObject> enable = new List<GameObject>();
        foreach (Breakpoint brk in _breakpoints)
        {
            if (currentPlacement == brk.placement)
            {
                if (brk.matchTransform != null)
                {
                    brk.target.transform.position = brk.matchTransform.position;
                    brk.target.transform.localScale = brk.matchTransform.localScale;
                    brk.target.transform.localRotation = brk.matchTransform.localRotation;
                }
                if (brk.enabledWhileBreakpoint) enable.Add(brk.target);
            }
            else
            {
                if (brk.enabledWhileBreakpoint) disable.Add(brk.target);
            }
        }
        // All disables run before any enables, so a target named by both a matching and a
        // non-matching breakpoint ends up active.
        foreach (GameObject disableTarget in disable)
        {
            disableTarget.SetActive(false);
        }
        foreach (GameObject enableTarget in enable)
        {
            enableTarget.SetActive(true);
        }
    }

    void ControllerCountChanged(ControllerStatusChangedEventArgs e)
    {

        if (_belongsTo._controller.IsPlayerControlled())
        {
            // The panel frees its side before reserving again, so it can take the same side back
            // or move when the other panel has moved.
            FreePosition();
            _root.transform.position = ReservePosition();
            if (_stayOnScreen)
            {
                ClipToScreen();
            }
            _disableOnDisconnect.SetActive(true);
            UpdateBreakpoints();
        }
        else
        {

            // While the character is not player-controlled, only _disableOnDisconnect is hidden.
            // The reserved side and the position are kept.
            _disableOnDisconnect.SetActive(false);

        }
    }

    protected override void OnHidden()
    {
        FreePosition();

        ReInput.ControllerConnectedEvent -= ControllerCountChanged;
        ReInput.ControllerDisconnectedEvent -= ControllerCountChanged;
    }

    /// <summary>
    /// Moves the panel by the smallest shift that keeps _bounds inside the UI camera's visible
    /// area, shrunk by _screenMargins on every edge.
    /// </summary>
    public void ClipToScreen()
    {
        Vector2 min, max;
        min = GameUtil.UICamera.ViewportToWorldPoint(Vector3.zero);
        max = GameUtil.UICamera.ViewportToWorldPoint(Vector3.one);
        min += _screenMargins;
        max -= _screenMargins;

        Rect bounds = new Rect();
        Vector3[] corners = new Vector3[4];
        _bounds.GetWorldCorners(corners);
        // GetWorldCorners returns the corners in the order bottom-left, top-left, top-right,
        // bottom-right. So these differences are the world height and width.
        bounds.height = corners[1].y - corners[0].y;
        bounds.width = corners[3].x - corners[0].x;
        bounds.center = _root.position;
        Vector2 currentMove = Vector2.zero;
        // For example, a right limit of 10 and a bounds right edge of 11 give a shift of -1. On
        // each axis only one edge is corrected, so when the bounds are wider than the area the
        // right or top edge wins.
        if (bounds.max.x > max.x)
        {
            currentMove.x = max.x - bounds.max.x;
        }
        else if (bounds.min.x < min.x)
        {
            currentMove.x = min.x - bounds.min.x;
        }

        if (bounds.max.y > max.y)
        {
            currentMove.y = max.y - bounds.max.y;
        }
        else if (bounds.min.y < min.y)
        {
            currentMove.y = min.y - bounds.min.y;
        }

        _root.transform.position = _root.transform.position + (Vector3)currentMove;
    }

    public enum Placement { None = 0, Left = 1, Center = 2, Right = 3 }
    /// <summary>
    /// Outside co-op the panel is centred and no side flag is touched. In co-op, when both sides
    /// are free, the panel takes the side of the screen its character stands on. When one side is
    /// taken, it takes the other.
    /// </summary>
    public virtual Vector3 ReservePosition()
    {
        Vector3 pos = _root.transform.position;

        if (!GameUtil.CoopMode)
        {
            pos.x = ViewportToWorldX(0.5f);
            currentPlacement = Placement.Center;
            return pos;
        }

        if (!rightSideTaken && !leftSideTaken)
        {
            // The side is chosen from the character's viewport x in the exploration camera. Below
            // 0.5 means the left half.
            if (GameUtil.ExplorationCamera.ScreenCamera.WorldToViewportPoint(_belongsTo.transform.position).x < 0.5f)
            {
                leftSideTaken = true;
                currentPlacement = Placement.Left;
                pos.x = ViewportToWorldX(0.25f);
            }
            else
            {
                rightSideTaken = true;
                currentPlacement = Placement.Right;
                pos.x = ViewportToWorldX(0.75f);
            }
        }
        else if (!rightSideTaken && leftSideTaken)
        {
            rightSideTaken = true;
            currentPlacement = Placement.Right;
            pos.x = ViewportToWorldX(0.75f);
        }
        else if (!leftSideTaken && rightSideTaken)
        {
            leftSideTaken = true;
            currentPlacement = Placement.Left;
            pos.x = ViewportToWorldX(0.25f);
        }

        // When both sides are already taken, no branch runs: x is left as it was and
        // currentPlacement is not assigned.
        return pos;
    }
    public virtual void FreePosition()
    {
        // A side flag is cleared only when this panel is the one holding it.
        if (currentPlacement == Placement.Left) leftSideTaken = false;
        if (currentPlacement == Placement.Right) rightSideTaken = false;

        currentPlacement = Placement.None;
    }

    /// <summary>
    /// Converts a horizontal viewport fraction into UI world x at mid-height. For example, 0.25
    /// gives the x of the quarter-screen line.
    /// </summary>
    private float ViewportToWorldX(float viewport)
    {
        return GameUtil.UICamera.ViewportToWorldPoint(new Vector3(viewport, 0.5f, 0.5f)).x;
    }

    /// <summary>
    /// Links a placement to a target object. The target can copy matchTransform and be active only
    /// while that placement holds.
    /// </summary>
    [System.Serializable]
    public class Breakpoint
    {
        public Placement placement;
        public GameObject target;
        public Transform matchTransform;
        public bool enabledWhileBreakpoint;
    }
}
