/*
 * Ends the sequence and switches two object lists once a delay, plus an optional random extra, has
 * passed since enable.
 */
using UnityEngine;

public class SequenceDelay : SequentiableBehaviour
{
    public float _sequenceDelay;
    public float _extraRandomDelay;

    public GameObject[] _enableWhenDone;
    public GameObject[] _disableWhenDone;

    public float sequenceDelay {
        set => _sequenceDelay = value;
    }
    public TimeMode _timeMode;

    float _endTime;

    private void OnEnable()
    {
        StartSequence();
        // Example: enabled at 5 s with a 2 s delay and a 1 s extra, the end falls between 7 and 8
        // s.
        _endTime = GameUtil.GetCurrentTime(_timeMode) + _sequenceDelay + Random.Range(0f, _extraRandomDelay);
    }

    void Update()
    {
        // isActive drops inside DelayDone, so the lists switch only once per enable.
        if(_endTime <= GameUtil.GetCurrentTime(_timeMode) && isActive)
        {
            DelayDone();
        }
    }

    private void OnDisable()
    {
        // Ending early through a disable reports completion but leaves both lists untouched.
        EndSequence();
    }

    void DelayDone()
    {
        EndSequence();
        foreach(GameObject go in _enableWhenDone)
        {
            if(go != null)
            {
                go.SetActive(true);
            }
        }

        foreach(GameObject go in _disableWhenDone)
        {
            if(go != null)
            {
                go.SetActive(false);
            }
        }
    }
}
