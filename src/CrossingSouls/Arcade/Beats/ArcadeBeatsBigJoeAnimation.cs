/*
 * BigJoeAnimation subclass that only adds a private float field starting at zero and inherits
 * everything else.
 */
#region Header

using UnityEngine;

using CrossingSouls.Core;
using CrossingSouls.Player;
using Com.LuisPedroFonseca.ProCamera2D;
#endregion

namespace CrossingSouls.Arcade.Beats
{
	public class ArcadeBeatsBigJoeAnimation : BigJoeAnimation
	{
		private float _lastXValue = 0;
	}

}
