/*
 * Builds level objects by hand and drives the booted game through using them. Interactive
 * assembles paintings and ducts, and Duct adds a duct's exit, overlay objects and action text. The
 * tests cover a ghost travelling between paired paintings, ducts that take the hero in and out
 * with their overlay camera, ducts that load another level or only make a ghost say it cannot, and
 * component hooks that act on a lifecycle state. Objects come back inactive so fields can be set
 * before their components wake. A typical test places an object on the hero's interactive area,
 * waits a few frames for the overlap, and presses E. It then polls with RunUntil for states that
 * take time, such as camera smoothness, fades and scene loads. Ducts are taken out through Unload
 * at the end of their tests.
 */
using System.Collections.Generic;
using Com.LuisPedroFonseca.ProCamera2D;
using CrossingSouls;
using CrossingSouls.HUD.Notifications;
using CrossingSouls.Player;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Levels
{
    /// <summary>Paintings, air ducts and the state-message hooks, on the booted game.</summary>
    public class PassageTests : EngineTest
    {
        // An interactive object as the level holds it: shadow, sprite, its interactive area and its trigger box.
        internal static T Interactive<T>(string name, Vector2 at, params string[] points) where T : InteractiveObject
        {
            var go = new GameObject(name);
            // An inactive object does not run Awake or OnEnable on the components added below
            // until the caller activates it, which happens after fields such as exitPainting are
            // set.
            go.SetActive(false);
            go.transform.position = at;
            go.AddComponent<ObjectWorldPosition>();
            new GameObject("Shadow").transform.SetParent(go.transform, false);
            var sprite = new GameObject("Sprite");
            // The renderer gets its own material from the built-in Sprites/Default shader.
            sprite.AddComponent<SpriteRenderer>().sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            sprite.transform.SetParent(go.transform, false);
            var area = new GameObject("InteractiveArea");
            // There are two trigger boxes, one on the InteractiveArea child and one on the root
            // object.
            area.AddComponent<BoxCollider2D>().isTrigger = true;
            area.transform.SetParent(go.transform, false);
            go.AddComponent<BoxCollider2D>().isTrigger = true;
            go.AddComponent<Animator>();
            // The non-public unique id is written through Inspector.Set and equals the object's
            // name.
            Inspector.Set(go.AddComponent<T>(), "_uniqueID", name);
            // Each named point becomes a child placed alternately above and below the centre. The
            // first is at local y 0.5, the second at -0.5 and a third would be at 0.5 again, so
            // EnterPoint sits above and ExitPoint below.
            float y = 0.5f;
            foreach (var p in points)
            {
                var t = new GameObject(p).transform;
                t.SetParent(go.transform, false);
                t.localPosition = new Vector3(0f, y, 0f);
                y = -y;
            }
            return go.GetComponent<T>();
        }

        [Fact]
        public void KevinsGhostGoesThroughAPaintingToItsPair()
        {
            // This starts from the party set up by GhostTests.TwoGhosts, whose Duat heroes include
            // Chris and Kevin.
            GhostTests.TwoGhosts();
            var a = Interactive<PaintingTeleport>("Painting A", new Vector2(-5f, 0f), "EnterPoint", "ExitPoint");
            var b = Interactive<PaintingTeleport>("Painting B", new Vector2(12f, 4f), "EnterPoint", "ExitPoint");
            // Only A is given a pair, so the trip runs from A to B. B has no exitPainting of its
            // own here.
            Inspector.Set(a, "exitPainting", b);
            Inspector.Set(a, "timeTraveling", 0.5f);
            a.gameObject.SetActive(true);
            b.gameObject.SetActive(true);

            Press(KeyCode.LeftControl);                               // Chris's ghost: the painting is not his
            // The painting is moved onto the Duat hero's interactive area, so the overlap happens
            // without moving the hero.
            a.transform.position = PlayerManager.Instance.DuatCharacters.InteractiveArea.transform.position;
            Engine.Frames(3);
            // Even while it overlaps, the painting refuses Chris's ghost. After the switch to
            // Kevin it accepts him at the same place.
            Assert.False(a.canInteract);
            Press(KeyCode.LeftControl);                               // Kevin's ghost, in the same place
            var kevin = PlayerManager.Instance.ActiveCharacter;
            Assert.Equal(CharacterNames.Kevin, kevin.CharacterName);
            Engine.Frames(3);
            Assert.True(a.canInteract);

            Press(KeyCode.E);
            // Using the painting freezes Kevin's movement and locks Duat switching for the trip.
            Assert.True(kevin.CharacterController.MovementForbidden);
            Assert.False(PlayerManager.Instance.CanSwitchDuats);
            // During the trip the camera's horizontal follow smoothness becomes 0.1. After arrival
            // it is back at 0.05, as checked below.
            Assert.True(RunUntil(() => ProCamera2D.Instance.HorizontalFollowSmoothness == 0.1f, 2f));
            Assert.True(RunUntil(() => !kevin.CharacterController.MovementForbidden, 5f));
            Vector2 exit = b.transform.Find("ExitPoint").position;
            // Arrival is checked as within 0.2 units of B's ExitPoint, which Interactive put at
            // local y -0.5.
            Assert.True(Vector2.Distance(exit, HeroAt()) < 0.2f);
            Assert.Equal(0.05f, ProCamera2D.Instance.HorizontalFollowSmoothness);
            Assert.True(PlayerManager.Instance.CanSwitchDuats);
            Assert.True(PlayerManager.Instance.CanSwitchLivings);

            // A is moved onto the hero's new position so that the hero overlaps it again after the
            // first trip.
            a.transform.position = HeroAt();                          // again, but the painting goes mid-trip
            Engine.Frames(3);
            Press(KeyCode.E);
            Assert.True(RunUntil(() => ProCamera2D.Instance.HorizontalFollowSmoothness == 0.1f, 2f));
            // Destroying A mid-trip must still restore both switch flags after one frame.
            Object.Destroy(a.gameObject);
            Engine.Frame();
            Assert.True(PlayerManager.Instance.CanSwitchDuats && PlayerManager.Instance.CanSwitchLivings);
            // B is moved away and back so that the hero's overlap with it ends and starts again. B
            // must then report that it can be used.
            b.transform.position = new Vector2(30f, 30f);
            Engine.Frames(3);
            b.transform.position = HeroAt();
            Engine.Frames(3);
            Assert.True(b.canInteract);
        }

        // A duct whose use leads to the exit point or, with a teleport, to another level.
        static AirDuct Duct(string name, Vector2 at, ActionText text, Vector2 exit, GameObject conducts)
        {
            // No named points are given, because a duct's exit comes from its exitPoint field.
            var duct = Interactive<AirDuct>(name, at);
            Inspector.Set(duct, "_actionText", text);
            // The exit point is a separate root object, not a child of the duct, so it stays at
            // the world position given.
            duct.exitPoint = new GameObject(name + " exit").transform;
            duct.exitPoint.position = exit;
            // Tests pass an inactive object here, and it is active only while the hero is inside
            // the ducts. External ducts get null.
            duct.conducts = conducts;
            return duct;
        }

        // The level goes, the HUD stays: the ducts leave the realm event (a test's teardown takes the HUD first).
        static void Unload(params AirDuct[] ducts)
        {
            // DestroyImmediate removes the ducts at once, before the test returns, and not at the
            // end of a frame.
            foreach (var d in ducts) Object.DestroyImmediate(d.gameObject);
        }

        [Fact]
        public void AirDuctsTakeTheHeroInsideWithTheOverlayAndOutAgain()
        {
            NewGame();
            // The level's own load is allowed to end before the hero's position is read as the
            // start.
            Engine.Frames(60);
            Vector2 start = HeroAt();
            var conducts = new GameObject("Conducts");
            conducts.SetActive(false);
            // Up sits on the hero and leads to (12, 4). Down sits at (12, 4.5), half a unit above
            // that arrival point, and leads back to the start.
            var up = Duct("Up", PlayerManager.Instance.LivingCharacters.InteractiveArea.transform.position, ActionText.Up, new Vector2(12f, 4f), conducts);
            up.gameObject.SetActive(true);
            var down = Duct("Down", new Vector2(12f, 4.5f), ActionText.Down, start, conducts);
            down.gameObject.SetActive(true);
            Engine.Frames(3);

            Press(KeyCode.E);
            Assert.True(RunUntil(() => conducts.activeSelf, 2f));
            var overlay = GameObject.Find("AirDuctCamera").GetComponent<Camera>();
            Assert.Equal(2097410, overlay.cullingMask);
            // The overlay camera is a child of the main camera, so it moves with the main view.
            Assert.Same(Camera.main.transform, overlay.transform.parent);
            // While the hero is in the ducts, Duat switching is locked.
            Assert.False(PlayerManager.Instance.CanSwitchDuats);
            Assert.True(Vector2.Distance(new Vector2(12f, 4f), HeroAt()) < 0.01f);
            // The fade must end before the test tries the Down duct.
            Assert.True(RunUntil(() => !GameManager.SceneController.isFading, 2f));

            // The hero lands at (12, 4), half a unit below Down, and the test waits until Down
            // reports it can be used.
            Assert.True(RunUntil(() => down.canInteract, 1f));
            Press(KeyCode.E);
            Assert.True(RunUntil(() => !conducts.activeSelf, 2f));
            Engine.Frame();
            // One frame after the conducts object is hidden, the overlay camera is gone as well.
            Assert.Null(GameObject.Find("AirDuctCamera"));
            Assert.True(PlayerManager.Instance.CanSwitchDuats);
            Assert.True(Vector2.Distance(start, HeroAt()) < 0.01f);
            Unload(up, down);
        }

        [Fact]
        public void AnExternalDuctLoadsItsLevelAndOpensTheDuctsThere()
        {
            NewGame();
            LevelTests.AddSecondLevel();
            var build = Engine.SceneBuilders[LevelTests.Second];
            // The second level's builder is wrapped: the original builder runs first, then a Level
            // object with an inactive Air Ducts child is added. The trip must activate that child
            // on arrival.
            Engine.SceneBuilders[LevelTests.Second] = () =>
            {
                build();
                var ducts = new GameObject("Air Ducts");
                ducts.transform.SetParent(new GameObject("Level").transform, false);
                ducts.SetActive(false);
            };
            Engine.Frames(60);
            // An external duct has no local conducts object and no local exit, so both are left
            // empty.
            var duct = Duct("Down", PlayerManager.Instance.LivingCharacters.InteractiveArea.transform.position, ActionText.Down, Vector2.zero, null);
            duct.useExternalScene = true;
            // The teleport scene name carries a "Levels/" prefix, while the arrival check compares
            // the active scene's name with LevelTests.Second alone.
            duct.teleportInfo = new TeleportInfo { sceneName = "Levels/" + LevelTests.Second, teleportDestination = "fromFirst" };
            duct.gameObject.SetActive(true);
            Engine.Frames(3);

            Press(KeyCode.E);
            Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == LevelTests.Second && GameManager.State == GameManager.States.Playing));
            // In the loaded level, the Air Ducts child under Level is now active and an overlay
            // camera exists.
            Assert.True(GameObject.Find("Level").transform.Find("Air Ducts").gameObject.activeSelf);
            Assert.NotNull(GameObject.Find("AirDuctCamera"));
            Assert.True(PlayerManager.Instance.CanSwitchLivings);             // the boot config had it off
        }

        [Fact]
        public void AGhostsDuctTripEndsWhenTheSoulReturnsToTheBody()
        {
            GhostTests.TwoGhosts();
            Press(KeyCode.LeftControl);
            var conducts = new GameObject("Conducts");
            conducts.SetActive(false);
            var duct = Duct("Up", PlayerManager.Instance.DuatCharacters.InteractiveArea.transform.position, ActionText.Up, new Vector2(12f, 4f), conducts);
            duct.gameObject.SetActive(true);
            Engine.Frames(3);
            Press(KeyCode.E);
            Assert.True(RunUntil(() => conducts.activeSelf, 2f));
            // A ghost inside the ducts also has living switching locked.
            Assert.False(PlayerManager.Instance.CanSwitchLivings);

            Engine.Frames(60);
            // Tab returns the soul to the body. That alone must end the duct trip: conducts
            // hidden, living switching back on and the overlay camera gone.
            Press(KeyCode.Tab);
            Assert.Equal(Realms.Living, GameManager.RealmManager.ActiveRealm);
            Assert.False(conducts.activeSelf);
            Assert.True(PlayerManager.Instance.CanSwitchLivings);
            Assert.Null(GameObject.Find("AirDuctCamera"));
            Unload(duct);
        }

        [Fact]
        public void AGhostAtAnExternalDuctOnlySaysItCannot()
        {
            GhostTests.TwoGhosts();
            // A one-conversation database is registered under the title the duct starts: root
            // entry 0 links to entry 1, and neither entry has text.
            var db = ScriptableObject.CreateInstance<DialogueDatabase>();
            var c = new Conversation { id = 100 };
            c.Name = c.Title = "Misc/CharacterDuatCantDoIt";
            c.dialogueEntries.Add(new DialogueEntry { id = 0, conversationID = 100, isRoot = true });
            c.dialogueEntries[0].outgoingLinks.Add(new Link(100, 0, 100, 1));
            c.dialogueEntries.Add(new DialogueEntry { id = 1, conversationID = 100 });
            db.conversations.Add(c);
            DialogueManager.AddDatabase(db);
            var selector = DialogueManager.Instance.GetComponent<DialogueSelector>();
            selector.bubble = selector.charlie;
            Press(KeyCode.LeftControl);
            // The duct is placed on the ghost's interactive area and set to load another scene.
            var duct = Duct("Down", PlayerManager.Instance.DuatCharacters.InteractiveArea.transform.position, ActionText.Down, Vector2.zero, null);
            duct.useExternalScene = true;
            duct.teleportInfo = new TeleportInfo { sceneName = LevelTests.Second, teleportDestination = "fromFirst" };
            duct.gameObject.SetActive(true);
            Engine.Frames(3);
            Press(KeyCode.E);
            // Pressing E as a ghost starts the registered conversation.
            Assert.Equal("Misc/CharacterDuatCantDoIt", DialogueManager.LastConversationStarted);
            Engine.Frames(30);
            // Thirty frames later the game is still on the first level, so the ghost's press did
            // not load a scene.
            Assert.Equal(Boot.FirstLevel, SceneManager.GetActiveScene().name);
            Unload(duct);
        }

        [Fact]
        public void StateHooksSetAQuestAndLoadALevel()
        {
            NewGame();
            // The level's own load must end first, so the Loading state polled below comes from
            // the hook.
            Engine.Frames(60); // the level's own load ends
            LevelTests.AddSecondLevel();
            var go = new GameObject("Hooks");
            go.SetActive(false);
            var quest = go.AddComponent<ChangeQuestOnState>();
            // This hook acts on OnEnable, which runs inside SetActive(true), so the quest state
            // can be asserted with no frame in between.
            quest.onState = BaseOnState.States.OnEnable;
            quest.questName = "Door quest";
            quest.questState = QuestState.Success;
            var load = go.AddComponent<LoadSceneOnState>();
            // This hook acts on Start, which runs only when frames pass, so the Loading state is
            // polled for.
            load.onState = BaseOnState.States.Start;
            load.teleportInfo = new TeleportInfo { sceneName = LevelTests.Second };
            // After the load, the game must be in the Playing state in the second level, as the
            // second poll checks.
            load.nextState = GameManager.States.Playing;
            go.SetActive(true);
            Assert.Equal(QuestState.Success, QuestLog.GetQuestState("Door quest"));

            Assert.True(RunUntil(() => GameManager.State == GameManager.States.Loading, 1f));
            Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == LevelTests.Second && GameManager.State == GameManager.States.Playing));
        }

        [Fact]
        public void QuestTeleportHookLoadsTheLevelOfTheQuestsState()
        {
            NewGame();
            LevelTests.AddSecondLevel();
            // The quest is made Active before the trigger exists, so the Active entry in the map
            // below is the one that applies.
            QuestLog.SetQuestState("Door quest", QuestState.Active);
            // The trigger is placed 3 units to the right of the hero, so there is no overlap while
            // it is set up.
            var t = LevelTests.Trigger<TeleportByQuestNew>(LevelTests.HeroAt() + new Vector3(3f, 0f, 0f));
            t.quest = "Door quest";
            t.fadeInTime = t.fadeOutTime = 0.25f;
            t.statesToLevel = new List<QuestStateToLevel>
            {
                new QuestStateToLevel { state = QuestState.Active, teleportInfo = new TeleportInfo { sceneName = "Levels/" + LevelTests.Second, teleportDestination = "fromFirst" } },
            };
            t.gameObject.SetActive(true);
            Engine.Frames(2);
            // After two frames the trigger is moved onto the hero, so the overlap starts once the
            // trigger is set up.
            t.transform.position = LevelTests.HeroAt();
            Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == LevelTests.Second && GameManager.State == GameManager.States.Playing, 3f));
            Vector2 exit = GameObject.Find("ExitPoint").transform.position;
            // Arrival is checked as within 1 unit of the ExitPoint found in the loaded level.
            Assert.True(Vector2.Distance(exit, HeroAt()) < 1f);
        }
    }
}
