/*
 * Sets the show-floor build game flag as soon as this object wakes.
 */
using UnityEngine;

public class DemoScene : MonoBehaviour {
    private void Awake() {
        GameFlagManager.GetInstance().AddFlag(GameFlag.SHOWFLOOR_BUILD, true);
    }
}
