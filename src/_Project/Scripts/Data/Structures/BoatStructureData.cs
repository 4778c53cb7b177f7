using UnityEngine;

using UnityEngine.SceneManagement;

#if UNITY_EDITOR
using UnityEditor;
#endif

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Structures/BoatStructureData", order = 1)]
public class BoatStructureData : BoatComponentData
{
}
