using UnityEngine;

namespace StringExtensions.Comparison
{
	/// <summary>
	/// Contains extension methods related to string comparison.
	/// 
	/// Also seriously consider taking a look at
	/// https://forum.unity.com/threads/csharp-job-system-efficient-implementation-of-the-levenshtein-distance.1201895/
	/// It may possible provide future solutions to this problem
	/// </summary>
	public static class StringComparisionsExtensions
	{
		// This cache grid allows us to reuse the same memory with each call, reducing garbage generation and speeding things up
		public static short[,] cachedLevTable = new short[500, 500];

		/// <summary>
		/// All calls share cachedLevTable, so only one computation may run at a time. Comparison is
		/// ordinal and case-sensitive.
		/// </summary>
		public static int LevenshteinDistanceTo(this string thisString, string otherString)
		{
			if (string.IsNullOrEmpty(thisString) || string.IsNullOrEmpty(otherString))
			{
				return otherString.Length; // Why not? This definately should never happen, and ideally we never run computations on too many things
			}
			// The table needs Length + 1 rows and columns, so each string may be at most 499
			// characters. Beyond that the result is otherString.Length, not a computed distance.
			if (thisString.Length >= 500 || otherString.Length >= 500)
			{
				// We have no more room in our cache grid.
				return otherString.Length;
			}

			// Only rows and columns up to the string lengths are reset. Stale cells from earlier
			// calls lie outside the region that is read.
			for (int i = 0; i < thisString.Length + 1; i++)
			{
				// "Edit Distance" to the empty string is the number of characters in string A. I.E. your edit distance from "apple" to "" is 5 because it takes 5 deletions to convert.
				cachedLevTable[i, 0] = (short)i;
			}
			for (int j = 0; j < otherString.Length + 1; j++)
			{
				// "Edit Distance" to the empty string is the number of characters in string B
				cachedLevTable[0, j] = (short)j;
			}

			PropogateLevenshteinTable(cachedLevTable, thisString, otherString);

			// The bottom-right cell is the full distance; "kitten" to "sitting" gives 3.
			return cachedLevTable[thisString.Length, otherString.Length];
		}

		/// <summary>
		/// Similar to string.Contains(), but the substring does not have to match exactly. Instead, some number of character swaps
		/// (deletions, insertions, or substitutions) are allowed, and the minimum of these is what is returned.
		/// </summary>
		/// <param name="thisString"></param>
		/// <param name="otherString"></param>
		/// <returns></returns>
		public static int MinLevenshteinDistanceToSubstringOf(this string thisString, string otherString)
		{
			if (string.IsNullOrEmpty(thisString)) // We're looking for the edit distance from an empty string, which is always 0
			{
				return 0;
			}
			if (string.IsNullOrEmpty(otherString)) // Edit distance to empty string is the length of the string we're looking for
			{
				return thisString.Length;
			}
			if (thisString.Length == 1)
			{
				if (otherString.Contains(thisString))
				{
					return 0;	// Since we're evaluating the min over each possible substring of otherString, if we ever find a substring whose length is the same as thisString, we can immediately optimize
				}
				else
				{
					return 1;  // Edit distance of any substring is (length of thisString) - (number of matching characters with any substring of otherString) which is at most (thisString.Length - 1). Because we handle the case where thisString is the empty string imediately, thisString.Length has to be at least 1.
				}
			}

			if (thisString.Length >= 500 || otherString.Length >= 500)
			{
				// We have no more room in our cache grid.
				return otherString.Length;
			}

			for (int i = 0; i < thisString.Length + 1; i++)
			{
				// "Edit Distance" to the empty string is the number of characters in string A. I.E. your edit distance from "apple" to "" is 5 because it takes 5 deletions to convert."
				cachedLevTable[i, 0] = (short)i;
			}
			// Zeros in row 0 let the match begin at any position in otherString at no cost.
			for (int j = 0; j < otherString.Length + 1; j++)
			{
				// "Substring" within every other string one can make is "" and its edit distance from "" is always 0
				cachedLevTable[0, j] = 0;
			}

			PropogateLevenshteinTable(cachedLevTable, thisString, otherString);

			// Our minimum distance will be the distance from this string to at most one other string. If we're not finding the minimum with a len A substring of otherString,
			// (which is always len 0). we want it to be at most the maximum length of the two strings. Since we know this must be true for any specific choice of substring (The edit distance is maximized when no characters match),
			// we can set this as our initial minimum lower bound for this computation.
			int shortestPath = Mathf.Max(thisString.Length + 2, otherString.Length + 2);
			// Taking the minimum over the last row lets the match end anywhere. "cat" in
			// "concatenate" gives 0, and "cst" gives 1.
			for (int i = 0; i < otherString.Length + 1; i++)
			{
				if (cachedLevTable[thisString.Length, i] < shortestPath)
				{
					shortestPath = cachedLevTable[thisString.Length, i];
				}
			}
			return shortestPath;
		}

		/// <summary>
		/// Populates a grid of edit distances from fromString to toString. Grid element {i, j} represents the edit distance from the substring fromString[0:i] to
		/// the substring toString[0:j]. Requires that element {i, 0} be set to i. (I.E. the distance from any string A to the empty string is the length of A)
		/// and that element {0, 0} be the length of string (I.E. the distance from string B to the empty string) is the length of B. To infer substrings, requires
		/// that element {0, j} be initalized to 0, or any other value representing the properties of a resulting subtraction or move option in your computation.
		/// </summary>
		/// <param name="table"></param>
		/// <param name="fromString"></param>
		/// <param name="toString"></param>
		private static void PropogateLevenshteinTable(short[,] table, string fromString, string toString)
		{
			// Fills cells [1..fromLen, 1..toLen] from row 0 and column 0, which the caller must
			// set first. Values stay below 500, so they fit in short.
			int branchLencolumns = fromString.Length + 1;
			int branchLenrows = toString.Length + 1;

			for (int fromStringIndx = 1; fromStringIndx < branchLencolumns; fromStringIndx++)
			{
				for (int toStringIndx = 1; toStringIndx < branchLenrows; toStringIndx++)
				{
					// For sake of consistency, redefine substitution cost to be value representing the amount of work required to make any 2 letters the same
					short substitutionCost = (short)(fromString[fromStringIndx - 1] == toString[toStringIndx - 1] ? 0 : 1);

					// Starting at short.MaxValue makes the first candidate always win.
					short currentMin = short.MaxValue;


					// This is the subtraction operation cost
					if (table[fromStringIndx  - 1, toStringIndx] + 1 < currentMin)
					{
						currentMin = (short)(table[fromStringIndx - 1, toStringIndx] + 1);
					}
					// This is the addition operation cost
					if (table[fromStringIndx, toStringIndx - 1] + 1 < currentMin)
					{
						currentMin = (short)(table[fromStringIndx, toStringIndx - 1] + 1);
					}
					// This is the substitution operation cost
					if (table[fromStringIndx - 1, toStringIndx - 1] + substitutionCost < currentMin)
					{
						currentMin = (short)(table[fromStringIndx - 1, toStringIndx - 1] + substitutionCost);
					}

					table[fromStringIndx, toStringIndx] = currentMin;

					// Adjacent transposition counts as one edit, so "ab" to "ba" gives 1 instead
					// of 2.
					if (fromStringIndx > 1 && toStringIndx > 1)
					{
						if (fromString[fromStringIndx - 1] == toString[toStringIndx - 2] && fromString[fromStringIndx - 2] == toString[toStringIndx - 1] &&
							table[fromStringIndx - 2, toStringIndx - 2] + substitutionCost < table[fromStringIndx, toStringIndx])
						{
							table[fromStringIndx, toStringIndx] = (short)(table[fromStringIndx - 2, toStringIndx - 2] + substitutionCost);
						}
					}
				}
			}
		}
	}
}
