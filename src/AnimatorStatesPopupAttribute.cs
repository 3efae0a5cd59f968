/*
 * Inspector attribute that carries an animator layer index, which is 0 when none is given.
 */
using UnityEngine;

public class AnimatorStatesPopupAttribute : PropertyAttribute
{
	public int layer;

	public AnimatorStatesPopupAttribute()
	{
		this.layer = 0;
	}
	public AnimatorStatesPopupAttribute(int layer)
	{
		this.layer = layer;
	}
}
