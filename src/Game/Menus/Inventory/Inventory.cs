/*
 * Tracks an inventory as a list of stack slots, where a slot emptied by removal stays in the list
 * as null so later stacks keep their positions. _capacity caps the number of non-null slots, and a
 * capacity of 0 or less never counts as full. Adding and removing items saves the inventory and
 * raises the change events, unless the call is flagged as initialization. Save data keeps the slot
 * contents plus a record of the starting items already granted, so loading a save can grant later
 * changes to the starting items as a signed difference. The nested transactions check whether
 * items can move from a source inventory to a destination and then move them, either by item type
 * or from specific stack instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Inventory : SerializableObject, IEnumerable<ItemData>
{
    #region Transaction Types

    [Serializable]
    public abstract class Transaction
    {
        public enum Status
        {
            Pending,
            Completed,
            Failed,
        }

        public Status status { get; protected set; }

        public Inventory sourceInventory { get; private set; }

        public Inventory destinationInventory { get; private set; }

        public abstract Transaction reverse { get; }

        public Transaction(Inventory sourceInventory, Inventory destinationInventory)
        {
            this.sourceInventory = sourceInventory;
            this.destinationInventory = destinationInventory;
            status = Status.Pending;
        }

        public abstract List<ItemStack> GetPendingItems();
        public abstract List<ItemStack> GetCommitedItems();

        /// <summary>
        /// Sums price times quantity over the pending stacks, so 3 units of an item worth 10 add
        /// 30; a modifier, if given, replaces each unit price before multiplying.
        /// </summary>
        public int GetPendingGlimValue(ITradePriceModifier modifier = null)
        {
            int total = 0;

            foreach(ItemStack stack in GetPendingItems())
            {
                int price = modifier == null ? stack.Item.glimValue : modifier.ModifyPrice(stack.Item, stack.Item.glimValue);
                total += price * stack.Quantity;
            }

            return total;
        }

        public int GetCommitedGlimValue(ITradePriceModifier modifier = null)
        {
            int total = 0;

            foreach(ItemStack stack in GetCommitedItems())
            {
                int price = modifier == null ? stack.Item.glimValue : modifier.ModifyPrice(stack.Item, stack.Item.glimValue);
                total += price * stack.Quantity;
            }

            return total;
        }

        /// <summary>
        /// Pending plus committed value, with the same modifier applied to both halves.
        /// </summary>
        public int GetTotalGlimValue(ITradePriceModifier modifier = null)
        {
            return GetPendingGlimValue(modifier) + GetCommitedGlimValue(modifier);
        }

        public abstract bool Commit();
        public abstract bool IsValid();
    }

    [Serializable]
    public class ItemTransaction : Transaction
    {
        private List<ItemStack> pendingItems = new List<ItemStack>();
        private List<ItemStack> commitedItems = new List<ItemStack>();

        /// <summary>
        /// Builds a new pending transaction with the two inventories swapped, holding what this one
        /// has committed so far; it is not committed and does not change this transaction.
        /// </summary>
        public override Transaction reverse
        {
            get
            {
                ItemTransaction t = new ItemTransaction(destinationInventory, sourceInventory);
                foreach(ItemStack stack in commitedItems)
                {
                    t.AddPendingItems(stack);
                }
                return t;
            }
        }

        public ItemTransaction(Inventory sourceInventory, Inventory destinationInventory)
            : base(sourceInventory, destinationInventory)
        { }

        public override List<ItemStack> GetPendingItems() { return pendingItems; }

        public override List<ItemStack> GetCommitedItems() { return commitedItems; }

        /// <summary>
        /// Merges into an existing pending stack of the same item, so adding 2 then 3 of one item
        /// leaves one stack of 5, and resets status to Pending.
        /// </summary>
        public void AddPendingItems(ItemData item, int quantity = 1)
        {
            ItemStack stack = GetStack(item, pendingItems);
            if(stack == null)
            {
                pendingItems.Add(new ItemStack(item, quantity));
            }
            else
            {
                stack.Add(quantity);
            }

            status = Status.Pending;
        }

        public void AddPendingItems(ItemStack stack)
        {
            AddPendingItems(stack.Item, stack.Quantity);
        }

        /// <summary>
        /// Lowers the matching pending stack, which stays in the list; status becomes Completed
        /// only when the pending list holds no entries.
        /// </summary>
        public void RemovePendingItems(ItemStack stack)
        {
            ItemStack newStack = GetStack(stack.Item, pendingItems);
            if (newStack != null)
            {
                newStack.Remove(stack.Quantity);
            }

            if(pendingItems.Count == 0)
            {
                status = Status.Completed;
            }
        }

        /// <summary>
        /// Status changes only on failure; a successful commit leaves status as it was.
        /// </summary>
        public override bool Commit()
        {
            if(!IsValid())
            {
                status = Status.Failed;
                return false;
            }

            SwapItems();

            return true;
        }

        public override bool IsValid()
        {
            // Checks slots for the whole pending batch first, then checks that the source has
            // enough of each item.
            if(!destinationInventory.CanStore(pendingItems))
            {
                return false;
            }

            foreach (ItemStack newStack in pendingItems)
            {
                // GetItemCount reads only the first stack of the item in the source, not the total
                // over all its stacks.
                if (sourceInventory.GetItemCount(newStack.Item) < newStack.Quantity)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Moves every pending stack, then, in a second pass, moves the stacks into the committed
        /// list, merging them with committed stacks of the same item.
        /// </summary>
        private void SwapItems()
        {
            List<ItemStack> stacksToRemove = new List<ItemStack>();

            foreach(ItemStack stack in pendingItems)
            {
                // The destination gets the items before the source loses them, so both inventories
                // raise their own add and remove events.
                destinationInventory.AddItem(stack);
                sourceInventory.RemoveItem(stack);

                stacksToRemove.Add(stack);
            }

            // The pending list is edited in a separate loop because removing from a List while a
            // foreach runs over it throws InvalidOperationException.
            foreach(ItemStack stackToRemove in stacksToRemove)
            {
                pendingItems.Remove(stackToRemove);
                ItemStack stack = GetStack(stackToRemove.Item, commitedItems);
                if(stack != null)
                {
                    stack.Add(stackToRemove.Quantity);
                }
                else
                {
                    commitedItems.Add(stackToRemove);
                }
            }
        }

        /// <summary>
        /// Returns the first stack in the given list whose Item equals the item, or null.
        /// </summary>
        private ItemStack GetStack(ItemData item, List<ItemStack> stacks)
        {
            ItemStack itemStack = null;
            foreach(ItemStack stack in stacks)
            {
                if(stack.Item == item)
                {
                    itemStack = stack;
                    break;
                }
            }

            return itemStack;
        }
    }

    [Serializable]
    public class StackTransaction : Transaction
    {
        /// <summary>
        /// One trade: a stack object from the source and how much of it to move.
        /// </summary>
        private class StackTrade
        {
            public ItemStack stack;
            public int quantity;

            public StackTrade(ItemStack stack, int quantityToTrade)
            {
                this.stack = stack;
                this.quantity = quantityToTrade;
            }
        }

        private List<StackTrade> pendingStackTrades = new List<StackTrade>();
        private List<StackTrade> commitedStackTrades = new List<StackTrade>();

        /// <summary>
        /// Reverses through an ItemTransaction, so the way back goes by item type, not by stack
        /// instance.
        /// </summary>
        public override Transaction reverse
        {
            get
            {
                ItemTransaction t = new ItemTransaction(destinationInventory, sourceInventory);
                foreach (ItemStack stack in GetCommitedItems())
                {
                    t.AddPendingItems(stack);
                }
                return t;
            }
        }

        public StackTransaction(Inventory sourceInventory, Inventory destinationInventory)
            : base(sourceInventory, destinationInventory)
        { }

        /// <summary>
        /// Builds new, merged stacks on every call: trades from two stacks of the same item holding
        /// 2 and 3 come back as one stack of 5, and changing the result leaves the trades
        /// untouched.
        /// </summary>
        public override List<ItemStack> GetPendingItems()
        {
            List<ItemStack> stackList = new List<ItemStack>();
            foreach (StackTrade stackTrade in pendingStackTrades)
            {
                ItemStack itemStack = null;
                foreach(ItemStack stack in stackList)
                {
                    if(stack.Item == stackTrade.stack.Item)
                    {
                        itemStack = stack;
                        break;
                    }
                }

                if(itemStack == null)
                {
                    itemStack = new ItemStack(stackTrade.stack.Item, stackTrade.quantity);
                    stackList.Add(itemStack);
                }
                else
                {
                    itemStack.Add(stackTrade.quantity);
                }
            }

            return stackList;
        }

        public override List<ItemStack> GetCommitedItems()
        {
            List<ItemStack> stackList = new List<ItemStack>();
            foreach (StackTrade stackTrade in commitedStackTrades)
            {
                ItemStack itemStack = null;
                foreach (ItemStack stack in stackList)
                {
                    if (stack.Item == stackTrade.stack.Item)
                    {
                        itemStack = stack;
                        break;
                    }
                }

                if (itemStack == null)
                {
                    itemStack = new ItemStack(stackTrade.stack.Item, stackTrade.quantity);
                    stackList.Add(itemStack);
                }
                else
                {
                    itemStack.Add(stackTrade.quantity);
                }
            }

            return stackList;
        }

        /// <summary>
        /// Trades are keyed by stack reference, so two different stacks of the same item stay
        /// separate trades.
        /// </summary>
        public void AddPendingItems(ItemStack stack, int quantityToTrade)
        {
            StackTrade trade = GetTrade(stack, pendingStackTrades);
            if (trade == null)
            {
                pendingStackTrades.Add(new StackTrade(stack, quantityToTrade));
            }
            else
            {
                trade.quantity = trade.quantity + quantityToTrade;
            }

            status = Status.Pending;
        }

        /// <summary>
        /// Clamps at zero, so removing 5 from a trade of 3 leaves 0; the trade stays in the list
        /// with quantity 0.
        /// </summary>
        public void RemovePendingItems(ItemStack stack, int quantityToRemove)
        {
            StackTrade newTrade = GetTrade(stack, pendingStackTrades);
            if (newTrade != null)
            {
                newTrade.quantity = Mathf.Max(0, newTrade.quantity - quantityToRemove);
            }

            if (pendingStackTrades.Count == 0)
            {
                status = Status.Completed;
            }
        }

        public override bool Commit()
        {
            if (!IsValid())
            {
                status = Status.Failed;
                return false;
            }

            SwapItems();

            return true;
        }

        /// <summary>
        /// Every traded stack must still be in the source, by reference, and must hold at least the
        /// quantity traded from it.
        /// </summary>
        public override bool IsValid()
        {
            if (!destinationInventory.CanStore(GetPendingItems()))
            {
                return false;
            }

            foreach (StackTrade stackTrade in pendingStackTrades)
            {
                if (!sourceInventory.HasItemStack(stackTrade.stack))
                {
                    return false;
                }

                if (stackTrade.stack.Quantity < stackTrade.quantity)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Committed trades are appended without merging; GetCommitedItems merges them when read.
        /// </summary>
        private void SwapItems()
        {
            List<StackTrade> stacksToRemove = new List<StackTrade>();

            foreach (StackTrade trade in pendingStackTrades)
            {
                destinationInventory.AddItem(trade.stack.Item, trade.quantity, false);
                // RemoveItemAtIndex resolves the slot to its item and removes by item, so the
                // quantity comes off the first stack of that item in the source.
                sourceInventory.RemoveItemAtIndex(sourceInventory.GetStackIndex(trade.stack), trade.quantity);

                stacksToRemove.Add(trade);
            }

            foreach (StackTrade stackToRemove in stacksToRemove)
            {
                pendingStackTrades.Remove(stackToRemove);
                commitedStackTrades.Add(stackToRemove);
            }
        }

        /// <summary>
        /// Matches by stack reference, not by item.
        /// </summary>
        private StackTrade GetTrade(ItemStack stack, List<StackTrade> trades)
        {
            StackTrade tradeStack = null;
            foreach (StackTrade trade in trades)
            {
                if (trade.stack == stack)
                {
                    tradeStack = trade;
                    break;
                }
            }

            return tradeStack;
        }
    }

    #endregion

    /// <summary>
    /// When set, capacity and canTradeTo come from _inventoryData during loading and new-save
    /// setup, and its starting items replace _startingItems.
    /// </summary>
    public bool _setPropertiesFromData = false;
    /// <summary>
    /// When set, ChangeCapacity will not set a capacity below the number of occupied slots.
    /// </summary>
    public bool _dontReduceCapacityBelowItemSize = false;
    public InventoryData _inventoryData;
    public bool _canTradeTo = true;

    /// <summary>
    /// Starting stacks used when _setPropertiesFromData is off or _inventoryData is null.
    /// </summary>
    public List<ItemStack> _startingItems = new List<ItemStack>();

    /// <summary>
    /// Most non-null stacks allowed; 0 or less means IsFull never returns true.
    /// </summary>
    public int _capacity = 3;

    /// <summary>
    /// Checked in order in Awake; the first entry whose flag is set replaces _inventoryData.
    /// </summary>
    public List<ConditionalInventoryData> _inventoryDataOverride = new List<ConditionalInventoryData>();

    /// <summary>
    /// Slot list where null marks a free slot; its Count can be larger than the number of stacks.
    /// </summary>
    protected List<ItemStack> _items = new List<ItemStack>();

    [SerializeField]
    private class SerializedInventory
    {
        public List<SerializableItemStack> usedStartingItems;
        public List<SerializableItemData> items = new List<SerializableItemData>();
        public List<int> quantities = new List<int>();
    }

    /// <summary>
    /// Shared by Serialize, Deserialize and SaveUsedStartingItems, so the usedStartingItems record
    /// survives between saves.
    /// </summary>
    private SerializedInventory _serializedInventory = new SerializedInventory();

    #region Events

    /// <summary>
    /// Receives GetMaxItemCount, the slot count including empty slots, not the number of stacks.
    /// </summary>
    public ActionDelegate<Action<int>> ItemCountChanged = new ActionDelegate<Action<int>>();
    public ActionDelegate<Action> InventoryChanged = new ActionDelegate<Action>();
    public ActionDelegate<Action<ItemData, int>> ItemAdded = new ActionDelegate<Action<ItemData, int>>();
    public ActionDelegate<Action<ItemData, int>> ItemRemoved = new ActionDelegate<Action<ItemData, int>>();

    public ActionDelegate<Action<ItemStack>> ItemStackAdded = new ActionDelegate<Action<ItemStack>>();
    public ActionDelegate<Action<ItemStack>> ItemStackRemoved = new ActionDelegate<Action<ItemStack>>();

    #endregion

    #region Save Methods

    /// <summary>
    /// The override is picked before base.Awake is called, so it is already in place when
    /// base.Awake runs.
    /// </summary>
    protected override void Awake()
    {
        foreach (ConditionalInventoryData conditionalInventory in _inventoryDataOverride)
        {
            if (GameFlagManager.GetInstance().HasFlag(conditionalInventory.flag))
            {
                _inventoryData = conditionalInventory.inventoryData;
                break;
            }
        }

        base.Awake();
    }

    private void OnEnable()
    {
        InventoryChanged.Invoke();
    }

    private void OnDisable()
    {
        InventoryChanged.Invoke();
    }

    /// <summary>
    /// Writes one entry per slot, empty slots as null with quantity 0, so slot positions survive a
    /// save and load.
    /// </summary>
    public override byte[] Serialize()
    {
        // The loop below indexes both lists up to _items.Count, so they are sized to match first.
        GameUtil.ResizeClassList<SerializableItemData>(_serializedInventory.items, _items.Count);
        GameUtil.ResizeStructList(_serializedInventory.quantities, _items.Count);

        for (int i = 0; i < _items.Count; i++)
        {
            ItemStack stack = _items[i];
            if (stack != null && stack.Item != null)
            {
                _serializedInventory.items[i] = stack.Item;
                _serializedInventory.quantities[i] = stack.Quantity;
            }
            else
            {
                _serializedInventory.items[i] = null;
                _serializedInventory.quantities[i] = 0;
            }
        }


        return DataSerializer.Serialize(_serializedInventory);
    }

    public override void Deserialize(byte[] data)
    {
        // Asset-driven properties are applied before the data is read, even when the data turns
        // out to be empty.
        if (_setPropertiesFromData && _inventoryData != null)
        {
            _canTradeTo = _inventoryData.canTradeTo;
            _capacity = _inventoryData.capacity;
        }

        //Reset items list
        _items = new List<ItemStack>();

        // With no save data the inventory stays empty and no starting items are granted here.
        if (data == null || data.Length == 0)
        {
            return;
        }

        _serializedInventory = DataSerializer.Deserialize<SerializedInventory>(data);

        // A null result is treated as the older list-of-strings format.
        if (_serializedInventory == null)
        {
            _serializedInventory = new SerializedInventory();

            IEnumerable<IItemStack> prevSavedItemStacks = (_setPropertiesFromData && _inventoryData != null) ? _inventoryData.startingItems : _startingItems;

            /// Save all the starting items, since no save data exits
            SaveUsedStartingItems(prevSavedItemStacks);

            /// LEGACY VERSION
            /// ==============
            List<string> legacyLoad = DataSerializer.Deserialize<List<string>>(data);
            if (legacyLoad != null)
            {
                // Each entry is split on '$': part 0 looks up the item data and part 1 is parsed
                // as the quantity; empty entries and unknown items become empty slots, and entries
                // past _capacity are dropped.
                for (int i = 0; i < legacyLoad.Count && i < _capacity; i++)
                {
                    if (legacyLoad[i] != string.Empty)
                    {
                        string[] stackData = legacyLoad[i].Split('$');
                        if (stackData != null && stackData.Length > 0 && stackData[0] != string.Empty && GameUtil.DataManager.GetItemData(stackData[0]) != null)
                        {
                            _items.Add(new ItemStack(GameUtil.DataManager.GetItemData(stackData[0]), int.Parse(stackData[1])));
                        }
                        else
                        {
                            _items.Add(null);
                        }
                    }
                    else
                    {
                        _items.Add(null);
                    }
                }

                /// Don't do the NEW LOAD below for inventory legacy loads. 
                return;
            }
        }
        else
        {
            // Slots whose item is missing come back as null, so slot positions match what
            // Serialize wrote.
            for (int i = 0; i < _serializedInventory.items.Count; i++)
            {
                if(_serializedInventory.items[i] == null || _serializedInventory.items[i].item == null)
                {
                    _items.Add(null);
                }
                else
                {
                    _items.Add(new ItemStack((ItemData)_serializedInventory.items[i], _serializedInventory.quantities[i]));
                }
            }


            // The diff below is the current starting items minus the recorded ones: if the
            // starting items now hold 2 of an item and the record held 1, one more is added, and
            // if the record held 3, one is removed.
            IEnumerable<IItemStack> targetItemStacks = (_setPropertiesFromData && _inventoryData != null) ? _inventoryData.startingItems : _startingItems;

            /// Calculate the unadded starting items since the last cross reference
            List<ItemStack> newItemsToAdd = InventoryUtility.DiffItemStacks(targetItemStacks, _serializedInventory.usedStartingItems);

            /// Add the new starting items
            AddItems(newItemsToAdd, true);

            /// Update the used starting items with the new list
            SaveUsedStartingItems(targetItemStacks);
        }
    }

    /// <summary>
    /// Sets up a fresh inventory from starting items and records them as granted so Deserialize
    /// does not grant them again.
    /// </summary>
    public override void NewSerializable()
    {
        _items = new List<ItemStack>();

        if (!_setPropertiesFromData || _inventoryData == null)
        {
            //Add starting items
            for (int i = 0; i < _startingItems.Count && i < _capacity; i++)
            {
                if (_startingItems[i] != null && _startingItems[i].Quantity > 0)
                {
                    ItemStack itemStack = new ItemStack(_startingItems[i].Item, _startingItems[i].Quantity);
                    _items.Add(itemStack);
                }
            }

            SaveUsedStartingItems(_startingItems);
        }
        else
        {
            _canTradeTo = _inventoryData.canTradeTo;
            _capacity = _inventoryData.capacity;

            //Add starting items
            for (int i = 0; i < _inventoryData.startingItems.Count && i < _inventoryData.capacity; i++)
            {
                if (_inventoryData.startingItems[i].Quantity > 0)
                {
                    _items.Add(new ItemStack(_inventoryData.startingItems[i].Item, _inventoryData.startingItems[i].Quantity));
                }
            }

            SaveUsedStartingItems(_inventoryData.startingItems);
        }
    }

    /// <summary>
    /// Replaces the record with the given stacks; every element is cast to ItemStack.
    /// </summary>
    private void SaveUsedStartingItems(IEnumerable<IItemStack> startingItems)
    {
        _serializedInventory.usedStartingItems = new List<SerializableItemStack>();

        foreach (ItemStack originalStack in startingItems)
        {
            _serializedInventory.usedStartingItems.Add(new SerializableItemStack(originalStack));
        }
    }

    #endregion

    /// <summary>
    /// With the clamp flag, asking for 3 while 5 slots are occupied sets capacity to 5. The slot
    /// list is resized to the new capacity too.
    /// </summary>
    public void ChangeCapacity(int newCapacity)
    {
        if(_dontReduceCapacityBelowItemSize)
        {
            newCapacity = Mathf.Max(newCapacity, GetStackCount());
        }

        _capacity = newCapacity;

        GameUtil.ResizeClassList(_items, newCapacity);
    }

    #region Add Items

    public bool AddItem(ItemStack itemStack)
    {
        return AddItem(itemStack.Item, itemStack.Quantity);
    }

    /// <summary>
    /// A negative quantity becomes a removal of the same size and returns true. An existing stack
    /// grows with no capacity check; a new stack needs a non-null item, a positive quantity and a
    /// free slot, and fills the first null slot before appending.
    /// </summary>
    public virtual bool AddItem(ItemData item, int quantity = 1, bool isInitialization = false)
    {
        if(quantity < 0) { RemoveItem(item, quantity * -1, false); return true; }

        bool addedItem = false;
        bool addedStack = false;
        ItemStack itemStack = GetItemStack(item);


        if (itemStack != null)
        {
            itemStack.Add(quantity);
            addedItem = true;
        }
        else if (item != null && quantity > 0 && HasAnEmptySpace())
        {
            itemStack = new ItemStack(item, quantity);
            if (_items.Contains(null))
            {
                _items[_items.IndexOf(null)] = itemStack;
            }
            else
            {
                _items.Add(itemStack);
            }

            addedItem = true;
            addedStack = true;

            // ItemCountChanged fires only when a new stack is created, because only then can the
            // slot count change.
            if (!isInitialization)
            {
                ItemCountChanged.Invoke(GetMaxItemCount());
            }
        }

        // Initialization calls skip Save and every event, so a load can rebuild items without
        // reacting to them.
        if(!isInitialization)
        {
            if(addedItem)
            {
                Save();
                InventoryChanged.Invoke();
                ItemAdded.Invoke(item, quantity);

                if(item is DocumentData)
                {
                    GameUtil.DocumentManager.DocumentAddedToInventory.Invoke(item as DocumentData);
                }
            }

            if (addedStack)
            {
                ItemStackAdded.Invoke(itemStack);
            }
        }

        return addedItem;
    }

    /// <summary>
    /// The batch is checked as a whole before anything changes, so no item is added when any stack
    /// cannot fit; zero quantities are skipped and negative ones are removed.
    /// </summary>
    public virtual bool AddItems(List<ItemStack> stacks, bool isInitialization = false)
    {
        bool couldStore = true;

        if (couldStore && CanStore(stacks))
        {
            foreach (ItemStack stack in stacks)
            {
                if(stack.Quantity > 0)
                {
                    AddItem(stack.Item, stack.Quantity, isInitialization);
                }
                else if(stack.Quantity < 0)
                {
                    RemoveItem(stack.Item, -stack.Quantity, isInitialization);
                }
            }

            return true;
        }
        else
        {
            return false;
        }
    }

    #endregion

    /// <summary>
    /// A negative quantity is handed to AddItem as an addition. Only the first stack of the item is
    /// reduced, and when it reaches 0 or less its slot becomes null, not removed, so later slots
    /// keep their positions. Nothing happens if the item is absent.
    /// </summary>
    public virtual void RemoveItem(ItemData item, int quantity = 1, bool isInitialization = false)
    {
        if(quantity < 0) { AddItem(item, quantity * -1); return; }

        ItemStack itemStack = GetItemStack(item);

        if(itemStack != null)
        {
            bool removedStack = false;

            itemStack.Remove(quantity);

            if (itemStack.Quantity <= 0)
            {
                removedStack = true;

                int index = _items.IndexOf(itemStack);
                _items[index] = null;
            }

            if(!isInitialization)
            {
                Save();
                ItemCountChanged.Invoke(GetMaxItemCount());
                InventoryChanged.Invoke();
                // Reports the requested quantity, even when the stack held less.
                ItemRemoved.Invoke(item, quantity);

                if (removedStack)
                {
                    ItemStackRemoved.Invoke(itemStack);
                }
            }
        }
    }

    public void RemoveItem(ItemStack stack)
    {
        RemoveItem(stack.Item, stack.Quantity);
    }

    /// <summary>
    /// Takes the item in that slot and removes by item, so the quantity comes off the first stack
    /// of that item, which is not always the stack in this slot.
    /// </summary>
    public void RemoveItemAtIndex(int index, int quantity = 1)
    {
        RemoveItem(GetItemAtIndex(index).Item, quantity);
    }

    /// <summary>
    /// The stack is found by reference; a stack not in this inventory is ignored.
    /// </summary>
    public void RemoveStack(ItemStack stack)
    {
        int stackIndex = GetStackIndex(stack);

        if(stackIndex >= 0)
        {
            RemoveItemAtIndex(stackIndex, stack.Quantity);
        }
    }

    public virtual int GetStackIndex(ItemStack stack)
    {
        if (stack == null) { return -1; }
        else { return _items.IndexOf(stack); }
    }

    /// <summary>
    /// Works over a copy because each removal writes null into _items.
    /// </summary>
    public void Clear()
    {
        foreach(ItemStack stack in new List<ItemStack>(GetItems()))
        {
            RemoveStack(stack);
        }
    }

    /// <summary>
    /// Empties the slot list, including null slots, without Save or events.
    /// </summary>
    public void ClearWithoutNotification()
    {
        _items.Clear();
    }

    #region Inventory Logic

    public virtual bool CanStore(ItemData item)
    {
        // True when a stack of the item exists, since it can just grow, or when a slot is free.
        return ((GetItemStack(item) != null) || HasAnEmptySpace());
    }

    /// <summary>
    /// Each stack whose item has no stack here uses one free slot: with capacity 3, two occupied
    /// slots and two new items, availableStacks goes 1, 0, -1 and the check fails. Two entries of
    /// the same new item each use a slot.
    /// </summary>
    public virtual bool CanStore(List<ItemStack> items)
    {
        int availableStacks = GetRemainingCapacity();

        foreach(ItemStack stack in items)
        {
            if(!CanStore(stack.Item))
            {
                return false;
            }

            if(GetItemStack(stack.Item) == null)
            {
                availableStacks--;

                if(availableStacks < 0)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// The previous inventory loses the items before AddItem runs, and only the CanStore check
    /// comes before that.
    /// </summary>
    public bool StoreItem(ItemData item, int quantity, Inventory previousInventory)
    {
        if (CanStore(item))
        {
            if (previousInventory != null)
            {
                previousInventory.RemoveItem(item, quantity, false);
            }

            return AddItem(item, quantity);
        }

        return false;
    }

    public bool HasItem(ItemData item)
    {
        return GetItemStack(item) != null;
    }

    public virtual bool HasItemStack(ItemStack stack)
    {
        return _items.Contains(stack);
    }

    /// <summary>
    /// Sums over every stack of the item, unlike GetItemCount, which reads only the first.
    /// </summary>
    public virtual bool HasItemQuantity(ItemData item, int quantity)
    {
        int totalQuantity = 0;

        foreach (ItemStack stack in _items)
        {
            if( stack != null && stack.Item == item)
            {
                totalQuantity += stack.Quantity;
            }
        }

        return quantity <= totalQuantity;
    }

    /// <summary>
    /// Check if the given property are all present in a single item
    /// </summary>
    public bool HasItemType(List<ItemProperty> properties)
    {
        return GetItemOfType(properties) != null;
    }

    /// <summary>
    /// Check how many items meet the filter given
    /// </summary>
    public int CountItemOfType(List<ItemProperty> properties)
    {
        // An empty properties list passes every non-null stack, so the result is the total
        // quantity held.
        int count = 0;

        if (_items != null)
        {
            foreach (ItemStack stack in _items)
            {
                bool itemPass = stack != null;
                for (int i = 0; i < properties.Count && itemPass; i++)
                {
                    if (!stack.Item.properties.Contains(properties[i]))
                    {
                        itemPass = false;
                    }
                }

                if (itemPass)
                {
                    count += stack.Quantity;
                }
            }
        }

        return count;
    }

    public int CountItemsInFilter(BaseItemFilter filter)
    {
        int count = 0;

        if (_items != null)
        {
            foreach (ItemStack stack in _items)
            {
                bool itemPass = stack != null;
                // Pass is called for null slots too, so filters get null stacks.
                if (!filter.Pass(stack))
                {
                    itemPass = false;
                }

                if (itemPass)
                {
                    count += stack.Quantity;
                }
            }
        }

        return count;
    }

    public virtual List<ItemStack> GetItems()
    {
        // A new list without empty slots; changing it leaves the inventory untouched.
        return new List<ItemStack>(_items.Where(stack => stack != null && stack.Item != null));
    }

    /// <summary>
    /// All unique items added to this inventory. Unlike GetItems, this just grabs the ItemData of each stack
    /// and doesn't use the full ItemStack.
    /// </summary>
    /// <returns></returns>
    public HashSet<ItemData> GetUniqueItems()
    {
        HashSet<ItemData> items = new HashSet<ItemData>();

        foreach(ItemStack stack in _items)
        {
            if(stack != null && stack.Item != null)
            {
                if(!items.Contains(stack.Item))
                {
                    items.Add(stack.Item);
                }
            }
        }

        return items;
    }

    /// <summary>
    /// The live slot list, null entries included; changes to it change the inventory directly.
    /// </summary>
    public List<ItemStack> GetRawItemSlots()
    {
        return _items;
    }

    /// <summary>
    /// An index at or past the end of the slot list gives null, as does an empty slot.
    /// </summary>
    public virtual ItemStack GetItemAtIndex(int index)
    {
        if (index >= _items.Count)
            return null;

        return _items[index];
    }

    public ItemStack GetItemOfType(List<ItemProperty> properties)
    {
        foreach(ItemStack stack in _items)
        {
            if(stack != null)
            {
                bool itemPass = true;
                for (int i = 0; i < properties.Count && itemPass; i++)
                {
                    if (!stack.Item.properties.Contains(properties[i]))
                    {
                        itemPass = false;
                    }
                }

                if (itemPass)
                {
                    return stack;
                }
            }
        }

        return null;
    }

    public List<ItemStack> GetItemsOfType(List<ItemProperty> properties)
    {
        List<ItemStack> validStacks = new List<ItemStack>();

        foreach (ItemStack stack in _items)
        {
            if (stack != null)
            {
                bool itemPass = true;
                for (int i = 0; i < properties.Count && itemPass; i++)
                {
                    if (!stack.Item.properties.Contains(properties[i]))
                    {
                        itemPass = false;
                    }
                }

                if (itemPass)
                {
                    validStacks.Add(stack);
                }
            }
        }

        return validStacks;
    }

    public List<ItemStack> GetFilteredItems(BaseItemFilter filter)
    {
        // The copy keeps empty slots, so the filter receives null entries.
        List<ItemStack> items = new List<ItemStack>(_items);
        filter.Filter(items);

        return items;
    }

    public virtual ItemStack GetItemStack(ItemData item)
    {
        return _items.Find(s => s != null && s.Item == item);
    }

    public ItemStack[] GetItemStacks(ItemData item)
    {
        return _items.FindAll(s => s != null && s.Item == item).ToArray();
    }

    public bool IsEmpty()
    {
        return GetStackCount() == 0;
    }

    public bool IsFull()
    {
        // With capacity 3 and 3 stacks, remaining is 0 and the inventory is full; with capacity 0
        // it is never full, so HasAnEmptySpace stays true.
        return GetRemainingCapacity() <= 0 && _capacity > 0;
    }

    public bool HasAnEmptySpace()
    {
        return !IsFull();
    }

    #endregion

    public virtual int GetRemainingCapacity()
    {
        // Can be negative when stacks outnumber capacity, for example after a capacity cut without
        // the clamp flag.
        return _capacity - GetStackCount();
    }

    public virtual int GetStackCount()
    {
        int amount = 0;
        foreach (ItemStack stack in _items)
        {
            if (stack != null)
            {
                amount++;
            }
        }
        return amount;
    }

    /// <summary>
    /// Size in memory
    /// </summary>
    /// <returns></returns>
    public int GetMaxItemCount()
    {
        // Counts slots, empty ones included.
        if (_items != null)
        {
            return _items.Count;
        }

        return 0;
    }

    /// <summary>
    /// Quantity of the first stack of the item only; see HasItemQuantity for the total.
    /// </summary>
    public virtual int GetItemCount(ItemData item)
    {
        ItemStack stack = GetItemStack(item);
        if (stack != null)
        {
            return GetItemStack(item).Quantity;
        }

        return 0;
    }

    /// <summary>
    /// Max amount of item stacks this inventory can hold
    /// </summary>
    /// <returns></returns>
    public int GetSize()
    {
        return _capacity;
    }

    /// <summary>
    /// Checks is the given inventory has enough of each items listed in it
    /// </summary>
    public virtual bool MeetInventoryRequirement(IInventoryRequirement requirement)
    {
        // Each required stack is checked on its own, so two requirement entries for the same item
        // are not added together.
        List<ItemStack> items = requirement.GetItemRequirements();
        for (int i = 0; i < items.Count; i++)
        {
            ItemStack itemStack = items[i];
            if (!HasItemQuantity(itemStack.Item, itemStack.Quantity))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Yields the item once per unit: a stack of 3 yields it three times, and empty slots yield
    /// nothing.
    /// </summary>
    public virtual IEnumerator<ItemData> GetEnumerator()
    {
        foreach (ItemStack stack in _items)
        {
            if (stack != null)
            {
                for(int i = 0; i < stack.Quantity; i++)
                {
                    yield return stack.Item;
                }
            }
        }
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
