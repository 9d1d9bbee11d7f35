/*
 * Random selection helpers that each pick from a sequence in a single pass. The
 * SelectRandomElement overloads are weighted reservoir sampling: each candidate that passes the
 * filter and has positive weight replaces the current pick with probability weight over running
 * total. The final pick is therefore proportional to weight. With no such candidates, the result
 * is default. SelectRandomElementWithHighestWeight keeps the top weight and breaks ties uniformly.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public static class SelectionHelp
{
	public static T SelectRandomElement<T>(IEnumerable<T> candidates, Predicate<T> filter, Func<T, float> weight = null)
	{
		T result = default(T);
		float num = 0f;
		foreach (T candidate in candidates)
		{
			if (filter == null || filter(candidate))
			{
				float num2 = ((weight == null) ? 1f : weight(candidate));
				if (num2 > 0f)
				{
					num += num2;
					// With weights 1 then 3, the second candidate replaces the first with chance
					// 3/4.
					if (UnityEngine.Random.Range(0f, num) <= num2)
					{
						result = candidate;
					}
				}
			}
		}
		return result;
	}

	public static T SelectRandomElement<T>(IEnumerable candidates, Predicate<T> filter, Func<T, float> weight)
	{
		T result = default(T);
		float totalWeight = 0f;
		IEnumerator enumerator = candidates.GetEnumerator();
		while (enumerator.MoveNext())
		{
			// Each item is cast to T, so an item of another type throws.
			T current = (T)enumerator.Current;
			if (filter == null || filter(current))
			{
				float candidateWeight = ((weight == null) ? 1f : weight(current));
				if (candidateWeight > 0f)
				{
					totalWeight += candidateWeight;
					if (UnityEngine.Random.Range(0f, totalWeight) <= candidateWeight)
					{
						result = current;
					}
				}
			}
		}
		return result;
	}

	public static T SelectRandomElementWithHighestWeight<T>(IEnumerable<T> candidates, Predicate<T> filter, Func<T, float> weight)
	{
		T result = default(T);
		int num = 0;
		float num2 = 0f;
		bool flag = true;
		foreach (T candidate in candidates)
		{
			if (filter != null && !filter(candidate))
			{
				continue;
			}
			float num3 = weight(candidate);
			if (flag || num3 > num2)
			{
				flag = false;
				result = candidate;
				num2 = num3;
				num = 1;
			}
			else if (num3 == num2)
			{
				num++;
				// The integer range excludes num, so the n-th tied candidate wins with chance 1/n,
				// leaving all ties equally likely.
				if (UnityEngine.Random.Range(0, num) == 0)
				{
					result = candidate;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// A random weight that grows with the given one, so heavier candidates usually but not always
	/// win a highest-weight selection.
	/// </summary>
	public static float IsUnlucky(float weight)
	{
		return UnityEngine.Random.value * weight;
	}
}
