/*
 * Quest effect that finds the first boat-scene entry whose value is the _from scene name and
 * points it at _to; other entries are left unchanged.
 */
using UnityEngine;

public class TransformBuildingQuestEffect : ActiveQuestEffect
{
    public SceneField _from;
    public SceneField _to;

    public override void ApplyEffect()
    {
        foreach (var pair in GameUtil.BoatManager.BoatScenes)
        {
            if (pair.Value == _from.Name)
            {
                GameUtil.BoatManager.BoatScenes[pair.Key] = _to.Name;
                break;
            }
        }
    }
}
