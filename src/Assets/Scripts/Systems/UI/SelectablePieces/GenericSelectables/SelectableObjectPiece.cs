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

	public void ForceUpdate(TObject oldObject, TObject newObject)
	{
		OnObjectChanged(oldObject, newObject);
	}

	protected virtual void OnObjectChanged(TObject oldObject, TObject newObject)
	{
	}
}
