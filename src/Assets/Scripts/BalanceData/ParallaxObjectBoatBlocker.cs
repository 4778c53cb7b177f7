/*
 * While enabled, registers a stopping point with the boat movement manager. The point is the
 * centered progress of the ParallaxManager module holding _parallaxObject, or 1 when no module
 * matches or the value is negative. The manager brakes for the lowest registered point.
 */
using UnityEngine;

public class ParallaxObjectBoatBlocker : MonoBehaviour
{
    public ParallaxObject _parallaxObject;

    protected virtual void OnEnable() {
        GameUtil.BoatMovementManager.AddBoatBlocker(this);
    }

    protected virtual void OnDisable() {
        GameUtil.BoatMovementManager.RemoveBoatBlocker(this);
    }

    public float GetBoatBlockerProgressPosition()
    {
        ParallaxManager.ParallaxModule module = GameUtil.ParallaxManager._parallaxModules.Find(p => p.parallaxObject == _parallaxObject);

        if(module != null) {
            return module.centeredPositionAlongProgress < 0 ? 1f : module.centeredPositionAlongProgress;
        }

        return 1;
    }
}
