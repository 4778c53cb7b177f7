/*
 * Serializable named color keyed by an integer id; the color defaults to white.
 */
using System;
using UnityEngine;

[Serializable]
public class ColorPreset
{
    public int id;
    public string name;
    public Color color = Color.white;

    public ColorPreset()
    {
    }

    public ColorPreset(int id)
    {
        this.id = id;
    }
}
