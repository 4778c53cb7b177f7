/*
 * Removes the chosen game flag through the flag manager each time this object is enabled.
 */
using UnityEngine;

public class RemoveFlag : MonoBehaviour {
	public SearchableGameFlag _flag;

	void OnEnable(){
		GameFlagManager.GetInstance().RemoveFlag(_flag);
	}
}
