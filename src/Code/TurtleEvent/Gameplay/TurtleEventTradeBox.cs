/*
 * Handles one turtle-event trade box. The item in container slot 0 selects which minigame prefab
 * to spawn at that resource's product position. Setting the box notifies the TurtleEvent and shows
 * the minigame in its young form, while TransformResourcesIntoProduct later shows the full
 * minigame. When a spawned minigame succeeds, the map info link is removed from the save and the
 * owner counts the completion. After a delay, the minigame is destroyed, the trade interaction is
 * restored and one item is removed from the container.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TurtleEventTradeBox : MonoBehaviour
{
    [Serializable]
    public class ResourceToMinigame
    {
        public ItemData resource;
        public GameObject minigame;
        public Transform finalProductPosition;
    }

    public float _timeBeforeMinigameDisapearsAfterMining = 8f;
    public TurtleEvent _turtleEvent;
    public List<ResourceToMinigame> _resourceToMinigame;
    public Container _container;
    public GameObject _tradeInteraction;
    public GameObject _finalProductZone;
    public MapInfoLink _mapInfoLink;

    private void Awake()
    {
        if (_turtleEvent == null)
        {
            Debug.LogError("No TurtleEvent object linked");
        }
    }

    public void SelectMinigameToShow(bool onlyShowBaby = false)
    {
        // Nothing is shown when the container is unlinked or slot 0 is empty.
        if (_container != null && _container.GetItemAtIndex(0) != null)
        {
            ActivateMinigameCorrespondingToItemData(_container.GetItemAtIndex(0).Item, onlyShowBaby);
        }
    }

    public void ResetContainer()
    {
        // Removes one item from slot 0, then clears the container's saved data and reloads it.
        if (_container.GetStackCount() > 0)
        {
            _container.RemoveItemAtIndex(0, 1);
            _container.DeleteSaveData();
            _container.CheckDependenciesThenLoad();
        }
    }

    public void RemoveMinigame()
    {

        if (_container != null && _container.GetItemAtIndex(0) != null)
        {
            // Looks up the entry by the item still in slot 0.
            var resourceToMinigame = _resourceToMinigame.Find(p => p.resource == _container.GetItemAtIndex(0).Item);
            DestroyPreviousMinigame(resourceToMinigame);
            _finalProductZone.SetActive(false);
        }
    }

    private void DestroyPreviousMinigame(ResourceToMinigame resourceToMinigame)
    {
        if (resourceToMinigame != null)
        {
            // Destroys every child of the product position, so a minigame from an earlier round is
            // removed.
            foreach (Transform child in resourceToMinigame.finalProductPosition)
            {
                Destroy(child.gameObject);
            }
        }
    }

    public void ActivateMinigameCorrespondingToItemData(ItemData itemData, bool onlyShowBaby = false)
    {
        var resourceToMinigame = _resourceToMinigame.Find(p => p.resource == itemData);
        if (resourceToMinigame != null)
        {
            // The old instance is cleared first, so repeated calls leave a single minigame at the
            // position.
            DestroyPreviousMinigame(resourceToMinigame);
            GameObject newMinigame = Instantiate(
                    resourceToMinigame.minigame,
                    resourceToMinigame.finalProductPosition.transform.position,
                    Quaternion.identity,
                    resourceToMinigame.finalProductPosition
                );
            // The prefab must carry MinigameSuccess; its success callback drives MinigameDone.
            newMinigame.GetComponent<MinigameSuccess>().MinigameSuccessful += MinigameDone;
            RenderingLayerMaskUpdater.SetupFor(newMinigame);

            if (_mapInfoLink != null && itemData != null)
            {
                _mapInfoLink._itemData = itemData;
                // Records the item on the map info link and saves it; MinigameDone removes it from
                // the save again.
                _mapInfoLink.SaveMapInfoLink(false, false);
            }

            if (onlyShowBaby)
            {
                ShowBabyResource(itemData, newMinigame);
            }
        }
    }

    private void ShowBabyResource(ItemData itemPlanted, GameObject minigame)
    {
        TimeCooldownEnabler cooldownEnabler = minigame.GetComponent<TimeCooldownEnabler>();
        // The enabler is disabled, and its stage objects are toggled by hand below.
        cooldownEnabler.enabled = false;

        Vector3 localPosition = minigame.transform.localPosition;
        if (itemPlanted.properties.Contains(ItemProperty.LOG))
        {
            foreach (TimeDefine timeDefine in cooldownEnabler._timeSpawners)
            {
                // For logs, only stages whose required-time id is "Child" stay active, and the
                // minigame is raised by 0.1.
                bool isChildStage = timeDefine._timeElapsedRequired.id == "Child";
                foreach (GameObject stageObject in timeDefine._objectToEnable)
                {
                    stageObject.SetActive(isChildStage);
                }
            }
            minigame.transform.localPosition = new Vector3(localPosition.x, localPosition.y + 0.1f, localPosition.z);
        }
        else if (itemPlanted.properties.Contains(ItemProperty.ORE) || itemPlanted.properties.Contains(ItemProperty.ROCK))
        {
            foreach (TimeDefine timeDefine in cooldownEnabler._timeSpawners)
            {
                foreach (GameObject stageObject in timeDefine._objectToEnable)
                {
                    stageObject.SetActive(false);
                }
            }
            // Ore and rock minigames hide every stage object, are shrunk to half size on x and y,
            // and are lowered by 0.8. Other items get no change apart from the product zone.
            minigame.transform.localScale = new Vector3(0.5f, 0.5f, minigame.transform.localScale.z);
            minigame.transform.localPosition = new Vector3(localPosition.x, localPosition.y - 0.8f, localPosition.z);
        }

        _finalProductZone.SetActive(true);
    }

    public void MinigameDone()
    {
        if (_mapInfoLink != null)
        {
            _mapInfoLink.RemoveMapInfoLinkFromSave();
        }
        if (_turtleEvent != null)
        {
            _turtleEvent.MinigameDone();
        }
        // The finished minigame stays in place for _timeBeforeMinigameDisapearsAfterMining seconds
        // before the reset.
        StartCoroutine(WaitThenReset());
    }

    private IEnumerator WaitThenReset()
    {
        yield return new WaitForSeconds(_timeBeforeMinigameDisapearsAfterMining);
        // RemoveMinigame reads slot 0, so it must come before ResetContainer removes the item.
        RemoveMinigame();
        _tradeInteraction.SetActive(true);
        ResetContainer();
    }

    public void TradeBoxSet()
    {
        if (_turtleEvent != null)
        {
            _turtleEvent.TradeBoxSet();
        }
        // true shows only the young form; TurtleEvent.TransformResourcesIntoProduct later spawns
        // the full one.
        SelectMinigameToShow(true);
    }

    public void TradeBoxUnset()
    {
        // Unsetting only lowers the owner's count; any spawned minigame is left in place.
        if (_turtleEvent != null)
        {
            _turtleEvent.TradeBoxUnset();
        }
    }
}
