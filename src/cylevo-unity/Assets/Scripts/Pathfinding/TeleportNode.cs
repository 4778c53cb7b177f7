/*
 * Holds two inspector-set Transforms, from and to; it has no behaviour of its own.
 */
using UnityEngine;

public class TeleportNode : MonoBehaviour
{
    public Transform from;
    public Transform to;
}
