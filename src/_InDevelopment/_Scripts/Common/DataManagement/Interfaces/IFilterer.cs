/*
 * Generic filter contract over items of type T.
 */
using System.Collections.Generic;

public interface IFilterer<T>
{
	/// <summary>
	/// Filter and InverseFilter return nothing and receive the list itself, while Pass judges a
	/// single item.
	/// </summary>
	void Filter(List<T> itemsToFilter);

	void InverseFilter(List<T> itemsToFilter);

	bool Pass(T item);
}
