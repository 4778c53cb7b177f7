/*
 * While any rigidbody is inside the zone, this zone registers itself as a boat stopper, and it
 * unregisters once the zone is empty. Each physics step it drags every affected body left at the
 * current boat speed. It does this through the body's PhysicsManager external force when one
 * exists, and otherwise by moving the rigidbody directly. On entry and exit it toggles collision
 * ignoring between the body and every ladder on the boat, and on exit it also clears the external
 * force it set.
 */
using UnityEngine;

public class WaterZone : CharacterLayerZone, IBoatStopper
{
    public bool _stopBoatWhenInWater = true;
    public bool _applyRelativeBoatMovement = true;

    private void FixedUpdate()
    {
        if (_stopBoatWhenInWater)
        {
            if (_affectedRigidbodies.Count > 0)
            {
                // This is called on every physics step while the zone is occupied, not only when
                // the first body enters.
                GameUtil.BoatStopperManager.AddStopper(this, true);
            }
            else if (_affectedRigidbodies.Count == 0)
            {
                GameUtil.BoatStopperManager.RemoveStopper(this);
            }
        }

        if (GameUtil.BoatMovementManager != null && _applyRelativeBoatMovement)
        {
            for (int i = 0; i < _affectedRigidbodies.Count; i++)
            {
                if (_affectedRigidbodies[i] != null)
                {
                    PhysicsManager pm = _affectedRigidbodies[i].GetComponent<PhysicsManager>();
                    if(pm)
                    {
                        // This sets a speed rather than a displacement, so no deltaTime is applied
                        // here; the PhysicsManager consumes it.
                        pm.externalForce = Vector2.left * GameUtil.BoatMovementManager.currentBoatSpeed;
                    }
                    else
                    {
                        // This moves the body by a per-step displacement. For example, a boat
                        // speed of 3 and a deltaTime of 0.02 give 0.06 units left per step.
                        _affectedRigidbodies[i].position += Vector2.left * GameUtil.BoatMovementManager.currentBoatSpeed * Time.deltaTime;
                    }
                }
            }
        }
    }

    public void OnDestroy()
    {
        // Unregistering on destroy stops the manager from counting a zone that no longer exists.
        GameUtil.BoatStopperManager.RemoveStopper(this);
    }

    public bool IsTemp()
    {
        return false;
    }

    protected override void EnterZoneInternal(Rigidbody2D rb)
    {
        ChangeLadderCollidersIgnoreState(rb, true);
    }

    protected override void ExitZoneInternal(Rigidbody2D rb)
    {
        ChangeLadderCollidersIgnoreState(rb, false);
        PhysicsManager pm = rb.GetComponent<PhysicsManager>();
        if (pm)
        {
            // Without this reset, a body that left the water would keep the leftward force from
            // its last step in the zone.
            pm.externalForce = Vector2.zero;
        }
    }

    private void ChangeLadderCollidersIgnoreState(Rigidbody2D rb, bool ignore)
    {
        for (int i = 0; i < GameUtil.BoatManager.LaddersOnBoat.Count; i++)
        {
            GameUtil.IgnoreAllRigibodyColliders(rb, GameUtil.BoatManager.LaddersOnBoat[i], _colliderPool, ignore);
        }
    }
}
