/*
 * Puts a cow to sleep after milking and wakes it once enough day-schedule time has passed. It
 * swaps the sleep and normal visuals and adds or removes the milk menu entry. It listens to the
 * AnimalStateManager's flag changes and state loads, and checks the rest timer at Start and every
 * hour. Only the last milking time is saved.
 */
using UnityEngine;

public class CowController : SerializableObject
{
    public AnimalStateManager _cowState;

    public BalanceDataProperty _timeToRestAfterMilked;
    public GameObject _sleep;
    public GameObject _normal;
    public CylevoMenuSelectorPiece _selectorPiece;
    public SelectablePiece _milkSelectablePiece;

    private float _timeLastMilked = 0;
    private Character _cow;


	protected override void Awake()
	{
		base.Awake();

		// Falls back to a parent AnimalStateManager when none is assigned.
		if(_cowState == null)
		{
			_cowState = this.gameObject.GetComponentInParent<AnimalStateManager>();
		}
        _cow = this.gameObject.GetComponentInParent<Character>(); ;
    }

	private void OnStateLoaded()
    {
       if(_cowState._state.HasStatusFlag(StatusFlag.ANIMAL_SLEEP)){
			_sleep.SetActive(true);
            _normal.SetActive(false);
            ChangeMilkMenuVisibility(false);
        }
        else{
            _sleep.SetActive(false);
			_normal.SetActive(true);
        }

        // Moves a loaded cow to the target position of its currently active agenda entry.
        if(_cow._agenda != null)
        {
            _cow._agenda.UpdateEntries();
            _cow._agenda.CalculateActiveEntry();
            if(_cow._agenda.activeEntry != null)
            {
                _cowState.transform.position = _cow._agenda.activeEntry.GetTargetPosition();
            }
        }
        // Deactivating and then reactivating runs OnDisable and OnEnable on the object's
        // components.
        _cowState.gameObject.SetActive(false);
        _cowState.gameObject.SetActive(true);
    }


	protected void Start()
	{
        CheckMilkState();
	}

	void OnEnable()
    {
        GameUtil.DayScheduleManager.OnHourElapsed += OnHourChanged;

        _cowState.OnStatusFlagChanged += FlagChangedCallback;
        _cowState.OnStateLoaded += OnStateLoaded;

    }

    public void OnDisable()
    {
        _cowState.OnStatusFlagChanged -= FlagChangedCallback;
        GameUtil.DayScheduleManager.OnHourElapsed -= OnHourChanged;

        _cowState.OnStateLoaded -= OnStateLoaded;
    }

    public void FlagChangedCallback(StatusFlag flag, bool flagAdded)
    {
        if (flag == StatusFlag.ANIMAL_SLEEP)
        {
            _sleep.SetActive(flagAdded);
            _normal.SetActive(!flagAdded);
            ChangeMilkMenuVisibility(!flagAdded);

            // Waking sets the WAKE_UP behaviour flag until the Wake_Up clip finishes;
            // OnAnimationComplete then clears the flag and unsubscribes.
            if (!flagAdded)
            {
                _cow._behaviourManager.AddBehaviourFlag(BehaviourFlag.WAKE_UP);
                _cow._animator.AnimationCompleted += OnAnimationComplete;
            }
        }
    }



    private void OnAnimationComplete(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
	{
		if (clip.name == "Wake_Up")
		{
			_cow._behaviourManager.RemoveBehaviourFlag(BehaviourFlag.WAKE_UP);
			_cow._animator.AnimationCompleted -= OnAnimationComplete;
		}
	}


    private void ChangeMilkMenuVisibility(bool show)
    {
        if (show)
        {
            _selectorPiece.AddSelectablePiece(_milkSelectablePiece);
        }
        else
        {
            _selectorPiece.RemoveSelectablePiece(_milkSelectablePiece);
        }
        _milkSelectablePiece.gameObject.SetActive(show);
    }

    public void OnCowMilked()
    {
        _timeLastMilked = GameUtil.DayScheduleManager._currentTime;
        _cowState.AddFlag(StatusFlag.ANIMAL_SLEEP);
    }

    protected virtual void OnHourChanged(int hour)
    {
        CheckMilkState();
    }

    private void CheckMilkState()
	{
        // While the cow is starving, the milking time keeps moving to now, so the rest period
        // restarts and a sleeping cow stays asleep.
        if (_cowState._state.hunger >= _cowState._data._starvingThreshold)
        {
            _timeLastMilked = GameUtil.DayScheduleManager._currentTime;
        }

        // For example, with a rest time of 6 and milking at 10, a sleeping, non-starving cow wakes
        // from 16 on.
        if (GameUtil.DayScheduleManager._currentTime - _timeLastMilked >= _timeToRestAfterMilked.GetValue() && _cowState._state.HasStatusFlag(StatusFlag.ANIMAL_SLEEP))
        {
            _cowState.RemoveFlag(StatusFlag.ANIMAL_SLEEP);
        }
    }

    public override byte[] Serialize()
    {
        return DataSerializer.Serialize(_timeLastMilked);
    }

    public override void Deserialize(byte[] data)
    {
        _timeLastMilked = DataSerializer.Deserialize<float>(data);
    }

    public override void NewSerializable()
    {
    }
}
