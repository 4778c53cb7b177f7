/*
 * Counts BoatBuilding components on the boat whose originalScene name matches the configured
 * scenes. The quest completes when that count passes a comparison against a target.
 * TravelQuestSetup picks one of three counting modes: every listed scene present, listed entries
 * satisfied by buildings inside a position region, or a plain tally of matching buildings. The
 * plain tally can also count the mailbox upgrade flag. Evaluation returns false until the boat
 * manager reports the boat initialized, learned from the BoatInitialized event or by polling in
 * EvaluateQuest. BoatChanged re-announces progress.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildingQuest : BaseQuest
{
    [System.Serializable]
    public class TravelQuestSetup
    {
        /// <summary>
        /// In position and tally modes, true lets any building match regardless of its scene.
        /// </summary>
        public bool anyBuilding;
        public List<SceneField> buildings = new List<SceneField>();

        public bool checkPosition;
        public QuestPositionCondition condition;

        /// <summary>
        /// Takes priority over checkPosition in CountValidBuildings and ignores count and
        /// compOperation, comparing against the list length instead.
        /// </summary>
        public bool checkHasAllBuildingsInList;
        /// <summary>
        /// Stored as float but cast to int wherever it is used as a target, so 2.7 becomes 2.
        /// </summary>
        public float count = 1;
        public ComparisonOperator compOperation = ComparisonOperator.GREATER_OR_EQUAL;
    }

    [System.Serializable]
    public class QuestPositionCondition
    {
        public bool useDistance;
        public Vector2 minPosition = new Vector2(-1000, -1000);
        public Vector2 maxPosition = new Vector2(1000, 1000);
        public float minDistance;
        public float maxDistance = 1000;
        public ObjectTarget optionalReferencePoint;

        /// <summary>
        /// Bounds are offsets from the reference point, or from the world origin when none is set.
        /// With useDistance they form a ring: minDistance 2 and maxDistance 5 accept a building 3
        /// units away. Otherwise they form a box: minPosition (-1,-1) and maxPosition (1,1) with
        /// the reference at (10,0) accept x from 9 to 11 and y from -1 to 1.
        /// </summary>
        public bool Evaluate(Vector2 position)
        {
            Vector2 referancePos = Vector2.zero;
            if (optionalReferencePoint != null)
            {
                // The reference position is read on each call, so a moving target moves the region
                // with it.
                referancePos = optionalReferencePoint.GetTarget().transform.position;
            }
            if (useDistance)
            {
                float distance = Vector2.Distance(referancePos, position);
                return distance >= minDistance && distance <= maxDistance;
            }

            return position.x >= minPosition.x + referancePos.x && position.x <= maxPosition.x + referancePos.x && position.y >= minPosition.y + referancePos.y && position.y <= maxPosition.y + referancePos.y;
        }
    }

    public TravelQuestSetup _questSetup = new TravelQuestSetup();
    bool _checkMailbox;

    bool _boatInitialized;

    protected override void InitiateInternal()
    {
        _boatInitialized = false;
        GameUtil.BoatManager.BoatChanged += OnBoatChanged;
        // The handler is only added while the boat is not yet initialized; EvaluateQuest also
        // latches initialization if the event was missed.
        if (!GameUtil.BoatManager.IsBoatInitialized && !_boatInitialized)
        {
            GameUtil.BoatManager.BoatInitialized += OnBoatInitialized;
        }

        // When the list includes the "Misc_Mailbox" scene, tally mode also counts the
        // BOAT_UPGRADE_MAILBOX flag as one building.
        _checkMailbox = _questSetup.buildings.Find(p => p.Name == "Misc_Mailbox") != null;
    }

    protected override void TerminateInternal()
    {
        GameUtil.BoatManager.BoatChanged -= OnBoatChanged;
        // Removing a handler that was never added leaves the event unchanged, so both
        // unsubscriptions run unconditionally.
        GameUtil.BoatManager.BoatInitialized -= OnBoatInitialized;
    }
    
    public override bool EvaluateQuest()
    {
        // Latches initialization, so later checks no longer depend on the BoatInitialized event
        // having fired.
        if (GameUtil.BoatManager.IsBoatInitialized && !_boatInitialized)
        {
            _boatInitialized = true;
        }
        if (!_boatInitialized && !GameUtil.BoatManager.IsBoatInitialized)
        {
            return false;
        }

        int validBuildings = CountValidBuildings();
        if (_questSetup.checkHasAllBuildingsInList)
        {
            // All-list mode: with 3 scenes listed and each found at least once, 3 >= 3 passes.
            return GameUtil.UseComparisonOperator(validBuildings, _questSetup.buildings.Count, ComparisonOperator.GREATER_OR_EQUAL);
        }
        return GameUtil.UseComparisonOperator(validBuildings, (int)_questSetup.count, _questSetup.compOperation);
    }

    public override int GetAchievementCurrent()
    {
        return CountValidBuildings();
    }

    public override int GetAchievementMax()
    {
        if (_questSetup.checkHasAllBuildingsInList)
        {
            return _questSetup.buildings.Count;
        }
        return (int)_questSetup.count;
    }
    
    int CountValidBuildings()
    {
        int testCount = 0;

        List<BoatBuilding> boatBuildings = GameUtil.BoatManager.GetBoatComponents<BoatBuilding>();
        if (_questSetup.checkHasAllBuildingsInList)
        {
            // Each list entry counts once if any building has that scene, so extra copies add
            // nothing and a scene listed twice counts twice from one building.
            for (int i = 0; i < _questSetup.buildings.Count; ++i)
            {
                if (boatBuildings.Find(p => p.originalScene == _questSetup.buildings[i].Name) != null)
                {
                    testCount++;
                }
            }
        }
        else if (_questSetup.checkPosition)
        {
            // Each list entry claims the first building inside the region that matches its scene
            // (or any building with anyBuilding). Removing that building means two entries for one
            // scene need two such buildings, and the count never exceeds the list length.
            for (int i = 0; i < _questSetup.buildings.Count; ++i)
            {
                BoatBuilding foundBuilding = null;
                foreach (BoatBuilding building in boatBuildings)
                {
                    if (_questSetup.anyBuilding || building.originalScene == _questSetup.buildings[i].Name)
                    {
                        if (_questSetup.condition.Evaluate(building.transform.position))
                        {
                            foundBuilding = building;
                            break;
                        }
                    }
                }
                if (foundBuilding)
                {
                    boatBuildings.Remove(foundBuilding);
                    testCount++;
                }
            }
        }
        else
        {
            // Tally mode counts every matching building, so two copies of one listed scene give 2;
            // with anyBuilding, every building counts.
            if (_checkMailbox && GameFlagManager.GetInstance().HasFlag(GameFlag.BOAT_UPGRADE_MAILBOX))
            {
                testCount++;
            }
            foreach (BoatBuilding building in boatBuildings)
            {
                if (_questSetup.anyBuilding || _questSetup.buildings.Find(p => p.Name == building.originalScene) != null)
                {
                    testCount++;
                }
            }
        }
        return testCount;
    }

    void OnBoatChanged()
    {
        NotifyQuestProgressChanged();
    }

    void OnBoatInitialized()
    {
        _boatInitialized = true;
        NotifyQuestProgressChanged();
    }

    public override string GetProgressText()
    {
        if (_questSetup.checkHasAllBuildingsInList)
        {
            // Progress text appears only in all-list mode or when count exceeds 1, e.g. "1/3";
            // count prints with float formatting.
            return CountValidBuildings().ToString() + "/" + _questSetup.buildings.Count.ToString();
        }
        else if (_questSetup.count > 1)
        {
            return CountValidBuildings().ToString() + "/" + _questSetup.count.ToString();
        }
        return  base.GetProgressText();
    }
}
