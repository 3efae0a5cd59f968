/*
 * Tests the bomb and the player bomb on a flat map with a hero. Bomb builds each one as an
 * inactive entity with a three-state animator, a hidden VFX sprite and its inspector fields, then
 * switches it on so it starts with them. The plain bomb waits for the hero to come within its
 * distance, warns, explodes when the warning clip ends and later destroys itself. The player bomb
 * warns on its timer alone and is removed when the game enters a cutscene.
 */
using CrossingSouls;
using UnityEngine;
using Xunit;

namespace Tests.Enemies
{
    public class BombTests : EngineTest
    {
        // A bomb prefab: the entity with its Animator and the "VFX" sprite it shows when it blows. Its controller: Idle,
        // Warning (a 1 s clip) on the "Warning" trigger, then Explode on the "Explode" trigger.
        static T Bomb<T>(Vector2 at, float distance, float warning, GameObject explosion = null) where T : Bomb
        {
            var go = World.Entity("Bomb", at, 0, typeof(Animator));
            var controller = new RuntimeAnimatorController();
            controller.AddState("Idle");
            controller.AddState("Warning", new AnimationClip { name = "Warning", length = 1f });
            controller.AddState("Explode", new AnimationClip { name = "Explode", length = .5f });
            controller.AddTransition("Idle", "Warning", "Warning", true);
            controller.AddTransition("Warning", "Explode", "Explode", true);
            go.GetComponent<Animator>().runtimeAnimatorController = controller;
            World.Off("VFX", go.transform).AddComponent<SpriteRenderer>();
            var bomb = go.AddComponent<T>();
            Inspector.Set(bomb, "distanceToExplode", distance);
            Inspector.Set(bomb, "timeToWarning", warning);
            Inspector.Set(bomb, "explosionParticles", explosion);
            go.SetActive(true);
            return bomb;
        }

        [Fact]
        public void ABombWarnsWhenThePlayerComesNearExplodesAtTheEndOfItsWarningAndGoesAway()
        {
            World.Playing();
            World.Map(10, 4);
            var hero = Tests.World.WorldKit.MakeHero(World.Center(8, 1));
            // Distance 1 and a 2 s warning; the hero starts five cells away, too far to set it
            // off.
            var bomb = Bomb<Bomb>(World.Center(3, 1), 1f, 2f, World.Off("Explosion"));
            Engine.Frames(5);
            Assert.False(bomb.animator.GetBool("Warning"));

            // One cell from the bomb, within distance 1, the hero starts the warning.
            hero.transform.position = World.Center(4, 1);
            Engine.Frames(2);
            Assert.True(bomb.animator.GetCurrentAnimatorStateInfo(0).IsName("Warning")); // the trigger's transition

            Engine.Frames(60); // the clip runs out
            // Exploded: the shadow is off, the VFX sprite is on, and an active copy of the
            // explosion object exists.
            Assert.False(bomb.transform.Find("Shadow").gameObject.activeSelf);
            Assert.True(bomb.transform.Find("VFX").gameObject.activeSelf);
            Assert.Contains(Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("Explosion") && t.gameObject.activeInHierarchy);
            // 660 frames later the bomb object has been destroyed, which Unity's == null
            // comparison reports.
            Engine.Frames(60 * 11);
            Assert.True(bomb == null);
        }

        [Fact]
        public void APlayerBombWarnsAfterItsTimeAndACutsceneRemovesItUnexploded()
        {
            World.Playing();
            World.Map(10, 4);
            Tests.World.WorldKit.MakeHero(World.Center(8, 1));
            // With distance 0, nearness never sets it off; only the .5 s timer does, within 40
            // frames.
            var bomb = Bomb<PlayerBomb>(World.Center(3, 1), 0f, .5f);
            Engine.Frames(40);
            Assert.True(bomb.animator.GetCurrentAnimatorStateInfo(0).IsName("Warning"));

            // GameManager's private StateChanged is invoked directly with the cutscene state, as a
            // real state change would.
            typeof(GameManager).GetMethod("StateChanged", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(GameManager.Instance, new object[] { GameManager.States.InGameCutscene });
            Engine.Frame();
            // One frame later the bomb is destroyed without having exploded.
            Assert.True(bomb == null);
        }
    }
}
