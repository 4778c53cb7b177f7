/*
 * Serializable pairing of a Conversation with an effect id string.
 */
using System;

[Serializable]
public struct QuestionAnswer
{
	public Conversation conversation;

	public string effectId;
}
