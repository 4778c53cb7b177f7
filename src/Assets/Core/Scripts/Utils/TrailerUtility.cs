/*
 * Exposes public methods that stage a scene from outside: tweening BoatMovementManager.progress
 * over a set duration, copying arc settings onto a named FX_PlanetaryArcOverTime, advancing the
 * day schedule clock, deactivating camera clamp and bounds objects, forcing window lights,
 * blanking light-source sprites, starting or stopping a rain event, and stripping Outlinable
 * components. Most methods look up their targets with FindObjectOfType or by name on each call, so
 * nothing is cached between calls. The one piece of shared state is the list of camera objects
 * turned off by DisableClampsAndBounds, which OnDisable reactivates and clears. Disabling this
 * component therefore undoes that step and no other.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using UnityEngine.Rendering;

public class TrailerUtility : MonoBehaviour
{
    /// <summary>
    /// Exact names of ancestor GameObjects; a clamp or bounds object with any ancestor of one of
    /// these names stays active. The object's own name is not checked.
    /// </summary>
    public List<string> ignoredClampsAndBoundsParents = new List<string>();
    /// <summary>
    /// Only objects that were active when DisableClampsAndBounds ran are added, so objects that
    /// were already inactive are not switched on by OnDisable.
    /// </summary>
    private List<GameObject> deactivated = new List<GameObject>();

    public float startingParallax;
    public float endParallax;
    /// <summary>
    /// Duration in seconds of LerpParallax. If it is zero or negative the loop never runs and
    /// progress is set straight to endParallax, so there is no division by zero.
    /// </summary>
    public float time;

    public string  astralObjectName;
    public FX_PlanetaryArcOverTime astralTrajectory;

    /// <summary>
    /// Amount added to the day schedule's current time on each AdvanceTime call. Repeated calls
    /// accumulate.
    /// </summary>
    public float _timeAdvance;
    /// <summary>
    /// Lit time range given to every window light by SetupWindowsForTrailer.
    /// </summary>
    public TimeRange _lightOn;

    public void LerpParallax()
    {
        StartCoroutine(LerpParallaxCoroutine());
    }

    /// <summary>
    /// With time = 2, startingParallax = 0 and endParallax = 1, a frame at currentTime 0.5 sets
    /// progress to 0.25. The last frame inside the loop is still short of time, so the assignment
    /// after the loop snaps progress exactly to endParallax.
    /// </summary>
    private IEnumerator LerpParallaxCoroutine()
    {
        // Needs a BoatMovementManager in the scene. FindObjectOfType returns null when there is
        // none, and the first assignment would then throw.
        BoatMovementManager boatMovementManager = FindObjectOfType<BoatMovementManager>();
        float currentTime = 0;
        while (currentTime < time)
        {
            boatMovementManager.progress = Mathf.Lerp(startingParallax, endParallax, currentTime / time);
            currentTime += Time.deltaTime;
            yield return null;
        }
        boatMovementManager.progress = endParallax;
    }

    public void SetAstralTrajectory()
    {
        // Matches the exact GameObject name among active arcs and takes the first match.
        // astralTrajectory serves only as a template whose eight arc fields are copied across.
        FX_PlanetaryArcOverTime arc = FindObjectsOfType<FX_PlanetaryArcOverTime>().FirstOrDefault(a => a.name == astralObjectName);

        if (arc != null)
        {
            arc._endTime = astralTrajectory._endTime;
            arc._horizonPoint = astralTrajectory._horizonPoint;
            arc._planetRadius = astralTrajectory._planetRadius;
            arc._startTime = astralTrajectory._startTime;
            arc._xOffset = astralTrajectory._xOffset;
            arc._xScale = astralTrajectory._xScale;
            arc._yOffset = astralTrajectory._yOffset;
            arc._yScale = astralTrajectory._yScale;
        }
        else
        {
            Debug.LogError("Cannot find an FX_PlanetaryArcOverTime with name " + astralObjectName);
        }
    }

    public void AdvanceTime()
    {
        GameUtil.DayScheduleManager._currentTime += _timeAdvance;
    }

    public void DisableClampsAndBounds()
    {
        // FindObjectsOfTypeAll also returns inactive objects, so clamps and bounds that are
        // currently switched off are considered too.
        ClampCameraOnEnable[] clampCameras = Resources.FindObjectsOfTypeAll<ClampCameraOnEnable>();
        CameraBounds[] cameraBounds = Resources.FindObjectsOfTypeAll<CameraBounds>();
        MorphPlayerCameraBounds[] morphPlayerCameraBounds = Resources.FindObjectsOfTypeAll<MorphPlayerCameraBounds>();

        List<GameObject> allObjects = new List<GameObject>();
        foreach (var clampCamera in clampCameras)
        {
            allObjects.Add(clampCamera.gameObject);
        }
        foreach (var cameraBound in cameraBounds)
        {
            allObjects.Add(cameraBound.gameObject);
        }
        foreach (var cameraBound in morphPlayerCameraBounds)
        {
            allObjects.Add(cameraBound.gameObject);
        }

        // A GameObject that carries more than one of these components appears more than once. The
        // activeSelf check stops it from being recorded twice, because the first pass has already
        // deactivated it.
        foreach (var cameraClampOrBounds in allObjects)
        {
            Transform parent = cameraClampOrBounds.transform.parent;
            // Walks up the ancestors. A break leaves parent non-null, and that non-null value is
            // what marks the object as protected below.
            while (parent != null)
            {
                if (ignoredClampsAndBoundsParents.Contains(parent.name))
                {
                    break;
                }
                parent = parent.parent;
            }

            if (parent == null && cameraClampOrBounds.activeSelf)
            {
                deactivated.Add(cameraClampOrBounds);
                cameraClampOrBounds.SetActive(false);
            }
        }
    }

    public void ToggleWindows(bool state)
    {
        WindowStateController[] allControllers = FindObjectsOfType<WindowStateController>();
        foreach (var c in allControllers)
        {
            // Only controllers without _syncToOtherController set are toggled directly.
            if (!c._syncToOtherController)
                c.ToggleLight(state, 0);
        }
    }

    public void DisableAllLightSources()
    {
        SpriteRenderer[] allSrs = FindObjectsOfType<SpriteRenderer>();
        foreach (var s in allSrs)
        {
            // Clears the sprite rather than disabling the renderer. Nothing in this class puts the
            // sprite back.
            if (s.gameObject.layer == LayerMask.NameToLayer("Lightsource"))
                s.sprite = null;
        }
    }

    /// <summary>
    /// Rewrites each window's light and occluder settings, then disables the controller component.
    /// ResetWindows only re-enables the controllers and leaves these fields as they were set here.
    /// </summary>
    public void SetupWindowsForTrailer()
    {
        WindowStateController[] allControllers = FindObjectsOfType<WindowStateController>();
        foreach (var c in allControllers)
        {
            c._occluder._useOccluder = false;
            c._light._litWhenOccupied = false;
            c._light._litTimeRange = _lightOn;
            c._light._additionalRandomDelay = 0;
            c.enabled = false;
            c._light._litBasedOnTime = false;
        }
    }

    private void ResetWindows()
    {
        WindowStateController[] allControllers = FindObjectsOfType<WindowStateController>();
        foreach (var c in allControllers)
        {
            c.enabled = true;
        }
    }

    /// <summary>
    /// Walks the ParallaxObjects on this object and its active children. For each one it either
    /// updates the matching module's positionAlongProgress or, if the manager has no module for it,
    /// adds a new module that receives progress for both constructor values.
    /// </summary>
    public void LoadParallaxModule(float progress)
    {
        ParallaxManager manager = FindObjectOfType<ParallaxManager>();
        ParallaxObject[] objs = GetComponentsInChildren<ParallaxObject>();
        for (int i = 0; i < objs.Length; i++)
        {
            ParallaxObject p = objs[i];
            ParallaxManager.ParallaxModule module = manager._parallaxModules.Find(a => a.parallaxObject == p);
            if (module == null)
            {
                manager._parallaxModules.Add(new ParallaxManager.ParallaxModule(p, progress, progress));
            }
            else
            {
                module.positionAlongProgress = progress;
            }
        }
    }

    public void SetParallaxProgress(float progress)
    {
        BoatMovementManager manager = FindObjectOfType<BoatMovementManager>();
        manager.progress = progress;
    }

    public void StartRain()
    {
        // GameObject.Find matches only active objects with this exact name, so the rain object
        // must be active for either rain call to work.
        GameObject.Find("RainEvent-Heavy 01").GetComponent<NavEvent>().StartEvent();
    }

    public void StopRain()
    {
        GameObject.Find("RainEvent-Heavy 01").GetComponent<NavEvent>().EndEvent();
    }

    public void RemoveOutlinables()
    {
        Outlinable[] outlines = FindObjectsOfType<Outlinable>();
        foreach (Outlinable outline in outlines)
        {
            // Destroys only the Outlinable component, not its GameObject. Unity defers the removal
            // to the end of the frame.
            GameObject.Destroy(outline);
        }
    }

    /// <summary>
    /// Reactivates everything DisableClampsAndBounds switched off, then empties the list so a later
    /// call starts fresh.
    /// </summary>
    private void OnDisable()
    {
        foreach (GameObject g in deactivated)
        {
            g.SetActive(true);
        }
        deactivated.Clear();
    }
}
