/*
 * Tracks the objects that are holding the boat still and exposes one BoatStopped flag. The boat
 * movement manager reads that flag and brakes instead of accelerating. Each frame, entries whose
 * IsValid returns false are dropped before the flag is recomputed, so a stopper that becomes
 * invalid stops blocking without being removed explicitly.
 */
using System.Collections.Generic;
using DebugExtensions.Logging;
using UnityEngine;

public class BoatStopperManager : MonoBehaviour
{
    private List<IBoatStopper> _boatStoppers = new List<IBoatStopper>();
    private bool _boatStopped = false;

    private void Awake()
    {
        GameUtil.BoatStopperManager = this;
    }

    /// <summary>
    /// The flag only changes here, so a stopper added or removed elsewhere counts only after this
    /// Update has run.
    /// </summary>
    public void Update()
    {
        CheckIfBoatStoppersValid();

        if (_boatStoppers.Count > 0)
        {
            _boatStopped = true;
        }
        else {
            _boatStopped = false;
        }
    }

    /// <summary>
    /// Using Debug extensions Logging
    /// </summary>
    public void PlayerLogBoatStoppers()
    {
        LogExtensions.PlayerLog($"There are currently {_boatStoppers.Count} boat stoppers", null);
    }

    public void CheckIfBoatStoppersValid()
    {
        _boatStoppers.RemoveAll(p => !p.IsValid());
    }

    /// <summary>
    /// Adds a boat stopper. Boat will stop if there are objects in the list.
    /// </summary>
    /// <param name="stopper"></param>
    /// <param name="addOnce"></param>
    public void AddStopper(IBoatStopper stopper, bool addOnce = false)
    {
        // Without addOnce, the same stopper can be listed more than once, and each RemoveStopper
        // call removes only one of those entries.
        if(addOnce) {
            if(_boatStoppers.Contains(stopper) == false) {
                _boatStoppers.Add(stopper);
            }
        } else {
            _boatStoppers.Add(stopper)
            ;
        }
    }

    public void RemoveStopper(IBoatStopper stopper)
    {
        if(_boatStoppers.Contains(stopper)) {
            _boatStoppers.Remove(stopper);
        }
    }

    /// <summary>
    /// Removes all boat stoppers that have a temp attribute.
    /// </summary>
    public void RemoveAllTempBoatStoppers()
    {
        // Matches are collected first because removing from _boatStoppers inside its own foreach
        // would throw.
        List<IBoatStopper> stoppers = new List<IBoatStopper>();

        foreach (IBoatStopper boatStopper in _boatStoppers)
        {
            if (boatStopper.IsTemp())
            {
                stoppers.Add(boatStopper);
            }
        }

        foreach (IBoatStopper boatStopper in stoppers)
        {
            RemoveStopper(boatStopper);
        }
    }

    public bool BoatStopped
    {
        get { return _boatStopped; }
    }

    public List<IBoatStopper> BoatStoppers
    {
        get { return _boatStoppers; }
        set { _boatStoppers = value; }
    }
}
