/*
 * Checks that a totem hand's saved data restores its open pose into another instance, and restores
 * its used sprite only once OnUse has run.
 */
using CrossingSouls;
using UnityEngine;
using VoxelBusters.RuntimeSerialization;
using Xunit;
using static Tests.World.WorldKit;

namespace Tests.World
{
    public class TotemHandTests : EngineTest
    {
        /// <summary>
        /// Returns an active totem whose animator goes from Closed to Open after one second and
        /// whose used sprite is the given one.
        /// </summary>
        static TotemHand Totem(string name, Sprite used)
        {
            var totem = Tests.Levels.PassageTests.Interactive<TotemHand>(name, Vector2.zero);
            var controller = new RuntimeAnimatorController();
            foreach (string s in new[] { "Closed", "Open" }) controller.AddState(s, new AnimationClip { length = 1f });
            controller.AddExitTransition("Closed", "Open");                       // the hand opens after its closed clip
            totem.GetComponent<Animator>().runtimeAnimatorController = controller;
            totem.useSprite = true;
            totem.sprite = used;
            totem.gameObject.SetActive(true);
            return totem;
        }

        [Fact]
        public void Totem_hand_loads_its_pose_whether_used_or_not_and_its_used_sprite()
        {
            GameState(GameManager.States.Playing);
            Hud();
            Sprite used = Picture();
            var first = Totem("Totem1", used);
            Engine.Frames(65);                                            // its closed clip, then its open pose
            Assert.True(first.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Open"));

            var second = Totem("Totem2", used);
            // Loaded before any frame has run, the copy jumps straight to Open, and the unused
            // original leaves its sprite other than the used one.
            RSManager.DeserializeData(RSManager.Serialize(first), null, second);
            Assert.True(second.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Open"));
            Assert.NotSame(used, second.transform.Find("Sprite").GetComponent<SpriteRenderer>().sprite);

            // Using the first totem before saving makes the next load show the used sprite.
            first.OnUse();
            var third = Totem("Totem3", used);
            RSManager.DeserializeData(RSManager.Serialize(first), null, third);
            Assert.Same(used, third.transform.Find("Sprite").GetComponent<SpriteRenderer>().sprite);
        }
    }
}
