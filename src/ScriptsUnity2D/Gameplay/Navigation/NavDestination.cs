/*
 * Map destination whose saved state holds a visibility level that only increases, a reveal-done
 * flag and an "is new" flag. Changes to the state refresh the visibility toggle objects and the
 * "new" markers. Gaining the visited flag raises visibility to VISITED. The first full map opening
 * after discovery plays the reveal effect once.
 */
using System.Collections.Generic;
using UnityEngine;

public class NavDestination : SerializableObject, IFlagListener
{
    [Header("Destination Setup")]
    public SceneField _destinationScene;
    public SceneField _pModuleSceneClose;
    public SceneField _pModuleSceneFar;
    public GameFlag _visitedFlag;
    public BoatPositionType _centerOn = BoatPositionType.MIDDLE;
    public List<GameObject> _enableIfNew = new List<GameObject>();

    [Tooltip("This represents the default state of the destination")]
    public NavDestinationState _state = new NavDestinationState();

    [Tooltip("Will take the first toggle that meet the visibility requirements")]
    public VisiblityToggle[] _visibilityToggles;
    public GameObject _selectedGameObject;

    [Header("Script Links")]
    [SerializeField]
    private SpriteRenderer _sprite;

    [Header("Info display box setup")]
    public MapInfo _displayBoxInfo;
    public List<GameObject> _sharedVisibilityStateGraphics;
    public GameObject _firstRevealEffect;

    protected virtual void Start()
    {
        UpdateVisibilityToggles();
        UpdateNewEffect();

        GameUtil.EventManager.SubscribeToEvent(GameEventType.MAP_COMPLETELY_OPENED, OnMapOpened);

        GameFlagManager.GetInstance().AddFlagListener(this);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        GameUtil.EventManager.UnsubscribeToEvent(GameEventType.MAP_COMPLETELY_OPENED, OnMapOpened);
        GameFlagManager.GetInstance().RemoveFlagListener(this);
    }

    void OnMapOpened(GameEventType eventType, IGameEventParams eventParam)
    {
        // The reveal happens once, and hasDoneReveal is set even when no effect object is
        // assigned.
        if (!_state.hasDoneReveal && HasVisibility(NavVisibility.DISCOVERED))
        {
            if (_firstRevealEffect)
            {
                _firstRevealEffect.gameObject.SetActive(true);
            }

            _state.hasDoneReveal = true;
        }
    }

    void UpdateVisibilityToggles()
    {
        // Finds the highest toggle requirement not above the current visibility. For example, with
        // toggles for UNSEEN, DISCOVERED and VISITED at DISCOVERED, only the DISCOVERED object is
        // enabled. If no toggle qualifies, the value stays at int.MinValue and every toggle object
        // is disabled.
        int visibilityIndex = int.MinValue;

        for (int i = 0; i < _visibilityToggles.Length; i++)
        {
            if ((int)_visibilityToggles[i].visiblityRequirement > visibilityIndex && _visibilityToggles[i].visiblityRequirement <= _state.visibility)
            {
                visibilityIndex = (int)_visibilityToggles[i].visiblityRequirement;
            }

            // Shared graphics change only when a toggle's requirement exactly equals the current
            // visibility; otherwise they keep their current state.
            if (_visibilityToggles[i].visiblityRequirement == _state.visibility)
            {
                foreach (GameObject sharedVisibilityGO in _sharedVisibilityStateGraphics)
                {
                    if (_visibilityToggles[i].sharedStateObjectsToActivate != null && _visibilityToggles[i].sharedStateObjectsToActivate.Contains(sharedVisibilityGO))
                    {
                        if (!sharedVisibilityGO.activeSelf)
                        {
                            sharedVisibilityGO.SetActive(true);
                        }
                    }
                    else
                    {
                        if (sharedVisibilityGO.activeSelf)
                        {
                            sharedVisibilityGO.SetActive(false);
                        }
                    }
                }
            }
        }

        for (int i = 0; i < _visibilityToggles.Length; i++)
        {
            _visibilityToggles[i].objectToActivate.SetActive((int)_visibilityToggles[i].visiblityRequirement == visibilityIndex);
        }
    }

    void UpdateNewEffect()
    {
        bool active = _state.isNew && _state.visibility > NavVisibility.HIDDEN;

        for (int i = 0; i < _enableIfNew.Count; i++)
        {
            _enableIfNew[i].SetActive(active);
        }
    }

    public void AddVisibility(NavVisibility visibility, bool fireEvent = true, bool byExploration = false)
    {
        // Requests at or below the current level are ignored, with no save and no event.
        if (_state.visibility < visibility)
        {
            _state.visibility = visibility;
            Save();

            UpdateVisibilityToggles();
            UpdateNewEffect();

            if (fireEvent)
                GameUtil.EventManager.FireEvent(GameEventType.DESTINATION_VISIBLITY_CHANGED, new DestinationVisiblityGameEventParams(this, visibility, byExploration));

            // Reaching VISITED also clears the "new" marker.
            if (_state.isNew && HasVisibility(NavVisibility.VISITED))
            {
                _state.isNew = false;
                UpdateNewEffect();
            }
        }
    }

    public bool HasVisibility(NavVisibility visibility)
    {
        return (_state.visibility >= visibility);
    }

    public bool HasAnyVisbility()
    {
        return _state.visibility >= NavVisibility.UNSEEN;
    }

    public void Select()
    {
        if (HasVisibility(NavVisibility.VISITED) && _state.isNew)
        {
            _state.isNew = false;
            UpdateNewEffect();
        }
    }

    #region Save System

    public override void NewSerializable()
    {

    }

    public override byte[] Serialize()
    {
        return DataSerializer.Serialize(_state);
    }

    public override void Deserialize(byte[] data)
    {
        _state = DataSerializer.Deserialize<NavDestinationState>(data);

        UpdateVisibilityToggles();
        UpdateNewEffect();
    }

    #endregion

    #region IFlagListener Functions

    public void FlagChanged(GameFlag flag, bool hasFlag)
    {
        if (flag == _visitedFlag)
        {
            if (hasFlag)
            {
                // Only gaining the flag matters; losing it never lowers visibility.
                AddVisibility(NavVisibility.VISITED);
            }
        }
    }

    // this is not a temporary item
    public bool IsTemporary()
    {
        return false;
    }

    #endregion
}

[System.Serializable]
public class NavDestinationState
{
    public NavVisibility visibility = NavVisibility.UNSEEN;
    public bool hasDoneReveal = false;
    public bool isNew = true;
}
