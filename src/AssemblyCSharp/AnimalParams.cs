/*
 * Serializable snapshot of one animal's saved state, keyed by id, which the sheep code keeps in a
 * list, updates in place through SetValues and uses to rebuild animals.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AnimalParams
{
	public AnimalID id;

	public float hunger;

	public List<StatusFlag> statusFlags;

	public SaveCooldown cooldownSave;

	[SerializeField]
	private string _serializationId;

	public string serializationId => _serializationId;

	public AnimalParams(AnimalID id, float hunger, List<StatusFlag> statusFlags, SaveCooldown cooldownSave, string serializationId)
	{
		this.id = id;
		this.hunger = hunger;
		this.statusFlags = statusFlags;
		this.cooldownSave = cooldownSave;
		this._serializationId = serializationId;
	}

	/// <summary>
	/// Overwrites every field except id, so a matched entry keeps its identity; the status flag
	/// list is stored by reference, not copied.
	/// </summary>
	public void SetValues(float hunger, List<StatusFlag> statusFlags, SaveCooldown cooldownSave, string serializationId)
	{
		this.hunger = hunger;
		this.statusFlags = statusFlags;
		this.cooldownSave = cooldownSave;
		this._serializationId = serializationId;
	}

	public void SetValues(AnimalParams param)
	{
		this.hunger = param.hunger;
		this.statusFlags = param.statusFlags;
		this.cooldownSave = param.cooldownSave;
		this._serializationId = param.serializationId;
	}
}
