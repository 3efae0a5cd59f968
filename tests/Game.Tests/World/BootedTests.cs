/*
 * World tests that need the game fully booted: each test first calls PlayFirstLevel, builds
 * objects at the hero's interactive area, then steps engine frames so their triggers and updates
 * run. The pickup test reads inventory slot counts. The autosave test reads GameManager's private
 * _tempAutosaveSlot through Get to tell whether a save happened. The checkpoint test needs
 * CheckpointDialogues called after booting, because it adds the conversation the checkpoint is
 * expected to start. The laser test compares the hero's health before and after.
 */
using System;
using CrossingSouls;
using CrossingSouls.GUI;
using CrossingSouls.GUI.Inventory;
using CrossingSouls.Player;
using UnityEngine;
using PixelCrushers.DialogueSystem;
using Xunit;
using static Tests.World.WorldKit;
using static Tests.Start.StartTests;

namespace Tests.World
{
    /// <summary>World jobs that reach the inventory or the save system: run in the host's first level, booted as the host does.</summary>
    public class BootedTests : EngineTest
    {
        /// <summary>
        /// Boots through NewGame and returns whatever PlayerManager reports as the active
        /// character; internal and static so other test classes can start from the same booted
        /// state.
        /// </summary>
        internal static CharacterManager PlayFirstLevel()
        {
            NewGame();
            return PlayerManager.Instance.ActiveCharacter;
        }

        [Fact]
        public void Pickup_adds_its_item_to_the_inventory_and_goes_away()
        {
            CharacterManager hero = PlayFirstLevel();
            var potion = BootedPropTests.NewItem<HealthItem>("Potion", 0);

            var go = new GameObject("Potion pickup");
            // Kept inactive while its children, collider and private fields are set, so the
            // CollectibleItem first runs with item and amount already in place.
            go.SetActive(false);
            // Placed on the hero's interactive area so the trigger overlaps the hero as soon as it
            // is enabled.
            go.transform.position = hero.Parent.InteractiveArea.transform.position;
            new GameObject("Sprite").transform.SetParent(go.transform, false);
            new GameObject("Shadow").transform.SetParent(go.transform, false);
            go.AddComponent<BoxCollider2D>().isTrigger = true;
            var pickup = go.AddComponent<CollectibleItem>();
            Set(pickup, "item", potion);
            Set(pickup, "amount", 2);
            // Cloned while the original is still inactive, so the copy also stays inactive and out
            // of play until it is enabled further down.
            var spare = GameObject.Instantiate(go);                      // a second pickup, for later
            go.SetActive(true);
            Engine.Frames(3);

            // Unity's overloaded == reports a destroyed object as null, so this passes once the
            // pickup has removed itself.
            Assert.True(go == null);
            // Slot (0, 0) now holds the two potions the pickup carried.
            Assert.Equal(2, GUIController.InventaryController.GetSlot<ItemSlot>(0, 0).Quantity);
            // A full stack (10) refuses the item: the pickup stays, to be taken later.
            Assert.True(GUIController.InventaryController.AddItem(potion, 8));
            spare.SetActive(true);
            Engine.Frames(3);
            Assert.True(spare != null);
            // The count is still 10, so the spare pickup added nothing.
            Assert.Equal(10, GUIController.InventaryController.GetSlot<ItemSlot>(0, 0).Quantity);
        }
    
        [Fact]
        public void Autosave_trigger_saves_once_when_the_hero_first_walks_in()
        {
            CharacterManager hero = PlayFirstLevel();
            var manager = GameManager.SerializedManager;
            // Only the reference is kept; Assert.NotSame below detects a save by the slot object
            // being replaced, not by its contents.
            object before = Get(manager, "_tempAutosaveSlot");

            var go = new GameObject("AutoCheckPoint");
            go.SetActive(false);
            go.transform.position = hero.Parent.InteractiveArea.transform.position;
            go.AddComponent<BoxCollider2D>().isTrigger = true;
            var auto = go.AddComponent<AutoCheckPoint>();
            Set(auto, "_uniqueID", "autosave-corridor");
            go.SetActive(true);
            Engine.Frames(3);

            object saved = Get(manager, "_tempAutosaveSlot");
            // Both checks together show the trigger wrote a new autosave slot.
            Assert.True(manager.ExistAutoSave());
            Assert.NotSame(before, saved);
            Assert.True((bool)Get(auto, "_isUsed"));

            // The hero stays inside for ten more frames, and the same slot reference afterwards
            // shows no second save.
            Engine.Frames(10);
            Assert.Same(saved, Get(manager, "_tempAutosaveSlot"));
        }
    
        /// <summary>The database's save conversations.</summary>
        internal static void CheckpointDialogues()
        {
            // An in-memory database with a single player actor, used as both actor and conversant
            // of each conversation.
            var db = ScriptableObject.CreateInstance<DialogueDatabase>();
            db.actors.Add(new Actor(1, "Player", true));
            // Pre-incremented in the loop, so the three conversations get ids 101, 102 and 103.
            int id = 100;
            foreach (string title in new[] { "Misc/CheckPoint", "Misc/CharacterDuatCantDoIt", "Misc/LockedDoor" })
            {
                var c = new Conversation { id = ++id };
                c.Name = c.Title = title;
                Field.SetValue(c.fields, "Count", "0", FieldType.Number);
                c.ActorID = 1;
                c.ConversantID = 1;
                // Entry 0 is the root and links only to entry 1, whose text is the conversation's
                // title.
                var start = new DialogueEntry { id = 0, conversationID = id, isRoot = true };
                start.ActorID = 1;
                var line = new DialogueEntry { id = 1, conversationID = id };
                line.ActorID = 1;
                line.DialogueText = title;
                // Arguments are origin conversation, origin entry, destination conversation and
                // destination entry: entry 0 to entry 1 inside the same conversation.
                start.outgoingLinks.Add(new Link(id, 0, id, 1));
                c.dialogueEntries.Add(start);
                c.dialogueEntries.Add(line);
                db.conversations.Add(c);
            }
            // Added to the running dialogue manager, so titles such as "Misc/CheckPoint" can be
            // started by name.
            DialogueManager.AddDatabase(db);
        }

        [Fact]
        public void Checkpoint_object_opens_the_save_conversation_on_interact()
        {
            CharacterManager hero = PlayFirstLevel();
            CheckpointDialogues();
            Vector2 at = hero.Parent.InteractiveArea.transform.position;

            var point = Tests.Levels.PassageTests.Interactive<InteractiveObjectCheckPoint>("Save point", at);
            point.gameObject.SetActive(true);
            Engine.Frames(3);
            // After three frames overlapping the hero, the checkpoint must report that it can be
            // used.
            Assert.True(point.canInteract);

            // One frame after pressing E is enough for the conversation to be running.
            Press(KeyCode.E);
            Engine.Frame();
            Assert.True(DialogueManager.IsConversationActive);
            Assert.Equal("Misc/CheckPoint", DialogueManager.LastConversationStarted);
        }

        [Fact]
        public void A_laser_finds_the_hero_by_its_damage_area_and_hurts_him()
        {
            CharacterManager hero = PlayFirstLevel();
            float health = hero.CharacterHealth.CurrentHealth;
            var rail = new GameObject("Laser Horizontal");
            GameObject go = Placed("Laser", hero.Parent.PlayerWorldPosition.CurrentPosition, new Vector2(1, 1));
            go.transform.SetParent(rail.transform);
            go.AddComponent<AudioSource>();
            var laser = go.AddComponent<Laser>();
            // Both ends sit on the hero's shadow transform, so the beam has zero length and lies
            // on the hero.
            laser.pointA = laser.pointB = hero.Parent.PlayerWorldPosition.ShadowTransform;
            // An attack of 1 damage, so health must drop by exactly 1.
            laser.attackInfo = new CrossingSouls.Combat.AttackInfo(null, 1f);
            laser.hitFX = new GameObject("HitFX").AddComponent<ParticleSystem>();
            go.SetActive(true);
            Engine.Frames(3);
            Assert.Equal(health - 1f, hero.CharacterHealth.CurrentHealth);
        }
    }
}
