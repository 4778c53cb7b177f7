/*
 * Picks the object that a targeting request should aim at, choosing between the player and the
 * cat.
 */
using UnityEngine;

public class PlayerTarget : ObjectTarget
{
    public override GameObject GetTarget()
    {
        return GameUtil.PlayerObject;
    }

    public override GameObject GetClosestTarget(Transform requestSource, float maxDistance)
    {
        // An NPC-controlled cat is never chosen, so the player is returned.
        if(GameUtil.CatObject.GetComponent<Character>()._characterType == CharacterType.NPC)
        {
            return GameUtil.PlayerObject;
        }
        else
        {
            // Distances are compared squared in 2D, dropping z and the square root; maxDistance is
            // not used, and on a tie the player is returned.
            float squaredDistanceToCat = ((Vector2)(GameUtil.CatObject.transform.position  - requestSource.transform.position)).sqrMagnitude;
            float squaredDistanceToPlayer = ((Vector2)(GameUtil.PlayerObject.transform.position - requestSource.transform.position)).sqrMagnitude;

            if (squaredDistanceToCat < squaredDistanceToPlayer)
            {
                return GameUtil.CatObject;
            }
            else
            {
                return GameUtil.PlayerObject;
            }
        }
        
    }
}
