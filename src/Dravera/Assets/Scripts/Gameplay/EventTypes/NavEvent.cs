/*
 * Runs a navigation event when the boat enters this trigger. It picks one eligible scene by
 * weight, loads it additively, starts the EventModule components found on the scene's root
 * objects, waits until every module is complete, then unloads the scene and resets. The coroutine
 * runs on the NavSystem rather than on this component, so it can finish after this object is
 * destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[System.Serializable]
public class PotentialEvent
{
    public SceneField eventScene;
    public float odd;
    public EventCondition condition;
}

public class NavEvent : BlockableNavEntity, INavBoatTrigger
{
    [HideInInspector]
    [SerializeField]
    private SceneField _eventScene;

    public List<PotentialEvent> _potentialEvents = new List<PotentialEvent>();

    public NavEventType _type;
    public bool _endEventOnTriggerExit = true;

    [SerializeField]
    private List<EventModule> _eventModules = new List<EventModule>();

    /// <summary>
    /// Selected event at the start of the event
    /// </summary>
    SceneField _selectedEvent;

    Coroutine _eventCoroutine;
    private bool _isActive;
    Scene _loadedEventScene;

    #region Editor Lifecycle

    /// <summary>
    /// Moves the single legacy _eventScene into _potentialEvents, with weight 1 and a new
    /// condition, when no entry already has the same scene name.
    /// </summary>
    void OnValidate()
    {
        if (_eventScene.ScenePath != "" && _potentialEvents.Find((PotentialEvent p) => { return p.eventScene.Name == _eventScene.Name; }) == null)
        {
            PotentialEvent newEvent = new PotentialEvent();
            newEvent.eventScene = _eventScene;
            newEvent.odd = 1;
            newEvent.condition = new EventCondition();

            _potentialEvents.Add(newEvent);
        }
    }

    #endregion

    #region BlockableNavEntity Impelmentation

    public override bool isActive => _isActive;

    public override void Terminate()
    {
    }

    #endregion

    #region Navigation Event

    public void StartEvent()
    {
        // Only one event runs at a time, and nothing starts when no candidate passes its
        // condition.
        if (_eventCoroutine == null)
        {
            _selectedEvent = SelectEvent();
            if (_selectedEvent != null)
                _eventCoroutine = GameUtil.NavSystem.StartCoroutine(HandleEvent());
        }
    }

    /// <summary>
    /// Only stops the modules. Scene unloading and the state reset still happen in HandleEvent,
    /// after every module reports complete.
    /// </summary>
    public void EndEvent()
    {
        for (int i = 0; i < _eventModules.Count; i++)
        {
            if (_eventModules[i] != null)
                _eventModules[i].StopModule();
        }
    }

    void SceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // sceneLoaded fires for every scene loaded while subscribed, so the name check limits the
        // handler to the event's own scene.
        if (scene.name == _selectedEvent.Name)
        {
            foreach (GameObject item in scene.GetRootGameObjects())
            {
                // Only components on root objects are collected, not those on their children.
                _eventModules.AddRange(item.GetComponents<EventModule>());
            }

            for (int i = 0; i < _eventModules.Count; i++)
            {
                if (_eventModules[i] != null)
                    _eventModules[i].StartModule(this);
            }

            _loadedEventScene = scene;
        }
    }

    SceneField SelectEvent()
    {
        // Weighted draw. With weights 1 and 3, the sum is 4; a roll of 2.5 fails the first entry,
        // drops to 1.5, and selects the second. The method returns null when no condition passes.
        List<PotentialEvent> availableEvents = _potentialEvents.FindAll((p) => { return p.condition.Evaluate(); });

        float oddsSum = 0.0f;
        for (int i = 0; i < availableEvents.Count; i++)
            oddsSum += availableEvents[i].odd;

        float v = Random.value * oddsSum;

        for (int i = 0; i < availableEvents.Count; i++)
        {
            if (availableEvents[i].odd >= v)
                return availableEvents[i].eventScene;
            else
                v -= availableEvents[i].odd;
        }

        return null;
    }

    IEnumerator HandleEvent()
    {
        _isActive = true;
        _eventModules.Clear();

        SceneField cachedSceneField = new SceneField(_selectedEvent);

        SceneManager.sceneLoaded += SceneLoaded;
        yield return SceneManager.LoadSceneAsync(cachedSceneField, LoadSceneMode.Additive);
        SceneManager.sceneLoaded -= SceneLoaded;

        // The scene handle is captured before the wait, so the unload targets this event's scene.
        Scene cachedLoadedScene = _loadedEventScene;

        // Environmental event scenes are added to the transitioner's keep list while they run and
        // removed after unloading.
        if (_type == NavEventType.ENVIRONMENTAL)
            LevelTransitioner.GetInstance()._levelsToKeep.Add(cachedSceneField);

        Debug.Log("Event " + (string)cachedSceneField + " has started");

        // Find returns the first incomplete module, and the loop continues while one exists. With
        // no modules, the event ends immediately.
        while (_eventModules.Find((p) => { return !p.isComplete; }))
        {
            yield return null;
        }

        if (cachedLoadedScene.isLoaded)
            yield return SceneManager.UnloadSceneAsync(cachedLoadedScene);

        Debug.Log("Event " + (string)cachedSceneField + " has ended");

        if (_type == NavEventType.ENVIRONMENTAL)
            LevelTransitioner.GetInstance()._levelsToKeep.Remove(cachedSceneField);

        // This is needed because the coroutine lives on NavSystem and can outlive this object.
        if (this != null)
        {
            _eventCoroutine = null;
            _isActive = false;
            _selectedEvent = null;
            UpdateStateObjects();
        }
    }

    #endregion

    #region INavBoatTrigger Interface Functions

    public void NavOnTriggerEnter()
    {
        if (!_isActive)
            StartEvent();
    }

    public void NavOnTriggerExit()
    {
        if (_isActive && _endEventOnTriggerExit)
            EndEvent();
    }

    public bool NavBoatTriggerIsActive()
    {
        // The trigger stays active while an event is running, even if the entity is blocked.
        return isActive || !blocked;
    }

    #endregion
}
