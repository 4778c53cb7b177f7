/*
 * Shows or hides groups of objects based on the boat's current speed, which it reads from the
 * global boat movement manager on enable and every frame. Entries are checked in list order, so
 * when bands overlap on one object, the later entry wins.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoatSpeedToggle : MonoBehaviour
{
    [System.Serializable]
    public class Toggle
    {
        public BalanceDataProperty minSpeed;
        public BalanceDataProperty maxSpeed;
        public List<GameObject> toggleOn;
        public List<GameObject> toggleOff;
    }

    public List<Toggle> _toggles = new List<Toggle>();

    void OnEnable()
    {
        UpdateToggles();
    }

    void Update()
    {
        UpdateToggles();
    }

    void UpdateToggles()
    {
        if(GameUtil.BoatMovementManager == null) {
            return;
        }

        float curSpeed = GameUtil.BoatMovementManager.currentBoatSpeed;
        for(int i = 0; i < _toggles.Count; i++)
        {
            Toggle toggle = _toggles[i];
            // The range includes both ends: with min 2 and max 5, speeds 2 and 5 both count as
            // active.
            bool active = toggle.minSpeed <= curSpeed && toggle.maxSpeed >= curSpeed;

            for(int j = 0; j < toggle.toggleOn.Count; j++)
            {
                toggle.toggleOn[j].SetActive(active);
            }

            for(int j = 0; j < toggle.toggleOff.Count; j++)
            {
                toggle.toggleOff[j].SetActive(!active);
            }
        }
    }
}
