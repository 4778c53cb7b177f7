/*
 * Stores one collision-count setting, 8 by default, and has no behaviour.
 */
using UnityEngine;

public class SplitCollisionObject : MonoBehaviour
{
    public int _numberCollisionPerObject = 8;
}
