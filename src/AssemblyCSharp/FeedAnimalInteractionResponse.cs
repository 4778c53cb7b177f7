/*
 * Feeds an animal through a trade. While an interaction runs, it listens for a successful
 * transaction into its own destination inventory and feeds the animal the first committed item.
 * For a sheep, it also tags the animal to follow and board the boat. When the boat flag is set, it
 * plays an eating behaviour for a fixed time through a coroutine.
 */
using System.Collections;
using UnityEngine;

public class FeedAnimalInteractionResponse : CharacterTradeInteractionResponse
{
	public ItemGiveCategory _category;

	[Tooltip("Flag will be added when animal fed")]
	public GameFlag _destinationSpecificFlag;

	public BehaviourFlag _eatBehaviourFlag;

	private AnimalStateManager _animalStateManager;

	public float _timeToStayInEatAnimation = 15f;

	private string _animation;

	private Character _animal;

	protected override void Awake()
	{
		base.Awake();
		_animalStateManager = GetComponentInParent<AnimalStateManager>();
		_animal = GetComponentInParent<Character>();
	}

	protected override void OnInteractionStart()
	{
		base.OnInteractionStart();
		// Clears any eating behaviour left from an earlier feed before the trade begins.
		_animal._behaviourManager.RemoveBehaviourFlag(_eatBehaviourFlag);
		_tradeHandler.TransactionSucceeded += OnTransactionSucceededCallback;
	}

	protected override void OnInteractionEnd()
	{
		if (_tradeHandler.running)
		{
			_tradeHandler.CancelTrade();
		}
		// Pairs with the subscription in OnInteractionStart, so later trades on the same handler
		// do not run this response's callback.
		_tradeHandler.TransactionSucceeded -= OnTransactionSucceededCallback;
		base.OnInteractionEnd();
	}

	private void OnTransactionSucceededCallback(Inventory.Transaction transaction)
	{
		// Ignores transactions whose destination is not this response's inventory.
		if (transaction.destinationInventory != _destinationInventory)
		{
			return;
		}
		ItemData itemData = transaction.GetCommitedItems()[0].Item;
		// Sheep are claimed for the boat only when the boat flag is absent; the feeding below
		// happens in both cases.
		if (_animalStateManager._animalType == AnimalType.SHEEP && !GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_STELLA_ON_BOAT))
		{
			if (_animalStateManager._state.HasStatusFlag(StatusFlag.IN_ISLAND_ENCLOSURE))
			{
				_animalStateManager.RemoveFlag(StatusFlag.IN_ISLAND_ENCLOSURE);
			}
			_animalStateManager.AddFlag(StatusFlag.FOLLOW_AFTER_FED);
			_animalStateManager.AddFlag(StatusFlag.ON_BOARD);
			GameUtil.EventManager.FireEvent(GameEventType.SHEEP_ACQUIRED);
			if (_destinationSpecificFlag != GameFlag.NONE)
			{
				GameFlagManager.GetInstance().AddFlag(_destinationSpecificFlag);
			}
		}
		_animalStateManager.FeedAnimal(itemData, _category);
		if (GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_STELLA_ON_BOAT))
		{
			_animal._behaviourManager.AddBehaviourFlag(_eatBehaviourFlag);
			StartCoroutine(RemoveBehaviourFlag());
		}
		InteractEnd();
	}

	private IEnumerator RemoveBehaviourFlag()
	{
		yield return new WaitForSeconds(_timeToStayInEatAnimation);
		_animal._behaviourManager.RemoveBehaviourFlag(_eatBehaviourFlag);
		yield return null;
		StopAllCoroutines();
	}
}
