/*
 * Holds a single AnimationCurve as an asset created from the editor's Create menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CurveData", menuName = "Cylevo/Data/CurveData", order = 1)]
public class CurveData : ScriptableObject
{
	public AnimationCurve curve;
}
