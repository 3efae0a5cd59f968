using CrossingSouls;
using CrossingSouls.HazardsV2;
using UnityEngine;
using Xunit;
using static Tests.World.WorldKit;

namespace Tests.World
{
    public class ActivatorTests : EngineTest
    {
        static T Plate<T>(string name, Vector2 at, params Activable[] activables) where T : PressurePlates
        {
            GameObject go = Placed(name, at, new Vector2(1, 1));
            go.AddComponent<Animator>();
            T plate = go.AddComponent<T>();
            Wire(plate, activables);
            go.SetActive(true);
            return plate;
        }

        static GameObject Box(Vector2 at)
        {
            var go = new GameObject("Box");
            go.tag = "Pushable";
            go.layer = LayerMask.NameToLayer("InteractiveArea");
            go.transform.position = at;
            go.AddComponent<BoxCollider2D>().isTrigger = true;
            return go;
        }

        [Fact]
        public void Plate_opens_its_furniture_while_pressed()
        {
            GameState(GameManager.States.Playing);
            var hero = Hero(new Vector2(10, 10));
            Furniture door = Furniture("Door");
            var plate = Plate<LivingPressurePlate>("Plate", Vector2.zero, door);
            Engine.Frame();
            Assert.False(door.isActive);

            MoveHero(hero, Vector2.zero);
            Engine.Frames(2);
            Assert.True(plate.isActive);
            Assert.True(door.isActive);
            Assert.True(door.GetComponent<Animator>().GetBool("Open"));

            MoveHero(hero, new Vector2(10, 10));
            Engine.Frames(2);
            Assert.False(plate.isActive);
            Assert.False(door.isActive);
        }

        [Fact]
        public void Listener_opens_only_when_every_source_plate_is_pressed_and_closes_when_one_is_released()
        {
            GameState(GameManager.States.Playing);
            var hero = Hero(new Vector2(10, 10));
            Furniture door = Furniture("Door");
            var plateA = Plate<LivingPressurePlate>("PlateA", Vector2.zero);
            var plateB = Plate<LivingPressurePlate>("PlateB", new Vector2(5, 0));
            var listenerGo = new GameObject("Listener");
            listenerGo.SetActive(false);
            var listener = listenerGo.AddComponent<ActivatorListener>();
            Wire(listener, new Activable[] { door }, plateA, plateB);
            listenerGo.SetActive(true);
            Engine.Frame();

            Box(new Vector2(5, 0));
            Engine.Frames(2);
            Assert.True(plateB.isActive);
            Assert.False(door.isActive);

            MoveHero(hero, Vector2.zero);
            Engine.Frames(2);
            Assert.True(door.isActive);

            MoveHero(hero, new Vector2(10, 10));
            Engine.Frames(2);
            Assert.False(plateA.isActive);
            Assert.False(door.isActive);
        }
    }
}
