/*
 * Evaluates a serializable bundle of gameplay checks as a single AND. Evaluate runs each category
 * whose toggle is on and returns false if any of them fails. With every toggle off it returns
 * true. Several categories delegate to the small condition classes defined below, each with its
 * own Evaluate. All of them read live game state through GameUtil managers and singleton
 * instances. Whether any toggle is on is cached on the first call, so toggles switched on
 * afterwards never lift that always-true shortcut.
 */
using Rewired;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;

[System.Serializable]
public class EventCondition
{
    /// <summary>
    /// COMPLETE entries require the flag to be set, and INCOMPLETE entries require it to be unset.
    /// </summary>
    public List<GameFlagCondition> _flags = new List<GameFlagCondition>();
    [Tooltip("Enable to consider flags in the condition")]
    public bool _checkFlags = false;

    /// <summary>
    /// Used only while _checkTime is on.
    /// </summary>
    public TimeRange _timeRange = new TimeRange(0, 0);
    [Tooltip("Enable to consider a time range in the condition")]
    public bool _checkTime = false;

    // Resources
    public bool _checkSpecificItems = true;
    /// <summary>
    /// Used when _checkSpecificItems is on. Each stack's item and quantity are passed to the
    /// inventory's HasItemQuantity.
    /// </summary>
    public List<ItemStack> _resources = new List<ItemStack>();
    /// <summary>
    /// Used when _checkSpecificItems and _checkItemsInFilter are both off. The target inventory's
    /// count of items matching these properties is compared with _itemCount.
    /// </summary>
    public List<ItemProperty> _itemValidProperties = new List<ItemProperty>();
    /// <summary>
    /// Applied with the counted items as the first operand and _itemCount as the second, in both
    /// count-based modes.
    /// </summary>
    public ComparisonOperator _itemCountComparison = ComparisonOperator.GREATER_OR_EQUAL;
    [Tooltip("Enable to consider main inventory resources in the condition")]
    public bool _checkResources = false;

    /// <summary>
    /// Every building named here must be on the boat.
    /// </summary>
    public List<SceneField> _checkForPresence = new List<SceneField>();
    [Tooltip("Enable to consider a boat building presence in the condition")]
    public bool _checkBuildingPresence = false;

    /// <summary>
    /// Checked under the _checkBuildingPresence toggle. Any building named here that is on the boat
    /// fails the check.
    /// </summary>
    public List<SceneField> _checkForAbsence = new List<SceneField>();
    /// <summary>
    /// The check passes if any listed building has a free slot, and an empty list fails.
    /// </summary>
    public List<SceneField> _checkForOccupation = new List<SceneField>();
    [Tooltip("Enable to consider a boat building occupation in the condition")]
    public bool _checkBuildingOccupation = false;

    public List<SpiritStatusCondition> _statusConditions = new List<SpiritStatusCondition>();
    [Tooltip("Enable to check a spirit status in the condition")]
    public bool _checkSpiritStatus = false;

    /// <summary>
    /// Only STOPPED and MOVING can pass. Any other value always fails the boat check.
    /// </summary>
    public BoatStatus _boatStatus = BoatStatus.STOPPED;
    [Tooltip("Enable to check the boat movement status")]
    public bool _checkBoatStatus = false;

    [Tooltip("Enable to check a quest status")]
    public bool _checkQuestStatus = false;

    [Tooltip("Enable to check a position of a target")]
    public bool _checkTargetPosition = false;

    [Tooltip("Enable to check the player's outfit")]
    public bool _checkOutfit = false;

    [Tooltip("Enable to check if a document has been opened")]
    public bool _checkDocumentStatus = false;

    [Tooltip("Enable to check a spirit mood")]
    public bool _checkSpiritMood = false;

    [Tooltip("Enable to check if player has enough glims")]
    public bool _checkPlayerGlims = false;
    /// <summary>
    /// Compared with the player's current currency using _glimComparison.
    /// </summary>
    public int _glimValue = 0;
    public ComparisonOperator _glimComparison = ComparisonOperator.GREATER_OR_EQUAL;

    [Tooltip("Enable to check if a spirit has a mood buff")]
    public bool _checkMoodBuffs = false;
    public List<SpiritMoodBuffCondition> _spiritMoodBuffsConditions = new List<SpiritMoodBuffCondition>();

    /// <summary>
    /// Both fields are filled once by the first Evaluate call.
    /// </summary>
    private bool _hasNoConditions = false;
    private bool _isInitialized = false;
    /// <summary>
    /// Selects whose inventory the resource check reads. If that inventory can't be found, the
    /// check fails in every mode, including the inverse one.
    /// </summary>
    public SpiritType _inventoryTarget;

    public bool _checkItemsInFilter;
    public BaseItemFilter _itemFilter;
    /// <summary>
    /// Together with _checkForAnyItemQuantity, this picks one of four modes for the specific-item
    /// check. EvaluateResources shows the four modes with an example.
    /// </summary>
    public bool _checkInverseResources = false;
    public bool _checkForAnyItemQuantity;
    public int _itemCount = 0;

    public List<QuestStatusCondition> _questStatusConditions;
    public List<PositionCondition> _positionConditions;
    public List<OutfitCondition> _outfitConditions;
    public List<DocumentOpenCondition> _documentConditions;

    public List<SpiritMoodCondition> _spiritMoodConditions;

    public bool Evaluate()
    {
        // Combined with &=, so every enabled check still runs after an earlier one has failed.
        bool allConditionsMet = true;

        // Initialize Condition
        if (!_isInitialized)
        {
            _isInitialized = true;
            // Only the top-level toggles count here. Sub-options such as _checkSpecificItems or
            // _checkInverseResources don't make a condition non-empty on their own.
            _hasNoConditions = !_checkFlags && !_checkTime && !_checkResources && !_checkBuildingPresence && !_checkBuildingOccupation 
                && !_checkSpiritStatus && !_checkBoatStatus && !_checkQuestStatus && !_checkTargetPosition && !_checkOutfit && !_checkDocumentStatus 
                && !_checkSpiritMood && !_checkPlayerGlims && !_checkMoodBuffs;
        }

        // Make Condition True by default if it has no conditions
        if (_hasNoConditions)
        {
            return true;
        }

        // Check All Conditions
        if (_checkFlags)
        {
            allConditionsMet &= EvaluateFlags();
        }
        if (_checkTime)
        {
            allConditionsMet &= EvaluateTime();
        }
        if (_checkResources)
        {
            allConditionsMet &= EvaluateResources();
        }
        if (_checkBuildingPresence)
        {
            allConditionsMet &= EvaluateBuildingsPresence();
        }
        if (_checkBuildingOccupation)
        {
            allConditionsMet &= EvaluateBuildingsOccupation();
        }
        if (_checkSpiritStatus)
        {
            allConditionsMet &= EvaluateSpiritStatusConditions();
        }
        if (_checkBoatStatus)
        {
            allConditionsMet &= EvaluateBoatStatus();
        }
        if (_checkQuestStatus)
        {
            allConditionsMet &= EvaluateQuestStatus();
        }
        if (_checkTargetPosition)
        {
            allConditionsMet &= EvaluatePositions();
        }
        if (_checkOutfit)
        {
            allConditionsMet &= EvaluateOutfits();
        }
        if (_checkDocumentStatus)
        {
            allConditionsMet &= EvaluateDocumentStatuses();
        }
        if (_checkSpiritMood)
        {
            allConditionsMet &= EvaluateSpiritMoods();
        }
        if (_checkPlayerGlims)
        {
            allConditionsMet &= EvaluateGlims();
        }
        if (_checkMoodBuffs)
        {
            allConditionsMet &= EvaluateMoodBuffs();
        }

        // Return Result
        return allConditionsMet;
    }

    /// <summary>
    /// Passes outright when no quest manager exists. Otherwise every quest status condition must
    /// pass, and an empty list passes.
    /// </summary>
    private bool EvaluateQuestStatus()
    {
        // Check if quest manager exists before checking
        if (!GameUtil.QuestManager)
        {
            return true;
        }

        // Evaluate all status conditions. If one doesn't pass, the whole condition fails
        for (int i = 0; i < _questStatusConditions.Count; i++)
        {
            if (!_questStatusConditions[i].Evaluate())
            {
                return false;
            }
        }

        return true;
    }

    #region Flags
    /// <summary>
    /// Returns true if all flags are valid. Empty conditions will always be valid
    /// </summary>
    private bool EvaluateFlags()
    {
        for (int i = 0; i < _flags.Count; i++)
        {
            GameFlagCondition flagCondition = _flags[i];
            // Each entry must match its state. One mismatch fails the whole flag check.
            if (flagCondition.state == FlagState.COMPLETE && !GameFlagManager.GetInstance().HasFlag(flagCondition.flag))
            {
                // Failed condition
                return false;
            }
            else if (flagCondition.state == FlagState.INCOMPLETE && GameFlagManager.GetInstance().HasFlag(flagCondition.flag))
            {
                // Failed condition
                return false;
            }
        }
        return true;
    }
    #endregion

    #region Time
    private bool EvaluateTime()
    {
        if (!GameUtil.DayScheduleManager.IsTimeWithinRange(_timeRange))
        {
            return false;
        }
        return true;
    }
    #endregion

    #region Resources
    /// <summary>
    /// Evaluates the resources 
    /// </summary>
    private bool EvaluateResources()
    {
        Inventory inventory = GameUtil.GetInventoryBySpiritType(_inventoryTarget);
        // A missing inventory fails before any mode is considered.
        if (inventory == null)
        {
            return false;
        }

        if (_checkSpecificItems)
        {
            // Example with stacks [A×2, B×1] and an inventory holding A=2, B=0. Inverse+any
            // returns true at B (the first stack not held). Inverse+all returns false at A (a
            // stack is held). Normal+any returns true at A. Normal+all returns false at B.
            if (_checkInverseResources)
            {
                for (int i = 0; i < _resources.Count; i++)
                {
                    if (_checkForAnyItemQuantity)
                    {
                        if (!inventory.HasItemQuantity(_resources[i].Item, _resources[i].Quantity))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (inventory.HasItemQuantity(_resources[i].Item, _resources[i].Quantity))
                        {
                            return false;
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < _resources.Count; i++)
                {
                    if (_checkForAnyItemQuantity)
                    {
                        if (inventory.HasItemQuantity(_resources[i].Item, _resources[i].Quantity))
                        {
                            return true;
                        }
                    }
                    else 
                    {
                        if (!inventory.HasItemQuantity(_resources[i].Item, _resources[i].Quantity))
                        {
                            // Failed condition
                            return false;
                        }
                    }
                }
            }
        }
        else 
        {
            // Count-based mode: the result comes only from comparing a single count with
            // _itemCount.
            if (_checkItemsInFilter)
            {
                // Counts the items that fall within _itemFilter.
                return GameUtil.UseComparisonOperator(inventory.CountItemsInFilter(_itemFilter), _itemCount, _itemCountComparison);
            }
            else
            {
                return GameUtil.UseComparisonOperator(inventory.CountItemOfType(_itemValidProperties), _itemCount, _itemCountComparison);
            }
        }

        // Return result
        return !_checkForAnyItemQuantity; 
    }
    #endregion

    #region BuildingsPresence
    /// <summary>
    /// Evaluates the Buildings with respect to their presence or absence on the boat
    /// </summary>
    private bool EvaluateBuildingsPresence()
    {
        for (int i = 0; i < _checkForPresence.Count; i++)
        {
            // Presence entries are only tested while a BoatManager exists. Without one, they are
            // treated as present.
            if (GameUtil.BoatManager != null && !GameUtil.BoatManager.HasBuilding(_checkForPresence[i].Name))
            {
                return false;
            }
        }
        for (int i = 0; i < _checkForAbsence.Count; i++)
        {
            if (GameUtil.BoatManager.HasBuilding(_checkForAbsence[i].Name))
            {
                return false;
            }
        }
        return true;
    }
    #endregion

    #region BuildingsOccupation
    /// <summary>
    /// Evaluates The Building Presence and also whether that bulding has any slots available
    /// </summary>
    private bool EvaluateBuildingsOccupation()
    {
        // Any single listed building with a free slot is enough. No match, or an empty list,
        // fails.
        for (int i = 0; i < _checkForOccupation.Count; i++)
        {
            if (GameUtil.BoatManager.HasSlotAvailable(_checkForOccupation[i].Name))
            {
                return true;
            }
        }
        return false;
    }
    #endregion

    #region Spirit Status Conditions
    private bool EvaluateSpiritStatusConditions()
    {
        // Every spirit condition must hold. A spirit with no state fails at once. An entry whose
        // flag list is empty passes.
        for (int i = 0; i < _statusConditions.Count; i++)
        {
            SpiritStatusCondition statusCondition = _statusConditions[i];
            SpiritState spiritState = SpiritsStateManager.GetInstance().GetSpiritState(statusCondition.type);
            if (spiritState == null)
            {
                return false;
            }
            for (int w = 0; w < statusCondition.flags.Count; w++)
            {
                // COMPLETE needs every listed status flag set, and INCOMPLETE needs none of them
                // set.
                if (statusCondition.state == FlagState.COMPLETE && !spiritState.HasStatusFlag(statusCondition.flags[w]))
                {
                    // Failed condition
                    return false;
                }
                if (statusCondition.state == FlagState.INCOMPLETE && spiritState.HasStatusFlag(statusCondition.flags[w]))
                {
                    // Failed condition
                    return false;
                }
            }
        }
        return true;
    }
    #endregion

    #region Boat Status
    private bool EvaluateBoatStatus()
    {
        if (_boatStatus == BoatStatus.STOPPED) 
        {
            if (GameUtil.BoatStopperManager.BoatStopped) 
            {
                return true;
            }
        }
        else if (_boatStatus == BoatStatus.MOVING) 
        {
            if (!GameUtil.BoatStopperManager.BoatStopped)
            {
                return true;
            }
        }
        return false;
    }
    #endregion

    #region Position Check
    private bool EvaluatePositions()
    {
        bool result = false;
        // OR semantics: one passing position condition is enough, and an empty list fails.
        for (int i = 0; i < _positionConditions.Count; i++)
        {
            if (_positionConditions[i].Evaluate())
            {
                result = true;
                break;
            }
        }

        return result;
    }
    #endregion

    #region Outfit Check
    private bool EvaluateOutfits()
    {
        bool result = true;

        // AND semantics: every outfit must match, and an empty list passes.
        for (int i = 0; i < _outfitConditions.Count; i++)
        {
            if (!_outfitConditions[i].Evaluate())
            {
                return false;
            }
        }

        return result;
    }
    #endregion

    #region Document status check
    private bool EvaluateDocumentStatuses()
    {
        foreach (DocumentOpenCondition document in _documentConditions)
        {
            // checkIfOpen true requires the document to have been opened, and false requires that
            // it hasn't.
            if (document.checkIfOpen)
            {
                if (!GameUtil.DocumentManager.HasBeenOpened(document.document))
                {
                    return false;
                }
            }
            else 
            {
                if (GameUtil.DocumentManager.HasBeenOpened(document.document))
                {
                    return false;
                }
            }
            
        }

        // Unlike the outfit check, an empty document list fails even though no entry failed.
        return _documentConditions.Count > 0;
    }
    #endregion

    #region Spirit Moods
    private bool EvaluateSpiritMoods()
    {
        bool result = false;

        // OR semantics, as in EvaluatePositions. An empty list fails.
        for (int i = 0; i < _spiritMoodConditions.Count; i++)
        {
            if (_spiritMoodConditions[i].Evaluate())
            {
                result = true;
                break;
            }
        }

        return result;
    }

    private bool EvaluateMoodBuffs() 
    {
        bool result = false;

        // Passes when any one buff condition holds. An empty list fails.
        for (int i = 0; i < _spiritMoodBuffsConditions.Count; i++)
        {
            if (_spiritMoodBuffsConditions[i].Evaluate())
            {
                result = true;
                break;
            }
        }

        return result;
    }
    #endregion

    #region Glims Check
    private bool EvaluateGlims() 
    {
        // The current currency is the first operand and _glimValue the second.
        return GameUtil.UseComparisonOperator(GameUtil.CurrencyManager.currency, _glimValue, _glimComparison);
    }
    #endregion

    /// <summary>
    /// Returns list of Spirits that are referenced by any of the mood conditions.
    /// </summary>
    public HashSet<SpiritType> GetInterestedSpiritsForSpiritMoods()
    {
        // A spirit referenced by several mood conditions appears once in the result.
        HashSet<SpiritType> interestedSpirits = new HashSet<SpiritType>();
        for (int i = 0; i < _spiritMoodConditions.Count; i++)
        {
            if (!interestedSpirits.Contains(_spiritMoodConditions[i].spirit))
            {
                interestedSpirits.Add(_spiritMoodConditions[i].spirit);
            }
        }
        return interestedSpirits;
    }
}

/// <summary>
/// Pairs a document with whether it must have been opened (checkIfOpen true) or must not have been
/// (false).
/// </summary>
[System.Serializable]
public class DocumentOpenCondition
{
    public DocumentData document;
    public bool checkIfOpen = true;
}

[System.Serializable]
public class PositionCondition 
{
    public ObjectTarget referencePoint;
    public ObjectTarget target;

    public bool checkDistance;

    public Vector2 distanceRange = new Vector2(0,1000);
    
    public Vector2 minPosition = new Vector2(-1000, -1000);
    public Vector2 maxPosition = new Vector2(1000, 1000);

    /// <summary>
    /// Resolves the target first, then uses whichever reference-point candidate GetClosestTarget
    /// returns for that target as the origin.
    /// </summary>
    public bool Evaluate() 
    {
        Transform targetTransform = target.GetTarget().transform;
        Transform referenceTransform = referencePoint.GetClosestTarget(targetTransform, float.MaxValue).transform;

        if (checkDistance)
        {
            // Distance is measured on X and Y only, and the inclusive range test means the
            // defaults accept anything from 0 to 1000.
            float distance = Vector2.Distance(targetTransform.position, referenceTransform.position);
            return distance >= distanceRange.x && distance <= distanceRange.y;
        }
        else 
        {
            // The offset is target minus reference, with Z dropped by the Vector2 conversion. For
            // example, a target at (5,2) and a reference at (3,0) give (2,2), which lies inside
            // the default ±1000 box.
            Vector2 position = targetTransform.position - referenceTransform.position; 
            return (position.x >= minPosition.x && position.y >= minPosition.y && position.x <= maxPosition.x && position.y <= maxPosition.y);
        }
        
    }


}

[System.Serializable]
public class OutfitCondition 
{
    public BaseOutfitPresetData outfit;

    /// <summary>
    /// Passes when every part of the preset, by name and colour, is among the saved colours for
    /// that preset's character.
    /// </summary>
    public bool Evaluate()
    {
        // Get outfit colors to test
        ColorPreset[] outfitColors = outfit.GetPresetData();

        // Get saved colors based on character type
        List<ColorPreset> savedData = new List<ColorPreset>();
        // The saved list is chosen by character type. For any other type it stays empty, so a
        // preset with at least one part fails while an empty preset passes.
        if (outfit._outfitCharacterType == OutfitCharacterType.STELLA)
        {
            savedData = GameUtil.OutfitModifierManager.OutfitSaveData.savedColors;
        }
        else if (outfit._outfitCharacterType == OutfitCharacterType.CAT)
        {
            savedData = GameUtil.OutfitModifierManager.OutfitSaveData.savedColorsCat;
        }

        // Go through all outfit parts to check if they exist in the saved color list
        foreach (ColorPreset outfitPreset in outfitColors) 
        {
            // If one doesn't exist, fail the condition
            if (savedData.Find(c => c.name == outfitPreset.name && c.color.Equals(outfitPreset.color)) == null) 
            {
                // A part matches only when some saved entry has the same name and an equal colour.
                // One unmatched part fails the outfit.
                return false;
            }
        }
        
        // All outfit parts existed in the saved data list
        return true;
    }
}

[System.Serializable]
public class SpiritMoodCondition
{
    public SpiritType spirit;
    public MoodState moodState;
    public ComparisonOperator comparison;
    public bool Evaluate() 
    {
        // Both mood states are compared by their underlying integer values, so ordered comparisons
        // follow the MoodState enum's numbering.
        return GameUtil.UseComparisonOperator((int)SpiritsStateManager.GetInstance().GetSpiritMoodState(spirit), (int)moodState, comparison);
    }
}

[System.Serializable]
public class SpiritMoodBuffCondition
{
    public SpiritType spirit;
    public MoodBuffData moodBuff;
    public FlagState state;

    /// <summary>
    /// A missing spirit state or an unset buff fails, even when the condition asks for the buff to
    /// be absent.
    /// </summary>
    public bool Evaluate() 
    {
        SpiritState spiritState = SpiritsStateManager.GetInstance().GetSpiritState(spirit);
        if (spiritState == null) 
        {
            return false;
        }

        if (moodBuff == null)
        {
            return false;
        }

        // COMPLETE requires the buff to be applied. Any other state requires it not to be applied.
        if (state == FlagState.COMPLETE)
        {
            return spiritState.IsMoodBuffApplied(moodBuff._id);
        }
        else 
        {
            return !spiritState.IsMoodBuffApplied(moodBuff._id);
        }
    }
}
