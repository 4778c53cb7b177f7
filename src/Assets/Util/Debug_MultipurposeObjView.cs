/*
 * A component whose Start and Update methods contain no code.
 */
using UnityEngine;

public class Debug_MultipurposeObjView : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
