/*
 * Inspector attribute that holds fixed lower and upper slider limits, set once in the constructor.
 */
using System;
using UnityEngine;

[Serializable]
public class MinMaxSliderAttribute : PropertyAttribute
{
	public readonly float max;
	public readonly float min;

	public MinMaxSliderAttribute(float min, float max)
	{
		this.min = min;
		this.max = max;
	}
}
