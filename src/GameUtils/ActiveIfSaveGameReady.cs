/*
 * Toggles each object in _objects to match SaveManager's save-game readiness, once in Awake and
 * again on every SaveGamesReset event until destroyed.
 */
using UnityEngine;

public class ActiveIfSaveGameReady : MonoBehaviour
{
	private void Awake()
	{
		this.UpdateState();
		SaveManager.GetInstance().SaveGamesReset += this.UpdateState;
	}

	private void OnDestroy()
	{
		SaveManager.GetInstance().SaveGamesReset -= this.UpdateState;
	}

	private void UpdateState()
	{
		foreach (GameObject gameObject in this._objects)
		{
			gameObject.SetActive(SaveManager.GetInstance().IsSaveGameReady(-1));
		}
	}

	public GameObject[] _objects;
}
