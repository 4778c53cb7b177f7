/*
 * On Start, requests an asynchronous load of the configured spirit. When the main load completes,
 * it moves every agenda entry under this object, inactive ones included, onto the spirit's agenda,
 * activates them, refreshes the agenda and teleports the character to its spawn point.
 */
using UnityEngine;

public class LoadSpiritAsync : MonoBehaviour
{
    public SpiritData _spiritToLoad;
    [Tooltip("If a load ID is specified, will not do the load request if someone else has added the load id for the spirit")]
    public LoadSpiritPriority priority;

    void Start()
    {
        GameUtil.SpiritLoader.AddSpiritLoadRequest(_spiritToLoad.general._type, priority, OnSpiritLoaded);
    }

    void OnSpiritLoaded(SpiritType spiritType, bool isMainLoad)
    {
        // Callbacks for loads that are not the main load are ignored.
        if (isMainLoad)
        {
            BaseAgendaEntry[] entries = GetComponentsInChildren<BaseAgendaEntry>(true);
            Character character = GameUtil.GetSpiritManager(spiritType).GetComponent<Character>();
            foreach (BaseAgendaEntry entry in entries)
            {
                entry.transform.SetParent(character._agenda.transform);
                entry.UpdateAgenda(character._agenda);
                entry.gameObject.SetActive(true);
            }
            character._agenda.UpdateEntries();
            character.GetComponentInChildren<UseSpawnPoint>().TeleportToSpawnPoint();
        }
    }

}
