/*
 * Serialization sub ID kept as an editable string, read and written directly.
 */
using UnityEngine;

public class CustomID : SerializationID
{
	public string _customID = "";

	public override string GetSubID()
	{
		return _customID;
	}

	public override void SetSubID(string value)
	{
		_customID = value;
	}
}
