using System.Collections.Generic;
using UnityEngine;
using System;

namespace ListExtensions.Sampling
{
	public static class SamplingListExtensions
	{
		/// <summary>
		/// Chooses a random element from the list with equal probability.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="list"></param>
		/// <returns></returns>
		public static T LinearSample<T>(this IList<T> list)
		{
			// The int overload of Random.Range excludes the max, so the index is in [0, Count). An
			// empty list has no valid index.
			int randomIndex = UnityEngine.Random.Range(0, list.Count);
			return list[randomIndex];
		}

		/// <summary>
		/// Randomly selects one element from List<> list with probabilities proportional to the elements in List<> weights.
		/// This list of samples must be the same length as the list to select from
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="list"></param>
		/// <param name="weights"></param>
		/// <returns></returns>
		public static T WeightedSample<T>(this IList<T> list , IList<float> weights)
		{
			// Weights pair with elements by index, so the counts must match.
			if (list.Count != weights.Count)
			{
				throw new ArgumentException("number of weights must be equal to number of elements in collection");
			}
			float totalSum = 0f;
			foreach (float weight in weights)
			{
				totalSum += weight;
			}

			// The float overload includes both ends, so randomValue lies in [0, totalSum]. With
			// weights [1, 3], 0.5 picks the first element and 2.5 picks the second.
			float randomValue = UnityEngine.Random.Range(0f, totalSum);

			float currentRandomSum = 0f;
			for (int i = 0; i < weights.Count; i++)
			{
				currentRandomSum += weights[i];
				// Using <= lets a value exactly equal to totalSum still select the last element.
				if (randomValue <= currentRandomSum)
				{
					return list[i];
				}
			}
			// Reached only when no running sum reaches randomValue, for example with empty lists.
			return default(T);
		}

		/// <summary>
		/// Randomly selects one element from List<> list with probabilities proportional to the elements in List<> weights.
		/// This list of best if the weights are defined as part of an interface that this list must follow
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="list"></param>
		/// <returns></returns>
		public static T WeightedSample<T>(this IList<T> list) where T : IWeighted
		{
			// GetWeight is read in two passes, so it must return the same value both times.
			float totalSum = 0f;
			foreach (T element in list)
			{
				totalSum += element.GetWeight();
			}

			float randomValue = UnityEngine.Random.Range(0f, totalSum);

			float currentRandomSum = 0f;
			for (int i = 0; i < list.Count; i++)
			{
				currentRandomSum += list[i].GetWeight();
				if (randomValue <= currentRandomSum)
				{
					return list[i];
				}
			}
			return default(T);
		}
	}
}
