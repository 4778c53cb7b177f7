/*
 * Mirrors every direct child across this object's local X axis by negating its local X position,
 * the Z part of its rotation and its X scale.
 */
using UnityEngine;

public class FlipInternal : MonoBehaviour
{
    public void flipInternal()
    {

        foreach (Transform child in transform)
        {

            //flip internal children
            child.transform.localPosition = new Vector3(-child.transform.localPosition.x, child.transform.localPosition.y, child.transform.localPosition.z);
            // Negating only the quaternion's Z turns a pure Z rotation of 30 degrees into -30
            // degrees.
            child.transform.localRotation = new Quaternion(child.transform.localRotation.x, child.transform.localRotation.y, -child.transform.localRotation.z, child.transform.localRotation.w);
            child.transform.localScale = new Vector3(-child.transform.localScale.x, child.transform.localScale.y, child.transform.localScale.z);

        }

        print("Flipped all children");
    }
}
