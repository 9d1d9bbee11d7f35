using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public static class SelectionHelp
{
	public static T SelectRandomElement<T>(IEnumerable<T> candidates, Predicate<T> filter, Func<T, float> weight = null)
	{
		T result = default(T);
		float totalWeight = 0f;
		foreach (T candidate in candidates)
		{
			if (filter == null || filter(candidate))
			{
				float candidateWeight = ((weight == null) ? 1f : weight(candidate));
				if (candidateWeight > 0f)
				{
					totalWeight += candidateWeight;
					// Weighted reservoir sampling: each accepted item replaces the current pick
					// with probability weight/total so far. Returns default when nothing has
					// positive weight.
					if (UnityEngine.Random.Range(0f, totalWeight) <= candidateWeight)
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
			// The cast throws if an element is not a T.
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
		int tiedCount = 0;
		float highestWeight = 0f;
		bool first = true;
		foreach (T candidate in candidates)
		{
			if (filter != null && !filter(candidate))
			{
				continue;
			}
			// Here weight must not be null. Ties at the top weight are broken uniformly by
			// reservoir counting.
			float candidateWeight = weight(candidate);
			if (first || candidateWeight > highestWeight)
			{
				first = false;
				result = candidate;
				highestWeight = candidateWeight;
				tiedCount = 1;
			}
			else if (candidateWeight == highestWeight)
			{
				tiedCount++;
				// The int Range excludes its maximum, so this is true with probability 1/tiedCount.
				if (UnityEngine.Random.Range(0, tiedCount) == 0)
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
