/*
 * Drives the exploration prototype. Each frame a left click becomes a 2D physics hit at the
 * mouse's world point and is routed to the ESAction on the hit object or its parents. The schedule
 * manager's _stopTime is set to the opposite of _useRealTime, and the time and day labels are
 * redrawn. It owns the inventory and redraws the inventory label whenever the inventory changes.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class ESSimulator : MonoBehaviour
{
    [SerializeField] private Camera _camera;
    [SerializeField] private ScheduleManager _timeManager;

    [SerializeField] private TMP_Text _inventoryDisplay;
    [SerializeField] private TMP_Text _timeDisplay;

    public bool _useRealTime;

    private ESInventory _inventory = new ESInventory();
    
    private void Awake()
    {
        _inventory.InventoryChanged += UpdateInventoryDisplay;
        _timeManager._stopTime = true;
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            var hit = Physics2D.OverlapPoint(_camera.ScreenToWorldPoint(Input.mousePosition));
            
            if (hit)
            {
                var action = hit.GetComponentInParent<ESAction>();

                if (action)
                {
                    action.HandleClick();
                }
            }
        }


        _timeManager._stopTime = !_useRealTime;
        // Day counts from 1 in blocks of 24 time units: a current time of 50 gives 1 + floor(50 /
        // 24) = 3.
        _timeDisplay.text = "TIME\n" + _timeManager.loopingTime.ToString("0.##") + "\nDAY\n" +
                            (1 + Mathf.FloorToInt(_timeManager._currentTime / 24)).ToString();

    }

    public void ManualTimeIncrease(float time)
    {
        _timeManager._currentTime += time;
    }

    public void UpdateInventoryDisplay()
    {
        _inventoryDisplay.text = "INVENTORY\n";
        foreach (var itemData in new List<ItemData>(_inventory._items.Keys).OrderBy(p => p.displayName).ToList())
        {
            _inventoryDisplay.text += itemData.name + " " + _inventory._items[itemData].ToString() + "\n";
        }
    }

    public float time
    {
        get { return _timeManager._currentTime; }
    }

    public ESInventory inventory
    {
        get { return _inventory; }
    }
}
