using CrossingSouls;
using CrossingSouls.GUI;
using CrossingSouls.GUI.Inventory;
using CrossingSouls.HazardsV2;
using CrossingSouls.Player;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;
using static Tests.World.WorldKit;
using static Tests.World.BootedTests;

namespace Tests.World
{
    /// <summary>Props of the first level that reach the inventory or the GUI windows, in the booted game.</summary>
    public class BootedPropTests : EngineTest
    {
        static void Press(KeyCode key)
        {
            Engine.SetKey(key, true);
            Engine.Frame();
            Engine.SetKey(key, false);
            Engine.Frame();
        }

        /// <summary>A prop as its prefab holds it: a kinematic body (its children's trigger messages reach it), "Shadow",
        /// "Sprite", a trigger "InteractiveArea", a solid "Collider" aside, an animator with one state of the given clip length.</summary>
        static GameObject Prop(string name, Vector2 at, float clip = 0.5f)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.transform.position = at;
            go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            go.AddComponent<ObjectWorldPosition>();
            go.AddComponent<AudioSource>();
            new GameObject("Shadow").transform.SetParent(go.transform, false);
            var sprite = new GameObject("Sprite");
            sprite.AddComponent<SpriteRenderer>().sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            sprite.transform.SetParent(go.transform, false);
            var area = new GameObject("InteractiveArea");
            area.AddComponent<BoxCollider2D>().isTrigger = true;
            area.transform.SetParent(go.transform, false);
            var solid = new GameObject("Collider");
            solid.AddComponent<BoxCollider2D>();
            solid.transform.SetParent(go.transform, false);
            solid.transform.localPosition = new Vector3(0, 5);
            Animated(go, clip);
            return go;
        }

        static Animator Animated(GameObject go, float clip)
        {
            var controller = new RuntimeAnimatorController();
            controller.AddLayer("Base Layer");
            controller.AddState("Idle", new AnimationClip { length = clip });
            var animator = go.AddComponent<Animator>();
            animator.runtimeAnimatorController = controller;
            return animator;
        }

        static T NewItem<T>(string name, int slot) where T : Item
        {
            var item = ScriptableObject.CreateInstance<T>();
            item.name = item.nameCode = name;
            item.itemPosition = new ItemPosition(ItemPosition.TabsEnum.Inventary, slot);
            item.stackeable = true;
            return item;
        }

        [Fact]
        public void Chest_offers_to_open_and_puts_its_item_in_the_inventory_halfway_through_the_opening()
        {
            CharacterManager hero = PlayFirstLevel();
            BootedPrompt();
            GameObject go = Prop("Chest", new Vector2(40, 40));
            var chest = go.AddComponent<Coffer>();
            chest.item = NewItem<HealthItem>("Potion", 0);
            go.SetActive(true);
            Engine.Frames(2);

            go.transform.position = hero.Parent.InteractiveArea.transform.position;
            Engine.Frames(3);
            Assert.True(chest.canInteract);
            Press(KeyCode.E);
            Assert.True(go.GetComponent<Animator>().GetBool("Open"));
            Assert.False(chest.canInteract);
            Engine.Frames(10);
            Assert.Equal(0, GUIController.InventaryController.GetSlot<ItemSlot>(0, 0).Quantity);
            Engine.Frames(15);
            Assert.Equal(1, GUIController.InventaryController.GetSlot<ItemSlot>(0, 0).Quantity);

            Press(KeyCode.E);
            Engine.Frames(30);
            Assert.Equal(1, GUIController.InventaryController.GetSlot<ItemSlot>(0, 0).Quantity);
        }

        [Fact]
        public void Locked_door_spends_a_silver_key_to_unlock_and_open_then_a_relocked_door_asks_for_a_key()
        {
            CharacterManager hero = PlayFirstLevel();
            CheckpointDialogues();
            BootedPrompt();
            GameObject go = Prop("Door", new Vector2(40, 40));
            Animated(new GameObject("Locker"), 0.25f).transform.SetParent(go.transform, false);
            var door = go.AddComponent<InteractiveDoors>();
            door.doorType = InteractiveDoors.DoorType.Interactive;
            door.locked = true;
            Set(door, "_keyType", InteractiveDoors.KeysEnum.Silver);
            go.SetActive(true);
            Engine.Frames(2);
            Assert.True(GUIController.InventaryController.AddItem(NewItem<Item>("SilverKey", 20)));
            KeySlot silver = GUIController.InventaryController.GetSlot<KeySlot>(0, 20);
            Assert.Same(silver, GUIController.Dpad.silver.ItemLink);

            go.transform.position = hero.Parent.InteractiveArea.transform.position;
            Engine.Frames(3);
            Assert.True(door.canInteract);
            Press(KeyCode.E);
            Assert.Equal(0, silver.Quantity);
            Assert.True(go.transform.Find("Locker").GetComponent<Animator>().GetBool("Unlock"));
            Engine.Frames(60);
            Assert.True(go.GetComponent<Animator>().GetBool("Open"));
            Assert.True(door.isActive);
            Assert.False(door.locked);

            door.LockDoor(20);
            Engine.Frames(90);
            Assert.True(door.locked);
            Assert.False(door.isActive);
            Assert.True(door.canInteract);
            Press(KeyCode.E);
            Assert.True(door.locked);
            Assert.Equal(InteractiveDoors.LOCKED_DOOR_DIALOGUE, DialogueManager.LastConversationStarted);
        }

        [Fact]
        public void Examined_objects_show_their_image_full_screen_the_language_one_in_the_settings_language()
        {
            CharacterManager hero = PlayFirstLevel();
            BootedPrompt();
            Sprite Picture() { return Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero); }
            GameObject go = Prop("Poster", new Vector2(40, 40));
            go.AddComponent<BoxCollider2D>().isTrigger = true;
            var poster = go.AddComponent<InteractiveObjectZoom>();
            Set(poster, "image", Picture());
            go.SetActive(true);
            GameObject go2 = Prop("Letter", new Vector2(60, 60));
            go2.AddComponent<BoxCollider2D>().isTrigger = true;
            var letter = go2.AddComponent<InteractiveObjectZoomLanguage>();
            letter.en = Picture();
            letter.fr = Picture();
            go2.SetActive(true);
            FullscreenImage screen = GUIController.FullscreenImage;

            go.transform.position = hero.Parent.InteractiveArea.transform.position;
            Engine.Frames(3);
            Press(KeyCode.E);
            Assert.True(screen.isActive);
            Assert.Same(Get(poster, "image"), screen.image.sprite);
            Assert.Equal(GameManager.States.IngameMenu, GameManager.State);
            screen.Hide();
            Assert.Equal(GameManager.States.Playing, GameManager.State);

            go.transform.position = new Vector2(40, 40);
            GameManager.SettingsController.Language = "fr";
            go2.transform.position = hero.Parent.InteractiveArea.transform.position;
            Engine.Frames(3);
            Press(KeyCode.E);
            Assert.Same(letter.fr, screen.image.sprite);
        }

        [Fact]
        public void Tutorial_image_shows_when_the_hero_walks_in_and_goes_away_once_he_leaves()
        {
            CharacterManager hero = PlayFirstLevel();
            var tutorial = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
            var go = new GameObject("Tutorial");
            go.SetActive(false);
            go.transform.position = new Vector2(40, 40);
            go.AddComponent<BoxCollider2D>().isTrigger = true;
            Set(go.AddComponent<ImageTutorial>(), "tutorial", tutorial);
            go.SetActive(true);

            go.transform.position = hero.Parent.InteractiveArea.transform.position;
            Engine.Frames(3);
            Assert.Same(tutorial, GUIController.FullscreenImage.image.sprite);
            GUIController.FullscreenImage.Hide();
            go.transform.position = new Vector2(40, 40);
            Engine.Frames(3);
            Assert.True(go == null);
        }

        [Fact]
        public void Falling_stone_lands_with_its_dust_a_camera_shake_and_a_sound_in_the_objects_group()
        {
            CharacterManager hero = PlayFirstLevel();
            GameObject go = Tests.Enemies.World.Entity("Stone", hero.Parent.PlayerWorldPosition.CurrentPosition + Vector2.right);
            var vfx = new GameObject("VFX");
            vfx.SetActive(false);
            vfx.transform.SetParent(go.transform.Find("Sprite"), false);
            var stone = go.AddComponent<OnLandingStone>();
            stone.shakePreset = ScriptableObject.CreateInstance<Com.LuisPedroFonseca.ProCamera2D.ShakePreset>();
            stone.vibration = new VibrationPreset();
            stone.sfx = AudioClip.Create("Thud", 44100, 1, 44100, false);
            var body = go.GetComponent<CSRigidbody>();
            body.gravityScale = 1f;
            go.SetActive(true);
            Engine.Frame();
            body.ObjectWorldPosition.SpriteHeight = 0.5f;
            Vector3 camera = Camera.main.transform.position;

            Assert.True(Tests.Start.StartTests.RunUntil(() => vfx.activeSelf, 3f));
            Engine.Frame();
            Assert.NotEqual(camera, Camera.main.transform.position);
            var shot = GameObject.Find("One Shot Clip").GetComponent<AudioSource>();
            Assert.Same(stone.sfx, shot.clip);
            Assert.Equal("Objects", shot.outputAudioMixerGroup.name);
        }

        [Fact]
        public void Searchlight_patrols_and_catching_the_hero_runs_the_shot_then_hurts_him_back_in_play()
        {
            CharacterManager hero = PlayFirstLevel();
            var go = new GameObject("Searchlight");
            go.SetActive(false);
            go.transform.position = new Vector2(40, 40);
            go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            go.AddComponent<BoxCollider2D>().isTrigger = true;
            go.AddComponent<ObjectWorldPosition>();
            new GameObject("Shadow").transform.SetParent(go.transform, false);
            var vfx = new GameObject("VFX");
            vfx.SetActive(false);
            vfx.transform.SetParent(go.transform, false);
            new GameObject("SFX").AddComponent<AudioSource>().transform.SetParent(go.transform, false);
            var light = go.AddComponent<SpotlightBehaviour>();
            Set(light, "toPosition", new Vector2(50, 0));
            Set(light, "time", 1f);
            Set(light, "attackInfo", new CrossingSouls.Combat.AttackInfo { DamageOptions = new CrossingSouls.Combat.DamageOptions { damageOnHit = 1 } });
            go.SetActive(true);
            float health = hero.CharacterHealth.CurrentHealth;

            Engine.Frames(30);
            Assert.True(go.transform.position.x > 41 && go.transform.position.y == 40);
            Set(light, "toPosition", (Vector2)hero.Parent.InteractiveArea.transform.position);
            Set(light, "_fromPosition", (Vector2)hero.Parent.InteractiveArea.transform.position);
            Engine.Frames(3);
            Assert.Equal(GameManager.States.InGameCutscene, GameManager.State);
            Engine.Frames(30);
            Assert.True(vfx.activeSelf);
            Assert.True(Tests.Start.StartTests.RunUntil(() => GameManager.State == GameManager.States.Playing, 5f));
            Assert.Equal(health - 1, hero.CharacterHealth.CurrentHealth);
        }

        [Fact]
        public void Tutorial_sign_glows_on_first_showing_and_opens_its_tutorial_conversation_on_interact()
        {
            CharacterManager hero = PlayFirstLevel();
            CheckpointDialogues();
            BootedPrompt();
            GameObject go = Prop("Sign", new Vector2(40, 40));
            go.AddComponent<BoxCollider2D>().isTrigger = true;
            go.GetComponent<Animator>().runtimeAnimatorController.AddState("Tutorial Signal Activate");
            var glow = new GameObject("Glow").AddComponent<ParticleSystem>();
            glow.transform.SetParent(go.transform, false);
            go.GetComponent<AudioSource>().clip = AudioClip.Create("Chime", 44100, 1, 44100, false);
            go.GetComponent<AudioSource>().playOnAwake = false;
            var main = glow.main;
            main.playOnAwake = false;
            var sign = go.AddComponent<TutorialSign>();
            sign.conversation = "Misc/CheckPoint";
            go.SetActive(true);
            Assert.True(go.GetComponent<AudioSource>().isPlaying);
            Assert.True(glow.isPlaying);
            glow.Stop();
            go.GetComponent<AudioSource>().Stop();
            go.SetActive(false);
            go.SetActive(true);
            Assert.False(glow.isPlaying);
            Assert.False(go.GetComponent<AudioSource>().isPlaying);

            go.transform.position = hero.Parent.InteractiveArea.transform.position;
            Engine.Frames(3);
            Press(KeyCode.E);
            Assert.True(go.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Tutorial Signal Activate"));
            Assert.True(DialogueManager.IsConversationActive);
            Assert.Equal("Misc/CheckPoint", DialogueManager.LastConversationStarted);
        }

        [Fact]
        public void Gramophone_plays_and_shakes_across_level_loads_until_the_main_menu()
        {
            PlayFirstLevel();
            var go = new GameObject("Gramophone");
            go.SetActive(false);
            var music = go.AddComponent<ShakeAndMusic>();
            music.gramofonoClip = AudioClip.Create("Song", 441000, 1, 44100, false);
            music.shake = ScriptableObject.CreateInstance<Com.LuisPedroFonseca.ProCamera2D.ConstantShakePreset>();
            go.SetActive(true);
            Engine.Frame();
            Assert.True(go.GetComponent<AudioSource>().isPlaying);
            Assert.Equal(QuestState.Success, QuestLog.GetQuestState("Gramophone_enabled"));
            Assert.Same(music.shake, Get(Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance, "m_constant"));

            UnityEngine.SceneManagement.SceneManager.LoadScene(Boot.FirstLevel);
            Engine.Frames(2);
            Assert.True(go != null);
            Assert.Same(music.shake, Get(Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance, "m_constant"));

            UnityEngine.SceneManagement.SceneManager.LoadScene(Boot.MainMenuScene);
            Engine.Frames(2);
            Assert.True(go == null);
        }

        [Fact]
        public void Pause_menu_titles_the_chapter_from_the_scene_info()
        {
            PlayFirstLevel();
            new GameObject("SceneInfo").AddComponent<SceneInfo>().chapterNum = 2;
            var title = GUIController.PauseMenu.chapterTitle;
            var line = new GameObject("Chapter line");
            title.transform.SetParent(line.transform);
            line.transform.SetParent(GUIController.PauseMenu.panel.transform);
            GUIController.PauseMenu.Show();
            Assert.EndsWith(" 2 - " + i18n.GetLocalizedText(i18n.LocalizedDatabaseEnum.Menu, "_Chapter2"), title.text);
        }

        [Fact]
        public void A_ghost_cannot_use_living_only_objects_and_walks_through_doors_seen_faded()
        {
            Tests.Levels.GhostTests.TwoGhosts();
            var go = new GameObject("Phone");
            go.SetActive(false);
            var area = new GameObject("InteractiveArea").AddComponent<BoxCollider2D>();
            area.isTrigger = true;
            area.transform.SetParent(go.transform, false);
            go.AddComponent<InteractiveRealm>();
            go.SetActive(true);
            GameObject doorGo = Prop("Door", new Vector2(40, 40));
            Animated(new GameObject("Locker"), 0.25f).transform.SetParent(doorGo.transform, false);
            doorGo.AddComponent<InteractiveDoors>().doorType = InteractiveDoors.DoorType.Interactive;
            doorGo.SetActive(true);
            Engine.Frame();
            Assert.True(area.enabled);

            Tests.Levels.GhostTests.Tap(KeyCode.LeftControl);
            Assert.Equal(Realms.Duat, PlayerManager.Instance.ActiveCharacter.Parent.Realm);
            Assert.False(area.enabled);
            Assert.False(doorGo.transform.Find("InteractiveArea").GetComponent<Collider2D>().enabled);
            Assert.Equal(0.5f, doorGo.GetComponent<ObjectWorldPosition>().SpriteRenderer.color.a);
        }
    }
}
