using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.U2D;

/// <summary>
/// Unity calls this component's messages in edit mode as well as in play mode.
/// </summary>
[ExecuteInEditMode] 
public class SpriteShapeHelper : MonoBehaviour
{


}
