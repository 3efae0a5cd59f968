/*
 * Inspector marker attribute with no data; it only tags the field.
 */
using UnityEngine;

public class UniqueIdentifierAttribute : PropertyAttribute
{
	public UniqueIdentifierAttribute ()
	{
	}
}
