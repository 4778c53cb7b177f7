/*
 * Holds one animation clip id, with -1 meaning none, and compares by that id alone, so two
 * separate instances with the same clip are equal.
 */
using System;

[Serializable]
public class BehaviourAnimation
{
    public int clipId = -1;

    public BehaviourAnimation()
    {
    }

    public BehaviourAnimation(BehaviourAnimation other)
    {
        // Copying from null gives -1, the no-clip value.
        clipId = other == null ? -1 : other.clipId;
    }

    public override bool Equals(object obj)
    {
        return obj is BehaviourAnimation other && other.clipId == clipId;
    }

    public override int GetHashCode()
    {
        return clipId;
    }

    public static bool operator ==(BehaviourAnimation a, BehaviourAnimation b)
    {
        // The same reference, including both being null, counts as equal before the null check.
        if (ReferenceEquals(a, b))
        {
            return true;
        }
        if (a is null || b is null)
        {
            return false;
        }
        return a.clipId == b.clipId;
    }

    public static bool operator !=(BehaviourAnimation a, BehaviourAnimation b)
    {
        return !(a == b);
    }
}
