/*
 * On each enable, restarts the assigned tk2d animator at the given frame. It plays the named clip
 * when a name is set, and otherwise calls the frame-only overload. Reset fills the animator from
 * this object.
 */
using UnityEngine;

public class tk2dPlayAnimationFromFrameOnEnable : MonoBehaviour
{
    public tk2dSpriteAnimator animator;
    public string animationName;
    public int frame;

    void OnEnable()
    {
        if (!string.IsNullOrEmpty(animationName))
        {
            animator.PlayFromFrame(animationName, frame);
        }
        else
        {
            animator.PlayFromFrame(frame);
        }
    }

    void Reset()
    {
        animator = GetComponent<tk2dSpriteAnimator>();
    }
}
