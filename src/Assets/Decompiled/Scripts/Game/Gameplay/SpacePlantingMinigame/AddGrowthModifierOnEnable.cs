/*
 * Builds one growth modifier from a balance value in Awake, attaches it on enable to either the
 * fruit grower's growth data or the seed grower's growing seed, and detaches it on disable when
 * _removeModifierOnDisable is set. The same instance is used for adding and removing. If the
 * target data or seed is null at that moment, nothing happens.
 */
using UnityEngine;

public class AddGrowthModifierOnEnable : MonoBehaviour
{
	public bool _isFruitGrower;

	public FruitGrower _fruitGrower;

	public PlantingMinigameGrower _grower;

	public BalanceDataProperty _plantGrowthMultiplier;

	public bool _removeModifierOnDisable;

	private PlantingGrowthModifier _modifier;

	/// <summary>
	/// True when the target chosen by _isFruitGrower is unassigned or the modifier hasn't been
	/// built, so both callbacks skip.
	/// </summary>
	private bool HasNullFields()
	{
		if (_modifier == null || (_isFruitGrower && _fruitGrower == null))
		{
			return true;
		}
		if (!_isFruitGrower && _grower == null)
		{
			return true;
		}
		return false;
	}

	private void Awake()
	{
		_modifier = new PlantingGrowthModifier((float)_plantGrowthMultiplier);
	}

	private void OnEnable()
	{
		if (!HasNullFields())
		{
			if (_isFruitGrower && _fruitGrower.fruitGrowthData != null)
			{
				_fruitGrower.fruitGrowthData.AddGrowthModifier(_modifier);
			}
			else if (!_isFruitGrower && _grower.growingSeed != null)
			{
				_grower.growingSeed.AddGrowthModifier(_modifier);
			}
		}
	}

	private void OnDisable()
	{
		if (HasNullFields())
		{
			return;
		}
		if (_removeModifierOnDisable)
		{
			if (_isFruitGrower && _fruitGrower.fruitGrowthData != null)
			{
				_fruitGrower.fruitGrowthData.RemoveGrowthModifier(_modifier);
			}
			else if (!_isFruitGrower && _grower.growingSeed != null)
			{
				_grower.growingSeed.RemoveGrowthModifier(_modifier);
			}
		}
	}
}
