/*
 * While a character's rigidbody is inside this 2D trigger, its NPC controller is disabled, then
 * re-enabled on exit. Any entering character, NPC or not, also has its stored last active
 * directions zeroed.
 */
using UnityEngine;

public class DisableAIControllersInTrigger : MonoBehaviour
{
	void OnTriggerEnter2D(Collider2D collision)
	{
		if(collision.attachedRigidbody == null)
		{
			return;
		}

		Character c = collision.attachedRigidbody.GetComponent<Character>();

		if(c == null)
		{
			return;
		}

		if(c._controller is NPCController)
		{
			c._controller.enabled = false;
		}

        c._behaviourManager.lastActiveDirection = Vector2.zero;
        c._behaviourManager._lastBehaviour.LastActiveDirection = Vector2.zero;
    }

	void OnTriggerExit2D(Collider2D collision)
	{
		if(collision.attachedRigidbody == null)
		{
			return;
		}

		Character c = collision.attachedRigidbody.GetComponent<Character>();

		if(c == null)
		{
			return;
		}

		if(c._controller is NPCController)
		{
			c._controller.enabled = true;
		}
    }
}
