/*
 * Checks that a DuatPressurePlate wired to a door presses only for a Duat hero. A hero of the
 * default realm standing on it does nothing, and once the same hero's Realm turns to Duat, with no
 * movement, the plate and the door both become active.
 */
using CrossingSouls;
using CrossingSouls.HazardsV2;
using UnityEngine;
using Xunit;
using static Tests.World.WorldKit;

namespace Tests.World
{
    public class DuatPlateTests : EngineTest
    {
        [Fact]
        public void Duat_plate_is_pressed_by_a_Duat_hero_only()
        {
            GameState(GameManager.States.Playing);
            var hero = MakeHero(new Vector2(10, 10));
            Furniture door = Furniture("Door");
            GameObject go = Placed("DuatPlate", Vector2.zero, new Vector2(1, 1));
            Drawn(Child(go, "Sprite"));
            go.AddComponent<Animator>();
            var plate = go.AddComponent<DuatPressurePlate>();
            Wire(plate, new Activable[] { door });
            go.SetActive(true);
            Engine.Frame();

            MoveHero(hero, Vector2.zero);
            Engine.Frames(2);
            Assert.False(door.isActive);
            // The hero never leaves the plate, so the press comes from the realm change alone.
            hero.Realm = Realms.Duat;
            Engine.Frames(2);
            Assert.True(plate.isActive);
            Assert.True(door.isActive);
        }
    }
}
