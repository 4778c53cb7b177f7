/*
 * Serializable save state of a switch: its on/off value and whether it has been initialized.
 */
using System;

[Serializable]
public struct PersistentSwitchSaveState
{
	public bool _switchState;

	public bool _initialized;
}
