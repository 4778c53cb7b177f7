/*
 * At Start, assigns the UI camera to the Canvas on this object.
 */
using UnityEngine;

public class SetCanvasEventController : MonoBehaviour
{
	void Start() 
    {
		GetComponent<Canvas>().worldCamera = GameUtil.UICamera;
    }
}
