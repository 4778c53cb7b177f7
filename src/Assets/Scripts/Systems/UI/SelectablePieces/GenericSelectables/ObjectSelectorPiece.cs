/*
 * Generic base for selectors whose options are objects of type T. It declares list, enable and
 * selection operations for subclasses; Insert and InsertRange do nothing unless overridden. The
 * selectedObject setter raises SelectedObjectChanged only on a real change.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class ObjectSelectorPiece<T> : SelectorPiece
{
	private T _selectedObject;
	public T selectedObject
	{
		get
		{
			return _selectedObject;
		}
		protected set
		{
			// Non-null values are compared with Equals. An equal value raises no event, null
			// replacing a non-null value raises it, and null replacing null does not.
			if ((value != null && !value.Equals(_selectedObject)) || (value == null && _selectedObject != null))
			{
				_selectedObject = value;
				SelectedObjectChanged.Invoke();
			}
		}
	}
	public abstract void Add(T newObject);
	public virtual void Insert(int index, T newObject) { }
	public abstract void AddRange(IEnumerable<T> newObjects);
	public virtual void InsertRange(int index, IEnumerable<T> newObjects) { }
	public abstract void Set(IEnumerable<T> objects);
	public abstract void Remove(T removeObject);
	public abstract void Clear();
	public abstract void DisableOption(T disableObject);
	public abstract void EnableOption(T enableObject);
	public abstract void EnableAll();
	public abstract void DisableAll();
	public abstract bool TrySelectObject(T obj, bool immediate = false);

	public ActionDelegate<System.Action> SelectedObjectChanged = new ActionDelegate<System.Action>();
}
