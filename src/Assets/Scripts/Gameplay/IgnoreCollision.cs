/*
 * On Start, makes the 2D physics engine skip collisions between every collider on this object or
 * its children and each collider in the configured list.
 */
using UnityEngine;
using TMPro;
using Rewired;
using BehaviorDesigner.Runtime;
using UnityEngine.Events;
using Sirenix.Serialization;

public class IgnoreCollision : MonoBehaviour
{
    public Collider2D[] _collidersToIgnore;

    private void Start()
    {
        Collider2D[] coliders = GetComponentsInChildren<Collider2D>();
        foreach (Collider2D c in coliders)
        {
            foreach (Collider2D ig in _collidersToIgnore)
            {
                Physics2D.IgnoreCollision(c, ig);
            }
        }
    }
}
