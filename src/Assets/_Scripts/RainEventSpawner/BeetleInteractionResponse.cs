/*
 * Turns an accepted choice into a follower beetle. The original beetle is hidden and a copy is
 * spawned that trails the interacting character. When the _eventEnded game event arrives, the copy
 * flies back to the original's spot and is destroyed. OnAnswerAccept subscribes to _eventEnded and
 * fires _startEvent. OnEventEnded and OnDestroy both unsubscribe, and _isSubscribed keeps
 * OnDestroy from unsubscribing a second time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BeetleInteractionResponse : ChoiceInteractionResponse
{
	public GameObject _beetlePrefab;
	public GameObject _trigger;
	public Transform _originalBeetle;
	public GameEventType _startEvent;
	public GameEventType _eventEnded;
	public string _flyAnimation;
	public string _turnAnimation;
	public float _lerpBackSpeed = 3;
	public float _beetleFollowSpeed;
	public Vector3 _beetleFollowOffset;

	private GameObject _followBeetle;
	private tk2dSpriteAnimator _followBeetleAnimator;
	private tk2dSprite _followBeetleSprite;
	private Character _character;
	private Vector3 _beetleLastPos;
	private Vector3 _beetleGoalPos;
	private bool _eventFinished;
	private Vector3 _beetleCurrentVel;
	private bool _isSubscribed;

	public override void OnAnswerAccept()
	{
		GameUtil.EventManager.SubscribeToEvent(_eventEnded, OnEventEnded);
		_isSubscribed = true;
		// The position passes through convertPositionIfInside, so the copy starts at the adjusted
		// spot rather than the raw one.
		_followBeetle = Instantiate(_beetlePrefab, convertPositionIfInside(_originalBeetle.position), Quaternion.identity);
		_followBeetle.SetActive(true);
		_originalBeetle.gameObject.SetActive(false);
		_followBeetleAnimator = _followBeetle.GetComponentInChildren<tk2dSpriteAnimator>();
		_followBeetleSprite = _followBeetleAnimator.GetComponent<tk2dSprite>();
		_followBeetleAnimator.Play(_flyAnimation);
		_character = interactingCharacter;
		_eventFinished = false;
		GameUtil.EventManager.FireEvent(_startEvent, null);
		_trigger.SetActive(false);
		InteractEnd();
	}

	private void OnDestroy()
	{
		if (_isSubscribed)
        {
			GameUtil.EventManager.UnsubscribeToEvent(_eventEnded, OnEventEnded);
			_isSubscribed = false;
		}
		if (_followBeetle != null)
        {
			Destroy(_followBeetle);
        }
	}

	void OnEventEnded(GameEventType arg1, IGameEventParams arg2)
	{
		_character = null;
		_eventFinished = true;
		// Unity's overloaded equality makes this false once the component is destroyed. A
		// coroutine cannot start then, so the follower is destroyed directly.
		if(this != null)
        {
			StartCoroutine(LerpBeetleBack());
        }
		else if(_followBeetle != null)
        {
			_followBeetle.SetActive(false);
			GameObject.Destroy(_followBeetle);
        }
		GameUtil.EventManager.UnsubscribeToEvent(_eventEnded, OnEventEnded);
		_isSubscribed = false;
	}

	IEnumerator LerpBeetleBack()
	{
		_beetleGoalPos = convertPositionIfInside(_originalBeetle.position);
		if (_followBeetle != null)
        {
			while (Vector2.Distance(_followBeetle.transform.position, _beetleGoalPos) > .02f)
			{
				// The beetle moves at _lerpBackSpeed units per second until it is within 0.02 of
				// the goal.
				_followBeetle.transform.position = Vector2.MoveTowards(_followBeetle.transform.position, _beetleGoalPos, Time.deltaTime * _lerpBackSpeed);
				yield return null;
			}
			_followBeetle.SetActive(false);
			Destroy(_followBeetle);
		}
		yield return null;
	}

	void Update()
	{
		if (_followBeetle != null)
		{
			_beetleLastPos = _followBeetle.transform.position;
			if (!_eventFinished)
			{
				_beetleGoalPos = _character.transform.position + _beetleFollowOffset;
				_beetleGoalPos = convertPositionIfInside(_beetleGoalPos);
				// The beetle keeps its own z, so only x and y follow the character.
				_beetleGoalPos.z = _followBeetle.transform.position.z;
				// The smooth time is _beetleFollowSpeed scaled by frame time, so a larger value
				// makes the beetle trail further behind.
				_followBeetle.transform.position = Vector3.SmoothDamp(_followBeetle.transform.position, _beetleGoalPos, ref _beetleCurrentVel, _beetleFollowSpeed * Time.deltaTime);
			}
			// The beetle faces right only when it moved right by more than 0.01 this frame.
			// Standing still or moving left flips it.
			if (_followBeetle.transform.position.x - _beetleLastPos.x > 0.01f)
			{
				_followBeetleSprite.FlipX = false;
			}
			else
			{
				_followBeetleSprite.FlipX = true;
			}
		}
	}

	private Vector3 convertPositionIfInside(Vector3 pos)
    {
		// Any y of 800 or more is shifted down by 1000, so 850 becomes -150, while 799 is returned
		// unchanged.
		if (pos.y >= 800)
        {
			pos.y -= 1000;
        }
		return pos;
    }
}
