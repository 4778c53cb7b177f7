/*
 * Serializable pairing of an animation, its replacement and an integer priority.
 */
using UnityEngine;

[System.Serializable]
public class AnimationOverride
{
    public BehaviourAnimation fromAnimation;
    public BehaviourAnimation overrideAnimation;
    public int priority;
}
