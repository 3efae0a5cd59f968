/*
 * SfxBase subclass that only requires an Animator on its GameObject.
 */
using UnityEngine;

using CrossingSouls.Player;

namespace CrossingSouls.Audio
{
	[RequireComponent(typeof(Animator))]
	public class SfxObject : SfxBase
	{
	}

}
