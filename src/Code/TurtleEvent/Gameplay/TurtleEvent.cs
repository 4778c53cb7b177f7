/*
 * Coordinates the turtle event's trade boxes, which are the child objects of _resourceTradeBoxes
 * gathered in Awake. Boxes report being set, unset and finishing their minigame. When as many
 * boxes are set, or as many minigames are done, as there are boxes, the matching UnityEvent fires.
 * The other public methods act on all boxes: they flag whether any box holds items, turn filled
 * boxes into their product minigame, and reset empty ones.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class TurtleEvent : MonoBehaviour
{

    public GameFlag _turtleItemsFlag;
    public GameEventType _turtleEventType;
    public GameObject _resourceTradeBoxes;
    public float _timeInHoursToWait;
    public UnityEvent _allTradeBoxesSet;
    public UnityEvent _allMinigamesDone;

    private int _nbTradeBoxesInEvent;
    private int _nbTradeBoxesSet = 0;
    private int _nbMinigamesDone = 0;
    private List<GameObject> _tradeBoxes = new List<GameObject>();
    private Transform _minigames;

    public void Awake()
    {
        // Counted once here, so boxes added or removed later do not change the thresholds. Each
        // child is expected to carry a TurtleEventTradeBox.
        _nbTradeBoxesInEvent = _resourceTradeBoxes.transform.childCount;
        foreach (Transform child in _resourceTradeBoxes.transform)
        {
            _tradeBoxes.Add(child.gameObject);
        }
    }

    public void TradeBoxSet()
    {
        _nbTradeBoxesSet++;
        CheckNumberOfTradeBoxesSet();
    }

    public void TradeBoxUnset()
    {
        _nbTradeBoxesSet--;
        CheckNumberOfTradeBoxesSet();
    }

    public void MinigameDone()
    {
        _nbMinigamesDone++;
        CheckNumberOfMinigamesDone();
    }

    public void RegenerateNavigation()
    {
        GameUtil.PathfinderManager.UpdatePathfinding();
    }

    public void FireTurtleEvent()
    {
        GameUtil.EventManager.FireEvent(_turtleEventType, null);
    }

    public void CheckTurtleItemsInTurtle()
    {
        // The flag is cleared first and added back at the first non-empty container, so it ends up
        // set only when some box holds items.
        GameFlagManager.GetInstance().RemoveFlag(_turtleItemsFlag);
        foreach (GameObject tradeBox in _tradeBoxes)
        {
            if (!tradeBox.GetComponent<TurtleEventTradeBox>()._container.IsEmpty())
            {
                GameFlagManager.GetInstance().AddFlag(_turtleItemsFlag, false);
                return;
            }
        }
    }

    public void CheckNumberOfTradeBoxesSet()
    {
        // Fires on every set call while the count is at or above the total. Unsetting below the
        // total fires nothing.
        if (_nbTradeBoxesSet >= _nbTradeBoxesInEvent)
        {
            _allTradeBoxesSet.Invoke();
        }
    }

    public void CheckNumberOfMinigamesDone()
    {
        if (_nbMinigamesDone >= _nbTradeBoxesInEvent)
        {
            _allMinigamesDone.Invoke();
            // The minigame counter resets after firing so the next round counts from zero. The set
            // counter is not reset.
            _nbMinigamesDone = 0;
        }
    }

    public void TransformResourcesIntoProduct()
    {
        foreach (GameObject tradeBox in _tradeBoxes)
        {
            TurtleEventTradeBox tradeBoxComponent = tradeBox.GetComponent<TurtleEventTradeBox>();
            if (!tradeBoxComponent._container.IsEmpty())
            {
                tradeBoxComponent._tradeInteraction.SetActive(false);
                tradeBoxComponent._finalProductZone.SetActive(true);
                // false shows the full minigame rather than only the young stage.
                tradeBoxComponent.SelectMinigameToShow(false);
            }
            else
            {
                tradeBoxComponent._tradeInteraction.SetActive(true);
                tradeBoxComponent._finalProductZone.SetActive(false);
            }
        }
    }

    public void ResetEvent()
    {
        foreach (GameObject tradeBox in _tradeBoxes)
        {
            TurtleEventTradeBox tradeBoxComponent = tradeBox.GetComponent<TurtleEventTradeBox>();
            // Only empty boxes are reset here. Filled boxes are reset by their own WaitThenReset
            // after the minigame finishes.
            if (tradeBoxComponent._container.IsEmpty())
            {
                tradeBoxComponent._tradeInteraction.SetActive(true);
                tradeBoxComponent._finalProductZone.SetActive(false);
                tradeBoxComponent.ResetContainer();
            }
        }
    }

}
