using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Shared by the player and the cat. Holding the start input while grounded begins it. At the first
/// "GrowPlantMusic" region touched, it spawns a music minigame and speeds up the closest plant's
/// growth while right notes are hit. An uncontrolled cat mirrors the player instead.
/// </summary>
public class PlayerMusicBehaviour : BaseBehaviour
{
    [TooltipAttribute("Normal growth scale is 1")]
    public BalanceDataProperty _growFastTimeScale;
    public AudioManager _musicAudioManager;
    public float _timeStayInBehaviour = 120;

    public PlantAnimation _plantProgressSpriteAnimationParams;
    public PlantAnimation _earthPlantAnimationParams;

    public BehaviourAnimation _transitionOutAnimation;

    public ConfigurableInput _startInput;
    public ConfigurableInput _endInput;
    public ConfigurableInput _cancelInput;

    public MusicMinigame _musicMinigame;
    public string _failSound = "Mistake";

    public string _c1Success = "Success_C1";
    public string _e1Success = "Success_E1";
    public string _g1Success = "Success_G1";
    public string _a1Success = "Success_A1";
    public string _b1Success = "Success_B1";
    public string _c2Success = "Success_C2";

    public UnityEngine.Events.UnityEvent PlayIntroSound;
    public UnityEngine.Events.UnityEvent PlayOutroSound;

    /// <summary>
    /// Collision query buffer; at most 20 touching colliders are read.
    /// </summary>
    Collider2D[] _currentlyTouching = new Collider2D[20];
    BehaviourAnimation _baseAnimation;
    tk2dSpriteAnimationClip _outAnimationClip;

    /// <summary>
    /// Seconds the start input must be held, timed from when the character is grounded.
    /// </summary>
    float _timeToHoldButton = 1.5f;

    bool _waitingForEndAnimation = false;
    float _timeBehaviourStarted;
    float _timeButtonPressed;
    int _nbTouching;
    bool _hitFirstNote;
    bool _minigameStopped;
    bool _isCat;
    bool _minigameEnded;
    
    BehaviourManager _mainPlayerbehaviourManager;

    GameObject _spawnedMinigame;
    MusicMinigame _spawnedMusicMinigame;
    Vector2 _minigamePosition;
    List<PlantingMinigameGrower> _touchingPlants = new List<PlantingMinigameGrower>();
    List<PlantingMinigameGrower> _allplants = new List<PlantingMinigameGrower>();
    PlantingMinigameGrower _closestPlant;
    bool _allPlantsFinished = false;
    List<SpriteRenderer> _spriteToAnimateWithMusic = new List<SpriteRenderer>();
    Collider2D _musicSetupCollider;

    bool _endedBehaviour;

    bool _isOrchard = false;
    FruitGrower _orchardFruitGrower;

    AdditionalPlayerController _catPlayerController;

    /// <summary>
    /// The same instance is passed to every Add and Remove call. The HasGrowthModifier checks keep
    /// it from being added twice to a grower. Its multiplier is refreshed every frame in
    /// ExecuteInternal.
    /// </summary>
    PlantingGrowthModifier _growthModifier = new PlantingGrowthModifier(1);

    protected override void Awake()
    {
        base.Awake();
        _isCat = _objectRoot.gameObject == GameUtil.CatObject;
        _mainPlayerbehaviourManager = GameUtil.PlayerObject.GetComponentInChildren<BehaviourManager>();
        _catPlayerController = GameUtil.CatObject.GetComponentInChildren<AdditionalPlayerController>();
        _outAnimationClip = _animator.GetClipById(_transitionOutAnimation.clipId);
        _baseAnimation = _animation;
    }

    public override bool CanExecute()
    {
        bool execute = false;

        if (GameFlagManager.GetInstance().HasFlag(GameFlag.LAST_VOYAGE) ||
            GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_BOAT_CAMERA_SHOW_ALL_CONSTRUCTION) ||
            GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_DISCOVERY_SEQUENCE) ||
            GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_IN_EVENT)
            )
        {
            return false;
        }

        // A zero _timeButtonPressed means no hold is being timed. Example: pressed in the air and
        // landing at 12.0 s starts the timer then, so execution is allowed from 13.5 s if still
        // held. Releasing at any point resets it.
        bool hold = _startInput.GetInputPositive(controller, true);

        if (!hold)
        {
            _timeButtonPressed = 0;
        }

        if (_timeButtonPressed == 0 && hold && _manager.physicsManager.isGrounded)
        {
            _timeButtonPressed = Time.time;
        }

        if(hold && _timeButtonPressed != 0 && Time.time - _timeButtonPressed >= _timeToHoldButton)
        {
            execute = true;
        }

        //if the cat is not controlled but the player is playing music then the cat will also play
        //this is so that if the player commands the cat to play the flute it will also do it

        if(_isCat && !IsCatControlled() && _mainPlayerbehaviourManager._lastBehaviour is PlayerMusicBehaviour)
        {
            execute = true;
        }
        
        // base.CanExecute still gates both the held-input case and the cat-mirroring case.
        return base.CanExecute() && execute;
    }

    /// <summary>
    /// The cat counts as controlled when its controller id is 0 or in coop; otherwise it follows
    /// the player.
    /// </summary>
    bool IsCatControlled()
    {
        return _catPlayerController._playerId == 0 || GameUtil.CoopMode;
    }

    void PlaySoundForNote(Note note)
    {
        // Notes without a mapped field leave this empty, and nothing plays.
        string sound = string.Empty;

        switch (note)
        {
            case Note.C1:
                sound = _c1Success;
                break;
            case Note.E1:
                sound = _e1Success;
                break;
            case Note.G1:
                sound = _g1Success;
                break;
            case Note.A1:
                sound = _a1Success;
                break;
            case Note.B1:
                sound = _b1Success;
                break;
            case Note.C2:
                sound = _c2Success;
                break;
        }

        if(!string.IsNullOrEmpty(sound))
        {
            _musicAudioManager.PlaySound(sound);
        }

    }

    /// <summary>
    /// Runs on every initiate, so the two event subscriptions are added each time. EndBehaviour,
    /// which TerminateInternal forces if needed, removes them. AnimationCompleted is removed in
    /// TerminateInternal.
    /// </summary>
    void ResetValues()
    {
        _endedBehaviour = false;
        _musicSetupCollider = null;
        _allPlantsFinished = false;
        _hitFirstNote = false;
        _animation = _baseAnimation;
        _animator.AnimationCompleted += OnAnimationCompleted;
        GameUtil.EventManager.SubscribeToEvent(GameEventType.MUSIC_MINIGAME_HIT_RIGHT_NOTE, HitRightNote);
        GameUtil.EventManager.SubscribeToEvent(GameEventType.MUSIC_MINIGAME_FAILED, HitWrongNote);
        _waitingForEndAnimation = false;
        // Starts the _timeStayInBehaviour timeout checked in ExecuteInternal.
        _timeBehaviourStarted = Time.time;
        _touchingPlants.Clear();
        _spriteToAnimateWithMusic.Clear();
        _minigameEnded = false;
        _minigameStopped = false;
    }

    protected override void InitiateInternal()
    {
        base.InitiateInternal();

        ResetValues();

        _isOrchard = false;
        _orchardFruitGrower = null;

        // Unblocked again in TerminateInternal.
        PauseScreen.BlockForController(controller, this);

        //don't play the sound when the cat is considered to be not currently controlled
        if(!_isCat || (_isCat && IsCatControlled()))
        {
            PlayIntroSound.Invoke();
        }

        // An uncontrolled cat skips the plant search, so _touchingPlants stays empty, no minigame
        // spawns and the end input ends it directly.
        if((_isCat && IsCatControlled()) || !_isCat)
        {
            _currentlyTouching = new Collider2D[20];

            _nbTouching = _manager.physicsManager.GetCurrentlyTouchingColliders(LayerType.COLLIDE_CHARACTERS_ONLY, true, _currentlyTouching);

            for (int i = 0; i < _nbTouching; i++)
            {
                //check for the interactive region, the region robes the actual gameobject which has the plants, the region is a child of it with colliders
                if (_currentlyTouching[i].CompareTag("GrowPlantMusic"))
                {
                    Scene scene = _currentlyTouching[i].gameObject.scene;

                    // Every path inside this branch breaks out of the loop, so only the first
                    // tagged region is used.
                    if(scene.name.Equals("Station_Orchard") && !_isOrchard)
                    {
                        _isOrchard = true;
                    }

                    _touchingPlants.AddRange(_currentlyTouching[i].transform.root.GetComponentsInChildren<PlantingMinigameGrower>());
                    _touchingPlants.RemoveAll(p => p.IsDisabledByBeehive);     //no plant behaviour while plant is disabled by beehive
                    // Copied before the tradable-item filter. It keeps every non-beehive plant for
                    // toggling responses, for removing the modifier, and as the fallback in
                    // FindNewPlant.
                    _allplants = new List<PlantingMinigameGrower>(_touchingPlants);

                    //dont use the plants that don't have a tradable item setup, this is because when we remove the response from plants that are fully grown, we can't distinguish
                    //the ones that are missing a tradable item and hence the response got removed. So we only use the plants with a tradable item and remove all other plants from the list.
                    _touchingPlants.RemoveAll(p => p.growingSeed.fromItem == null);

                    // No usable plant: no minigame is spawned and _musicSetupCollider stays null.
                    if(_touchingPlants.Count <= 0)
                    {
                        break;
                    }

                    // The minigame is placed at the region's first child, so the region needs at
                    // least one child transform.
                    _minigamePosition = _currentlyTouching[i].transform.GetChild(0).position;

                    _musicSetupCollider = _currentlyTouching[i];

                    //we need to do this before the minigame starts and the plants may not be showing up properly.
                    bool minigameStarted = false;

                    // At most one minigame is started even when several plants are unfinished.
                    foreach (PlantingMinigameGrower plant in _touchingPlants)
                    {
                        if (plant.growingSeed.progress < 1 && !minigameStarted)
                        {
                            minigameStarted = true;
                            StartMinigame();
                        }
                    }

                    // In the orchard, a fully grown plant whose fruits are still growing also
                    // qualifies.
                    if(!minigameStarted && _isOrchard)
                    {
                        foreach (PlantingMinigameGrower plant in _touchingPlants)
                        {
                            //check for fruits
                            if (plant.growingSeed.finishedGrowing && !minigameStarted)
                            {
                                FruitGrower fruitGrower = plant._pullPlantResponse.GetComponentInParent<FruitGrower>();

                                if(fruitGrower != null && !fruitGrower.FruitFinishedGrowing())
                                {
                                    minigameStarted = true;
                                    StartMinigame();
                                }
                            }
                        }
                    }

                    if(!minigameStarted)
                    {
                        // With the list cleared, the end input can end the behaviour, and
                        // EndBehaviour skips restoring responses that were never disabled.
                        _allPlantsFinished = true;
                        //if all the plants found have been completely grown then remove the list
                        _touchingPlants.Clear();
                    }
                    else
                    {
                        //need to do this for the growth to start and look like it does when the player plays the music
                        GameFlagManager.GetInstance().AddFlag(GameFlag.TEMP_DISABLE_INTERACTION_OUTLINES, true);

                        //go through all the plants and disable the other responses when the music behaviour is started
                        foreach (PlantingMinigameGrower allPlant in _allplants)
                        {
                            // Restored in EndBehaviour, which only does so while _touchingPlants
                            // is non-empty.
                            allPlant._pullPlantResponse.gameObject.SetActive(false);
                            allPlant._wateringResponse.gameObject.SetActive(false);
                            allPlant._plantingTradeResponse.gameObject.SetActive(false);
                        }

                        _closestPlant = GetClosestPlant(_touchingPlants, true);

                        if (_closestPlant != null)
                        {
                            //direction points towards the plant
                            _direction = (_closestPlant.transform.position - _objectRoot.transform.position).normalized;

                            break;
                        }
                        else if(_isOrchard)
                        {
                            //if there were no plants then find the fruits
                            _closestPlant = GetClosestPlant(_touchingPlants, false, true);

                            if(_closestPlant != null)
                            {
                                _orchardFruitGrower = _closestPlant._pullPlantResponse.GetComponentInParent<FruitGrower>();
                                _direction = (_closestPlant.transform.position - _objectRoot.transform.position).normalized;
                                
                                break;
                            }
                        }
                    }

                    break;
                }
            }
        }
    }

    /// <summary>
    /// The modifier goes on the orchard fruit grower when one is tracked, otherwise on the seed. It
    /// is applied once until a wrong note clears _hitFirstNote.
    /// </summary>
    void HitRightNote(GameEventType arg1, IGameEventParams arg2)
    {
        MusicNoteEventParams param = arg2 as MusicNoteEventParams;

        if(param != null)
        {
            if(!_isCat || (_isCat && IsCatControlled()))
            {
                //play the sound corresponding to each note
                PlaySoundForNote(param.note);
            }
        }

        //we use _hitFirstNote because we only want to animate and apply modifier when the first note is played(meaning the player wants to music something)
        if (!_hitFirstNote)
        {
            if(!_isCat || (_isCat && IsCatControlled()))
            {
                if (_closestPlant != null)
                {
                    //don't apply the growth modifier if the minigame is the plant's first minigame
                    //because then the plant will already have it applied and it will only be removed at the end of the music behaviour
                    
                    if(_isOrchard && _orchardFruitGrower != null && !_orchardFruitGrower.fruitGrowthData.HasGrowthModifier(_growthModifier))
                    {
                        _orchardFruitGrower.fruitGrowthData.AddGrowthModifier(_growthModifier);
                    }
                    else if (!_closestPlant.growingSeed.HasGrowthModifier(_growthModifier))
                    {
                        _closestPlant.growingSeed.AddGrowthModifier(_growthModifier);
                    }

                    _hitFirstNote = true;

                    AnimateClosestPlant();
                }
            }
        }
    }

    /// <summary>
    /// Clearing _hitFirstNote makes the next right note reapply the modifier and restart the sway.
    /// StopAllCoroutines is needed because AnimatePlants loops forever.
    /// </summary>
    void HitWrongNote(GameEventType arg1, IGameEventParams arg2)
    {
        if (!string.IsNullOrEmpty(_failSound))
        {
            if(!_isCat || (_isCat && IsCatControlled()))
            {
                _musicAudioManager.PlaySound(_failSound);
            }
        }

        if(_closestPlant != null)
        {
            if(!_isCat || (_isCat && IsCatControlled()))
            {
                //only if one of the notes has been hit will we remove the modifier if missed, otherwise the behaviour just restarts without the modifier
                if (_isOrchard && _orchardFruitGrower != null && !_orchardFruitGrower.fruitGrowthData.HasGrowthModifier(_growthModifier))
                {
                    _orchardFruitGrower.fruitGrowthData.RemoveGrowthModifier(_growthModifier);
                }
                else if (_closestPlant.growingSeed.HasGrowthModifier(_growthModifier))
                {
                    _closestPlant.growingSeed.RemoveGrowthModifier(_growthModifier);
                }

                _hitFirstNote = false;

                StopAllCoroutines();
                ResetPlant();
            }
        }
    }

    void StartMinigame()
    {
        // The region collider stays off while the minigame runs and is re-enabled in EndBehaviour.
        _musicSetupCollider.gameObject.SetActive(false);

        // Parented to this behaviour's transform and destroyed in EndBehaviour.
        _spawnedMinigame = GameObject.Instantiate(_musicMinigame.gameObject, _minigamePosition, Quaternion.identity, transform);

        RenderingLayerMaskUpdater.SetupFor(_spawnedMinigame);

        _spawnedMinigame.SetActive(true);

        _spawnedMusicMinigame = _spawnedMinigame.GetComponent<MusicMinigame>();

        if (!_isCat && GameUtil.CatCharacter._behaviourManager._lastBehaviour is PlayerMusicBehaviour)
        {
            _spawnedMusicMinigame.ChangeSortingGroup("MusicMinigame2");
        }
        else if (IsCatControlled() && _mainPlayerbehaviourManager._lastBehaviour is PlayerMusicBehaviour)
        {
            _spawnedMusicMinigame.ChangeSortingGroup("MusicMinigame2");
        }
        else
        {
            _spawnedMusicMinigame.ChangeSortingGroup("MusicMinigame1");
        }

        _spawnedMusicMinigame.CancelInput = _cancelInput;

        // Unsubscribed in EndBehaviour before the minigame object is destroyed.
        _spawnedMusicMinigame.MiniGameStopped += OnMinigameEnded;

        _spawnedMusicMinigame.StartMiniGame();
    }

    /// <summary>
    /// Returns null for a null list, an empty list or no match. The first branch never picks a
    /// plant without a tradable item. With onlyFinishedPlants, only grown plants whose FruitGrower
    /// still has growing fruit are picked.
    /// </summary>
    PlantingMinigameGrower GetClosestPlant(List<PlantingMinigameGrower> plants, bool onlyNotFullyGrownPlants = false, bool onlyFinishedPlants = false)
    {
        if (plants == null)
        {
            return null;
        }

        PlantingMinigameGrower closestPlant = null;

        float closestPlantDistance = float.MaxValue;

        foreach (PlantingMinigameGrower plant in plants)
        {
            float distance = Vector2.Distance(_objectRoot.transform.position, plant.transform.position);

            //don't go for the plant if it has already been fully grown and we don't want to only get fully unfinished plants
            if(distance < closestPlantDistance && plant.growingSeed.fromItem != null)
            {
                if(!onlyNotFullyGrownPlants || plant.growingSeed.progress < 1)
                {
                    if (!onlyFinishedPlants)
                    {
                        closestPlantDistance = distance;
                        closestPlant = plant;

                        // Skips the fruit check for a plant already taken as closest.
                        continue;
                    }
                }
            }

            //check for fruits, only if we don't want to only get fully unfinished plants(i.e this is for the seach of fully grown things)
            if(onlyFinishedPlants && plant.growingSeed.finishedGrowing && distance < closestPlantDistance)
            {
                FruitGrower fruitGrower = plant._pullPlantResponse.GetComponentInParent<FruitGrower>();

                if (fruitGrower != null && !fruitGrower.FruitFinishedGrowing())
                {
                    closestPlantDistance = distance;
                    closestPlant = plant;
                }
            }
        }

        return closestPlant;
    }

    /// <summary>
    /// addGrowthModifier is true only when FindNewPlant switches plants; the first plant gets its
    /// modifier in HitRightNote. An unfinished seed takes priority over the orchard fruit grower.
    /// </summary>
    void AnimateClosestPlant(bool addGrowthModifier = false)
    {
        if (_closestPlant == null)
        {
            return;
        }

        //make sure the plant doesn't already have the growth modifier applied to it, this is replaced when the previous growth modifier is removed
        if (addGrowthModifier)
        {
            if (!_closestPlant.growingSeed.finishedGrowing && !_closestPlant.growingSeed.HasGrowthModifier(_growthModifier))
            {
                _closestPlant.growingSeed.AddGrowthModifier(_growthModifier);
            }
            else if(_isOrchard && _orchardFruitGrower != null && !_orchardFruitGrower.fruitGrowthData.HasGrowthModifier(_growthModifier))
            {
                _orchardFruitGrower.fruitGrowthData.AddGrowthModifier(_growthModifier);
            }
        }

        // Collected so ResetPlant can restore scale and rotation. The list is only cleared in
        // ResetValues, so it also holds renderers of plants switched away from earlier.
        _spriteToAnimateWithMusic.AddRange(_closestPlant._animateWithMusic);

        _spriteToAnimateWithMusic.AddRange(_closestPlant._progressSpriteRenderers);

        List<SpriteRenderer> crucialSpriteRenderers = new List<SpriteRenderer>();
        crucialSpriteRenderers.Add(_closestPlant.backgroundProgressSpriteRenderer);
        crucialSpriteRenderers.Add(_closestPlant.foregroundProgressSpriteRenderer);
        _spriteToAnimateWithMusic.AddRange(crucialSpriteRenderers);

        // Start delays of 0, 0.1 and 0.3 s put the three layers out of phase.
        StartCoroutine(AnimatePlants(_closestPlant._progressSpriteRenderers, _plantProgressSpriteAnimationParams, 0f));
        StartCoroutine(AnimatePlants(crucialSpriteRenderers, _earthPlantAnimationParams, 0.1f));
        StartCoroutine(AnimatePlants(_closestPlant._animateWithMusic, _earthPlantAnimationParams, 0.3f));

    }

    /// <summary>
    /// Never finishes on its own; StopAllCoroutines ends it. Each sprite is turned +angle then
    /// −2×angle, so with an angle of 10 the bounds sit 10 either side of the start. The lerp values
    /// are shared and advanced once per sprite. Example: 3 sprites at speed 1 and 60 fps advance
    /// 0.05 per frame, giving a full 0–1–0 swing in about 40 frames.
    /// </summary>
    public static IEnumerator AnimatePlants(List<SpriteRenderer> sprites, PlantAnimation animationParams, float timeBeforeStart)
    {
        float scaleLerpValue = 0;
        float rotationLerpValue = 0;

        Vector3 maxScale = Vector3.one * animationParams.maxPlantScale;
        Vector3 minScale = Vector3.one * animationParams.minPlantScale;

        Quaternion maxRotation = Quaternion.identity;
        Quaternion minRotation = Quaternion.identity;

        foreach (SpriteRenderer sr in sprites)
        {
            sr.transform.Rotate(Vector3.forward, animationParams.plantRotationAngle);
            maxRotation = sr.transform.rotation;
            sr.transform.Rotate(Vector3.forward, -2 * animationParams.plantRotationAngle);
            minRotation = sr.transform.rotation;
        }

        yield return new WaitForSeconds(timeBeforeStart);

        while (true)
        {
            foreach(SpriteRenderer sr in sprites)
            {
                float scaleLerpProgress = Mathf.PingPong(scaleLerpValue, 1f);
                scaleLerpProgress = Mathf.SmoothStep(0, 1, scaleLerpProgress);
                sr.transform.localScale = Vector3.Lerp(minScale, maxScale, scaleLerpProgress);
                scaleLerpValue += Time.deltaTime * animationParams.plantLerpScaleSpeed;

                float rotationLerpProgress = Mathf.PingPong(rotationLerpValue, 1f);
                rotationLerpProgress = Mathf.SmoothStep(0, 1, rotationLerpProgress);
                sr.transform.localRotation = Quaternion.Slerp(minRotation, maxRotation, rotationLerpProgress);
                rotationLerpValue += Time.deltaTime * animationParams.plantLerpRotationSpeed;
            }

            yield return null;
        }  
    }

    protected override void ExecuteInternal()
    {
        base.ExecuteInternal();

        //the behaviour has ended then don't run any more logic
        if(_waitingForEndAnimation)
        {
            return;
        }

        // Refreshed every frame so changes to the balance value apply while playing.
        _growthModifier.multiplier = _growFastTimeScale;

        // An uncontrolled cat stops once the player is no longer in this behaviour.
        if (_isCat && !IsCatControlled() && !(_mainPlayerbehaviourManager._lastBehaviour is PlayerMusicBehaviour))
        {
            EndBehaviour();
        }

        //the end input only ends the behaviour if there are no valid plants in its vicinity
        if (_touchingPlants.Count <= 0 && _endInput.GetInputPositive(controller, true))
        {
            EndBehaviour();
        }
        else if (_cancelInput.GetInputPositive(controller, true) || (_timeBehaviourStarted != 0 && Time.time - _timeBehaviourStarted >= _timeStayInBehaviour) || _minigameEnded)
        {
            EndBehaviour();
        }

        if(GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_DISCOVERY_SEQUENCE) || 
            GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_BOAT_CAMERA_SHOW_ALL_CONSTRUCTION) || 
            GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_IN_EVENT))
        {
            EndBehaviour();
        }

        //start checking for the next plant after the first note has been played
        if (_hitFirstNote && !_allPlantsFinished)
        {
            // Outside the orchard it switches when the seed reaches progress 1; in the orchard,
            // when the tracked fruit grower finishes.
            if ((!_isOrchard && _closestPlant != null && _closestPlant.growingSeed.progress >= 1) || (_orchardFruitGrower != null && _orchardFruitGrower.FruitFinishedGrowing()))
            {
                FindNewPlant();
            }
        }

        //stop the game if we have run out of plants to modify
        if (_allPlantsFinished && _spawnedMusicMinigame != null && !_minigameStopped)
        {
            _spawnedMusicMinigame.StopMiniGame();
            // Keeps StopMiniGame to a single call; EndBehaviour also checks this flag.
            _minigameStopped = true;
        }
    }

    /// <summary>
    /// Search order: unfinished plants with a tradable item, then any unfinished plant, then in the
    /// orchard a grown plant with growing fruit. If none is found, _allPlantsFinished is set.
    /// </summary>
    void FindNewPlant()
    {
        //try to find a new plant among the ones with tradable items
        PlantingMinigameGrower newPlant = GetClosestPlant(_touchingPlants, true);

        //try to find any plant now
        if (newPlant == null)
        {
            newPlant = GetClosestPlant(_allplants, true);
        }

        //if we find the plant then change it and apply the growth to it
        if (newPlant != null)
        {
            StopAllCoroutines();
            ResetPlant();

            _closestPlant = newPlant;

            AnimateClosestPlant(true);
        }
        //see if we can find any fully grown plants
        else if(_isOrchard)
        {
            newPlant = GetClosestPlant(_touchingPlants, false, true);

            if (newPlant != null)
            {
                _orchardFruitGrower = newPlant._pullPlantResponse.GetComponentInParent<FruitGrower>();
            }

            //if the fruits have finished growing then no other fruits should be modified and also no other plants can be modified here, so the behaviour should end
            if (_orchardFruitGrower.FruitFinishedGrowing())
            {
                _orchardFruitGrower = null;
                _allPlantsFinished = true;
                return;
            }
            
            StopAllCoroutines();
            ResetPlant();
            _closestPlant = newPlant;
            AnimateClosestPlant(true);
        }
        //all plants have finished growing
        else
        {
            _allPlantsFinished = true;
        }
    }

    void OnMinigameEnded()
    {
        _minigameEnded = true;
    }

    /// <summary>
    /// The switch to the out animation defers Terminate until that clip completes in
    /// OnAnimationCompleted.
    /// </summary>
    void EndBehaviour()
    {
        _endedBehaviour = true;

        _animation = _transitionOutAnimation;
        _waitingForEndAnimation = true;
        
        if(!_isCat || (_isCat && IsCatControlled()))
        {
            PlayOutroSound.Invoke();
        }

        GameUtil.EventManager.UnsubscribeToEvent(GameEventType.MUSIC_MINIGAME_HIT_RIGHT_NOTE, HitRightNote);
        GameUtil.EventManager.UnsubscribeToEvent(GameEventType.MUSIC_MINIGAME_FAILED, HitWrongNote);
        StopAllCoroutines();

        //we only enable the responses when the player has actually played and modified some plants
        if (_touchingPlants.Count > 0)
        {
            if (_spawnedMusicMinigame != null)
            {
                if (!_minigameStopped)
                {
                    _spawnedMusicMinigame.StopMiniGame();
                }
                _spawnedMusicMinigame.MiniGameStopped -= OnMinigameEnded;
                GameObject.Destroy(_spawnedMinigame);
            }

            _musicSetupCollider.gameObject.SetActive(true);

            GameFlagManager.GetInstance().RemoveFlag(GameFlag.TEMP_DISABLE_INTERACTION_OUTLINES);

            //go through all the plants and remove the growth modifier and restore the responses that were disabled 
            //because as the plant is finished growing they will be removed
            foreach (PlantingMinigameGrower plant in _allplants)
            {
                plant.growingSeed.RemoveGrowthModifier(_growthModifier);

                if (!_isOrchard)
                {
                    plant._wateringResponse.gameObject.SetActive(true);
                    plant._plantingTradeResponse.gameObject.SetActive(true);
                    plant._pullPlantResponse.gameObject.SetActive(true);
                }
                else
                {
                    // In the orchard, watering returns only for unfinished seeds and trading only
                    // for plots without an item. Pulling returns only once the tracked fruit
                    // grower has finished.
                    if(!plant.growingSeed.finishedGrowing)
                    {
                        plant._wateringResponse.gameObject.SetActive(true);
                    }
 
                    if(plant.growingSeed.fromItem == null)
                    {
                        plant._plantingTradeResponse.gameObject.SetActive(true);
                    }

                    if(_orchardFruitGrower != null && _orchardFruitGrower.FruitFinishedGrowing())
                    {
                        plant._pullPlantResponse.gameObject.SetActive(true);
                    }
                }
            }

            ResetPlant();
        }
    }

    void OnAnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        // Matched by clip name; completions of any other clip are ignored.
        if (clip.name == _outAnimationClip.name)
        {
            Terminate();
        }
    }

    protected override void TerminateInternal()
    {
        base.TerminateInternal();

        PauseScreen.UnblockForController(controller, this);

        // A Terminate from outside still unsubscribes, destroys the minigame and restores the
        // plants.
        if (!_endedBehaviour)
        {
            EndBehaviour();
        }

        _animator.AnimationCompleted -= OnAnimationCompleted;
    }

    /// <summary>
    /// Dereferences _closestPlant, so a closest plant must be set before calling.
    /// </summary>
    void ResetPlant()
    {
        _closestPlant.growingSeed.RemoveGrowthModifier(_growthModifier);

        if(_isOrchard && _orchardFruitGrower != null)
        {
            _orchardFruitGrower.fruitGrowthData.RemoveGrowthModifier(_growthModifier);
        }
        
        foreach (SpriteRenderer sr in _spriteToAnimateWithMusic)
        {
            sr.transform.localScale = Vector3.one;
            sr.transform.localRotation = Quaternion.identity;
        }
    }
}
