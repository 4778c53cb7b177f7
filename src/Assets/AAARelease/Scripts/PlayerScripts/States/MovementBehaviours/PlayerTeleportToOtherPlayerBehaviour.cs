/*
 * On the teleport input, this puts the character's feet on the other character's feet, provided
 * they are at least _minDistance apart, and ends at once. Before moving, it leaves any see-inside
 * mask it touches; afterwards it enters the mask the other character touches.
 */
using UnityEngine;

public class PlayerTeleportToOtherPlayerBehaviour : BaseBehaviour
{
    public float _minDistance = 2f;

    /// <summary>
    /// One buffer shared by all instances and reused on every call.
    /// </summary>
    private static readonly Collider2D[] _touching = new Collider2D[20];

    public static SeeInsideMask CurrentlyCollidingInsideMask(BehaviourManager manager)
    {
        if (manager == null || manager.physicsManager == null)
        {
            return null;
        }
        // ~0 queries all layers; the first touched collider in buffer order that has a mask wins.
        int count = manager.physicsManager.GetCurrentlyTouchingColliders(~0, true, _touching);
        for (int i = 0; i < count; i++)
        {
            IsInsideCollider inside = _touching[i].GetComponent<IsInsideCollider>();
            if (inside != null && inside._seeInsideMask != null)
            {
                return inside._seeInsideMask;
            }
        }
        return null;
    }

    private Character OtherCharacter()
    {
        Character self = _manager._character;
        // The player's partner is the cat, and anyone else's partner is the player. The result is
        // null if that partner is the character itself.
        Character other = self == GameUtil.PlayerCharacter ? GameUtil.CatCharacter : GameUtil.PlayerCharacter;
        return other != self ? other : null;
    }

    protected override void InitiateInternal()
    {
        Character other = OtherCharacter();
        SeeInsideMask mask = CurrentlyCollidingInsideMask(_manager);
        if (mask != null)
        {
            mask.ExitInside(_manager, true);
        }
        // Momentum is cleared so that none is carried to the destination.
        _manager.physicsManager.ChangeVelocityExternal(Vector2.zero);
        _manager.physicsManager.feetPosition = other._physicsManager.feetPosition;
        // Pushes the moved transform to physics before the next contact query.
        Physics2D.SyncTransforms();
        mask = CurrentlyCollidingInsideMask(other._behaviourManager);
        if (mask != null)
        {
            mask.EnterInside(_manager, true);
        }
        Terminate();
    }

    public override bool CanExecute()
    {
        if (!controller.GetActionStart(InputType.TELEPORT_TO_PLAYER))
        {
            return false;
        }
        Character other = OtherCharacter();
        // With _minDistance 2, feet 1.5 apart refuse the teleport.
        return other != null && other._physicsManager != null && other.gameObject.activeInHierarchy
            && Vector2.Distance(other._physicsManager.feetPosition, _manager.physicsManager.feetPosition) >= _minDistance;
    }
}
