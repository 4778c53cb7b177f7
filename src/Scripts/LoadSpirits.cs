/*
 * Issues spirit load requests on Start and, when each main load completes, rebuilds that spirit's
 * agenda. Requests go out for one spirit, optionally only if it is a passenger, or for every
 * spirit matching either one status flag condition or all of a list of them. OnSpiritLoaded
 * instantiates extra objects under the character and records conversation bubble overrides from
 * the existing call entries. It then optionally destroys the old agenda, instantiates copies of
 * the agenda holders and fills in missing bubbles, and finally applies the talk keyword override
 * and refreshes the conversation, agenda and spawn position.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

public class LoadSpirits : MonoBehaviour
{
    public LoadSpiritPriority _loadPriority;
    public LoadSpiritType _loadType;
    public SpiritType _spiritType;
    public StatusFlagCondition _condition;
    [Tooltip("If true, will only consider spirits that are ON_BOARD and WELCOMED")]
    public bool _onlyLoadPassengers = true;
    [Tooltip("If true, all status conditions need to be true for the spirit to be loaded")]
    public bool _checkMultipleStatusFlagConditions;
    public List<StatusFlagCondition> _statusFlagConditions = new List<StatusFlagCondition>();
    public bool _destroyOriginalAgenda = true;
    public List<Transform> _agendaHoldersToCopy;
    public List<GameObject> _addCopyOfObjectsToSpirits;

    [Tooltip("If not null, will replace all Talk in conversation queries by the content of this string")]
    public string _overrideSpiritTalkKeyword;

    // Start is called before the first frame update
    void Start()
    {
        switch (_loadType)
        {
            case LoadSpiritType.ONE_SPIRIT:
                // With passenger-only loading on, a spirit that is not a passenger gets no request
                // at all.
                if(_onlyLoadPassengers && !SpiritsStateManager.GetInstance().IsPassenger(_spiritType))
                    break;
                GameUtil.SpiritLoader.AddSpiritLoadRequest(_spiritType, _loadPriority, OnSpiritLoaded);
                break;
            case LoadSpiritType.ALL_SPIRITS_WITH_STATUS:
                if (_checkMultipleStatusFlagConditions)
                {
                    foreach (SpiritType type in SpiritsStateManager.GetInstance().GetSpiritsWithFlagStates(_statusFlagConditions, _onlyLoadPassengers))
                    {
                        GameUtil.SpiritLoader.AddSpiritLoadRequest(type, _loadPriority, OnSpiritLoaded);
                    }
                }
                else
                {
                    // Only whether the condition's state is COMPLETE is passed on, as a boolean.
                    foreach (SpiritType type in SpiritsStateManager.GetInstance().GetSpiritsWithFlagState(_condition.flag, _onlyLoadPassengers, _condition.state == FlagState.COMPLETE))
                    {
                        GameUtil.SpiritLoader.AddSpiritLoadRequest(type, _loadPriority, OnSpiritLoaded);
                    }
                }
                break;
        }
    }
    
    void OnSpiritLoaded(SpiritType spiritType, bool isMainLoad)
    {
        if (!isMainLoad)
        {
            return;
        }
        SpiritManager spiritManager = GameUtil.GetSpiritManager(spiritType);
        Character character = spiritManager.GetComponent<Character>();
        
        // Add objects to agenda
        foreach (GameObject toCopy in _addCopyOfObjectsToSpirits)
        {
            // Copies are parented to the character itself, not to the agenda, though they are
            // placed at the agenda's position and rotation.
            Instantiate(toCopy, character._agenda.transform.position, character._agenda.transform.rotation, character.transform);
        }

        // Maps each minimum conversation priority to the first bubble override found for it, and
        // defaultBubble is the first override seen overall. Example: entries with priority
        // 2/bubble A, 2/bubble B and 5/bubble C give {2:A, 5:C} and default A.
        Dictionary<int, ConversationBubble> priorityToBubble = new Dictionary<int, ConversationBubble>();
        ConversationBubble defaultBubble = null;
        foreach (SpiritCallAgendaEntry entry in character._agenda.GetComponentsInChildren<SpiritCallAgendaEntry>())
        {
            if (entry._overrideDefaultConversationBubble != null && !priorityToBubble.ContainsKey((int)entry._minimumConversationPriority))
            {
                priorityToBubble.Add((int)entry._minimumConversationPriority, entry._overrideDefaultConversationBubble);
                if (defaultBubble == null)
                {
                    defaultBubble = entry._overrideDefaultConversationBubble;
                }
            }
        }

        // Then copy from other spirits
        if (_destroyOriginalAgenda && _agendaHoldersToCopy.Count > 0)
        {
            // Destroy old agenda
            for (int i = 0; i < character._agenda.transform.childCount; i++)
            {
                Destroy(character._agenda.transform.GetChild(i).gameObject);
            }
        }
        foreach (Transform agendaHolderToCopy in _agendaHoldersToCopy)
        {
            Transform newChildGo = Instantiate(agendaHolderToCopy, character._agenda.transform.position, character._agenda.transform.rotation, character._agenda.transform);
            // For each entry in the new copy, every active call entry on the whole agenda that has
            // no bubble gets the bubble recorded for its priority, or else the default; after the
            // first pass, later passes change nothing.
            foreach (BaseAgendaEntry entry in newChildGo.GetComponentsInChildren<BaseAgendaEntry>(true))
            {
                foreach (SpiritCallAgendaEntry spiritCallAgendaEntry in character._agenda.GetComponentsInChildren<SpiritCallAgendaEntry>())
                {
                    if (spiritCallAgendaEntry._overrideDefaultConversationBubble == null)
                    {
                        if (priorityToBubble.ContainsKey((int)spiritCallAgendaEntry._minimumConversationPriority))
                        {
                            spiritCallAgendaEntry._overrideDefaultConversationBubble = priorityToBubble[(int)spiritCallAgendaEntry._minimumConversationPriority];
                        }
                        else if (defaultBubble != null)
                        {
                            spiritCallAgendaEntry._overrideDefaultConversationBubble = defaultBubble;
                        }
                    }
                }
                // Points the copied entry at this character's agenda before the copy is activated
                // below.
                entry.UpdateAgenda(character._agenda);
            }
            newChildGo.gameObject.SetActive(true);
        }

        if(!string.IsNullOrEmpty(_overrideSpiritTalkKeyword))
        {
            spiritManager.overrideTalkKeyword = _overrideSpiritTalkKeyword;
        }

        // Refreshed only after the agenda is rebuilt, so the next conversation and the entries
        // reflect the copied agenda.
        character._conversationManager.UpdateNextConversation();
        character._agenda.UpdateEntries();
        character.GetComponentInChildren<UseSpawnPoint>().TeleportToSpawnPoint();
    }
}
