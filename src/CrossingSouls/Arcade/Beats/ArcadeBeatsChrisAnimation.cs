/*
 * Subclasses ChrisAnimation, adding only a private float field named _lastXValue.
 */
using CrossingSouls.Player;
using UnityEngine;

namespace CrossingSouls.Arcade.Beats {
    public class ArcadeBeatsChrisAnimation : ChrisAnimation {
        private float _lastXValue;
    }
}
