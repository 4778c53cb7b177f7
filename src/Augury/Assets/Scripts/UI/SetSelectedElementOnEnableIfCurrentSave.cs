/*
 * At Start, and on every later enable, selects elementToSelect in the EventSystem when _saveIndex
 * is the current save. If no EventSystem exists yet, it retries OnEnable after a tiny delay until
 * one exists or the object is disabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SetSelectedElementOnEnableIfCurrentSave : MonoBehaviour {
	public GameObject _element;

	public int _saveIndex;

	private bool _hasStarted;

	private void Start() {
		if (EventSystem.current) {
			if (SaveManager.GetInstance().CurrentSaveGameIndex == this._saveIndex) {
				EventSystem.current.SetSelectedGameObject(this.elementToSelect);
			}
		}
		else {
			// OnEnable only acts after _hasStarted is set, which happens before this delayed call
			// runs.
			base.Invoke("OnEnable", 0.0001f);
		}
		this._hasStarted = true;
	}

	private void OnEnable() {
		if (this._hasStarted) {
			if (EventSystem.current) {
				if (SaveManager.GetInstance().CurrentSaveGameIndex == this._saveIndex) {
					// Clearing first makes the element get selected again even if it already was.
					EventSystem.current.SetSelectedGameObject(null);
					EventSystem.current.SetSelectedGameObject(this.elementToSelect);
				}
			}
			else {
				base.Invoke("OnEnable", 0.0001f);
			}
		}
	}

	private void OnDisable() {
		// Cancels any pending retry.
		base.CancelInvoke();
	}

	public void ChangeGameObjectToSelect(GameObject newElement) {
		this._element = newElement;
	}

	public virtual GameObject elementToSelect {
		get {
			return this._element;
		}
	}
}
