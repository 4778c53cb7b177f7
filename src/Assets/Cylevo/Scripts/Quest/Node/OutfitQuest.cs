/*
 * Completes when every outfit condition holds, or with checkReverse when none holds, and is
 * re-checked whenever the outfit color changes.
 */
using UnityEngine;

using XNode;


public class OutfitQuest : BaseQuest 
{
	[System.Serializable]
	public class OutfitQuestSetup
	{
		public OutfitCondition[] conditions;
		public bool checkReverse;
	}

	public OutfitQuestSetup _questSetup = new OutfitQuestSetup();

	protected override void InitiateInternal()
	{
		GameUtil.OutfitModifierManager.ColorChanged += OnOutfitChanged;
	}
	
	protected override void TerminateInternal()
	{
		GameUtil.OutfitModifierManager.ColorChanged -= OnOutfitChanged;
	}

	public override bool EvaluateQuest()
	{
		// Stops at the first condition with the wrong result; an empty array evaluates to true.
		foreach (OutfitCondition condition in _questSetup.conditions)
		{
			// if checkReverse, we check that the condition is not active
			if (_questSetup.checkReverse ? condition.Evaluate() : !condition.Evaluate())
			{
				return false;
			}
		}

		return true;
	}

	private void OnOutfitChanged()
	{
		NotifyQuestProgressChanged();
	}
}
