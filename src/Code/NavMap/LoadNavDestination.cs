/*
 * Holds a reference to a nav destination and has no behaviour of its own.
 */
using UnityEngine;

public class LoadNavDestination : MonoBehaviour
{
    public NavDestination _destination;
}
