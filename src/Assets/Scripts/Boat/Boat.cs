// The hull of the loaded boat: its type, reference points (back, middle, front, corners of the area open to building) and its decorations.
using System.Collections.Generic;
using UnityEngine;

public class Boat : MonoBehaviour
{
    public BoatType _type;

    public GameObject _backPosition;
    public GameObject _middlePosition;
    public GameObject _frontPosition;
    public GameObject _constructibleBotLeft;
    public GameObject _constructibleTopRight;

    public List<BoatStructureDecoration> _upgrades = new List<BoatStructureDecoration>();
    public List<BoatStructureDecoration> _figureHeads = new List<BoatStructureDecoration>();

    /// <summary>
    /// Keeps only x and y of the marker's world position; the building area runs from this corner
    /// to ConstructibleTopRight.
    /// </summary>
    public Vector2 ConstructibleBotLeft
    {
        get { return _constructibleBotLeft.transform.position; }
    }

    public Vector2 ConstructibleTopRight
    {
        get { return _constructibleTopRight.transform.position; }
    }

    public Vector3 BackPosition
    {
        get { return _backPosition.transform.position; }
    }

    public Vector3 MiddlePosition
    {
        get { return _middlePosition.transform.position; }
    }

    public Vector3 FrontPosition
    {
        get { return _frontPosition.transform.position; }
    }

    private void Awake()
    {
        if (GameUtil.BoatManager != null)
        {
            // The last boat to wake becomes the current boat; if BoatManager is not set yet,
            // nothing is registered.
            GameUtil.BoatManager.CurrentBoat = this;
        }
    }

    /// <summary>
    /// Any other value, MIDDLE included, falls through to the middle marker.
    /// </summary>
    public GameObject GetBoatPositionObject(BoatPositionType type)
    {
        switch (type)
        {
            case BoatPositionType.BACK: return _backPosition;
            case BoatPositionType.FRONT: return _frontPosition;
            case BoatPositionType.CONSTRUCTIBLE_BOT_LEFT: return _constructibleBotLeft;
            case BoatPositionType.CONSTRUCTIBLE_TOP_RIGHT: return _constructibleTopRight;
            default: return _middlePosition;
        }
    }

    /// <summary>
    /// The world position of the chosen marker; unlike the Constructible properties, this keeps z.
    /// </summary>
    public Vector3 GetBoatPosition(BoatPositionType type)
    {
        return GetBoatPositionObject(type).transform.position;
    }
}
