/*
 * Serializable float range with clamp, interpolation, random pick and containment helpers.
 */
using System;
using UnityEngine;

[Serializable]
public struct MinMax
{
	public float min;
	public float max;


	public MinMax(float min, float max)
	{
		this.min = min;
		this.max = max;
	}


	public MinMax MaxMin
	{
		// Returns a swapped copy and leaves this value unchanged, while Inverse swaps in place.
		get { return new MinMax(max, min); }
	}


	public void Inverse()
	{
		var temp = min;
		min = max;
		max = temp;
	}


	public float Clamp(float value)
	{
		if (value <= min)
		{
			return min;
		}

		if (value >= max)
		{
			return max;
		}

		return value;
	}


	public float Lerp(float t)
	{
		// Unclamped: with t = 1.5 on the range 0..10 it gives 15.
		return (1 - t) * min + t * max;
	}


	public float InverseLerp(float v)
	{
		if (max != min)
		{
			return (v - min) / (max - min);
		}

		// A zero-width range maps every input to 1 instead of dividing by zero.
		return 1.0f;
	}


	public float Random()
	{
		return UnityEngine.Random.Range(min, max);
	}


	public bool Contains(float v)
	{
		return (v >= min && v <= max);
	}
}
