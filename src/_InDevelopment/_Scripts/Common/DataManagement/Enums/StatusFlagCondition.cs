/*
 * Pairs a StatusFlag with a FlagState; serializable, so Unity can edit it inline.
 */
using System;

[Serializable]
public class StatusFlagCondition
{
	public StatusFlag flag;
	public FlagState state;
}
