/*
 * Checks objects the hero uses by standing in their area and calling Interact, after setting up
 * the input and HUD helpers. The lamp test also round-trips the used lamp through RSManager
 * serialization into a second lamp, to show that the swapped sprite survives a load. The poster
 * test reads SerializedManager's private static registry by reflection to confirm the achievement
 * registered under its unique ID. The totem test follows the checkpoint's particle systems and
 * animator flag as the hero comes and goes.
 */
using System.Collections.Generic;
using CrossingSouls;
using CrossingSouls.SaveSystem;
using UnityEngine;
using UnityEngine.Events;
using VoxelBusters.RuntimeSerialization;
using Xunit;
using static Tests.World.WorldKit;
using static Tests.Levels.PassageTests;

namespace Tests.World
{
    public class InteractiveTests : EngineTest
    {
        [Fact]
        public void Event_object_used_once_swaps_its_sprite_wakes_another_object_and_fires_its_event()
        {
            GameState(GameManager.States.Playing);
            PlayerInput();
            Hud();
            var hero = MakeHero(new Vector2(10, 10));
            var other = new GameObject("Hidden");
            other.SetActive(false);
            var lamp = Interactive<InteractiveObjectEvent>("Lamp", Vector2.zero);
            var lit = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
            int fired = 0;
            lamp.useSprite = true;
            lamp.sprite = lit;
            lamp.activeOther = true;
            lamp.otherInteractive = other;
            lamp.useUnityEvent = true;
            lamp.unityEvent = new UnityEvent();
            lamp.unityEvent.AddListener(() => fired++);
            // onlyOnce is written by reflection. With it on, the second Interact below leaves the
            // event count at 1.
            Set(lamp, "onlyOnce", true);
            lamp.gameObject.SetActive(true);
            Engine.Frame();

            MoveHero(hero, Vector2.zero);
            // Two frames let the area trigger register the hero before canInteract is checked.
            Engine.Frames(2);
            Assert.True(lamp.canInteract);
            Interact();
            Assert.Same(lit, lamp.transform.Find("Sprite").GetComponent<SpriteRenderer>().sprite);
            Assert.True(other.activeSelf);
            Assert.Equal(1, fired);

            Engine.Frames(2);
            Interact();
            Assert.Equal(1, fired);

            // The used lamp is serialized and loaded into lamp2, which was given the same lit
            // sprite but never used. After loading, lamp2 shows that sprite.
            var saved = RSManager.Serialize(lamp);
            var lamp2 = Interactive<InteractiveObjectEvent>("Lamp2", new Vector2(30, 30));
            lamp2.useSprite = true;
            lamp2.sprite = lit;
            lamp2.gameObject.SetActive(true);
            RSManager.DeserializeData(saved, null, lamp2);
            Assert.Same(lit, lamp2.transform.Find("Sprite").GetComponent<SpriteRenderer>().sprite);
        }

        [Fact]
        public void Using_an_object_unlocks_its_sibling_achievement_and_the_flag_is_registered_for_saves()
        {
            GameState(GameManager.States.Playing);
            PlayerInput();
            Hud();
            // The GameManager's private achievement controller is replaced with an AchivementEmpty
            // before the poster is used.
            Set(GameManager.Instance, "_achivementController", new AchivementEmpty());
            var hero = MakeHero(new Vector2(10, 10));
            var poster = Interactive<InteractiveObjectEvent>("Poster", Vector2.zero);
            var achievement = poster.gameObject.AddComponent<InteractiveAchivement>();
            Set(achievement, "_uniqueID", "poster-achievement");
            poster.gameObject.SetActive(true);
            // Activating the poster registered the achievement under its unique ID. Removing the
            // entry afterwards keeps the static dictionary from holding it once this test ends.
            var registered = (Dictionary<string, IRuntimeSerializable>)typeof(SerializedManager)
                .GetField("objectsInScene", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            Assert.Same(achievement, registered["poster-achievement"]);
            registered.Remove("poster-achievement");

            MoveHero(hero, Vector2.zero);
            Engine.Frames(2);
            Interact();
            // Using the poster stores a PlayerPrefs string whose key and value are both the
            // object's name, and it marks the sibling achievement activated.
            Assert.Equal("Poster", PlayerPrefs.GetString("Poster"));
            Assert.True((bool)Get(achievement, "_activated"));
        }
    
        [Fact]
        public void Checkpoint_totem_lights_up_and_offers_to_save_while_the_hero_is_near()
        {
            GameState(GameManager.States.Playing);
            PlayerInput();
            Hud();
            var hero = MakeHero(new Vector2(10, 10));
            GameObject go = Placed("Totem", Vector2.zero, new Vector2(1, 1));
            var area = new GameObject("InteractiveArea");
            area.AddComponent<BoxCollider2D>().isTrigger = true;
            area.transform.SetParent(go.transform, false);
            var totem = go.AddComponent<CheckPoint>();
            totem.ON = new GameObject("ON").AddComponent<ParticleSystem>();
            totem.OFF = new GameObject("OFF").AddComponent<ParticleSystem>();
            go.SetActive(true);
            // Right after activation, before any frame runs, the OFF particles are already
            // playing.
            Assert.True(totem.OFF.isPlaying);

            // Entering lights the totem: ON plays, OFF stops, IsInside is set and canInteract
            // turns true. Leaving reverses these.
            MoveHero(hero, Vector2.zero);
            Engine.Frames(3);
            Assert.True(totem.canInteract);
            Assert.True(go.GetComponent<Animator>().GetBool("IsInside"));
            Assert.True(totem.ON.isPlaying);
            Assert.False(totem.OFF.isPlaying);

            MoveHero(hero, new Vector2(10, 10));
            Engine.Frames(3);
            Assert.False(totem.canInteract);
            Assert.False(go.GetComponent<Animator>().GetBool("IsInside"));
            Assert.True(totem.OFF.isPlaying);
        }
    }
}
