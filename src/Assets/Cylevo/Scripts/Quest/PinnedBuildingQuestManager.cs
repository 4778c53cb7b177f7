// Keeps the building quests the player pins in build mode: each is a PinnedBuildingQuest added to _questGraph and
// tracked by the QuestManager until the building is built (then it is unpinned) or the player unpins it.
using System.Collections.Generic;
using UnityEngine;

public class PinnedBuildingQuestManager : MonoBehaviour
{
    public QuestGraph _questGraph;
    public int _maxPinnedQuests = 3;
    public LocalizedString _questDescription = new LocalizedString("Build [building]");

    private Dictionary<string, PinnedBuildingQuest> _pinnedQuests = new Dictionary<string, PinnedBuildingQuest>();
    /// <summary>
    /// Names of completed quests that OnQuestStatusChanged queues and the next Update deletes, so
    /// _pinnedQuests is never changed while the handler is enumerating it.
    /// </summary>
    private List<string> _completedQuests = new List<string>();

    private void Awake()
    {
        // Registers as the global instance; OnDestroy clears the global only if it still points
        // here.
        GameUtil.PinnedBuildingQuestManager = this;
        if (_questGraph == null)
        {
            // A graph is created at runtime when none is assigned, so pinned quests always have a
            // graph to join.
            _questGraph = ScriptableObject.CreateInstance<QuestGraph>();
        }
    }

    private void Start()
    {
        // GameUtil.QuestManager must already be assigned when Start runs.
        GameUtil.QuestManager.QuestStatusChanged += OnQuestStatusChanged;
    }

    private void OnDestroy()
    {
        if (GameUtil.QuestManager != null)
        {
            GameUtil.QuestManager.QuestStatusChanged -= OnQuestStatusChanged;
        }
        if (GameUtil.PinnedBuildingQuestManager == this)
        {
            GameUtil.PinnedBuildingQuestManager = null;
        }
    }

    private void Update()
    {
        foreach (string buildingName in _completedQuests)
        {
            DeletePinnedQuest(buildingName);
        }
        _completedQuests.Clear();
    }

    public bool HasPinnedQuest(string buildingName)
    {
        return _pinnedQuests.ContainsKey(buildingName);
    }

    public bool CanPinQuest(BoatComponentData data)
    {
        BoatBuildingData building = data as BoatBuildingData;
        // The duplicate check keys on building.scene.Name, the same key HasPinnedQuest and the
        // dictionary use.
        return building != null && _pinnedQuests.Count < _maxPinnedQuests && !HasPinnedQuest(building.scene.Name);
    }

    public void CreatePinnedBuildingQuest(string buildingName, BoatBuildingData building)
    {
        // Duplicate names and null buildings are ignored silently; _maxPinnedQuests is checked
        // only in CanPinQuest, not here.
        if (HasPinnedQuest(buildingName) || building == null)
        {
            return;
        }
        PinnedBuildingQuest quest = _questGraph.AddNode<PinnedBuildingQuest>();
        quest.name = "PinnedBuildingQuest_" + buildingName;
        // The id is a 32-bit hash of the name, so the same building gets the same id each time it
        // is pinned.
        quest.id = StableId(quest.name);
        quest._questSetup.building = building;
        // Replaces the [building] placeholder with the building's localized name, so the default
        // "Build [building]" becomes "Build " followed by that name.
        quest._descriptionLOC = new LocalizedString(((string)_questDescription).Replace("[building]", (string)building._componentNameLOC));
        _pinnedQuests.Add(buildingName, quest);
        // The quest is added to _pinnedQuests before it is registered, so if initialization raises
        // a status change, the handler can already find it.
        GameUtil.QuestManager.InitializeQuest(_questGraph, quest);
    }

    public void DeletePinnedQuest(string buildingName)
    {
        PinnedBuildingQuest quest;
        if (!_pinnedQuests.TryGetValue(buildingName, out quest))
        {
            return;
        }
        // Teardown order: dictionary entry, QuestManager registration, graph node, then the node
        // object itself.
        _pinnedQuests.Remove(buildingName);
        GameUtil.QuestManager.RemoveQuest(_questGraph, quest);
        _questGraph.RemoveNode(quest);
        Destroy(quest);
    }

    private void OnQuestStatusChanged(BaseQuest quest, QuestStatus status)
    {
        foreach (KeyValuePair<string, PinnedBuildingQuest> pinned in _pinnedQuests)
        {
            if (pinned.Value == quest && status == QuestStatus.COMPLETE)
            {
                _completedQuests.Add(pinned.Key);
            }
        }
    }

    /// <summary>
    /// FNV-1a style hash: start from the offset basis, then for each char XOR it in and multiply by
    /// the prime. Overflow wraps unless the project compiles in checked mode.
    /// </summary>
    private static int StableId(string key)
    {
        int hash = -2128831035;
        foreach (char c in key)
        {
            hash = (hash ^ c) * 16777619;
        }
        return hash;
    }
}
