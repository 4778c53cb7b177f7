/*
 * Asset table that maps a source item to its transformation settings, such as the target item,
 * animation, colour, duration and time mode.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Item/ItemTransformationTable", order = 1)]
public class ItemTransformationTable : ScriptableObject
{
    [SerializeField]
    private List<ItemTransformation> _table;

    public ItemTransformation GetTransformation(ItemData from)
    {
        // The first entry whose _from matches wins. If none matches, Find returns null.
        ItemTransformation result = _table.Find(p => p._from == from);
        if (result != null)
        {
            return result;
        }
        return null;
    }
}

[System.Serializable]
public class ItemTransformation
{
    [Header("Parameters")]
    public ItemData _from;
    public ItemData _to;

    [Header("Visual")]
    public tk2dSpriteAnimation _animation;
    public Color _color;
    /// <summary>
    /// _transformTime is measured in the clock chosen by _timeMode.
    /// </summary>
    public float _transformTime = 1.0f;
    public TimeMode _timeMode = TimeMode.GAME_TIME;
}
