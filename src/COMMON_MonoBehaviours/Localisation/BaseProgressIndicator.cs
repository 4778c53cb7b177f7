/*
 * Abstract contract that lets callers drive any progress display through a progress value and a
 * tint color.
 */
using UnityEngine;

public abstract class BaseProgressIndicator : MonoBehaviour
{
    public abstract void SetProgress(float progress);
    public abstract float GetProgress();

    public abstract void SetColor(Color col);
    public abstract Color GetColor();

}
