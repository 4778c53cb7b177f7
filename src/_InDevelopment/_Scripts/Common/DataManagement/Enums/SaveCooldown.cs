/*
 * Serializable cooldown save record: a float start time, a time-define state string, and whether
 * the cooldown is stopped.
 */
using System;

[Serializable]
public struct SaveCooldown
{
	public float cooldownStartTime;

	public string timeDefineState;

	public bool cooldownStopped;
}
