using CrossingSouls;
using UnityEngine;
using Xunit;

namespace Tests.Enemies
{
    public class BombTests : EngineTest
    {
        // A bomb prefab: the entity with its Animator and the "VFX" sprite it shows when it blows.
        static T Bomb<T>(Vector2 at, float distance, float warning, GameObject explosion = null) where T : Bomb
        {
            var go = World.Entity("Bomb", at, 0, typeof(Animator));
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
            var bomb = Bomb<Bomb>(World.Center(3, 1), 1f, 2f, World.Off("Explosion"));
            Engine.Frames(5);
            Assert.False(bomb.animator.GetBool("Warning"));

            hero.transform.position = World.Center(4, 1);
            Engine.Frames(2);
            Assert.True(bomb.animator.GetBool("Warning"));

            bomb.animator.Play("Warning"); // the animator's part: the trigger's transition, then the clip runs out
            Engine.Frames(65);
            Assert.False(bomb.transform.Find("Shadow").gameObject.activeSelf);
            Assert.True(bomb.transform.Find("VFX").gameObject.activeSelf);
            Assert.Contains(Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("Explosion") && t.gameObject.activeInHierarchy);
            Engine.Frames(60 * 11);
            Assert.True(bomb == null);
        }

        [Fact]
        public void APlayerBombWarnsAfterItsTimeAndACutsceneRemovesItUnexploded()
        {
            World.Playing();
            World.Map(10, 4);
            Tests.World.WorldKit.MakeHero(World.Center(8, 1));
            var bomb = Bomb<PlayerBomb>(World.Center(3, 1), 0f, .5f);
            Engine.Frames(40);
            Assert.True(bomb.animator.GetBool("Warning"));

            typeof(GameManager).GetMethod("StateChanged", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(GameManager.Instance, new object[] { GameManager.States.InGameCutscene });
            Engine.Frame();
            Assert.True(bomb == null);
        }
    }
}
