/*
 * Adds a varying ambient wind on top of the shared GameUtil.Wind value while the object is
 * enabled. One coroutine repeatedly picks a random target wind and a random game-time wait from
 * the current settings, and it stops waiting early when a flag change swaps the settings. A second
 * coroutine moves the added wind toward that target each frame and applies only the difference to
 * GameUtil.Wind, so other contributions to that value are left alone. Game flag changes choose
 * which override settings, if any, replace the defaults.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class AmbientWindManager : MonoBehaviour, IFlagListener
{
    [Serializable]
    public class AmbientWindFlagSettings
    {
        public GameFlag requiredFlag;
        public AmbientWindSettings settings;
    }

    [Serializable]
    public struct AmbientWindSettings
    {
        public ValueRange windChangePeriod;
        public ValueRange windValues;
    }

    public AmbientWindSettings defaultWindSettings;
    public float windLERPspeed = 10f;

    public List<AmbientWindFlagSettings> flagOverrides = new List<AmbientWindFlagSettings>();

    AmbientWindFlagSettings currentOverride;

    bool windSettingsChanged;

    /// <summary>
    /// Falls back to the default settings whenever no flag override is active.
    /// </summary>
    public AmbientWindSettings currentSettings { get { return currentOverride != null ? currentOverride.settings : defaultWindSettings; } }

    void OnEnable()
    {
        // Stopping first keeps earlier copies of the two loops from running alongside the new
        // ones.
        StopAllCoroutines();

        StartCoroutine(WindController());
        StartCoroutine(WindManipulator());
        GameFlagManager.GetInstance().AddFlagListener(this);
    }

    /// <summary>
    /// If this object gets disabled, remove any wind added. This is imperfect, but whatever.
    /// </summary>
    void OnDisable()
    {
        StopAllCoroutines();
        // Subtracting what this manager added leaves the other contributions; resetting to 0 keeps
        // the later OnDestroy from subtracting it twice.
        GameUtil.Wind -= currentWindAdded;
        currentWindAdded = 0;
        GameFlagManager.GetInstance().RemoveFlagListener(this);
    }

    private void OnDestroy()
    {
        GameUtil.Wind -= currentWindAdded;
        currentWindAdded = 0;
        GameFlagManager.GetInstance().RemoveFlagListener(this);
    }

    float currentWindAdded;
    float targetWindAdded;

    System.Collections.IEnumerator WindController()
    {
        while (enabled && gameObject.activeInHierarchy)
        {
            targetWindAdded = currentSettings.windValues.random;

            float windTime = GameUtil.GetCurrentTime(TimeMode.GAME_TIME) + currentSettings.windChangePeriod.random;

            // Cleared before the wait, so only a flag change after this point cuts the wait short.
            windSettingsChanged = false;

            yield return new WaitUntil(() => GameUtil.GetCurrentTime(TimeMode.GAME_TIME) >= windTime || windSettingsChanged);
        }
    }

    System.Collections.IEnumerator WindManipulator()
    {
        while (enabled && gameObject.activeInHierarchy)
        {
            float previousWind = currentWindAdded;
            // Example: at windLERPspeed 10 and 60 frames per second, the added wind moves at most
            // about 0.17 per frame.
            currentWindAdded = Mathf.MoveTowards(currentWindAdded, targetWindAdded, windLERPspeed * Time.deltaTime);
            GameUtil.Wind += currentWindAdded - previousWind;

            yield return null;
        }
    }

    /// <summary>
    /// Walks flagOverrides in order. Reaching the current override stops the walk and keeps it,
    /// unless the change is that override's own flag being cleared. Before that point, each entry
    /// whose flag was raised becomes current in turn. Example: the current override requires Y and
    /// Y is cleared, so nothing matches, the defaults return and a new target is picked at once.
    /// </summary>
    public void FlagChanged(GameFlag flag, bool hasFlag)
    {
        bool changed = false;
        foreach (var f in flagOverrides)
        {
            if (f == currentOverride)
            {
                if (flag != f.requiredFlag || (flag == f.requiredFlag) && hasFlag)
                {
                    changed = true;
                    break;
                }
            }

            if (f.requiredFlag == flag && hasFlag)
            {
                windSettingsChanged = true;
                changed = true;
                currentOverride = f;
            }
        }

        if (!changed && currentOverride != null)
        {
            currentOverride = null;
            windSettingsChanged = true;
        }
    }

    public bool IsTemporary()
    { return false; }
}
