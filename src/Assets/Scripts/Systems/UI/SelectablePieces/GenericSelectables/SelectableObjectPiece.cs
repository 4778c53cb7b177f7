/*
 * A selectable that holds a target object. SetObject stores it, activates the listed objects only
 * when the new value is non-null, runs OnObjectChanged, then raises ObjectChanged, even if the
 * object is unchanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class SelectableObjectPiece<TObject> : SelectablePiece
{
	public ActionDelegate<Action<SelectableObjectPiece<TObject>, TObject, TObject>> ObjectChanged = new ActionDelegate<Action<SelectableObjectPiece<TObject>, TObject, TObject>>();
	public List<GameObject> enabledWhileObjectPresent;
	public TObject target
	{
		get;
		private set;
	}

	public void SetObject(TObject newObject)
	{
		TObject oldObject = target;
		target = newObject;
		foreach (GameObject go in enabledWhileObjectPresent)
		{
			go.SetActive(newObject != null);
		}
		OnObjectChanged(oldObject, newObject);
		ObjectChanged.Invoke(this, oldObject, newObject);
	}

	/// <summary>
	/// Runs only the hook with the caller's values. It does not change target or raise
	/// ObjectChanged.
	/// </summary>
	public void ForceUpdate(TObject oldObject, TObject newObject)
	{
		OnObjectChanged(oldObject, newObject);
	}

	protected virtual void OnObjectChanged(TObject oldObject, TObject newObject)
	{
	}
}
