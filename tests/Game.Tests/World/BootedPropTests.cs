/*
 * Tests first-level props in the fully booted game, where PlayFirstLevel provides the hero, the
 * GUI inventory, the camera and the dialogue system. Prop builds its object inactive at (40, 40),
 * away from the hero. Near then moves it onto the hero's interactive area, and Press uses it,
 * stepping a frame after each key. Assertions read back inventory slots, the game state, animator
 * bools, the dialogue system's last conversation and ProCamera2DShake's constant shake. Some tests
 * then load scenes or the main menu to check what survives.
 */
using CrossingSouls;
using CrossingSouls.GUI;
using CrossingSouls.GUI.Inventory;
using CrossingSouls.HazardsV2;
using CrossingSouls.Player;
using Com.LuisPedroFonseca.ProCamera2D;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;
using static Tests.World.WorldKit;
using static Tests.World.BootedTests;
using static Tests.Start.StartTests;

namespace Tests.World
{
    /// <summary>Props of the first level that reach the inventory, the GUI or the camera, in the booted game.</summary>
    public class BootedPropTests : EngineTest
    {
        /// <summary>
        /// Steps one frame after the key so its effect is visible to the next check.
        /// </summary>
        static void Press(KeyCode key) { Tests.Start.StartTests.Press(key); Engine.Frame(); }

        /// <summary>
        /// The active character's InteractiveArea position, where a prop must stand to be within
        /// the hero's reach.
        /// </summary>
        static Vector2 HeroSpot { get { return PlayerManager.Instance.ActiveCharacter.Parent.InteractiveArea.transform.position; } }

        /// <summary>
        /// Three frames let the trigger contact between the prop and the hero register before any
        /// key is pressed.
        /// </summary>
        static void Near(GameObject go) { go.transform.position = HeroSpot; Engine.Frames(3); }

        // A prop: body, "Shadow", "Sprite", trigger "InteractiveArea", a solid "Collider" aside, an "Idle" animator.
        static GameObject Prop(string name, float clip = 0.5f)
        {
            GameObject go = Body(Child(null, name, false, typeof(ObjectWorldPosition), typeof(AudioSource)));
            go.transform.position = new Vector2(40, 40);
            Child(go, "Shadow");
            Drawn(Child(go, "Sprite"));
            Child(go, "InteractiveArea", true, typeof(BoxCollider2D)).GetComponent<BoxCollider2D>().isTrigger = true;
            Child(go, "Collider", true, typeof(BoxCollider2D)).transform.localPosition = new Vector3(0, 5);
            Animated(go, clip, "Idle");
            return go;
        }

        /// <summary>
        /// Builds a stackable item whose name and nameCode are the same, placed in the given slot
        /// of the Inventary tab.
        /// </summary>
        internal static T NewItem<T>(string name, int slot) where T : Item
        {
            var item = ScriptableObject.CreateInstance<T>();
            item.name = item.nameCode = name;
            item.itemPosition = new ItemPosition(ItemPosition.TabsEnum.Inventary, slot);
            item.stackeable = true;
            return item;
        }

        /// <summary>
        /// Quantity in inventory slot (0, 0), where NewItem puts the potion.
        /// </summary>
        static int Potions { get { return GUIController.InventaryController.GetSlot<ItemSlot>(0, 0).Quantity; } }

        [Fact]
        public void Chest_opens_and_gives_its_item_halfway_through()
        {
            PlayFirstLevel();
            GameObject go = Prop("Chest");
            var chest = go.AddComponent<Coffer>();
            chest.item = NewItem<HealthItem>("Potion", 0);
            go.SetActive(true);
            Engine.Frames(2);

            Near(go);
            Assert.True(chest.canInteract);
            // E sets the chest's Open bool at once, but the potion reaches the inventory only
            // between the 10th and the 25th frame after the press.
            Press(KeyCode.E);
            Assert.True(go.GetComponent<Animator>().GetBool("Open"));
            Engine.Frames(10);
            Assert.Equal(0, Potions);
            Engine.Frames(15);
            Assert.Equal(1, Potions);
            // The item's popup holds play until Accept, once its show animation has played.
            Assert.Equal(GameManager.States.IngameMenu, GameManager.State);
            // Thirty frames let the popup's show animation finish before Space accepts it.
            Engine.Frames(30);
            Press(KeyCode.Space);
            Assert.Equal(GameManager.States.Playing, GameManager.State);

            // A full stack (10) refuses the item: that chest stays closed, to be opened later.
            Assert.True(GUIController.InventaryController.AddItem(chest.item, 9));
            GameObject go2 = Prop("Chest2");
            var full = go2.AddComponent<Coffer>();
            full.item = chest.item;
            go2.SetActive(true);
            Near(go2);
            Press(KeyCode.E);
            Engine.Frames(25);
            Assert.Equal(10, Potions);
            Assert.False((bool)Get(full, "_isOpened"));
        }

        [Fact]
        public void A_closed_item_popup_turns_its_buttons_off_and_leaves_the_menus_selection_to_their_own_entries()
        {
            PlayFirstLevel();
            GameObject go = Prop("Chest");
            go.AddComponent<Coffer>().item = NewItem<HealthItem>("Potion", 0);
            go.SetActive(true);
            Engine.Frames(2);
            Near(go);
            Press(KeyCode.E);
            // Fifty-five frames cover the chest opening and the popup showing its buttons.
            Engine.Frames(55);
            PopupNotification popup = GUIController.PopupNotification;
            Assert.True(popup.acceptBtn.gameObject.activeInHierarchy);
            Press(KeyCode.Space);
            Engine.Frames(30);                                           // its Hidden clip
            Assert.False(popup.acceptBtn.gameObject.activeSelf);
            Assert.False(popup.inventoryBtn.gameObject.activeSelf);

            // Saving both slots and waiting 300 frames gives the load menu two entries to delete.
            Lua.Run("SaveSlotLua(0); SaveSlotLua(1)");
            Engine.Frames(300);
            GameManager.SceneController.LoadLevel(Boot.MainMenuScene, false, GameManager.States.MainMenu);
            var menu = MainMenu();
            // Clicking Load Game opens the slot list; each DeleteSelected removes the selected
            // save.
            menu.panels.transform.Find("Menu/Load Game").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            var slots = menu.panels.GetComponentsInChildren<CrossingSouls.UI.SlotMenu>();
            Tests.Save.LoadGameMenuTests.DeleteSelected();
            // After the first deletion the selection moves to the remaining slot, not to one of
            // the closed popup's buttons.
            Assert.Same(slots[1].gameObject, UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);
            Tests.Save.LoadGameMenuTests.DeleteSelected();
            // With no saves left, the selection falls back to the main menu's New Game entry.
            Assert.Equal("New Game", UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.name);
            Tests.Start.StartTests.Press(KeyCode.UpArrow);               // Continue is off with no save: nothing above
            Assert.Equal("New Game", UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.name);
        }

        [Fact]
        public void Locked_door_spends_a_key_and_relocked_asks_for_one()
        {
            PlayFirstLevel();
            CheckpointDialogues();
            GameObject go = Prop("Door");
            Animated(Child(go, "Locker"), 0.25f, "Idle");
            var door = go.AddComponent<InteractiveDoors>();
            door.doorType = InteractiveDoors.DoorType.Interactive;
            door.locked = true;
            Set(door, "_keyType", InteractiveDoors.KeysEnum.Silver);
            go.SetActive(true);
            Engine.Frames(2);
            // Two silver keys go into inventory slot 20; the Dpad's silver key slot is read to
            // count them.
            Assert.True(GUIController.InventaryController.AddItem(NewItem<Item>("SilverKey", 20), 2));
            KeySlot silver = GUIController.Dpad.silver.ItemLink;

            Near(go);
            Press(KeyCode.E);
            Press(KeyCode.E);                                            // again, during the locker's clip
            // Only one key is spent although E was pressed twice.
            Assert.Equal(1, silver.Quantity);
            Assert.True(go.transform.Find("Locker").GetComponent<Animator>().GetBool("Unlock"));
            // Sixty frames cover the locker's Unlock clip, after which the door is open and no
            // longer locked.
            Engine.Frames(60);
            Assert.True(go.GetComponent<Animator>().GetBool("Open"));
            Assert.True(door.isActive && !door.locked);

            door.LockDoor(21);                                           // a gold lock now
            // After 90 frames the door is closed and locked again yet still interactable, so
            // pressing E without a gold key only starts the locked-door conversation.
            Engine.Frames(90);
            Assert.True(door.locked && !door.isActive && door.canInteract);
            Press(KeyCode.E);
            Assert.True(door.locked);
            Assert.Equal(InteractiveDoors.LOCKED_DOOR_DIALOGUE, DialogueManager.LastConversationStarted);
        }

        [Fact]
        public void Examined_objects_show_their_image_in_the_set_language()
        {
            PlayFirstLevel();
            GameObject go = Prop("Poster");
            go.AddComponent<BoxCollider2D>().isTrigger = true;
            Set(go.AddComponent<InteractiveObjectZoom>(), "image", Picture());
            go.SetActive(true);
            GameObject go2 = Prop("Letter");
            go2.AddComponent<BoxCollider2D>().isTrigger = true;
            var letter = go2.AddComponent<InteractiveObjectZoomLanguage>();
            letter.en = Picture();
            letter.fr = Picture();
            go2.SetActive(true);
            FullscreenImage screen = GUIController.FullscreenImage;

            Near(go);
            Press(KeyCode.E);
            Assert.Same(Get(go.GetComponent<InteractiveObjectZoom>(), "image"), screen.image.sprite);
            Assert.Equal(GameManager.States.IngameMenu, GameManager.State);
            screen.Hide();
            Assert.Equal(GameManager.States.Playing, GameManager.State);

            // The poster goes back to (40, 40) so only the letter is within the hero's reach.
            go.transform.position = new Vector2(40, 40);
            // With the language set to fr, the letter must show its fr image, not its en one.
            GameManager.SettingsController.Language = "fr";
            Near(go2);
            Press(KeyCode.E);
            Assert.Same(letter.fr, screen.image.sprite);
        }

        [Fact]
        public void Falling_stone_lands_with_dust_shake_and_sound()
        {
            PlayFirstLevel();
            // The stone starts one unit right of the hero with gravity 1, and the SpriteHeight of
            // 0.5 set after its first frame lifts it so that it falls.
            GameObject go = Tests.Enemies.World.Entity("Stone", HeroSpot + Vector2.right);
            GameObject vfx = Child(go.transform.Find("Sprite").gameObject, "VFX", false);
            var stone = go.AddComponent<OnLandingStone>();
            stone.shakePreset = ScriptableObject.CreateInstance<ShakePreset>();
            stone.sfx = Clip();
            go.GetComponent<CSRigidbody>().gravityScale = 1f;
            go.SetActive(true);
            Engine.Frame();
            go.GetComponent<ObjectWorldPosition>().SpriteHeight = 0.5f;
            Vector3 camera = Camera.main.transform.position;

            // Landing is detected by the VFX turning on within 3 seconds; one more frame lets the
            // shake move the camera.
            Assert.True(RunUntil(() => vfx.activeSelf, 3f));
            Engine.Frame();
            Assert.NotEqual(camera, Camera.main.transform.position);
            // The landing sound plays on a one-shot object named One Shot Clip, routed to the
            // Objects mixer group.
            var shot = GameObject.Find("One Shot Clip").GetComponent<AudioSource>();
            Assert.Same(stone.sfx, shot.clip);
            Assert.Equal("Objects", shot.outputAudioMixerGroup.name);
        }

        [Fact]
        public void Searchlight_patrols_and_shoots_a_caught_hero()
        {
            CharacterManager hero = PlayFirstLevel();
            GameObject go = Body(Child(null, "Searchlight", false, typeof(BoxCollider2D), typeof(ObjectWorldPosition)));
            go.transform.position = new Vector2(40, 40);
            go.GetComponent<BoxCollider2D>().isTrigger = true;
            Child(go, "Shadow");
            GameObject vfx = Child(go, "VFX", false);
            Child(go, "SFX", true, typeof(AudioSource));
            var light = go.AddComponent<SpotlightBehaviour>();
            // The light sweeps from (40, 40) towards (50, 0) over one second.
            Set(light, "toPosition", new Vector2(50, 0));
            Set(light, "time", 1f);
            Set(light, "attackInfo", new CrossingSouls.Combat.AttackInfo(null, 1f));
            go.SetActive(true);
            float health = hero.CharacterHealth.CurrentHealth;

            Engine.Frames(30);
            Assert.True(go.transform.position.x > 41 && go.transform.position.y == 40);
            // Setting both ends of the sweep to the hero's spot holds the light on the hero, which
            // must catch the hero within 3 frames and start a cutscene.
            Set(light, "toPosition", HeroSpot);
            Set(light, "_fromPosition", HeroSpot);
            Engine.Frames(3);
            Assert.Equal(GameManager.States.InGameCutscene, GameManager.State);
            Engine.Frames(30);
            // After 30 frames the VFX is on, and play resumes within 5 seconds with the hero one
            // health point down, matching the attack's damage of 1.
            Assert.True(vfx.activeSelf);
            Assert.True(RunUntil(() => GameManager.State == GameManager.States.Playing, 5f));
            Assert.Equal(health - 1, hero.CharacterHealth.CurrentHealth);
        }

        [Fact]
        public void Tutorial_sign_glows_once_and_opens_its_conversation()
        {
            PlayFirstLevel();
            CheckpointDialogues();
            GameObject go = Prop("Sign");
            go.AddComponent<BoxCollider2D>().isTrigger = true;
            go.GetComponent<Animator>().runtimeAnimatorController.AddState("Tutorial Signal Activate");
            var glow = Child(go, "Glow", true, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            var main = glow.main;
            // The glow and the sound both have playOnAwake off, so their playing after activation
            // comes from TutorialSign itself.
            main.playOnAwake = false;
            var sound = go.GetComponent<AudioSource>();
            sound.clip = Clip();
            sound.playOnAwake = false;
            go.AddComponent<TutorialSign>().conversation = "Misc/CheckPoint";
            go.SetActive(true);
            Assert.True(sound.isPlaying && glow.isPlaying);
            glow.Stop();
            sound.Stop();
            // Deactivating and reactivating must not replay them: the sign glows only once.
            go.SetActive(false);
            go.SetActive(true);
            Assert.False(glow.isPlaying || sound.isPlaying);

            Near(go);
            Press(KeyCode.E);
            Assert.True(go.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Tutorial Signal Activate"));
            Assert.Equal("Misc/CheckPoint", DialogueManager.LastConversationStarted);
        }

        [Fact]
        public void Gramophone_plays_across_loads_until_the_main_menu()
        {
            PlayFirstLevel();
            GameObject go = Child(null, "Gramophone", false);
            var music = go.AddComponent<ShakeAndMusic>();
            music.gramofonoClip = Clip(10);
            music.shake = ScriptableObject.CreateInstance<ConstantShakePreset>();
            go.SetActive(true);
            Engine.Frame();
            // One frame after activation the music must be playing, the Gramophone_enabled quest
            // must read Success and the preset must be the camera's constant shake.
            Assert.True(go.GetComponent<AudioSource>().isPlaying);
            Assert.Equal(QuestState.Success, QuestLog.GetQuestState("Gramophone_enabled"));
            Assert.Same(music.shake, Get(ProCamera2DShake.Instance, "m_constant"));

            // Reloading the first level keeps the gramophone's preset as the camera's constant
            // shake.
            UnityEngine.SceneManagement.SceneManager.LoadScene(Boot.FirstLevel);
            Engine.Frames(2);
            Assert.Same(music.shake, Get(ProCamera2DShake.Instance, "m_constant"));
            UnityEngine.SceneManagement.SceneManager.LoadScene(Boot.MainMenuScene);
            Engine.Frames(2);
            // Once the main menu loads, the object is destroyed; Unity's overloaded == makes a
            // destroyed object compare equal to null.
            Assert.True(go == null);
        }

        [Fact]
        public void A_ghost_cannot_use_living_objects_and_passes_doors()
        {
            Tests.Levels.GhostTests.TwoGhosts();
            GameObject go = Child(null, "Phone", false);
            var area = Child(go, "InteractiveArea", true, typeof(BoxCollider2D)).GetComponent<BoxCollider2D>();
            go.AddComponent<InteractiveRealm>();
            go.SetActive(true);
            GameObject door = Prop("Door");
            Animated(Child(door, "Locker"), 0.25f, "Idle");
            door.AddComponent<InteractiveDoors>().doorType = InteractiveDoors.DoorType.Interactive;
            door.SetActive(true);
            Engine.Frame();
            Assert.True(area.enabled);

            // After the tap the active character is in the Duat realm: the phone's InteractiveArea
            // is off, the door's area is off and the door sprite is drawn at half alpha.
            Tests.Levels.GhostTests.Tap(KeyCode.LeftControl);
            Assert.Equal(Realms.Duat, PlayerManager.Instance.ActiveCharacter.Parent.Realm);
            Assert.False(area.enabled);
            Assert.False(door.transform.Find("InteractiveArea").GetComponent<Collider2D>().enabled);
            Assert.Equal(0.5f, door.GetComponent<ObjectWorldPosition>().SpriteRenderer.color.a);
        }
    }
}
