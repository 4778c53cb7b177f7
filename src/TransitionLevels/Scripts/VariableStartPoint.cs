/*
 * On each enable, moves this object to the position and rotation of the first entry, in list
 * order, whose game flag is set; with no such entry it stays where it is.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Sirenix.OdinInspector;

public class VariableStartPoint : MonoBehaviour
{
    [System.Serializable]
    public class FlagStartPoint
    {
        public SearchableGameFlag flag;
        public Transform newTransform;
    }
    public List<FlagStartPoint> _flagStartPoints = new List<FlagStartPoint>();

    private void OnEnable()
    {
        FlagStartPoint startPoint = _flagStartPoints.FirstOrDefault(p => GameFlagManager.GetInstance().HasFlag(p.flag));
        if (startPoint != null)
        {
            transform.position = startPoint.newTransform.position;
            transform.rotation = startPoint.newTransform.rotation;
        }
    }
}
