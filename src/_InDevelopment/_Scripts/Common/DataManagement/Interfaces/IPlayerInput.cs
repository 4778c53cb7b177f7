/*
 * Player input contract: button and axis queries, injected fake buttons and directions, an enabled
 * switch, and cursor activity.
 */
using UnityEngine;

public interface IPlayerInput
{
	/// <summary>
	/// Every query defaults bypassDisable to false, so results are subject to the enabled state
	/// unless a caller opts out.
	/// </summary>
	bool GetButton(InputType inputType, bool bypassDisable = false);

	bool GetButtonDown(InputType inputType, bool bypassDisable = false);

	bool GetButtonUp(InputType inputType, bool bypassDisable = false);

	/// <summary>
	/// By default this reads the HORIZONTAL and VERTICAL axes with a threshold of 0.2.
	/// </summary>
	Vector2 GetInputDirection(bool bypassDisable = false, float treshold = 0.2f, InputType horizontalAxis = InputType.HORIZONTAL, InputType verticalAxis = InputType.VERTICAL);

	float GetAxis(InputType axisName, bool bypassDisable = false);

	/// <summary>
	/// Fake held, down and up buttons each have their own separate add and remove pair.
	/// </summary>
	void AddFakeButton(InputType fakeButton);

	void RemoveFakeButton(InputType fakeButton);

	void AddFakeButtonDown(InputType fakeButtonDown);

	void RemoveFakeButtonDown(InputType fakeButtonDown);

	void AddFakeButtonUp(InputType fakeButtonUp);

	void RemoveFakeButtonUp(InputType fakeButtonUp);

	bool GetEnabled();

	void SetEnabled(bool value);

	Vector2 GetFakeDirection();

	/// <summary>
	/// A fake direction is set and read as a Vector2, separately from the fake buttons.
	/// </summary>
	void SetFakeDirection(Vector2 value);

	bool GetCursorActive();

	void SetCursorActive(bool value);
}
