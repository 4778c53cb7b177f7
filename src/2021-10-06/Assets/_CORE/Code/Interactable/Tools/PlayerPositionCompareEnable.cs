/*
 * Switches two lists of objects when the player, the cat or both stand at or past a reference
 * transform, and reverses the switch when disabled. On enable the position test runs once. If it
 * fails and _checkPositionUntilConditionValid is set, a coroutine repeats it every fixed step
 * until it passes. A pass activates each _toEnable entry and deactivates each _toDisable entry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerPositionCompareEnable : MonoBehaviour
{
    [Tooltip("Object to compare the player position to")]
    public Transform _compareTo;
    public bool _onlyCheckXPosition;
    public bool _onlyCheckYPosition;
    public bool _onlyCheckMainPlayer;
    public bool _onlyCheckCat;
    /// <summary>
    /// When false, a failed test on enable stays failed until the next enable.
    /// </summary>
    public bool _checkPositionUntilConditionValid;


    [Tooltip("If true, will enable game objects when X and/or Y positions of player are > to the transform")]
    public bool _validWhenPlayerPositionSuperiorToComparer = true;

    public List<GameObject> _toEnable;
    public List<GameObject> _toDisable;

    private void OnEnable()
    {
        if(IsConditionValid())
        {
            ToggleGameObjects(true);
        }
        else if (_checkPositionUntilConditionValid)
        {
            StartCoroutine(WaitForCorrectPosition());
        }
    }

    IEnumerator WaitForCorrectPosition()
    {
        while(!IsConditionValid())
        {
            yield return new WaitForFixedUpdate();
        }
        ToggleGameObjects(true);
        // The loop has already ended here, so this only stops any other coroutine running on this
        // behaviour.
        StopAllCoroutines();
    }

    private void OnDisable()
    {
        // Runs even if the condition never passed, so _toEnable objects always end inactive and
        // _toDisable objects end active after a disable.
        ToggleGameObjects(false);
        StopAllCoroutines();
    }

    void ToggleGameObjects(bool on)
    {
        foreach(GameObject flagged in _toEnable)
        {
            flagged.SetActive(on);
        }
        foreach (GameObject flagged in _toDisable)
        {
            flagged.SetActive(!on);
        }
    }

    private bool IsConditionValid()
    {
        // _onlyCheckMainPlayer wins when both flags are set; with neither flag, the player and the
        // cat must both pass.
        if(_onlyCheckCat || _onlyCheckMainPlayer)
        {
            GameObject playerChosen = null;
            if(_onlyCheckMainPlayer)
            {
                playerChosen = GameUtil.PlayerObject;
            }
            else if(_onlyCheckCat)
            {
                playerChosen = GameUtil.CatObject;
            }
            return CheckPlayerPosition(playerChosen);
        }

        return CheckPlayerPosition(GameUtil.PlayerObject) && CheckPlayerPosition(GameUtil.CatObject);
    }

    private bool CheckPlayerPosition(GameObject player)
    {
        if(_validWhenPlayerPositionSuperiorToComparer)
        {
            // Each axis flag accepts a pass on that axis alone, and the last clause needs both
            // axes, so with neither flag both must be at or past the target. Example: target (5,0)
            // and player (6,-2) pass with _onlyCheckXPosition and fail otherwise.
            if ((_onlyCheckXPosition && (player.transform.position.x >= _compareTo.position.x)) ||
            (_onlyCheckYPosition && (player.transform.position.y >= _compareTo.position.y)) ||
            ((player.transform.position.x >= _compareTo.position.x) && (player.transform.position.y >= _compareTo.position.y)))
            {
                return true;
            }
        }
        else
        {
            // Mirror of the test above using at-or-below comparisons, where equality still counts
            // as a pass.
            if((_onlyCheckXPosition && (player.transform.position.x <= _compareTo.position.x)) || 
            (_onlyCheckYPosition && (player.transform.position.y <= _compareTo.position.y)) ||
            ((player.transform.position.x <= _compareTo.position.x) && (player.transform.position.y <= _compareTo.position.y)))
            {
                return true;
            }
        }
        return false;
    }
}
