/*
 * Reuses MathAnimation's target-facing behaviour as it is and adds one private float field.
 */
using CrossingSouls.Player;
using UnityEngine;

namespace CrossingSouls.Arcade.Beats
{
	public class ArcadeBeatsMathAnimation : MathAnimation
	{
		private float _lastXValue;
		
	}
}
