/*
 * Shows map info for a NavEvent only while that event is not blocked.
 */
using UnityEngine;

[RequireComponent( typeof( Collider2D ) )]
public class NavEventInfoTrigger : StandaloneNavMapInfoTrigger
{
    public NavEvent _navEvent;

    #region StandaloneNavMapInfoTrigger Interface Functions

    public override bool CanShow()
    {
        return !_navEvent.blocked;
    }

    #endregion
}
