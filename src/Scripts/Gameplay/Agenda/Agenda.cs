// A character's agenda: keeps its entries (child objects, first has priority) and runs the first one available.
using System;
using UnityEngine;

/// <summary>
/// Entry priority is the order GetComponentsInChildren returns, which follows the hierarchy;
/// entries added or removed at runtime are only seen after UpdateEntries.
/// </summary>
public class Agenda : MonoBehaviour
{
    public SpiritType _spiritType;
    public Inventory _inventory;
    public BaseAgendaEntry _activeEntry;

    private Character _character;
    private BaseAgendaEntry[] _entries = new BaseAgendaEntry[0];

    public event Action<BaseAgendaEntry> AgendaEntryChanged;

    public BaseAgendaEntry activeEntry => _activeEntry;

    public Character character => _character != null ? _character : (_character = GetComponentInParent<Character>());

    public AgendaTarget selfAgendaTarget => AgendaTarget.SELF;

    private void Awake()
    {
        // With no spirit type set, it takes the type of a SpiritManager above it, if there is one.
        if (_spiritType == SpiritType.NONE)
        {
            SpiritManager spiritManager = GetComponentInParent<SpiritManager>();
            if (spiritManager != null)
            {
                _spiritType = spiritManager._type;
            }
        }
        // Entries are gathered and given their agenda in Awake; Start picks the first active entry
        // once the inventory is resolved.
        UpdateEntries();
    }

    private void Start()
    {
        if (_inventory == null && character != null)
        {
            _inventory = character._inventory;
        }
        CalculateActiveEntry();
    }

    private void FixedUpdate()
    {
        if (_activeEntry != null)
        {
            // Clears the flag one fixed step after Initiate set it, so the base TargetMoving
            // reports true for a new entry's first step only.
            _activeEntry.justInitialized = false;
        }
        CalculateActiveEntry();
    }

    public void UpdateEntries()
    {
        _entries = GetComponentsInChildren<BaseAgendaEntry>(true);
        foreach (BaseAgendaEntry entry in _entries)
        {
            entry.UpdateAgenda(this);
        }
    }

    public void CalculateActiveEntry()
    {
        BaseAgendaEntry next = null;
        foreach (BaseAgendaEntry entry in _entries)
        {
            if (entry != null && entry.GetAvailability() == AgendaEntryAvailabilityResult.AVAILABLE)
            {
                next = entry;
                break;
            }
        }

        // Nothing happens while the same entry is chosen and still active. An entry chosen again
        // after it ended itself is restarted. When no entry is available, the old one is
        // terminated and no event is raised.
        if (next == _activeEntry && (next == null || next.isActive))
        {
            return;
        }

        if (_activeEntry != null)
        {
            _activeEntry.Terminate();
        }
        _activeEntry = next;
        if (next != null)
        {
            next.Initiate();
            AgendaEntryChanged?.Invoke(next);
        }
    }
}
