/*
 * At Awake, assigns the game's UI camera to the referenced canvas.
 */
using UnityEngine;

public class SetCanvasCameraToUI : MonoBehaviour
{
	public Canvas _canvas;

	void Awake()
	{
		_canvas.worldCamera = GameUtil.UICamera;
	}
}
