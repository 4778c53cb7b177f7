/*
 * Activates one randomly chosen object from a list, or from this object's direct children, and
 * deactivates all the others.
 */
using System;
using UnityEngine;

public class RandomEnable : MonoBehaviour
{
    public GameObject[] _selectFrom;
    public bool _chooseFromChildren;
    public bool _checkOnEnable;
    public bool _stayOn;

    void Awake()
    {
        RandomToggle();
    }

    void OnEnable()
    {
        if (_checkOnEnable)
        {
            RandomToggle();
        }
    }

    void RandomToggle()
    {

        if(_chooseFromChildren)
        {
            _selectFrom = new GameObject[transform.childCount];

            for(int i=0; i<transform.childCount; i++)
            {
                _selectFrom[i] = transform.GetChild(i).gameObject;
            }
        }

        // Scales a 0..1 random value to an index: with 3 objects, 0.5 gives index 1, so only the
        // second object stays active.
        int index = (int)(_selectFrom.Length * UnityEngine.Random.value);
        for (int i = 0; i < _selectFrom.Length; i++)
        {
            _selectFrom[i].SetActive((i == index));
        }

        if(!_stayOn)
        {
            // A disabled component gets no OnEnable calls, so _checkOnEnable only has effect while
            // _stayOn is set.
            this.enabled = false;
        }
    }
}
