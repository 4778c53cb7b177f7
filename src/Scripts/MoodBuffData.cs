/*
 * Mood buff definition asset whose _id is a long hash of the asset name. The hash is recomputed in
 * OnValidate, so the key follows the name the asset had at its last validation.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Data/MoodBuffData", order = 1)]
public class MoodBuffData : ScriptableObject
{
    [Tooltip("Only one buff of a category is displayed at once")]
    public MoodCategory _category;
    [Tooltip("Between -100 and 100")]
    public int _value;
    public bool _removeAfterTime;
    public float _timeToStayApplied;

    public LocalizedString _displayName = new LocalizedString();
    public LocalizedString _displayNameFemale = new LocalizedString();

    [HideInInspector]
    public long _id;

    void UpdateId()
    {
        _id = HashUtility.LongHash(this.name);
    }

    private void OnValidate()
    {
        UpdateId();
    }
}
