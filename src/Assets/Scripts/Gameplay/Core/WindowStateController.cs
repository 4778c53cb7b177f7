/*
 * Drives a window's light and occluder from the time of day, from occupancy triggers and from
 * global light flags. A controller either acts on its own or, with _syncToOtherController set,
 * registers as a slave of _master. The master forwards its light and occluder toggles to every
 * registered slave, and slaves skip their own update checks, flag listening and occupancy
 * triggers. On enable the state is applied instantly after a short Invoke delay. After that,
 * ManagedUpdate, the trigger callbacks and flag changes call ToggleLight and ToggleOccluder. Light
 * changes fade sprite alpha in coroutines that stop once the state flips again, while occluder
 * changes swap which object sets are active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WindowStateController : MonoBehaviour, IFlagListener
{
    public LightController _light;
    public OccluderController _occluder;

    public bool _syncToOtherController;
    public WindowStateController _master;
    public EventOnTrigger[] _occupancyTriggers;

    public bool _ignoreGlobalOverride;

    /// <summary>
    /// Holds the controllers registered with this one. It fills only on a controller that is not
    /// synced, because Register passes the call up to the master otherwise.
    /// </summary>
    private List<WindowStateController> _slaves = new List<WindowStateController>();

    /// <summary>
    /// Set by the occupancy trigger callbacks. _isLightOn and _isOccluderOn hold the last requested
    /// state, which the coroutines compare against.
    /// </summary>
    private bool _isOccupied;
    private bool _isLightOn;
    private bool _isOccluderOn;

    /// <summary>
    /// Occluder settings: the time range in which the window counts as closed, the object sets to
    /// show for each state, and a random delay before a non-instant change.
    /// </summary>
    [System.Serializable]
    public class OccluderController
    {
        public bool _useOccluder;
        /// <summary>
        /// When set, ManagedUpdate and OnTriggerEnter change the occluder only while the window is
        /// occupied.
        /// </summary>
        public bool _occupancyRequiredForStateChange;

        public TimeRange _closedTime;
        public OccluderReferences _references;

        /// <summary>
        /// Upper bound, in seconds, of the random wait OccluderCoroutine adds before a non-instant
        /// change. Zero or less means no wait.
        /// </summary>
        public float _additionalRandomDelay;

        [HideInInspector]
        public WindowStateController _windowController;

        /// <summary>
        /// The plain sets are used for delayed changes and the Instant sets for instant ones. Each
        /// change switches the other pair off, so only one pair shows at a time.
        /// </summary>
        [System.Serializable]
        public class OccluderReferences
        {
            public GameObject[] _enabledWhenOpen;
            public GameObject[] _enabledWhenClosed;

            public GameObject[] _enabledWhenOpenInstant;
            public GameObject[] _enabledWhenClosedInstant;
        }

        private bool ShowBasicOccluderOptions()
        {
            return _useOccluder;
        }

        private bool ShowAdvancedOccluderOptions()
        {
            // True only when the occluder is used and this controller is not synced to another.
            return ShowBasicOccluderOptions() && !_windowController._syncToOtherController;
        }
    }

    /// <summary>
    /// Light settings: whether the light needs occupancy, time or both, the colours and sprites to
    /// fade, the fade length, the lit time range, and conditions that force the light on.
    /// </summary>
    [System.Serializable]
    public class LightController
    {
        public bool _litWhenOccupied;
        public bool _litBasedOnTime;

        public ColorData _lightColor;
        public ColorData _lightSourceColor;

        public SpriteRenderer[] _windowSprites;
        public GameObject[] _lightSources;

        /// <summary>
        /// Fade length in seconds. Zero or less makes every change instant.
        /// </summary>
        public float _transitionTime;

        public TimeRange _litTimeRange;

        /// <summary>
        /// Upper bound, in seconds, of a random delay that ToggleLight adds, but only on
        /// controllers that are not synced.
        /// </summary>
        public float _additionalRandomDelay;

        [Tooltip("If any of these flags is complete, bypass time check")]
        public List<EventCondition> _timeRangeOverrides;

        [HideInInspector]
        public WindowStateController _windowController;

        private bool ShowBasicLightOptions()
        {
            // Also true for a synced controller, even when neither lit option is set.
            return _litWhenOccupied || _litBasedOnTime || HideBasicLightOptions();
        }

        private bool ShowAdvancedLightOptions()
        {
            return ShowBasicLightOptions() && !_windowController._syncToOtherController;
        }

        private bool HideBasicLightOptions()
        {
            return _windowController._syncToOtherController;
        }

        /// <summary>
        /// Order matters: the turn-on-all flag wins over turn-off-all, which wins over the override
        /// conditions, which win over the time range. The global flags are skipped only when a
        /// controller is set and opts out; with no controller they always apply. Occupancy plays no
        /// part here.
        /// </summary>
        public bool IsLit()
        {
            bool useGlobalOverride = _windowController == null || _windowController._ignoreGlobalOverride == false;

            if (useGlobalOverride && GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_TURN_ON_ALL_LIGHTS))
            {
                return true;
            }

            if (useGlobalOverride && GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_TURN_OFF_ALL_LIGHTS))
            {
                return false;
            }

            // See if any overriding events are triggered
            foreach (EventCondition condition in _timeRangeOverrides)
            {
                if (condition.Evaluate())
                {
                    return true;
                }
            }

            // Decide what state the lights should be in
            return GameUtil.DayScheduleManager.IsTimeWithinRange(_litTimeRange);
        }
    }

    /// <summary>
    /// Walks the _master chain from this controller. It returns false if it meets any controller
    /// twice, and true once it reaches a controller with no master. Example: with A→B→A it adds A,
    /// then B, then finds A again and returns false. With no master at all it returns true at once.
    /// </summary>
    private bool CheckForCircularity(WindowStateController master)
    {
        if(_master == null)
        {
            return true;
        }

        List<WindowStateController> slaves = new List<WindowStateController>();

        for (WindowStateController checkController = this; checkController != null; checkController = checkController._master)
        {
            if (slaves.Contains(checkController))
            {
                return false;
            }
            if (checkController._master == null)
            {
                return true;
            }
            slaves.Add(checkController);
        }

        return true;
    }

    /// <summary>
    /// Links both settings objects back to this controller. The option helpers read
    /// _windowController, and IsLit checks it for null.
    /// </summary>
    private void EditorSetup()
    {
        _occluder._windowController = this;
        _light._windowController = this;
    }

    /// <summary>
    /// A synced controller passes the slave to its own master, so slaves end up on the top
    /// controller of the chain. Adding the same slave twice lists it twice, and each Unregister
    /// call removes one entry.
    /// </summary>
    public void Register(WindowStateController slave)
    {
        // Redirect to the master
        if (_syncToOtherController)
        {
            _master.Register(slave);
            return;
        }

        _slaves.Add(slave);
    }

    public void Unregister(WindowStateController slave)
    {
        // Redirect to the master
        if (_syncToOtherController)
        {
            _master.Unregister(slave);
            return;
        }

        _slaves.Remove(slave);
    }

    /// <summary>
    /// Rebuilds the light state from scratch. Occupied is true unless occupancy is required; if it
    /// is, any trigger holding at least one rigidbody counts. Time is true unless time is used; if
    /// it is, IsLit decides. Example: _litWhenOccupied is set and no bodies are in any trigger, so
    /// occupied is false and the light goes off whatever the time.
    /// </summary>
    private void ToggleLightInstant()
    {
        bool occupied = false;
        bool litTime = false;

        if (_light._litWhenOccupied)
        {
            foreach (EventOnTrigger trigger in _occupancyTriggers)
            {
                if (trigger._affectedRigidbodies.Count > 0)
                {
                    occupied = true;
                    break;
                }
            }
        }
        else
        {
            occupied = true;
        }

        if (_light._litBasedOnTime)
        {
            if (_light.IsLit())
            {
                litTime = true;
            }
        }
        else
        {
            litTime = true;
        }

        ToggleLight(occupied && litTime, 0f, true);

        // Slaves are also set directly here. This still reaches them when this object is inactive
        // and ToggleLight returns before its own forwarding.
        foreach (WindowStateController c in _slaves)
        {
            c.ToggleLight(occupied && litTime, 0f, true);
        }
    }

    /// <summary>
    /// The final state is worked out in this order: an inactive object does nothing; with neither
    /// lit option set the light is forced off; the global flags then override that, so turn-on-all
    /// also lights such a window. The random delay is added only on the controller that starts the
    /// chain.
    /// </summary>
    public void ToggleLight(bool state, float additionalDelay = 0f, bool instant = false) 
    {
        if(gameObject.activeInHierarchy == false)
        {
            // Exit if not active
            return;
        }

        if(_light._litBasedOnTime == false && _light._litWhenOccupied == false)
        {
            // Don't fire if neither of these options are active
            state = false;
        }

        // If not a slave, add in a delay if specified
        if (_syncToOtherController == false)
        {
            // Add in a random delay if any
            additionalDelay += (Random.value * _light._additionalRandomDelay);
        }

        // Evaulate Global Flags
        if (_ignoreGlobalOverride == false && GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_TURN_ON_ALL_LIGHTS))
        {
            state = true;
        }
        else if (_ignoreGlobalOverride == false && GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_TURN_OFF_ALL_LIGHTS))
        {
            state = false;
        }

        // A repeated state is skipped unless the change is instant, in which case it is applied
        // again.
        if (_isLightOn == state && instant == false)
        {
            // If we're already in this state and this isn't an instant change, exit
            return;
        }

        // Both coroutines read _isLightOn when they start, so it must be set first. Coroutines
        // still running from earlier calls see the change and stop.
        _isLightOn = state;

        StartCoroutine(LightSpriteCoroutine(additionalDelay, instant));
        StartCoroutine(LightSourceCoroutine(additionalDelay, instant));

        foreach (WindowStateController c in _slaves)
        {
            // Slaves get the same total delay, including this controller's random part, so synced
            // windows fade together.
            c.ToggleLight(state, additionalDelay, instant);
        }
    }

    /// <summary>
    /// Fades window sprites by alpha only: turning on goes from the light colour at alpha 0 to full
    /// alpha, and turning off does the reverse. Each frame adds Time.deltaTime and lerps by elapsed
    /// over transitionTime; Color.Lerp clamps, so the last frame lands on the target. Example: a
    /// 0.5 s transition at 60 fps reaches full colour after about 30 frames. If the state flips
    /// during the delay, the loop never runs and nothing changes.
    /// </summary>
    IEnumerator LightSpriteCoroutine(float additionalDelay, bool instant)
    {
        // Cache needed data
        bool targetState = _isLightOn;
        float elapsedTime = 0f;

        // Decide the start and end colors
        Color baseColor = (targetState == true ? new Color(_light._lightColor.color.r, _light._lightColor.color.g, _light._lightColor.color.b, 0f) : _light._lightColor.color);
        Color targetColor = (targetState == false ? new Color(_light._lightColor.color.r, _light._lightColor.color.g, _light._lightColor.color.b, 0f) : _light._lightColor.color);

        if (instant || _light._transitionTime <= 0)
        {
            // If this is an instant transition, set colors and exit
            foreach (SpriteRenderer sr in _light._windowSprites)
            {
                sr.color = targetColor;
            }
        }
        else
        {
            // Wait for any delay
            if (additionalDelay > 0)
            {
                yield return new WaitForSeconds(additionalDelay);
            }

            // Begin lerp, stops if the state changes meanwhile
            while (_isLightOn == targetState)
            {
                // Wait a tick
                yield return null;

                // Increase time lerped
                elapsedTime += Time.deltaTime;

                // Update colors
                Color c = Color.Lerp(baseColor, targetColor, elapsedTime / _light._transitionTime);

                // Set sprite colors
                foreach (SpriteRenderer sr in _light._windowSprites)
                {
                    sr.color = c;
                }

                // If the transition is over, exit
                if(elapsedTime >= _light._transitionTime)
                {
                    yield break;
                }
            }
        }
    }

    /// <summary>
    /// Applies the same fade as LightSpriteCoroutine to every SpriteRenderer under the light-source
    /// objects. It skips missing objects and any renderer destroyed meanwhile.
    /// </summary>
    IEnumerator LightSourceCoroutine(float additionalDelay, bool instant)
    {
        // Cache needed data
        bool targetState = _isLightOn;
        float elapsedTime = 0f;
        Color baseColor = (targetState == true ? new Color(_light._lightSourceColor.color.r, _light._lightSourceColor.color.g, _light._lightSourceColor.color.b, 0f) : _light._lightSourceColor.color);
        Color targetColor = (targetState == false ? new Color(_light._lightSourceColor.color.r, _light._lightSourceColor.color.g, _light._lightSourceColor.color.b, 0f) : _light._lightSourceColor.color);

        // Get all sprites
        List<SpriteRenderer> sources = new List<SpriteRenderer>();
        foreach (GameObject go in _light._lightSources)
        {
            // See if this source exists
            if (go == null)
            {
                continue;
            }

            // Includes inactive children, since OccluderCoroutine may have deactivated the light
            // sources, and their colour should still follow.
            sources.AddRange(go.GetComponentsInChildren<SpriteRenderer>(true));
        }

        if (instant || _light._transitionTime <= 0)
        {
            // If this is an instant transition, set colors and exit
            foreach (SpriteRenderer sr in sources)
            {
                if (sr == null)
                {
                    continue;
                }

                sr.color = targetColor;
            }
        }
        else
        {
            // Wait for any delay
            if (additionalDelay > 0)
            {
                yield return new WaitForSeconds(additionalDelay);
            }

            // Begin lerp, stops if the state changes meanwhile
            while (_isLightOn == targetState)
            {
                // Wait a tick
                yield return null;

                // Increase time lerped
                elapsedTime += Time.deltaTime;

                // Update colors
                Color c = Color.Lerp(baseColor, targetColor, elapsedTime / _light._transitionTime);

                // Set sprite colors
                foreach (SpriteRenderer sr in sources)
                {
                    if (sr == null)
                    {
                        continue;
                    }

                    sr.color = c;
                }

                // If the transition is over, exit
                if (elapsedTime >= _light._transitionTime)
                {
                    yield break;
                }
            }
        }
    }

    private void ToggleOccluderInstant()
    {
        if (_occluder._useOccluder == false)
        {
            return;
        }

        // The window counts as closed while the current time falls in _closedTime. The state is
        // applied instantly and without regard to occupancy.
        bool state = GameUtil.DayScheduleManager.IsTimeWithinRange(_occluder._closedTime);

        // Exit if not active
        if (gameObject.activeInHierarchy == false)
        {
            return;
        }

        ToggleOccluder(state, true);
    }

    /// <summary>
    /// There is no same-state check, so each call restarts the object swap. The state is stored
    /// even when this object is inactive, and slaves are set either way.
    /// </summary>
    public void ToggleOccluder(bool state, bool instant = false) 
    {
        // Cache new data
        _isOccluderOn = state;

        // Only animate if active
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(OccluderCoroutine(instant));
        }

        // Set slave instantly
        foreach (WindowStateController c in _slaves)
        {
            c.ToggleOccluder(state, instant);
        }
    }

    /// <summary>
    /// Reads _isOccluderOn at the moment it applies, after any delay, so overlapping calls end on
    /// the latest state.
    /// </summary>
    IEnumerator OccluderCoroutine(bool instant)
    {
        if(instant == false)
        {
            // Wait for any delay
            if (_occluder._additionalRandomDelay > 0)
            {
                yield return new WaitForSeconds(Random.value * _occluder._additionalRandomDelay);
            }

            // Enable Objects
            foreach (GameObject go in _occluder._references._enabledWhenClosed)
            {
                go.SetActive(_isOccluderOn);
            }
            foreach (GameObject go in _occluder._references._enabledWhenOpen)
            {
                go.SetActive(_isOccluderOn == false);
            }
            foreach (GameObject go in _occluder._references._enabledWhenClosedInstant)
            {
                go.SetActive(false);
            }
            foreach (GameObject go in _occluder._references._enabledWhenOpenInstant)
            {
                go.SetActive(false);
            }
        }
        else
        {
            // Enable Objects
            foreach (GameObject go in _occluder._references._enabledWhenClosed)
            {
                go.SetActive(false);
            }
            foreach (GameObject go in _occluder._references._enabledWhenOpen)
            {
                go.SetActive(false);
            }
            foreach (GameObject go in _occluder._references._enabledWhenClosedInstant)
            {
                go.SetActive(_isOccluderOn == true);
            }
            foreach (GameObject go in _occluder._references._enabledWhenOpenInstant)
            {
                go.SetActive(_isOccluderOn == false);
            }
        }

        // Disable light when raining (so we don't keep it on and possible leak rain inside)
        if (_occluder._useOccluder)
        {
            // Switches whole light-source objects on or off, separately from the colour fade.
            foreach (GameObject go in _light._lightSources)
            {
                go.SetActive(_isOccluderOn == false);
            }
        }
    }

    private void OnEnable()
    {
        // Registers with GameUtil.UpdateManager. OnDisable undoes each step taken here.
        GameUtil.UpdateManager.RegisterWindowStateController(this);

        // Don't listen to the same events as the master
        if (_syncToOtherController == false)
        {
            GameFlagManager.GetInstance().AddFlagListener(this);
        }

        // Set the state right away
        Invoke("ToggleLightInstant", 0.05f);
        Invoke("ToggleOccluderInstant", 0.05f);

        // If this controller is synced to another, setup details again and don't listen to the occupancy triggers
        if (_syncToOtherController)
        {
            _master.Register(this);

            foreach (EventOnTrigger occupancyTrigger in _occupancyTriggers)
            {
                // The value is always false here, so a slave's trigger objects are switched off.
                occupancyTrigger.gameObject.SetActive(_syncToOtherController == false);
            }
        }
        else
        {
            // Setup occupancy triggers
            foreach (EventOnTrigger occupancyTrigger in _occupancyTriggers)
            {
                // The listeners are added as method groups, which RemoveListener in OnDisable
                // matches, so each enable adds the pair once.
                occupancyTrigger._onTriggerEnter.AddListener(OnTriggerEnter);
                occupancyTrigger._onTriggerExit.AddListener(OnTriggerExit);
            }
        }
    }

    private void OnDisable()
    {
        GameUtil.UpdateManager.UnregisterWindowStateController(this);

        // Don't listen to the same events as the master
        if (_syncToOtherController == false)
        {
            GameFlagManager.GetInstance().RemoveFlagListener(this);
        }

        // If slave, unregister from the master
        if (_syncToOtherController)
        {
            _master.Unregister(this);
        }
        else
        {
            // Remove occupancy triggers
            foreach (EventOnTrigger occupancyTrigger in _occupancyTriggers)
            {
                occupancyTrigger._onTriggerEnter.RemoveListener(OnTriggerEnter);
                occupancyTrigger._onTriggerExit.RemoveListener(OnTriggerExit);
            }
        }
    }

    /// <summary>
    /// On each call, a time-based light follows IsLit, but only while the window is occupied or
    /// when occupancy is not required. Occupancy-only lights are left to the trigger callbacks. The
    /// occluder follows the time range, and only while occupied if _occupancyRequiredForStateChange
    /// is set.
    /// </summary>
    public void ManagedUpdate()
    {
        // Don't execute on slave controllers (managed through global controller)
        if (_syncToOtherController == true)
        {
            return;
        }

        // Check time to see if this should be lit
        if(_light._litBasedOnTime)
        {
            if ((_light._litWhenOccupied == true && _isOccupied == true) || _light._litWhenOccupied == false)
            {
                bool state = _light.IsLit();

                if (_isLightOn != state)
                {
                    ToggleLight(state);
                }     
            }
        }

        // Check occluder state
        if (_occluder._useOccluder)
        {
            bool state = GameUtil.DayScheduleManager.IsTimeWithinRange(_occluder._closedTime);

            if (_isOccluderOn != state)
            {
                if ((_occluder._occupancyRequiredForStateChange == true && _isOccupied == true) || _occluder._occupancyRequiredForStateChange == false)
                {
                    ToggleOccluder(state);
                }
            }
        }
    }

    /// <summary>
    /// Any enter marks the window occupied. This path only turns the light on, never off, and with
    /// time-based lighting only within the lit time.
    /// </summary>
    private void OnTriggerEnter()
    {
        _isOccupied = true;

        if (_syncToOtherController == false)
        {
            if (_light._litWhenOccupied && _isLightOn == false)
            {
                if (_light._litBasedOnTime)
                {
                    if (_light.IsLit())
                    {
                        ToggleLight(true);
                    }
                }
                else
                {
                    ToggleLight(true);
                }
            }

            // Update occluder
            if (_occluder._useOccluder)
            {
                bool state = GameUtil.DayScheduleManager.IsTimeWithinRange(_occluder._closedTime);

                if (_isOccluderOn != state)
                {
                    if ((_occluder._occupancyRequiredForStateChange == true && _isOccupied == true) || _occluder._occupancyRequiredForStateChange == false)
                    {
                        ToggleOccluder(state);
                    }
                }
            }
        }
    }

    private void OnTriggerExit()
    {
        // Rebuilt from every trigger rather than cleared, so a body leaving one trigger while
        // another body stays in a second trigger keeps the window occupied and the light on.
        _isOccupied = System.Array.Exists(_occupancyTriggers, trigger => trigger._affectedRigidbodies.Count > 0);

        if (_syncToOtherController == false)
        {
            if (_light._litWhenOccupied && _isLightOn == true && _isOccupied == false)
            {
                ToggleLight(false);
            }
        }
    }

    /// <summary>
    /// Reacts only to the two global light flags. It rebuilds the state from occupancy and IsLit,
    /// then fades normally, and ToggleLight applies the flag itself.
    /// </summary>
    public void FlagChanged(GameFlag flag, bool result)
    {
        // If a global override is toggled, re-evaluate state
        if (flag == GameFlag.TEMP_TURN_ON_ALL_LIGHTS || flag == GameFlag.TEMP_TURN_OFF_ALL_LIGHTS)
        {
            bool occupied = _light._litWhenOccupied == false || _isOccupied;
            ToggleLight(occupied && (_light._litBasedOnTime == false || _light.IsLit()));
        }
    }

    public bool IsTemporary()
    {
        return true;
    }
}
