/*
 * Inspector marker attribute with no data; it only tags the field.
 */
using UnityEngine;

// Extender la propiedad para poder seleccionar multiples opciones en un enum.
public class EnumFlagsAttribute : PropertyAttribute
{
	public EnumFlagsAttribute()
	{
	}
}
