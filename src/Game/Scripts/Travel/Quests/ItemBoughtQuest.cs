/*
 * Counts bought items that match the setup and completes once the tally reaches count. OnGameEvent
 * handles ITEMS_BOUGHT events, reading their params as CraftItemsGameEventParams to get the buying
 * character and the list of items. It filters first by character type, then optionally by the
 * spirit on an NPC buyer, and then tests each item. Each matching item adds one to currentCount,
 * and at most one notification is raised per event. Only currentCount is saved.
 */
using System.Collections.Generic;
using System.Linq;

public class ItemBoughtQuest : BaseQuest
{
    #region ClassSpecific
    [System.Serializable]
    public class TravelQuestSetup
    {
        public bool useSpecificSpirit;
        public bool useSpecificItems;

        /// <summary>
        /// By default, only purchases made by the player count.
        /// </summary>
        public List<CharacterType> characterTypes = new List<CharacterType>() { CharacterType.Player };
        /// <summary>
        /// Consulted only when useSpecificSpirit is set and the buyer is an NPC.
        /// </summary>
        public SpiritType spiritType = SpiritType.INVALID;

        /// <summary>
        /// Used only when useSpecificItems is true. Otherwise itemProperties decides which items
        /// match.
        /// </summary>
        public List<ItemData> validItems = new List<ItemData>();
        [UnityEngine.Tooltip("Any item with any of those property will increment the counter")]
        public List<ItemProperty> itemProperties = new List<ItemProperty>();
        public int count = 1;
        [System.NonSerialized]
        public int currentCount = 0;

        bool UseSpiritType() { return characterTypes.Contains(CharacterType.NPC); }
    }

    public TravelQuestSetup _questSetup = new TravelQuestSetup();
    #endregion

    protected override void InitiateInternal()
    {
        GameUtil.EventManager.SubscribeToEvent(GameEventType.ITEMS_BOUGHT, OnGameEvent);
    }

    protected override void TerminateInternal()
    {
        GameUtil.EventManager.UnsubscribeToEvent(GameEventType.ITEMS_BOUGHT, OnGameEvent);
    }

    public override bool EvaluateQuest()
    {
        return _questSetup.currentCount >= _questSetup.count;
    }
    public override byte[] SaveProgress()
    {
        return DataSerializer.Serialize(_questSetup.currentCount);
    }

    public override void LoadProgress(byte[] progress)
    {
        if (progress != null)
        {
            _questSetup.currentCount = DataSerializer.Deserialize<int>(progress);
        }
        else
        {
            _questSetup.currentCount = 0;
        }
    }

    #region EventCallbacks

    void OnGameEvent(GameEventType gameEventType, IGameEventParams eventParams)
    {
        CraftItemsGameEventParams p = eventParams as CraftItemsGameEventParams;
        if (!_questSetup.characterTypes.Contains(p.character._characterType))
            return;
        // The spirit check applies to NPC buyers only, so a player purchase passes it even with
        // useSpecificSpirit set.
        if (_questSetup.useSpecificSpirit && p.character._characterType == CharacterType.NPC)
        {
            // An NPC with no SpiritManager component is rejected.
            SpiritManager sp = p.character.GetComponent<SpiritManager>();
            if (sp == null || sp._type != _questSetup.spiritType)
                return;
        }

        bool validItem = false;
        // Each list entry is tested separately: three bought items with two matches add 2, and
        // repeated entries count again.
        for (int i = 0; i < p.items.Count; ++i)
        {
            ItemData item = p.items[i];
            // In specific-item mode only list membership matters. In property mode one shared
            // property is enough, and an empty itemProperties list matches nothing.
            if (_questSetup.useSpecificItems && _questSetup.validItems.Contains(item))
            {
                _questSetup.currentCount++;
                validItem = true;
            }
            else if (!_questSetup.useSpecificItems && item.properties.Any(prop => _questSetup.itemProperties.Contains(prop)))
            {
                _questSetup.currentCount++;
                validItem = true;
            }

        }
        // The notification is sent once per event, and only if at least one item was counted.
        if (validItem)
            NotifyQuestProgressChanged();
    }


    #endregion

    /// <summary>
    /// For example, count 4 with currentCount 2 gives "2/4". A single-item target shows no text.
    /// </summary>
    public override string GetProgressText()
    {
        if (_questSetup.count > 1)
        {
            string text = _questSetup.currentCount.ToString() + "/" + _questSetup.count.ToString();
            return text;
        }
        return "";
    }
}
