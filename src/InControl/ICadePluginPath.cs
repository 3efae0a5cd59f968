/*
 * Empty ScriptableObject type with no fields or methods of its own.
 */
using UnityEngine;

namespace InControl
{
	public class ICadePluginPath : ScriptableObject
	{
	}
}
