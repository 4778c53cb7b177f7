/*
 * Completes a quest from status-flag conditions checked across several spirits, asking for
 * re-evaluation whenever a flag named in those conditions changes. Evaluation first narrows the
 * current spirits by exclusion list, passenger status and the optional part-of-count flag, then
 * counts failed condition checks. The comparer turns that count into success: TRUE needs zero
 * failures, FALSE needs at least one.
 */
using System.Collections.Generic;

using UnityEngine;

using XNode;


public class MultiSpiritProgressQuest : BaseQuest, IStatusFlagListener
{
	public enum Comparer
	{
		TRUE = 0,
		FALSE = 1,
	}

	public List<SpiritType> _excludedSpiritType;
	public StatusFlagCondition _partOfCountIf;
	public bool _onlyConsiderPassengers = true;
	public List<StatusFlagCondition> _statusFlagConditions;
	public Comparer _comparer;

	protected override void InitiateInternal()
	{
		SpiritsStateManager.GetInstance().AddFlagListener(this);
	}

	protected override void TerminateInternal()
	{
		base.TerminateInternal();

		SpiritsStateManager.GetInstance().RemoveFlagListener(this);
	}

	public override bool EvaluateQuest()
	{
		List<SpiritType> consideredSpiritTypes = GetConsideredSpiritTypes();

		int invalidSpiritCount = CountInvalidSpirits(consideredSpiritTypes);

		switch (_comparer)
		{
			case Comparer.TRUE:
			{
				return invalidSpiritCount == 0;
			}
			case Comparer.FALSE:
			{
				return invalidSpiritCount != 0;
			}
		}

		Debug.LogError("Comparer is undefined. Defaulting to TRUE");
		return invalidSpiritCount == 0;
	}

	private List<SpiritType> GetConsideredSpiritTypes()
	{
		List<SpiritType> currentSpirits = SpiritsStateManager.GetInstance().GetCurrentSpirits();
		// The predicate reads as excluded OR (passenger-only AND not a passenger); with
		// _onlyConsiderPassengers false, only the exclusion list filters.
		currentSpirits.RemoveAll(p => _excludedSpiritType.Contains(p) || _onlyConsiderPassengers && !SpiritsStateManager.GetInstance().IsPassenger(p) );

		// A NONE flag disables this filter; COMPLETE keeps spirits that have the flag, while any
		// other state keeps spirits that lack it.
		if (_partOfCountIf.flag != StatusFlag.NONE)
		{
			if (_partOfCountIf.state == FlagState.COMPLETE)
			{
				currentSpirits.RemoveAll(p => !SpiritsStateManager.GetInstance().HasFlag(p, _partOfCountIf.flag));
			}
			else
			{
				currentSpirits.RemoveAll(p => SpiritsStateManager.GetInstance().HasFlag(p, _partOfCountIf.flag));
			}
		}

		return currentSpirits;
	}


	private int CountInvalidSpirits(List<SpiritType> spirits)
	{
		int invalidSpiritCount = 0;
		for (int i = 0; i < spirits.Count; i++)
		{
			SpiritType currentSpirit = spirits[i];

			// The count is per failed condition, not per spirit: two spirits each failing two
			// conditions give 4, and only zero versus nonzero matters to EvaluateQuest.
			for (int j = 0; j < _statusFlagConditions.Count; j++)
			{
				if (_statusFlagConditions[j].state == FlagState.COMPLETE && !SpiritsStateManager.GetInstance().HasFlag(currentSpirit, _statusFlagConditions[j].flag))
				{
					invalidSpiritCount++;
				}
				else if (_statusFlagConditions[j].state == FlagState.INCOMPLETE && SpiritsStateManager.GetInstance().HasFlag(currentSpirit, _statusFlagConditions[j].flag))
				{
					invalidSpiritCount++;
				}
			}
		}

		return invalidSpiritCount;
	}

	public void StatusFlagChanged(SpiritType spirit, StatusFlag flag, bool hasFlag)
	{
		// The spirit argument is not checked, and one notification is sent per matching entry.
		for (int j = 0; j < _statusFlagConditions.Count; j++)
		{
			if (_statusFlagConditions[j].flag == flag)
			{
				NotifyQuestProgressChanged();
			}
		}
	}
}
