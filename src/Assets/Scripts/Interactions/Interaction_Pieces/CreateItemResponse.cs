/*
 * Creates items at regular intervals while the interaction runs. Start stores the character's
 * inventory as the source, resets the timer and plays the animation. Every _spawnTime seconds,
 * Update may consume one listed item from the source. It then adds the creator's items to
 * _targetInventory, or hands them to _itemSpawner when there is no target. The interaction ends
 * once the target has no space or _maxItemCreated is reached. End clears the source and the count.
 */
using System.Collections.Generic;
using UnityEngine;

public class CreateItemResponse : InteractionResponse
{
	public string _creatingItemAnimation;
	public float _spawnTime;
	public ItemCreator _itemCreator;
	public List<ItemProperty> _consumeItem;
	public Inventory _targetInventory;
	public int _maxItemCreated;
	public ItemSpawner _itemSpawner;

	private Inventory _sourceInventory;
	private float _spawnTimer;
	
	private int _itemCreated;

	protected override void OnInteractionStart()
	{
		_sourceInventory = interactingCharacter._inventory;
		_spawnTimer = 0; //Reset timer
		interactingCharacter._animator.Play(_creatingItemAnimation);
		if (CanCreate() == false)
		{
			InteractEnd();
		}
	}

	protected override void OnInteractionEnd()
	{
		_sourceInventory = null;
		_itemCreated = 0;
	}

	void Update()
	{
		// _sourceInventory is set only between start and end, so the timer runs only then; a
		// _spawnTime of zero or less turns spawning off.
		if (_sourceInventory != null && _spawnTime > 0)
		{
			_spawnTimer += Time.deltaTime;
			if (_spawnTimer >= _spawnTime)
			{
				// Subtracting keeps the overshoot: with _spawnTime 2 and a timer of 2.3, the next
				// spawn comes 1.7 seconds later.
				_spawnTimer -= _spawnTime;
				SpawnObject();
			}
		}

		if (CanCreate() == false && running == true)
		{
			InteractEnd();
		}
	}
	
	protected virtual Vector3 GetSpawnPosition()
	{
		return transform.position;
	}

	private void SpawnObject()
	{
		if (CanCreate() == false)
		{
			return;
		}
		// A missing ingredient skips this spawn without counting it, and the interaction keeps
		// running.
		if (_consumeItem.Count > 0)
		{
			if (_sourceInventory.HasItemType(_consumeItem))
			{
				var removeItem = _sourceInventory.GetItemOfType(_consumeItem).Item;
				_sourceInventory.RemoveItem(removeItem);
			}
			else
			{
				return; //Don't spawn object
			}
		}

		if (_targetInventory != null)
		{
			var items = _itemCreator.GetItemDatas();
			for (var i = 0; i < items.Count; i++)
			{
				_targetInventory.AddItem(items[i]);
			}
		}
		else //Use item spawner if we dont have a target inventory
		{
			_itemSpawner.SpawnGroup(_itemCreator.GetItemDatas());
		}

		_itemCreated++;
	}

	/// <summary>
	/// With _maxItemCreated 3, creation is allowed at counts 0, 1 and 2; zero or less means no
	/// limit. It logs an error and returns false when neither output is set.
	/// </summary>
	private bool CanCreate()
	{
		if (_targetInventory == null && _itemSpawner == null)
		{
			Debug.LogError("Neither a target inventory nor an item spawner has been set. Please set either one.");
			return false;
		}
		return (_targetInventory == null || _targetInventory.HasAnEmptySpace()) && //Has inventory and space, or doesn't have an inventory
		(_maxItemCreated <= 0 || _itemCreated < _maxItemCreated); //No max or haven't made max yet
	}
}
