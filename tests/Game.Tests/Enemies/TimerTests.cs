/*
 * Tests DestroyGameObjectAfterSeconds on a sprite object. It stays alive for a while, then flashes
 * its material and leaves a Smoke object, and is then destroyed. Fields are set by reflection
 * while the object is inactive, so they are in place when it wakes.
 */
using UnityEngine;
using Xunit;

namespace Tests.Enemies
{
    public class TimerTests : EngineTest
    {
        [Fact]
        public void AnObjectFlashesLeavesItsParticlesAndIsDestroyedAfterItsSeconds()
        {
            var particles = new GameObject("Smoke");
            particles.SetActive(false);
            var go = new GameObject("Debris");
            go.SetActive(false);
            var sprite = go.AddComponent<SpriteRenderer>();
            sprite.sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            var timer = go.AddComponent<DestroyGameObjectAfterSeconds>();
            Tests.World.WorldKit.Set(timer, "seconds", 1f);
            Tests.World.WorldKit.Set(timer, "secondsToDestruction", .5f);
            Tests.World.WorldKit.Set(timer, "flash", true);
            Tests.World.WorldKit.Set(timer, "flashTimes", 2);
            Tests.World.WorldKit.Set(timer, "destructionParticles", particles);
            go.SetActive(true);

            Engine.Frames(50);
            // This uses Unity's overloaded equality, where a destroyed object compares equal to
            // null, so the object still exists here.
            Assert.True(go != null);
            Engine.Frames(12);
            // While flashing, the material's Flash float reads 1.
            Assert.Equal(1f, sprite.material.GetFloat("Flash"));
            Assert.Single(System.Array.FindAll(Object.FindObjectsOfType<Transform>(), t => t.name == "Smoke"));
            Engine.Frames(30);
            Assert.True(go == null);
        }
    }
}
