using System.Collections.Generic;

namespace ListExtensions.Serialization
{
	public static class ListSerializationExtensions
	{
		/// <summary>
		/// Creates a List of strings holding the name of each ItemData in a collection,
		/// so that the collection can be serialized.
		/// </summary>
		/// <param name="list"></param>
		/// <returns></returns>
		public static List<string> ToSerializableStringList(this IEnumerable<ItemData> list)
		{
			List<string> strings = new List<string>();
			foreach (ItemData item in list)
			{
				// Only the object name is kept, so restoring depends on GetItemData resolving that
				// same name.
				strings.Add(item.name);
			}
			return strings;
		}

		public static void FromSerializableStringList(this List<ItemData> list, IEnumerable<string> strings)
		{
			// Existing contents are replaced, not appended, and the order of strings is kept.
			list.Clear();
			foreach (string str in strings)
			{
				list.Add(GameUtil.DataManager.GetItemData(str));
			}
		}
	}
}
