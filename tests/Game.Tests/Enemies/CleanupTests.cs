/*
 * Covers two small components: one that re-enables its object some seconds after it is hidden, and
 * a trigger that destroys bodies entering it only when both their tag and their layer match.
 */
using UnityEngine;
using Xunit;

namespace Tests.Enemies
{
    public class CleanupTests : EngineTest
    {
        [Fact]
        public void AHiddenObjectComesBackAfterItsSecondsAndATriggerDestroysOnlyWhatHasItsTagAndLayer()
        {
            var go = World.Off("Spikes");
            go.AddComponent<EnableGameObjectAfterSeconds>().seconds = .5f;
            go.SetActive(true);
            go.SetActive(false); // hidden by its owner
            // 20 frames fall short of the .5 s, and 40 pass it, so the object is active again.
            Engine.Frames(20);
            Assert.False(go.activeSelf);
            Engine.Frames(20);
            Assert.True(go.activeSelf);

            var killer = new GameObject("Pit");
            killer.AddComponent<BoxCollider2D>().isTrigger = true;
            var rule = killer.AddComponent<DestroyObjectWithTagOnTrigger2DEnter>();
            rule.tag = "Enemy";
            rule.layer = LayerMask.GetMask("Enemy");
            // Each body has a collider and a kinematic Rigidbody2D, and it sits at the origin with
            // the pit, so it overlaps the trigger and gets enter events.
            System.Func<string, string, GameObject> Body = (tag, layer) =>
            {
                var b = new GameObject(tag) { tag = tag, layer = LayerMask.NameToLayer(layer) };
                b.AddComponent<BoxCollider2D>();
                b.AddComponent<Rigidbody2D>().isKinematic = true;
                return b;
            };
            var enemy = Body("Enemy", "Enemy");
            var wrongLayer = Body("Enemy", "Default");
            var player = Body("Player", "Enemy");
            Engine.Frames(3);
            // Only the body with both the Enemy tag and the Enemy layer is destroyed.
            Assert.True(enemy == null);
            Assert.False(wrongLayer == null);
            Assert.False(player == null);
        }
    }
}
