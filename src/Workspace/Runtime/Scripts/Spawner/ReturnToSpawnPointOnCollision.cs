/*
 * Sends a colliding rigidbody back to a spawn point. A body whose Character is not an NPC is left
 * alone. Any other body leaves the water zone, if one is set, and has its character controller
 * switched off and on again when it has one. It is then teleported by a UseSpawnPoint found in its
 * children or, lacking one, placed at the world origin.
 */
using UnityEngine;

public class ReturnToSpawnPointOnCollision : MonoBehaviour
{
    public WaterZone _waterZone;

    void OnCollisionEnter2D(Collision2D collision)
    {
        Rigidbody2D rigidBody = collision.collider.attachedRigidbody;
        if (rigidBody != null)
        {
            Character character = rigidBody.GetComponent<Character>();
            // Bodies without a Character go on to the return steps; only non-NPC characters stop
            // here.
            if(character != null && character._characterType != CharacterType.NPC)
            {
                return;
            }
            if (_waterZone)
            {
                _waterZone.ExitZone(rigidBody, true);
            }
            if (character != null)
            {
                character._controller.enabled = false;
                character._controller.enabled = true;
            }

            UseSpawnPoint spawnPoint = rigidBody.GetComponentInChildren<UseSpawnPoint>();
            if (spawnPoint)
            {
                spawnPoint.TeleportToSpawnPoint();
            }
            else
            {
                rigidBody.position = Vector2.zero;
            }
        }
    }
}
