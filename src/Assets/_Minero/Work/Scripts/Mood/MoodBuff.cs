using UnityEngine;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

/// <summary>
/// A buff applied to a spirit. Only id and timeApplied are serialized, so data is reloaded from id
/// after deserialization.
/// </summary>
[System.Serializable]
public class MoodBuff 
{
    public long id;

    public float timeApplied = 0;

    MoodBuffData _moodBuffData;
    public MoodBuffData data
    {
        get
        {
            // The object cast makes this a plain reference check that skips any overloaded
            // equality.
            if((object)_moodBuffData == null)
            {
                _moodBuffData = GameUtil.DataManager.GetMoodBuffData(id);
            }

            return _moodBuffData;
        }
    }

    public MoodBuff(MoodBuffData buffData)
    {
        this.id = buffData._id;
        this._moodBuffData = buffData;
        // Stamped with the current schedule time. SpiritManager never expires a buff whose
        // timeApplied is 0.
        this.timeApplied = GameUtil.DayScheduleManager._currentTime;
    }

	/// <summary>
	/// Picks the name for the given gender. It falls back to the other one only when that one is
	/// non-empty, so the result can still be empty.
	/// </summary>
	public LocalizedString GetBestDescription(bool isFemale)
	{
		if(isFemale)
		{
			// if female we check that _displayNameFemale is not null nor empty. Then we fallback to _displayName
			if(data._displayNameFemale == null || string.IsNullOrEmpty(data._displayNameFemale.Value))
			{
				// we check _displayName is not null nor empty. Or else we use _displayNameFemale anyway
				if (data._displayName != null && ! string.IsNullOrEmpty(data._displayName.Value))
				{
					return data._displayName;
				}
			}

			return data._displayNameFemale;
		}
		else
		{
			// if male we check that _displayName is not null nor empty. Then we fallback to _displayNameFemale
			if(data._displayName == null || string.IsNullOrEmpty(data._displayName.Value))
			{
				// we check _displayNameFemale is not null nor empty. Or else we use _displayName anyway
				if (data._displayNameFemale != null && ! string.IsNullOrEmpty(data._displayNameFemale.Value))
				{
					return data._displayNameFemale;
				}
			}

			return data._displayName;
		}
	}
}
