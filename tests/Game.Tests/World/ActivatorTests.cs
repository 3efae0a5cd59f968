/*
 * Drives the activation chain of pressure plates, switches, a lever and an altar against Furniture
 * targets in a stepped engine. The plate and switch helpers build their object, add the activator,
 * wire its activables with Wire and only then activate it, so the component wakes already wired.
 * Tests press plates by moving the hero or dropping a box, and hit switches through SendMessage
 * attacks whose attacker tag and level decide whether the switch reacts. Switch and altar state is
 * round-tripped through RSManager serialisation into fresh copies.
 */
using CrossingSouls;
using CrossingSouls.HazardsV2;
using CrossingSouls.Combat;
using Activator = CrossingSouls.HazardsV2.Activator;
using UnityEngine;
using Xunit;
using static Tests.World.WorldKit;

namespace Tests.World
{
    public class ActivatorTests : EngineTest
    {
        /// <summary>
        /// Wiring comes before SetActive(true): Unity defers Awake on an inactive object until it
        /// is activated, so the plate starts with its activables already set.
        /// </summary>
        static T Plate<T>(string name, Vector2 at, params Activable[] activables) where T : PressurePlates
        {
            GameObject go = Placed(name, at, new Vector2(1, 1));
            go.AddComponent<Animator>();
            T plate = go.AddComponent<T>();
            Wire(plate, activables);
            go.SetActive(true);
            return plate;
        }

        /// <summary>
        /// A loose object tagged Pushable on the InteractiveArea layer with a trigger collider; the
        /// listener test expects it alone to hold a plate down.
        /// </summary>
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
            var hero = MakeHero(new Vector2(10, 10));
            Furniture door = Furniture("Door");
            var plate = Plate<LivingPressurePlate>("Plate", Vector2.zero, door);
            // One frame lets the plate settle while the hero is 10 units away, so the door starts
            // closed.
            Engine.Frame();
            Assert.False(door.isActive);

            MoveHero(hero, Vector2.zero);
            Engine.Frames(2);
            Assert.True(plate.isActive);
            Assert.True(door.isActive);
            // The door's own Animator Open bool is expected to follow its active state.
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
            var hero = MakeHero(new Vector2(10, 10));
            Furniture door = Furniture("Door");
            var plateA = Plate<LivingPressurePlate>("PlateA", Vector2.zero);
            var plateB = Plate<LivingPressurePlate>("PlateB", new Vector2(5, 0));
            var listenerGo = new GameObject("Listener");
            // The listener object stays inactive until Wire has given it both its targets and its
            // source plates, so its Awake sees both.
            listenerGo.SetActive(false);
            var listener = listenerGo.AddComponent<ActivatorListener>();
            Wire(listener, new Activable[] { door }, plateA, plateB);
            listenerGo.SetActive(true);
            Engine.Frame();

            // The box presses plate B only; with plate A still up, the listener must keep the door
            // closed.
            Box(new Vector2(5, 0));
            Engine.Frames(2);
            Assert.True(plateB.isActive);
            Assert.False(door.isActive);

            MoveHero(hero, Vector2.zero);
            Engine.Frames(2);
            Assert.True(door.isActive);

            // Leaving plate A while the box still holds B must close the door again: one released
            // source is enough.
            MoveHero(hero, new Vector2(10, 10));
            Engine.Frames(2);
            Assert.False(plateA.isActive);
            Assert.False(door.isActive);
        }

        /// <summary>
        /// A tiny placed body at (20, 20) whose tag and level are what the switches compare;
        /// ConfigureAttack takes the returned ObjectWorldPosition as the attacker.
        /// </summary>
        static ObjectWorldPosition Attacker(string tag, int level)
        {
            GameObject go = Placed("Attacker", new Vector2(20, 20), new Vector2(0.1f, 0.1f), level);
            go.tag = tag;
            go.SetActive(true);
            return go.GetComponent<ObjectWorldPosition>();
        }

        /// <summary>
        /// Same build order as Plate, with the object named after the activator type.
        /// </summary>
        static T Switch<T>(params Activable[] activables) where T : Activator
        {
            GameObject go = Placed(typeof(T).Name, Vector2.zero, new Vector2(1, 1));
            go.AddComponent<Animator>();
            T sw = go.AddComponent<T>();
            Wire(sw, activables);
            go.SetActive(true);
            return sw;
        }

        [Fact]
        public void Floor_switch_toggles_on_hits_from_its_level_and_tells_the_attacker()
        {
            GameState(GameManager.States.Playing);
            Furniture door = Furniture("Door");
            var sw = Switch<SwitcherFloor>(door);
            Engine.Frame();
            int accepted = 0;
            var hit = new AttackInfo();
            // The callback counts how often the switch accepts this hit; the level-0 Player
            // attacker is the one it should accept.
            hit.ConfigureAttack(Attacker("Player", 0), Vector2.right, (r, a) => accepted++, null);

            sw.gameObject.SendMessageUpwards("TakeDamage", hit);
            Assert.True(door.isActive);
            Assert.Equal(1, accepted);

            var high = new AttackInfo();
            // A level-2 attacker with no callback: the door staying open shows the hit was ignored
            // rather than toggling the switch off.
            high.ConfigureAttack(Attacker("Player", 2), Vector2.right);
            sw.gameObject.SendMessageUpwards("TakeDamage", high);
            Assert.True(door.isActive);

            // Reusing the level-0 hit toggles the switch back off.
            sw.gameObject.SendMessageUpwards("TakeDamage", hit);
            Assert.False(door.isActive);
        }

        [Fact]
        public void Energy_switch_shot_by_a_projectile_turns_off_after_its_time()
        {
            GameState(GameManager.States.Playing);
            Furniture door = Furniture("Door");
            var sw = Switch<EnergySwitcherWall>(door);
            // The 70-frame wait below must outlast this one-second deactiveTime; a different frame
            // step would break that wait.
            sw.deactiveTime = 1f;
            Engine.Frame();

            var punch = new AttackInfo();
            // A Player-tagged punch must not turn the energy switch on; only the Projectile-tagged
            // shot below does, and that shot also makes the switch untargetable.
            punch.ConfigureAttack(Attacker("Player", 0), Vector2.right);
            sw.gameObject.SendMessage("TakeInteraction", punch);
            Assert.False(door.isActive);

            var shot = new AttackInfo();
            shot.ConfigureAttack(Attacker("Projectile", 0), Vector2.right);
            sw.gameObject.SendMessage("TakeInteraction", shot);
            Assert.True(door.isActive);
            Assert.True(sw.UnableToTarget);

            Engine.Frames(70);
            Assert.False(sw.isActive);
            Assert.False(door.isActive);
        }

        [Fact]
        public void Switches_keep_their_played_cinematic_across_a_save()
        {
            GameState(GameManager.States.Playing);
            var floor = Switch<SwitcherFloor>();
            var energy = Switch<EnergySwitcherWall>();
            // Both cinematics are marked as launched before serialising; fresh switches
            // deserialised from that data must report the same flag.
            floor.cinematicActivable.IsCinemactiLaunched = true;
            energy.cinematicActivable.IsCinemactiLaunched = true;
            string floorData = VoxelBusters.RuntimeSerialization.RSManager.Serialize(floor);
            string energyData = VoxelBusters.RuntimeSerialization.RSManager.Serialize(energy);

            var floor2 = Switch<SwitcherFloor>();
            var energy2 = Switch<EnergySwitcherWall>();
            VoxelBusters.RuntimeSerialization.RSManager.DeserializeData(floorData, null, floor2);
            VoxelBusters.RuntimeSerialization.RSManager.DeserializeData(energyData, null, energy2);
            Assert.True(floor2.cinematicActivable.IsCinemactiLaunched);
            Assert.True(energy2.cinematicActivable.IsCinemactiLaunched);
        }
    
        [Fact]
        public void Wall_lever_toggles_on_interact_and_its_chain_listener_follows()
        {
            GameState(GameManager.States.Playing);
            PlayerInput();
            Hud();
            var hero = MakeHero(new Vector2(10, 10));
            Furniture door = Furniture("Door");
            Furniture gate = Furniture("Gate");
            GameObject go = Placed("Lever", Vector2.zero, new Vector2(1, 1));
            go.AddComponent<Animator>();
            var area = new GameObject("InteractiveArea");
            area.AddComponent<BoxCollider2D>().isTrigger = true;
            area.transform.SetParent(go.transform, false);
            var lever = go.AddComponent<SwitcherWall>();
            Wire(lever, new Activable[] { door });
            // onlyOnce is cleared before activation because the last step expects a second
            // interaction to switch the door and gate back off.
            lever.cinematicActivable.onlyOnce = false;
            go.SetActive(true);
            var listenerGo = new GameObject("Listener");
            listenerGo.SetActive(false);
            var listener = listenerGo.AddComponent<ActivatorListener>();
            // The listener's only source is the lever, so the gate should track the lever's state
            // exactly.
            Wire(listener, new Activable[] { gate }, lever);
            listenerGo.SetActive(true);
            Engine.Frame();

            // With the hero still at (10, 10), outside the lever's area, this interaction must
            // change nothing.
            Interact();
            Assert.False(door.isActive);

            MoveHero(hero, Vector2.zero);
            Engine.Frames(2);
            Assert.True(lever.canInteract);
            Interact();
            Assert.True(door.isActive);
            Assert.True(gate.isActive);

            // Two frames pass before the second interaction, which then closes the door and,
            // through the listener, the gate.
            Engine.Frames(2);
            Interact();
            Assert.False(door.isActive);
            Assert.False(gate.isActive);
        }
    
        /// <summary>
        /// Builds the altar inactive with the given number of offerings, spaced 3 units apart along
        /// y = 5, each with its own InteractiveArea trigger, and activates it only once the item
        /// list is filled.
        /// </summary>
        static MainPlatformActivator Altar(int items)
        {
            var go = new GameObject("Altar");
            go.SetActive(false);
            // Its controller: InitPlatform plays the clip whose last frame's event arms the next item.
            go.AddComponent<Animator>().runtimeAnimatorController = EndsWithEvent("PlatformIdle", "InitPlatform", 0.25f, "Next");
            go.AddComponent<AudioSource>();
            var altar = go.AddComponent<MainPlatformActivator>();
            // The altar is wired with no activables; only its items matter here.
            Wire(altar, new Activable[0]);
            altar.itemsToActivate = new System.Collections.Generic.List<ItemPlatformActivator>();
            for (int i = 0; i < items; i++)
            {
                GameObject item = Placed("Offering" + i, new Vector2(3 * i, 5), new Vector2(1, 1));
                item.AddComponent<Animator>();
                item.AddComponent<AudioSource>();
                var area = new GameObject("InteractiveArea");
                area.AddComponent<BoxCollider2D>().isTrigger = true;
                area.transform.SetParent(item.transform, false);
                altar.itemsToActivate.Add(item.AddComponent<ItemPlatformActivator>());
                item.SetActive(true);
            }
            go.SetActive(true);
            return altar;
        }

        /// <summary>
        /// An item counts as armed when its InteractiveArea collider is enabled, so it can take an
        /// offering.
        /// </summary>
        static bool Armed(ItemPlatformActivator item)
        {
            return item.transform.Find("InteractiveArea").GetComponent<Collider2D>().enabled;
        }

        [Fact]
        public void Altar_loads_a_save_made_before_its_first_offering_or_with_its_last_one_pending()
        {
            GameState(GameManager.States.Playing);
            var altar = Altar(2);
            // The first save is taken right after InitPlatform, before the clip's end event has
            // armed the first item.
            altar.InitPlatform();
            string beforeFirst = VoxelBusters.RuntimeSerialization.RSManager.Serialize(altar);
            // Twenty frames are expected to let the 0.25-second clip reach its end event and arm
            // item 0.
            Engine.Frames(20);
            Assert.True(Armed(altar.itemsToActivate[0]));
            altar.itemsToActivate[0].OnFinish();                          // its offering made
            Assert.True(Armed(altar.itemsToActivate[1]));
            string lastPending = VoxelBusters.RuntimeSerialization.RSManager.Serialize(altar);

            var loaded = Altar(2);
            // Loading the pre-offering save leaves item 0 unarmed at first; it arms only after the
            // clip plays through again.
            VoxelBusters.RuntimeSerialization.RSManager.DeserializeData(beforeFirst, null, loaded);
            Assert.False(Armed(loaded.itemsToActivate[0]));
            Engine.Frames(20);
            Assert.True(Armed(loaded.itemsToActivate[0]));

            var pending = Altar(2);
            // Loading the later save arms item 1 at once and keeps item 0, already offered,
            // unarmed.
            VoxelBusters.RuntimeSerialization.RSManager.DeserializeData(lastPending, null, pending);
            Assert.True(Armed(pending.itemsToActivate[1]));
            Assert.False(Armed(pending.itemsToActivate[0]));
        }
    }
}
