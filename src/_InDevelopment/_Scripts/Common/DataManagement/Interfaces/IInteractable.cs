/*
 * Contract for objects that a BehaviourManager can interact with, covering the interaction
 * lifecycle, cancel and auto rules, and target positions.
 */
using UnityEngine;

public interface IInteractable
{
	/// <summary>
	/// InteractStart and InteractEnd both receive the interacting BehaviourManager and an
	/// Inventory.
	/// </summary>
	void InteractStart(BehaviourManager interacting, Inventory inventory);

	void InteractEnd(BehaviourManager interacting, Inventory inventory);

	bool IsInteractable();

	string GetAnimationOverride();

	bool InteractEndWhenBehaviourEnds();

	bool IsInteractionDone();

	bool CanCancelInteract();

	bool IsAutoInteract();

	/// <summary>
	/// Both positions are 2D Vector2 values: where to interact and where to look.
	/// </summary>
	Vector2 GetInteractPosition();

	Vector2 GetLookAtTarget();
}
