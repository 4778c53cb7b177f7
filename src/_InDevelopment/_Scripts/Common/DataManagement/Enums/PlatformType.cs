/*
 * Bit-flag set of platforms, where PC and CONSOLE are combined masks and value 1 is left unused.
 */
using System;

[Flags]
public enum PlatformType
{
	NONE = 0,
	WINDOWS = 2,
	OSX = 4,
	LINUX = 8,
	PS4 = 0x10,
	XBOX = 0x20,
	SWITCH = 0x40,
	STADIA = 0x80,
	EDITOR = 0x100,
	UWP = 0x200,
	/// <summary>
	/// Equals 0x200 + 0x80 + 0x8 + 0x4 + 0x2, which is UWP, STADIA, LINUX, OSX and WINDOWS; EDITOR
	/// is not included.
	/// </summary>
	PC = 0x28E,
	/// <summary>
	/// Equals 0x10 + 0x20 + 0x40, which is PS4, XBOX and SWITCH.
	/// </summary>
	CONSOLE = 0x70
}
