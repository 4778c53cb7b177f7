/*
 * Keeps a round-robin list of ITimeSlicedClass objects. Each frame it calls ExecuteTimeSlice on
 * the next _slicesPerFrame of them, continuing from where the previous frame stopped.
 */
using System.Collections.Generic;
using UnityEngine;

// Spreads the time sliced classes over the frames: each frame runs the next _slicesPerFrame of them.
public class TimeSliceManager : MonoBehaviour
{
    public int _slicesPerFrame = 4;

    private readonly List<ITimeSlicedClass> _slicedClasses = new List<ITimeSlicedClass>();
    /// <summary>
    /// Cursor to the next object to run. It is adjusted on removal so that it keeps pointing at the
    /// same object.
    /// </summary>
    private int _nextIndex;

    void Awake()
    {
        GameUtil.TimeSliceManager = this;
    }

    void OnDestroy()
    {
        if (GameUtil.TimeSliceManager == this)
        {
            GameUtil.TimeSliceManager = null;
        }
    }

    void Update()
    {
        // With 10 classes and 4 slices per frame, the frames run 0–3, 4–7, then 8, 9, 0, 1. With
        // fewer classes than slices, each class runs once per frame.
        int count = Mathf.Min(_slicesPerFrame, _slicedClasses.Count);
        for (int i = 0; i < count && _slicedClasses.Count > 0; i++)
        {
            // The modulo wraps the cursor at the end of the list and keeps it in range if the list
            // has shrunk. The Count check above stops the loop if a slice empties the list.
            _nextIndex %= _slicedClasses.Count;
            _slicedClasses[_nextIndex++].ExecuteTimeSlice();
        }
    }

    public void AddTimeSlicedClass(ITimeSlicedClass slicedClass)
    {
        if (!_slicedClasses.Contains(slicedClass))
        {
            _slicedClasses.Add(slicedClass);
        }
    }

    public void RemoveTimeSlicedClass(ITimeSlicedClass slicedClass)
    {
        int index = _slicedClasses.IndexOf(slicedClass);
        if (index >= 0)
        {
            _slicedClasses.RemoveAt(index);
            // Removing an entry before the cursor shifts the later entries left, so the cursor
            // steps back to stay on the same next object.
            if (index < _nextIndex)
            {
                _nextIndex--;
            }
        }
    }
}
