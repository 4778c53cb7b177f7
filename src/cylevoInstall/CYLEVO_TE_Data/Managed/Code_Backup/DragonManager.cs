/*
 * Runs a multi-stage dragon encounter built from pattern children. Awake collects each child's
 * DragonPatternDefinition and hides every child. InitializeNewStage picks a pattern near the
 * desired difficulty and listens for coil hits, and InteractCompleted counts hits until the head
 * becomes vulnerable. EndStage then detaches from the pattern and plays either the between-stage
 * or the final sequence. The stage and hit counters and the last chosen pattern link these calls,
 * so they expect that order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DragonManager : MonoBehaviour
{
	[Tooltip("Number of times the player needs to hit the head to trigger the end of the event. Should includes 1 hit for the intro.")]
	public int _numberOfStages = 4;

	public GameObject _patterns;

	[Range(0f, 1f)]
	public float _desiredDifficulty;

	[Range(0f, 1f)]
	public float _toleratedDifficultyVariance;

	public bool _repeatStages;

	public bool _countProgress;

	public EventProgressCounter _progressCounter;

	[Space(10f)]
	[Tooltip("GameObject to activate for tail attacks to periodically happen. Should be a spawner.")]
	public GameObject _tailAttackPrefab;

	[Tooltip("Head anim to call when head becomes vulnerable.")]
	public GameObject _vulnerableSequence;

	[Tooltip("Head anim to call between stage transtions.")]
	public GameObject _endstageSequence;

	[Tooltip("Head anim to call when each interact anim is completed.")]
	public GameObject _hurtSequence;

	[Tooltip("Head anim to call after last stage is complete.")]
	public GameObject _endSequence;

	public GameObject _headPositionHelper;

	private int _numberOfStagesCompleted;

	private int _numberOfInteractsCompleted;

	private int _requiredNumberOfInteracts;

	private List<DragonPatternDefinition> _allEvents = new List<DragonPatternDefinition>();

	private Vector3 _headInitalPosition;

	private DragonPatternDefinition _lastEventDefinition;

	private void Awake()
	{
		if (_patterns != null)
		{
			for (int i = 0; i < _patterns.transform.childCount; i++)
			{
				DragonPatternDefinition component = _patterns.transform.GetChild(i).GetComponent<DragonPatternDefinition>();
				if (component != null)
				{
					component.CalculateNumberOfInteractMinigames();
					_allEvents.Add(component);
				}
				// Every child is hidden, including ones without a pattern definition.
				_patterns.transform.GetChild(i).gameObject.SetActive(value: false);
			}
		}
		else
		{
			Debug.Log("No patterns !");
		}
		if (_allEvents.Count == 0)
		{
			Debug.Log(base.gameObject?.ToString() + " requires at least one child gameObject with a valid DragonPatternDefinition to work.");
			base.enabled = false;
		}
		// Without repetition each stage after the intro uses up one pattern, so 4 stages need at
		// least 3 patterns.
		if (_allEvents.Count < _numberOfStages - 1 && !_repeatStages)
		{
			Debug.Log("Warning : Number of patterns must be >= to the number of stages - 1 if we want to prevent repetition of stages. \n Here : " + _allEvents.Count + " existing patterns and " + _numberOfStages + " stages entered. Set RepeatStages to false or create " + (_numberOfStages - 1) + " patterns in the PatternManager.");
			base.enabled = false;
		}
		if (_endSequence == null || _endstageSequence == null || _vulnerableSequence == null || _hurtSequence == null)
		{
			Debug.Log(base.gameObject?.ToString() + " requires hurt, vulnerable, emerge, hurt & end sequence to be defined to work.");
			base.enabled = false;
		}
		if (_headPositionHelper == null)
		{
			Debug.Log(base.gameObject?.ToString() + " requires a head position helper to work.");
			base.enabled = false;
		}
		_headInitalPosition = _headPositionHelper.transform.position;
	}

	public void InteractCompleted(DragonPatternComponent pdc)
	{
		_numberOfInteractsCompleted++;
		// Example: with 3 required hits, hits 1 and 2 play the hurt sequence and the hit
		// component's reaction, and hit 3 makes the pattern vulnerable.
		if (_numberOfInteractsCompleted == _requiredNumberOfInteracts)
		{
			_lastEventDefinition.MakeVulnerableDragonPatternComponents();
			_vulnerableSequence.SetActive(value: true);
		}
		else
		{
			_hurtSequence.SetActive(value: true);
			pdc.Reaction();
		}
	}

	public void InitializeNewStage()
	{
		DragonPatternDefinition dragonPatternDefinition = SelectNewEvent(_desiredDifficulty, _toleratedDifficultyVariance);
		// Without repetition the chosen pattern leaves the pool for good.
		if (!_repeatStages && _allEvents.Contains(dragonPatternDefinition))
		{
			_allEvents.Remove(dragonPatternDefinition);
		}
		_numberOfInteractsCompleted = 0;
		_requiredNumberOfInteracts = dragonPatternDefinition.nbInteract;
		// The head moves to the pattern's helper, or to the world origin when the pattern has
		// none.
		if (dragonPatternDefinition._headPositionHelper != null)
		{
			_headPositionHelper.transform.position = dragonPatternDefinition._headPositionHelper.position;
		}
		else
		{
			_headPositionHelper.transform.position = Vector3.zero;
		}
		dragonPatternDefinition.gameObject.SetActive(value: true);
		foreach (DragonPatternComponent dragonPatternComponent in dragonPatternDefinition.dragonPatternComponents)
		{
			dragonPatternComponent.CoilHit += InteractCompleted;
		}
		_lastEventDefinition = dragonPatternDefinition;
	}

	public void EndStage()
	{
		_numberOfStagesCompleted++;
		// Progress counting begins only once the first stage is completed.
		if (_numberOfStagesCompleted == 1 && _countProgress && _progressCounter != null)
		{
			_progressCounter.StartCountingProgress();
		}
		if (_lastEventDefinition != null)
		{
			foreach (DragonPatternComponent dragonPatternComponent in _lastEventDefinition.dragonPatternComponents)
			{
				dragonPatternComponent.CoilHit -= InteractCompleted;
			}
		}
		if (_lastEventDefinition != null)
		{
			_lastEventDefinition.DisableDragonPatternComponents();
		}
		if (_numberOfStagesCompleted == _numberOfStages)
		{
			_endSequence.SetActive(value: true);
		}
		else
		{
			_endstageSequence.SetActive(value: true);
		}
	}

	/// <summary>
	/// A single pattern is returned even if it was the last one used. Otherwise it gathers patterns
	/// other than the last whose difficulty lies strictly inside desired ± variance, widens by 0.05
	/// each pass and picks one at random. Example: desired 0.5, variance 0.1, difficulties 0.2 and
	/// 0.72: windows 0.1, 0.15 and 0.2 find none, and 0.25 takes 0.72.
	/// </summary>
	public DragonPatternDefinition SelectNewEvent(float desiredDifficulty, float toleratedDifficultyVariance)
	{
		List<DragonPatternDefinition> candidates = new List<DragonPatternDefinition>();
		float variance = toleratedDifficultyVariance;
		if (_allEvents.Count == 1)
		{
			candidates.Add(_allEvents[0]);
		}
		while (candidates.Count < 1)
		{
			foreach (DragonPatternDefinition allEvent in _allEvents)
			{
				if (allEvent != _lastEventDefinition && allEvent._difficulty < desiredDifficulty + variance && allEvent._difficulty > desiredDifficulty - variance)
				{
					candidates.Add(allEvent);
				}
			}
			variance += 0.05f;
		}
		return candidates[UnityEngine.Random.Range(0, candidates.Count)];
	}

	/// <summary>
	/// Activates the tail attack only when it is not already active in the hierarchy, so repeated
	/// calls during an attack do nothing.
	/// </summary>
	public void TryTailAttack()
	{
		if (_tailAttackPrefab != null && !_tailAttackPrefab.gameObject.activeInHierarchy)
		{
			_tailAttackPrefab.gameObject.SetActive(value: true);
		}
	}
}
