/*
 * Bit-flag hint filter categories that can be combined with bitwise OR; NO_FILTER is zero and each
 * other member owns one distinct bit, from 1 up to 0x200.
 */
using System;

[Flags]
public enum HintFilterCategory
{
	NO_FILTER = 0,
	EVENTS = 1,
	CINEMATICS = 2,
	TEST3 = 4,
	TEST4 = 8,
	TEST5 = 0x10,
	TEST6 = 0x20,
	TEST7 = 0x40,
	TEST8 = 0x80,
	TEST9 = 0x100,
	TEST10 = 0x200
}
