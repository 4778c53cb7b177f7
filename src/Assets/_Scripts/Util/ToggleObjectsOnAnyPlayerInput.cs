using UnityEngine;

public class ToggleObjectsOnAnyPlayerInput : MonoBehaviour
{
	public GameObject[]							_objectsToEnable;
	public GameObject[]                         _objectsToDisable;
	public bool                                 _buttonsOnly = true;

	/// <summary>
	/// Applies on every frame while input is held. Directions count only when _buttonsOnly is
	/// false.
	/// </summary>
	private void LateUpdate()
	{
		// Activates if any directional button is pressed or any face button is pressed.
		if ((!_buttonsOnly && GameUtil.MainPlayerController.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL) != Vector2.zero) ||
			(GameUtil.MainPlayerAnyButtonPressed()))
		{
			foreach (var obj in _objectsToEnable)
			{
				obj.SetActive(true);
			}

			// The disable list is applied last, so an object in both lists ends up disabled.
			foreach (var obj in _objectsToDisable)
			{
				obj.SetActive(false);
			}
		}
	}
}
