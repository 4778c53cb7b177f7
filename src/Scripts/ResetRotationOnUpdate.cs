/*
 * Clears the object's world rotation each frame after Update, so it stays unrotated whatever its
 * parent does.
 */
using UnityEngine;

public class ResetRotationOnUpdate : MonoBehaviour
{
    void LateUpdate()
    {
        transform.rotation = Quaternion.identity;
    }
}
