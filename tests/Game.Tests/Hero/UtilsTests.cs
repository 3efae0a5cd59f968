/*
 * Checks the Utils helpers and the engine-run Flash extension. It covers modular arithmetic that
 * wraps negatives into range, rounding, tile-to-unit conversion, viewing-direction vectors, the
 * steering helpers Seek, Flee and AvoidTarget, and a material flash that runs over several frames
 * for an owning component.
 */
using CrossingSouls;
using CrossingSouls.Player;
using UnityEngine;
using Xunit;
using static Tests.Hero.HeroWorld;

namespace Tests.Hero
{
    public class UtilsTests : EngineTest
    {
        [Fact]
        public void ModuloRoundingAndViewingDirections()
        {
            // With C#'s % operator, -3 % 5 is -3, but Modulo wraps the result into [0, 5), so the
            // answer is 2; the float overload gives -3.5 mod 5 = 1.5.
            Assert.Equal(2, (-3).Modulo(5));
            Assert.Equal(1.5f, Utils.Modulo(-3.5f, 5));
            // Rounds away from zero, so -0.2 becomes -1, while exactly 0 stays 0.
            Assert.Equal(-1f, Utils.RoundExclusiveInt(-0.2f));
            Assert.Equal(0f, Utils.RoundExclusiveInt(0f));
            Assert.Equal(1.24f, 1.2351f.Round(2));
            // One tile is 0.64 units, compared to four decimal places.
            Assert.Equal(0.64f, Utils.TilesToUnits(1), 4);
            Assert.Equal(new Vector2(-1, 1), Utils.GetViewingDirectionVector(ViewingDirections.UpLeft));
            Assert.Equal(Vector2.zero, Utils.GetViewingDirectionVector(ViewingDirections.None));
        }

        [Fact]
        public void SeekSteersTowardsTheTargetSlowingOnArrivalAndFleeAway()
        {
            // With zero current velocity, the steering equals the desired velocity: direction (1,
            // 0) times max speed 2.
            Vector2 steer = Utils.Seek(Vector2.zero, new Vector2(10, 0), Vector2.zero, 2f);
            Assert.Equal(new Vector2(2, 0), steer);
            // With the arrival flag on and 4 passed, a target only one unit away yields 0.5
            // instead of the full speed of 2.
            Vector2 slow = Utils.Seek(Vector2.zero, new Vector2(1, 0), Vector2.zero, 2f, true, 4f, new Vector2(1, 0));
            Assert.Equal(0.5f, slow.x, 4);
            // A current velocity of (0, 2) bends the result, yet its magnitude stays within 2 and
            // it still points both forward and up.
            Vector2 limited = Utils.Seek(Vector2.zero, new Vector2(10, 0), new Vector2(0, 2), 0.5f, 2f);
            Assert.True(limited.magnitude <= 2f + 1e-4f);
            Assert.True(limited.x > 0 && limited.y > 0);
            Assert.Equal(new Vector2(-2, 0), Utils.Flee(Vector2.zero, new Vector2(10, 0), Vector2.zero, 2f));
            // A target 0.3 to the side of the heading gives a push of 3 away from it, while one 3
            // to the side gives zero.
            Assert.Equal(new Vector2(0, -3), Utils.AvoidTarget(Vector2.zero, new Vector2(1, 0.3f), Vector2.right, 1f, 0.5f, 3f));
            Assert.Equal(Vector2.zero, Utils.AvoidTarget(Vector2.zero, new Vector2(1, 3f), Vector2.right, 1f, 0.5f, 3f));
        }

        [Fact]
        public void FlashLightsTheMaterialForFiveFixedSteps()
        {
            var owner = new GameObject("o").AddComponent<RealmPlayer>();
            var material = new Material((Shader)null);
            // Flash sets the material's Flash float to 1, and after eight frames it is back at 0.
            material.Flash(owner);
            Assert.Equal(1f, material.GetFloat("Flash"));
            Engine.Frames(8);
            Assert.Equal(0f, material.GetFloat("Flash"));
        }
    }
}
