/*
 * Runs a configured command block on a character's controller each time this object is enabled,
 * framing it as a sequence step that ends once the controller reports no commands running. The
 * controller is taken from the player or cat object when none is assigned.
 */
using UnityEngine;

public class ExecuteCommandsOnEnable : SequentiableBehaviour
{
	public enum CharacterType
    {
		Player,
		Cat
    }

	public CharacterType quickCharacter;

	//if we want to execute commands on a character's controller manually
	public BaseController playerController;
	public bool cancelCommandsOnDisable;

	public bool disableWhenComplete;

    [Space(5f)]
	public BaseController.CommandBlock commandBlock;

	void SetController()
    {
		playerController = quickCharacter == CharacterType.Player ? GameUtil.PlayerObject.GetComponentInChildren<BaseController>() : GameUtil.CatObject.GetComponentInChildren<BaseController>();
    }

    void OnEnable()
    {
        if(playerController == null)
        {
			SetController();
        }

		playerController.ExecuteCommands(commandBlock);

		StartSequence();
	}

	void OnDisable()
    {
		if (playerController.commandsExecuting && cancelCommandsOnDisable)
			playerController.StopCommandExecution();

		EndSequence();
	}

	void Update()
    {
		// Checked every frame, so the sequence ends and the object can deactivate on the first
		// frame the controller finishes.
		if (disableWhenComplete && !playerController.commandsExecuting)
			gameObject.SetActive(false);
		if (!playerController.commandsExecuting)
			EndSequence();
	}
}
