/*
 * Serializable filter settings: a 0..1 curve plus min, max and resonance, with the constructor
 * choosing the curve shape by filter kind.
 */
using UnityEngine;
using UnityEngine.Audio;

[System.Serializable]
public class HighLowPassInfo
{
    public AnimationCurve curve;
    public float min = 10;
    public float max = 22000;
    public float resonance = 1;

    public HighLowPassInfo(bool isLowPass, float aMin, float aMax, float aResonance)
    {
        curve = new AnimationCurve();
        // Low-pass starts steep (slope 2) and flattens at 1; high-pass starts flat and steepens to
        // slope 2 at 1.
        if (isLowPass)
        {
            curve.AddKey(new Keyframe(0, 0, 2, 2));
            curve.AddKey(new Keyframe(1, 1, 0, 0));
        }
        else
        {
            curve.AddKey(new Keyframe(0, 0, 0, 0));
            curve.AddKey(new Keyframe(1, 1, 2, 2));
        }
        min = aMin;
        max = aMax;
        resonance = aResonance;
    }
};
