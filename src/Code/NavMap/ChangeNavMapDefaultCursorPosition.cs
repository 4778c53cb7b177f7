/*
 * While enabled, registers itself with the current nav map as a default cursor position. If no map
 * exists at enable or disable time, nothing is added or removed.
 */
using UnityEngine;

public class ChangeNavMapDefaultCursorPosition : MonoBehaviour
{
    public Vector2 _newDefaultPosition;

    void OnEnable()
    {
        if (GameUtil.NavSystem._navMap)
        {
            GameUtil.NavSystem._navMap.AddDefaultPosition(this);
        }
    }

    void OnDisable()
    {
        if (GameUtil.NavSystem._navMap)
        {
            GameUtil.NavSystem._navMap.RemoveDefaultPosition(this);
        }
    }
}
