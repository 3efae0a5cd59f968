/*
 * Tests the cutscene events that act on the player party through PlayerManager: the Duat flag on
 * the active sprite's material, the roster and skills, HUD visibility, the active realm and the
 * camera target. Each test starts a playing game and places events at set times on a fresh
 * cutscene. It then asserts on the managers after a counted number of frames, so the frame counts
 * are tied to the event times.
 */
using CinemaDirector;
using CrossingSouls.GUI;
using CrossingSouls.HUD;
using CrossingSouls.Player;
using UnityEngine;
using Xunit;
using static Tests.Cutscenes.CutsceneBuild;

namespace Tests.Cutscenes
{
    public class PlayerItemTests : EngineTest
    {
        [Fact]
        public void ChangeMaterialSetsTheActiveSpritesDuatFlagFromItsField()
        {
            PlayingGame();
            // Both asserts read the material taken here, before any event has run.
            var material = PlayerManager.Instance.ActiveCharacter.transform.Find("Sprite").GetComponent<SpriteRenderer>().material;
            var cutscene = NewCutscene("Cutscene", 1f);
            Global<ChangeMaterial>(cutscene, 0.1f).Duat = true;
            Global<ChangeMaterial>(cutscene, 0.3f).Duat = false;
            cutscene.gameObject.SetActive(true);
            cutscene.Play();

            // 12 frames pass the event at 0.1 s but not the one at 0.3 s; 12 more frames pass the
            // second event.
            Engine.Frames(12);
            Assert.Equal(1f, material.GetFloat("IsDuat"));
            Engine.Frames(12);
            Assert.Equal(0f, material.GetFloat("IsDuat"));
        }
    
        [Fact]
        public void RosterItemsChangeTheCharactersRealmsSkillsAndUIs()
        {
            PlayingGame();
            var pm = PlayerManager.Instance;
            var chris = pm.ActiveCharacter;
            var cutscene = NewCutscene("Cutscene", 1f);
            // Five events share 0.05 s and are checked together after 8 frames. AddCharacter at
            // 0.2 s, RemoveCharacter at 0.3 s and TogglePlayer at 0.4 s are each checked 8 frames
            // later, in turn.
            var add = Global<AddCharacter>(cutscene, 0.2f);
            add.realm = Realms.Duat;
            add.character = CharacterNames.Chris;
            Global<HasDuatStone>(cutscene, 0.05f).hasDuatStone = true;
            var canSwitch = Global<CanSwitchCharacter>(cutscene, 0.05f);
            canSwitch.realm = Realms.Living;
            canSwitch.canSwitch = true;
            Global<ToogleUIs>(cutscene, 0.05f);
            var skills = Global<SetCharacterBehaviour>(cutscene, 0.05f);
            skills.realm = Realms.Living;
            skills.characterName = CharacterNames.Chris;
            skills.speed = 1.5f;
            skills.canEvade = true;
            var move = Global<MovePlayerTo>(cutscene, 0.05f);
            move.realmPlayer = Realms.Living;
            move.moveTo = Point("Bench", 3f, 2f);
            move.direction = ViewingDirections.Left;
            var remove = Global<RemoveCharacter>(cutscene, 0.3f);
            remove.realm = Realms.Duat;
            remove.character = CharacterNames.Chris;
            Global<TogglePlayer>(cutscene, 0.4f).active = false;
            cutscene.gameObject.SetActive(true);
            cutscene.Play();

            Engine.Frames(8);
            Assert.True(pm.HasDuatStone);
            Assert.True(pm.CanSwitchLivings);
            Assert.False(HUDController.PlayersHUD.canShowHUD);
            Assert.False(GUIController.Dpad.CanShowHUD);
            Assert.Equal(1.5f, chris.CharacterController.movementSpeed);
            Assert.True(chris.canEvade);
            // The event's canAttack field is left unset here, and the test expects the character's
            // canAttack to come out false.
            Assert.False(chris.canAttack);
            // The move is read from the living party's shadow transform and compared as a 2D
            // vector, so z plays no part.
            Assert.Equal(new Vector2(3f, 2f), (Vector2)pm.LivingCharacters.PlayerWorldPosition.ShadowTransform.position);
            Assert.Equal(Vector2.left, pm.LivingCharacters.LastViewDirection);

            // Chris is both the active living hero and the one added to the Duat, so adding him
            // there is expected to take him out of the living party.
            Engine.Frames(8); // 0.2 s: a character added to the Duat leaves the living party
            Assert.Contains(pm.DuatCharacters.AvailableCharacters, c => c.CharacterName == CharacterNames.Chris);
            Assert.DoesNotContain(pm.LivingCharacters.AvailableCharacters, c => c.CharacterName == CharacterNames.Chris);

            Engine.Frames(8);
            Assert.DoesNotContain(pm.DuatCharacters.AvailableCharacters, c => c.CharacterName == CharacterNames.Chris);
            Assert.True(pm.gameObject.activeSelf);
            Engine.Frames(8);
            Assert.False(pm.gameObject.activeSelf);
        }
    
        [Fact]
        public void ConnectToRealmSwitchesTheActiveRealmAndTheCutsceneSwitchesItBack()
        {
            PlayingGame();
            var cutscene = NewCutscene("Cutscene", 0.5f);
            // Only the switch to Duat is placed on the timeline. The test expects Living back once
            // the 0.5 s cutscene has ended and gone Inactive.
            Global<ConnectToRealm>(cutscene, 0.1f).connectTo = Realms.Duat;
            cutscene.gameObject.SetActive(true);
            cutscene.Play();

            Engine.Frames(10);
            Assert.Equal(Realms.Duat, GameManager.RealmManager.ActiveRealm);
            Engine.Frames(30);
            Assert.Equal(Cutscene.CutsceneState.Inactive, cutscene.State);
            Assert.Equal(Realms.Living, GameManager.RealmManager.ActiveRealm);
        }
    
        [Fact]
        public void ChangeCharacterMakesTheCameraFollowAndSnapToTheNewCharactersSprite()
        {
            PlayingGame();
            UnityEngine.SceneManagement.SceneManager.LoadScene(Boot.FirstLevel); // a level: camera, tile map, intro
            // 90 frames let the loaded level start, so GameManager.CSCamera and the ProCamera2D on
            // the main camera exist before the cutscene runs.
            Engine.Frames(90);
            var camera = Camera.main.GetComponent<Com.LuisPedroFonseca.ProCamera2D.ProCamera2D>();
            Assert.NotNull(GameManager.CSCamera);
            var cutscene = NewCutscene("Cutscene", 1f);
            var add = Global<AddCharacter>(cutscene, 0.1f);
            add.realm = Realms.Duat;
            add.character = CharacterNames.Chris;
            Global<ConnectToRealm>(cutscene, 0.1f).connectTo = Realms.Duat;
            var change = Global<ChangeCharacter>(cutscene, 0.2f);
            change.realm = Realms.Duat;
            change.character = CharacterNames.Chris;
            // The Duat party is moved away from where the camera starts, so the camera's x
            // matching the sprite's x shows that it snapped rather than stayed put.
            PlayerManager.Instance.DuatCharacters.transform.position = new Vector3(12f, -3f, 0f);
            cutscene.gameObject.SetActive(true);
            cutscene.Play();

            Engine.Frames(16);
            var active = PlayerManager.Instance.ActiveCharacter;
            Assert.Same(PlayerManager.Instance.DuatCharacters, active.Parent);
            var sprite = active.Parent.PlayerWorldPosition.SpriteTransform;
            // Assert.Single also checks that the camera follows only the new sprite, with any
            // earlier target removed.
            Assert.Same(sprite, Assert.Single(camera.CameraTargets).TargetTransform);
            Assert.Equal(sprite.position.x, camera.transform.position.x, 1);
        }
    }
}
