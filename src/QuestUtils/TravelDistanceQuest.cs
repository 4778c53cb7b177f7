/*
 * Quest that completes once the navigation system's traveled units have grown by at least count
 * since the start. The start value is recorded on first initiation and saved and restored as
 * progress; -1 means it is not yet recorded. Each travel change requests re-evaluation.
 */
using Sirenix.OdinInspector;
using System;
using UnityEngine;

public class TravelDistanceQuest : BaseQuest
{
    [Serializable]
    public class TravelQuestSetup
    {
        public float count = 1;
        /// <summary>
        /// Not serialized with the asset, so it starts at -1 until initiation or save data fills it
        /// in.
        /// </summary>
        [NonSerialized] public float unitCountStart = -1;
    }
    public TravelQuestSetup _questSetup = new TravelQuestSetup();

    protected override void InitiateInternal()
    {
        // Keeps a start value that is already set, for example one from LoadProgress.
        if (_questSetup.unitCountStart < 0)
        {
            _questSetup.unitCountStart = GameUtil.NavSystem.unitsTraveled;
        }

        GameUtil.NavSystem.UnitTraveledChanged += OnUnitsTraveledChanged;
    }

    protected override void TerminateInternal()
    {
        GameUtil.NavSystem.UnitTraveledChanged -= OnUnitsTraveledChanged;
    }

    public override bool EvaluateQuest()
    {
        if (_questSetup.unitCountStart < 0)
        {
            return false;
        }

        // With start 120, current 125.5 and count 5, the difference 5.5 >= 5 completes the quest.
        return GameUtil.NavSystem.unitsTraveled - _questSetup.unitCountStart >= _questSetup.count;
    }

    public override byte[] SaveProgress()
    {
        return DataSerializer.Serialize<float>(_questSetup.unitCountStart);
    }

    public override void LoadProgress(byte[] progress)
    {
        if (progress != null)
        {
            _questSetup.unitCountStart = DataSerializer.Deserialize<float>(progress);
        }
        else
        {
            // Not found in save data. Default to -1 to reset quest
            _questSetup.unitCountStart = -1;
        }
    }

    private void OnUnitsTraveledChanged(float unitsTravel)
    {
        NotifyQuestProgressChanged();
    }

    public override string GetProgressText()
    {
        return Mathf.FloorToInt(GameUtil.NavSystem.unitsTraveled - _questSetup.unitCountStart) + "/" + _questSetup.count;
    }
}
