/*
 * Subclass of CharlieAnimation that adds only a private float field.
 */
using CrossingSouls.Player;
using UnityEngine;

namespace CrossingSouls.Arcade.Beats
{
    public class ArcadeBeatsCharlieAnimation : CharlieAnimation
    {
        private float _lastXValue;
    }
}
