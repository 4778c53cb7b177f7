/*
 * Wraps a GameFlag and converts implicitly to it; GameFlagCondition adds the flag state to test.
 */
using System;
using UnityEngine;

[Serializable]
public class SearchableGameFlag : PropertyAttribute {

	public GameFlag flag;

	public static implicit operator GameFlag(SearchableGameFlag searchableFlag){
		return searchableFlag.flag;
	}

}

[Serializable]
public class GameFlagCondition : SearchableGameFlag {

	public FlagState state;
}
