/*
 * Forces the boat along a fixed list of destinations. Awake aims at the current step. Each
 * LevelReady checks whether the loaded level is that step's destination scene, and if so it
 * targets the next step. forceTravel stays set from Awake until OnDestroy.
 */
using UnityEngine;

public class NavAutomaticTravel : MonoBehaviour
{
    [Tooltip("If defined, will override boat position as automatic travel starting position.")]
    public GameObject _customTravelOrigin;

    public NavDestination[] _travelSteps;
    private int _travelIndex = 0;

    void Awake()
    {
        SetAutomaticTravel();
        LevelTransitioner.GetInstance().LevelReady += StartAutomaticTravel;
        GameUtil.NavSystem.forceTravel = true;
    }

    void OnDestroy()
    {
        LevelTransitioner.GetInstance().LevelReady -= StartAutomaticTravel;
        GameUtil.NavSystem.forceTravel = false;
    }

    void StartAutomaticTravel()
    {
        LevelSettings currentLevel = LevelTransitioner.GetInstance().CurrentLevel;
        string currentDest = _travelSteps[_travelIndex]._destinationScene.Name;

        if (currentLevel.IsLevel(in currentDest))
        {
            // proceed to next destination
            _travelIndex = Mathf.Min(_travelIndex + 1, _travelSteps.Length - 1);
            SetAutomaticTravel();
        }
        // else boat is currently moving, we wait until destination is reached
        // this will look for it when the next destination is calculated
    }

    void SetAutomaticTravel()
    {
        Vector2 origin;
        if (_customTravelOrigin != null)
        {
            // The custom origin is a world position, so it is converted to map space, whereas
            // boatPosition is used directly.
            origin = GameUtil.NavSystem.ConvertWorldPositionToMapSpace(_customTravelOrigin.transform.position);
        }
        else
            origin = GameUtil.NavSystem.boatPosition;

        GameUtil.NavSystem.origin = origin;
        GameUtil.NavSystem.destination = GameUtil.NavSystem.GetDestinationPosition(_travelSteps[_travelIndex]);
        GameUtil.NavSystem.StartNavigation(true);
    }
}
