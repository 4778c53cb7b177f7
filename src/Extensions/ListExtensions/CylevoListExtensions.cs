using Rewired.Integration.UnityUI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Cylevo.ListExtensions
{
	public static class CylevoListExtensions
	{
		/// <summary>
		/// Takes a list of ItemData and converts it to a list of ItemStacks.
		/// </summary>
		/// <param name="items"></param>
		/// <returns></returns>
		public static List<ItemStack> ToItemStacks(this IEnumerable<ItemData> items)
		{
			// Groups equal items into one stack each, so [A, A, B] becomes A x2 and B x1. A null
			// item throws because Dictionary keys cannot be null, and stack order follows
			// dictionary enumeration.
			Dictionary<ItemData, ItemStack> itemToStack = new Dictionary<ItemData, ItemStack>();

			foreach (ItemData item in items)
			{
				if (!itemToStack.ContainsKey(item) || itemToStack[item] == null)
				{
					itemToStack[item] = new ItemStack(item, 0);
				}
				itemToStack[item].Add(1);
			}

			return itemToStack.Values.ToList();
		}

		/// <summary>
		/// Expands a list of ItemStacks into a list of ItemData, one entry per unit of quantity.
		/// </summary>
		/// <param name="stacks"></param>
		/// <returns></returns>
		public static List<ItemData> ToItemDatas(this IEnumerable<ItemStack> stacks)
		{
			List<ItemData> list = new List<ItemData>();

			foreach (ItemStack stack in stacks)
			{
				// A quantity of zero or less adds nothing; otherwise the same Item reference is
				// repeated Quantity times.
				for (int i = 0; i < stack.Quantity; i++)
				{
					list.Add(stack.Item);
				}
			}

			return list;
		}
	}
}
