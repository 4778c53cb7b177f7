/*
 * Menu option that cycles the streaming-mipmaps memory budget through an inspector list of integer
 * values, each with an optional localized label. OnEnable reads the current budget from
 * QualitySettings, and each cycle steps through the list with wrap-around. The result is only
 * exposed through UsedMemoryBudget, as nothing here writes QualitySettings.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ChangeMemoryBudgetMenuAction : BaseMenuAction
{
	public TextMeshProUGUI _uiText;

	public List<MemoryBudget> _allMemoryBudgets = new List<MemoryBudget>();

	private int _usedSettingIndex;

	private float _usedMemoryBudget;

	public float UsedMemoryBudget => _usedMemoryBudget;

	protected override void Awake()
	{
		base.Awake();

		if (_uiText == null)
		{
			_uiText = GetComponentInChildren<TextMeshProUGUI>();
		}
	}

	protected override void Start()
	{
		base.Start();
		_uiText.text = GetMemoryBudgetString();
	}

	private string GetMemoryBudgetString()
	{
		// Find returns a default struct when no entry matches, and its text is null, so the raw
		// number is shown instead. For example, a budget of 300 that is absent from the list
		// displays "300".
		MemoryBudget memoryBudget = _allMemoryBudgets.Find((MemoryBudget p) => p.value == _usedMemoryBudget);
		if (memoryBudget.text == null)
		{
			return _usedMemoryBudget.ToString();
		}
		return memoryBudget.text.ToString();
	}

	private void OnEnable()
	{
		// The float budget is compared exactly with integer entries, so a fractional budget
		// matches no entry.
		_usedMemoryBudget = QualitySettings.streamingMipmapsMemoryBudget;
		_uiText.text = GetMemoryBudgetString();

		for (int i = 0; i < _allMemoryBudgets.Count; i++)
		{
			if (_allMemoryBudgets[i].value == _usedMemoryBudget)
			{
				_usedSettingIndex = i;
			}
		}
	}

	public override void Activate()
	{
		CycleRight();
	}

	public override void CycleRight()
	{
		bool foundCurrent = false;

		for (int i = 0; i < _allMemoryBudgets.Count; i++)
		{
			MemoryBudget memoryBudget = _allMemoryBudgets[i];
			if (memoryBudget.value == _usedMemoryBudget)
			{
				foundCurrent = true;

				if (i == _allMemoryBudgets.Count - 1)
				{
					_usedSettingIndex = 0;
				}
				else
				{
					_usedSettingIndex = i + 1;
				}

				_usedMemoryBudget = _allMemoryBudgets[_usedSettingIndex].value;
				_uiText.text = GetMemoryBudgetString();

				base.CycleRight();
				break;
			}
		}

		// When the current budget is not in the list, right jumps to the last entry and left
		// (below) jumps to the first, without calling the base.
		if (!foundCurrent)
		{
			_usedMemoryBudget = _allMemoryBudgets[_allMemoryBudgets.Count - 1].value;
			_uiText.text = GetMemoryBudgetString();
		}
	}

	public override void CycleLeft()
	{
		bool foundCurrent = false;

		for (int i = _allMemoryBudgets.Count - 1; i >= 0; i--)
		{
			MemoryBudget memoryBudget = _allMemoryBudgets[i];
			if (memoryBudget.value == _usedMemoryBudget)
			{
				foundCurrent = true;

				if (i == 0)
				{
					_usedSettingIndex = _allMemoryBudgets.Count - 1;
				}
				else
				{
					_usedSettingIndex = i - 1;
				}

				_usedMemoryBudget = _allMemoryBudgets[_usedSettingIndex].value;
				_uiText.text = GetMemoryBudgetString();

				base.CycleLeft();
				break;
			}
		}

		if (!foundCurrent)
		{
			_usedMemoryBudget = _allMemoryBudgets[0].value;
			_uiText.text = GetMemoryBudgetString();
		}
	}

	[Serializable]
	public struct MemoryBudget
	{
		public int value;

		public LocalizedString text;
	}
}
