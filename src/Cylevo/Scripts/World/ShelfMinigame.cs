/*
 * Crafting response that swaps scene objects once the active transformation has passed its first
 * stage: listed objects are disabled, others enabled, and this happens once until the
 * transformation is back at stage zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShelfMinigame : CraftingResponse
{
    public List<GameObject> _enableOnFermentationDone;
    public List<GameObject> _disableOnFermentationDone;

    /// <summary>
    /// Resetting this at stage zero allows the swap to run again but does not restore the objects'
    /// earlier states.
    /// </summary>
    private bool _togglesDone = false;

    private void Start()
    {
        StartCoroutine(StateCheck());
    }
    /// <summary>
    /// Polls at the end of every frame for as long as the coroutine runs; nothing happens while
    /// there is no active transformation.
    /// </summary>
    IEnumerator StateCheck()
    {
        while(true)
        {
            if (_activeTransformation != null)
            {
                if (_activeTransformation.currentStage >= 1)
                {
                    if (!_togglesDone)
                    {
                        foreach(GameObject obj in _disableOnFermentationDone)
                        {
                            obj.SetActive(false);
                        }
                        foreach (GameObject obj in _enableOnFermentationDone)
                        {
                            obj.SetActive(true);
                        }
                        _togglesDone = true;
                    }
                }
                else if (_activeTransformation.currentStage == 0)
                {
                    _togglesDone = false;
                }
            }
            yield return new WaitForEndOfFrame();
        }
    }

    public void UpdateCharacter(InteractionResponse interactionResponse)
    {
        UpdateCookingCharacter(interactionResponse.interactingCharacter);
    }

    protected override void OnInteractionEnd()
    {
        base.OnInteractionEnd();
    }

    protected override void OnInteractionStart()
    {
        base.OnInteractionStart();
    }
}
