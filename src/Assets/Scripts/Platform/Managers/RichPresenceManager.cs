/*
 * Keeps the platform rich presence in step with the player's boat: while enabled it listens for
 * LevelTransitioner's LevelReady and, on each ready level, sends the presence string id for the
 * current BoatType through PlatformManager.
 */
using UnityEngine;

public class RichPresenceManager : MonoBehaviour
{
    const string ID_STARTUP_BOAT = "BOAT_STARTUP_PRESENCE_ID";
    const string ID_LARGE_BOAT = "BOAT_LARGE_PRESENCE_ID";
    const string ID_HUGE_BOAT = "BOAT_HUGE_PRESENCE_ID";
    const string ID_HUGER_BOAT = "BOAT_HUGER_PRESENCE_ID";
    const string ID_HUGER_01_BOAT = "BOAT_HUGER_01_PRESENCE_ID";
    const string ID_HUGER_02_BOAT = "BOAT_HUGER_02_PRESENCE_ID";
    const string ID_HUGER_03_BOAT = "BOAT_HUGER_03_PRESENCE_ID";
    const string ID_HUGER_04_BOAT = "BOAT_HUGER_04_PRESENCE_ID";

    /// <summary>
    /// Subscribes on enable and unsubscribes on disable, so a disabled or destroyed manager is not
    /// left on LevelTransitioner's event.
    /// </summary>
    private void OnEnable()
    {
        LevelTransitioner.GetInstance().LevelReady += LevelChanged;
    }

    private void OnDisable()
    {
        LevelTransitioner.GetInstance().LevelReady -= LevelChanged;
    }

    private void LevelChanged()
    {
        // change rich presence depending on boat type..
        BoatType currentBoat = GameUtil.BoatManager.CurrentBoatType;
        // Boat types without a case send nothing, so the presence set earlier stays in place.
        switch (currentBoat)
        {
            // PlatformManager drops the update when its platform failed to initialize, so these
            // calls are harmless without a platform.
            case BoatType.STARTUP: PlatformManager.Instance.UpdateRichPresence(ID_STARTUP_BOAT); break;
            case BoatType.LARGE: PlatformManager.Instance.UpdateRichPresence(ID_LARGE_BOAT); break;
            case BoatType.HUGE: PlatformManager.Instance.UpdateRichPresence(ID_HUGE_BOAT); break;
            case BoatType.HUGER: PlatformManager.Instance.UpdateRichPresence(ID_HUGER_BOAT); break;
            case BoatType.HUGER_01: PlatformManager.Instance.UpdateRichPresence(ID_HUGER_01_BOAT); break;
            case BoatType.HUGER_02: PlatformManager.Instance.UpdateRichPresence(ID_HUGER_02_BOAT); break;
            case BoatType.HUGER_03: PlatformManager.Instance.UpdateRichPresence(ID_HUGER_03_BOAT); break;
            case BoatType.HUGER_04: PlatformManager.Instance.UpdateRichPresence(ID_HUGER_04_BOAT); break;
        }
    }
}
